/*
 * Transfers value between two roles, the caster and a target, while the buff is active, computing
 * the amounts once per activation instead of every frame. onAffect drives it. Activation calls
 * enableAffect, which reads each change's source role, derives an amount, applies it to the
 * destination role and alters the source. Deactivation and OnDestroy call unableAffect, which
 * takes the stored destination amounts back off. With _reAffectNotCal the stored amounts survive
 * deactivation and are reapplied unchanged on the next activation. onRtMod applies the stored
 * amounts again to the destination's current resources.
 */
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuffEx_PropTransformWithTarget : Game_RoleBuff_Sp
    {
        [SerializeField] private Game_RolePropChange[] _changes;
        [SerializeField] private bool _targetIsEx;
        /// <summary>
        /// When set, the amounts from the first calculation are kept and reused by later
        /// activations instead of being recomputed.
        /// </summary>
        [SerializeField] private bool _reAffectNotCal;

        private Game_RoleBuff _baseBuff;
        private Game_Role _role;
        private Game_Role _caster;
        private Game_Role _target;
        /// <summary>
        /// Destination amount per change, indexed like _changes. unableAffect does nothing while
        /// this is null.
        /// </summary>
        private float[] _changeValue = null;
        private int _power = 1; //属性强度
        /// <summary>
        /// _affectCal means the amounts have been computed at least once. _applied means they are
        /// currently on the destination roles, which stops a second unableAffect from removing them
        /// twice.
        /// </summary>
        private bool _affectCal = false;
        private bool _applied = false;

        void OnDestroy()
        {
            unableAffect();
        }
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            if (bActive)
            {
                // _applied is set before either path runs, including when enableAffect ends up
                // skipping every change.
                _applied = true;
                if (_reAffectNotCal)
                {
                    if (_affectCal)
                    {
                        for (var i = 0; i < _changes.Length; i++)
                        {
                            // Reapplying touches only the destination roles; the source role is
                            // not altered again on this path.
                            var target = (_changes[i]._toRole == eChooseTarget.pick_caster) ? _caster : _target;
                            if (target != null)
                            {
                                var p = _changes[i];
                                Ex.mod(target.rRunData, target.rBaseData, p._isMul ? eOp.mul : eOp.add, p._to, _changeValue[i], true, target);
                            }
                        }
                    }
                    else
                    {
                        enableAffect();
                    }
                }
                else
                {
                    enableAffect();
                }
            }
            else
                unableAffect();
        }

        void unableAffect()
        {
            // Nothing to remove if enableAffect never allocated the values, or they are off already.
            if (_changeValue == null || !_applied)
                return;
            _applied = false;
            for (var i = 0; i < _changes.Length; i++)
            {
                var target = (_changes[i]._toRole == eChooseTarget.pick_caster) ? _caster : _target;
                if (target != null)
                {
                    var p = _changes[i];
                    // Each stored amount is passed with false against the destination only,
                    // mirroring the true call that applied it. The source change from enableAffect
                    // is not part of this.
                    Ex.mod(target.rRunData, target.rBaseData, p._isMul ? eOp.mul : eOp.add, p._to, _changeValue[i], false, target);
                }
                // Values are reset to zero unless _reAffectNotCal keeps them for the next
                // activation.
                if (!_reAffectNotCal)
                    _changeValue[i] = 0;
            }
            if (!_reAffectNotCal)
                _affectCal = false;
        }

        void enableAffect()
        {
            for (var i = 0; i < _changes.Length; ++i)
            {
                //影响属性对象
                var from = (_changes[i]._fromRole == eChooseTarget.pick_caster) ? _caster : _target;
                //被影响属性对象
                var to = (_changes[i]._toRole == eChooseTarget.pick_caster) ? _caster : _target;
                // A change is skipped when either role is missing, and its slot keeps whatever
                // value it held before.
                if (from == null || to == null)
                {
                    continue;
                }
                var p = _changes[i];
                Game_Role_Property[] runData1 = from.rRunData;
                Game_Role_Property[] baseData1 = from.rBaseData;
                Game_Role_Property[] runData2 = to.rRunData;
                Game_Role_Property[] baseData2 = to.rBaseData;

                var originVal = 0.0f; //用于原来属性变化值预处理
                float originRate = 1.0f;
                float chVal = 0.0f; //进入后最终改变值
                // Same readings as the single-role transform, but every source figure comes from
                // the from role's data. curVal is the raw value and curRate the resource over its
                // maximum. changeVal is the distance from the maximum or base, and changeRate that
                // distance over the maximum or base.
                switch (p._fromType)
                {
                    case eGame_RolePropChange_FromType.curVal:
                    default:
                        originVal = Ex.getProp(runData1, p._from, from);
                        break;
                    case eGame_RolePropChange_FromType.curRate:
                        switch (p._from)
                        {
                            case eRolePropType.rtHp:
                                originVal = Ex.getProp(runData1, eRolePropType.rtHp, from) / (Ex.getPropNoZero(runData1, eRolePropType.hp, 1.0f));
                                originRate = Ex.getProp(runData1, eRolePropType.rtHp, from);
                                break;
                            case eRolePropType.rtMana:
                                originVal = Ex.getProp(runData1, eRolePropType.rtMana, from) / (Ex.getPropNoZero(runData1, eRolePropType.mana, 1.0f));
                                originRate = Ex.getProp(runData1, eRolePropType.rtMana, from);
                                break;
                            case eRolePropType.rtShield:
                                originVal = Ex.getProp(runData1, eRolePropType.rtShield, from) / (Ex.getPropNoZero(runData1, eRolePropType.shield, 1.0f));
                                originRate = Ex.getProp(runData1, eRolePropType.rtShield, from);
                                break;
                            case eRolePropType.rtAngry:
                                originVal = Ex.getProp(runData1, eRolePropType.rtAngry, from) / (Ex.getPropNoZero(runData1, eRolePropType.angry, 1.0f));
                                originRate = Ex.getProp(runData1, eRolePropType.rtAngry, from);
                                break;
                            case eRolePropType.rtManaShield:
                                originVal = Ex.getProp(runData1, eRolePropType.rtManaShield, from) / (Ex.getPropNoZero(runData1, eRolePropType.manaShield, 1.0f));
                                originRate = Ex.getProp(runData1, eRolePropType.rtManaShield, from);
                                break;
                            default:
                                originVal = Ex.getProp(runData1, p._from, from) / Ex.getPropNoZero(baseData1, p._from, 1.0f);
                                originRate = Ex.getProp(runData1, p._from, from);
                                break;
                        }
                        break;
                    case eGame_RolePropChange_FromType.changeVal:
                        switch (p._from)
                        {
                            case eRolePropType.rtHp:
                                originVal = Ex.getProp(runData1, eRolePropType.rtHp, from) - Ex.getProp(runData1, eRolePropType.hp, from);
                                break;
                            case eRolePropType.rtMana:
                                originVal = Ex.getProp(runData1, eRolePropType.rtMana, from) - Ex.getProp(runData1, eRolePropType.mana, from);
                                break;
                            case eRolePropType.rtShield:
                                originVal = Ex.getProp(runData1, eRolePropType.rtShield, from) - Ex.getProp(runData1, eRolePropType.shield, from);
                                break;
                            case eRolePropType.rtAngry:
                                originVal = Ex.getProp(runData1, eRolePropType.rtAngry, from) - Ex.getProp(runData1, eRolePropType.angry, from);
                                break;
                            case eRolePropType.rtManaShield:
                                originVal = Ex.getProp(runData1, eRolePropType.rtManaShield, from) - Ex.getProp(runData1, eRolePropType.manaShield, from);
                                break;
                            default:
                                originVal = Ex.getProp(runData1, p._from, from) - Ex.getProp(baseData1, p._from, from);
                                break;
                        }
                        break;
                    case eGame_RolePropChange_FromType.changeRate:
                        switch (p._from)
                        {
                            case eRolePropType.rtHp:
                                originVal = ((Ex.getProp(runData1, eRolePropType.rtHp, from) - Ex.getProp(runData1, eRolePropType.hp, from))
                                                   / Ex.getPropNoZero(runData1, eRolePropType.hp, 1.0f));
                                originRate = Ex.getProp(runData1, eRolePropType.rtHp, from) - Ex.getProp(runData1, eRolePropType.hp, from);
                                break;
                            case eRolePropType.rtMana:
                                originVal = ((Ex.getProp(runData1, eRolePropType.rtMana, from) - Ex.getProp(runData1, eRolePropType.mana, from))
                                                     / (Ex.getPropNoZero(runData1, eRolePropType.mana, 1.0f)));
                                originRate = Ex.getProp(runData1, eRolePropType.rtMana, from) - Ex.getProp(runData1, eRolePropType.mana, from);
                                break;
                            case eRolePropType.rtShield:
                                originVal = ((Ex.getProp(runData1, eRolePropType.rtShield, from) - Ex.getProp(runData1, eRolePropType.shield, from))
                                                     / (Ex.getPropNoZero(runData1, eRolePropType.shield, 1.0f)));
                                originRate = Ex.getProp(runData1, eRolePropType.rtShield, from) - Ex.getProp(runData1, eRolePropType.shield, from);
                                break;
                            case eRolePropType.rtManaShield:
                                originVal = ((Ex.getProp(runData1, eRolePropType.rtManaShield, from) - Ex.getProp(runData1, eRolePropType.manaShield, from))
                                                     / (Ex.getPropNoZero(runData1, eRolePropType.manaShield, 1.0f)));
                                originRate = Ex.getProp(runData1, eRolePropType.rtManaShield, from) - Ex.getProp(runData1, eRolePropType.manaShield, from);
                                break;
                            case eRolePropType.rtAngry:
                                originVal = ((Ex.getProp(runData1, eRolePropType.rtAngry, from) - Ex.getProp(runData1, eRolePropType.angry, from))
                                                     / (Ex.getPropNoZero(runData1, eRolePropType.angry, 1.0f)));
                                originRate = Ex.getProp(runData1, eRolePropType.rtAngry, from) - Ex.getProp(runData1, eRolePropType.angry, from);
                                break;
                            default:
                                originVal = ((Ex.getProp(runData1, p._from, from) - Ex.getProp(baseData1, p._from, from))
                                                     / Ex.getPropNoZero(baseData1, p._from, 1.0f));
                                originRate = Ex.getProp(runData1, p._from, from) - Ex.getProp(baseData1, p._from, from);
                                break;
                        }
                        break;
                }

                if (p._fromType == eGame_RolePropChange_FromType.changeRate)
                {
                    // Here the near-zero threshold is 0.0001, smaller than the 0.001 used by the
                    // single-role transform. Otherwise it has the same reset of originRate and
                    // clamp of originVal to [-1, 1].
                    if (Ex.getProp(baseData1, p._from, from) < 0.0001f)
                    {
                        originRate = 1.0f;
                        if (originVal > 1.0f)
                        {
                            originVal = 1.0f;
                        }
                        else
                        {
                            if (originVal < -1.0f)
                                originVal = -1.0f;
                        }
                    }
                }
                // Unlike the single-role transform, originRate is in both figures. Take changeVal
                // with rtHp 80 of hp 100: originVal is -20. With _fromRate 0.5 and _toRate 2,
                // fromVal is -10 and the stored amount is -20.
                var fromVal = originRate * originVal * p._fromRate;
                _changeValue[i] = fromVal * p._toRate;
                //最大值处理
                if (p._maxRate > 0 && _changeValue[i] > p._maxRate)
                {
                    fromVal *= p._maxRate / _changeValue[i];
                    _changeValue[i] = p._maxRate;
                }

                //强度影响
                _changeValue[i] *= 1.0f + _baseBuff.rExPower + _baseBuff.rBuffMod._power_x;
                Ex.mod(runData2, baseData2, p._isMul ? eOp.mul : eOp.add, p._to, _changeValue[i], true, to);
                // _affectCal becomes true only once some change has been applied. If every change
                // was skipped, the next activation recalculates even with _reAffectNotCal.
                _affectCal = true;
                //被改变属性进行变化 
                if (!p._keepFromVal)
                {
                    // The source gets fromVal with the false flag, and this amount is not stored
                    // in any field, so unableAffect leaves the source as it is.
                    Ex.mod(runData1, baseData1, p._isMul ? eOp.mul : eOp.add, p._from, fromVal, false, from);
                }
            }
        }

        /// <summary>
        /// Applies each stored amount again to the destination's current run data. Resource
        /// properties are used directly, while hp, mana, shield and manaShield go through their rt
        /// counterpart, so 20 on hp becomes +20 on rtHp. Any other _to, angry included, is left
        /// alone.
        /// </summary>
        public override void onRtMod(Game_RoleBuff baseBuff)
        {
            for (var i = 0; i < _changes.Length; ++i)
            {
                //影响属性对象
                var p = _changes[i];
                var from = (_changes[i]._fromRole == eChooseTarget.pick_caster) ? _caster : _target;
                //被影响属性对象
                var to = (_changes[i]._toRole == eChooseTarget.pick_caster) ? _caster : _target;
                if (from == null || to == null)
                {
                    continue;
                }
                Game_Role_Property[] baseData = to.rBaseData;
                // Run data here comes from getFData(false), whereas enableAffect reads rRunData.
                Game_Role_Property[] runData = to.getFData(false);
                switch (p._to)
                {
                    case eRolePropType.rtHp:
                    case eRolePropType.rtMana:
                    case eRolePropType.rtShield:
                    case eRolePropType.rtAngry:
                    case eRolePropType.rtManaShield:
                        Ex.mod(runData, baseData, _changes[i]._isMul ? eOp.mul : eOp.add, p._to, _changeValue[i], true, to);
                        break;
                    case eRolePropType.hp:
                        Ex.mod(runData, baseData, _changes[i]._isMul ? eOp.mul : eOp.add, eRolePropType.rtHp, _changeValue[i], true, to);
                        break;
                    case eRolePropType.mana:
                        Ex.mod(runData, baseData, _changes[i]._isMul ? eOp.mul : eOp.add, eRolePropType.rtMana, _changeValue[i], true, to);
                        break;
                    case eRolePropType.shield:
                        Ex.mod(runData, baseData, _changes[i]._isMul ? eOp.mul : eOp.add, eRolePropType.rtShield, _changeValue[i], true, to);
                        break;
                    case eRolePropType.manaShield:
                        Ex.mod(runData, baseData, _changes[i]._isMul ? eOp.mul : eOp.add, eRolePropType.rtManaShield, _changeValue[i], true, to);
                        break;
                }
            }
        }
    }
}
