/*
 * Moves a property value from one role to another for each configured change. Each side resolves
 * to the caster or to _target according to the change's role choice. init takes the buff from the
 * same GameObject, registers with its role and sizes two arrays. enableAffect computes, per
 * change, an amount taken from the source and an amount given to the destination, applies both and
 * stores them. unableAffect reverses both with the stored amounts and zeroes them; onAffect
 * switches between the two, and OnDestroy reverses before unregistering from the role.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    public class Game_RoleBuffEx_PropTransform_temp : Game_RoleBuff_Sp
    {
        [SerializeField]
        eRoleMsgType _timePt;
        [SerializeField]
        eRoleCheck _roleCheck;
        [SerializeField]
        Game_RolePropChange[] _changes;

        Game_RoleBuff _baseBuff;
        Game_Role _role;
        Game_Role _caster;
        Game_Role _target;

        /// <summary>
        /// Per-change amounts applied to the destination's _to and the source's _from, after the
        /// power multiplier; both are 0 when nothing is applied.
        /// </summary>
        float[] _changeValueOnTo;
        float[] _changeValueOnFrom;
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            if (bActive)
            {
                enableAffect();
            }
            else
            {
                unableAffect();
            }
        }

        public override void init(Game_RoleBuff baseBuff, params object[] extData)
        {
            // The buff comes from GetComponent, not from the baseBuff argument. addCell here pairs
            // with removeCell in OnDestroy.
            _baseBuff = GetComponent<Game_RoleBuff>();
            _role = _baseBuff.rRole;
            _baseBuff.rRole.addCell(this);
            // Both arrays are sized to _changes.Length so enableAffect and unableAffect can index
            // them by change.
            _changeValueOnTo = new float[_changes.Length];
            _changeValueOnFrom = new float[_changes.Length];
            for (int i = 0; i < _changes.Length; ++i)
            {
                _changeValueOnTo[i] = 0;
                _changeValueOnFrom[i] = 0;
            }
        }

        void unableAffect()
        {
            for (int i = 0; i < _changes.Length; ++i)
            {
                Game_RolePropChange change = _changes[i];
                // A role counts as the caster only for eChooseTarget.pick_caster. Every other
                // relation resolves to _target.
                Game_Role fromRole = change._fromRole == eChooseTarget.pick_caster ? _caster : _target;
                Game_Role toRole = change._toRole == eChooseTarget.pick_caster ? _caster : _target;
                // A change whose source or destination is null is skipped, and its stored amounts
                // are left as they are.
                if (fromRole ==null || toRole == null)
                {
                    continue;
                }
                // The destination is reversed with flag false and the source with flag true, the
                // opposite of enableAffect's flags, using the stored amounts.
                Ex.mod(toRole.rRunData, toRole.rBaseData,
                    change._isMul ? eOp.mul : eOp.add,
                    change._to, _changeValueOnTo[i], false, toRole);
                if (!change._keepFromVal)
                {
                    Ex.mod(fromRole.rRunData, fromRole.rBaseData,
                        change._isMul ? eOp.mul : eOp.add, change._from, _changeValueOnFrom[i], true, fromRole);
                }
                // Zeroing means a second call, such as OnDestroy after a deactivation, reverses
                // with 0.
                _changeValueOnTo[i] = 0;
                _changeValueOnFrom[i] = 0;
            }
        }

        void OnDestroy()
        {
            // Reversing before removeCell means destruction while active still takes both changes
            // off.
            unableAffect();
            _role.removeCell(this);
        }

        void enableAffect()
        {
            // Clearing first leaves 0 for any change skipped below, so unableAffect later passes 0
            // for it.
            for(int i = 0; i < _changes.Length; ++i)
            {
                _changeValueOnTo[i] = 0;
                _changeValueOnFrom[i] = 0;
            }
            for (int i = 0; i < _changes.Length; ++i)
            {
                Game_RolePropChange change = _changes[i];
                Game_Role fromRole = change._fromRole == eChooseTarget.pick_caster ? _caster : _target;
                Game_Role toRole = change._toRole == eChooseTarget.pick_caster ? _caster : _target;
                if (fromRole ==null || toRole == null)
                {
                    continue;
                }
                Game_Role_Property[] fromData = fromRole.getFData();
                // runData holds the source's rBaseData and serves as the reference in the default
                // branches; fromData comes from getFData().
                Game_Role_Property[] runData = fromRole.rBaseData;
                Game_Role_Property[] toData = toRole.getFData();
                float fromVal;
                float rateOfReduce = 1;
                // rtAngry and rtManaShield have no case here, so they fall to the default
                // branches.
                switch (change._fromType)
                {
                    default /*eGame_RolePropChange_FromType.cur*/:
                        // cur uses the source's current value with rateOfReduce 1.
                        fromVal = Ex.getProp(fromData, change._from, fromRole);
                        break;
                    case eGame_RolePropChange_FromType.curRate: // 如果是计算百分比 分子一律基于当前值。例：当前护盾值为最大生命值的警链，当前10点护盾锁值为,100点生命中的10%而不是锁最高的30点护盾的30%
                        // Each branch yields current/reference with rateOfReduce set to current.
                        // For example, rtShield 20 of shield 50 gives 0.4 × 20 = 8 before
                        // _fromRate.
                        switch (change._from)
                        {
                            default:
                                fromVal = Ex.getProp(fromData, change._from, fromRole) /
                                    Ex.getPropNoZero(runData, change._from);
                                rateOfReduce = Ex.getProp(fromData, change._from, fromRole);
                                break;
                            case eRolePropType.rtHp:
                                fromVal = Ex.getProp(fromData, eRolePropType.rtHp, fromRole) /
                                    Ex.getPropNoZero(fromData, eRolePropType.hp);
                                rateOfReduce = Ex.getProp(fromData, eRolePropType.rtHp, fromRole);
                                break;
                            case eRolePropType.rtMana:
                                fromVal = Ex.getProp(fromData, eRolePropType.rtMana, fromRole) /
                                    Ex.getPropNoZero(fromData, eRolePropType.mana);
                                rateOfReduce = Ex.getProp(fromData, eRolePropType.rtMana, fromRole);
                                break;
                            case eRolePropType.rtShield:
                                fromVal = Ex.getProp(fromData, eRolePropType.rtShield, fromRole) /
                                    Ex.getPropNoZero(fromData, eRolePropType.shield);
                                rateOfReduce = Ex.getProp(fromData, eRolePropType.rtShield, fromRole);
                                break;
                        }
                        break;
                    case eGame_RolePropChange_FromType.changeVal:
                        // changeVal is current minus reference with rateOfReduce 1. The default
                        // branch uses rBaseData as the reference and the rt cases use the matching
                        // maximum, e.g. rtMana 20 of mana 80 gives -60.
                        switch (change._from)
                        {
                            default:
                                fromVal = Ex.getProp(fromData, change._from, fromRole) -
                                    Ex.getProp(runData, change._from, fromRole);
                                break;
                            case eRolePropType.rtHp:
                                fromVal = Ex.getProp(fromData, eRolePropType.rtHp, fromRole) -
                                    Ex.getProp(fromData, eRolePropType.hp, fromRole);
                                break;
                            case eRolePropType.rtMana:
                                fromVal = Ex.getProp(fromData, eRolePropType.rtMana, fromRole) -
                                    Ex.getProp(fromData, eRolePropType.mana, fromRole);
                                break;
                            case eRolePropType.rtShield:
                                fromVal = Ex.getProp(fromData, eRolePropType.rtShield, fromRole) -
                                    Ex.getProp(fromData, eRolePropType.shield, fromRole);
                                break;
                        }
                        break;
                    case eGame_RolePropChange_FromType.changeRate:
                        // changeRate is difference/reference times the difference, e.g. rtHp 50 of
                        // hp 100 gives -0.5 × -50 = 25.
                        switch (change._from)
                        {
                            default:
                                fromVal = (Ex.getProp(fromData, change._from, fromRole) -
                                    Ex.getProp(runData, change._from, fromRole)) /
                                    Ex.getPropNoZero(runData, change._from);
                                rateOfReduce = Ex.getProp(fromData, change._from, fromRole) - Ex.getProp(runData, change._from, fromRole);
                                break;
                            case eRolePropType.rtHp:
                                fromVal = (Ex.getProp(fromData, eRolePropType.rtHp, fromRole) -
                                    Ex.getProp(fromData, eRolePropType.hp, fromRole)) /
                                    Ex.getPropNoZero(fromData, eRolePropType.hp);
                                rateOfReduce = Ex.getProp(fromData, eRolePropType.rtHp, fromRole) - Ex.getProp(fromData, eRolePropType.hp, fromRole);
                                break;
                            case eRolePropType.rtMana:
                                fromVal = (Ex.getProp(fromData, eRolePropType.rtMana, fromRole) -
                                    Ex.getProp(fromData, eRolePropType.mana, fromRole)) /
                                    Ex.getPropNoZero(fromData, eRolePropType.mana);
                                rateOfReduce = Ex.getProp(fromData, eRolePropType.rtMana, fromRole) - Ex.getProp(fromData, eRolePropType.mana, fromRole);
                                break;
                            case eRolePropType.rtShield:
                                fromVal = (Ex.getProp(fromData, eRolePropType.rtShield, fromRole) -
                                    Ex.getProp(fromData, eRolePropType.shield, fromRole)) /
                                    Ex.getPropNoZero(fromData, eRolePropType.shield);
                                rateOfReduce = Ex.getProp(fromData, eRolePropType.rtShield, fromRole) - Ex.getProp(fromData, eRolePropType.shield, fromRole);
                                break;
                        }
                        break;
                }
                // A base value of _from below 0.0001 resets rateOfReduce to 1 and clamps fromVal
                // to [-1, 1].
                if (change._fromType == eGame_RolePropChange_FromType.changeRate && Ex.getProp(runData, change._from, fromRole) < 0.0001f)
                {
                    rateOfReduce = 1;
                    if (fromVal > 1)
                    {
                        fromVal = 1;
                    }
                    else if (fromVal < -1)
                    {
                        fromVal = -1;
                    }
                }
                // The source amount carries _fromRate, and the destination amount is that times
                // _toRate.
                _changeValueOnFrom[i] = rateOfReduce * fromVal * change._fromRate;
                _changeValueOnTo[i] = _changeValueOnFrom[i] * change._toRate;
                // The cap scales both sides by the same factor, keeping their ratio. For example,
                // source 2 with _toRate 3 gives 6, and _maxRate 4 turns them into 1.333 and 4.
                if (change._maxRate > 0 && _changeValueOnTo[i] > change._maxRate)
                {
                    _changeValueOnFrom[i] *= change._maxRate / _changeValueOnTo[i];
                    _changeValueOnTo[i] = change._maxRate;
                }
                // Both amounts get the power factor 1 + rExPower + _power_x after capping, so the
                // destination can end above _maxRate, e.g. cap 4 with factor 1.5 gives 6.
                _changeValueOnFrom[i] *= 1 + _baseBuff.rExPower + _baseBuff.rBuffMod._power_x;
                _changeValueOnTo[i] *= 1 + _baseBuff.rExPower + _baseBuff.rBuffMod._power_x;
                // _keepFromVal skips only the source change; the destination still receives its
                // amount, and unableAffect checks the same flag.
                if (!change._keepFromVal)
                {
                    Ex.mod(fromRole.rRunData, fromRole.rBaseData,
                        change._isMul ? eOp.mul : eOp.add, change._from, _changeValueOnFrom[i], false, fromRole);
                }
                Ex.mod(toRole.rRunData, toRole.rBaseData,
                    change._isMul ? eOp.mul : eOp.add, change._to, _changeValueOnTo[i], true, toRole);
            }

        }


    }
}
