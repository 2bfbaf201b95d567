/*
 * Runs the per-frame status of a role: it regenerates hit points, mana, shields and a charge
 * resource, drives the floating status bar, and handles tint, flash and fade visuals, arrows stuck
 * in the body, grid occupancy and teardown. updateRunData drives the regeneration. It refreshes
 * the data with getFData(true), raises update notifications, then restores HP through GetMaxHp and
 * AddRtHPTo, mana through addRtMana, and finally calls restoreShield and chargeThunderPower. Each
 * gain is a per-second rate times the role's max value times rGameDTime, and is written back with
 * Ex.setProp. Overlay tint is a stack whose newest entry is shown, and flashColor returns to that
 * entry when it ends. refreshUiStatus creates the bar lazily and sends it ratios, using -2 for
 * bars to hide.
 */
using CommonCode;
using DG.Tweening;
using Rewired;
using Shimmer;
using Sirenix.OdinInspector;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static JalmeDex.GameRolesManager;
using static CommonCode.Glb;
using static CommonCode.Ex;


namespace JalmeDex
{
    using RoleData = Game_Role_Property[];
    using static Const;
    using static Glb;


    public partial class Game_Role : Game_Cell
    {
        //--- 加血，会返回多余的血量返回给你
        public float AddRtHPTo(float resHP, bool noDead = true)
        {
            // Takes an absolute target HP, not a delta. resHP is stored as the new current HP
            // after clamping to GetMaxHp, and the part above the cap is returned. Example: with a
            // max of 100, resHP 130 stores 100 and returns 30. With noDead, resHP -5 stores 1 and
            // returns 0.
            var d = getFData(false);
            float maxHp = GetMaxHp();
            float overFlowHp = resHP - maxHp;
            // With noDead the stored value has a floor of 1, so this call cannot bring HP to zero.
            // Without it, low or negative values pass through unchanged.
            resHP = noDead ? CommonCode.Ex.max(CommonCode.Ex.min(resHP, maxHp), 1) : CommonCode.Ex.min(resHP, maxHp);
            Ex.setProp(d, eRolePropType.rtHp, resHP, false);
            return CommonCode.Ex.max(overFlowHp, 0);
        }
        public float GetMaxHp()
        {
            // Effective max HP is the hp property reduced by reserved fractions, with a floor of
            // 1. manaKeep is checked first. Only when it is effectively zero is the keepHp
            // property consulted. _keepHp is subtracted in every branch.
            var d = getFData(false);
            float maxHp = Ex.getProp(d, eRolePropType.hp, this);
            // manaKeep is capped at 1 so the reserve can't exceed the whole. The 0.0001 threshold
            // treats float noise as zero.
            float manaKeep = CommonCode.Ex.min(Ex.getProp(d, eRolePropType.manaKeep, this), 1f);

            if (manaKeep > 0.0001f)
            {
                int cur_manaCostType = Ex.getPropInt(d, eRolePropType.manaCostSwitch);
                if (cur_manaCostType > 0 && cur_manaCostType < 100 && manaKeep > 0.0001f)
                {
                    // Example: hp 200, manaKeep 0.25, manaCostSwitch 5 and _keepHp 0.1 give 200 ×
                    // 0.65 = 130.
                    maxHp *= (1 - manaKeep - _keepHp);
                    maxHp = CommonCode.Ex.max(maxHp, 1);
                }
                else
                {
                    // A positive manaKeep with manaCostSwitch outside 1..99 subtracts only
                    // _keepHp. The keepHp property is not read on this path.
                    maxHp *= (1 - _keepHp);
                    maxHp = CommonCode.Ex.max(maxHp, 1);
                }
            }
            else
            {
                // Example: hp 100, keepHp 0.3 and _keepHp 0 give 70.
                var keepHp = CommonCode.Ex.min(Ex.getProp(d, eRolePropType.keepHp, this), 1);
                if (keepHp > 0.0001f)
                {
                    maxHp *= (1 - keepHp - _keepHp);
                    // The floor of 1 applies when the reserved fractions add up to the whole or
                    // more.
                    maxHp = CommonCode.Ex.max(maxHp, 1);
                }
                else
                {
                    maxHp *= (1 - _keepHp);
                    maxHp = CommonCode.Ex.max(maxHp, 1);
                }
            }

            return maxHp;
        }
        public void addRtMana(float addMana)
        {
            // Adds a delta, which may be negative, to current mana. The cap is max mana reduced by
            // manaKeep, or by keepMana when manaKeep is effectively zero. Unlike GetMaxHp, _keepHp
            // plays no part here.
            var d = getFData(false);
            float maxMana = Ex.getProp(d, eRolePropType.mana, this);
            float manaKeep = CommonCode.Ex.min(Ex.getProp(d, eRolePropType.manaKeep, this), 1);
            if (manaKeep > 0.0001f)
            {
                maxMana *= (1 - manaKeep);
            }
            else
            {
                var keepMana = CommonCode.Ex.min(Ex.getProp(d, eRolePropType.keepMana, this), 1);
                maxMana *= (1 - keepMana);
            }
            var rtMana = Ex.getProp(d, eRolePropType.rtMana, this);
            // Only the top is capped here. The floor of 0 is applied when writing below, so the
            // reported cost uses the unfloored change.
            var newRtMana = CommonCode.Ex.min(rtMana + addMana, maxMana);
            
            // addMana becomes the change actually applied. Example: rtMana 40, cap 50, add 20
            // applies 10. Adding -15 applies -15 and reports a cost of 15. If the cap has dropped
            // below current mana (rtMana 60, cap 50, add 5), the change is -10, and that is also
            // reported as a cost.
            addMana = newRtMana - rtMana;
            if (addMana < 0)
            {
                notify("msg_on_manaCost", this, this, null, -addMana);
            }
            Ex.setProp(d, eRolePropType.rtMana, CommonCode.Ex.max(newRtMana, 0), false);
        }
        
