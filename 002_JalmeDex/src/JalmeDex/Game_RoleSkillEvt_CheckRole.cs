/*
 * Counts roles of one type and writes that count into the skill's power. fire collects candidates
 * either by area or from a whole team, friendly or opposing as configured. It counts those whose
 * role type equals _roleType, sets base power to count times _powerRate and forwards _fireKey.
 * When _upgradeData has entries, fire first calls Ex.mod for each modifier cached by the previous
 * fire, with the final flag left off, and clears the cache. It then applies every modifier with
 * its value times the same factor and the flag set, caching the scaled copies.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_CheckRole : Game_RoleSkillEvt
	{
        [SerializeField] eRoleType _roleType;
        [SerializeField] bool _isFriendly = true;
        [SerializeField] bool _isUserRadius = false;
        [SerializeField] bool _isUseCasterPos = true;
        [SerializeField] int _powerRate = 1;
        [SerializeField] string _fireKey = "";
        [SerializeField] Game_RoleSkill_PropMod[] _upgradeData;

        protected Game_Role _role = null;
        protected Game_RoleSkill _skill = null;

        private List<Game_RoleSkill_PropMod> _cacheData = new List<Game_RoleSkill_PropMod>();

        protected virtual void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData )
        {
            Game_Role[] targetList = null;
            // Area mode uses the skill radius. The centre is the caster unless _isUseCasterPos is
            // off; in that case a missing target ends the fire before anything changes.
            if (_isUserRadius)
            {
                float radius = Ex.getProp( _skill.rRunData, eRoleSkillPropType.radius, true );
                Vector3 poss = role.transform.position;
                if (!_isUseCasterPos)
                {
                    if (target == null)
                    {
                        return;
                    }
                    poss = target.transform.position;
                }

                targetList = _skill.getTargetListByArea( _isFriendly ? _role.getSelfLayerE() : _role.getOppositeLayerE(), radius, poss );
            }
            else
            {
                // Team mode copies the team into an array for the count.
                targetList = (_isFriendly ? _role.getSelfTeam() : _role.getOppositeTeam()).ToArray();
            }

            int typeAccNum = 0;
            for (int i = 0; i < targetList.Length; ++i )
            {
                Game_Role tmpRole = targetList[i];
                if (tmpRole.rMisc._roleType != _roleType)
                    continue;

                ++typeAccNum;
            }

            // Example: 3 matching roles with _powerRate 2 give power 6; no matches give 0, and
            // every modifier is then scaled by 0.
            int factory = typeAccNum * _powerRate;
            Ex.setProp( _skill.rBaseData, eRoleSkillPropType.power, factory );
            // Power is written before this event fires, so chained events read the new value.
            if( CommonCode.Ex.isNotNull(_fireKey) )
                _skill.fireEvts( _fireKey, role, target, skill, exData );

            if (_upgradeData != null && _upgradeData.Length > 0)
            {
                for (int i = 0; i < _cacheData.Count; ++i)
                {
                    Ex.mod(_skill.rBaseData, _skill.rStartData, _cacheData[i]._op, _cacheData[i]._prop._type, _cacheData[i]._prop._val);
                }
                _cacheData.Clear();

                for (int i = 0; i < _upgradeData.Length; ++i)
                {
					Ex.mod (_skill.rBaseData, _skill.rStartData, _upgradeData [i]._op, _upgradeData [i]._prop._type, _upgradeData [i]._prop._val * factory, true);

					// The cached entry is a Clone with the scaled value, and it is handed to
					// Ex.mod at the start of the next fire.
					Game_RoleSkill_PropMod tmpData = _upgradeData [i].Clone();
					tmpData._prop._val = _upgradeData [i]._prop._val * factory;
					_cacheData.Add( tmpData );
                }
            }
        }
	}
}
