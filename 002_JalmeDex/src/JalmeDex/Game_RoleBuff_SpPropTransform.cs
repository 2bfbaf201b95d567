/*
 * Turns one property of a role into a change of another, for each entry in _changes, between the
 * buff's caster and the role holding the buff. A _fromRole or _toRole of 0 picks the caster, and
 * any other value picks the holder. affect reads the source role's current figures, stores the
 * amounts in _changeValueOnFrom and _changeValueOnTo, and applies them. unaffect replays those
 * stored amounts with the mod flag set to false and zeroes them. id counts affect calls minus
 * unaffect calls, and onMsg and OnDestroy use it to tell whether a change is outstanding, while
 * onAffect starts and stops the effect and Update recomputes it each frame when isUpdate is set.
 */
using System;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleBuff_SpPropTransform : Game_RoleBuff_Sp
    {
        [SerializeField]
        Game_RolePropChange[] _changes;
        /// <summary>
        /// When set, Update reverts and reapplies the change every frame while _start is true.
        /// </summary>
        [SerializeField] bool isUpdate;
        /// <summary>
        /// Read only for mana-based sources, where a nonzero manaCostSwitch either zeroes the
        /// amount or swaps in the hp figures.
        /// </summary>
        [SerializeField] bool _isManaRateToDmgReduce = false;
        /// <summary>
        /// When set, stored amounts survive deactivation and affect reuses them as long as both are
        /// nonzero. reInit clears them.
        /// </summary>
        [SerializeField] bool _bufferChanges = false;
        Game_RoleBuff _baseBuff;
        Game_Role _role;
        Game_Role _caster;
        /// <summary>
        /// Holds the amounts last applied to each entry's receiving role, indexed like _changes.
        /// </summary>
        float[] _changeValueOnTo;
        /// <summary>
        /// Holds the amounts last applied to each entry's source role, already negated, indexed
        /// like _changes.
        /// </summary>
        float[] _changeValueOnFrom;

        /// <summary>
        /// Goes up with each affect and down with each unaffect. A value above zero means amounts
        /// are currently applied.
        /// </summary>
        int id = 0;
        /// <summary>
        /// Set and cleared by onAffect, and it gates Update.
        /// </summary>
        bool _start;

        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            _baseBuff = baseBuff;
            _role = _baseBuff.rRole;
            _caster = _baseBuff.rCaster;

            // When the caster is not the holder, this is also registered with the caster through
            // addCell.
            if (_caster != _role)
            {
                _caster.addCell(this);
            }
            // Both arrays must match _changes in length, because every loop indexes all three with
            // the same i.
            _changeValueOnTo = new float[_changes.Length];
            _changeValueOnFrom = new float[_changes.Length];
            for (int i = 0; i < _changes.Length; i++)
            {
                _changeValueOnTo[i] = 0;
                _changeValueOnFrom[i] = 0;
            }
        }

        public override void reInit(Game_RoleBuff baseBuff, params object[] exData)
        {
            // Clearing both arrays forces the next affect to recompute instead of reusing the
            // buffered amounts.
            if(_bufferChanges)
            {
                for(int i=0;i<_changes.Length;i++)
                {
                    _changeValueOnTo[i] = 0;
                    _changeValueOnFrom[i] = 0;
                }
            }
        }

        public override object onMsg(params object[] rawData)
        {
            // A recalculation message reverts the current change, if any, and then applies it
            // again.
            if (Ex.getVal<string>(rawData, 0, "").Equals("msg_recalBuff"))
            {
                // Checking id above zero means the revert only runs when amounts were actually
                // applied.
                if (id > 0)
                {
                    unaffect();
                }
                affect();
            }
            return null;
        }

        /// <summary>
        /// Uses the stored amounts rather than recomputing them, so the revert matches what affect
        /// applied even if the source figures have changed since.
        /// </summary>
        public void unaffect()
        {
            id--;
            for (int i = 0; i < _changes.Length; i++)
            {
                Game_RolePropChange change = _changes[i];
                Game_Role fromRole = (_changes[i]._fromRole == 0 ? _caster : _role);
                Game_Role toRole = (_changes[i]._toRole == 0 ? _caster : _role);
                // Skips the source side when _keepFromVal is set, mirroring affect, which never
                // applied that side.
                if (fromRole != null && !change._keepFromVal)
                {
                    fromRole.rRunData.mod(fromRole.rBaseData, change._isMul ? eOp.mul : eOp.add, change._from, _changeValueOnFrom[i], false, fromRole);
                    _changeValueOnFrom[i] = 0;
                }
                if (toRole != null)
                {
                    toRole.rRunData.mod(toRole.rBaseData, change._isMul ? eOp.mul : eOp.add, change._to, _changeValueOnTo[i], false, toRole);
                    _changeValueOnTo[i] = 0;
                }
            }
        }

        /// <summary>
        /// For each entry, picks the source and receiving roles and computes a ratio
        /// (injuryTakenRate_Me) and a multiplier (changeRate) from the source's current data. It
        /// turns these into the two amounts and applies them. An entry whose source or receiving
        /// role is null is skipped, and its stored amounts are left as they are.
        /// </summary>
        public void affect()
        {
            id++;
			for (int i = 0; i < _changes.Length; i++)
            {
				Game_RolePropChange change = _changes[i];
				Game_Role fromRole = (_changes[i]._fromRole == 0 ? _caster : _role);
				Game_Role toRole = (_changes[i]._toRole == 0 ? _caster : _role);

				if (fromRole == null || toRole == null)
				{
					continue;
				}
				// The current figures read by most cases come from getFData. mod is called on
				// rRunData with rBaseData, and the default changeVal case reads rRunData against
				// rBaseData.
				Game_Role_Property[] fRunData = fromRole.getFData();
                Game_Role_Property[] runData = fromRole.rRunData;
                Game_Role_Property[] baseData = fromRole.rBaseData;

                Game_Role_Property[] rToFData = toRole.getFData();
                Game_Role_Property[] rToRunData = toRole.rRunData;
                Game_Role_Property[] rToBaseData = toRole.rBaseData;

				float injuryTakenRate_Me = 0, changeRate = 1;
				// Recomputes unless buffering is on and both stored amounts are nonzero. In that
				// case the earlier amounts are applied again.
				if (!_bufferChanges || _changeValueOnFrom[i] == 0 || _changeValueOnTo[i] == 0)
				{
					switch(change._fromType)
                    {
						// curVal leaves changeRate at 1, so the source amount is minus the value
						// times _fromRate.
						case eGame_RolePropChange_FromType.curVal:
                            injuryTakenRate_Me = fRunData.getProp(change._from, fromRole);
                            break;
						case eGame_RolePropChange_FromType.curRate:
							// For a current-resource property, the ratio is current over maximum
							// and changeRate is the current value. For example, rtHp 50 out of hp
							// 200 gives 0.25 and 50.
							switch(change._from)
                            {
								case eRolePropType.rtHp:
                                    injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtHp, fromRole) / fRunData.getPropNoZero(eRolePropType.hp);
                                    changeRate = fRunData.getProp(eRolePropType.rtHp, fromRole);
                                    break;
								case eRolePropType.rtMana:
                                    injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtMana, fromRole) / fRunData.getPropNoZero(eRolePropType.mana);
                                    changeRate = fRunData.getProp(eRolePropType.rtMana, fromRole);
                                    if (_isManaRateToDmgReduce == true)
                                    {
                                        // A manaCostSwitch of 100 or more zeroes both figures. Any
                                        // other nonzero value uses the hp figures in place of the
                                        // mana ones.
                                        int tmp11 = fRunData.getPropInt(eRolePropType.manaCostSwitch);
                                        if (tmp11 != 0)
                                        {
                                            if (tmp11 >= 100)
                                            {
                                                injuryTakenRate_Me = 0;
                                                changeRate = 0;
                                            }//流失能量超过100%，那就死亡
                                            else
                                            {
                                                injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtHp, fromRole) / fRunData.getPropNoZero(eRolePropType.hp);
                                                changeRate = fRunData.getProp(eRolePropType.rtHp, fromRole);
                                            }//无法流失能量，全部按照hp处理
                                        }
                                    }
                                    break;
								case eRolePropType.rtShield:
                                    injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtShield, fromRole) / fRunData.getPropNoZero(eRolePropType.shield);
                                    changeRate = fRunData.getProp(eRolePropType.rtShield, fromRole);
                                    break;
								case eRolePropType.rtAngry:
                                    injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtAngry, fromRole) / fRunData.getPropNoZero(eRolePropType.angry);
                                    changeRate = fRunData.getProp(eRolePropType.rtAngry, fromRole);
                                    break;
                                case eRolePropType.rtManaShield:
                                    injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtManaShield, fromRole) / fRunData.getPropNoZero(eRolePropType.manaShield);
                                    changeRate = fRunData.getProp(eRolePropType.rtManaShield, fromRole);
                                    break;
                                default:
                                    // For any other property, the maximum comes from rBaseData
                                    // rather than from the current data.
                                    injuryTakenRate_Me = fRunData.getProp(change._from, fromRole) / baseData.getPropNoZero(change._from);
                                    changeRate = fRunData.getProp(change._from, fromRole);
                                    break;
							}
							break;
						// changeVal gives an absolute difference, current minus maximum, and
						// leaves changeRate at 1. For example, rtHp 150 against hp 200 gives -50.
						case eGame_RolePropChange_FromType.changeVal:
							switch(change._from)
                            {
								case eRolePropType.rtHp:
                                    injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtHp, fromRole) - fRunData.getProp(eRolePropType.hp, fromRole);
									break;
								case eRolePropType.rtMana:
                                    injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtMana, fromRole) - fRunData.getProp(eRolePropType.mana, fromRole);
                                    break;
								case eRolePropType.rtShield:
                                    injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtShield, fromRole) - fRunData.getProp(eRolePropType.shield, fromRole);
                                    break;
                                case eRolePropType.rtManaShield:
                                    injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtManaShield, fromRole) - fRunData.getProp(eRolePropType.manaShield, fromRole);
                                    break;
								case eRolePropType.rtAngry:
                                    injuryTakenRate_Me = fRunData.getProp(eRolePropType.rtAngry, fromRole) - fRunData.getProp(eRolePropType.angry, fromRole);
                                    break;
								default:
                                    injuryTakenRate_Me = runData.getProp(change._from, fromRole) - baseData.getProp(change._from, fromRole);
									break;
							}
							break;
						// Divides the difference by the maximum and uses the raw difference as
						// changeRate, so the source amount grows with the square of the
						// difference.
						case eGame_RolePropChange_FromType.changeRate:
							switch(change._from)
                            {
								case eRolePropType.rtHp:
                                    injuryTakenRate_Me = (fRunData.getProp(eRolePropType.rtHp, fromRole) - fRunData.getProp(eRolePropType.hp, fromRole)) / fRunData.getPropNoZero(eRolePropType.hp);
                                    changeRate = (fRunData.getProp(eRolePropType.rtHp, fromRole) - fRunData.getProp(eRolePropType.hp, fromRole));
                                    break;
								case eRolePropType.rtMana:
                                    injuryTakenRate_Me = (fRunData.getProp(eRolePropType.rtMana, fromRole) - fRunData.getProp(eRolePropType.mana, fromRole)) / fRunData.getPropNoZero(eRolePropType.mana);
                                    changeRate = (fRunData.getProp(eRolePropType.rtMana, fromRole) - fRunData.getProp(eRolePropType.mana, fromRole));
                                    if (_isManaRateToDmgReduce == true)
                                    {
                                        int tmp11 = fRunData.getPropInt(eRolePropType.manaCostSwitch);
                                        if(tmp11 != 0)
                                        {
                                            if (tmp11 >= 100)
                                            {
                                                injuryTakenRate_Me = 0;
                                                changeRate = 0;
                                            }//流失能量超过100%，那就死亡
                                            else
                                            {
                                                injuryTakenRate_Me = (fRunData.getProp(eRolePropType.rtHp, fromRole) - fRunData.getProp(eRolePropType.hp, fromRole)) / fRunData.getPropNoZero(eRolePropType.hp);
                                                changeRate = (fRunData.getProp(eRolePropType.rtHp, fromRole) - fRunData.getProp(eRolePropType.hp, fromRole));
                                            }//无法流失能量，全部按照hp处理
                                        }
                                    }
                                    break;
								case eRolePropType.rtShield:
                                    injuryTakenRate_Me = (fRunData.getProp(eRolePropType.rtShield, fromRole) - fRunData.getProp(eRolePropType.shield, fromRole)) / fRunData.getPropNoZero(eRolePropType.shield);
                                    changeRate = (fRunData.getProp(eRolePropType.rtShield, fromRole) - fRunData.getProp(eRolePropType.shield, fromRole));
                                    break;
								case eRolePropType.rtAngry:
                                    injuryTakenRate_Me = (fRunData.getProp(eRolePropType.rtAngry, fromRole) - fRunData.getProp(eRolePropType.angry, fromRole)) / fRunData.getPropNoZero(eRolePropType.angry);
                                    changeRate = (fRunData.getProp(eRolePropType.rtAngry, fromRole) - fRunData.getProp(eRolePropType.angry, fromRole));
                                    break;
								case eRolePropType.rtManaShield:
									injuryTakenRate_Me = (fRunData.getProp(eRolePropType.rtManaShield, fromRole) - fRunData.getProp(eRolePropType.manaShield, fromRole)) / fRunData.getPropNoZero(eRolePropType.manaShield);
									changeRate = (fRunData.getProp(eRolePropType.rtManaShield, fromRole) - fRunData.getProp(eRolePropType.manaShield, fromRole));
									break;
								default:
                                    injuryTakenRate_Me = (fRunData.getProp(change._from, fromRole) - baseData.getProp(change._from, fromRole)) / baseData.getPropNoZero(change._from);
                                    changeRate = (fRunData.getProp(change._from, fromRole) - baseData.getProp(change._from, fromRole));
                                    break;
							}
							break;
					}
					// When the base value is under 0.001, changeRate is reset to 1 and the ratio
					// is clamped to the range -1 to 1, which keeps both amounts bounded by the
					// configured rates.
					if(change._fromType == eGame_RolePropChange_FromType.changeRate && baseData.getProp(change._from, fromRole) < 0.001f)
                    {
						changeRate = 1;
						if (injuryTakenRate_Me > 1)
                        {
							injuryTakenRate_Me = 1;
						} else if (injuryTakenRate_Me < -1)
                        {
							injuryTakenRate_Me = -1;
                        }
					}

					// Example: a ratio of 0.25, changeRate 50 and _fromRate 0.5 give a source
					// amount of -6.25. With _toRate 2, the receiving amount is 0.25 times 0.5
					// times 2, which is 0.25.
					_changeValueOnFrom[i] = -changeRate * injuryTakenRate_Me * change._fromRate;
					float injuryTakenRate_Opponent = injuryTakenRate_Me * change._fromRate * change._toRate;

					// A positive _maxRate caps the receiving amount and scales the source amount
					// by the same factor. With _maxRate 0.2 and the figures above, the factor is
					// 0.8, giving -5 and 0.2. Zero or a negative value turns the cap off.
					if (change._maxRate > 0 && injuryTakenRate_Opponent > change._maxRate)
					{
						_changeValueOnFrom[i] *= change._maxRate / injuryTakenRate_Opponent;
						injuryTakenRate_Opponent = change._maxRate;
					}
					_changeValueOnTo[i] = injuryTakenRate_Opponent;

					// Both amounts are multiplied by 1 + rExPower + _power_x after capping, so the
					// cap is applied before buff power.
					_changeValueOnFrom[i] *= 1 + _baseBuff.rExPower + _baseBuff.rBuffMod._power_x;
					_changeValueOnTo[i] *= 1 + _baseBuff.rExPower + _baseBuff.rBuffMod._power_x;
				}
				// With _keepFromVal set, the source keeps its value and only the receiving side
				// changes.
				if (!change._keepFromVal)
				{
					runData.mod(baseData, change._isMul ? eOp.mul : eOp.add, change._from, _changeValueOnFrom[i], true, fromRole);
                }

				// A goldenAngry receiver has initLostGoldenAngryInv called before the change is
				// applied.
				if (change._to == eRolePropType.goldenAngry)
				{
					toRole.initLostGoldenAngryInv();
				}

                // rtHp changes go through addRtHP instead of mod and are shown as a number: on the
                // holder through displayChange, and otherwise as a popup.
                if(change._to == eRolePropType.rtHp)
                {
                    toRole.addRtHP(_changeValueOnTo[i]);
                    if(_role == toRole)
                    {
                        _baseBuff.displayChange(eRolePropType.rtHp, _changeValueOnTo[i]);
                    }
                    else if (_changeValueOnTo[i] > 0.1f)
                    {
                        // Amounts between -0.1 and 0.1 show nothing. The format rounds to a signed
                        // whole number, so 12.6 reads "+13". Gains use the restore popup and
                        // losses use the hit popup facing -rwDir.
                        Game_ExFunc.popRiseMsgHitHpRestore(_changeValueOnTo[i].ToString("+#0;-#0"), _role.rHitPos, Vals.Inst._colorAddHp, default, toRole);
                    }
                    else if (_changeValueOnTo[i] < -0.1f)
                    {
                        Game_ExFunc.popHitMsgBuff(_changeValueOnTo[i].ToString("+#0;-#0"), _role.rHitPos,
                            Vals.Inst._damageColor.getVal(0, Color.white), -_role.rwDir, toRole);
                    }
                }
                else
                {
                    rToRunData.mod(rToBaseData, change._isMul ? eOp.mul : eOp.add, change._to, _changeValueOnTo[i], true, toRole);
                }
			}
        }



        /// <summary>
        /// Without buffering, the amounts are zeroed first so that affect computes fresh ones.
        /// _start is set before affect so Update can take over on later frames.
        /// </summary>
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            if (bActive)
            {
                if(!_bufferChanges)
                {
                    for (int i = 0; i < _changes.Length; i++)
                    {
                        _changeValueOnTo[i] = 0;
                        _changeValueOnFrom[i] = 0;
                    }
                }
                _start = true;
                affect();
            }
            else
            {
                _start = false;
                unaffect();
            }
        }

        /// <summary>
        /// Reverting before reapplying keeps only one change applied at a time while picking up the
        /// source's new figures. With buffering on, nonzero amounts are reused instead of
        /// recomputed.
        /// </summary>
        void Update()
        {
            if (!_start)
            {
                return;
            }
            if (!isUpdate)
            {
                return;
            }
            unaffect();
            affect();
        }

        /// <summary>
        /// An id above zero means amounts are still applied when the object is destroyed, so they
        /// are reverted here.
        /// </summary>
        void OnDestroy()
        {
            if(id > 0)
            {
                unaffect();
            }
        }
    }
}
