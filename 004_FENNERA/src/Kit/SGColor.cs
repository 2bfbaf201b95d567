/*
 * Immutable RGBA color value. Only alpha is clamped to 0..1; R, G and B are stored as given, so
 * the factory methods keep integer channels from 0 to 255.
 */
using System;

namespace FENNERA.Kit
{
    public struct SGColor
    {
        public readonly float R;
        public readonly float G;
        public readonly float B;
        public readonly float A;

        public SGColor(float r, float g, float b, float a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            // Example: an alpha of 1.5 becomes 1, and -0.2 becomes 0.
            this.A = Math.Max(0, Math.Min(1, a));

        }

        public bool IsEqual(SGColor other)
        {
            // Compares all four channels as exact floats.
            return this.R == other.R && this.G == other.G && this.B == other.B && this.A == other.A;
        }

        public static SGColor RGB(int r, int g, int b)
        {
            return RGBA(r, g, b, 1);
        }

        public static SGColor RGBA(int r, int g, int b, float a)
        {
            return new SGColor(r, g, b, a);
        }

        public static SGColor Random
        {
            // Each channel is drawn separately by SGTools.GetRandomInt(0, 255), and alpha is 1.
            get { return RGB(SGTools.GetRandomInt(0, 255), SGTools.GetRandomInt(0, 255), SGTools.GetRandomInt(0, 255));}
        }
        
        /// <summary>
        /// These presets are plain static fields, so any code can reassign them.
        /// </summary>
        public static SGColor White = RGB(255, 255, 255);
        public static SGColor Black = RGB(0, 0, 0);
        public static SGColor Green = RGB(0, 255, 0);
        public static SGColor Blue = RGB(0, 0, 255);
        public static SGColor Gray = RGB(160, 160, 160);
        public static SGColor Red = RGB(255, 0, 0);
        public static SGColor Yellow = RGB(255, 255, 0);
        // 透明色
        public static SGColor Clear = RGBA(0, 0, 0,0f);

    }
}
