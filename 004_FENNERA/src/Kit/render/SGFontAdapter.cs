/*
 * Holds the one font used for text drawing. The first read creates a dynamic Arial font at size 16
 * from the OS, and assigning null keeps the current font.
 */
using UnityEngine;

namespace FENNERA.Kit.render
{
    internal static class SGFontAdapter
    {
        private static Font _font;

        public static Font Font
        {
            get
            {
                if (_font == null)
                {
                    _font = Font.CreateDynamicFontFromOSFont("Arial", 16);
                }

                return _font;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                _font = value;
            }
        }
    }
}
