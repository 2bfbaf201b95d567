/*
 * Expands a ring over _time seconds that hits each enemy inside it at most once. Every frame the
 * check radius grows from _radius._min to _radius._max, and the skill's radius property is added
 * on top. One last check at the full radius follows, then onEnd, then destruction.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 无持续时间和td
    /// </summary>
    public class Game_CastObj_Wave : Game_CastObj
    {
        [SerializeField]
        private float _time = 5f;//生命周期
        [SerializeField]
        private ValMinMax _radius;
        
        private float _timeStamp;

        /// <summary>
        /// Roles already hit by this wave are remembered here, so later, larger checks skip them.
        /// </summary>
        private HashSet<Game_Role> _hitList = new HashSet<Game_Role>();

        public override void onInit()
        {
            if (_caster == null)
            {
                return;
            }

            _trans.localScale = Vector3.one * _radius._max;
        }

        private void Update()
        {
            if (_timeStamp < _time)
            {
                _timeStamp += Glb.rGameDTime;
                // With _time 2, 1 second elapsed, min 1 and max 5, the check radius is 3 before
                // the modifier.
                float rate = _timeStamp / _time;
                hitCheck(Mathf.Lerp(_radius._min,_radius._max, rate));
            }
            else
            {
                // A final check at the full radius runs before ending, so the frame that crosses
                // _time does not skip the outer edge.
                hitCheck(_radius._max);
                onEnd(this, _trans.position);
                Ex_GameObject.safeDestory(gameObject);
            }
        }

        private void hitCheck(float radius)
        {
            if (_caster == null)
            {
                return;
            }

            float radiusModifier = _skill.rRunData.getProp(eRoleSkillPropType.radius);
            // The skill's radius property is an additive bonus: a ring radius of 3 plus a property
            // of 0.5 checks 3.5.
            float checkRadius = radius + radiusModifier;
            var solos = _skill.getTargetListByArea(_caster.getOppositeLayerE(),
                checkRadius, _trans.position);
            if (solos.Length > 0)
            {
                foreach (var one in solos)
                {
                    if (one == null || one.rIsAlive == false || _hitList.Contains(one))
                    {
                        continue;
                    }
                    
                    _hitList.Add(one);
                    onHit(this, one.rHitPos, one);
                }
            }
        }
    }
}
