/*
 * Lists gang fight battle records and draws each one as a row of text and star icons. Show stores
 * a one-shot hide callback, then Reload and Refresh run in that order. Refresh draws at once from
 * the records S7Data already holds. Reload fetches new records through S7Dao only when S7Data
 * reports them expired, and redraws after a successful load. Each row is a clone of the inactive
 * template itemPre. S7BattleRecordItem fills one row from a record, and S7UIStar shows one of
 * three star states by switching its child roots.
 */
using CommonCode;
using Season2;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season7
{
    /// <summary>
    /// s7战报界面
    /// </summary>
    [Path("Canvas_S7/S7BattleRecordCanvas", true, true)]
    public class S7BattleRecordCanvas : AS7ComCanvas<S7BattleRecordCanvas>
    {
        /// <summary>
        /// Template row, hidden in Start so that only clones made by Refresh are visible; clones
        /// are placed under the template's parent.
        /// </summary>
        public S7BattleRecordItem itemPre;
        /// <summary>
        /// Clones from the last Refresh. They are destroyed at the start of the next Refresh so
        /// repeated refreshes do not stack duplicate rows.
        /// </summary>
        List<S7BattleRecordItem> _nowList = new List<S7BattleRecordItem>();
        /// <summary>
        /// Hide invokes this and then clears it, so a later plain Show() does not fire the old
        /// callback again.
        /// </summary>
        System.Action _onHide;

        protected override void Start()
        {
            base.Start();
            itemPre.gameObject.SetActive(false);
        }

        public override void Hide()
        {
            base.Hide();
            _onHide?.Invoke();
            _onHide = null;
        }

        public void Show(System.Action onHide)
        {
            _onHide = onHide;
            Show();
        }

        public override void Show()
        {
            base.Show();
            // Refresh draws cached data right away. If Reload starts an async load, its callback
            // runs Refresh again once the load succeeds.
            Reload();
            Refresh();
        }

        public void Refresh()
        {
            foreach (var entity in _nowList)
            {
                Destroy(entity.gameObject);
            }
            _nowList.Clear();
            for (int i = 0; i < S7Data.Data.friendRecords.Count; i++)
            {
                var record = S7Data.Data.friendRecords[i];
                var useinfo = S7Data.Data.GetFriendMemberInfoByUserGId(record.globalId);
                if (useinfo == null)
                {//不显示退帮玩家
                    continue;
                }
                // Rows are added in friendRecords order. A record is skipped when its member
                // lookup returned null.
                var item = Instantiate(itemPre, itemPre.transform.parent);
                item.Show(record);
                _nowList.Add(item);
            }
        }

        void Reload()
        {
            //检查是否过期
            if (!S7Data.Data.IsExpiredBattleRecord())
            {
                return;
            }
            //过期就加载战报
            S7Dao.LoadBattleRecord((code) =>
            {
                if (code == 0)
                {
                    // Unity's overloaded null check is true for a destroyed canvas, so a reply
                    // that arrives after destruction or while the canvas is inactive redraws
                    // nothing. A non-zero code leaves the current rows as they are.
                    if (this != null && gameObject.activeInHierarchy)
                    {
                        Refresh();
                    }
                }
            });
        }
    }

    /// <summary>
    /// s7战报条目
    /// </summary>
    public class S7BattleRecordItem : MonoBehaviour
    {
        public Text lvTxt;
        public Text nameTxt;
        public Text pointTxt;
        public Text timeTxt;
        public S7UIStar[] stars = new S7UIStar[0];

        public DataNet.GangFightRecordEntity record
        {
            get; private set;
        }

        public void Show(DataNet.GangFightRecordEntity recordEntity)
        {
            gameObject.SetActive(true);
            record = recordEntity;
            // There is no null check here; this relies on Refresh having already skipped records
            // whose member info is missing.
            string playerName = S7Data.Data.GetFriendMemberInfoByUserGId(recordEntity.globalId).gameUserName;
            // Fallback level, shown when parsing showData throws, because the catch swallows the
            // error.
            int roleLv = 70;
            try
            {
                var showData = UnityEngine.JsonUtility.FromJson<S7BattleShowDataEntity>(recordEntity.showData);
                roleLv = showData.roleLv;
            }
            catch { }
            nameTxt.text = playerName;
            lvTxt.text = "Lv:" + roleLv;
            var pointName = CommonCode.Ex.local("s7_battlePoint") + recordEntity.attackStrongNum;
            pointTxt.text = pointName;
            // attackStrongNum is used 1-based, so point 3 reads enemy data at index 2. The star
            // limit defaults to 5 when no data is found.
            var data = S7Data.Data.GetEnemyBPData(recordEntity.attackStrongNum-1);
            int limitNum = 5;
            if (data != null) {
                limitNum = data.limitNum;
            }
            // Example with starNum 2, killNum 4 and limit 5: stars 0–1 are Valid, 2–3 are Kill, 4
            // is InValid, and any slot beyond the limit is hidden. If killNum is not above
            // starNum, no Kill stars appear.
            for (int i = 0; i < stars.Length; i++)
            {
                if (i < limitNum)
                {
                    stars[i].gameObject.SetActive(true);
                    int maxCount = Mathf.Max(recordEntity.starNum, recordEntity.killNum);
                    if (i < recordEntity.starNum)
                    {
                        stars[i].Show(S7RecordStarType.Valid);
                    }
                    else if (i < maxCount)
                    {
                        stars[i].Show(S7RecordStarType.Kill);
                    }
                    else
                    {
                        stars[i].Show(S7RecordStarType.InValid);
                    }
                }
                else
                {
                    stars[i].gameObject.SetActive(false);
                }
            }
            var timeStr = S7DateUtil.GetTimeDes(recordEntity.createTime);
            timeTxt.text = timeStr;
        }
    }

    public class S7UIStar : MonoBehaviour
    {
        public GameObject invalidRoot;
        public GameObject validRoot;
        public GameObject killRoot;
        /// <summary>
        /// Exactly one root is active afterwards. Any type other than Kill or Valid shows the
        /// invalid root.
        /// </summary>
        public void Show(S7RecordStarType type)
        {
            switch (type)
            {
                case S7RecordStarType.Kill:
                    invalidRoot.SetActive(false);
                    validRoot.SetActive(false);
                    killRoot.SetActive(true);
                    break;
                case S7RecordStarType.Valid:
                    invalidRoot.SetActive(false);
                    validRoot.SetActive(true);
                    killRoot.SetActive(false);
                    break;
                default:
                    invalidRoot.SetActive(true);
                    validRoot.SetActive(false);
                    killRoot.SetActive(false);
                    break;
            }
        }
    }
}
