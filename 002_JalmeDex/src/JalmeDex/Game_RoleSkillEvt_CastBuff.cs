/*
 * Applies the configured buffs when the skill event fires, either to one chosen role or to the
 * qualifying roles around it. The radius read from the skill's run data picks the path: below 0.01
 * only the chosen role (caster or passed target) is buffed. With a larger radius, `_onlySelf`
 * restricts the buff to the caster. Otherwise roles found in the area are filtered by being alive,
 * by the self-skip and ignore-damage flags and by allowed role type. They are then either narrowed
 * to `_limitedNum` random picks or all buffed. `addBuff` does the actual application for every
 * recipient.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
    // 给自己加buff，或给最近的玩家加buff
    public class Game_RoleSkillEvt_CastBuff : Game_RoleSkillEvt {
        [SerializeField]
        private eChooseTarget _chooseTarget = eChooseTarget.pick_caster;
        [SerializeField]
        private RefGameObject[] _addBuffs;

        [SerializeField]
        private RefGameObject _castFx;

        [SerializeField]
        [Tooltip("随机加一个buff")]
        private bool _isRandomOneBuff = false;

        [SerializeField]
        private bool _skipSelf = false;

        [SerializeField]
        private bool _onlySelf = false;

        [SerializeField]
        private int _limitedNum;

        [SerializeField]
        private bool _skipIgnoreDamage = false;

        [SerializeField]
        private eRoleType[] _allowTypes;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            if (skill == null) {
                return;
            }
            // With no role passed, the skill's own role is the caster, so effects and buffs still
            // have a source.
            var castRole = role ?? skill.rRole;
            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
            // With eChooseTarget.pick_caster the buff centres on the caster, otherwise on the passed
            // target, so a null target ends the event.
            var selChoose = _chooseTarget == eChooseTarget.pick_caster ? castRole : target;
            if (selChoose == null)
                return;
            // The null check is on the configured prefab, but the instance is built from whatever
            // `skill.getRepFx` returns for it, placed at the caster's hit position and scaled by
            // the same radius.
            if (_castFx.loaded != null)
                UnityEngine.Object.Instantiate(skill.getRepFx(_castFx).loaded, castRole.rHitPos, Quaternion.identity).GetComponent<Game_Fx>().setScale(role, target, radius);
            // A radius under 0.01 counts as a single-target cast, and this check runs before
            // `_onlySelf`. So with a zero radius the chosen role is buffed even when `_onlySelf`
            // is set.
            if (radius < 0.01f) {
                addBuff(castRole, selChoose, skill);
                return;
            }
            if (_onlySelf) {
                addBuff(castRole, castRole, skill);
                return;
            }
            var setChoosePos = selChoose.rTrans.position;
            // The area is centred on the chosen role's position and searched on that role's own
            // layer from `getSelfLayerE`, not on the caster's.
            var roles = skill.getTargetListByArea(selChoose.getSelfLayerE(), radius, setChoosePos);
            if (roles.Length < 0)
                return;
            //参数判断
            if (_limitedNum > 0) {
                List<Game_Role> filters = new List<Game_Role>();
                foreach (var hitOne in roles) {
                    if (hitOne == null)
                        continue;
                    if (!hitOne.rIsAlive)
                        continue;
                    if (_skipSelf && hitOne == castRole)
                        continue;
                    if (_skipIgnoreDamage && hitOne.rwIgnoreDamage)
                        continue;
                    // An empty `_allowTypes` lets every role type through. Otherwise the role must
                    // match one entry: with allowed types {A, B}, a role of type B clears
                    // `needSkip`, and a role of type C is skipped.
                    var needSkip = _allowTypes.Length > 0;
                    foreach (var type in _allowTypes) {
                        if (hitOne.rMisc._roleType == type)
                        { needSkip = false; break; }
                    }
                    if (needSkip)
                        continue;
                    filters.Add(hitOne);
                }
                // The filtered list is replaced by the result of `getRandItems(_limitedNum)`, and
                // each role in that result gets the buffs.
                filters = filters.getRandItems(_limitedNum);
                filters.ForEach(hitOne => addBuff(castRole, hitOne, skill));
            } else {
                //一定范围内所有人
                foreach (var hitOne in roles) {
                    if (hitOne == null)
                        continue;
                    if (!hitOne.rIsAlive)
                        continue;
                    if (_skipSelf && hitOne == castRole)
                        continue;
                    if (_skipIgnoreDamage && hitOne.rwIgnoreDamage)
                        continue;
                    var needSkip = _allowTypes.Length > 0;
                    foreach (var type in _allowTypes) {
                        if (hitOne.rMisc._roleType == type)
                        { needSkip = false; break; }
                    }
                    if (needSkip)
                        continue;
                    addBuff(castRole, hitOne, skill);
                }
            }
        }

        /// <summary>
        /// Power (as an int) and buff duration are re-read from run data for each recipient and
        /// passed unchanged to every buff added.
        /// </summary>
        void addBuff(Game_Role castRole, Game_Role buffRole, Game_RoleSkill skill) {
            var val = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.power, true);
            var vTime = Ex.getProp(skill.rRunData, eRoleSkillPropType.buff_time, true);
            if (_isRandomOneBuff) {
                // `Random.Range` with ints excludes the upper bound, so with 3 buffs the index is
                // 0, 1 or 2.
                var idx = UnityEngine.Random.Range(0, _addBuffs.Length);
                buffRole.addBuff(_addBuffs[idx].loaded, castRole, skill, val, vTime);
            } else {
                foreach (var buff in _addBuffs) {
                    buffRole.addBuff(buff.loaded, castRole, skill, val, vTime);
                }
            }
        }
    }
}
