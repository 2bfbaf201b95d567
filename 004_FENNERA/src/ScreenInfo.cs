/*
 * Screen metrics: pixel ratio, screen size and status bar height. It also holds ScreenArea
 * rectangles for the safe area and the menu area, each given as left, right, top, bottom, width
 * and height.
 */
using UnityEngine.Scripting; 

namespace FENNERA {
    public class ScreenArea
    {
        [Preserve]
        public double left;
        [Preserve]
        public double right;
        [Preserve]
        public double top;
        [Preserve]
        public double bottom;
        [Preserve]
        public double width;
        [Preserve]
        public double height;
    }

    public class ScreenInfo
    {
        [Preserve]
        public double pixelRatio;
        [Preserve]
        public double screenWidth;
        [Preserve]
        public double screenHeight;
        [Preserve]
        public double statusBarHeight;
        public ScreenArea safeArea;
        public ScreenArea menuArea;
    }

}
