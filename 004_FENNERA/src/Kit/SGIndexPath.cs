namespace FENNERA.Kit
{
    /// <summary>
    /// 索引
    /// </summary>
    public struct SGIndexPath
    {
        /// <summary>
        /// Section and Row are mutable public fields, and the struct is copied on assignment.
        /// </summary>
        public int Section;
        public int Row;

        public SGIndexPath(int section, int row)
        {
            this.Section = section;
            this.Row = row;
        }

        public static SGIndexPath Zero => new SGIndexPath(0, 0);

        /// <summary>
        /// Marks "no index"; IsValid is false whenever either part is negative.
        /// </summary>
        public static SGIndexPath Invalid => new SGIndexPath(-1, -1);

        /// <summary>
        /// 是否有效
        /// </summary>
        public bool IsValid => this.Section >= 0 && this.Row >= 0;

        /// <summary>
        /// 是否相等
        /// </summary>
        /// <param name="indexPath"></param>
        /// <returns></returns>
        public bool IsEqual(SGIndexPath indexPath)
        {
            return indexPath.Section == this.Section && indexPath.Row == this.Row;
        }

        /// <summary>
        /// copy
        /// </summary>
        /// <returns></returns>
        public SGIndexPath Copy()
        {
            return new SGIndexPath(this.Section, this.Row);
        }

        //
        // 摘要:
        //     Returns a nicely formatted string for this IndexPath.
        public override string ToString()
        {
            // Formats as "section:row", e.g. "2:5".
            return $"{this.Section}:{this.Row}";
        }
    }
}
