/*
 * Width and height pair used for measured text and rectangle sizes, with exact field-wise equality
 * and a copy that returns a new value.
 */
namespace FENNERA.Kit
{
    public struct SGSize
    {
        public float Width;
        public float Height;

        public SGSize(float Width = 0,float Height = 0)
        {
            this.Width = Width;
            this.Height = Height;
        }

        /// <summary>
        /// 是否相等
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool IsEqual(SGSize size)
        {
            // Exact float comparison, so sizes that differ by any rounding amount are unequal.
            return size.Width == this.Width && size.Height == this.Height;
        }

        public SGSize Copy()
        {
            return new SGSize(Width, Height);
        }

        /// <summary>
        /// 清空
        /// </summary>
        public static SGSize Zero => new SGSize(0, 0);
    }
}
