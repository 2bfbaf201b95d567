/*
 * Passes a received message only when every configured buff requirement holds. A requirement whose
 * field does not pass isNotNull is skipped. The two named-buff checks also apply the overlap rules
 * in checkBuff.
 */
using CommonCode;
using UnityEngine;



namespace JalmeDex
{
    public class ReciveMsgCondition_Buff : ReciveMsgCondition
    {
        [SerializeField] private RefGameObject _casterHasBuff;
        [SerializeField] private RefGameObject _targetHasBuff;
        [SerializeField] private string _checkCasterBuffTag;
        [SerializeField] private string _checkTargetBuffTag;
        [SerializeField] private string _checkExDataBuffTag;
        [SerializeField] private bool _buffMaxOverlap;
        [SerializeField] private int _buffOverlap = -1;

        /// <summary>
        /// Every set check must pass: the named buffs on caster/target (with the overlap rules),
        /// the buff tags on caster/target, and the tag of the buff carried in the message data.
        /// </summary>
        protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Unlike the tag fields, the reference itself may be null and is checked first.
            if (_casterHasBuff != null && _casterHasBuff.rResName.isNotNull())
            {
                if (caster == null || !checkBuff(caster.hasBuff(_casterHasBuff.rResName)))
                    return false;
            }

            if (_targetHasBuff != null && _targetHasBuff.rResName.isNotNull())
            {
                if (target == null || !checkBuff(target.hasBuff(_targetHasBuff.rResName)))
                    return false;
            }

            if (_checkCasterBuffTag.isNotNull())
            {
                if (caster == null || !caster.hasBuffWithTag(_checkCasterBuffTag))
                    return false;
            }

            if (_checkTargetBuffTag.isNotNull())
            {
                if (target == null || !target.hasBuffWithTag(_checkTargetBuffTag))
                    return false;
            }

            if (_checkExDataBuffTag.isNotNull())
            {
                // The buff travels in the message data (msg_on_addBuff passes the added buff).
                Game_RoleBuff buff = null;
                // The first Game_RoleBuff found in exData is used. Finding none fails the check.
                if (exData != null)
                {
                    foreach (var one in exData)
                    {
                        buff = one as Game_RoleBuff;
                        if (buff != null)
                            break;
                    }
                }

                if (buff == null || !buff.rBuffTag.hasMatchWords(_checkExDataBuffTag))
                    return false;
            }

            return true;
        }

        // 叠加层数判定：_buffMaxOverlap 需叠满，_buffOverlap >= 0 时需至少达到该层数
        private bool checkBuff(Game_RoleBuff buff)
        {
            if (buff == null)
                return false;
            if (_buffMaxOverlap && !buff.rIsOverlapMax)
                return false;
            if (_buffOverlap >= 0 && buff.rOverlapLv < _buffOverlap)
                return false;
            return true;
        }
    }
}
