/*
 * Interface for the callbacks a scroll view raises while dragging and decelerating; each method
 * receives the scroll view that raised it.
 */
namespace FENNERA.Kit
{
    public interface SGScrollViewDelegate
    {
        void ScrollViewWBeginDragging(SGScrollView scrollView);

        void ScrollViewDidScroll(SGScrollView scrollView);

        void ScrollViewDidEndDragging(SGScrollView scrollView);

        void ScrollViewWillBeginDecelerating(SGScrollView scrollView);

        void ScrollViewDidEndDecelerating(SGScrollView scrollView);
    }
}
