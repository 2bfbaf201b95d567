/*
 * First boss layer, index 0, which can switch boss visuals to unlocked when the ticket count
 * changes.
 */
using Season2;
using UnityEngine;

namespace Season3
{
    public class BossLayer1 : AComBossLayer<BossLayer1Box>
    {
        public override int LayerIndex
        {
            get
            {
                return 0;
            }
        }

        public void OnNewAddTicket()
        {
            foreach (var i in _nowBoxList)
            {
                var data = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(i.bossName);
                // Only an exact match of cost and ticket count switches a boss. With 3 tickets, a
                // cost-3 boss changes but a cost-2 one does not.
                if (data != null && data._cost == Season3Data.Data.ticket)
                {
                    i.boss.ChangeToUnlock();
                }
            }
        }
    }
}
