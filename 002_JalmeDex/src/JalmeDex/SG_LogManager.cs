/*
 * Batches log entries and sends them through LogNetDao. SendLog builds an entry stamped with the
 * current user and server. Entries flagged for merging are staged in _mergeList, where a matching
 * entry is overwritten. All other entries go to _msgs, where a matching entry is appended to. Each
 * frame a coroutine moves staged entries into _msgs. Once more than 30 seconds of unscaled time
 * pass, every pending entry for the current user and server is sent and the list is cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DataNet;
using UnityEngine;

namespace JalmeDex
{
    public class SG_LogManager : MonoBehaviour
    {
        private static SG_LogManager _instance;

        public static SG_LogManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("SG_LogManager").AddComponent<SG_LogManager>();
                    _instance.gameObject.hideFlags = HideFlags.HideAndDontSave;
                }
                return _instance;
            }
        }

        private const float DELAY = 30f;
        private float _curTime = 0;
        private List<LogMsg> _msgs = new List<LogMsg>();
        private List<LogMsg> _mergeList = new List<LogMsg>();
        void Awake()
        {
            // The sending loop starts when the instance wakes, so the first access to Instance
            // also starts the 30-second cycle.
            StopAllCoroutines();
            StartCoroutine(delaySendLogs());
        }

        public void SendLog(LogTag logTag, LogScene logScene, LogSourceType logSourceType, string title, string info,
            Action<int> onFinish,bool sendImmediately=false, bool needMerge = false)
        {
            LogMsg msg = new LogMsg()
            {
                logTag = logTag, logScene = logScene, logSourceType = logSourceType, title = title, info = info,
                userID = Game_SaveLoad.rwRoleId_real, serverName = Ex_DataNetOp.getServerName(), onFinish = onFinish,
                sendNow = sendImmediately
            };
            if (needMerge)
            {
                AddMergeLog(msg);
            }
            else
            {
                AddALog(msg);
            }
        }

        public void AddMergeLog(LogMsg msg)
        {
            for (int i = 0; i < _mergeList.Count; i++)
            {
                if (_mergeList[i].updateMsg(msg))
                {
                    return;
                }
            }

            _mergeList.Add(msg);
        }

        private void AddALog(LogMsg newMsg)
        {
            bool needToAdd = true;
            // Only the first matching entry absorbs the new one. With sendNow, the merged entry
            // goes out at once and is removed. Removing during the foreach is harmless because the
            // method returns right away.
            foreach (var oldMsg in _msgs)
            {
                if (oldMsg.addMsg(newMsg))
                {
                    needToAdd = false;
                    if (newMsg.sendNow)
                    {
                        sendALog(oldMsg);
                        _msgs.Remove(oldMsg);
                        return;
                    }
                    break;
                }
            }

            if (needToAdd)
            {
                if (newMsg.sendNow)
                {
                    sendALog(newMsg);
                    return;
                }
                _msgs.Add(newMsg);
            }
        }

        IEnumerator delaySendLogs()
        {
            while (true)
            {
                yield return null;
                // Unscaled time keeps the 30-second window counting even when the game's time
                // scale is zero.
                _curTime += Time.unscaledDeltaTime;
                foreach (var msg in _mergeList)
                {
                    AddALog(msg);
                }

                _mergeList.Clear();

                if (_curTime > DELAY)
                {
                    SendAllLogs();
                }
            }
        }

        public void SendAllLogs()
        {
            _curTime = 0;
            foreach (var msg in _msgs)
            {
                // Entries recorded under another server or user are dropped without sending,
                // because the whole list is cleared afterward.
                if (msg.serverName != Ex_DataNetOp.getServerName() || msg.userID != Game_SaveLoad.rwRoleId_real)
                    continue;
                sendALog(msg);
            }

            _msgs.Clear();
        }

        private void sendALog(LogMsg msg)
        {
            LogNetDao.sendLog(msg.logTag,
                msg.logScene,
                msg.logSourceType, msg.title,
                msg.info, (result) =>
                {
                    Ex_DataNetOp.sendGaServerCallBack(result);
                    msg.onFinish?.Invoke(result);
                });
        }

        void OnDestroy()
        {
            // Flushes pending entries on destroy; entries still waiting in _mergeList are not part
            // of this flush.
            SendAllLogs();
        }
    }
}