        public void addRtManaShield(float addVal)
        {
            // Same pattern as addRtMana, applied to the mana shield. The cap is manaShield with no
            // reserve reduction, and any decrease also raises msg_on_manaCost.
            var d = getFData(false);
            float maxVal = Ex.getProp(d, eRolePropType.manaShield, this);
            var rtVal = Ex.getProp(d, eRolePropType.rtManaShield, this);
            var newRtVal = CommonCode.Ex.min(rtVal + addVal, maxVal);
            addVal = newRtVal - rtVal;
            if (addVal < 0)
            {
                notify("msg_on_manaCost", this, this, null, -addVal);
            }
            Ex.setProp(d, eRolePropType.rtManaShield, newRtVal, false);
        }
        public void resetShieldRestoreLock()
        {
            // Arms the countdown that restoreShield subtracts rGameDTime from. While it is
            // positive, both HP-shield and mana-shield regeneration are skipped.
            _shieldRestoreLock = Ex.getProp(getFData(false), eRolePropType.shieldRestoreWait, this);
        }
        /// <summary>
        /// Returns at once for dead roles. Each rate is a fraction of its max per second: gain =
        /// rate × max × rGameDTime.
        /// </summary>
        private void updateRunData()
        {
            //--- 数据自然变化部分，如回血等
            if (!rIsAlive)
            {
                return;
            }
            // Called with true before the notifications and before the getFData(false) reads that
            // follow.
            getFData(true);

            // Update handlers run before any regeneration, and the data array is fetched after
            // they return.
            notify("msg_on_update", this, this);
            rEvtManager.onUpdate(this);
            var d = getFData(false);
            //--- 血量恢复 ---
            var hpRestore = Ex.getProp(d, eRolePropType.hpRestore, this);
            // A special status value of the string "1" zeroes the rate. Any other value leaves it
            // as it is.
            if (rFinalSpStatus[(int)eRoleSpStatusPropType.cannotRestoreHp]._val.Equals("1"))
            {
                hpRestore = 0;
            }
            if (hpRestore > 0)
            {
                var rtHp = Ex.getProp(d, eRolePropType.rtHp, this);
                var maxHp = GetMaxHp();
                
                // Compares integer-truncated values. Example: max 100.0 and current 99.7 give 100
                // >= 99, so full is true.
                bool full = (int)maxHp >= (int)rtHp;
                // Example: hpRestore 0.02, maxHp 500 and dt 0.1 add 1 HP this frame.
                var props = hpRestore * maxHp * rGameDTime;
                rtHp += props;
                // This floor of -1 is then raised to at least 1 by AddRtHPTo, whose noDead
                // defaults to true.
                rtHp = CommonCode.Ex.max(rtHp, -1);
                // Overflow is positive only when the new total passes GetMaxHp. It is reported
                // only when full was true.
                float overflowHp = AddRtHPTo(rtHp);
                if (full && overflowHp > 0)
                {
                    notify("msg_on_overflowHp", this, this, overflowHp);
                }
            }
            //--- 法术恢复 ---
            var manaRestore = Ex.getProp(d, eRolePropType.manaRestore, this);
            if (rFinalSpStatus[(int)eRoleSpStatusPropType.cannotRestoreMana]._val.Equals("1"))
            {
                manaRestore = 0;
            }
            var maxMana = Ex.getProp(d, eRolePropType.mana, this);
            // The gain is based on raw max mana, while addRtMana caps at the reserve-reduced max.
            // Example: mana 100, manaRestore 0.05 and dt 0.2 add 1.
            if (manaRestore > 0 && maxMana > 0)
            {
                float delta = manaRestore * maxMana * rGameDTime;
                addRtMana(delta);
            }
            {
                //--- 数据加成 ---
                lostAngry(d);
                // This countdown runs before chargeThunderPower in the same frame. While it is
                // positive, charging is skipped.
                if (_outBattleTime > 0)
                {
                    _outBattleTime -= rGameDTime;
                }
                //--- 护盾恢复 --- 
                restoreShield(d);
                //--- 雷云恢复 --- 
                chargeThunderPower(d);
            }
        }
        /// <summary>
        /// The lock countdown returns early, so the frame in which the lock crosses zero still
        /// skips regeneration. Example: lock 0.05 with dt 0.1 becomes -0.05, and regeneration
        /// resumes the next frame.
        /// </summary>
        private void restoreShield(RoleData fData)
        {

            if (_shieldRestoreLock > 0)
            {
                _shieldRestoreLock -= rGameDTime;
                return;
            }
            var restoreHp = Ex.getProp(fData, eRolePropType.shieldRestore, this);
            if (rFinalSpStatus[(int)eRoleSpStatusPropType.cannotRestoreShield]._val.Equals("1"))
            {
                restoreHp = 0;
            }
            var maxHp = Ex.getProp(fData, eRolePropType.shield, this);
            var hp = Ex.getProp(fData, eRolePropType.rtShield, this);
            // Only regenerates below max, clamped to [-1, max]. Example: shieldRestore 0.1, shield
            // 200 and dt 0.5 add 10.
            if (restoreHp > 0 && maxHp > 0 && hp < maxHp)
            {
                hp += restoreHp * maxHp * rGameDTime;
                hp = Mathf.Clamp(hp, -1, maxHp);
                Ex.setProp(fData, eRolePropType.rtShield, hp, false);
            }
            // cannotRestoreShield zeroes only the HP-shield rate above. Mana-shield regeneration
            // here does not read that flag, though the lock still holds it back.
            var restoreMana = Ex.getProp(fData, eRolePropType.manaShieldRestore, this);
            var maxMana = Ex.getProp(fData, eRolePropType.manaShield, this);
            if (restoreMana > 0 && maxMana > 0)
            {
                float delta = restoreMana * maxMana * rGameDTime;
                addRtManaShield(delta);
            }
        }

