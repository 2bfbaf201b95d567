/*
 * Drives one box in the second boss layer. It finds its Layer2Boss child, shows it locked or
 * unlocked with an optional unlock effect, and plays click animations on selection. It also reacts
 * to the canvas's after-battle callbacks: OnFinishChallengeBoss relocks this boss when a linked
 * boss has no tickets, updates the arrow and sends a ticket flying, while OnFinishChallengeSubBoss
 * plays a delayed unlock when the given boss's ticket count is exactly 1. Lock state is read
 * afresh from Season3Dao ticket counts and the Season3BattleConfig boss list on each call, so only
 * the boss component is cached.
 */
using CommonCode;
using UnityEngine;

namespace Season3
{
    public class BossLayer2Box : ABossLayerBox
    {
        public GameObject unlockEffect;
        private Layer2Boss _boss;
        /// <summary>
        /// Looks up the Layer2Boss among the children on first use and caches it; if none exists
        /// the field stays null and every access repeats the search.
        /// </summary>
        public Layer2Boss boss
        {
            get
            {
                if (_boss == null)
                {
                    _boss = GetComponentInChildren<Layer2Boss>();
                }
                return _boss;
            }
        }

        protected override void PlayClickSound()
        {
            JalmeDex.Ex.fmod_play("", "event:/void/ui_clickBoss_mid");
        }

        public override void Init(ABossLayer layer, string bossName)
        {
            base.Init(layer, bossName);
            RefreshUnSelectIcon();
        }

        /// <summary>
        /// Sets the idle look from the base IsLocked flag; unlockEffect is optional here and is
        /// shown only when unlocked.
        /// </summary>
        void RefreshUnSelectIcon()
        {
            var locked = IsLocked;
            boss.ShowAs(locked);
            if (unlockEffect != null)
            {
                unlockEffect.SetActive(!locked);
            }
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
        /// Hidden bosses return before any visual change. For other bosses, the box counts as
        /// locked if any configured boss that lists this boss in _linkBosses has a ticket count of
        /// zero or below; a single such boss is enough.
        /// </summary>
        public override void OnFinishChallengeBoss()
        {
            var bossData = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName);
            if (bossData != null)
            {
                if (bossData._isHideBoss)
                {
                    return;
                }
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

                if (unlockEffect != null)
                {
                    unlockEffect.SetActive(!isLocked);
                }
                // The arrow follows this boss's own ticket count: exactly 1 plays the
                // lock-to-unlock fade, 0 or less shows the lock sprite at once, and 2 or more
                // shows the unlock sprite at once.
                var count = Season3Dao.GetBossTicketCount(bossName);
                if (count == 1)
                {
                    _arrow.ChangeToUnLock();
                }
                else
                {
                    _arrow.ShowAs(count <= 0);
                }
                CreateFlyTicket();
            }
        }
        
        /// <summary>
        /// Acts only when the given boss has exactly one ticket. The unlock runs only if no
        /// configured boss that links to this box's boss has zero or fewer tickets. In that case
        /// the boss is first shown locked, then after ticketUIFlyTime seconds the tree scrolls to
        /// this box over 0.6 s and ChangeToUnlock is called.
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
                    this.fixedDelayCall(wait, () =>
                    {
                        BossTreeDragController.instance.ScrollMoveToBox(this, bossLayer.LayerIndex, true, 0.6f);
                        boss.ChangeToUnlock(0);
                    });
                }
            }
        }
        
        /// <summary>
        /// Unlocks only when this boss's hidden-boss battle ticket count is exactly 1, so later
        /// tickets leave the look unchanged.
        /// </summary>
        public void OnGetHideBossTicket()
        {
            if (Season3Dao.GetHideBossBattleTicketCount(bossName) == 1)
            {
                boss.ChangeToUnlock(0);
            }
        }
    }
}
