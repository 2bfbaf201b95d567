/*
 * Moves value from one property of a role into another while the buff lives, reapplying it every
 * frame. Start allocates per-change amount arrays and runs the first Update. Each Update picks the
 * caster or the buff's role and calls affect. affect takes off last frame's amounts and derives a
 * new source figure from current and base data. It then applies a loss on the source (unless kept)
 * and a gain on the destination, both scaled by the buff's power. OnDestroy takes off the amounts
 * applied last.
 */
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    [RequireComponent(typeof(Game_RoleBuff))]
    public class Game_RoleBuffEx_PropTransform : MonoBehaviour
    {
        /// <summary>
        /// Each entry is one transfer: source _from read per _fromType, destination _to, the rates,
        /// an optional cap, additive or multiplicative mode, and whether the source is spared.
        /// </summary>
        [SerializeField] private Game_RolePropChange[] _changes;
        [SerializeField] private eChooseTarget _baseTarget = eChooseTarget.pick_target;

        private Game_RoleBuff _baseBuff;
        private Game_Role _role;
        /// <summary>
        /// Amounts last applied to each _to and _from, indexed like _changes. The next affect or
        /// OnDestroy takes exactly these back off, so they must always match what was applied.
        /// </summary>
        private float[] _changeValueOnTo = null;
        private float[] _changeValueOnFrom = null;

        void Start()
        {
            _baseBuff = GetComponent<Game_RoleBuff>();
            //计算变化值
            _changeValueOnTo = new float[_changes.Length];
            _changeValueOnFrom = new float[_changes.Length];
            for (var i = 0; i < _changes.Length; i++)
            {
                _changeValueOnTo[i] = 0;
                _changeValueOnFrom[i] = 0;
            }
            Update();
        }

        void Update()
        {
            // The role is resolved again every frame. If it is null, the frame is skipped and the
            // previous frame's amounts stay applied.
            _role = (_baseTarget == eChooseTarget.pick_caster
                ? _baseBuff.rCaster
                : _baseBuff.rRole);
            if (_role == null)
                return;
            affect();
        }

        void OnDestroy()
        {
            // Passing false undoes what affect applied with true, using the same op, property and
            // stored amount.
            if (_role == null)
                return;
            for (var i = 0; i < _changes.Length; i++)
            {
                var p = _changes[i];
                Ex.mod(_role.rRunData
                     , _role.rBaseData
                     , p._isMul ? eOp.mul : eOp.add
                     , p._to
                     , _changeValueOnTo[i]
                     , false
                     , _role);
                if (!p._keepFromVal)
                {
                    Ex.mod(_role.rRunData
                         , _role.rBaseData
                         , p._isMul ? eOp.mul : eOp.add
                         , p._from
                         , _changeValueOnFrom[i]
                         , false
                         , _role);
                }
            }
        }

        void affect()
        {
            Game_Role_Property[] runData = _role.getFData(false);
            Game_Role_Property[] baseData = _role.rBaseData;
            for (var i = 0; i < _changes.Length; i++)
            {
                var p = _changes[i];
                // Takes off last frame's amounts first, so each frame replaces the previous effect
                // rather than adding to it. On the first frame both stored amounts are zero.
                Ex.mod(_role.rRunData
                     , _role.rBaseData
                     , p._isMul ? eOp.mul : eOp.add
                     , p._to
                     , _changeValueOnTo[i]
                     , false
                     , _role);
                if (!p._keepFromVal)
                {
                    Ex.mod(_role.rRunData
                         , _role.rBaseData
                         , p._isMul ? eOp.mul : eOp.add
                         , p._from
                         , _changeValueOnFrom[i]
                         , false
                         , _role);
                }
                var originVal = 0.0f; //用于原来属性变化值预处理
                float originRate = 1.0f;
                var val = 0.0f; //最终改变值
                // curVal, and any unlisted _fromType, uses the raw current value with originRate
                // 1.
                switch (p._fromType)
                {
                    case eGame_RolePropChange_FromType.curVal:
                    default:
                        originVal = Ex.getProp(runData, p._from, _role);
                        break;
                    // curRate divides a resource by its maximum from run data, or any other
                    // property by its base value. originRate is the current value, so rtHp 50 of
                    // hp 200 gives originVal 0.25 and originRate 50.
                    case eGame_RolePropChange_FromType.curRate:
                        switch (p._from)
                        {
                            case eRolePropType.rtHp:
                                originVal = Ex.getProp(runData, eRolePropType.rtHp, _role) / (Ex.getPropNoZero(runData, eRolePropType.hp, 1.0f));
                                originRate = Ex.getProp(runData, eRolePropType.rtHp, _role);
                                break;
                            case eRolePropType.rtMana:
                                originVal = Ex.getProp(runData, eRolePropType.rtMana, _role) / (Ex.getPropNoZero(runData, eRolePropType.mana, 1.0f));
                                originRate = Ex.getProp(runData, eRolePropType.rtMana, _role);
                                break;
                            case eRolePropType.rtShield:
                                originVal = Ex.getProp(runData, eRolePropType.rtShield, _role) / (Ex.getPropNoZero(runData, eRolePropType.shield, 1.0f));
                                originRate = Ex.getProp(runData, eRolePropType.rtShield, _role);
                                break;
                            case eRolePropType.rtAngry:
                                originVal = Ex.getProp(runData, eRolePropType.rtAngry, _role) / (Ex.getPropNoZero(runData, eRolePropType.angry, 1.0f));
                                originRate = Ex.getProp(runData, eRolePropType.rtAngry, _role);
                                break;
                            case eRolePropType.rtManaShield:
                                originVal = Ex.getProp(runData, eRolePropType.rtManaShield, _role) / (Ex.getPropNoZero(runData, eRolePropType.manaShield, 1.0f));
                                originRate = Ex.getProp(runData, eRolePropType.rtManaShield, _role);
                                break;
                            default:
                                originVal = Ex.getProp(runData, p._from, _role) / Ex.getPropNoZero(baseData, p._from, 1.0f);
                                originRate = Ex.getProp(runData, p._from, _role);
                                break;
                        }
                        break;
                    // changeVal is how far the current value sits from its maximum (or from base),
                    // so rtHp 50 of hp 200 gives -150. originRate stays 1.
                    case eGame_RolePropChange_FromType.changeVal:
                        switch (p._from)
                        {
                            case eRolePropType.rtHp:
                                originVal = Ex.getProp(runData, eRolePropType.rtHp, _role) - Ex.getProp(runData, eRolePropType.hp, _role);
                                break;
                            case eRolePropType.rtMana:
                                originVal = Ex.getProp(runData, eRolePropType.rtMana, _role) - Ex.getProp(runData, eRolePropType.mana, _role);
                                break;
                            case eRolePropType.rtShield:
                                originVal = Ex.getProp(runData, eRolePropType.rtShield, _role) - Ex.getProp(runData, eRolePropType.shield, _role);
                                break;
                            case eRolePropType.rtManaShield:
                                originVal = Ex.getProp(runData, eRolePropType.rtManaShield, _role) - Ex.getProp(runData, eRolePropType.manaShield, _role);
                                break;
                            case eRolePropType.rtAngry:
                                originVal = Ex.getProp(runData, eRolePropType.rtAngry, _role) - Ex.getProp(runData, eRolePropType.angry, _role);
                                break;
                            default:
                                originVal = Ex.getProp(runData, p._from, _role) - Ex.getProp(baseData, p._from, _role);
                                break;
                        }
                        break;
                    // changeRate is that difference divided by the maximum or base, with the
                    // difference itself as originRate. rtHp 50 of hp 200 gives -0.75 and -150.
                    case eGame_RolePropChange_FromType.changeRate:
                        switch (p._from)
                        {
                            case eRolePropType.rtHp:
                                originVal = ((Ex.getProp(runData, eRolePropType.rtHp, _role) - Ex.getProp(runData, eRolePropType.hp, _role))
                                    / Ex.getPropNoZero(runData, eRolePropType.hp, 1.0f));
                                originRate = Ex.getProp(runData, eRolePropType.rtHp, _role) - Ex.getProp(runData, eRolePropType.hp, _role);
                                break;
                            case eRolePropType.rtMana:
                                originVal = ((Ex.getProp(runData, eRolePropType.rtMana, _role) - Ex.getProp(runData, eRolePropType.mana, _role))
                                     / (Ex.getPropNoZero(runData, eRolePropType.mana, 1.0f)));
                                originRate = Ex.getProp(runData, eRolePropType.rtMana, _role) - Ex.getProp(runData, eRolePropType.mana, _role);
                                break;
                            case eRolePropType.rtShield:
                                originVal = ((Ex.getProp(runData, eRolePropType.rtShield, _role) - Ex.getProp(runData, eRolePropType.shield, _role))
                                     / (Ex.getPropNoZero(runData, eRolePropType.shield, 1.0f)));
                                originRate = Ex.getProp(runData, eRolePropType.rtShield, _role) - Ex.getProp(runData, eRolePropType.shield, _role);
                                break;
                            case eRolePropType.rtManaShield:
                                originVal = ((Ex.getProp(runData, eRolePropType.rtManaShield, _role) - Ex.getProp(runData, eRolePropType.manaShield, _role))
                                     / (Ex.getPropNoZero(runData, eRolePropType.manaShield, 1.0f)));
                                originRate = Ex.getProp(runData, eRolePropType.rtManaShield, _role) - Ex.getProp(runData, eRolePropType.manaShield, _role);
                                break;
                            case eRolePropType.rtAngry:
                                originVal = ((Ex.getProp(runData, eRolePropType.rtAngry, _role) - Ex.getProp(runData, eRolePropType.angry, _role))
                                     / (Ex.getPropNoZero(runData, eRolePropType.angry, 1.0f)));
                                originRate = Ex.getProp(runData, eRolePropType.rtAngry, _role) - Ex.getProp(runData, eRolePropType.angry, _role);
                                break;
                            default:
                                originVal = ((Ex.getProp(runData, p._from, _role) - Ex.getProp(baseData, p._from, _role))
                                     / Ex.getPropNoZero(baseData, p._from, 1.0f));
                                originRate = Ex.getProp(runData, p._from, _role) - Ex.getProp(baseData, p._from, _role);
                                break;
                        }
                        break;
                }

                // A source whose base value is below 0.001 resets originRate to 1 and clamps
                // originVal to [-1, 1].
                if (p._fromType == eGame_RolePropChange_FromType.changeRate)
                {
                    if (Ex.getProp(baseData, p._from, _role) < 0.001f)
                    {
                        originRate = 1.0f;
                        if (originVal > 1.0f)
                        {
                            originVal = 1.0f;
                        }
                        else
                        {
                            if (originVal < -1.0f)
                            {
                                originVal = -1.0f;
                            }
                        }
                    }
                }
                // The source loses originRate * originVal * _fromRate, while the destination gets
                // originVal * _fromRate * _toRate without originRate. Continuing the curRate
                // example with _fromRate 0.5 and _toRate 1 gives source -6.25 and destination
                // 0.125.
                _changeValueOnFrom[i] = -originRate * originVal * p._fromRate;
                //影响的属性
                val = originVal * p._fromRate * p._toRate;
                // The cap only bounds values above a positive _maxRate. When it applies, the
                // source amount is scaled by the same ratio: a cap of 0.1 against 0.125 turns
                // -6.25 into -5.
                if (p._maxRate > 0 && val > p._maxRate)
                {
                    _changeValueOnFrom[i] *= p._maxRate / val;
                    val = p._maxRate;
                }
                _changeValueOnTo[i] = val;
                //强度影响
                _changeValueOnFrom[i] *= 1.0f + _baseBuff.rExPower + _baseBuff.rBuffMod._power_x;
                _changeValueOnTo[i] *= 1.0f + _baseBuff.rExPower + _baseBuff.rBuffMod._power_x;

                // With _keepFromVal the source is left as it is and only the destination changes.
                if (!p._keepFromVal)
                {
                    Ex.mod(_role.rRunData
                         , _role.rBaseData
                         , p._isMul ? eOp.mul : eOp.add
                         , p._from
                         , _changeValueOnFrom[i]
                         , true
                         , _role);
                }
                // Stored amounts are applied with true, and the next frame or OnDestroy removes
                // them with false.
                Ex.mod(_role.rRunData
                     , _role.rBaseData
                     , p._isMul ? eOp.mul : eOp.add
                     , p._to
                     , _changeValueOnTo[i]
                     , true
                     , _role);
            }
        }
    }
}
