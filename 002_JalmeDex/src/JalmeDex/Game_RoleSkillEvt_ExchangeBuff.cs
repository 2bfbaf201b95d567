/*
 * Swaps one configured buff for its partner on chosen roles. fire picks roles by _useType: the
 * caster, the target, the caster's team or the other team, the team being judged by the caster's
 * layer. It keeps only live roles within reach and passes each to ExChangeBuff. ExChangeBuff turns
 * buff1 into buff2 or buff2 into buff1, optionally keeping the old overlap level and time left.
 * When neither buff is present, it can add a random one of the pair. The last applied buff name
 * per role is cached, so OnDestroy can remove those buffs when _isDestroyBuff is set.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ExchangeBuff : Game_RoleSkillEvt
    {
        [SerializeField]
        private eUseType _useType;

        [SerializeField] 
        private bool _noneBuffIsRandom;

        [SerializeField]
        private BuffData _buffData;
        
        [SerializeField] 
        private bool _isExChangeOverlap;

        [SerializeField] 
        private bool _isExChangeTimeLeft;

        [SerializeField] 
        private int _exOverlap;
        
        
        [SerializeField] 
        private bool _isDestroyBuff;
        /// <summary>
        /// Role to the last buff name applied to it. It stays empty when the role was processed but
        /// nothing was found or added.
        /// </summary>
        private Dictionary<Game_Role, string> _cacheRoleBuff = new Dictionary<Game_Role, string>();

        private void OnDestroy()
        {
            if (_isDestroyBuff)
            {
                foreach (var kv in _cacheRoleBuff)
                {
                    kv.Key.delBuff(kv.Value);
                }
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            List<Game_Role> runTargetList = new List<Game_Role>();
            if (_useType == eUseType.Self)
            {
                runTargetList.Add(role);
            }else if (_useType == eUseType.Target)
            {
                runTargetList.Add(target);
            }else if (_useType == eUseType.Friend)
            {
                // A caster on the team_0 layer treats team_0 as friends; any other layer is
                // treated as team_1.
                runTargetList.AddRange(role.gameObject.layer == Ex.toInt(eLayer.team_0)?  GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1);
            }else
            {
                // The Enemy case falls through here and takes the opposite team list.
                runTargetList.AddRange(role.gameObject.layer == Ex.toInt(eLayer.team_0)?  GameRolesManager.rTeam_1 : GameRolesManager.rTeam_0);
            }

            foreach (var oneTarget in runTargetList)
            {
                if (oneTarget==null || !oneTarget.rIsAlive) continue;
                //------取目标距离
                var disV3 = oneTarget.rTrans.position - role.rTrans.position;
                // Distance is measured on the horizontal plane only.
                disV3.y = 0;
                var sDis = disV3.sqrMagnitude;

                float skillDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis);
                // Uses the skill's atkDis when it is above 0.1, otherwise the caster's own atkDis.
                float p_dis = skillDis > 0.1f ? skillDis: Ex.getProp(role.getFData(), eRolePropType.atkDis, role);
                // Example: reach 3 plus two collision sizes of 0.5 gives 4, so roles farther than
                // 4 (squared distance above 16) are skipped. Reach is never below 1.
                p_dis = p_dis + role.rMisc._colSize + oneTarget.rMisc._colSize;
                p_dis = Mathf.Max(1, p_dis);
                if (sDis > p_dis * p_dis)
                {
                    continue;
                }
                ExChangeBuff(role, skill, oneTarget, _buffData._buff1,_buffData._buff2);
            }
        }

        public bool ExChangeBuff(Game_Role caster, Game_RoleSkill skill, Game_Role role, RefGameObject refBuff1, RefGameObject refBuff2)
        {
            // buff1 is checked first, so a role holding both has only buff1 swapped.
            var has1Buff = role.hasBuff(refBuff1.rResName);
            var isAdd = false;
            var power = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.power);
            var skillBuffTime = Ex.getProp(skill.rRunData, eRoleSkillPropType.buff_time);
            if (has1Buff != null)
            {
                var overlapLv = has1Buff.rOverlapLv;
                // Level and time are read before the old buff is deleted, because they are needed
                // for the replacement.
                var timeLeft = has1Buff.rTimeLeft;
                role.delBuff(has1Buff.name);
                // Example: _exOverlap 2 and an old level of 3 give level 5 when _isExChangeOverlap
                // is set, otherwise 2.
                var overlapLvFinal = _exOverlap;
                if (_isExChangeOverlap)
                {
                    overlapLvFinal += overlapLv;
                }
                var bugInst = role.addBuff(refBuff2.loaded, caster, skill, power, skillBuffTime, true, false, overlapLvFinal);
                if (_isExChangeTimeLeft)
                {
                    bugInst.wTimeLeft = timeLeft;
                }
                has1Buff = bugInst;
                isAdd = true;
            }
            else
            {
                has1Buff = role.hasBuff(refBuff2.rResName);
                if (has1Buff!=null)
                {
                    var overlapLv = has1Buff.rOverlapLv;
                    var timeLeft = has1Buff.rTimeLeft;
                    role.delBuff(has1Buff.name);
                    var overlapLvFinal = _exOverlap;
                    if (_isExChangeOverlap)
                    {
                        overlapLvFinal += overlapLv;
                    }
                    var buff = role.addBuff(refBuff1.loaded, caster, skill, power, skillBuffTime, true, false, overlapLvFinal);
                    if (_isExChangeTimeLeft)
                    {
                        buff.wTimeLeft = timeLeft;
                    }

                    has1Buff = buff;
                    isAdd = true;
                }
            }

            // Range(0, 2) on ints yields 0 or 1, so each buff has an even chance.
            if (!isAdd && _noneBuffIsRandom)
            {
                var refAddBuff = UnityEngine.Random.Range(0, 2)==0 ? refBuff1 : refBuff2;
                has1Buff = role.addBuff(refAddBuff.loaded, caster, skill, power, skillBuffTime, true, false, _exOverlap);
            }

            if (!_cacheRoleBuff.ContainsKey(role))
            {
                _cacheRoleBuff.Add(role, "");
            }

            // After a swap or a random add, has1Buff refers to the newly applied buff, so the cached
            // name is the new one.
            if (has1Buff != null)
            {
                _cacheRoleBuff[role] = has1Buff.name;
            }
            // True only when a swap happened; a random add still returns false.
            return isAdd;
        }
        
        /// <summary>
        /// Inspector-editable pair of buffs that swap into each other.
        /// </summary>
        [System.Serializable]
        public class BuffData
        {
            public RefGameObject _buff1;
            public RefGameObject _buff2;
        }

        public enum eUseType
        {
            Self,
            Target,
            Friend,
            Enemy,
        }
    }
}
