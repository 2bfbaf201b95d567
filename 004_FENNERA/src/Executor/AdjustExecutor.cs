/*
 * Forwards attribution queries and tracking events to registered Adjust handlers. Queries go to
 * the one enabled handler with the highest priority and come back as promises. CustomEvent and
 * Event_Revenue are sent to every enabled handler, highest priority first.
 */
using UnityEngine;
using UnityEngine.Networking;
using static System.Net.Mime.MediaTypeNames;

namespace FENNERA.Executor
{
    /// <summary>
    /// Adjust执行器
    /// </summary>
    public class AdjustExecutor : SingletonExecutor<AdjustExecutor, AdjustExecutor.Handle>
    {
        /// <summary>
        /// adjust处理器
        /// </summary>
        public interface Handle : Priority
        {
            /// <summary>
            /// Promise results let a handler answer later instead of blocking the caller.
            /// </summary>
            SGPromise<string> GetAdjustAdid();
            SGPromise<string> GetGoogleAdId();
            SGPromise<AdjustAttribution> GetAdjustAscribe();
            void CustomEvent(string eventName);
            void Event_Revenue(string token, float price, string currency, string transactionId);
        }
        /// <summary>
        /// 注册处理
        /// </summary>
        /// <param name="handle"></param>
        public static void RegisterHandle(Handle handle)
        {
            // Registering the same handler twice has no effect; handlers with priority zero or
            // below stay stored but are ignored by every query and event.
            Instance.Register(handle);
        }

        /// <summary>
        /// 移除处理
        /// </summary>
        /// <param name="handle"></param>
        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        /// <summary>
        /// 判断adjust是否有效
        /// </summary>
        public static bool IsSupport { get { return Instance.IsEffective; } }
        /// <summary>
        /// 获取adjust的Adid
        /// </summary>
        public static SGPromise<string> Adid
        {
            get{
                // GetItemAsync gives a rejected promise carrying "no executable objects" when no
                // handler is enabled, so the chain starts from that rejection instead of a null
                // handler.
                var item = Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback));
                return item.Then((item) => {
                    return item.GetAdjustAdid();
                });
            }
        }
        /// <summary>
        /// 获取googleAdId
        /// </summary>
        public static SGPromise<string> GoogleAdId
        {
            get
            {
                var item = Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback));
                return item.Then((item) => {
                    return item.GetGoogleAdId();
                });
            }
        }

        /// <summary>
        /// 获取归因信息
        /// </summary>
        public static SGPromise<AdjustAttribution> AdjustAttribution { get {
                // The handler is chosen again on each read, so a newly registered handler with a
                // higher priority answers the next read.
                var item = Instance.GetItemAsync(new GetItemParam(ExecuteType.ChainFlashback));
                return item.Then((item) => {
                    return item.GetAdjustAscribe();
                });
            } }



        /// <summary>
        /// 自定义事件
        /// </summary>
        /// <param name="eventName"></param>
        public static void CustomEvent(string eventName)
        {
            // Every enabled handler receives the event, highest priority first; a handler that
            // throws is logged and the others still run.
            Instance.SyncExecuteAll((handle) => {
                handle.CustomEvent(eventName);
            });
        }

        /// <summary>
        /// Ealy Check事件
        /// 玩家要参与广告激励和游戏内购买时，调用该事件来计算ROAS
        /// </summary>
        /// <param name="token">准备好的Token</param>
        /// <param name="price">商品金额</param>
        /// <param name="currency">货币</param>
        /// <param name="transactionId">订单ID</param>
        public static void Event_Revenue(string token,float price,string currency,string transactionId)
        {
            // No conversion or checking happens here; each enabled handler gets the same four
            // values.
            Instance.SyncExecuteAll((handle) => {
                handle.Event_Revenue(token, price, currency, transactionId);
            });
        }

    }


}