        public void addRtThunderPower(float addThunderPower)
        {
            // Applies a delta clamped to [0, thunderPower], with no notification.
            var d = getFData(false);
            float maxThunderPower = Ex.getProp(d, eRolePropType.thunderPower, this);
            var rtThunderPower = Ex.getProp(d, eRolePropType.rtThunderPower, this);
            var newRtThunderPower = CommonCode.Ex.min(rtThunderPower + addThunderPower, maxThunderPower);
            Ex.setProp(d, eRolePropType.rtThunderPower, CommonCode.Ex.max(newRtThunderPower, 0), false);
        }
        /// <summary>
        /// Charges only when _outBattleTime is zero or below. The result is clamped to [-1, max],
        /// like shield regeneration.
        /// </summary>
        private void chargeThunderPower(RoleData fData)
        {
            if (_outBattleTime > 0)
            {
                return;
            }

            var restore = Ex.getProp(fData, eRolePropType.thunderPowerCharge, this);
            var maxVal = Ex.getProp(fData, eRolePropType.thunderPower, this);
            var val = Ex.getProp(fData, eRolePropType.rtThunderPower, this);
            if (restore > 0 && maxVal > 0 && val < maxVal)
            {
                val += restore * maxVal * rGameDTime;
                val = Mathf.Clamp(val, -1, maxVal);
                Ex.setProp(fData, eRolePropType.rtThunderPower, val, false);
            }
        }

        /// <summary>
        /// Backing _hpRate, which refreshUiStatus writes on every call before its throttle. It
        /// therefore stays current even on frames when the bar is not updated.
        /// </summary>
        public float _HpRate
        {
            set { _hpRate = value; }
            get { return _hpRate; }
        }

        public Game_Cell rUiStatus => _uiStatus;

