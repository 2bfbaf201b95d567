/*
 * Shows the affix of the floor being played, or a cleared message when it has none. Below it come
 * the affixes of up to five following floors, and the panel then sets its own height to fit. Data
 * comes from the saved per-floor affix list for the current difficulty, filtered by the ban list
 * and looked up in the mode's affix set. Upcoming rows are clones of a hidden template and are
 * rebuilt on every Show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace SCompet
{
    public class SCEFloorInfoAffixPanel : MonoBehaviour
    {
        //当前层词条
        public SCEFloorInfoAffixItem curFloorAffix;
        /// <summary>
        /// Used in place of curFloorAffix when the current floor has no shown affix.
        /// </summary>
        public SCEFloorInfoAffixItem curClearFloorAffix;

        //预览词条
        public SCEFloorInfoAffixItem viewFloorAffixPre;

        /// <summary>
        /// Base panel height, before one template row height is added per upcoming row.
        /// </summary>
        public float addHeight;

        List<SCEFloorInfoAffixItem> _viewAffixes = new List<SCEFloorInfoAffixItem>();

        void Start()
        {
            viewFloorAffixPre.gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);

            var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);

            // SCEndlessBHandler.nowFloor is 1-based while floorAffixes is 0-based, so floor 3
            // reads index 2.
            var nowFloor = SCEndlessBHandler.nowFloor - 1;
            int nowGAffixIndex = -1;
            if (nowFloor < difData.floorAffixes.Count)
            {
                nowGAffixIndex = difData.floorAffixes[nowFloor];
            }
            if (SingletonConfig<SCEndlessConfig>.instance.affixBan.IsBan(nowGAffixIndex, SCBattleManager.difficultyMode))
            {
                nowGAffixIndex = -1;
            }
            SCEAffixDomain affix = null;
            if(nowGAffixIndex>=0)
                affix = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(nowGAffixIndex);

            // Null covers every no-affix case: an index past the list, a banned one, a negative
            // one, or one missing from the affix set.
            if(affix == null)
            {
                curClearFloorAffix.gameObject.SetActive(true);
                curFloorAffix.gameObject.SetActive(false);
                curClearFloorAffix.Show(SCEndlessBHandler.nowFloor, "sc_floorAffixClear".local());
            }else
            {
                curClearFloorAffix.gameObject.SetActive(false);
                curFloorAffix.gameObject.SetActive(true);

                var desStr = affix.GetDes().local();

                curFloorAffix.Show(SCEndlessBHandler.nowFloor, desStr);
            }

            foreach(var f in _viewAffixes)
            {
                // Skips entries Unity has already destroyed.
                if(f!=null)
                {
                    GameObject.Destroy(f.gameObject);
                }
            }
            _viewAffixes.Clear();
            // Example: on floor 3, indexes 3 to 7 are checked and labelled floors 4 to 8. The loop
            // stops at the end of the list or at the first banned or unknown affix, so later
            // floors are not shown.
            for(int i=0;i<5;i++)
            {
                var viewFloor = nowFloor + 1 + i;

                if (viewFloor >= difData.floorAffixes.Count) break;

                var gIndex = difData.floorAffixes[viewFloor];
                if (SingletonConfig<SCEndlessConfig>.instance.affixBan.IsBan(gIndex, SCBattleManager.difficultyMode))
                {
                    break;
                }

                var affix2 = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(gIndex);
                if(affix2 == null)
                {
                    break;
                }
                

                var item = GameObject.Instantiate<SCEFloorInfoAffixItem>(viewFloorAffixPre, viewFloorAffixPre.transform.parent);
                item.gameObject.SetActive(true);

                _viewAffixes.Add(item);

                var desStr = affix2.GetDes().local();
                item.Show(SCEndlessBHandler.nowFloor + 1 + i, desStr); ;
            }

            //设置高度
            float height = addHeight;
            // Example: addHeight 200, a template row height of 60 and three rows give a height of
            // 380.
            height += ((RectTransform)viewFloorAffixPre.transform).sizeDelta.y * _viewAffixes.Count;

            var self = (RectTransform)transform;
            var v = self.sizeDelta;
            v.y = height;
            self.sizeDelta = v;


        }

    }
}
