/*
 * A passive skill, never triggered by a key, that holds property-transfer settings. SetProp
 * carries out one transfer. It reads a value from the source role (caster or target, as
 * configured) in one of four modes. It then scales that value by two rates, caps it, and
 * optionally multiplies it by the destination's current value. Power and the buff's strength can
 * raise the amount before it is added to the destination property. Unless told to keep it, the
 * source property is then written back as what remains. LateUpdate runs one queued action at the
 * end of a frame and then clears it.
 */
using UnityEngine;
using System;

namespace JalmeDex
{
    public class Game_RoleSkill_SpPropChangeWithSummon : Game_RoleSkill
    {
        #region vars
        [Header("---spPropChange---")]
        [SerializeField]
        private eRoleType _targetType = eRoleType.summon;

        [SerializeField]
        private bool _isUseChanges = true;
        [SerializeField]
        private Game_RolePropChange[] _changes;

        [SerializeField]
        private bool _isUsePropList;
        [SerializeField]
        private eRolePropType[] _propList;
        [SerializeField]
        private Game_RolePropChange _propDemo;
        [SerializeField]
        private float _rateFromProp;
        [SerializeField]
        private bool _isToSummoner;

        private int _lastUpdateFrame = -1;
        private Action _delayAction = null;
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

        public override void init(Game_Role role)
        {
            base.init(role);
        }

