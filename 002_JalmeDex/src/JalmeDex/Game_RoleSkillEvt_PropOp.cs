/*
 * Applies property modifiers and transfers to roles when fired, at most once per frame. The role
 * picked by _roleCheck supplies buff tags and receives the _mods, unless _onlyModSelf sends the
 * result to the caster. Each mod's value scales with the skill's ascend level, or, if the mod
 * names special tags, with how many of the role's buffs match them. Then each _changes entry moves
 * values between the picked role and the target, scaled by the skill's power.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 技能事件，影响属性
    /// </summary>
    public class Game_RoleSkillEvt_PropOp : Game_RoleSkillEvt
    {
        //技能挂在者 或 目标 拥有的 属性调整
        [SerializeField] eRoleCheck _roleCheck;
        [SerializeField] bool _onlyModSelf;     //仅修改自己
        [SerializeField] Game_Role_PropMod[] _mods;
        [SerializeField] Game_RolePropChange[] _changes;
        [SerializeField] float _ascendPerAdd;//每次升阶给的倍数加成
        [SerializeField] int _withSpTagAddMax;      //根据角色拥有特殊标签几个增加一遍提供倍数

        /// <summary>
        /// Any further call in the same frame is dropped, whatever its key.
        /// </summary>
        private int _lastUpdateFrame = -1;//前一次执行时的帧
        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_lastUpdateFrame == Time.frameCount)
                return;
            _lastUpdateFrame = Time.frameCount;

            // Any _roleCheck value other than caster_is_self picks the target.
            Game_Role role = (_roleCheck == eRoleCheck.caster_is_self ? caster : target);
            if (role == null || skill == null)
                return;
            float power = Ex.getProp(skill.rRunData, eRoleSkillPropType.power);
            
            //检测出升阶次数
            int ascendLv = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.ascend);
            
            // With _onlyModSelf the mods are counted from role's buffs but applied to the caster;
            // otherwise the plain role version below runs.
            if (_onlyModSelf)
            {
                calculateMods(role, caster, power, ascendLv);
            }
            else
            {
                calculateMods(role, power, ascendLv);
            }
            
            calculateChanges(role, target, power);
        }

        private void calculateMods(Game_Role checkRole, Game_Role modRole ,float power, int ascend)
        {
            // Results go into modRole's final data; checkRole only supplies the buffs that are
            // counted.
            Game_Role_Property[] fData = modRole.getFData(false);
            foreach (var item in _mods)
            {
                Game_Role_PropMod tryMod = new Game_Role_PropMod();
                tryMod._op = item._op;
                tryMod._prop._type = item._prop._type;
                // Scales the value by ascend level: 10 with _ascendPerAdd 0.5 at ascend 2 adds 20
                // to the new mod.
                tryMod._prop._val += item._prop._val * (1f + _ascendPerAdd * ascend);
                tryMod._spData = item._spData; 
                if (tryMod._spData.isNotNull())
                {
                    // A special-tag mod drops the ascend scaling and uses the base value times the
                    // number of matching buffs.
                    tryMod._prop._val = 0;
                    int spStatus = 0;
                    foreach (System.Collections.DictionaryEntry kv in checkRole.getBuffs())
                    {
                        Game_RoleBuff buff = (kv.Value as Game_RoleBuff);
                        // Buff tags are matched word by word against _spData split on spaces.
                        if (buff && buff.rBuffTag.hasMatchWords(tryMod._spData, ' '))
                        {
                            ++spStatus;
                        }
                    }

                    // The count is capped at _withSpTagAddMax: 3 matching buffs with a cap of 2
                    // give twice the base value.
                    tryMod._prop._val = item._prop._val * spStatus.min(_withSpTagAddMax);
                }
                // fData is both source and destination, so each mod reads and writes the same
                // final data.
                tryMod.calculate(fData, fData, power, modRole);
            }
        }

        /// <summary>
        /// Same steps as the overload above, with one role both counted and modified.
        /// </summary>
        private void calculateMods(Game_Role role, float power, int ascend)
        {
            Game_Role_Property[] fData = role.getFData(false);
            foreach (var item in _mods)
            {
                Game_Role_PropMod tryMod = new Game_Role_PropMod();
                tryMod._op = item._op;
                tryMod._prop._type = item._prop._type;
                tryMod._prop._val += item._prop._val * (1f + _ascendPerAdd * ascend);
                tryMod._spData = item._spData;

                if (tryMod._spData.isNotNull())
                {
                    tryMod._prop._val = 0;
                    int spStatus = 0;
                    foreach (System.Collections.DictionaryEntry kv in role.getBuffs())
                    {
                        Game_RoleBuff buff = (kv.Value as Game_RoleBuff);
                        if (buff && buff.rBuffTag.hasMatchWords(tryMod._spData, ' '))
                        {
                            ++spStatus;
                        }
                    }

                    tryMod._prop._val = item._prop._val * spStatus.min(_withSpTagAddMax);
                }
                tryMod.calculate(fData, fData, power, role);
            }
        }

        private void calculateChanges(Game_Role role, Game_Role target, float power)
        {
            for (int i = 0; i < _changes.Length; i++)
            {
                Game_RolePropChange item = _changes[i];
                // pick_caster means the role chosen in fire, which is the target when _roleCheck
                // picks the target; any other choice uses target.
                Game_Role fromRole = (item._fromRole == eChooseTarget.pick_caster ? role : target);
                Game_Role toRole = (item._toRole == eChooseTarget.pick_caster ? role : target);
                if(fromRole == null || toRole == null)
                    continue;
                Game_Role_Property[] fromData = fromRole.getFData(false);
                Game_Role_Property[] fromBase = fromRole.rBaseData;
                Game_Role_Property[] toData = toRole.getFData(false);
                // The source's final and base data are passed along with the destination's final
                // data, so both roles are taken from this call.
                item.calculate(fromData, fromBase, toData, power, fromRole, toRole);
            }
        }
    }
}
