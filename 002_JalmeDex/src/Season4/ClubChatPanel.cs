/*
 * Shows club chat as notes laid out in three columns and keeps the view current by polling.
 * Enabling rebuilds every stored chat and requests new ones; Update polls again after 20 seconds,
 * or after 10 following a failed request. Chats from the server are merged into the shared season
 * data, and only those not yet shown are created. Sending posts the text and, on success, adds a
 * local copy to both the view and the stored chats.
 */
using DataNet;
using CommonCode;
using Season2;
using Season4;
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using JalmeDex;

namespace Season4
{
    public class ClubChatPanel : MonoBehaviour
    {
        public ClubChatItem itemPre;
        public InputField msgInput;

        public float hAdd = 50;
        public float xOff = 300;
        public Vector2 hRange = new Vector2(3, 5);

        /// <summary>
        /// _nowObjs holds created notes, oldest first; _ids holds the chat ids shown, used to skip
        /// duplicates; _heights holds the filled height of the left, middle and right columns.
        /// </summary>
        private List<GameObject> _nowObjs = new List<GameObject>();
        private List<int> _ids = new List<int>();
        private float[] _heights = new float[3];

        private float _nextLoadTime;

        void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            this.Refresh();
            this.LoadChats();
        }

        private void Update()
        {
            if(this._nextLoadTime < Time.realtimeSinceStartup)
            {
                this.LoadChats();
            }
        }

        private void LoadChats()
        {
            // Schedules the next poll before the request returns, so Update starts no other
            // request in the meantime unless 20 seconds pass.
            this._nextLoadTime = Time.realtimeSinceStartup + 20;
            var time = DateUtil.ParseDateTimeOrZero(Season4Data.Data.lastGetChatTime);
            // Requests chats from 30 days before the last fetch time, an overlapping window; chats
            // already shown are filtered out by id in RefreshFromId.
            time = time.AddDays(-30);
            var lastTimeStr = DateUtil.FormateDateTime(time);
            ClubNetDao.GetTalks(Season4Data.Data.clubInfo.id, lastTimeStr, (result, list) =>
            {
                if (result == 0)
                {
                    var now = Game_SaveLoad.rDateNow;
                    var getTime = DateUtil.FormateDateTime(now);
                    // Records the fetch time only on success, so a failure retries from the same
                    // point.
                    Season4Data.Data.lastGetChatTime = getTime;
                    if (list.Count > 0)
                    {
                        Season4Data.Data.AddChats(list);
                        var first = list[0];
                        this.RefreshFromId(first.id);
                    }
                }
                else
                {
                    // After a failure the next poll comes in 10 seconds instead of 20.
                    _nextLoadTime = Time.realtimeSinceStartup + 10;
                }
            });
        }

        private void Clear()
        {
            foreach (var item in _nowObjs)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            _nowObjs.Clear();
            _ids.Clear();
        }

        private void Refresh()
        {
            this.Clear();
            // Resets the column heights so the rebuild starts from the top.
            _heights = new float[3];
            for (int i = 0;i < Season4Data.Data.chats.Count; i++)
            {
                var data = Season4Data.Data.chats[i];
                this.CreateTalk(data);
            }
        }

        private void CreateTalk(S4ChatUserDomain chatDomain)
        {
            if(chatDomain == null)
            {
                return;
            }
            try
            {
                var item = Instantiate(itemPre, itemPre.transform.parent);
                item.Show(chatDomain);
                _nowObjs.Add(item.gameObject);
                _ids.Add(chatDomain.id);
                // Makes each new note the first sibling, so it renders behind notes created
                // earlier.
                item.transform.SetAsFirstSibling();
                if (_nowObjs.Count > 500)
                {
                    var first = _nowObjs[0];
                    _nowObjs.RemoveAt(0);
                    Destroy(first);
                } //先进来到后面, 多的删除前面

                //选择最低的一个位置插入
                int index = 0;
                // Picks the shortest column, with ties going to the lower index because the
                // comparison is strict; for example, heights [100, 80, 80] pick index 1.
                float minH = _heights[0];
                for (int i = 1; i < _heights.Length; i++)
                {
                    if (_heights[i] < minH)
                    {
                        index = i;
                        minH = _heights[i];
                    }
                }

                // Column 0 sits at -xOff, column 1 at 0 and column 2 at +xOff.
                float x = 0;
                if (index == 0)
                {
                    x = -xOff;
                }
                else if (index == 2)
                {
                    x = xOff;
                }

                // Adds a random gap from hRange above the note. For example, a column height of 80
                // and a gap of 4 place the note at y -84, and that column then grows by the note's
                // height plus 4.
                var nextH = UnityEngine.Random.Range(hRange.x, hRange.y);
                var pos = new Vector2(x, -(minH + nextH));
                (item.transform as RectTransform).anchoredPosition = pos;
                _heights[index] += item.height + nextH;
                // The container grows to the tallest column plus hAdd, so scrolling covers every
                // note.
                float maxH = 0;
                for(int i = 0;i < _heights.Length; i++)
                {
                    if(maxH < _heights[i])
                    {
                        maxH = _heights[i];
                    }
                }

                var parRt = itemPre.transform.parent as RectTransform;
                var parentSize = parRt.sizeDelta;
                parentSize.y = maxH + hAdd;
                parRt.sizeDelta = parentSize;

            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Creates notes, in stored order, for stored chats whose id is at least the given id and
        /// that are not shown yet.
        /// </summary>
        private void RefreshFromId(int id)
        {
            for (int i = 0; i < Season4Data.Data.chats.Count; i++)
            {
                var item = Season4Data.Data.chats[i];
                if(item.id >= id && !_ids.Contains(item.id))
                {
                    this.CreateTalk(item);
                }
            }
        }

        public void SendMsg()
        {
            var msg = msgInput.text;
            // The text is filtered first; a message that is empty or only whitespace after
            // filtering is not sent.
            msg = CommonCode.Lang_Sensitive.getSafeStr(msg);
            if(string.IsNullOrEmpty(msg.Trim()))
            {
                return;
            }
            // The input is cleared before the server replies.
            this.msgInput.text = "";
            ClubNetDao.Talk(Season4Data.Data.userGId, msg, (result, id) =>
            {
                if(result == 0)
                {
                    this.msgInput.text = "";
                    var timeStr = DateUtil.FormateDateTime(Game_SaveLoad.rDateNow);
                    // Builds the local entry from the returned id and the player's own name and
                    // member id, so it displays in the self layout.
                    S4ChatUserDomain data = new S4ChatUserDomain();
                    data.id = id;
                    data.memberId = Season4Data.Data.memberId;
                    data.createTime = timeStr;
                    data.userName = Season4Data.Data.userName;
                    data.content = msg;
                    this.CreateTalk(data);
                    var list = new List<S4ChatUserDomain>()
                    {
                        data
                    };
                    Season4Data.Data.AddChats(list);
                }
                else
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_chat_sendFailed"));
                }
            });
            
        }
    }
}