        /// <summary>
        /// Exits when the role is being destroyed, when _misc has no status prefab, or once
        /// onNoActiveDead is set. checkDeadSkillTrigger sets that flag for bosses.
        /// </summary>
        public void refreshUiStatus()
        {
            if (_onDestroy)
            {
                return;
            }

            if (_misc._uiStatus == null)
            {
                return;
            }

            if (onNoActiveDead)
            {
                return;
            }

            var d = getFData(false);
            // The ratio is rtHp divided by the hp property, not by GetMaxHp, so reserved fractions
            // keep it below 1. Example: rtHp 130 and hp 200 give 0.65. An hp of 0 is replaced by
            // 0.01 to avoid dividing by zero.
            var maxHp = Ex.getProp(d, eRolePropType.rtHp, this);
            var hp = Ex.getProp(d, eRolePropType.hp, this);
            if (hp == 0)
            {
                hp = 0.01f;
            }
            float curHpRate = maxHp / hp;
            _HpRate = curHpRate;
            // Throttle: roles other than the level's player and bosses get past this only on every
            // fifth call. Because the counter is post-incremented, the first call (counter 0)
            // passes, then the counters 5, 10 and so on.
            if (!(Game_Level.rwInst && this == Game_Level.rwInst.rPlayer) && rMisc._roleType != eRoleType.boss)
            {
                //--- 优化（刷新频率 传输频率  num、follower、trap）
                if (_uiRefreshCounter++ % 5 != 0)
                {
                    return;
                }
            }
            // Creates the bar only while the role is alive with a positive ratio. numVal is one
            // third of the initial hp, rounded (hp 100 gives 33), and is passed in the init
            // message.
            if (_uiStatus == null && rIsAlive && curHpRate > 0)
            {
                int numVal = CommonCode.Ex.round(Ex.getProp(_initData, eRolePropType.hp, this) / 3);
                var parentUI = _misc._uiStatus;
                float height = _misc._stateHeight;
                //非普通怪
                switch (rwMonType)
                {
                    // Strengthen and Elite monsters swap in their own prefabs from Vals.Inst.
                    // Other types keep _misc._uiStatus.
                    case MonType.Strengthen:
                        parentUI = Vals.Inst._ui_Statu_Strengthen;
                        break;
                    case MonType.Elite:
                        parentUI = Vals.Inst._ui_Statu_Elite;
                        height *= _misc._eliteMonScale;
                        break;
                }

                _uiStatus = UnityEngine.Object.Instantiate(parentUI).GetComponent<Game_Cell>();
                // Positions the new bar before the init message is sent.
                updateHpOffsetPos();
                _uiStatus.onMsg("msg_initRoleStatus", _trans, numVal, this);
                if (_uiStatus != null)
                {
                    // The bar's initial active state follows _uiStatusAlways.
                    _uiStatus.gameObject.to(_misc._uiStatusAlways);
                }
            }
            if (_uiStatus == null)
            {
                return;
            }

            var sData = Ex.getProp(d, eRolePropType.rtShield, this);
            var sMaxData = Ex.getProp(d, eRolePropType.shield, this);
            bool hasShield = sMaxData > 0;
            //--- 如果当前关卡没有预设ui代表不启用状态条
            if (!_isShowStatus)
            {
                // Hiding here does not return, so values are still sent to the hidden bar below.
                _uiStatus.gameObject.SetActive(false);
            }
            else
            {
                //必须血量满，没护盾，没buff
                if (!_misc._uiStatusAlways)
                {
                    // For bars that are not always shown: the bar is hidden at full HP with no
                    // shield and no buff icons. A ratio of zero or less destroys it, and because
                    // creation needs a positive ratio it is not rebuilt until HP is positive
                    // again.
                    if (!hasShield && curHpRate >= 1 && _iconBuffs.Count < 1)
                    {
                        if (_uiStatus.gameObject.activeSelf)
                        {
                            _uiStatus.gameObject.to(false);
                        }
                        return;
                    }
                    else if (curHpRate <= 0)
                    {
                        if (_uiStatus == null)
                        {
                            return;
                        }
                        _uiStatus.gameObject.safeDestory();
                        _uiStatus = null;
                        return;
                    }
                    if (!_uiStatus.gameObject.activeSelf)
                    {
                        _uiStatus.gameObject.to(true);
                    }
                }
            }
            // A ratio is sent for each resource whose max is positive, otherwise -2. Mana shows
            // only when manaCostSwitch is 0. The mana shield shows when the switch is 0 or below.
            var mDataNow = Ex.getProp(d, eRolePropType.rtMana, this);
            var mDataMax = Ex.getProp(d, eRolePropType.mana, this);
            var showMana = mDataMax > 0 && Ex.getPropInt(d, eRolePropType.manaCostSwitch) == 0;
            var shieldInManaNow = Ex.getProp(d, eRolePropType.rtManaShield, this);
            var shieldInManaMax = Ex.getProp(d, eRolePropType.manaShield, this);
            var showShiledInMana = Ex.getPropInt(d, eRolePropType.manaCostSwitch) <= 0.01f && shieldInManaMax > 0;
            var angry_now = Ex.getProp(d, eRolePropType.rtAngry, this);
            var angry_max = Ex.getProp(d, eRolePropType.angry, this);
            var showAngry = angry_max > 0;
            var goldenAngry_now = Ex.getProp(d, eRolePropType.rtGoldenAngry, this);
            var goldenAngry_max = Ex.getProp(d, eRolePropType.goldenAngry, this);
            var showGoldenAngry = goldenAngry_max > 0;
            var thunderPower_now = Ex.getProp(d, eRolePropType.rtThunderPower, this);
            var thunderPower_max = Ex.getProp(d, eRolePropType.thunderPower, this);
            var showThunderPower = thunderPower_max > 0;
            var hpShield_now = Ex.getProp(d, eRolePropType.rtHpShield, this);
            var hpShield_max = Ex.getProp(d, eRolePropType.hpShield, this);
            var showHpShield = hpShield_max > 0;
            var thunderLockDuration = Ex.getProp(d, eRolePropType.rtBlock, this);
            var lockDurationMax = Ex.getProp(d, eRolePropType.block, this);
            var showThunderLock = lockDurationMax > 0;

            //--- 向状态条发送数据 ---
            if (_uiStatus is Ui_3dWorld_RoleStatus)
            {
                (_uiStatus as Ui_3dWorld_RoleStatus).msg_setRoleStaus(curHpRate, hasShield ? sData / sMaxData : -2, showMana ? mDataNow / mDataMax : -2, showAngry ? angry_now / angry_max : -2, showShiledInMana ? shieldInManaNow / shieldInManaMax : -2, showGoldenAngry ? goldenAngry_now / goldenAngry_max : -2, showThunderPower ? thunderPower_now / thunderPower_max : -2, showHpShield ? hpShield_now / hpShield_max : -2, this);
            }
            else
            {
                _uiStatus.onMsg("msg_setRoleStaus", curHpRate, hasShield ? sData / sMaxData : -2, showMana ? mDataNow / mDataMax : -2, showAngry ? angry_now / angry_max : -2, showShiledInMana ? shieldInManaNow / shieldInManaMax : -2, showGoldenAngry ? goldenAngry_now / goldenAngry_max : -2, showThunderPower ? thunderPower_now / thunderPower_max : -2, showHpShield ? hpShield_now / hpShield_max : -2, this);
            }

            if (Game_Level.rwInst && this == Game_Level.rwInst.rPlayer)
            {
                // The player's notification also carries showThunderLock from block, which has no
                // ratio sent to the bar.
                Shimmer.Singleton<NotifyManager>.I.Call(ENotify.PlayerHpState, hasShield, showMana, showAngry, showShiledInMana, showGoldenAngry, showThunderPower, showHpShield, showThunderLock);
            }else
            {
                //--- 外部调用刷新按钮
                Shimmer.Singleton<NotifyManager>.I.Call(ENotify.MonsterHpState, 2, this);
            }
        }

