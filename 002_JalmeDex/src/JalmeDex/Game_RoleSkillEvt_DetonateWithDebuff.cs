/*
 * Detonates roles that carry one of the configured condition buffs, either right at a single
 * chosen role or at every matching role found within the skill's attack distance. fire picks the
 * origin role and stores the skill's radius in _radius. When attack distance is zero, it checks
 * the origin's own buffs. Otherwise it scans the area and starts one delayed coroutine per
 * matching hit, with each delay read from _delayCurve by relative distance. Each coroutine waits,
 * optionally expires the condition buffs, plays sound, spawns effects and applies hits. _radius is
 * read when the coroutine runs, so a later fire changes the radius used by coroutines still
 * waiting.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_DetonateWithDebuff : Game_RoleSkillEvt
    {
        [SerializeField] private eChooseTarget _choosePos;
        [SerializeField] private RefGameObject[] _castFxPfbs;
        [SerializeField] private RefGameObject _hitFxPfb;
        [SerializeField] private AnimationCurve _delayCurve;
        [SerializeField] private RefGameObject[] _conditionBuffs;
        [SerializeField] private bool _checkOverlapMax;
        [SerializeField] private bool _isRemoveOldBuff = true;
        [SerializeField] private bool _onlyAtkDisCheck;
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _snd;

        private float _radius;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // The origin is the caster only for pick_caster; any other setting uses the target,
            // and a null origin aborts the whole event.
            var caster = _choosePos == eChooseTarget.pick_caster ? role : target;
            if (caster == null)
                return;
            var castPos = caster.rTrans.position;
            var checkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis);
            _radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);
            // With _onlyAtkDisCheck the detonation never spreads: a radius of zero makes the
            // coroutine hit only the matched role.
            if(_onlyAtkDisCheck)
                _radius = 0;
            // A zero attack distance skips the area scan, so the buff condition is checked on the
            // origin itself and detonation is immediate.
            if (checkDis == 0)
            {
                // An empty _conditionBuffs array means no condition, so every candidate detonates.
                if(_conditionBuffs.Length > 0)
                {
                    var matched = false;
                    foreach (var item in _conditionBuffs)
                    {
                        var buff = caster.hasBuff(item.rResName);
                        // A buff counts only if present and, when _checkOverlapMax is set, already
                        // at its maximum overlap.
                        if(buff != null && (!_checkOverlapMax || buff.rIsOverlapMax))
                        {
                            matched = true;
                            break;
                        }
                    }
                    if (!matched)
                        return;
                }
                StartCoroutine(coDetonateWithPos(0, role, caster, skill));
                return;
            }

            skill.checkArea(role, checkDis, castPos, null, (hitOne, hitList) =>
            {
                if(_conditionBuffs.Length > 0)
                {
                    var matched = false;
                    foreach (var item in _conditionBuffs)
                    {
                        var buff = hitOne.hasBuff(item.rResName);
                        if(buff != null && (!_checkOverlapMax || buff.rIsOverlapMax))
                        {
                            matched = true;
                            break;
                        }
                    }
                    if (!matched)
                        return;
                }
                // The delay is based on distance beyond the nearest hit. With checkDis 10 and hits
                // at 2, 5 and 8, minDis is 2, and the role at 5 gets 3, so the curve is evaluated
                // at 3 / (10 - 2) = 0.375.
                var checkMinDis = Vector3.Distance(castPos, hitOne.rTrans.position);
                var enemyDisList = new List<float>();
                foreach (var hit in hitList)
                {
                    var dis = Vector3.Distance(castPos, hit.rTrans.position);
                    enemyDisList.Add(dis);
                }
                enemyDisList.Sort();
                // After sorting, First is never greater than Last, so this yields the smallest
                // distance.
                var minDis = enemyDisList.First() <= enemyDisList.Last() ?
                    enemyDisList.First() : enemyDisList.Last();
                checkMinDis -= minDis;
                StartCoroutine(coDetonateWithPos(_delayCurve == null ? 0 : _delayCurve.Evaluate(checkMinDis / (checkDis - minDis)),
                    role, hitOne, skill));
            }, true);
        }

        IEnumerator coDetonateWithPos(float waitTime, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            yield return new WaitForSeconds(waitTime);
            // The position is read after the wait, so the area centres on where the target stands
            // at detonation time.
            var pos = target.rTrans.position;
            if (_conditionBuffs != null && _conditionBuffs.Length > 0)
            {
                foreach (var item in _conditionBuffs)
                {
                    var buff = target.hasBuff(item.rResName);
                    // Every listed condition buff present on the target gets its time set to -1,
                    // not only the one that matched.
                    if (buff != null && _isRemoveOldBuff)
                        buff.wTimeLeft = -1;
                }
            }

            Ex.fmod_play(_snd, target);
            // Zero radius hits only the target itself; otherwise every role found within _radius
            // of the target is hit.
            if (_radius == 0) 
            {
                foreach (var item in _castFxPfbs)
                {
                    // Effect references that have not loaded are skipped instead of spawned.
                    if (item.loaded == null)
                        continue;
                    Game_ExFunc.instFx(skill.getRepFx(item).loaded, target.rTrans.position);
                }
                Game_RoleSkill.onHit(role, target, skill, 0, default, _hitFxPfb);
            }
            else
            {
                foreach (var item in _castFxPfbs)
                {
                    if (item.loaded == null)
                        continue;
                    Game_ExFunc.instFxAOE(skill.getRepFx(item).loaded, _radius, target.rTrans.position);
                }
                skill.checkArea(role, _radius, pos, null, (hitTarget, hitList) =>
                {
                    Game_RoleSkill.onHit(role, hitTarget, skill, 0, default, _hitFxPfb);
                }, true);
            }
        }
    }
}
