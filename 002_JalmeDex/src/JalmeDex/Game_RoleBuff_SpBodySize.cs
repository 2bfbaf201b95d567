/*
 * Grows a role's transform toward a size set by the buff's overlap level, closing a fixed fraction
 * of the remaining gap each frame, and eases it back to the role's initial scale over 1.5 seconds
 * when the component is destroyed. The first active onAffect call caches the buff and role that
 * Update reads, and stops any tweens on the role's transform so they don't fight the per-frame
 * easing.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SpBodySize : Game_RoleBuff_Sp
    {
        [SerializeField]
        float _scalePerLv = .1f;

        [SerializeField]
        float _scaleRatePerFrame = .1f;

        [SerializeField] float _scaleMaxLv = 3;
        
        [SerializeField]
        private bool _noChangeOnDestory = default;           //销毁时不会还原大小

        Game_RoleBuff _baseBuff;
        Game_Role _role;

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            if (bActive && _baseBuff == null)
            {
                _baseBuff = baseBuff;
                _role = _baseBuff.rRole;
                _role.rTrans.DOKill(false);
            }
        }

        private void OnDestroy()
        {
            if (_noChangeOnDestory)
            {
                return;
            }

            Vector3 initScale = _baseBuff.rRole.rInitScale;

            if (_role != null)
            {
                var curScale = _role.rTrans.localScale;
                // The tween starts from the scale captured here, and the setter checks _role again
                // because the role can be destroyed before the 1.5-second tween finishes.
                DOTween.To(
                    () => curScale,
                    val =>
                    {
                        if (_role != null)
                        {
                            _role.rTrans.localScale = val;
                        }
                    },
                    endValue: initScale,
                    duration: 1.5f
                );
            }
        }

        private void Update()
        {
            // Worked: with _scalePerLv 0.1 and overlap level 2, baseMul is 0.3, so the target is
            // the initial scale times 1.3; the multiplier 1+baseMul is capped at _scaleMaxLv.
            float baseMul = _scalePerLv * (_baseBuff.rOverlapLv + 1);
            Vector3 target = _baseBuff.rRole.rInitScale * CommonCode.Ex.min(1+ baseMul,_scaleMaxLv);
            Vector3 cur = _baseBuff.rRole.rTrans.localScale;
            
            // Adding a fraction of the gap each frame closes it geometrically: with rate 0.1, a
            // gap of 0.3 becomes 0.27, then 0.243, so the scale approaches the target without
            // landing exactly on it.
            _baseBuff.rRole.rTrans.localScale += (target - cur) * _scaleRatePerFrame;
        }
    }
}
