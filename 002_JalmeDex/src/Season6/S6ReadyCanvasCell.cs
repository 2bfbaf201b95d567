/*
 * Drives one goblin card in a hiring list. Show stores the goblin index and fills in levels,
 * compensation bonus, recommended depth, lock state and hire state from S6Config and S6Data, plus
 * the name and description from the goblin's role prefab. Hire and fire clicks only pass this cell
 * on to the callbacks its owner assigns. The description buttons forward to readyCanvas, which the
 * owner must also set because it is not serialized. Refresh can be called again after hires change
 * to update the counts.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season6
{
    public class S6ReadyCanvasCell : MonoBehaviour
    {
        [NonSerialized]
        public S6ReadyCanvas readyCanvas;
        public Action<S6ReadyCanvasCell> onHireClickEvent;
        public Action<S6ReadyCanvasCell> onFireClickEvent;
        /// <summary>
        /// Compensation badges, which are shown with their texts only while cpNum2 is above zero.
        /// </summary>
        public GameObject[] compensateLvRoots;
        public Text[] compensateLvTxts;
        public GameObject lockedRoot;
        public GameObject selectRoot;
        public GameObject normalRoot;
        public Transform selectInfoBttPos;
        public Transform normalInfoBttPos;
        public Text[] lvTxts;
        public Text[] nameTxts;
        public Text[] recommendTxts;
        public S6GoblinUpCellIcon[] roleSkAnis;
        public Text[] desTxts;
        public Text fireBttTxt;
        public Text hireBttTxt;
        public Text hireCountTxt;
        public Text unlockLabelTxt;

        public RectTransform root;


        private int _goblinIndex;

        public int goblinIndex => _goblinIndex;

        /// <summary>
        /// Follows whichever info button is visible: the selected layout's when it is active in the
        /// hierarchy, otherwise the normal one.
        /// </summary>
        public Transform infoBttPos
        {
            get
            {
                if (selectInfoBttPos.gameObject.activeInHierarchy)
                {
                    return selectInfoBttPos;
                }

                return normalInfoBttPos;
            }
        }

        public void Show(int goblinIndex)
        {
            _goblinIndex = goblinIndex;
            Refresh();
            RefreshRoleShow();
            foreach (var cell in roleSkAnis)
            {
                cell.Show(goblinIndex);
            }
        }

        void RefreshRoleShow()
        {
            var goblinConfig = SingletonConfig<S6Config>.instance.GetGoblin(_goblinIndex);
            //随从显示这里暂时改为直接取配置
            var game_role = goblinConfig.roleRef.loaded.GetComponent<JalmeDex.Game_Role>();
            var nameC = game_role.rGameName.local();
            foreach (var item in this.nameTxts)
            {
                item.text = nameC;
            }

            // An empty description key falls back to the prefab's object name plus "_des", which
            // is then localized.
            string desCStr = game_role.rGameDesc;
            if (string.IsNullOrEmpty(desCStr))
            {
                desCStr = game_role.name + "_des";
            }

            var desC = desCStr.local();
            foreach (var item in this.desTxts)
            {
                item.text = desC;
            }

            foreach (var item in roleSkAnis)
            {
                item.Show(goblinIndex);
            }
        }

        /// <summary>
        /// Counts how many times this goblin appears in battleGoblins. The same goblin can be hired
        /// more than once, and 0 means it is unhired.
        /// </summary>
        int GetSelectCount()
        {
            var selectCount = 0;
            foreach (var item in S6Data.Data.battleGoblins)
            {
                if (item == _goblinIndex)
                {
                    selectCount++;
                }
            }

            return selectCount;
        }

        public void Refresh()
        {
            ///刷新等级
            var goblinConfig = SingletonConfig<S6Config>.instance.GetGoblin(_goblinIndex);
            var goblinLv = S6Data.Data.GetGoblinDataLv(_goblinIndex);
            var compensateLv = 0;
            // While compensation remains (cpNum2 above zero), the card shows a bonus up to the
            // highest level allowed one depth past maxDepth. Example: an allowed maximum of 7 and
            // a current level of 4 give "+3"; at level 7 or higher it shows "+0".
            if (S6Data.Data.cpNum2 > 0)
            {
                var maxLv = goblinConfig.GetCanUpMaxLv(S6Data.Data.maxDepth + 1);
                if (maxLv > goblinLv)
                {
                    compensateLv = maxLv - goblinLv;
                }

                foreach (var txt in compensateLvTxts)
                {
                    txt.text = "+" + compensateLv;
                }
                
                foreach (var item in compensateLvRoots)
                {
                    item.SetActive(true);
                }
            }
            else
            {
                foreach (var item in compensateLvRoots)
                {
                    item.SetActive(false);
                }
            }

            foreach (var item in this.lvTxts)
            {
                item.text = "LV" + goblinLv;
            }

            // The recommended depth is read for the compensated level, so the example above uses
            // the level 7 data.
            var goblinLvData = goblinConfig.GetLvData(goblinLv + compensateLv);
            string recommendStr = "s6_recommend_depth_label".local();
            recommendStr = string.Format(recommendStr, goblinLvData.recommendDepth);
            foreach (var item in this.recommendTxts)
            {
                item.text = recommendStr;
            }

            // A goblin unlocks one depth beyond the deepest reached. With maxDepth 4, unlockDepth
            // 5 is available, while unlockDepth 6 shows the locked label with 6.
            if (goblinConfig.unlockDepth <= (S6Data.Data.maxDepth + 1))
            {
                lockedRoot.SetActive(false);
                ///已解锁了
                //显示选择状态
                var selectCount = this.GetSelectCount();
                if (selectCount == 0)
                {
                    normalRoot.SetActive(true);
                    selectRoot.SetActive(false);
                }
                else
                {
                    normalRoot.SetActive(false);
                    selectRoot.SetActive(true);
                    var tmpLabel = "s6_goblin_hireCount".local();
                    tmpLabel = string.Format(tmpLabel, selectCount);
                    hireCountTxt.text = tmpLabel;
                    hireBttTxt.text = "s6_btn_hire".local() + "+1";
                    // The fire label gets a "-1" suffix only when more than one copy is hired.
                    if (selectCount == 1)
                    {
                        fireBttTxt.text = "s6_btn_fire".local();
                    }
                    else
                    {
                        fireBttTxt.text = "s6_btn_fire".local() + "-1";
                    }
                }
            }
            else
            {
                lockedRoot.SetActive(true);
                selectRoot.SetActive(false);
                normalRoot.SetActive(false);

                string lockLabelStr = "s6_goblin_lockedLabel".local();
                lockLabelStr = string.Format(lockLabelStr, goblinConfig.unlockDepth);
                unlockLabelTxt.text = lockLabelStr;
            }
        }

        #region 按钮事件

        public void UI_OnFireBtnClick()
        {
            // The owner decides what hiring or firing does; if no callback is assigned, the click
            // does nothing.
            onFireClickEvent?.Invoke(this);
        }

        public void UI_OnHireBtnClick()
        {
            onHireClickEvent?.Invoke(this);
        }

        #endregion

        #region 展示描述

        public void ShowGoblinDes()
        {
            // readyCanvas must be assigned before this is used.
            readyCanvas.ShowGoblinDes(this);
        }

        public void HideGoblinDes()
        {
            readyCanvas.HideGoblinDes();
        }

        #endregion
    }
}