        /// <summary>
        /// power acts as an extra fraction of the amount. For example, power 0.5 makes the final
        /// change 1.5 times larger.
        /// </summary>
        private void SetProp(Game_Role caster, Game_Role target, Game_RolePropChange changeCfg, float power)
        {
            // Any choice other than pick_caster takes the target, for both the source and the
            // destination.
            Game_Role fromRoleRt = changeCfg._fromRole == eChooseTarget.pick_caster ? caster : target;
            Game_Role toRoleRt = changeCfg._toRole == eChooseTarget.pick_caster ? caster : target;
            // If either role resolves to null, nothing is changed.
            if (fromRoleRt == null || toRoleRt == null)
                return;

            var fromProps = fromRoleRt.getFData();
            var fromBaseProps = fromRoleRt.rBaseData;
            var toProps = toRoleRt.getFData();

            float fromVal;
            // fromRawValue stays 1 unless a rate mode sets it. It converts the remaining rate back
            // into an absolute amount during the write-back at the end.
            float fromRawValue = 1f;
            switch (changeCfg._fromType)
            {
                case eGame_RolePropChange_FromType.curVal:
                    {
                        fromVal = Ex.getProp(fromProps, changeCfg._from, fromRoleRt);
                    }
                    break;
                // curRate divides a current value by its maximum. For example, rtHp 30 with hp 120
                // gives 0.25, and fromRawValue becomes 120. Properties without a runtime pair are
                // divided by their base-data value instead.
                case eGame_RolePropChange_FromType.curRate:
                    {
                        switch (changeCfg._from)
                        {
                            case eRolePropType.rtHp:
                                {
                                    fromVal = Ex.getProp(fromProps, eRolePropType.rtHp, fromRoleRt) / Ex.getPropNoZero(fromProps, eRolePropType.hp);
                                    fromRawValue = Ex.getProp(fromProps, eRolePropType.hp, fromRoleRt);
                                }
                                break;
                            case eRolePropType.rtMana:
                                {
                                    fromVal = Ex.getProp(fromProps, eRolePropType.rtMana, fromRoleRt) / Ex.getPropNoZero(fromProps, eRolePropType.mana);
                                    fromRawValue = Ex.getProp(fromProps, eRolePropType.rtMana, fromRoleRt);
                                }
                                break;
                            case eRolePropType.rtShield:
                                {
                                    fromVal = Ex.getProp(fromProps, eRolePropType.rtShield, fromRoleRt) / Ex.getPropNoZero(fromProps, eRolePropType.shield);
                                    fromRawValue = Ex.getProp(fromProps, eRolePropType.rtShield, fromRoleRt);
                                }
                                break;
                            default:
                                {
                                    fromVal = Ex.getProp(fromProps, changeCfg._from, fromRoleRt) / Ex.getPropNoZero(fromBaseProps, changeCfg._from);
                                    fromRawValue = Ex.getProp(fromProps, changeCfg._from, fromRoleRt);
                                }
                                break;
                        }
                    }
                    break;
                // changeVal takes runtime minus maximum, so a damaged role gives a negative
                // number. For example, rtHp 90 with hp 120 gives -30. Other properties use current
                // minus base value.
                case eGame_RolePropChange_FromType.changeVal:
                    {
                        switch (changeCfg._from)
                        {
                            case eRolePropType.rtHp:
                                {
                                    fromVal = Ex.getProp(fromProps, eRolePropType.rtHp, fromRoleRt) - Ex.getProp(fromProps, eRolePropType.hp, fromRoleRt);
                                }
                                break;
                            case eRolePropType.rtMana:
                                {
                                    fromVal = Ex.getProp(fromProps, eRolePropType.rtMana, fromRoleRt) - Ex.getProp(fromProps, eRolePropType.mana, fromRoleRt);
                                }
                                break;
                            case eRolePropType.rtShield:
                                {
                                    fromVal = Ex.getProp(fromProps, eRolePropType.rtShield, fromRoleRt) - Ex.getProp(fromProps, eRolePropType.shield, fromRoleRt);
                                }
                                break;
                            default:
                                {
                                    fromVal = Ex.getProp(fromProps, changeCfg._from, fromRoleRt) - Ex.getProp(fromBaseProps, changeCfg._from, fromRoleRt);
                                }
                                break;
                        }
                    }
                    break;
                // changeRate is the changeVal difference divided by the maximum, with the raw
                // difference kept. For example, -30 over hp 120 gives -0.25, with fromRawValue
                // -30.
                case eGame_RolePropChange_FromType.changeRate:
                    {
                        switch (changeCfg._from)
                        {
                            case eRolePropType.rtHp:
                                {
                                    fromVal = (Ex.getProp(fromProps, eRolePropType.rtHp, fromRoleRt) - Ex.getProp(fromProps, eRolePropType.hp, fromRoleRt)) / Ex.getPropNoZero(fromProps, eRolePropType.hp);
                                    fromRawValue = Ex.getProp(fromProps, eRolePropType.rtHp, fromRoleRt) - Ex.getProp(fromProps, eRolePropType.hp, fromRoleRt);
                                }
                                break;
                            case eRolePropType.rtMana:
                                {
                                    fromVal = (Ex.getProp(fromProps, eRolePropType.rtMana, fromRoleRt) - Ex.getProp(fromProps, eRolePropType.mana, fromRoleRt)) / Ex.getPropNoZero(fromProps, eRolePropType.mana);
                                    fromRawValue = Ex.getProp(fromProps, eRolePropType.rtMana, fromRoleRt) - Ex.getProp(fromProps, eRolePropType.mana, fromRoleRt); ;
                                }
                                break;
                            case eRolePropType.rtShield:
                                {
                                    fromVal = (Ex.getProp(fromProps, eRolePropType.rtShield, fromRoleRt) - Ex.getProp(fromProps, eRolePropType.shield, fromRoleRt)) / Ex.getPropNoZero(fromProps, eRolePropType.shield);
                                    fromRawValue = Ex.getProp(fromProps, eRolePropType.rtShield, fromRoleRt) - Ex.getProp(fromProps, eRolePropType.shield, fromRoleRt);
                                }
                                break;
                            default:
                                {
                                    fromVal = (Ex.getProp(fromProps, changeCfg._from, fromRoleRt) - Ex.getProp(fromBaseProps, changeCfg._from, fromRoleRt)) / Ex.getPropNoZero(fromBaseProps, changeCfg._from);
                                    fromRawValue = Ex.getProp(fromProps, changeCfg._from, fromRoleRt) - Ex.getProp(fromBaseProps, changeCfg._from, fromRoleRt);
                                }
                                break;
                        }
                    }
                    break;
                // Any other from type falls back to the plain current value, and fromRawValue
                // stays 1.
                default:
                    fromVal = Ex.getProp(fromProps, changeCfg._from, fromRoleRt);
                    break;
            }
            // When the base value is almost zero, the rate is clamped to the range -1 to 1, and
            // the raw multiplier is reset to 1.
            if (changeCfg._fromType == eGame_RolePropChange_FromType.changeRate)
            {
                if (Ex.getProp(fromBaseProps, changeCfg._from, fromRoleRt) < 0.001f)
                {
                    fromRawValue = 1f;
                    if (fromVal > 1f)
                        fromVal = 1f;
                    else if (fromVal < -1f)
                        fromVal = -1f;
                }
            }

            // The destination value is read before anything is written, so a transfer from a
            // property into itself adds to the old value.
            float toBaseVal = Ex.getProp(toProps, changeCfg._to, toRoleRt);

            // The amount is scaled by both rates, and the cap only limits it from above, scaling
            // the source share by the same ratio. For example, fromVal 0.5 with fromRate 2 gives
            // 1, and toRate 3 gives 3. A maxRate of 2 then gives toChangeVal 2 and fromChangeVal
            // 0.667.
            float fromChangeVal = fromVal * changeCfg._fromRate;
            float toChangeVal = fromChangeVal * changeCfg._toRate;
            if (changeCfg._maxRate > 0f && toChangeVal > changeCfg._maxRate)
            {
                fromChangeVal = fromChangeVal * (changeCfg._maxRate / toChangeVal);
                toChangeVal = changeCfg._maxRate;
            }

            float changeVal;
            // In additive mode the scaled amount is added as it is. In multiplicative mode it
            // becomes a fraction of the destination's current value. For example, 200 × 0.1 adds
            // 20.
            if (!changeCfg._isMul)
            {
                changeVal = toChangeVal;
            }
            else
            {
                changeVal = toBaseVal * toChangeVal;
            }

            //power eff
            if (power > 0f)
            {
                changeVal += changeVal * power;
            }
            // When the skill came from a buff, the change is also multiplied by 1 plus the buff's
            // power_x and extra power.
            if (rwFromBuff)
            {
                changeVal *= 1f + rwFromBuff.rBuffMod._power_x + rwFromBuff.rExPower;
            }

            //set
            Ex.setProp(toProps, changeCfg._to, toBaseVal + changeVal);

            // The source is set to what remains. In changeVal mode that is the current value minus
            // fromChangeVal. Otherwise it is fromRawValue × (fromVal − fromChangeVal). For
            // example, curVal 100 with fromRate 0.3 leaves 70. curRate 0.25 with hp 120 and
            // fromRate 0.5 writes 120 × 0.125 = 15.
            if (!changeCfg._keepFromVal)
            {
                float changeVal2 = changeCfg._fromType == eGame_RolePropChange_FromType.changeVal
                    ? Ex.getProp(fromProps, changeCfg._from, fromRoleRt) - fromChangeVal
                    : fromRawValue * (fromVal - fromChangeVal);
                // An hp source that would drop below 0.1 is set to 1 instead, so the transfer
                // cannot bring hp down to zero.
                if (changeCfg._from == eRolePropType.hp || changeCfg._from == eRolePropType.rtHp)
                {
                    if (changeVal2 < 0.1f)
                        changeVal2 = 1f;
                }
                Ex.setProp(fromProps, changeCfg._from, changeVal2);
            }
        }

        /// <summary>
        /// The queued action runs at most once per frame, and nothing happens when none is queued.
        /// </summary>
        private void LateUpdate()
        {
            _delayAction?.Invoke();
            _delayAction = null;
        }
    }
}
