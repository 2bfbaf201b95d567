namespace FENNERA.Kit
{
    /// <summary>
    /// 屏幕可视区
    /// </summary>
    public static class SGScreen
    {
        /// <summary>
        /// 宽
        /// </summary>
        public static float Width => SGApplication.Size.Width;

        /// <summary>
        /// 高
        /// </summary>
        public static float Height => SGApplication.Size.Height;

        /// <summary>
        /// 区域
        /// </summary>
        public static SGRect Bounds
        {
            get
            {
                var size = SGApplication.Size;
                // Always starts at the origin.
                return new SGRect(0,0,size.Width,size.Height);
            }
        }

        /// <summary>
        /// 尺寸
        /// </summary>
        public static SGSize Size => SGApplication.Size;
    }
}
