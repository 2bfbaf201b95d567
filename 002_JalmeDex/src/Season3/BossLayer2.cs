/*
 * Second boss layer, index 1, that forwards a gained hidden boss ticket to the box of that hidden
 * boss.
 */
using Season2;
using UnityEngine;

namespace Season3
{
    public class BossLayer2 : AComBossLayer<BossLayer2Box>
    {
        public override int LayerIndex
        {
            get
            {
                return 1;
            }
        }
        public void OnGetHideBossTicket(string hideBossName)
        {
            foreach (var i in _nowBoxList)
            {
                // Stops at the first box with that boss name.
                if (i.bossName == hideBossName)
                {
                    i.OnGetHideBossTicket();
                    break;
                }
            }
        }


    }
}