        /// <summary>
        /// Sets only the y offset from _stateHeight and keeps x and z. A skin changer on the
        /// animation component may then replace the whole offset.
        /// </summary>
        public void updateHpOffsetPos()
        {
            //调整高度
            if (_uiStatus == null)
            {
                return;
            }

            var comp = _uiStatus.GetComponent<Ui_3dWorld_Cell>();
            if (comp != null)
            {
                Vector3 offsetPos = comp._offset;
                offsetPos.y = _misc._stateHeight;
                var skinChange = rAniComp.skinChange;
                if (skinChange != null)
                {
                    offsetPos = skinChange.GetHpBarPos(offsetPos, _skins);
                }

                comp._offset = offsetPos;
            }
        }


        /// <summary>
        /// Returns the input position unchanged unless a skin changer is present.
        /// </summary>
        public Vector3 GetHintPos(Vector3 _inPos)
        {
            var skinChange = rAniComp.skinChange;

            if (skinChange == null)
                return _inPos;

            return skinChange.GetHintPos(_inPos);
        }

        public void setVisibleForStatus(bool open)
        {
            if (_uiStatus != null)
                _uiStatus.onMsg("msg_setRoleStatusVisible", open);
        }
        public Game_TileMap_Grid rwStandGrid { get; set; }
        /// <summary>
        /// Skipped while flying above 0.1, dead, or frozen. The grid's map object receives
        /// onRoleStay on every call that gets past this check.
        /// </summary>
        public void updateGrid()
        {
            if (_misc._flyHeight.x > 0.1f || !rIsAlive || _curFreezeStatus != eRoleFreezeType.none)
            {
                return;
            }
            var tStandGrid = Game_TileMap.getStandGrid(_trans.position);
            if (tStandGrid != null && tStandGrid.rwMapObj != null)
            {
                tStandGrid.rwMapObj.onRoleStay(this);
            }

            // The previous grid is released only if this role is its occupant, so another role's
            // claim is left intact.
            if (rwStandGrid != null && rwStandGrid.rwObj is Game_Role myRole)
            {
                if (myRole == this)
                {
                    rwStandGrid.rwObj = null;
                }
            }

            rwStandGrid = tStandGrid;

            // Claims only an empty grid. A role on an occupied grid still records it as
            // rwStandGrid without owning it. Because the same grid is released and then
            // re-claimed, staying in place keeps ownership.
            if (tStandGrid != null && tStandGrid.rwObj == null)
            {
                rwStandGrid = tStandGrid;
                rwStandGrid.rwObj = this;
            }
        }



        /// <summary>
        /// Turns the body toward _targetBodyAngle at 20 units per second on smoothDeltaTime. After
        /// that, it clears stuck arrows once the countdown, reset to 15 seconds on each add, runs
        /// out in unscaled-by-game deltaTime.
        /// </summary>
        private void updateImg()
        {
            if (!rIsAlive)
                return;

            _ani._bodyDir.rwExYRot = Mathf.MoveTowards(_ani._bodyDir.rwExYRot, _targetBodyAngle, 20f * Time.smoothDeltaTime);

            if (_arrowInStack == null)
            {
                return;
            }
            if (_arrowInStack.Count < 1)
            {
                return;
            }

            if (_stackTimeStamp > 0)
            {
                _stackTimeStamp -= Time.deltaTime;
                return;
            }

            clearArrowStacks();
        }
        /// <summary>
        /// Dequeues and destroys every stuck arrow. It does nothing when the queue was never
        /// created.
        /// </summary>
        public void clearArrowStacks()
        {
            while (_arrowInStack != null && _arrowInStack.Count > 0)
            {
                _arrowInStack.Dequeue().safeDestory();
            }
        }


        //--- 透明度的视觉效果
        public void fade(float from, float to, float time = 0.5f)
        {
            // Both ends are clamped to [0, 1] and the start alpha is applied at once. A running
            // fade is killed without completing, so its OnComplete does not run and the new tween
            // takes over.
            var ani = _ani._comp;
            if (ani == null)
                return;

            if (_fadeTween != null)
                _fadeTween.Kill(false);

            from = Mathf.Clamp(from, 0, 1);
            to = Mathf.Clamp(to, 0, 1);
            ani.skeleton.A = from;
            // The tween interpolates from its start value to the target over time. If the skeleton
            // component disappears mid-fade, the tween kills itself.
            _fadeTween = DOTween.To(delegate { return from; }, delegate (float val)
            {
                if (_ani._comp == null)
                {
                    _fadeTween.Kill(false);
                    return;
                }

                _ani.SetSpineAlpha(val);
            }, to, time).OnComplete(delegate
            {
                if (_ani._comp == null)
                    return;

                _ani.SetSpineAlpha(to);
                _fadeTween = null;
            });
        }

