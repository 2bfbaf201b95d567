/*
 * Deals damage scaled by how many stacks of chosen buffs are present, then may grant or remove
 * buffs. fire picks either the target alone or every member of the target's team. For each one it
 * reads the listed buffs from the caster or from that unit, plays the shout and sends
 * msg_enchant_cast. When the unit is within attack distance, it also shows a hit effect and calls
 * onHit. The summed stack count selects an extra buff from _byOverLapBuff, and _delBuff removes
 * the counted buffs afterwards.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Hit_BuffOverLap : Game_RoleSkillEvt
    {
        public enum eHitTarget
        {
            target,
            allEnemies
        }

        [SerializeField] private KeyRefGameObj[] _hitFx;
        /// <summary>
        /// When true, only the first buff in _buffPfb found on the chosen role is counted.
        /// </summary>
        [SerializeField] bool _checkOnlyOneBuff = true;
        [SerializeField] eChooseTarget _buffRole = eChooseTarget.pick_caster;
        [SerializeField] eHitTarget _hitTarget;
        [SerializeField] RefGameObject[] _buffPfb;
        [SerializeField] ByOverLapGiveBuff[] _byOverLapBuff;
        [SerializeField] float _exDamagePerRate;
        [SerializeField] private bool _makeHitWithBuff;
        [SerializeField] private bool _fitScale;
        [SerializeField] private bool _delBuff;
        [Header("-audio-")] [SerializeField] Game_RoleAudio _sndHit;
        [SerializeField] Game_RoleAudio _sndShout;
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if(role == null) return;
            var targets = new List<Game_Role>();
            if(_hitTarget == eHitTarget.target) targets.Add(target);
            else targets.AddRange(target.getSelfTeam());
            foreach (var oneTarget in targets)
            {
                var listBuff = new List<Game_RoleBuff>();
                foreach (var buff in _buffPfb)
                {
                    // Buffs are read from the caster with pick_caster, otherwise from the unit
                    // being processed.
                    var _buff = _buffRole == eChooseTarget.pick_caster ?
                        role.hasBuff(buff.rResName) : oneTarget.hasBuff(buff.rResName);
                    if (_buff != null)
                    {
                        listBuff.Add(_buff);
                        if(_checkOnlyOneBuff ) break;
                    }
                }

                if (_makeHitWithBuff && listBuff.Count <= 0)
                {
                    // This skips only this target; the remaining targets in the list are still
                    // checked.
                    continue;
                }

                Ex.fmod_play(_sndShout, role);
                role.notify("msg_enchant_cast", role, oneTarget, skill, role.rwDir);
                int overlap = 0;
                foreach (var buff in listBuff)
                {
                    // Each buff counts its overlap level, but at least 1: levels 3 and 0 give an
                    // overlap of 4, and with _exDamagePerRate 10 the damage is 40.
                    overlap += buff.rOverlapLv.max(1);
                }
                var damage = overlap * _exDamagePerRate;
                Ex.fmod_play(_sndHit, role);
                // Range check on the horizontal plane, comparing squared lengths.
                var hitOppositeDir = oneTarget.rTrans.position - role.rTrans.position;
                hitOppositeDir.y = 0;
                var dis = hitOppositeDir.sqrMagnitude;
                var atkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis);
                // Uses the skill's atkDis when above 0.1, otherwise the caster's own atkDis, then
                // adds both collision sizes with a floor of 1. Skill atkDis 0, caster atkDis 2 and
                // sizes of 0.5 each give 3, so squared distances up to 9 are hit.
                var needDis = atkDis > 0.1f ? atkDis
                    : Ex.getProp(role.getFData(), eRolePropType.atkDis, role);
                needDis += role.rMisc._colSize + oneTarget.rMisc._colSize;
                needDis = Mathf.Max(1, needDis);

                // A unit out of range still got the shout sound and the enchant message above, but
                // no hit, no extra buff and no buff removal.
                if (dis <= needDis * needDis)
                {
                    RefGameObject hitFx = null;
                    if (_hitFx.Length > 0)
                    {
                        // Picks one entry at random from _hitFx; with none configured, the skill's
                        // own hit effect is used.
                        hitFx = _hitFx.randGet(null)._val;
                    }
                    else
                    {
                        hitFx = skill.getRepHitFx();
                    }

                    var fx = skill.getRepFx(hitFx);
                    var fxPos = oneTarget.rHitPos;
                    // _fitScale spawns the effect fitted to the target; otherwise a pooled copy is
                    // placed at the target's hit position, facing the caster's direction.
                    if (_fitScale)
                    {
                        Game_ExFunc.instFxHit(fx, oneTarget, role);
                    }
                    else
                    {
                        var fxIns = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(fx, fxPos);
                        var trans = fxIns?.GetComponent<Game_Fx>();
                        if (trans != null) trans.setDir(role.rwDir);
                    }
                    Game_RoleSkill.onHit(role, oneTarget, skill, damage, role.rwDir);
                    if (_byOverLapBuff != null)
                    {
                        // Needs an exact match between an entry's _overLap and the summed overlap.
                        var targetData = _byOverLapBuff.find(val => val._overLap == overlap);
                        if (targetData != null)
                        {
                            oneTarget.addBuff(targetData._buff.loaded, role, skill);
                        }
                    }

                    if (_delBuff)
                    {
                        // Removes the counted buffs from the same role they were read from.
                        var buffRole = _buffRole == eChooseTarget.pick_caster ? role : oneTarget;
                        foreach (var buff in listBuff)
                        {
                            buffRole.delBuff(buff.name);
                        }
                    }
                }
            }
        }

        [System.Serializable]
        public class ByOverLapGiveBuff
        {
            public RefGameObject _buff;
            public int _overLap;
        }
    }
}
