using FENNERA.Executor;

namespace FENNERA.Bridge
{
    /// <summary>
    /// Managed feedback handle, used when the native side has no feedback view: there is no
    /// unread count and showing the view is not supported.
    /// </summary>
    internal class FeedbackAdapter : FeedbackExecutor.Handle, Priority
    {
        public string ModuleName => this.GetType().Name;

        public int Priority => 1;

        public int UnReadNum => 0;

        public SGPromise<bool> ShowFeedbackView(Language language, FeedbackParam param)
        {
            return SGPromise<bool>.Reject(SGException.NotSupportException);
        }
    }
}
