/*
 * Axis-aligned rectangle value type built from an origin and size, with derived edges and centre,
 * inclusive point hit testing, exact equality and intersection.
 */
using System;

namespace FENNERA.Kit
{
    public struct SGRect
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        /// <summary>
        /// 最小X点-中点x坐标
        /// </summary>
        public float MidX => this.X + (this.Width / 2);

        public float MidY => this.Y + (this.Height / 2);

        /// <summary>
        /// 最大X点
        /// </summary>
        public float MaxX => this.X + this.Width;

         public float MaxY => this.Y + this.Height;

        /// <summary>
        /// size
        /// </summary>
        public SGSize Size => new SGSize(this.Width, this.Height);

        public SGPoint Origin => new SGPoint(this.X, this.Y);

        /// <summary>
        /// 是否包含某点
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool ContainPoint(SGPoint point)
        {
            // Edges are inclusive, so a point lying exactly on X, MaxX, Y or MaxY counts as
            // inside.
            return point.X >= this.X && point.X <= this.MaxX &&
                   point.Y >= this.Y && point.Y <= this.MaxY;
        }

        public SGRect(float X,float Y,float Width,float Height)
        {
            this.X = X;
            this.Y = Y;
            this.Width = Width;
            this.Height = Height;
        }

        public static SGRect Zero => new SGRect(0, 0, 0, 0);
        
        /// <summary>
        /// 是否相等
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public bool IsEqual(SGRect rect)
        {
            // Exact float comparison with no tolerance.
            return rect.X == this.X && rect.Y == this.Y && rect.Width == this.Width && rect.Height == this.Height;
        }

        /// <summary>
        /// 拷贝副本
        /// </summary>
        /// <returns></returns>
        public SGRect Copy()
        {
            return new SGRect(this.X, this.Y, this.Width, this.Height);
        }

        /// <summary>
        /// 计算两个rect的相交
        /// </summary>
        /// <param name="rect1"></param>
        /// <param name="rect2"></param>
        /// <returns></returns>
        public static SGRect IntersectionRect(SGRect rect1, SGRect rect2)
        {
            SGRect rect = Zero;

            // Rectangles that do not overlap, including ones that only share an edge, yield Zero.
            if (rect1.X >= rect2.MaxX || rect1.Y >= rect2.MaxY
                                      || rect1.MaxX <= rect2.X || rect1.MaxY <= rect2.Y)
            {
                return rect;
            }

            // Example: (0,0,10,10) and (5,5,10,10) give origin (5,5) and size min(10,15) - 5 = 5
            // each way, so the result is (5,5,5,5).
            rect.X = Math.Max(rect1.X, rect2.X);
            rect.Y = Math.Max(rect1.Y, rect2.Y);

            rect.Width = Math.Min(rect1.MaxX, rect2.MaxX) - rect.X;
            rect.Height = Math.Min(rect1.MaxY, rect2.MaxY) - rect.Y;

            return rect;
        }
    }
}
