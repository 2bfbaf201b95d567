/*
 * Controls a box in the third boss layer and mirrors the second-layer box with a few differences.
 * Its arrow is visible only while Season3Data.Data.showLastBoss is set, and unlockEffect is used
 * without null checks, so it must be assigned. The click sound depends on the boss name, and the
 * delayed unlock passes 0.6f to ChangeToUnlock, the same value used as the scroll duration.
 * OnGetHideBossTicket is an empty virtual hook that the hidden-boss subclass overrides to run its
 * reveal sequence.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using UnityEngine;

namespace Season3
{
    public class BossLayer3Box : ABossLayerBox
    {
        public GameObject unlockEffect;
        private Layer3Boss _boss;
        public Layer3Boss boss
        {
            get
            {
                if (_boss == null)
                {
                    _boss = GetComponentInChildren<Layer3Boss>();
                }
                return _boss;
            }
        }
        
        /// <summary>
        /// Only toggles the arrow's GameObject; the sprite choice is left to OnFinishChallengeBoss
        /// and the base class.
        /// </summary>
        public void RefreshArrowShow()
        {
            if (_arrow != null)
            {
                _arrow.gameObject.SetActive(Season3Data.Data.showLastBoss);
            }
        }
        
        public override void Init(ABossLayer layer, string bossName)
        {
            base.Init(layer, bossName);
            RefreshUnSelectIcon();
            RefreshArrowShow();
        }

        void RefreshUnSelectIcon()
        {
            var locked = IsLocked;
            boss.ShowAs(locked);
            unlockEffect.SetActive(!locked);
        }

        /// <summary>
        /// One name, boss_s3_high2, gets its own click event; every other boss in this layer shares
        /// the generic high event.
        /// </summary>
        protected override void PlayClickSound()
        {
            if (bossName.Equals("boss_s3_high2"))
            {
                JalmeDex.Ex.fmod_play("", "event:/void/ui_clickBoss_high2");
            }
            else
            {
                JalmeDex.Ex.fmod_play("", "event:/void/ui_clickBoss_high");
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
        /// Hidden bosses are skipped. Otherwise, any configured boss linking to this one with no
        /// tickets left forces the locked look and turns the effect off. The arrow then follows
        /// this boss's own count: 1 animates to unlocked, 0 shows locked, and 3 shows unlocked
        /// without animation.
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

                unlockEffect.SetActive(!isLocked);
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
        /// Triggered with the name of a boss one layer down. It runs only when that boss's count is
        /// exactly 1 and none of the bosses linking to this one are at zero tickets, then waits
        /// ticketUIFlyTime before scrolling and unlocking.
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
                        boss.ChangeToUnlock(0.6f);
                    });
                }
            }
        }

        /// <summary>
        /// Empty on ordinary boxes so that BossLayer3.OnGetHideBossTicket can call it on any box in
        /// the layer.
        /// </summary>
        public virtual void OnGetHideBossTicket()
        {
        }
    }
}
