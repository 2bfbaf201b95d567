/*
 * Fires projectiles at a locked target and at the closest opposing roles. Bullet counts come from
 * the skill's run data: `mul_lock` bullets at the passed target, and `mul_lockOther` scaled by mul
 * × (1 + mul_x) at the closest roles in turn. Normal fires are throttled, needing `_numBeforeAct`
 * fires before acting and capped per frame by `_numPerFrameAct`. A "divide" fire drops the
 * previous target, requires a target in range when `_checkSkillAtkDis` is on, and sends 2 bullets
 * from a passed position. Each bullet starts along a randomly tilted direction and reports hits
 * through `makeHit`.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using System;

namespace JalmeDex {
    public class Game_RoleSkillEvt_CastLock : Game_RoleSkillEvt_Cast {
        [SerializeField]
        private bool _checkSkillAtkDis = false;

        [SerializeField]
        int _numBeforeAct = 0;
        int _numBeforeActAlready = 0;
        [SerializeField]
        int _numPerFrameAct = 3;
        int _numPerFrameActAlready = 0;
        int _lastUpdateFrame = -1;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            var castPos = role != null ? role.rAtkPos : exData.getVal(0, Vector3.zero);

            //攻击数量
            var num_lock = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.mul_lock, true);
            var num_other = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.mul_lockOther, true);
            var mulNum = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.mul, true);
            var mulNum2 = Ex.getProp(skill.rRunData, eRoleSkillPropType.mul_x, true);
            // The scale is truncated to int before multiplying: `mul_lockOther` 2, mul 3, `mul_x`
            // 0.5 gives (int)4.5 = 4, so 8 bullets. With mul 1 and `mul_x` 0.3, the scale is 1.
            num_other *= (int)(mulNum * (1 + (mulNum2)));
            var range_x = Ex.getProp(skill.rRunData, eRoleSkillPropType.rangeDamage_x, true);

            var from = role ?? skill.rRole;
            // A caster on `team_0` searches `team_1`; a caster on any other layer searches
            // `team_0`.
            var targets = skill.getRoles_closest(castPos, (from.gameObject.layer == Ex.toInt(eLayer.team_0)) ? eLayer.team_1 : eLayer.team_0);

            //分裂要排除之前的目标
            if (key.Equals("divide") && targets.Contains(target)) {
                targets.Remove(target);
            }
            bool hasInAtkDis = true;
            // With the check on, the cast counts as in range only if at least one remaining
            // closest role passes `isPosInRange`.
            if (_checkSkillAtkDis) {
                if (targets.Count == 0) {
                    hasInAtkDis = false;
                }
                if (skill == null) {
                    hasInAtkDis = false;
                }
                var anyInRange = false;
                foreach (var item in targets) {
                    if (skill.isPosInRange(item)) {
                        anyInRange = true;
                        break;
                    }
                }
                if (!anyInRange) {
                    hasInAtkDis = false;
                }
            }
            if (key.Equals("divide")) {
                if (!hasInAtkDis) {
                    return;
                }
                castPos = exData.getVal(0, Vector3.one);
                num_other = 2;
            } else {
                // With `_numBeforeAct` 3, fires 1 and 2 return. The 3rd acts only if a target is
                // in range and then resets the counter; otherwise the counter keeps growing and
                // the first later fire in range acts.
                if (_numBeforeAct > 0) {
                    _numBeforeActAlready++;
                    if (_numBeforeAct <= _numBeforeActAlready && hasInAtkDis) {
                        _numBeforeActAlready = 0;
                    } else {
                        return;
                    }
                }
                // The per-frame counter restarts whenever the frame number changes.
                if (_lastUpdateFrame != Time.frameCount) {
                    _lastUpdateFrame = Time.frameCount;
                    _numPerFrameActAlready = 0;
                }
                // The counter is bumped before the compare, so with 3 the first two fires in a
                // frame act and the third returns.
                if (_numPerFrameAct > 0) {
                    _numPerFrameActAlready++;
                    if (_numPerFrameAct <= _numPerFrameActAlready) {
                        return;
                    }
                }
            }
            System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc =
                (fly, hitPos, hitOne, stackPfb, exDamageX) => {
                    makeHit(key, fly, hitPos, hitOne, stackPfb, exDamageX, castPos, Vector3.zero);
                };
            _sndCast.fmod_play(role);
            _sndShout.fmod_play(role);
            if (num_lock != 0) {
                // Aim is flattened to the horizontal plane. A null target returns here, which also
                // skips the other-target bullets below.
                var disVec_self = target != null ? target.rCenterPos - castPos : from.rwDir;
                disVec_self.y = 0;
                var normal = disVec_self.normalized;
                if (target == null)
                    return;
                for (int i = 0; i < num_lock; i++) {
                    var cast = GameObject.Instantiate(_pfbCastObj.loaded, castPos, Quaternion.identity).GetComponent<Game_CastObj>();
                    var vf = normal;
                    // The launch direction swings 40–50 degrees to a random side around Y and gets
                    // a random upward component in [0, 1] before renormalising.
                    float ll = UnityEngine.Random.Range(40f, 50f);
                    if (UnityEngine.Random.Range(0, 2) == 1)
                        ll = -ll;
                    vf = vf.rotateY(ll);
                    vf.y = UnityEngine.Random.Range(0f, 1f);
                    vf.Normalize();
                    cast._evtHit += hitFunc;
                    cast.init(from, target, skill, vf);
                }
            }
            if (num_other != 0) {
                var disVec_other = target != null ? target.rCenterPos - castPos : from.rwDir;
                disVec_other.y = 0;
                var normal = disVec_other.normalized;
                if (targets.Count == 0) {
                    return;
                }

                // Bullets take targets in closest order and fall back to the first target once the
                // list is used up. With 3 targets and 5 bullets the indices are 0, 1, 2, 0, 0.
                int mCount = targets.Count - 1;
                int curCount = 0;
                for (int i = 0; i < num_other; i++) {
                    curCount = i;
                    if (curCount > mCount)
                        curCount = 0;
                    var cast = GameObject.Instantiate(_pfbCastObj.loaded, castPos, Quaternion.identity).GetComponent<Game_CastObj>();
                    var vf = normal;
                    float ll = UnityEngine.Random.Range(40f, 50f);
                    if (UnityEngine.Random.Range(0, 2) == 1)
                        ll = -ll;
                    vf = vf.rotateY(ll);
                    vf.y = UnityEngine.Random.Range(0f, 1f);
                    vf.Normalize();
                    cast._evtHit += hitFunc;
                    // A split passes the previous target as an extra `init` argument.
                    if (key.Equals("divide")) {
                        cast.init(from, targets[curCount], skill, vf, target);
                    } else {
                        cast.init(from, targets[curCount], skill, vf);
                    }
                }
            }
        }
    }
}
