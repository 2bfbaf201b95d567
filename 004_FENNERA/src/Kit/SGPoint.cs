/*
 * Value type for a 2D point, with field-wise equality, copying, and rotation about another point.
 */
using System;

namespace FENNERA.Kit
{
    public struct SGPoint
    {
        public float X;
        public float Y;

        public SGPoint(float X = 0, float Y = 0)
        {
            this.X = X;
            this.Y = Y;
        }

        /// <summary>
        ///     是否相等
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool IsEqual(SGPoint point)
        {
            return point.X == this.X && point.Y == this.Y;
        }

        /// <summary>
        ///     拷贝
        /// </summary>
        /// <returns></returns>
        public SGPoint Copy()
        {
            return new SGPoint(this.X, this.Y);
        }

        /// <summary>
        ///     清空
        /// </summary>
        public static SGPoint Zero => new SGPoint(0, 0);

        /// <summary>
        ///  将点p绕原点orogin旋转rotation度,得到旋转后p坐
        /// </summary>
        /// <param name="orogin"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public static SGPoint PointInRotated(SGPoint point, SGPoint origin, float rotation)
        {
            // Rotation works relative to origin: translate, rotate by -rotation degrees, then
            // translate back. Example: point (1,0), origin (0,0) and rotation 90 give radians
            // -π/2, cos 0 and sin -1, so x = 0 and y = -1, for a result of (0,-1).
            SGPoint temp = new SGPoint(point.X - origin.X, point.Y - origin.Y);
            double radains = (-rotation * Math.PI) / 180;
            double cosValue = Math.Cos(radains);
            double sinValue = Math.Sin(radains);
            double x = temp.X * cosValue - temp.Y * sinValue;
            double y = temp.X * sinValue + temp.Y * cosValue;
            return new SGPoint((float)(x + origin.X), (float)(y + origin.Y));
        }
    }
}
