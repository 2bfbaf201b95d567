/*
 * Scales the buff's own transform from the scale saved at init, either by power or by the overlap
 * fraction passed through a curve, capped at _maxScale, and puts the saved scale back on destroy.
 */
using CommonCode;
using Sirenix.OdinInspector;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SpFxSize : Game_RoleBuff_Sp
    {
        [SerializeField]
        private eBuffScaleWithProp _type;

        [SerializeField]
        float _maxScale = 2f;

        [SerializeField]
        private AnimationCurve _mulPerOverLap;

        [SerializeField] 
        float _baseMul = 1f;
        
        private Game_RoleBuff _baseBuff;
        private Vector3 _initScale = Vector3.one;
        
        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            _baseBuff = baseBuff;
            _initScale = _baseBuff.rTrans.localScale;
        }
        
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            if (bActive)
            {
                switch (_type)
                {
                    case eBuffScaleWithProp.power:
                        // Worked: _baseMul 1 with power 0.5 gives 1.5 times the saved scale; power
                        // 2 would give 3, capped at 2.
                        _baseBuff.rTrans.localScale = _initScale * CommonCode.Ex.min((_baseMul + _baseBuff.rBuffMod._power_x),_maxScale);
                        break;
                    case eBuffScaleWithProp.overlap:
                        // The overlap level divided by the current maximum gives a 0–1 fraction
                        // for the curve: level 2 of 4 evaluates it at 0.5. Other _type values
                        // leave the scale alone.
                        float unitVal = 1f / _baseBuff.rCurOverlapMax;
                        _baseBuff.rTrans.localScale = _initScale * CommonCode.Ex.min((_baseMul + _mulPerOverLap.Evaluate(_baseBuff.rOverlapLv * unitVal)),_maxScale);
                        break;
                }
            }
        }

        private void OnDestroy()
        {
            if (_baseBuff != null)
            {
                _baseBuff.rTrans.localScale = _initScale;
            }
        }
    }
}
