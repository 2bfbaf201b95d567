/*
 * Buff that, when activated, binds to its role and the skill that cast it. It then installs up to
 * three temporary skills (a base-skill replacement, a passive skill and an sp skill), each
 * initialised from the cast skill's data. _hasActived blocks further activations until OnDestroy,
 * which stops and removes those skills and clears the bound role so a later activation can bind
 * again.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// One property of the temporary base skill, set to the buff's overlap level times
    /// _ratePerOverlapLv.
    /// </summary>
    [Serializable]
    public class Game_RoleSkillPropInitWithBuffOverlapLv
    {
        public eRoleSkillPropType _type;
        public float _ratePerOverlapLv;
    }
}
namespace JalmeDex
{
    public class Game_RoleBuff_SpTempSkill : Game_RoleBuff_Sp
    {
        [SerializeField] private RefGameObject _tempBaseSkill;

        [SerializeField] private RefGameObject _tempPassiveSkill;

        [SerializeField, Tooltip("动态添加sp技能")] // 给自己加技能，依赖于关联的buff
        private RefGameObject _tempSpSkill;

        [SerializeField] private bool _copRunData; // 使用main技能的运行属性，默认使用startData，主角给怪物加游蛇的时候用

        [SerializeField] private bool _usePower;

        [SerializeField] private eRoleSkillPropType[] _passiveAllowedProp; // 使用技能A临时添加技能B，技能B允许受技能A的何种属性影响

        [SerializeField] private Game_RoleSkillPropInitWithBuffOverlapLv[] _baseSkillUseOverLap; // 基础技能的属性和buff的层数相关，目前只相关ratio

        private Game_Role       _role;
        private Game_RoleSkill  _skill;
        private Game_RoleBuff   _baseBuff;

        [Tooltip("允许反复生效")]
        [SerializeField] private bool _reActiveOnRole;
        private bool _hasActived =false;

        // 有基础属性改变时是不能先setTempBaseSkill的，会丢掉startData的改变, 会造成技能面板show出的数值不对,所以把赋值操作放在执行中
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            
            if (bActive)
            {
                if (_hasActived) return; //来自道具的buff引起的重复刷新
                _hasActived = true;
                // Skills are installed only when no role is bound yet or _reActiveOnRole is set;
                // otherwise activation just sets _hasActived. A missing or dead role also returns
                // with _hasActived left true, so nothing installs until OnDestroy resets it.
                if (_role == null||_reActiveOnRole)
                {
                    _baseBuff = baseBuff;
                    _role = baseBuff.rRole; 
                    _skill = baseBuff.rCastSkill;
                    if (_role == null || _role.rIsAlive == false)
                        return;

                    if (_tempBaseSkill.loaded)
                    {
                        setTempBaseSkill();
                    }

                    if (_tempPassiveSkill.loaded)
                    {
                        // The resource name is both key and skill name; OnDestroy removes under
                        // the same key with a null name.
                        setPassiveSkill(_tempPassiveSkill.rResName, _tempPassiveSkill.rResName);
                    }

                    if (_tempSpSkill.loaded)
                    {
                        setSpSkill(_tempSpSkill.rResName, _tempSpSkill.rResName);
                    }
                }
            }

        }
        private void OnDestroy()
        {
            _hasActived = false;
            if (_role == null || _role.rTrans == null) //机车buff没正常移除
                return;
            
        
            if (_tempBaseSkill.loaded)
            {
                // A role still executing the temp base skill is stopped before that skill is
                // unset.
                if (_role.rActionSkill && _role.rActionSkill.name == _tempBaseSkill.rResName)
                {
                    _role.actionStop(null);
                }
                _role.setTempBaseSkill(_tempBaseSkill.loaded,false,null,0);
            }

            if (_tempPassiveSkill.loaded)
            {
                setPassiveSkill(_tempPassiveSkill.rResName,null);
            }
            
            if (_tempSpSkill.loaded)
            {
                setSpSkill(_tempSpSkill.rResName,null);
            }
            
            // Clearing _role lets the next activation bind to a role again.
            _role = null;
        }
        
        //baseBuff的actionTime决定持续多久
        //如果是持续性的替换，就用持续buff， 并且将tempBaseSkillDur设置为buff的 0
        //如果是衍生性的技能，用单次buff, 并且将tempBaseSkillDur设置为个>=0值
        private void setTempBaseSkill()
        {
            var inst = _role.setTempBaseSkill(_tempBaseSkill.loaded,true,_skill,0); //skill指最初施加者的技能
            // The mother-skill link, data copy, overlap properties and no-cost flag apply only
            // when _baseSkillUseOverLap has entries and the role returned an instance.
            if (_baseSkillUseOverLap.Length != 0 && inst != null)
            {
                inst.rwMotherSkill = _skill;
                
                // 让télémare继承魔杖的运行属性，这样骑宠的气变魔杖光环计算时才能正常读取技能属性
                // 不想立即开启 镰刀的技能预警出面板，所以取最初状态，赋到临时技能
                //只继承startData的话，道具加的强化不会起作用，所以用技能面板显示的RunData,初始值用骑宠和魔杖建议的？都行？
                if (_skill)
                {
                    // When the role cast the buff itself, the start data is copied and run data
                    // recalculated. Otherwise the cast skill's run data goes into the base data.
                    if (_role == _baseBuff.rCaster)
                    {
                        _skill.rStartData.CopyTo(inst.rStartData, 0);
                        inst.recalRunData(); 
                    }
                    else // 怪物不会即时更新startData,target,caster都可以用
                    {
                        _skill.rRunData.CopyTo(inst.rBaseData, 0);
                    }
                }
                foreach (var baseSkillProp in _baseSkillUseOverLap)
                {
                    // Each listed property overwrites the copied value: overlap level 3 with rate
                    // 0.2 sets it to 0.6.
                    Ex.setProp(inst.rBaseData, baseSkillProp._type, _baseBuff.rOverlapLv * baseSkillProp._ratePerOverlapLv);
                }

                inst._skillNoCost = true;
            }
            
        }

        // key用为db内的唯一字符串，是否可以用角色的guid区分不同角色身上的key相同的技能？不 给技能加个type(主动被动sp)
        // 主动在buff的controlroleEntity的processSkillCtrl内加个判定，被动也可以这么做吗，技能存在，buff路由的时候移除了技能buff
        private void setPassiveSkill(string key, string skillName)
        {
            var inst = _role.setPassiveSkill(key, skillName, null,0,null) ; //skill指最初施加者的技能
            if (inst)
            {
                inst.rwFromBuff = _baseBuff;
                // skill => passiveSkill的继承
                // _rwFromItemData 决定类型 ，所有权， 用于前置关联装备成功判定
                // rwMotherSkill 技能间运行数据赋值
                if (_skill)
                {
                    inst.rwFromItemData = _skill.rwFromItemData;
                    inst.rwMotherSkill = _skill;

                    // _copRunData forces the run-data copy even for a self-cast, so the passive
                    // skill takes the cast skill's current values.
                    if (_role == _baseBuff.rCaster&&!_copRunData)
                    {
                        _skill.rStartData.CopyTo(inst.rStartData, 0);
                        inst.recalRunData(); 
                    }
                    else
                    {
                        _skill.rRunData.CopyTo(inst.rBaseData, 0);
                    }

                    // Power comes from the cast skill's run data and is written after the copy, so
                    // it overrides whatever power the copy set.
                    if (_usePower)
                    {
                        float power = Ex.getProp(_skill.rRunData, eRoleSkillPropType.power);
                        Ex.setProp(inst.rBaseData, eRoleSkillPropType.power, power);
                    }
                }
            }

            // Outside a level instance role data is not recalculated; inside one, only a created
            // skill triggers recalculation.
            if (Game_Level.rwInst == null)
                return;

            if (inst) _role.reCalRoleData();
        }

        // sp技能也是动态添加
        private void setSpSkill(string key, string skillName)
        {
            // Same inheritance as the passive skill, without the _copRunData or _usePower options.
            var inst =_role.setSpSkill(key,skillName,null,0,null);
            if (inst)
            {
                inst.rwFromBuff = _baseBuff;
                if (_skill)
                {
                    inst.rwFromItemData = _skill.rwFromItemData;
                    inst.rwMotherSkill = _skill;
                    if (_role == _baseBuff.rCaster)
                    {
                        _skill.rStartData.CopyTo(inst.rStartData, 0);
                        inst.recalRunData(); 
                    }
                    else
                    {
                        _skill.rRunData.CopyTo(inst.rBaseData, 0);
                    }
                }
            }
            if (Game_Level.rwInst == null)
                return;

            if (inst) _role.reCalRoleData();
        }
        
    }
}
