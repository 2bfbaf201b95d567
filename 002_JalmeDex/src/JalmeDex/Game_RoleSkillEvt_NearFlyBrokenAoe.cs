/*
 * Attaches itself to the role as a cell only between the skill's start and end keys, and detaches
 * on disable. checkWeapon tests whether the weapon in equip slot 0 has a subtype matching
 * _checkWeaponType.
 */
using CommonCode;
using System.Collections.Generic;

using UnityEngine;

namespace JalmeDex
{
    // 技能事件 - 技能发射子弹时在附近创建范围伤害，配合上破反使用
    public class Game_RoleSkillEvt_NearFlyBrokenAoe : Game_RoleSkillEvt
    {
        //==========================================
        // 策划配置
        [SerializeField] float _disLessThan;

        [SerializeField] float _fanAngle;

        [SerializeField] RefGameObject _aoeFxPfb;
        [SerializeField] RefGameObject _hitFxPfb;

        // 策划需求限制AOE只出现在特定类型武器上
        [SerializeField] eRoleSkillPropType[] _allowPropType;

        [SerializeField] string _checkWeaponType;
        //==========================================
        // 实时数据
        List<Game_Role> _hitList = new List<Game_Role>();

        Game_Role _role;
        Game_RoleSkill _skill;
        //==========================================

        void Start() {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

    	/// <summary>
    	/// Removing on disable stops a disabled component from staying attached between the start
    	/// and end keys.
    	/// </summary>
    	void OnDisable() {
    		if(_role)
    			_role.removeCell(this);
    	}
        
        bool checkWeapon()
        {
            // An empty slot fails; with no configured type, any weapon passes.
            string posWeaponID = _role.rEquips[0];
            if (posWeaponID == null) { return false; }
            if (_checkWeaponType.isNull()) { return true; }
            // The item string splits into a prefab id, which finds the equip prefab, and save
            // data, which resolves the weapon subtype.
            string[] itemData = posWeaponID.toItemData();
            Game_ItemEquip pfbData = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
            var saveData = Game_ItemEquip_Save.loadStr(itemData[1]);
            string weaponType = saveData.getSubType(pfbData);
            return (weaponType.isNotNull() && weaponType.hasMatchWords(_checkWeaponType));
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            if(key.Equals(_key_start)) {
                _role.addCell(this);
            } else if(key.Equals(_key_end)) {
                _role.removeCell(this);
            } 
        }
    }
}