        //--- 变色的魔板
        public struct stColorInfo
        {
            public Color color;
            public int ID; //依次为 天气，技能
            public stColorInfo(Color c, int ID)
            {
                color = c;
                this.ID = ID;
            }
        }
        /// <summary>
        /// The newest entry is shown at once. The same ID may be pushed more than once.
        /// </summary>
        public void addColorList(int ID, Color c)
        {
            if (_colorList == null)
            {
                _colorList = new List<stColorInfo>(5);
            }
            _colorList.Add(new stColorInfo(c, ID));
            wOverlayColor = _colorList[_colorList.Count - 1].color;
        }
        public void removeColorList(int ID)
        {
            // Removes only the most recent entry with this ID, so an ID pushed twice needs two
            // removals. Expects addColorList to have run first, since the list is only created
            // there.
            for (int i = _colorList.Count - 1; i >= 0; i--)
            {
                if (_colorList[i].ID == ID)
                {
                    _colorList.RemoveAt(i);
                    break;
                }
            }

            if (_colorList.Count == 0)
            {
                wOverlayColor = Color.clear;
            }
            else
            {
                wOverlayColor = _colorList[_colorList.Count - 1].color;
            }
        }



        /// <summary>
        /// Blinks the overlay between c and the top of the color stack every inv seconds for time
        /// seconds. The 0-to-1 tween is used only as a timer, and its value is ignored.
        /// </summary>
        public void flashColor(Color c, float time = 0.1f, float inv = 0.0166f)
        {
            //--- 编辑器内没有material ---
            if (_ani._mpb == null)
                return;

            // A short flash (0.3s or less) is ignored while an earlier flash is still running by
            // real time. Longer flashes replace it.
            if (_flashTween != null && time <= 0.3f && _flash_color_finish_time > Time.realtimeSinceStartup)
                return;

            if (_flashTween != null)
                _flashTween.Kill(false);

            _flash_color_finish_time = Time.realtimeSinceStartup + time;
            float timeCount = 0;
            bool isFlash = true;
            _flashTween = DOTween.To(delegate { return 0; }, delegate (float val)
             {
                 if (this == null)
                     return;

                 if (_ani._comp == null)
                 {
                     _flashTween.Kill(false);
                     return;
                 }
                 // timeCount starts at 0, so the first update shows c. Example: time 0.1 and inv
                 // 0.0166 at 60 fps toggle about every frame, giving about three flashes.
                 timeCount -= Time.smoothDeltaTime;
                 if (timeCount < 0)
                 {
                     if (isFlash)
                         wOverlayColor = c;
                     else
                     {
                         if (_colorList != null && _colorList.Count != 0)
                             wOverlayColor = _colorList[_colorList.Count - 1].color;
                         else
                             wOverlayColor = Color.clear;
                     }

                     isFlash = !isFlash;
                     timeCount = inv;
                 }
             }, 1, time).OnComplete(delegate
             {
                 if (this == null)
                     return;

                 // Ends on the top of the stack, or clear, whatever the toggle state was at the
                 // end.
                 if (_colorList != null && _colorList.Count != 0)
                     wOverlayColor = _colorList[_colorList.Count - 1].color;
                 else
                     wOverlayColor = Color.clear;
             });
        }


        public Queue<GameObject> wArrowInStack
        {
            get { return _arrowInStack; }
        }
        /// <summary>
        /// Returns null when there is no stack anchor, and also fails a random roll with
        /// probability 1 - arrowStackRate. A rate of 1 or more always passes.
        /// </summary>
        public List<GameObject> addArrowToStack(GameObject stackPfb, Vector3 dir, Game_RoleSkill skill, int exArrowStackCount = 0)
        {
            if (_misc._arrowStack == null)
            {
                return null;
            }

            float curRate = skill.rRunData.getProp(eRoleSkillPropType.arrowStackRate, this);
            if (UnityEngine.Random.Range(0f, 1f) >= curRate)
            {
                return null;
            }


            if (_arrowInStack == null)
            {
                _arrowInStack = new Queue<GameObject>(5);
            }
            List<GameObject> resultIns = new List<GameObject>();


            int stackCount = skill.rRunData.getPropInt(eRoleSkillPropType.arrowStackCount, true);
            stackCount += exArrowStackCount;
            var maxStackCount = skill.rRunData.getPropInt(eRoleSkillPropType.arrowStackMax, true);
            // A positive skill arrowStackMax overrides _misc._arrowStackMax.
            int realMaxStackCount = maxStackCount > 0 ? maxStackCount : _misc._arrowStackMax;
            for (int i = 0; i < stackCount; i++)
            {
                // At the cap, the oldest arrow is destroyed before each spawn. Example: cap 3 with
                // 3 stuck and 2 added destroys the 2 oldest.
                if (_arrowInStack.Count > realMaxStackCount - 1)
                {
                    _arrowInStack.Dequeue().safeDestory();
                }

                GameObject obj = UnityEngine.Object.Instantiate(stackPfb, _misc._arrowStack);
                var curTrans = obj.transform;
                curTrans.localScale *= 0.5f;
                // Spawned at half scale, offset up to ±0.3 in x and y, and aimed along dir turned
                // by up to ±10 degrees about Z and then Y.
                curTrans.localPosition = new Vector3(CommonCode.Ex.rand(-0.3f, 0.3f), CommonCode.Ex.rand(-0.3f, 0.3f));
                curTrans.right = CommonCode.Ex.rotateY(CommonCode.Ex.rotateZ(dir, CommonCode.Ex.rand(-10, 10)), CommonCode.Ex.rand(-10, 10));
                _arrowInStack.Enqueue(obj);
                // Each hit restarts the 15-second clear timer used in updateImg.
                _stackTimeStamp = 15;
                resultIns.Add(obj);
            }
            return resultIns;
        }

