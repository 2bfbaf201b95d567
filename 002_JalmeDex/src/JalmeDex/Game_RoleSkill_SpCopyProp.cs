/*
 * Makes a passive summon copy stats from the role that summoned it. It cannot be used or acted on
 * directly: `canUse`, `isActionSkill` and `use` all return false. Instead, `sp_affect` writes the
 * summoner's base and final property values into this role's base and run data. Those values come
 * from one snapshot taken on the first call.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_SpCopyProp : Game_RoleSkill
    {
        /// <summary>
        /// Multiplier applied to hp only, and only when `_rolePropAllowedList` is empty. For
        /// example, 0.5 with a summoner hp of 200 gives 100.
        /// </summary>
        [SerializeField]
        float _hpRate = 1;
        /// <summary>
        /// Property types to copy. When empty, every type in the summoner's final data is copied,
        /// with hp scaled.
        /// </summary>
        [SerializeField]
        eRolePropType[] _rolePropAllowedList;
        public override bool canUse() 
        {
            return false;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            return false;
        }

        Game_Role_Property[] _summonerBData;
        Game_Role_Property[] _summonerFData;

        int _lastUpdateFrame = -1;

        //不主动攻击,召唤的单位会监听参与;
        public override void sp_affect(params object[] msgData)
        {
            // Repeated calls within one frame return early, so the copy runs at most once per
            // frame.
            if (_lastUpdateFrame == Time.frameCount)
                return;

            _lastUpdateFrame = Time.frameCount;

            var summoner = _role.rwSummoner;

            // Snapshot taken on the first call and kept afterwards. Later changes to the
            // summoner's stats are not followed.
            if (_summonerBData == null)
            {
                _summonerBData = summoner.rBaseData.Clone() as Game_Role_Property[];
                foreach(var prop in summoner.rBaseData)
                {
                    _summonerBData.setProp(prop._type, summoner.rBaseData.getProp(prop._type, summoner), false);
                }
            }
            
            if (_summonerFData == null)
            {
                _summonerFData = summoner.getFData().Clone() as Game_Role_Property[];
                foreach (var prop in summoner.getFData())
                {
                    _summonerFData.setProp(prop._type, summoner.getFData().getProp(prop._type, summoner), false);
                }
            }

            if (_rolePropAllowedList.Length == 0)
            {
                foreach (Game_Role_Property prop in _summonerFData)
                {
                    if (prop._type == eRolePropType.hp)
                    {
                        _role.rBaseData.setProp(prop._type, _summonerBData.getProp(prop._type, summoner) * _hpRate, false);
                        _role.rRunData.setProp(prop._type, _summonerFData.getProp(prop._type, summoner)*_hpRate, false);
                    }
                    else
                    {
                        _role.rBaseData.setProp(prop._type, _summonerBData.getProp(prop._type, summoner), false);
                        _role.rRunData.setProp(prop._type, _summonerFData.getProp(prop._type, summoner), false);
                    }
                    
                }
            }
            else
            {
                // Copies only the listed types, with no hp scaling.
                foreach(var propType in _rolePropAllowedList)
                {
                    _role.rBaseData.setProp(propType, _summonerBData.getProp(propType, summoner), false);
                    _role.rRunData.setProp(propType, _summonerFData.getProp(propType, summoner), false);
                }
            }
        }
    }
}
