/*
 * Confirmation canvas for resetting one goblin to level 1. Show totals the ores spent on every
 * level below the current one, lists each ore type with a nonzero total, and prices the reset in
 * gold. UI_OkBttClick checks the gold and removes it, sets level 1, adds the totals back as ore,
 * and saves. It then destroys the canvas and invokes the onHide callback.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    [Season2.Path("Canvas_S6/S6ResetGoblinCanvas", true, true)]
    public class S6ResetGoblinCanvas : Season2.AComCanvas<S6ResetGoblinCanvas>
    {
        /// <summary>
        /// Rows from the previous Show; they are destroyed and rebuilt on every Show, so reopening
        /// never duplicates rows.
        /// </summary>
        private List<S6ReturnOreCanvasItem> _nowItems = new List<S6ReturnOreCanvasItem>();

        public Text titleTxt;

        public Text desTxt;

        public S6ReturnOreCanvasItem itemPre;

        /// <summary>
        /// Ore totals indexed by ore type 0 to 3, filled in Show and read again on OK.
        /// </summary>
        private int[] _oreCounts;

        private int _goblinIndex = 0;

        private DInt _cost;

        private Action _onHide;

        // Start is called before the first frame update
        void Start()
        {
            itemPre.gameObject.SetActive(value: false);
        }

        public void Show(int goblinIndex, Action onHide)
        {
            this._onHide = onHide;
            _goblinIndex = goblinIndex;
            gameObject.SetActive(value: true);

            int i;
            int j;
            foreach (var item in _nowItems)
            {
                if (item != null)
                {
                    UnityEngine.Object.Destroy(item.gameObject);
                }
            }
            _nowItems.Clear();

            // The fixed size of four means each level's needOres may have at most four entries, or
            // the sum below throws.
            _oreCounts = new int[4];
            S6GoblinConfig goblin = SingletonConfig<S6Config>.instance.GetGoblin(_goblinIndex);
            int curLv = S6Data.Data.GetGoblinDataLv(_goblinIndex);

            var roleName = goblin.roleRef.loaded.GetComponent<JalmeDex.Game_Role>().rGameName.local();

            var title = "s6_resetGoblin_title".local();
            title = string.Format(title, roleName);
            titleTxt.text = title;
            var des = "s6_resetGoblin_des".local();
            // Example: a goblin at level 3 with resetGoblinLvCost 100 costs (3 − 1) × 100 = 200
            // gold. A goblin at level 1 costs 0.
            _cost = (curLv - 1) * SingletonConfig<S6Config>.instance.data.resetGoblinLvCost;
            des = string.Format(des, _cost);
            desTxt.text = des;

            // Levels are refunded up to the current one, not including it. At curLv 3 the loop
            // sums lvs[0] and lvs[1]; at curLv 1 it sums nothing.
            for (i = 0; i < curLv - 1; i++)
            {
                S6GoblinLvData lvData = goblin.lvs[i];
                for (j = 0; j < lvData.needOres.Length; j++)
                {
                    _oreCounts[j] += lvData.needOres[j];
                }
            }
            
            for (i = 0; i < 4; i++)
            {
                if (_oreCounts[i] > 0)
                {
                    // Rows appear only for ore types with a positive total, in type order; the
                    // index is cast to S6OreType for the row.
                    S6ReturnOreCanvasItem item = UnityEngine.Object.Instantiate(itemPre, itemPre.transform.parent);
                    item.gameObject.SetActive(value: true);
                    item.Show((S6OreType)i, _oreCounts[i]);
                    _nowItems.Add(item);
                }
            }
        }

        public void Hide()
        {
            // Destroy takes effect at the end of the frame, so the callback still runs while this
            // object exists.
            Destroy(gameObject);
            _onHide?.Invoke();
        }

        public void UI_OkBttClick()
        {

            // On insufficient gold nothing changes and the canvas stays open.
            if(JalmeDex.Game_SaveLoad.rwGold < _cost)
            {
                "tip_needMoreGold".local().showTip();
                return;
            }
            // Gold is taken and the level reset before ores are added back, and both saves run
            // only after every change, so they record the full reset together.
            JalmeDex.Game_SaveLoad.rwGold -= _cost;
            S6Data.Data.SetGoblinDataLv(_goblinIndex, 1);
            for (int i = 0; i < 4; i++)
            {
                if (_oreCounts[i] > 0)
                {
                    S6Dao.AddOre(i, _oreCounts[i]);
                }
            }

            
            S6Dao.Save();
            JalmeDex.Game_SaveLoad.save();
            Hide();

        }
    }
}
