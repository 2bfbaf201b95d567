/*
 * Drives one cage in a pick-and-rescue flow around a ghost. SetCageGroup and SetGhostEntity come
 * first, since Init and the panel methods read the group and the entity's special flag. Every
 * effect has a plain and a "High" variant; special entities get the High one plus their own skin
 * and a 1.5x scale. Select and UnSelect tween the cage to the group template's position and back.
 * The rescue methods play an outcome animation and hide the object when it or a delay ends. Update
 * advances the Spine skeleton by hand with unscaled time, so cage animation follows timeScale, not
 * the game's time scale.
 */
using CommonCode;
using Spine.Unity;
using System;
using UnityEngine;
using DG.Tweening;



namespace Season2
{
    public class GhostCage : MonoBehaviour
    {
        GhostCageGroup _cageGroup;
        public GhostCageRole ghost;
        public SkeletonAnimation cageAni;
        public GameObject closeEffectHigh;
        public GameObject closeEffect;
        public GameObject openEffect;
        public GameObject openEffectHigh;
        public GameObject selectEffect;
        public GameObject boomEffect;
        public GameObject battleEffectHigh;
        public GameObject battleEffect;


        CavalierEntity _cavalierEntity;
        public CavalierEntity cavalierEntity => _cavalierEntity;
        /// <summary>
        /// Captured in Init; UnSelect tweens back here.
        /// </summary>
        Vector3 _orgPos;

        /// <summary>
        /// Multiplier on the unscaled frame time fed to the skeleton in Update.
        /// </summary>
        [NonSerialized]
        public float timeScale = 1.0f;

        void OnDestroy()
        {
            ShortcutExtensions.DOKill(this);
        }

        public void SetCageGroup(GhostCageGroup cageGroup)
        {
            this._cageGroup = cageGroup;
            this.ghost.SetCageGroup(cageGroup);
        }

        public void Init()
        {
            this._orgPos = this.transform.localPosition;
            OnClosedPanel();
            this.selectEffect.SetActive(false);
            this.boomEffect.SetActive(false);
            this.battleEffectHigh.SetActive(false);
            this.battleEffect.SetActive(false);
        }

        public void OnClosedPanel()
        {
            // Special entities show the High variant of each paired effect.
            if (this._cavalierEntity.special)
            {
                this.closeEffectHigh.SetActive(true);
                this.closeEffect.SetActive(false);
            }
            else
            {
                this.closeEffectHigh.SetActive(false);
                this.closeEffect.SetActive(true);
            }

            this.openEffect.SetActive(false);
            this.openEffectHigh.SetActive(false);
        }

        public void OnOpenPanel()
        {
            this.closeEffectHigh.SetActive(false);
            this.closeEffect.SetActive(false);

            if (this._cavalierEntity.special)
            {
                this.openEffectHigh.SetActive(true);
                this.openEffect.SetActive(false);
            }
            else
            {
                this.openEffectHigh.SetActive(false);
                this.openEffect.SetActive(true);
            }
        }

        public void SetGhostEntity(CavalierEntity cavalier)
        {
            gameObject.SetActive(true);
            this._cavalierEntity = cavalier;
            if (cavalier.special)
            {
                this.cageAni.skeleton.SetSkin("gaoji");
                // Select scales normal cages to 1.5 too, so every selected cage ends up the same
                // size.
                this.transform.localScale = Vector3.one * 1.5f;
            }
            else
            {
                this.cageAni.skeleton.SetSkin("chuji");
                this.transform.localScale = Vector3.one;
            }

            this.cageAni.PlayAnimation("xh");

            this.ghost.SetGhotEntity(cavalier);
        }

        public void Select()
        {
            // Killing tweens on the transform stops an unfinished UnSelect move from fighting this
            // one.
            ShortcutExtensions.DOKill(this.transform);
            var orgPos = _cageGroup.cagePre.transform.localPosition;
            if (!this._cavalierEntity.special)
            {
                // Special cages are already at 1.5 scale.
                this.transform.DOScale(1.5f, 0.3f).UseCustomTimeScale();
            }

            this.transform.DOLocalMove(orgPos, 0.3f).UseCustomTimeScale();
            this.selectEffect.SetActive(true);
            this.ghost.Select(true);
            this.cageAni.PlayAnimation("xz_qian", false, () =>
            {
                this.cageAni.PlayAnimation("xz_xh");
            });
        }

        public void UnSelect()
        {
            this.ghost.Select(false);
            ShortcutExtensions.DOKill(this.transform);
            if (!this._cavalierEntity.special)
            {
                this.transform.DOScale(1f, 0.3f).UseCustomTimeScale();
            }
            this.transform.DOLocalMove(this._orgPos, 0.3f).UseCustomTimeScale();
            this.selectEffect.SetActive(false);
            this.cageAni.PlayAnimation("xz_hou", false, () =>
            {
                this.cageAni.PlayAnimation("xh");
            });
        }

        public void EnterSaving()
        {
            this.ghost.Select(false);

            ShortcutExtensions.DOKill(this.transform);
            // Rises to local (0, 3, 0) over 2.5 seconds.
            Vector3 p = Vector3.zero;
            p.y = 3;
            this.transform.DOLocalMove(p, 2.5f).UseCustomTimeScale();
            this.openEffect.SetActive(false);
            this.openEffectHigh.SetActive(false);
            if (this._cavalierEntity.special)
            {
                this.battleEffectHigh.SetActive(true);
                this.battleEffect.SetActive(false);
            }
            else
            {
                this.battleEffectHigh.SetActive(false);
                this.battleEffect.SetActive(true);
            }
            this.ghost.EnterSaving();
            this.cageAni.PlayAnimation("jiejiu_xh");
        }

        public void Exit()
        {
            this.ghost.Select(false);
            this.cageAni.PlayAnimation("tc", false, () =>
            {
                this.gameObject.SetActive(false);
            });
        }

        public void FailSaveExit()
        {

            // The move takes 2 seconds, but the exit animation starts at 1.5, so the cage can hide
            // before arriving.
            var pos = this._cageGroup.failCageExitPos.position;
            this.transform.DOMove(pos, 2).UseCustomTimeScale();
            this.delayCall(1.5f, () =>
            {
                this.cageAni.PlayAnimation("tc", false, () =>
                {
                    this.gameObject.SetActive(false);
                });
            });
        }

        public void SuccessSave(Action onFinish)
        {
            // onFinish waits for the ghost; the cage itself hides after 5 seconds whatever the
            // ghost does.
            this.ghost.SuccessSave(() =>
            {
                onFinish?.Invoke();
            });
            this.boomEffect.SetActive(true);
            this.cageAni.PlayAnimation("jiejiu_baozha", false);
            this.delayCall(5, () =>
            {
                this.gameObject.SetActive(false);
            });
        }

        public void FailSave()
        {
            this.cageAni.PlayAnimation("jiejiu_shibai", false, () =>
            {
                this.gameObject.SetActive(false);
            });
        }

        void Update()
        {
            // At 60 fps with timeScale 0.5, each frame advances the skeleton by about 0.0083
            // seconds.
            this.cageAni.Update(Time.unscaledDeltaTime * timeScale, true);// 自行控制arpg力的笼子播放动作
        }
    }
}
