/*
 * Dispatches received messages to handlers registered per id, and runs work on the thread that
 * calls Update. MsgHandlerTrigger and RunOnMainThread only append to a locked queue. Each Update
 * first runs every registered per-frame callback and then drains that queue. A registered handler
 * therefore never runs inside MsgHandlerTrigger; it runs on a following Update, in registration
 * order, and each handler gets the same Message object.
 */
using Network.Msg;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Network
{
    public class MsgHandlerManager : IManager
    {
        private object mLock = new object();
        /// <summary>
        /// Shared between producer threads and Update; every access holds mLock.
        /// </summary>
        private List<Action> actions = new List<Action>();

        /// <summary>
        /// Maps a message id to a List of Action&lt;Message&gt;; an id can still map to an empty
        /// list after removals.
        /// </summary>
        private Hashtable msgHandler = new Hashtable();
        public List<Action> UpdateFuncs = new List<Action>();
        public Action OnGUIFunc;
        public Action FixedUpdateFunc;
        public Action LateUpdateFunc;

        public void MsgHandlerTrigger(Message msg)
        {
            if (msgHandler.ContainsKey(msg.getId()))
            {
                List<Action<Message>> actions = (List<Action<Message>>)msgHandler[msg.getId()];
                if (actions.Count > 0)
                {
                    foreach (Action<Message> act in actions)
                    {
                        try
                        {
                            // Only queuing happens here, so this catch sees no handler exceptions;
                            // those are caught and logged in Update.
                            RunOnMainThread(() => act?.Invoke(msg));
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError(ex);
                        }
                    }
                }
                else
                {
                    // A list emptied by RemoveMsgHandler ends up here and logs the same no-handler
                    // error as an unknown id.
                    Debug.LogError("消息指令【" + msg.getId() + "】没有相关处理");
                }
            }
            else
            {
                Debug.LogError("消息指令【" + msg.getId() + "】没有相关处理");
            }
        }

        /// <summary>
        /// 注册顺序触发函数
        /// </summary>
        public void RegistUpdate(Action update)
        {
            this.UpdateFuncs.Add(update);
        }

        public void RemoveUpdate(Action update) 
        {
            this.UpdateFuncs.Remove(update);
        }

        public void RegistHandler(int msgId,Action<Message> action)
        {
            List<Action<Message>> LTempAction = (List<Action<Message>>)msgHandler[msgId];
            if (LTempAction == null)
            {
                LTempAction = new List<Action<Message>>();
                // The list is created on the first registration for an id and kept even when it is
                // later emptied.
                msgHandler.Add(msgId, LTempAction);
            }
            // Duplicates are kept, so adding one delegate twice invokes it twice.
            LTempAction.Add(action);
        }

        public bool RemoveMsgHandler(int msgId,Action<Message> action)
        {
            List<Action<Message>> LTempAction = (List<Action<Message>>)msgHandler[msgId];
            if (LTempAction != null)
            {
                if (LTempAction.Contains(action))
                {
                    // List.Remove drops only the first matching entry, and the method returns true
                    // whether or not anything was removed.
                    LTempAction.Remove(action);
                }
            }
            return true;
        }

        public bool RemoveMsgHandlerAll(int msgId) 
        {
            if (msgHandler.ContainsKey(msgId)) 
            {
                msgHandler.Remove(msgId);
            }
            return true;
        }

        public void RemoveHandlerAll()
        {
            msgHandler.Clear();
        }

        void OnGUI()
        {
            if (OnGUIFunc != null) OnGUIFunc();
        }

        void Update()
        {
            //每帧执行方法
            if(UpdateFuncs.Count > 0) 
            {
                // Count is read on every pass, so callbacks added during the loop run in this same
                // Update.
                for (int i = 0; i < UpdateFuncs.Count; i++)
                {
                    UpdateFuncs[i]?.Invoke();
                }
            }
            //执行线程安全队列
            List<Action> mActions = new List<Action>();
            // The queue is copied and cleared under the lock and run outside it, so other threads
            // can keep queuing while actions run. Anything queued meanwhile waits for the next
            // Update.
            lock (mLock)
            {
                mActions.AddRange(actions);
                actions.Clear();
            }
            foreach (var action in mActions)
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        void FixedUpdate()
        {
            if (FixedUpdateFunc != null) FixedUpdateFunc();
        }
        void LateUpdate()
        {
            if (LateUpdateFunc != null) LateUpdateFunc();
        }

        public void RunOnMainThread(Action act)
        {
            lock (mLock)
            {
                actions.Add(act);
            }
        }
        public void RunCoroutineOnMainThread(object obj)
        {
            var co = obj as IEnumerator;
            if (co == null)
                return;
            lock (mLock)
            {
                // StartCoroutine is deferred until Update drains the queue, and a non-IEnumerator
                // argument is dropped silently.
                actions.Add(() => StartCoroutine(co));
            }
        }
    }
}