        private void addFxToStack(GameObject obj)
        {
            obj.transform.parent = _misc._arrowStack;
        }


        /// <summary>
        /// Write-only. It pushes _Color through the shared property block and then onto the
        /// renderer.
        /// </summary>
        private Color wBaseColor
        {
            set
            {
                if (_ani._mpb == null)
                {
                    return;
                }
                var colorId = Shader.PropertyToID("_Color");
                _ani._mpb.SetColor(colorId, value);
                _ani._render.SetPropertyBlock(_ani._mpb);
            }
        }

        /// <summary>
        /// Write-only with no stored copy, so the color stack is the record of what to restore
        /// after flashes. this == null is Unity's destroyed-object check.
        /// </summary>
        public Color wOverlayColor
        {
            set
            {
                if (this == null)
                {
                    return;
                }
                if (_ani._mpb == null)
                {
                    return;
                }

                var colorId = Shader.PropertyToID("_OverlayColor");
                _ani._mpb.SetColor(colorId, value);
                _ani._render.SetPropertyBlock(_ani._mpb);
            }
        }
        public void resetColor()
        {
            // Restores hue 0, saturation 1 and brightness 1, the same start values changeToDeadHsb
            // lerps from.
            _ani._mpb.SetFloat(Shader.PropertyToID("_Hue"), 0f);
            _ani._mpb.SetFloat(Shader.PropertyToID("_Saturation"), 1f);
            _ani._mpb.SetFloat(Shader.PropertyToID("_Brightness"), 1f);
            _ani._render.SetPropertyBlock(_ani._mpb);
        }

        //--- 开关自发光 ---
        public void setEmissionColor(bool enable, Color? color = null)
        {
            if (this == null)
            {
                return;
            }
            if (_ani._mpb == null)
            {
                return;
            }
            if (enable)
            {
                _ani._render.material.EnableKeyword("_EMISSION");
                var colorId = Shader.PropertyToID("_EmissionColor");
                _ani._mpb.SetColor(colorId, color.Value);
                _ani._render.SetPropertyBlock(_ani._mpb);
            }
            else
            {
                var colorId = Shader.PropertyToID("_EmissionColor");
                _ani._mpb.SetColor(colorId, _ani._baseColor);
                _ani._render.SetPropertyBlock(_ani._mpb);
                _ani._render.material.DisableKeyword("_EMISSION");
            }
        }

