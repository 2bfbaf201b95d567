/*
 * Third boss layer, index 2 in zero-based order, with two fan-out helpers: one forwards a
 * hidden-boss ticket to the first box with a matching name, the other refreshes the arrow
 * visibility of every current box.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

namespace Season3
{
    public class BossLayer3 : AComBossLayer<BossLayer3Box>
    {
        public override int LayerIndex
        {
            get { return 2; }
        }

        public void OnGetHideBossTicket(string hideBossName)
        {
            foreach (var box in _nowBoxList)
            {
                if (box.bossName == hideBossName)
                {
                    box.OnGetHideBossTicket();
                    return;
                }
            }
        }
        
        public void RefreshArrowsShow()
        {
            foreach (var layer3Box in nowBoxList)
            {
                layer3Box.RefreshArrowShow();
            }
        }
    }
}
