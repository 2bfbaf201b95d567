/*
 * Base behaviour for a clickable boss box in the boss tree. It decides from config and save data
 * whether its boss is locked, and it tracks the one selected box through a static field. It tweens
 * the boss visual's scale when selected and forwards clicks to whatever handler its layer
 * assigned. A layer must call Init to bind the box to a boss and a layer before selection or lock
 * checks rely on them.
 */
using Season2;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using System.Linq;
using JalmeDex;

namespace Season3
{
    public abstract class ABossLayerBox : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Shared by every box in every layer, so selecting any box deselects the one selected
        /// before it. Being static, it outlives the boxes unless ClearBeforeDestroy or
        /// CancelNowSelectBox clears it.
        /// </summary>
        static ABossLayerBox _nowSelectBox;
        public static ABossLayerBox nowSelectBox
        {
            get
            {
                return _nowSelectBox;
            }
        }

        // public instance
        public Action<ABossLayerBox> onClickEvent;
        public float selectXOffSet;
        public float sizeXAdd;
        public string bossName;
        [NonSerialized]
        public ABossLayer bossLayer;
        public bool isHideBossBox;
        public Transform bossRoot;
        public bool debug;

        protected AS3BoxSpecialBoss _specialBossUI;
        protected BossLayerBoxArrow _arrow;

        protected virtual void Awake()
        {
            _arrow = GetComponentInChildren<BossLayerBoxArrow>();
        }

        /// <summary>
        /// A boss with no config entry counts as locked. A hidden boss is locked when it has zero
        /// hidden battle tickets. A layer-0 boss is locked when its cost exceeds the ticket count
        /// truncated to int.
        /// </summary>
        public virtual bool IsLocked
        {
            get
            {
                var data = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName);
                if (data == null) return true;
                if (data._isHideBoss)
                {
                    int count = Season3Data.Data.GetHideBossBattleTicketCount(data._bossName);
                    return count <= 0;
                }
                else
                {
                    if (data._layer == 0)
                    {
                        return (data._cost > (int)(Season3Data.Data.ticket));
                    }
                    else
                    {
                        // For deeper layers the boss is locked as soon as any boss linking to it
                        // has zero tickets. It is unlocked when every linking boss has at least
                        // one ticket, or when no boss links to it. For example, links from A with
                        // 2 tickets and B with 0 give locked.
                        bool preLayerLock = true;
                        foreach (var i in SingletonConfig<Season3BattleConfig>.instance.bosses)
                        {
                            if (i._linkBosses.Contains(bossName))
                            {
                                if (Season3Data.Data.GetBossTicketCount(i._bossName) <= 0)
                                {
                                    preLayerLock = false;
                                    break;
                                }
                            }

                        }
                        return !preLayerLock;
                    }
                }
            }
        }

        public virtual void OnFinishChallengeBoss() { }
        public virtual void OnFinishChallengeSubBoss(string subBossName) { }

        protected virtual float selectScale
        {
            get
            {
                return 1.5f;
            }
        }

        // public static

        public static void ClearBeforeDestroy()
        {
            // Drops the reference without calling Select, so no tween or layer call runs on boxes
            // that are being torn down.
            if (_nowSelectBox != null)
            {
                _nowSelectBox = null;
            }
        }

        public static void CancelNowSelectBox()
        {
            if (_nowSelectBox != null)
            {
                // Select(false) returns early when bossRoot is missing, so the field is also
                // nulled here.
                _nowSelectBox.Select(false);
                _nowSelectBox = null;
            }
        }

        // public method
        public virtual void Init(ABossLayer layer, string bossName)
        {
            this.bossLayer = layer;
            this.bossName = bossName;
            // A special boss UI left by an earlier Init is destroyed, so a reused box starts
            // without one.
            if (_specialBossUI != null)
            {
                Destroy(_specialBossUI.gameObject);
                _specialBossUI = null;
            }
            if (_arrow == null)
            {
                _arrow = GetComponentInChildren<BossLayerBoxArrow>();
            }
            if (_arrow != null)
            {
                // The arrow gets true only when this boss has zero tickets or fewer.
                if (Season3Dao.GetBossTicketCount(bossName) > 0)
                {
                    _arrow.ShowAs(false);
                }
                else
                {
                    _arrow.ShowAs(true);
                }
            }
        }

        protected virtual void OnDestroy()
        {
            if (bossRoot != null)
            {
                bossRoot.DOKill();
            }
        }

		public virtual void Select(bool value)
		{
			// Without a bossRoot the call does nothing, not even update the shared selection.
			if (bossRoot == null)
			{
				return;
			}
			// Kills any running scale tween first, so two tweens never drive the scale at once.
			bossRoot.DOKill();
			if (value)
			{
				// The previous box is deselected before this one takes the field, and that
				// deselect hides the previous box's layer light.
				if (_nowSelectBox != this && _nowSelectBox != null)
				{
					_nowSelectBox.Select(false);
				}
				_nowSelectBox = this;
				bossRoot.DOScale(selectScale, 0.3f).UseCustomTimeScale();
			}
			else
			{
				if (_nowSelectBox == this)
				{
					_nowSelectBox = null;
				}
				// Needs bossLayer, which Init sets. The layer's light is hidden on every deselect.
				bossLayer.HideSelectLight();
				bossRoot.DOScale(1, 0.3f).UseCustomTimeScale();
			}
		}

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			// The callback runs before the sound hook. With no handler assigned, only the sound
			// plays.
			onClickEvent?.Invoke(this);
			PlayClickSound();
		}

		protected virtual void PlayClickSound()
		{

		}

        /// <summary>
        /// Spawns a flying ticket from this boss to the box of its first linked boss one layer
        /// down. Layer 0 targets layer2, 1 targets layer3 and 2 targets layer4; any other layer
        /// returns. It needs config data for the boss and at least one linked boss.
        /// </summary>
        [ContextMenu("创建飞行线索")]
        protected void CreateFlyTicket()
        {
            var boss = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName);
            ABossLayer layer = null;
            if (boss._layer == 0)
            {
                layer = BossTreeDragController.instance.layer2;
            }
            else if (boss._layer == 1)
            {
                layer = BossTreeDragController.instance.layer3;
            }
            else if (boss._layer == 2)
            {
                layer = BossTreeDragController.instance.layer4;
            }
            else
            {
                return;
            }
            var bossTicket = BossFlyTicketPool.instance.CreateEffectAtPos(bossRoot.position, BossTreeDragController.instance.root);
            var target = layer.GetBoxByBossName(boss._linkBosses[0]);
            bossTicket.ShowAs(bossName, boss._layer);
            bossTicket.Fly(target.bossRoot.position);
        }
    }
}
