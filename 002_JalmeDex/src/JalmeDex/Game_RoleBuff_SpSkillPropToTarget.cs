/*
 * Feeds values from the casting skill's run data into role properties. On activation, each entry
 * in _changes reads one skill property, scales it by _fromRate, stores it in _changeValue and
 * applies it to the caster when _toRole is 0, or to the buff holder otherwise. On deactivation,
 * the stored values are replayed with the mod flag set to false and then zeroed. onRtMod calls
 * affect, which applies the stored values again to current resource figures.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleBuff_SpSkillPropToTarget : Game_RoleBuff_Sp
    {
        [SerializeField]
        Game_SkillPropToRole[] _changes;

        Game_RoleBuff _baseBuff;
        Game_Role _caster;
        Game_Role _target;
        Game_RoleSkill _casterSkill;
        float[] _changeValue;
        int _power = 1;
        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            _baseBuff = baseBuff;
            _target = _baseBuff.rRole;
            _caster = _baseBuff.rCaster;
            _casterSkill = _baseBuff.rCastSkill;
            _power = _casterSkill.rRunData.getPropInt(eRoleSkillPropType.power, true);

            // Holds one stored value per entry, which stays zero until activation.
            _changeValue = new float[_changes.Length];

            // When the caster is not the holder, this is also registered with the caster through
            // addCell.
            if (_caster != _target)
            {
                _caster.addCell(this);
            }
        }

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            if (bActive)
            {
                for (int i = 0; i < _changes.Length; i++)
                {

                    Game_Role role = (_changes[i]._toRole == 0 ? _caster : _target);
                    if (role == null)
                    {
                        continue;
                    }
                    Game_SkillPropToRole change = _changes[i];
                    Game_RoleSkill_Property[] skillRunData = _casterSkill.rRunData;
                    Game_RoleSkill_Property[] skillBaseData = _casterSkill.rBaseData;

                    Game_Role_Property[] baseData = role.rBaseData;
                    Game_Role_Property[] runData = role.rRunData;

					// Example: a skill value of 40 with _fromRate 0.5 stores and applies 20.
					float skillRunVal = skillRunData.getProp(change._from, true);
                    _changeValue[i] = skillRunVal * change._fromRate;
					runData.mod(baseData, change._op, change._to, _changeValue[i], true, role);
				}
            }
            else
            {
				// The revert uses the stored value rather than a fresh skill read, so it undoes
				// exactly what was applied. Values are zeroed even when the role is null.
				for (int i = 0; i < _changes.Length; i++)
				{
					Game_Role role = (_changes[i]._toRole == 0 ? _caster : _target);
					if (role != null)
					{
						role.rRunData.mod(role.rBaseData, _changes[i]._op, _changes[i]._to, _changeValue[i], false, role);
					}
					_changeValue[i] = 0;
				}
			}
        }


        /// <summary>
        /// Applies the stored values again each time the buff's onRtMod is called.
        /// </summary>
        public override void onRtMod(Game_RoleBuff baseBuff)
        {
            affect();
        }

        /// <summary>
        /// Applies each stored value with its configured operation to the role's current figures
        /// from getFData. Current-resource targets are used as they are, and maximum-value targets
        /// (hp, mana, shield, manaShield) are redirected to their current counterparts. Any other
        /// property is skipped, and before activation every stored value is zero.
        /// </summary>
        public void affect()
        {
            for (int i = 0; i < _changes.Length; i++)
            {
                Game_SkillPropToRole change = _changes[i];
                Game_Role role = (_changes[i]._toRole == 0 ? _caster : _target);
                if (role == null)
                {
                    continue;
                }
                Game_Role_Property[] baseData = role.rBaseData;
                Game_Role_Property[] runData = role.getFData();
                switch (change._to)
                {
                    case eRolePropType.rtAngry:
                    case eRolePropType.rtHp:
                    case eRolePropType.rtMana:
                    case eRolePropType.rtShield:
                    case eRolePropType.rtManaShield:
                        runData.mod(baseData, change._op, change._to, _changeValue[i], true, role);
                            break;
                    case eRolePropType.hp:
                        runData.mod(baseData, change._op, eRolePropType.rtHp, _changeValue[i], true, role);
                        break;
                    case eRolePropType.mana:
                        runData.mod(baseData, change._op, eRolePropType.rtMana, _changeValue[i], true, role);
                        break;
                    case eRolePropType.shield:
                        runData.mod(baseData, change._op, eRolePropType.rtShield, _changeValue[i], true, role);
                        break;
                    case eRolePropType.manaShield:
                        runData.mod(baseData, change._op, eRolePropType.rtManaShield, _changeValue[i], true, role);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
