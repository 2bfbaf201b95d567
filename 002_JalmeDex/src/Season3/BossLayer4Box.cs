/*
 * Controls a box in the final boss layer. Unlike the boxes of the other layers, it keeps a select
 * scale of 1 and stays inactive until Season3Data.Data.showLastBoss is set. After its own battle
 * it only refreshes the lock look and effect, with no hidden-boss skip, arrow update or flying
 * ticket. The delayed unlock after a third-layer boss gets its first ticket uses delayCall rather
 * than fixedDelayCall.
 */
using CommonCode;
using UnityEngine;

namespace Season3
{
    public class BossLayer4Box : ABossLayerBox
    {
        public GameObject unlockEffect;
        private Layer4Boss _boss;

        /// <summary>
        /// Returning 1 overrides the base select scale for this layer.
        /// </summary>
        protected override float selectScale
        {
            get { return 1f; }
        }

        public Layer4Boss boss
        {
            get
            {
                if (_boss == null)
                {
                    _boss = GetComponentInChildren<Layer4Boss>();
                }
                return _boss;
            }
        }

        protected override void PlayClickSound()
        {
            JalmeDex.Ex.fmod_play("", "event:/void/ui_clickBoss_final");
        }

        public override void Init(ABossLayer layer, string bossName)
        {
            base.Init(layer, bossName);
            RefreshUnSelectIcon();
            // Visibility is applied after base.Init, so the boxes stay hidden until the reveal
            // sets showLastBoss and BossLayer4.Init runs again.
            gameObject.SetActive(Season3Data.Data.showLastBoss);

        }

        void RefreshUnSelectIcon()
        {
            var locked = IsLocked;
            boss.ShowAs(locked);
            unlockEffect.SetActive(!locked);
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

        /// <summary>
        /// Any configured boss that lists this one in _linkBosses and has zero or fewer tickets
        /// switches the boss to the locked look; the effect is shown only when no such boss exists.
        /// </summary>
        public override void OnFinishChallengeBoss()
        {
            var bossData = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName);
            if (bossData != null)
            {
                var isLocked = false;
                foreach (var levelBossInfo in SingletonConfig<Season3BattleConfig>.instance.bosses)
                {
                    if (levelBossInfo._linkBosses.Contains(bossName) && Season3Dao.GetBossTicketCount(levelBossInfo._bossName) <= 0)
                    {
                        isLocked = true;
                        break;
                    }
                }

                if (isLocked)
                {
                    boss.ChangeToLock(0);
                }
                
                unlockEffect.SetActive(!isLocked);
            }
        }

        /// <summary>
        /// Runs when the given boss reaches exactly one ticket and no boss linking to this one is
        /// empty. It shows the locked look, then after ticketUIFlyTime scrolls here over 0.6 s and
        /// unlocks.
        /// </summary>
        public override void OnFinishChallengeSubBoss(string subBossName)
        {
            if (Season3Dao.GetBossTicketCount(subBossName) == 1)
            {
                var isLocked = true;
                foreach (var levelBossInfo in SingletonConfig<Season3BattleConfig>.instance.bosses)
                {
                    if (levelBossInfo._linkBosses.Contains(bossName) && Season3Dao.GetBossTicketCount(levelBossInfo._bossName) <= 0)
                    {
                        isLocked = false;
                        break;
                    }
                }

                if (isLocked)
                {
                    boss.ShowAs(true);
                    
                    var wait = SingletonConfig<Season3Config>.instance.ticketUIFlyTime;
                    this.delayCall(wait, () =>
                    {
                        BossTreeDragController.instance.ScrollMoveToBox(this, bossLayer.LayerIndex, true, 0.6f);
                        boss.ChangeToUnlock(0);
                    });
                }
            }
        }
    }
}
