/*
 * Offers feedback features through a registered handle. UnReadNum reads a handle synchronously
 * with GetItem and falls back to 0. ShowFeedbackView obtains a handle asynchronously and chains
 * its promise. This class registers no default handle.
 */
namespace FENNERA.Executor
{
    /// <summary>
    /// 反馈执行器
    /// </summary>
    public class FeedbackExecutor : SingletonExecutor<FeedbackExecutor, FeedbackExecutor.Handle>
    {
        public interface Handle : Priority
        {
            /// <summary>
            /// 未读数量
            /// </summary>
            int UnReadNum { get; }

            /// <summary>
            /// 显示反馈界面
            /// </summary>
            SGPromise<bool> ShowFeedbackView(Language language, FeedbackParam param);
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static bool IsSupport => Instance.IsEffective;

        /// <summary>
        /// 未读数量(没有处理器或负数时为0)
        /// </summary>
        public static uint UnReadNum
        {
            get
            {
                var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
                if (item == null) return 0;
                int num = item.UnReadNum;
                // The check comes before the cast so negatives give 0 instead of wrapping: -3
                // gives 0, and 5 gives 5.
                return num > 0 ? (uint)num : 0;
            }
        }

        public static SGPromise<bool> ShowFeedbackView(Language language, FeedbackParam param)
        {
            // language and param reach the handle unchanged once GetItemAsync resolves.
            return Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback))
                .Then(item => item.ShowFeedbackView(language, param));
        }
    }
}
