/*
 * A passive skill, never triggered by a key, that applies a fixed list of property operations to
 * its role each time sp_affect is called, at most once per frame. Each operation's value is scaled
 * by 1 plus the skill's buff power_x plus the rune power. The special status entries it reports
 * are copies of the base ones, with their values scaled by the rune's ascend property.
 */
using System.Globalization;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_SpPropOp : Game_RoleSkill, IGame_Role_SpStatusProp
    {
        #region vars
        [Header("------")]
        [SerializeField]
        private Game_Role_PropMod[] _spDataMod;
        [SerializeField]
        private float _ascendPerChange;
        [SerializeField]
        private bool _powerInitDataMod;

        private int _lastUpdateFrame = -1;
        #endregion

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

        /// <summary>
        /// With _powerInitDataMod set, each mod's value is multiplied by 1 + power, in place. Calls
        /// repeat the scaling. For example, 10 with power 2 becomes 30, and another call makes it
        /// 90.
        /// </summary>
        public override void setRuneData(object[] runeData, int exPower = 0)
        {
            base.setRuneData(runeData, exPower);

            if (_powerInitDataMod)
            {
                int power = Ex.getPropInt(rBaseData, eRoleSkillPropType.power);
                foreach (var one in _spDataMod)
                {
                    one._prop._val += (one._prop._val * power);
                }
            }
        }

        public override void sp_affect(params object[] msgData)
        {
            // A second call in the same frame returns at once, so the mods are not applied twice.
            if (_lastUpdateFrame == Time.frameCount)
                return;

            _lastUpdateFrame = Time.frameCount;

            // For example, power_x 0.2 and rune power 1 give m = 2.2, so a mod value of 10 is
            // applied as 22.
            float m = 1f + GetRtSkillBuffMod()._power_x + Ex.getProp(rRunData, eRoleSkillPropType.power);

            var props = _role.getFData();
            for (int i = 0; i < _spDataMod.Length; ++i)
            {
                var one = _spDataMod[i];
                float val = one._prop._val * m;
                Ex.mod(props, props, one._op, one._prop._type, val, true, _role);
            }
        }

        public override Game_Role_SpStatusProperty[] getSetSpStatus()
        {
            // The result stays null when the base skill has no status entries. In that case null
            // is returned without any scaling.
            Game_Role_SpStatusProperty[] result = null;
            if (base.getSetSpStatus() != null)
            {
                result = base.getSetSpStatus().Clone() as Game_Role_SpStatusProperty[];
            }

            float runeAscend = Ex.getProp(rRunData, eRoleSkillPropType.ascend);
            if (_ascendPerChange != 0 && result != null)
            {
                for (int i = 0; i < result.Length; ++i)
                {
                    // Each value string is parsed with the invariant culture and scaled by 1 +
                    // _ascendPerChange × ascend. For example, "10" with 0.1 and ascend 3 becomes
                    // "13". A string that is not a number makes float.Parse throw.
                    float tv = float.Parse(result[i]._val, CultureInfo.InvariantCulture) * (1 + _ascendPerChange * runeAscend);
                    result[i]._val = tv.ToString(CultureInfo.InvariantCulture);

                }

            }

            return result;
        }
    }
}
