/*
 * First-layer box whose lock and selection state are shown by a child boss visual. After a
 * finished fight it updates the lock visual and the arrow, plays a death effect and launches a
 * flying ticket toward the linked boss.
 */
using Season2;
using UnityEngine;

namespace Season3
{
    public class BossLayer1Box : ABossLayerBox
    {
        Layer1Boss _boss;
        /// <summary>
        /// Looked up lazily in the children and cached once a non-null result is found.
        /// </summary>
        public Layer1Boss boss
        {
            get
            {
                if (_boss == null)
                {
                    _boss = GetComponentInChildren<Layer1Boss>();
                }
                return _boss;
            }
        }

        public override void Init(ABossLayer layer, string bossName)
        {
            base.Init(layer, bossName);
            RefreshUnSelectIcon();
        }

        void RefreshUnSelectIcon()
        {
            bool isLock = IsLocked;
            boss.ShowAs(isLock);
        }

        protected override void PlayClickSound()
        {
            JalmeDex.Ex.fmod_play("", "event:/void/ui_clickBoss_low");
        }

        public override void Select(bool value)
        {
            base.Select(value);
            if (value)
            {
                boss.PlayClickAni();
            }
            else
            {
                boss.CancelClickAni();
            }

        }

        public override void OnFinishChallengeBoss()
        {
            var data = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName);
            if (data != null)
            {
                // Locks the visual again when the ticket count has fallen below this boss's cost.
                if (data._cost > Season3Data.Data.ticket)
                {
                    boss.ChangeToLock();
                }

                int cnt = Season3Dao.GetBossTicketCount(bossName);
                // A count of exactly one makes the arrow play its unlock change. Any other count
                // sets the arrow directly.
                if (cnt == 1)
                {
                    _arrow.ChangeToUnLock();
                }
                else
                {
                    _arrow.ShowAs(cnt <= 0);
                }

            }
            Layer1BossDieEffectPool.instance.PlayEffectAtPos(boss.transform.position, boss.transform.parent);
            CreateFlyTicket();
        }
    }
}
