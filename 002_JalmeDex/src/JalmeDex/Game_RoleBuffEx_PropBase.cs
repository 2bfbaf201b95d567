/*
 * Sets the buff's rtHp, rtMana or rtShield modifiers from a property of another role, recomputing
 * them every frame. Awake installs a fresh copy of the buff's modifier array on the buff and keeps
 * the original as the baseline. Start runs Update once so the values are in place before the first
 * frame. Update writes each target value as the baseline plus a rate-scaled amount of the source
 * property, read from the caster or from the buff's role.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    [RequireComponent(typeof(Game_RoleBuff))]
    public class Game_RoleBuffEx_PropBase : MonoBehaviour
    {
        [SerializeField] private Game_RolePropChange[] _changes;
        [SerializeField] private eChooseTarget _baseTarget = eChooseTarget.pick_target;

        private Game_RoleBuff _baseBuff;
        private Game_Role_PropMod[] _backUpData;
        private Game_Role_PropMod[] _rtModData;

        void Awake()
        {
            _baseBuff = GetComponent<Game_RoleBuff>();
            _backUpData = _baseBuff.rwModData;
            _rtModData = new Game_Role_PropMod[_backUpData.Length];
            for (var i = 0; i < _rtModData.Length; ++i)
            {
                Game_Role_PropMod propMod = new Game_Role_PropMod();
                propMod._op = _backUpData[i]._op;
                propMod._prop = _backUpData[i]._prop;
                _rtModData[i] = propMod;
            }
            _baseBuff.rwModData = _rtModData;
        }

        void Start()
        {
            Update();
        }

        void Update()
        {
            // The source is the caster only for pick_caster; any other choice reads the buff's own
            // role. A null role leaves last frame's values in place.
            Game_Role baseRole = (_baseTarget == eChooseTarget.pick_caster
                ? _baseBuff.rCaster
                : _baseBuff.rRole);
            if (baseRole == null)
                return;
            
            var baseData = baseRole.getFData(false);
            for (var i = 0; i < _changes.Length; ++i)
            {
                var val = Ex.getProp(baseData, _changes[i]._from, baseRole);
                if (_changes[i]._to != eRolePropType.rtHp
                 && _changes[i]._to != eRolePropType.rtMana
                 && _changes[i]._to != eRolePropType.rtShield)
                {
                    // Any other _to throws on the first Update, which Start reaches at once.
                    throw new UnityException("can only affect rtHp rtMana rtShield");
                }
                else
                {
                    // Changes whose _to has no modifier in the buff are skipped.
                    Game_Role_PropMod fromMod = Ex.findPropMod(_backUpData, _changes[i]._to);
                    if (fromMod != null)
                    {
                        Game_Role_PropMod toMod = Ex.findPropMod(_rtModData, _changes[i]._to);
                        if (toMod != null)
                        {
                            var baseVal = fromMod._prop._val;
                            var changeVal = val * _changes[i]._fromRate * _changes[i]._toRate;
                            // With _maxRate > 0 the amount is capped from above. Additive example:
                            // baseline 100 plus source 50 at rates 0.2 and 1 gives 110.
                            // Multiplicative with a change of 0.5 gives 100 + 100 * 0.5 = 150.
                            if (_changes[i]._maxRate > 0.0f)
                            {
                                changeVal = changeVal.min(_changes[i]._maxRate);
                            }
                            
                            if (!_changes[i]._isMul)
                            {
                                toMod._prop._val = baseVal + changeVal;
                            }
                            else
                            {
                                toMod._prop._val = baseVal + baseVal * changeVal;
                            }
                        }
                    }
                }
            }
        }
    } 
}
