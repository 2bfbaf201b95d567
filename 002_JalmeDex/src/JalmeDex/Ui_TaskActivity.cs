/*
 * Shows the first task activity. On each enable it reports the guild level to the task system,
 * writes the activity time and rebuilds one row per entry in rTaskActivitiesCfg._taskCfg. Rows are
 * clones of the hidden template _item, pooled and reused.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_TaskActivity : MonoBehaviour {
        [SerializeField]
        private Text _timeText;

        [SerializeField]
        private Ui_TaskActivity_Item _item;

        private List<Ui_TaskActivity_Item> _itemList = new List<Ui_TaskActivity_Item>();

        private void OnEnable() {
            CheckS7LvTask();
            Init();
            Refresh();
        }

        public void Init() {
            _item.gameObject.SetActive(false);

            CommonCode.Ex.textSet(_timeText, Vals_GameActivity.Inst.rTaskActivitiesCfg.GetStrActivityTime());
        }

        /// <summary>
        /// Pooled rows are hidden first, so a shorter config leaves its extra rows off. Each row
        /// used is initialized and then set active.
        /// </summary>
        public void Refresh() {
            //状态初始化
            foreach (var item in _itemList) {
                item.gameObject.SetActive(false);
            }

            var acCfg = Vals_GameActivity.Inst.rTaskActivitiesCfg;
            for (int i = 0; i < acCfg._taskCfg.Length; i++) {
                if (i >= _itemList.Count) {
                    var tempItem = GameObject.Instantiate(_item, _item.transform.parent);
                    _itemList.Add(tempItem);
                }

                _itemList[i].Init(acCfg._taskCfg[i]);
                _itemList[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Returns with no event when there is no guild info. Otherwise only the level out of
        /// CalGangLv is used, and it is sent as a knightTeamLv task event so that level tasks see
        /// current values before rows are drawn.
        /// </summary>
        public void CheckS7LvTask() {
            if (Season7.S7Data.Data.gangInfo == null)
                return;

            var exp = Season7.S7Data.Data.gangInfo.exp;
            int lv;
            bool isMaxLv;
            long diffExp;
            float percent;
            SingletonConfig<Season7.S7Config>.instance.data.CalGangLv(exp, out lv
                , out isMaxLv, out diffExp, out percent);

            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.knightTeamLv, 0, lv);
        }
    }
}
