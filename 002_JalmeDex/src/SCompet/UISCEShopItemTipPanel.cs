/*
 * Keeps a row of tips for the shop items active right now and shows the description of whichever
 * tip is held. Update calls Refresh every frame, and Refresh walks SCAffixController's
 * nowUseItems, showing each active item in order. Tip objects are cloned from itemTipPre only when
 * the pool runs short, and the unused ones are hidden. A pressed tip calls ShowTipDesPanel, which
 * puts the localised use description on the description panel at the tip's position, and a
 * released tip calls HideTipDesPanel.
 */
using Season2;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SCompet
{
    /// <summary>
    /// 词条提示条面板
    /// 用来放置词条提示条的面板
    /// </summary>
    public class UISCEShopItemTipPanel : MonoBehaviour
    {
        public UISCEShopItemTip itemTipPre;
        public SCEItemTipDesPanel desPanel;
        /// <summary>
        /// Pool of tips in display order, reused from the front on each frame.
        /// </summary>
        List<UISCEShopItemTip> _affixTips = new List<UISCEShopItemTip>();


        void Start()
        {
            itemTipPre.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // Hiding on enable keeps a description that was left open from appearing when the
            // panel opens again.
            desPanel.Hide();
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        void Refresh()
        {
            int nextIndex = 0;
            // Items that are not active are skipped, so positions in the pool follow only the
            // active items. Example: with 2 pooled tips and 3 active items, a third tip is cloned;
            // if only 1 item stays active later, tips 1 and 2 are hidden.
            foreach (var itemDomain in ASingleton<SCAffixController>.instance.nowUseItems)
            {
                float leftTimeP;
                if (itemDomain.IsAtiveNow(out leftTimeP))
                {
                    if (nextIndex < _affixTips.Count)
                    {
                        _affixTips[nextIndex].Show(itemDomain, leftTimeP);
                    }
                    else
                    {
                        var ntip = GameObject.Instantiate<UISCEShopItemTip>(itemTipPre, itemTipPre.transform.parent);
                        _affixTips.Add(ntip);
                        ntip.Show(itemDomain, leftTimeP);
                        // Only new clones need the back reference; reused tips received it when
                        // they were created.
                        ntip.tipPanel = this;
                    }
                    nextIndex++;
                }
            }

            for (int i = nextIndex; i < _affixTips.Count; i++)
            {
                _affixTips[i].gameObject.SetActive(false);
            }
        }

        public void ShowTipDesPanel(UISCEShopItemTip tip)
        {
            var str = CommonCode.Ex.local(tip.item.rUseDesc);
            desPanel.Show(str);
            // The description panel is moved onto the pressed tip.
            desPanel.transform.position = tip.transform.position;
        }

        public void HideTipDesPanel()
        {
            desPanel.Hide();
        }

        private void Update()
        {
            // Rebuilding every frame keeps the bars in step with each item's remaining time.
            Refresh();
        }
    }
}
