using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_DotTransfer : Game_RoleSkillEvt, IGame_RoleSkill_UseCondition
    {
        [SerializeField] private float _rate = 0.3f;
        [SerializeField] private bool _withDotBuff;
        private Game_Role _role;
        private Game_RoleSkill _skill;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }
        public bool canUse(params object[] rawData)
        {
            //有危害 || 有缓存伤害
            if (_withDotBuff && _role.hasBuffWithTag("dot"))
                return true;
            if (_role.rwBufferDamage > 0)
                return true;
            // The hint is shown only for manual casts, not when the skill auto-casts.
            if (Ex.getProp(_skill.rRunData, eRoleSkillPropType.autoCast) <= 0)
            {
                Game_ExFunc.popHintMsg("hint_noDotDamage", _role.rHitPos, default, default, _role);
            }
            return false;
        }
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // The buffered damage, times _rate, is set as extra damage before the hit; e.g. 200
            // buffered at 0.3 adds 60. The pool is then cleared.
            Ex.setProp(_skill.rRunData, eRoleSkillPropType.damage_ex_p, _role.rwBufferDamage * _rate);
            Game_RoleSkill.onHit(_role, target, skill, 0, default);
            _role.rwBufferDamage = 0;

            if (!_withDotBuff) return;
            // Each dot buff is copied onto the target at the same overlap level, loaded from its
            // prefab by key. A copy of the table is walked, since the buff is removed from this role.
            foreach (System.Collections.DictionaryEntry item in new System.Collections.Hashtable(_role.getBuffs()))
            {
                var field = item.Key as string;
                var buff = item.Value as Game_RoleBuff;
                if(CommonCode.Ex.hasMatchWords(buff.rBuffTag,"dot", ' '))
                {
                    var buffInfo = ResLoader.Load<GameObject>("pfb/buff/" + field);
                    var newBuff = target.addBuff(buffInfo, role, skill, 0, 0, true, false, buff.rOverlapLv);
                    if (newBuff != null)
                    {
                        var comp = buff.gameObject.GetComponent<Game_RoleBuff_SpPoisonDamage>();
                        if (comp)
                        {
                            foreach (var elem in comp.rDamageList)
                            {
                                // Each stored poison amount is scaled by the new buff's remaining
                                // time before being sent to it.
                                newBuff.onMsg("msg_spPoisonDamage", elem * newBuff.rTimeLeft, newBuff);
                            }

                        }
                    }
                    // The buff is removed from this role right after being added to the target.
                    _role.delBuff(field);
                }
            }
        }
    }
}