        //--- 适用于spine骨骼的骨骼节点 ---
        public bool hasBone(string boneName)
        {
            // Reads rAni directly, while getBonePos falls back when rAni is null.
            return rAni.Skeleton.FindBone(boneName) != null;
        }
        public Vector3 getBonePos(string boneName, float zOffset = 0)
        {
            if (rAni == null)
                return getRoleCenterPos();

            var bone = rAni.Skeleton.FindBone(boneName);
            if (bone == null || _ani == null || _ani._skTrans == null)
                return getRoleCenterPos();
            // Bone world coordinates are skeleton-local and are converted through _skTrans. A
            // missing bone or transform falls back to the role's center.
            return _ani._skTrans.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, zOffset));
        }
        private Vector3 getRoleCenterPos()
        {
            if (this == null || transform == null)
            {
                return default;
            }
            // Raised by half the tile height. The result is stored in the resPos field as well as
            // returned. A destroyed role yields the zero vector.
            resPos = _trans ? _trans.position : transform.position;
            resPos.y += _tileSizeHalf.y;
            return resPos;
        }

        public event Action _stopDel;
        /// <summary>
        /// Removes the role. If _stopDel has subscribers, they run once and are cleared, and the
        /// rest of teardown is skipped for this call, so a later del does the full removal.
        /// msg_on_del is raised on both paths.
        /// </summary>
        public void del()
        {
            //--- 大厅重置替补按键状态
            if (_misc.IsSubstitute)
            {
                IsExistSubstitute = false;
                SubstituteShowPress = 0;
            }

            notify("msg_on_del", this);
            if (_stopDel != null)
            {
                _stopDel();
                _stopDel = null;

            }
            else
            {
                clearFreeze();
                GameRolesManager.remove(this);
                addGc(this);
                if (rAi != null)
                    rAi.to(false);

                if (_flashTween != null)
                    _flashTween.Kill(false);

                _trans.DOKill(false);
                actionStop();
                if (rwStandGrid != null && rwStandGrid.rwObj == this)
                {
                    rwStandGrid.rwObj = null;
                }
                var boxCol = _misc._col as BoxCollider;
                if (_misc._rig != null)
                {
                    UnityEngine.Object.Destroy(_misc._rig);
                }
                if (boxCol != null)
                {
                    boxCol.enabled = false;
                    _misc._isCheckRole = false;
                }
                Game_GlbRtData.clearRoleConditionData(this);
                // The object is destroyed after a 0.01s delay, so code later in this frame still
                // holds a live object.
                CommonCode.Ex.delayCallLite(0.01f, delegate
                {
                    if (this != null)
                        base.gameObject.safeDestory();
                });
            }
        }

        //--- 检查垂直死亡的主动技能和被动行动技能
        public bool checkDeadSkillTrigger(bool isKeyDown = true ,params object[] msgData)
        {
            // Returns true when death is taken over by a skill. A fake kill counts as handled
            // without using any skill.
            if(rwFakeKill)
                return true;
            //--- 存在行动类死亡技能
            var deadSkill = hasActionDeadSkill();
            // Only the first action dead skill found is tried. If it exists and is usable, it
            // alone is used.
            if (deadSkill != null && deadSkill.canUse())
            {
                CommonCode.Ex.log("触发A类死亡效果" + deadSkill.rGameName, Color.red);
                deadSkill.use(isKeyDown,msgData);
                return true;
            }

            //--- 存在无行动类死亡技能
            var deadSkillList = hasNoActionDeadSkill();
            if (deadSkillList.Count > 0)
            {
                Game_RoleSkill_DeadGeneric resultSkill = null;
                // Every usable no-action dead skill is merged into the first usable one, which
                // also receives itself through addExDeadSkill. Only that first skill's use is
                // called.
                for (int i = 0; i < deadSkillList.Count; i++)
                {
                    if (deadSkillList[i] != null)
                    {
                        if (deadSkillList[i].canUse())
                        {
                            if (resultSkill == null)
                            {
                                resultSkill = deadSkillList[i];
                            }
                            resultSkill.addExDeadSkill(deadSkillList[i]);
                        }
                    }
                }

                if (resultSkill != null)
                {
                    resultSkill.use(isKeyDown , msgData);
                    if (rMisc._roleType == eRoleType.boss)
                    {
                        // For bosses, this flag stops refreshUiStatus and the bar is destroyed at
                        // once.
                        onNoActiveDead = true;
                        if (_uiStatus != null)
                        {
                            _uiStatus.gameObject.safeDestory();
                            _uiStatus = null;
                        }
                    }
                    return true;
                }
            }

            return false;
        }
        public Game_RoleSkill hasActionDeadSkill()
        {
            if (_rtPassvieSkills == null)
            {
                return null;
            }

            // Returns the first match in the dictionary's enumeration order, or null.
            foreach (KeyValuePair<string, Game_RoleSkill> skillPair in _rtPassvieSkills)
            {
                Game_RoleSkill skill = skillPair.Value;
                if (skill.isActionDeadSkill())
                {
                    return skill;
                }
            }
            return null;
        }
        public List<Game_RoleSkill_DeadGeneric> hasNoActionDeadSkill()
        {
            // Always returns a list, which is empty when there are no passive skills.
            List<Game_RoleSkill_DeadGeneric> list = new List<Game_RoleSkill_DeadGeneric>();
            if (_rtPassvieSkills == null)
            {
                return list;
            }

            foreach (KeyValuePair<string, Game_RoleSkill> skillPair in _rtPassvieSkills)
            {
                Game_RoleSkill skill = skillPair.Value;
                Game_RoleSkill_DeadGeneric avtiveSkill = skill as Game_RoleSkill_DeadGeneric;
                if (avtiveSkill != null && avtiveSkill.isNoActionDeadSkill())
                {
                    list.Add(avtiveSkill);
                }
            }

            return list;
        }
        public void changeToDeadHsb()
        {
            int hueId = Shader.PropertyToID("_Hue");
            int saturationId = Shader.PropertyToID("_Saturation");
            int brightnessId = Shader.PropertyToID("_Brightness");
            Vector3 oriColor = new Vector3(0, 1, 1);
            Vector3 fadeColor = oriColor;
            // A 2-second linear tween from hue 0, saturation 1 and brightness 1 to
            // _misc._deadColor read as those three values. resetColor restores the start.
            DOTween.To(delegate { return 0; }, delegate (float val)
            {
                if (this == null)
                {
                    return;
                }
                fadeColor = Vector3.Lerp(oriColor, _misc._deadColor, val);
                _ani._mpb.SetFloat(hueId, fadeColor.x);
                _ani._mpb.SetFloat(saturationId, fadeColor.y);
                _ani._mpb.SetFloat(brightnessId, fadeColor.z);
                _ani._render.SetPropertyBlock(_ani._mpb);
            }, 1, 2).SetEase(Ease.Linear);
        }
    }
}
