/*
 * Pulls a target toward this object's position. init stores the roles and starts coTraction, and
 * stopCo cancels it. The coroutine waits each frame until the target is horizontally within
 * _atkDis and pullTarget claims it. The target then plays its hit-fly animation and is moved in a
 * straight line to the ground under this object over _pullTime, after which the callback runs.
 */
using CommonCode;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    //牵引
    public class Game_CastObj_Traction : MonoBehaviour
    {
        [SerializeField]
        private float _pullTime;
        
        private Game_Role _caster;
        private Game_Role _target;
        private Game_RoleSkill _skill;
        private float _atkDis;
        /// <summary>
        /// The running coroutine is kept so stopCo can stop exactly this one.
        /// </summary>
        private IEnumerator _coTraction;
        
        public void init(Game_Role caster, Game_RoleSkill skill, Game_Role target, float atkDis, System.Action _evt)
        {
            _caster = caster;
            _skill = skill;
            _target = target;
            _atkDis = atkDis;
            StartCoroutine(_coTraction = coTraction(_evt));
        }

        public void stopCo()
        {
            if (_coTraction != null)
                StopCoroutine(_coTraction);
            _coTraction = null;
        }

        private IEnumerator coTraction(System.Action _evt)
        {
            while (true)
            {
                //先检查目标是否已经处于范围内
                if (isTargetInRange(_atkDis))
                {
                    //处于范围内,牵引目标到我这里来
                    if (pullTarget())
                    {
                        break;
                    }
                }
                
                yield return null;
            }
            
            //牵引目标
            _target.changeAni(_target.getBaseAni(eAniTypeBase.hitFly), true);
            float pullTimeStamp = 0.0f;
            Vector3 startPos = _target.rTrans.position;
            Vector3 endPos = Game_ExFunc.fitOnTerrain(transform.position);
            // start is the target's position when the pull begins; end is the terrain point under
            // this object. Neither is updated during the pull.
            while (pullTimeStamp < _pullTime)
            {
                // If the target is destroyed mid-pull, the coroutine ends without calling the
                // callback.
                if (_target == null)
                {
                    yield break;
                }

                // Linear interpolation: with _pullTime 0.5, at 0.25 seconds the target is halfway.
                float rate = pullTimeStamp / _pullTime;
                Vector3 pos = startPos + (endPos - startPos) * rate;
                _target.rTrans.position = pos;
                pullTimeStamp += Glb.rGameDTime;
                yield return null;
            }
            
            _evt();
        }

        /// <summary>
        /// Height is ignored, so only the horizontal distance is compared, using squares to avoid a
        /// square root.
        /// </summary>
        private bool isTargetInRange(float dis)
        {
            Vector3 dir = transform.position - _target.rTrans.position;
            dir.y = 0;
            return dir.sqrMagnitude < dis * dis;
        }

        private bool pullTarget()
        {
            // The target must already be under a forceEx freeze. Freezing it with this skill
            // counts as success only if this skill then holds rForceAffector.
            if (_target == null || _target.rIsAlive == false || _target.rFreezeStatus != eRoleFreezeType.forceEx)
                return false;
            
            _target.freeze(_skill, eRoleFreezeType.forceEx, true, _skill);

            if (_target.rForceAffector != _skill)
                return false;
            return true;
        }
        
    }
}
