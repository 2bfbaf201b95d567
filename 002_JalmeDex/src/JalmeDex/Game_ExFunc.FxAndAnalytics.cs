/*
 * Static extension helpers used across gameplay: control hints and hint arrows driven by DOTween,
 * timed slow motion through a coroutine on Time.timeScale, UI lookup, analytics and BI reports
 * through the FENNERA SDK, effect and monster creation, gold and gem purchase dialogs, summon
 * setup and buffs, property transfer math, random selection and material blend settings. Much of
 * the code shares static state: the current hint effect and tween, the running time-scale
 * coroutine, and the save values in Game_SaveLoad that purchases change and then save. The
 * purchase helpers follow one order: confirm box, funds check, deduction, onOk, save, then a
 * resource sink event. The property helpers read and write Game_Role_Property arrays through
 * getProp and setProp, with _ratePropDic linking each runtime pool to its max property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using CommonCode;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;
using UObject = UnityEngine.Object;
using StageState = System.String;
using Debug = UnityEngine.Debug;
using FENNERA;
using DataNet;
using JalmeDex.Ads;
using static CommonCode.Ex;
using static CommonCode.Glb;


namespace JalmeDex
{
    public static partial class Game_ExFunc
    {
        private static object _hintTarget = null;
        /// <summary>
        /// The hint effect currently shown, or null. hideCtrlHint fades it out and clears this
        /// field.
        /// </summary>
        private static Game_Fx _hintFx = null;
        /// <summary>
        /// Follow tween of the role ring. hideCtrlHint kills it and clears this field.
        /// </summary>
        private static DG.Tweening.Tweener _hintTween = null;
        /// <summary>
        /// Role of the last ring shown. Hiding does not clear it, so it blocks a repeat only
        /// together with the effect-name check below.
        /// </summary>
        private static Game_Role _lastHintRole = null;
        /// <summary>
        /// A Vector3 shows a move marker there, a Game_Role shows a selection ring that follows it,
        /// and null hides any hint.
        /// </summary>
        public static void showCtrlHint(object target = null)
        {
            if (target is UnityEngine.Vector3)
            {
                // The old hint starts fading first, so each new click replaces the marker instead
                // of adding another one.
                hideCtrlHint();
                UnityEngine.Vector3 v3 = (UnityEngine.Vector3)target;
                v3 = fitOnTerrain(v3, float.MinValue);
                // The marker is lifted 0.1 above the terrain height.
                v3.y += 0.1f;
                _hintFx = UnityEngine.Object.Instantiate(
                    Vals.Inst._hintPlayerMove.loaded, v3, UnityEngine.Quaternion.identity).GetComponent<Game_Fx>();
                // The effect is named after its prefab, so later calls can tell whether a move
                // marker or a role ring is shown.
                _hintFx.name = Vals.Inst._hintPlayerMove.loaded.name;
                Ex.fmod_play("", Vals_Audio.Inst["onPlayerMoveClick"]);
            }
            else if (target is Game_Role)
            {
                Game_Role role = target as Game_Role;
                UnityEngine.Vector3 pos = fitOnTerrain(role.rTrans.position, float.MinValue);
                pos.y += 0.1f;
                // Selecting the same role again while its ring is still shown does nothing, so the
                // follow tween is not restarted.
                if ((role == _lastHintRole) && _hintFx != null && _hintFx.name == Vals.Inst._hintRoleSelect.loaded.name)
                {
                    return;
                }
                _lastHintRole = role;
                hideCtrlHint();
                _hintFx = UnityEngine.Object.Instantiate(
                    Vals.Inst._hintRoleSelect.loaded, pos, UnityEngine.Quaternion.identity).GetComponent<Game_Fx>();
                _hintFx.name = Vals.Inst._hintRoleSelect.loaded.name;
                // The ring size comes from the role's _hintCircleSize and is applied equally on
                // all three axes.
                _hintFx.rTrans.localScale = new UnityEngine.Vector3(role.rMisc._hintCircleSize, role.rMisc._hintCircleSize, role.rMisc._hintCircleSize);
                // A tween from 0 to 1 over 1e8 seconds works as a per-frame update that lasts
                // until it is killed in hideCtrlHint.
                _hintTween = DOTween.To(() => {
                    return 0f;
                }, (float val) =>
                {
                    // When the followed role dies or is destroyed, the hint hides itself from
                    // inside its own update.
                    if (role == null || !role.rIsAlive)
                    {
                        hideCtrlHint();
                        return;
                    }
                    // pos is the captured local, so each update overwrites it with the role's
                    // current ground position.
                    pos = fitOnTerrain(role.rTrans.position, float.MinValue);
                    pos.y += 0.1f;
                    _hintFx.rTrans.position = pos;
                    // Besides following the role, the ring turns to face the role's direction each
                    // frame.
                    _hintFx.rTrans.forward = role.rwDir;
                }, 1f, 1e+8f);
                // Selecting a role also sends the MonsterHpState notification with this role and
                // the value 1.
                Shimmer.Singleton<Shimmer.NotifyManager>.I.Call(Shimmer.ENotify.MonsterHpState, 1, role);
            }
            else if (target == null)
            {
                hideCtrlHint();
            }
            // The target is stored for every type, including ones that match no branch. Such
            // targets leave the current hint as it is.
            _hintTarget = target;
        }
        private static void hideCtrlHint()
        {
            if (_hintFx != null)
            {
                // The fading effect is kept in locals so a new hint can be placed in _hintFx while
                // this one fades out.
                var endFx = _hintFx;
                var endFxTrans = _hintFx.rTrans;
                UnityEngine.Vector3 oriScale = endFxTrans.localScale;
                // The sprites are collected once before the fade, so each frame only sets their
                // colours.
                tk2dSprite[] sprList = _hintFx.GetComponentsInChildren<tk2dSprite>();
                UnityEngine.Color fadeColor = UnityEngine.Color.white;
                // The tween runs from 1 to 0, so val is the remaining opacity and also drives the
                // shrink.
                DOTween.To(() => {
                    return 1f;
                }, (float val) =>
                {
                    // Updating stops if the effect was destroyed in the middle of the fade.
                    if (endFxTrans == null)
                        return;
                    // Over 0.3 seconds the effect shrinks to 0.8 of its size and fades to clear
                    // before end is called.
                    UnityEngine.Vector3 scale = oriScale * Mathf.Lerp(0.8f, 1, val);
                    endFxTrans.localScale = scale;
                    fadeColor.a = val;
                    foreach (tk2dSprite spr in sprList)
                    {
                        spr.color = fadeColor;
                    }
                }, 0f, 0.3f).SetEase(Ease.InSine).OnComplete(() => {
                    if (endFx == null)
                        return;
                    // Once the fade completes, the effect is finished through its own end method.
                    endFx.end();
                });
                // The field is cleared at once, so the next hint can be created before this fade
                // finishes.
                _hintFx = null;
            }
            if (_hintTween != null)
            {
                // Killing the follow tween stops the ring from being moved while it fades.
                _hintTween.Kill();
                _hintTween = null;
            }
        }
        /// <summary>
        /// With a Game_Role target the arrow turns toward that role each frame for time seconds;
        /// any other target is cast to a Vector3 direction.
        /// </summary>
        public static void showHintArrow(this Game_Fx hint, UnityEngine.Vector3 pos, object target, float time)
        {
            // The arrow is placed once; after that only its direction changes.
            hint.rTrans.position = pos;
            // Declared before the lambda so the update can kill its own tween.
            DG.Tweening.Tweener tween = null;
            if (target is Game_Role)
            {
                var targetRole = target as Game_Role;
                tween = DOTween.To(() => {
                    return 0f;
                }, (float val) =>
                {
                    // If the arrow or the role is destroyed, the tween ends itself on its next
                    // update.
                    if (hint == null || targetRole == null)
                    {
                        tween.Kill();
                        return;
                    }
                    // The direction is measured from the fixed start position and flattened to the
                    // ground plane. A role at (3,5,4) seen from (0,0,0) gives (0.6,0,0.8).
                    UnityEngine.Vector3 hintDir = targetRole.rTrans.position - pos;
                    hintDir.y = 0;
                    hintDir.Normalize();
                    hint.setDir(hintDir);
                },
                1,
                time);
            }
            else
            {
                // A target that is neither a Game_Role nor a boxed Vector3 makes this cast throw.
                hint.setDir((UnityEngine.Vector3)target);
            }
        }
        /// <summary>
        /// Both keys sit at time 0 with value 0, so the curve evaluates to 0 and the chosen time
        /// scale is held for the whole duration.
        /// </summary>
        private static readonly AnimationCurve _curveFreeze = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0), new Keyframe(0, 0) });
        private static IEnumerator _coTimeCtrl = null;
        /// <summary>
        /// Does nothing if time is already almost stopped or keepTime is under 0.001; a new call
        /// replaces a running one.
        /// </summary>
        public static void timeCtrl(float timeScale, float keepTime, AnimationCurve curve = null)
        {
            if (UnityEngine.Time.timeScale < 0.01f) return;
            if (keepTime < 0.001f)return;
            // Stopping the old coroutine leaves its current scale in place until the new coroutine
            // sets its own.
            if (_coTimeCtrl != null) Glb.endCo(_coTimeCtrl);
            if (curve == null) curve = _curveFreeze;
            // The coroutine is stored so a later call or cancelTimeCtrl can stop it.
            Glb.startCo(_coTimeCtrl = coTimeCtrl(timeScale, keepTime, curve));
        }
        public static void timeScaleSet(this float timeScale)
        {
            // Sets the global scale directly with no clamping. Only coTimeCtrl clamps its values,
            // to the range 0 to 100.
            UnityEngine.Time.timeScale = timeScale;
        }
        // back to normal speed
        public static void timeScaleSet()
        {
            timeScaleSet(1f);
        }
        private static IEnumerator coTimeCtrl(float timeScale, float keepTime, AnimationCurve curve)
        {
            // The starting scale is applied at once, before the first frame passes.
            timeScaleSet(timeScale);
            float timeLeft = keepTime;
            // The scale moves from timeScale toward 1 as the curve goes from 0 to 1; with 0.2 and
            // a curve value of 0.5 it gives 0.6.
            float disVal = 1 - timeScale;
            while (timeLeft > 0)
            {
                // Unscaled time is used because scaled time would slow down with the effect it
                // controls.
                timeLeft -= UnityEngine.Time.unscaledDeltaTime;
                // val goes from 0 to 1 over keepTime; with keepTime 0.5 and 0.2 left, val is 0.6.
                // On the last frame timeLeft can go below 0, which pushes val past 1.
                float val = 1f - (timeLeft / keepTime);
                timeScaleSet(UnityEngine.Mathf.Clamp(timeScale + disVal * (curve.Evaluate(val)), 0f, 100));
                yield return null;
            }
            // Normal speed is always restored at the end, whatever the curve's last value.
            timeScaleSet(1f);
            // A null field marks that no slow-motion effect is running.
            _coTimeCtrl = null;
        }
        /// <summary>
        /// Stopping the coroutine alone leaves the slowed scale; pass restoreScale to go back to 1.
        /// </summary>
        public static void cancelTimeCtrl(bool restoreScale = false)
        {
            if (_coTimeCtrl != null) Glb.endCo(_coTimeCtrl);
            if (restoreScale) timeScaleSet(1f);
        }
        public static bool uiIsOpen(this string uiTypeName)
        {
            // The lookup goes through getUi, so only the listed window names can count as open;
            // any other name gives false.
            Ui_Generic ui = getUi(uiTypeName);
            if (ui == null)
                return false;
            // activeSelf reads only the window's own active flag, not its parents'.
            return ui.gameObject.activeSelf;
        }
        public static string rwStayUi { get; set; }
        public static string rwForgeStatue { get; set; }
        /// <summary>
        /// Only the window names listed below are found; any other name returns null.
        /// </summary>
        public static Ui_Generic getUi(this string uiName)
        {
            // Each case reads Inst only when hasInst is true, so a window that does not exist
            // returns null.
            switch (uiName)
            {
                case "Ui_Backpack":
                    {
                        if (Glb<Ui_Backpack>.hasInst)
                        {
                            return Glb<Ui_Backpack>.Inst;
                        }
                        break;
                    }
                case "Ui_Forge":
                    {
                        if (Glb<Ui_Forge>.hasInst)
                        {
                            return Glb<Ui_Forge>.Inst;
                        }
                        break;
                    }
                case "Ui_EquipChange":
                    {
                        if (Glb<Ui_EquipChange>.hasInst)
                        {
                            return Glb<Ui_EquipChange>.Inst;
                        }
                        break;
                    }
                case "Ui_Desc_ItemEquip":
                    {
                        if (Glb<Ui_Desc_ItemEquip>.hasInst)
                        {
                            return Glb<Ui_Desc_ItemEquip>.Inst;
                        }
                        break;
                    }
                case "Ui_Desc_ItemRune":
                    {
                        if (Glb<Ui_Desc_ItemRune>.hasInst)
                        {
                            return Glb<Ui_Desc_ItemRune>.Inst;
                        }
                        break;
                    }
                case "Ui_Desc_ItemBook":
                    {
                        if (Glb<Ui_Desc_ItemBook>.hasInst)
                        {
                            return Glb<Ui_Desc_ItemBook>.Inst;
                        }
                        break;
                    }
                case "Ui_PlayerProps":
                    {
                        if (Glb<Ui_PlayerProps>.hasInst)
                        {
                            return Glb<Ui_PlayerProps>.Inst;
                        }
                        break;
                    }
            }
            return null;
        }


        /// <summary>
        /// 关闭所有的物品描述窗口
        /// </summary>
        public static void closeAllDesc()
        {
            // Open windows found by getUi close through their own ui_destroy first. The
            // player-properties window is closed along with the item descriptions.
            Ui_Generic ui = getUi("Ui_Desc_ItemEquip");
            if (ui != null)
            {
                ui.ui_destroy();
            }

            ui = getUi("Ui_Desc_ItemRune");
            if (ui != null)
            {
                ui.ui_destroy();
            }

            ui = getUi("Ui_Desc_ItemBook");
            if (ui != null)
            {
                ui.ui_destroy();
            }

            ui = getUi("Ui_PlayerProps");
            if (ui != null)
            {
                ui.ui_destroy();
            }

            // After the open windows are closed, instances of every description prefab are
            // removed, including shop and skin ones, in case getUi does not find them.
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiDesc_ItemEquip.loaded);
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiDesc_ItemEquip_Shop.loaded);
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiDesc_ItemRune.loaded);
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiDesc_ItemRune_Shop.loaded);
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiDesc_ItemBook.loaded);
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiDesc_ItemBook_Shop.loaded);
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiDesc_ItemGood.loaded);

            // The skin description prefab comes from the skin settings instead of the shared UI
            // refs.
            CommonCode.Glb.glbInstDel(Vals_Skins.Inst._uiDesc_ItemSkin.loaded);
        }
        /// <summary>
        /// Returns false when a summoning condition claims this slot's item; with useSelf,
        /// wp2SummonRetain keeps the weapon active first.
        /// </summary>
        public static bool isEqiupActive(this Game_ItemEquip equip, Game_Role role = null, bool useSelf = false)
        {
            // Each slot type is tied to one role condition, and a value above 0.001 means the
            // condition is on. Slot types not listed here always count as active.
            switch (equip.rEquipType)
            {
                case eItemEquipType.hand_one:
                case eItemEquipType.hand_two:
                    // wp2SummonRetain is checked before wp2Summon, so with useSelf it wins even
                    // when both conditions are set.
                    if (useSelf && Game_GlbRtData.rGlbRoleConditionData(role, "wp2SummonRetain") > 0.001f)
                    {
                        return true;
                    }

                    if (Game_GlbRtData.rGlbRoleConditionData(role, "wp2Summon") > 0.001f)
                    {
                        return false;
                    }
                    break;
                case eItemEquipType.body:
                    if (Game_GlbRtData.rGlbRoleConditionData(role, "armor2Summon") > 0.001f)
                    {
                        return false;
                    }
                    break;
                case eItemEquipType.feet:
                    if (Game_GlbRtData.rGlbRoleConditionData(role, "boot2Summon") > 0.001f)
                    {
                        return false;
                    }
                    break;
                case eItemEquipType.misc:
                    if (Game_GlbRtData.rGlbRoleConditionData(role, "misc2Summon") > 0.001f)
                    {
                        return false;
                    }
                    break;
                case eItemEquipType.head:
                    if (Game_GlbRtData.rGlbRoleConditionData(role, "helm2Summon") > 0.001f)
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }
        public static void SetBIDynamics()
        {
            // The SDK calls this provider when it needs super properties, so the values show the
            // save state at that moment.
            FENNERA.FENNERA.BI.SuperProperty.SetDynamics(() =>
            {
                Dictionary<string, object> dynamicProperty = new Dictionary<string, object>();
                dynamicProperty.Add("floorid", Game_SaveLoad.rwPlayLevel);
                dynamicProperty.Add("rolelevel", Game_SaveLoad.rwRoleLv);
                dynamicProperty.Add("balancegem", Game_SaveLoad.rwGem);
                dynamicProperty.Add("balancegold", Game_SaveLoad.rwGold);
                dynamicProperty.Add("balancealloy", Game_SaveLoad.rwCoin);
                dynamicProperty.Add("vip", Game_SaveLoad.rwVipLv);
                dynamicProperty.Add("roleid", Game_SaveLoad.rwRoleId_real);
                dynamicProperty.Add("sever_name", Ex_DataNetOp.getServerName());
                dynamicProperty.Add("maxfloor", Game_SaveLoad.rwEndlessRecordLevel);
                return dynamicProperty;
            });
        }
        public static void SendBI(this string key, Dictionary<string, object> properties = null)
        {
            FENNERA.FENNERA.BI.Track(key, properties);
        }

        /// <summary>
        /// Returns "null" for an empty item or one whose save data cannot be read; otherwise
        /// id_quality_level.
        /// </summary>
        public static string GetBIEquipMsg(string item)
        {
            if (CommonCode.Ex.isNull(item))
                return "null";

            // toItemData splits the item string; part 0 is used as the item id and part 1 holds
            // its saved equipment data.
            var itemData = item.toItemData();
            Game_ItemEquip_Save save = Game_ItemEquip_Save.loadStr(itemData[1]);
            if (save == null)
                return "null";

            return $"{itemData[0]}_{save._quality}_{save._lv}";
        }

        public static void BITimeEvent(this string key)
        {
            FENNERA.FENNERA.BI.TimeEvent(key);
        }
        public static void sendGa(this string key)
        {
            FENNERA.FENNERA.Statist.GameAnalytic.Event_Custom(key);
        }
        /// <summary>
        /// At most four data parts are added, each after a colon; "a" with "x","y" gives "a:x:y".
        /// </summary>
        public static void sendGa(this string key, params string[] data)
        {
            StringBuilder sb = new StringBuilder();
            int len = data.Length;
            len = Mathf.Min(len, 4);
            sb.Append(key);
            for (var i = 0; i < len; i++)
            {
                sb.Append(':').Append(data[i]);
            }
            FENNERA.FENNERA.Statist.GameAnalytic.Event_Custom(sb.ToString());
        }
        public static void sendGa(this string key, float value, params string[] data)
        {
            StringBuilder sb = new StringBuilder();
            int len = data.Length;
            len = Mathf.Min(len, 4);
            sb.Append(key);
            for (var i = 0; i < len; i++)
            {
                sb.Append(':').Append(data[i]);
            }

            // The numeric value is sent as a separate argument, not inside the joined key.
            FENNERA.FENNERA.Statist.GameAnalytic.Event_Custom(sb.ToString(), value);
        }
        public static event System.Action<string, object[]> onYbEventStatistics;
        /// <summary>
        /// Listeners receive the event name and data; with no listener the call does nothing.
        /// </summary>
        public static void sendYbEventStatistics(string eventType, params object[] data)
        {
            // Each listener gets the same data array object.
            onYbEventStatistics?.Invoke(eventType, data);
        }
        public static void sendGaCheat(this string roleId, string type)
        {
            // Sends the event cheat:type:server:roleId and also writes a game log under the
            // cheat-check scene.
            sendGa("cheat", type, Ex_DataNetOp.getServerName(), roleId);
            Ex_DataNetOp.SendGameLog(LogTag.Info, "作弊检测", type, LogScene.cheatCheck);
        }
        public static void sendProgressLevel(this string level, GAProgressionStatus state)
        {
            // The main weapon name is passed as the last part of every progression event.
            FENNERA.FENNERA.Statist.GameAnalytic.NewProgressionEvent(state, "Level", level, Game_SaveLoad.rMainWpName);
        }
        public static void sendProgressDungeon(this string level, GAProgressionStatus state)
        {
            FENNERA.FENNERA.Statist.GameAnalytic.NewProgressionEvent(state, "Dungeon", level, Game_SaveLoad.rMainWpName);
            // Dungeon, arena and boss progress also report equipped suits and the Season2
            // department info; plain level progress does not.
            sendSuitUse(state, "Dungeon_" + level);
            sendS2DeptInfo();
        }
        public static void sendProgressArena(this string level, GAProgressionStatus state)
        {
            FENNERA.FENNERA.Statist.GameAnalytic.NewProgressionEvent(state, "Arena", level, Game_SaveLoad.rMainWpName);
            sendSuitUse(state, "Arena_" + level);
            sendS2DeptInfo();
        }
        public static void sendProgressBoss(this string level, GAProgressionStatus state)
        {
            FENNERA.FENNERA.Statist.GameAnalytic.NewProgressionEvent(state, "Boss", level, Game_SaveLoad.rMainWpName);
            sendSuitUse(state, "Boss_" + level);
            sendS2DeptInfo();
        }
        public static void sendS2DeptInfo()
        {
            Season2.Season2Dao.SendGADeptsInfo();

        }
        /// <summary>
        /// Only Complete and Fail progress states send a suit event; other states return early.
        /// </summary>
        public static void sendSuitUse(GAProgressionStatus state, string level)
        {
            // Complete keeps this default success key, Fail switches it, and any other state
            // leaves before anything is sent.
            string key = "suitUse_Success";
            switch (state)
            {
                case GAProgressionStatus.Complete:
                    {
                        break;
                    }
                case GAProgressionStatus.Fail:
                    {
                        key = "suitUse_Fail";
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
            // Nothing is sent when the suit string is empty.
            string equips = Check.getEquipSuitsStr();
            if (equips.isNotNull())
            {
                sendGa("game", key, equips, level);
            }
        }
        public static event System.Action onSendGAPlayerInfosEvent;
        public static void sendGAPlayerInfos()
        {
            // Player loadout data is sent only from reached level 120 onward.
            if (Game_SaveLoad.rwReachLevel < 120)
            {
                return;
            }
            // Each non-empty equip string sends its id, then its runes, random props, rebuild
            // props and legend prop, each as its own ItemUsage event.
            foreach (string equipStr in Game_SaveLoad.rEquips)
            {
                if (equipStr.isNotNull())
                {
                    string[] data = equipStr.toItemData();
                    sendGa("game", "ItemUsage", "Equip", data[0]);
                    Game_ItemEquip_Save equipData = Game_ItemEquip_Save.loadStr(data[1]);
                    foreach (string rune in equipData._rune)
                    {
                        if (!rune.isNull())
                        {
                            // A rune string holds its id before the first '+'.
                            string runeId = rune.Split('+')[0];
                            sendGa("game", "ItemUsage", "Rune", runeId);
                        }
                    }
                    var props = equipData.getRandProps();
                    if (props != null)
                    {
                        string propId = "";
                        foreach (var prop in props)
                        {
                            // The prop id is entry 0 of each random prop, or an empty string when
                            // that entry is missing.
                            propId = prop.getVal<string>(0, "");
                            sendGa("game", "ItemUsage", "randProp", propId);
                        }
                    }
                    string[] rebuildProps = equipData.rRebuildProps;
                    if (rebuildProps != null)
                    {
                        foreach (var rebuildProp in rebuildProps)
                        {
                            sendGa("game", "ItemUsage", "rebuildProp", rebuildProp);
                        }
                    }
                    if (equipData.rRandPropLegend.isNotNull())
                    {
                        sendGa("game", "ItemUsage", "LegendProp", equipData.rRandPropLegend);
                    }
                }
            }
            // Perks are reported by their keys only.
            Hashtable perks = Game_SaveLoad.getPerks(false);
            if (perks != null)
            {
                foreach (System.Collections.DictionaryEntry perk in perks)
                {
                    sendGa("game", "ItemUsage", "Perk", perk.Key.ToString());
                }
            }
            // Listeners run after all the built-in reports, so they can add their own.
            onSendGAPlayerInfosEvent?.Invoke();
        }

        public static void sendGaBusiness(this ReceiptContents_GP content)
        {
            // The business event takes currency and amount as the receipt gives them. The price
            // math below uses Purchaser's prices looked up by item id.
            FENNERA.FENNERA.Statist.GameAnalytic.NewBusinessEvent(content.currency,
                                                    content.amount,
                                                    content.itemType,
                                                    content.itemId,
                                                    content.cartType);
            // CN, CN2 and TapTap versions report the local price, other versions the USD price;
            // VIP level always grows by the USD price.
            float priceOfCurrency = 0f;
            float priceOfUSD = Purchaser.Instance.getPriceOfUSD(content.itemId);
            if (Vals.Inst._versionType._curVersion == versionType.CN_Lorrofen ||
                Vals.Inst._versionType._curVersion == versionType.CN_Other ||
                Vals.Inst._versionType._curVersion == versionType.CN_TapTap)
            {
                priceOfCurrency = Purchaser.Instance.getPriceOfLocallied(content.itemId);
            }
            else
            {
                priceOfCurrency = priceOfUSD;
            }

            Game_SaveLoad.rwVipLv += priceOfUSD;
            // The activity total gets the USD price rounded up, so 4.99 adds 5.
            Vals_GameActivity.Inst.AddAccumulateIap(CommonCode.Ex.ceil(priceOfUSD));

            // The IAP event is labelled with the next endless level, so a record of 40 sends
            // Levels 41.
            sendGa("IAP", priceOfCurrency, "Levels", (Game_SaveLoad.rwEndlessRecordLevel + 1).ToString());
            // The Adjust event gets the transaction id Purchaser reads from the receipt, together
            // with the reported price.
            SingletonUnity<ExVersionFunManager>.Instance.SendAdjustIAPEvent(Purchaser.Instance.GetTransactionId(content.receipt),
                                    content.currency, priceOfCurrency);
            Ex_DataNetOp.SendGameLog(LogTag.Action, "内购", "完成:" + content.itemId, LogScene.IAP, LogSourceType.None, null, true);

            // Purchase listeners get the item id last, after every report and VIP update.
            OnBuyItem?.Invoke(content.itemId);
        }

        public static System.Action<string> OnBuyItem;
        public static void sendGaSourceEvt(this GA_source currency, GAResourceFlowType type, float amount, GA_itemType itemType, string itemId)
        {
            // A sink with a zero or negative amount is treated as tampering: it is reported,
            // logged and the account banned, then the resource event is still sent.
            if (type == GAResourceFlowType.Sink)
            {
                if (amount <= 0)
                {
                    // Any exception in these reports is swallowed, so a failing step does not stop
                    // the resource event below.
                    try
                    {
                        // The message joins role id, the negated amount, server name and item
                        // type; an amount of -5 puts 5 in the second place.
                        string msg = string.Format("{0}_{1}_{2}_{3}", Game_SaveLoad.rwRoleId, -amount, Ex_DataNetOp.getServerName(), itemType);
                        // The report text is cut to 64 characters.
                        if (msg.Length > 64)
                        {
                            //总长度不能大于64个字符，超过64个字符的话自动截取
                            msg = msg.Substring(0, 64);
                        }
                        sendGa("cheat", "gems", "SinkData", msg);
                        Ex_DataNetOp.SendGameLog(LogTag.Data, "资源消耗修改", $"{itemType}:{amount}", LogScene.cheatCheck);
                        Ex_DataNetOp.banAccount($"{itemType}:{amount}");
                    }
                    catch { }
                }
            }
            // Enum values are sent by name. Every call reaches this line, whatever the check above
            // did.
            FENNERA.FENNERA.Statist.GameAnalytic.NewResourceEvent(type, currency.ToString(),
                amount, itemType.ToString(), itemId);
        }
        /// <summary>
        /// Levels at which the activity event may fire.
        /// </summary>
        static int[] checkLevels = new int[] { 90, 120, 160, 200 };
        public static void sendActivity(this int level)
        {
            // Level 199 is counted as 200, so reaching either one triggers the 200 check.
            if (level == 199)
            {
                level = 200;
            }
            if (!checkLevels.contains(level))
            {
                return;
            }
            // The start and end dates are stored as (year, month, day) in x, y and z.
            Vector3Int st = Vals.Inst._actStartTime;
            Vector3Int et = Vals.Inst._actEndTime;

            DateTime startTime, endTime;
            // The dates are built from year 1 by adding year minus 1, month minus 1 and day minus
            // 1; the end date adds a full day, so the end day is included.
            startTime = new DateTime();
            startTime = startTime.AddYears(st.x - 1);
            startTime = startTime.AddMonths(st.y - 1);
            startTime = startTime.AddDays(st.z - 1);

            endTime = new DateTime();
            endTime = endTime.AddYears(et.x - 1);
            endTime = endTime.AddMonths(et.y - 1);
            endTime = endTime.AddDays(et.z);

            // Both bounds are strict, so a moment at exactly midnight on the start day does not
            // count.
            if (Game_SaveLoad.rDateNow.CompareTo(startTime) > 0 && Game_SaveLoad.rDateNow.CompareTo(endTime) < 0)
            {
                sendGa("Activity", "2020_Act51", $"{Game_SaveLoad.rwRoleId}_{level}_{Ex_DataNetOp.getServerName()}");
            }
        }
        public static float getFxScale(this eRoleBodyMass mass)
        {
            // Indexed by the body-mass enum value; a missing entry gives 1.
            return Vals.Inst._fxScaleCfg.getVal<float>((int)mass, 1);
        }
        public static float getBuffScale(this eRoleBodyMass mass)
        {
            return Vals.Inst._buffScaleCfg.getVal<float>((int)mass, 1);
        }
        public static UnityEngine.GameObject instFx(this UnityEngine.GameObject pfb, UnityEngine.Vector3 pos, float scale = 1f, Transform parent = null)
        {
            // Even with a parent, Instantiate takes pos as a world position.
            GameObject fx = UnityEngine.Object.Instantiate(pfb, pos, Quaternion.identity, parent);
            // A zero position with a parent means the effect should sit at the parent's origin, so
            // it is set in local space.
            if (pos == UnityEngine.Vector3.zero && parent)
                fx.transform.localPosition = pos;
            // The scale is local, so a scaled parent scales the effect further.
            fx.transform.localScale = new Vector3(scale, scale, scale);
            return fx;
        }
        /// <summary>
        /// The pooled version sets pos as a local position when a parent is given, so pos is world
        /// space only without one.
        /// </summary>
        public static UnityEngine.GameObject instFx(this CommonCode.RefGameObject pfb, UnityEngine.Vector3 pos, float scale = 1f, Transform parent = null)
        {
            if (pfb == null || pfb.loaded == null)
            {
                return null;
            }
            // The pooled effect is created at pos as its starting position.
            GameObject fx = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(pfb, pos);
            if (parent)
            {
                // SetParent keeps the world position by default, and the next line then overwrites
                // it with pos in local space.
                fx.transform.SetParent(parent);
                fx.transform.localPosition = pos;
            }
            fx.transform.localScale = new Vector3(scale, scale, scale);
            return fx;
        }
        public static Game_Fx instFxHit(this UnityEngine.GameObject pfb, Game_Role hitOne, Game_Role caster = null, Transform parent = null
        )
        {
            if (pfb == null || hitOne == null)
            {
                return null;
            }
            // Spawned at the hit position of the struck role with identity rotation.
            var hit = UnityEngine.Object.Instantiate(pfb,
                    hitOne.rHitPos, UnityEngine.Quaternion.identity,
                    parent).GetComponent<Game_Fx>();
            if (hit != null)
            {
                // The scale depends on both roles, and the caster may be null.
                hit.setScale(caster, hitOne);
                if (caster != null)
                {
                    // The effect faces the caster's direction; without a caster it keeps the
                    // identity rotation.
                    hit.setDir(caster.rwDir);
                }
            }
            return hit;
        }
        public static Game_Fx instFxHit(this CommonCode.RefGameObject pfb, Game_Role hitOne, Game_Role caster = null, Transform parent = null
        )
        {
            if (pfb == null || pfb.loaded == null || hitOne == null)
            {
                return null;
            }
            // The pooled hit effect takes no parent; the parent argument is not used in this
            // overload.
            var hit = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(pfb, hitOne.rHitPos).GetComponent<Game_Fx>();
            if (hit != null)
            {
                hit.setScale(caster, hitOne);
                if (caster != null)
                {
                    hit.setDir(caster.rwDir);
                }
            }
            return hit;
        }
        public static Game_Fx instFxAOE(this UnityEngine.GameObject pfb, float radius,
            UnityEngine.Vector3 pos, Transform parent = null)
        {
            if (pfb == null)
            {
                return null;
            }
            var aoe = UnityEngine.Object.Instantiate(pfb,
                      pos, UnityEngine.Quaternion.identity,
                      parent).GetComponent<Game_Fx>();
            if (aoe != null)
            {
                // For area effects only the radius drives the scale; no role is passed.
                aoe.setScale(null, null, radius);
            }
            return aoe;
        }
        public static Game_Fx instFxNormal(this CommonCode.RefGameObject pfb, Game_Role caster, Game_RoleSkill skill,
            UnityEngine.Vector3 pos, Transform parent = null)
        {
            // skill.getRepFx may swap in a different effect, and the swapped one's loaded prefab
            // is what gets created.
            if (pfb.loaded == null)
            {
                return null;
            }
            // Rotation is identity and parent goes to Instantiate, so pos is taken as a world
            // position.
            var fx = UnityEngine.Object.Instantiate(skill.getRepFx(pfb).loaded,
                          pos, UnityEngine.Quaternion.identity,
                          parent).GetComponent<Game_Fx>();
            if (fx != null)
            {
                // Scaled by the caster only.
                fx.setScale(caster);
            }
            return fx;
        }
        public static void instFxMonEnter(this UnityEngine.Vector3 pos)
        {
            // The entry effect comes from the pool and is not returned to the caller.
            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(Vals.Inst._fxMonEnter, pos);
        }
        public static void aoeScale(this Transform trans, Game_RoleSkill skill)
        {
            // Only skills whose allowed rune types include aoe are rescaled; other skills leave
            // the transform as it is.
            if (skill != null && skill.rRuneTypeAllowed.Contains("aoe"))
            {
                float scale = Ex.getScaleBaseRadius(skill);
                trans.localScale = new Vector3(scale, scale, scale);
            }
        }
        /// <summary>
        /// Levels are set before skills are created, so the skills can use the new level.
        /// </summary>
        public static Game_Role instMon(this UnityEngine.GameObject pfb, UnityEngine.Vector3 pos, int lv, int qua, float exPower, eRoleDropType dropType)
        {
                GameObject newPfb = UnityEngine.Object.Instantiate(
                    pfb, pos,UnityEngine.Quaternion.identity);
                // The "(Clone)" suffix Unity adds is replaced with the prefab name.
                newPfb.name = pfb.name;
                Game_Role mon = newPfb.GetComponent<Game_Role>();
                mon.setLv(lv, qua, exPower, 0);
                mon.initSkills();
                mon.rwDropTpye = dropType;
                mon.changeAni("");
                // The entry effect plays at the monster's own position, which equals pos here.
                instFxMonEnter(mon.rTrans.position);
                return mon;
        }
        public static void dropItemAtPos(this UnityEngine.Vector3 pos, string id, int itemLv = 1, eItemQuality itemQua = eItemQuality.normal)
        {
            // The prefab is loaded from pfb/item/ plus the id, and an unknown id drops nothing.
            UnityEngine.GameObject itemPfb = ResLoader.Load<UnityEngine.GameObject>("pfb/item/" + id);
            if (itemPfb == null)
            {
                return;
            }
            bool isLegend = false;
            Game_Item item = itemPfb.GetComponent<Game_Item>();
            if (item.rType == eItemType.equip)
            {
                // The equipment level is raised by the global addDropLv value, truncated to int.
                // For example, level 10 with addDropLv 2.7 gives level 12.
                string str = Game_ItemEquip.genNewEquip(itemPfb.name,
                    itemLv + (int)Game_GlbRtData.rGlbRtData("addDropLv"), itemQua, (item as Game_ItemEquip).rSubType, null, null, false, 0, false, true);
                // The new equip string is parsed back to see whether it rolled a legend prop,
                // which is passed to the drop icon.
                isLegend = Game_ItemEquip_Save.loadStr(str.toItemData()[1]).rRandPropLegend.isNotNull();
                // The item goes into the save here; dropItemIcon only receives the item, position
                // and quality for display.
                Game_SaveLoad.addItem(str, 1);
            }
            else if (item.rType == eItemType.rune)
            {
                Game_SaveLoad.addItem(Game_ItemRune.genNewRune(itemPfb.name, itemLv), 1);
            }
            else
            {
                Game_SaveLoad.addItem(itemPfb.name, 1);
            }
            Game_Event.dropItemIcon(item, pos, itemQua, false, 1f, true, isLegend);
        }
        public static void addDungeonShard(float dropRate)
        {
            if (!Check.isDungeonUnlocked()) return;

            // The drop happens when the draw is at most dropRate, so 0.3 gives a 30% chance and 1
            // always passes.
            if (UnityEngine.Random.Range(0f,1f) > dropRate) return;
            int dungeonClearCount = Vals.Inst.getDungeonClearCount();
            // The shard drop table is indexed by the number of dungeon clears.
            KeyValI[] shardList = Vals.Inst._cfgShardDrops[dungeonClearCount]._shardDrop;
            var shard = Vals.Inst.randDungeonShard(shardList);
            
            // Only the shard id is stored.
            Game_SaveLoad.addDungeonShard(shard._id);
        }
        /// <summary>
        /// Moves items from both temporary packs into the backpack while space allows; equipment,
        /// runes and smelt items use their group's free slots, other items are always added.
        /// </summary>
        public static void collectTempItems()
        {
            var groupSlotLeft = new Dictionary<ItemGroup, int>();
            int totalNum = 0;
            var checkGroup = new Action<ItemGroup>(group =>
            {
                // Negative slot counts are raised to 0, so a full group cannot reduce the total.
                int slotLeft = Bp_dataHelper.GetBackPackSlotLeft(group).max(0);
                groupSlotLeft.Add(group, slotLeft);
                totalNum += slotLeft;
                CommonCode.Ex.log($"背包剩余空间： {group.ToString()} = {slotLeft}");
            });
            var checkNum = new Action(()
            =>
            {
                totalNum = 0;
                groupSlotLeft.Clear();
                checkGroup(ItemGroup.Equip);
                checkGroup(ItemGroup.Rune);
                checkGroup(ItemGroup.Smelt);
                checkGroup(ItemGroup.Other);
            });
            // The counts are read again whenever a group fills up, since adding items can change
            // the free space reported for other groups.
            checkNum();
            // ori keeps the starting total, so the end check can tell whether any slot was used.
            int ori = totalNum;
            var checkItems = new Action<Hashtable>(tempItems
                =>
            {
                if (tempItems.Count < 1)
                {
                    return;
                }
                // Keys are copied first because items are removed from the table while it is being
                // walked.
                string[] keys = new string[tempItems.Keys.Count];
                tempItems.Keys.CopyTo(keys, 0);
                foreach (var itemKey in keys)
                {
                    // Once no slot is left in any group, the walk stops, and ungrouped items are
                    // left behind too.
                    if (totalNum < 1)
                    {
                        break;
                    }
                    var group = Bp_dataHelper.getItemGroup(itemKey);
                    // Groups whose enum values lie between Equip and Smelt use slots, so the enum
                    // order decides which groups fall in that range.
                    if (group >= ItemGroup.Equip && group <= ItemGroup.Smelt)
                    {
                        if (groupSlotLeft[group] >= 1)
                        {
                            groupSlotLeft[group]--;
                            totalNum--;
                            // The whole stack under one key is added and uses only one slot.
                            Game_SaveLoad.addItem(itemKey, (int)tempItems[itemKey]);
                            tempItems.Remove(itemKey);
                            if (groupSlotLeft[group] < 1)
                            {
                                checkNum();
                            }
                        }
                        // An item whose group is full stays in the temporary pack.
                        continue;
                    }
                    Game_SaveLoad.addItem(itemKey, (int)tempItems[itemKey]);
                    tempItems.Remove(itemKey);
                }
            });
            // The pack under key "2" is emptied first, then the other pack.
            checkItems(Game_SaveLoad.getTempItems("2"));
            checkItems(Game_SaveLoad.getTempItems(""));
            // One save covers both packs and all the added items.
            Game_SaveLoad.save();
            // If no slot was used, a tip says nothing was collected, even if ungrouped items were
            // added.
            if (ori == totalNum)
            {
                CommonCode.Ex.local("ui_tempPack_noItemCollected").showTip(UnityEngine.Color.yellow);
            }

        }
        /// <summary>
        /// Returns 0 when gold is enough, otherwise the gems needed at 10 gold per gem, rounded up;
        /// 25 gold short gives (25-1)/10+1 = 3.
        /// </summary>
        public static int isGoldEnough(this int costGold)
        {
            if (Game_SaveLoad.rwGold < costGold)
            {
                return (costGold - Game_SaveLoad.rwGold - 1) / 10 + 1;
            }
            return 0;
        }
        public static int isGoldEnough(this CodeStage.AntiCheat.ObscuredTypes.ObscuredInt costGold)
        {
            // Obscured and DInt costs are converted to int and follow the same rule.
            return isGoldEnough((int)(costGold));
        }
        public static int isGoldEnough(this DInt costGold)
        {
            return isGoldEnough((int)(costGold));
        }
        public static void unLockPack(System.Action onOk, ItemGroup group = ItemGroup.None)
        {
            var onGoldSucc = new Action(()
            =>
            {
                // On the gold path a gold-bought row is added for the group, the top bar is
                // refreshed and onOk runs before the save.
                Game_SaveLoad.addBpGoldRow(group, 1);
                Ui_TopNavBar.Inst.showGemGold();
                if (onOk != null)
                {
                    onOk();
                }
                Game_SaveLoad.save();
            });
            // Both prices are read before any box opens, and the gold price decides which path is
            // offered.
            int goldCost = Bp_dataHelper.GetNextGoldSlotUnlockCost(group);
            int gemCost = Bp_dataHelper.GetNextGemSlotUnlockCost(group);
            // A gold price above 99 is offered first; a gem price is offered only when the gold
            // one is not, and only if above 9.
            if (goldCost > 99)
            {
                string confirmMsg
                    = string.Format(CommonCode.Ex.local("ui_msgBox_msg_packExConfirm"), goldCost);
                "ui_msgBox_title_packExpand".popMsgBox(confirmMsg, "ok", false
                    , () => {
                        // Gold is checked again when the box is confirmed, since it may have
                        // changed while the box was open.
                        int needGem
                        = isGoldEnough(goldCost);
                        if (needGem == 0)
                        {
                            Game_SaveLoad.rwGold -= goldCost;
                            onGoldSucc();

                        }
                        else
                        {
                            string msg
                                = string.Format(CommonCode.Ex.local("ui_msgBox_msg_lackGold"), needGem);
                            "ui_msgBox_title_packExpand".popMsgBox(msg, "ok", false
                                , () => {
                                    // Paying the shortfall in gems sets gold to 0, because all of
                                    // it goes toward the price.
                                    if (needGem > Game_SaveLoad.rwGem)
                                    {
                                        "ui_msgBox_title_packExpand".popMsgBox("ui_msgBox_msg_lackGem"
                                            , "ok", false
                                                , () => {
                                                    // Before the shop opens at page 1, the shared
                                                    // interrupt handler runs; the lack-gem boxes below
                                                    // do the same.
                                                    Ui_Generic._opOnInterrupt?.Invoke();
                                                    Glb<Ui_Battle>.Inst.ui_btnShop(1);
                                                });
                                    }
                                    else
                                    {
                                        Game_SaveLoad.rwGold = 0;
                                        Game_SaveLoad.rwGem -= needGem;
                                        onGoldSucc();
                                        // The sink event reports the gems spent, not the gold.
                                        GA_source.gems.sendGaSourceEvt(GAResourceFlowType.Sink,
                                            needGem, GA_itemType.unlockPack, "equippack_gold");
                                    }
                                }, null);
                        }


                    });
            }
            else if (gemCost > 9)
            {
                string confirmMsg
                    = string.Format(CommonCode.Ex.local("ui_msgBox_msg_packExConfirmGem"), gemCost);
                "ui_msgBox_title_packExpand".popMsgBox(confirmMsg, "ok", false
                    , () => {
                        // The gem price is compared when the box is confirmed, not before it
                        // opens.
                        if (gemCost > Game_SaveLoad.rwGem)
                        {
                            "ui_msgBox_title_packExpand".popMsgBox("ui_msgBox_msg_lackGem"
                                   , "ok", false
                                       , () => {
                                           Ui_Generic._opOnInterrupt?.Invoke();
                                           Glb<Ui_Battle>.Inst.ui_btnShop(1);
                                       });
                        }
                        else
                        {
                            Game_SaveLoad.rwGem -= gemCost;
                            // The gem path adds a gem-bought row, which is kept apart from
                            // gold-bought rows.
                            Game_SaveLoad.addBpGemRow(group, 1);
                            Ui_TopNavBar.Inst.showGemGold();
                            if (onOk != null)
                            {
                                onOk();
                            }
                            Game_SaveLoad.save();
                            GA_source.gems.sendGaSourceEvt(GAResourceFlowType.Sink
                                , gemCost, GA_itemType.unlockPack, "equippack_gem");
                        }
                    });

            }

        }
        public static void purchaseLootTime(System.Action onOk = null)
        {
            // Free uses come first, cost nothing and show no confirm box.
            if (Game_SaveLoad.rwLootTimeFreeTimes > 0)
            {
                Game_SaveLoad.rwLootTimeFreeTimes--;
                if (onOk != null)
                {
                    onOk();
                }
                Game_SaveLoad.save();
            }
            else
            {
                int costIndex = Game_SaveLoad.rwLootTimeGemPurchase;
                // The gem price rises with each purchase and stays at the last entry once the
                // table runs out.
                costIndex = Mathf.Min(costIndex, Vals.Inst._exVals._lootTimeGemCost_Sct.Length - 1);
                var cost = Vals.Inst._exVals._lootTimeGemCost_Sct[costIndex];
                string confirmMsg
                    = string.Format(CommonCode.Ex.local("ui_msgBox_msg_getLootTimeConfirmGem"), cost);
                "ui_msgBox_title_getLootTime".popMsgBox(confirmMsg, "ok", false
                , () => {
                    // Gems are compared on confirm, after the price was shown.
                    if (cost > Game_SaveLoad.rwGem)
                    {
                        "ui_msgBox_title_getLootTime".popMsgBox("ui_msgBox_msg_lackGem"
                               , "ok", false
                                   , () => {
                                       Ui_Generic._opOnInterrupt?.Invoke();
                                       Glb<Ui_Battle>.Inst.ui_btnShop(1);
                                   });
                    }
                    else
                    {
                        Game_SaveLoad.rwGem -= cost;
                        // Only a paid use moves the price index forward.
                        Game_SaveLoad.rwLootTimeGemPurchase++;
                        Ui_TopNavBar.Inst.showGemGold();
                        if (onOk != null)
                        {
                            onOk();
                        }
                        Game_SaveLoad.save();
                        GA_source.gems.sendGaSourceEvt(GAResourceFlowType.Sink
                            , cost, GA_itemType.lootTime, "lootTime_gem");
                    }
                });
            }
        }

        public static void purchaseDungeonShard(buyShardCfg_Sct cfg, System.Action onOk = null, System.Action onOpenShop = null)
        {
            System.Action onGoldSucc = () => {
                Game_SaveLoad.rwBuyShardGoldTimes++;
                Ui_TopNavBar.Inst.showGemGold();
                if (onOk != null)
                {
                    onOk();
                }
                Game_SaveLoad.save();
            };

            // The gold prices are used first, one per purchase; after those the gem prices apply
            // and stay at the last entry.
            if (Game_SaveLoad.rwBuyShardGoldTimes < cfg._buyShardGoldCost.Length)
            {
                // rwBuyShardGoldTimes both indexes the gold price list and counts gold purchases.
                var cost = cfg._buyShardGoldCost[Game_SaveLoad.rwBuyShardGoldTimes];

                WelfareActivity_Data buffData = CommonCode.Ex.find(Vals_GameActivity.Inst.rWelfareActivityCfg._data, (WelfareActivity_Data val) => val.rType == eWelfareActivityType.buyS6HoleGoldDerate);
                if (Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity && buffData != null)
                {
                    // The welfare discount is a percentage; a _count of 20 makes a price of 100
                    // cost 80.
                    cost = (int)(cost * (100f - buffData._count) / 100f);
                }
                // rwGoldOffset is gold that must stay unspent; it is added to the price when
                // checking funds, and a gem payment leaves gold at that amount.
                int needGem = isGoldEnough(cost + Game_SaveLoad.rwGoldOffset);
                if (needGem == 0)
                {
                    // Only the discounted cost is taken, so at least rwGoldOffset gold remains.
                    Game_SaveLoad.rwGold -= cost;
                    onGoldSucc();
                }
                else
                {
                    // A box appears only when gold falls short; enough gold pays at once without
                    // asking.
                    string msg = string.Format(CommonCode.Ex.local("ui_msgBox_msg_lackGold"), needGem);

                    "ui_btn_buyShard".popMsgBox(msg, "ok", false, () => {
                        if (needGem > Game_SaveLoad.rwGem)
                        {
                            "ui_btn_buyShard".popMsgBox("ui_msgBox_msg_lackGem",
                                "ok", false,
                                () => {
                                    Ui_Generic._opOnInterrupt?.Invoke();
                                    // onOpenShop lets the caller react before the shop opens.
                                    onOpenShop?.Invoke();
                                    Glb<Ui_Battle>.Inst.ui_btnShop(1);
                                });
                        }
                        else
                        {
                            // Example: gold 50, offset 20 and cost 100 need 120, which is 70
                            // short, so (70-1)/10+1 = 7 gems are charged and gold ends at 20.
                            Game_SaveLoad.rwGold = Game_SaveLoad.rwGoldOffset;
                            Game_SaveLoad.rwGem -= needGem;
                            onGoldSucc();
                            GA_source.gems.sendGaSourceEvt(GAResourceFlowType.Sink
                                , needGem, GA_itemType.buyShard, "buyShard_gold");
                        }
                    });
                }
            }
            else
            {
                int costIndex = Game_SaveLoad.rwBuyShardGemTimes;
                costIndex = Mathf.Min(costIndex, cfg._buyShardGemCost.Length - 1);
                var cost = cfg._buyShardGemCost[costIndex];
                // The gem path has no confirm box and charges at once when gems are enough.
                if (cost > Game_SaveLoad.rwGem)
                {
                    "ui_msgBox_title_getLootTime".popMsgBox("ui_msgBox_msg_lackGem"
                           , "ok", false
                               , () => {
                                   Ui_Generic._opOnInterrupt?.Invoke();
                                   Glb<Ui_Battle>.Inst.ui_btnShop(1);
                               });
                }
                else
                {
                    Game_SaveLoad.rwGem -= cost;
                    Game_SaveLoad.rwBuyShardGemTimes++;
                    Ui_TopNavBar.Inst.showGemGold();
                    if (onOk != null)
                    {
                        onOk();
                    }
                    Game_SaveLoad.save();
                    GA_source.gems.sendGaSourceEvt(GAResourceFlowType.Sink
                        , cost, GA_itemType.buyShard, "buyShard_gem");
                }
            }
        }

        public static void goldPurchase(this int cost, string confirmMsg, System.Action onOk)
        {
            System.Action onGoldSucc = () => {
                if (Glb<Ui_TopNavBar>.hasInst)
                    Ui_TopNavBar.Inst.showGemGold();
                if (onOk != null)
                {
                    onOk();
                }
                Game_SaveLoad.save();
            };
            // confirmMsg is a localisation key, formatted with the cost.
            confirmMsg = string.Format(CommonCode.Ex.local(confirmMsg), cost);

            "ui_msgBox_title_goldPurchase".popMsgBox(confirmMsg, "ok", false, () => {
                int needGem = isGoldEnough(cost);
                if (needGem == 0)
                {
                    Game_SaveLoad.rwGold -= cost;
                    onGoldSucc();
                }
                else
                {
                    string msg = string.Format(CommonCode.Ex.local("ui_msgBox_msg_lackGold"), needGem);

                    "ui_msgBox_title_goldPurchase".popMsgBox(msg, "ok", false, () => {
                        if (needGem > Game_SaveLoad.rwGem)
                        {
                            "ui_msgBox_title_goldPurchase".popMsgBox("ui_msgBox_msg_lackGem"
                                   , "ok", false
                                       , () => {
                                           Ui_Generic._opOnInterrupt?.Invoke();
                                           Glb<Ui_Battle>.Inst.ui_btnShop(1);
                                       });
                        }
                        else
                        {
                            // Gold is set to 0 because all of it counts toward the price, and gems
                            // cover the rest.
                            Game_SaveLoad.rwGold = 0;
                            Game_SaveLoad.rwGem -= needGem;
                            onGoldSucc();
                            // Reported under the unknown item type with a fixed id.
                            GA_source.gems.sendGaSourceEvt(GAResourceFlowType.Sink
                                , needGem, GA_itemType.unknown, "goldPurchase");
                        }
                    }, null);
                }
            }, null);
        }

        public static void goldPurchase(this CodeStage.AntiCheat.ObscuredTypes.ObscuredInt cost
            , System.Action onOk, GA_itemType itemType, string gaItemID, bool showGoldGem = false)
        {
            System.Action onGoldSucc = () => {
                if (Glb<Ui_TopNavBar>.hasInst)
                    Ui_TopNavBar.Inst.showGemGold();

                if (onOk != null)
                {
                    onOk();
                }
                Game_SaveLoad.save();

            };
            // This overload charges gold at once when it is enough; the box appears only when gems
            // are needed to cover the shortfall.
            int needGem = isGoldEnough(cost);
            if (needGem == 0)
            {
                Game_SaveLoad.rwGold -= cost;
                onGoldSucc();
            }
            else
            {
                // showGoldGem is passed through to the message box along with layout arguments.
                string msg = string.Format(CommonCode.Ex.local("ui_msgBox_msg_lackGold"), needGem);
                "ui_msgBox_title_goldPurchase".popMsgBox(msg, "ok", false, () => {
                    if (needGem > Game_SaveLoad.rwGem)
                    {
                        "ui_msgBox_title_goldPurchase".popMsgBox("ui_msgBox_msg_lackGem"
                               , "ok", false
                                   , () => {
                                       Ui_Generic._opOnInterrupt?.Invoke();
                                       Glb<Ui_Battle>.Inst.ui_btnShop(1);
                                   });
                    }
                    else
                    {
                        // Gems are spent only after a login check passes.
                        Ex_DataNetOp.checkIsLogin(() => {
                            // The charge runs only from the login check's callback, and null is
                            // given as its second argument.
                            Game_SaveLoad.rwGold = 0;
                            Game_SaveLoad.rwGem -= needGem;
                            onGoldSucc();
                            GA_source.gems.sendGaSourceEvt(GAResourceFlowType.Sink
                                , needGem, itemType, gaItemID);
                        }, null);
                    }
                }, null, 0, TextAnchor.UpperLeft, 1, null, showGoldGem);
            }
        }

        public static void gemPurchase(this CodeStage.AntiCheat.ObscuredTypes.ObscuredInt cost
            , string confirmMsg, System.Action onOk, GA_itemType itemType, string gaItemID, string title = "ui_msgBox_title_gemPurchase")
        {
            System.Action onGemSucc = () => {
                if (Glb<Ui_TopNavBar>.hasInst)
                    Ui_TopNavBar.Inst.showGemGold();

                if (onOk != null)
                {
                    onOk();
                }
                // A gem purchase saves with true, unlike the gold paths, which save without
                // arguments.
                Game_SaveLoad.save(true);

            };
            confirmMsg = string.Format(CommonCode.Ex.local(confirmMsg), cost);

            // title is used only for the confirm box; the lack-gem box always uses the gem
            // purchase title.
            title.popMsgBox(confirmMsg, "ok", false, () => {
                if (cost > Game_SaveLoad.rwGem)
                {
                    "ui_msgBox_title_gemPurchase".popMsgBox("ui_msgBox_msg_lackGem"
                           , "ok", false
                               , () => {
                                   Ui_Generic._opOnInterrupt?.Invoke();
                                   Glb<Ui_Battle>.Inst.ui_btnShop(1);
                               });
                }
                else
                {
                    Ex_DataNetOp.checkIsLogin(() => {
                        // Gems are deducted before onGemSucc, which then refreshes the top bar,
                        // runs onOk and saves.
                        Game_SaveLoad.rwGem -= cost;
                        onGemSucc?.Invoke();
                        GA_source.gems.sendGaSourceEvt(GAResourceFlowType.Sink
                            , cost, itemType, gaItemID);
                    }, null);
                }
            }, null);
        }

        /// <summary>
        /// Without a confirm box or save, the caller must save after onOk.
        /// </summary>
        public static void gemPurchase(this int cost, System.Action onOk)
        {
            if (cost > Game_SaveLoad.rwGem)
            {
                "ui_msgBox_title_gemPurchase".popMsgBox("ui_msgBox_msg_lackGem"
                       , "ok", false
                           , () => {
                               Ui_Generic._opOnInterrupt?.Invoke();
                               Glb<Ui_Battle>.Inst.ui_btnShop(1);
                           });
            }
            else
            {
                // Gems are deducted and onOk runs at once, with no confirmation.
                Game_SaveLoad.rwGem -= cost;
                onOk?.Invoke();
                GA_source.gems.sendGaSourceEvt(GAResourceFlowType.Sink
                    , cost, GA_itemType.unknown, "gemPurchase");
            }
        }

        public static UnityEngine.EventSystems.PointerEventData rwLastEvtData { get; set; }
        public static string getArenaLvName(this int arenaLv)
        {
            // Values 0 to 5 map to rank names, and any other value gives the unknown text.
            switch (arenaLv)
            {
                default:
                    return CommonCode.Ex.local("unknown");
                case 0:
                    return CommonCode.Ex.local("Bronze");
                case 1:
                    return CommonCode.Ex.local("Silver");
                case 2:
                    return CommonCode.Ex.local("Gold");
                case 3:
                    return CommonCode.Ex.local("Platinum");
                case 4:
                    return CommonCode.Ex.local("Diamond");
                case 5:
                    return CommonCode.Ex.local("Master");
            }
        }
        /// <summary>
        /// Tries to move along the x axis only, then along the z axis only, and returns the new
        /// position and the axis used, or null if neither position is free.
        /// </summary>
        public static System.Tuple<UnityEngine.Vector3, UnityEngine.Vector3> moveWithWall(this UnityEngine.Vector3 pos, UnityEngine.Vector3 dir, float moveLen)
        {
            UnityEngine.Vector3 temp = dir;
            // The first try clears z, keeping the x part of dir; the second keeps only z.
            temp.z = 0;
            // Normalize makes each try a unit step of length moveLen; dir (0.6,0,0.8) with moveLen
            // 2 tries (2,0,0) and then (0,0,2). A dir with no x or y part gives a zero step, so
            // the first try tests pos itself.
            temp.Normalize();
            UnityEngine.Vector3 wantPos = pos + temp * moveLen;
            wantPos = wantPos.fitOnTerrain();
            if (wantPos.checkStandPosValid())
            {
                // The second item is the unit direction actually used.
                return new System.Tuple<UnityEngine.Vector3, UnityEngine.Vector3>(wantPos, temp);
            }
            temp = dir;
            temp.x = 0;
            temp.Normalize();
            wantPos = pos + temp * moveLen;
            wantPos = wantPos.fitOnTerrain();
            if (wantPos.checkStandPosValid())
            {
                return new System.Tuple<UnityEngine.Vector3, UnityEngine.Vector3>(wantPos, temp);
            }
            return null;
        }
        public static Game_Role generateSummon(this GameObject pfb, Vector3 pos, Game_Role role, Game_RoleSkill skill)
        {
            GameObject summon = GameObject.Instantiate(pfb, pos, Quaternion.identity);
            // The clone keeps the prefab name.
            summon.name = pfb.name;
            // The summon takes its summoner's layer, so it joins the same team set.
            summon.layer = role.gameObject.layer;
            Game_Role summonRole = summon.GetComponent<Game_Role>();
            summonRole.rwSummoner = role;
            summonRole.rwSummonSkill = skill;
            summonRole.rMisc._roleType = eRoleType.summon;
            summonRole.initSkills();
            summonRole.rwDropTpye = eRoleDropType.none;
            summonRole.rwDir = role.rwDir;
            // notAddKillCount is set, so this summon is not counted as a kill.
            summonRole.notAddKillCount = true;
            // The summon is registered as a cell of its summoner.
            role.addCell(summonRole);
            summonRole.rwInitData.setProp(eRolePropType.aiDis, 1000);
            // A summon created from an item takes that item's level and quality; otherwise it
            // copies its summoner.
            if (skill.rwFromItemData != null)
            {
                Game_ItemEquip_Save equip_Save = Game_ItemEquip_Save.loadStr(skill.rwFromItemData[1]);
                // Only the item's level and quality are applied; exPower and equip power are not
                // passed.
                summonRole.setLv(equip_Save._lv, (int)equip_Save._quality);
            }
            else
            {
                summonRole.setLv(role.rLv, role.rQuality, role.rExPower, role.rEquipPower);
            }
            if (Game_Level.rwInst != null && role == Game_Level.rwInst.rPlayer)
            {
                // Only the player's summons get the ads manager's summon buff.
                Singleton<SG_AdsManager>.Instance.AddSummonBuff(summonRole);
            }
            return summonRole;
        }
        /// <summary>
        /// Any buff of the same resource is removed first, so the mod arrays are always set on a
        /// fresh buff; the arrays are copied so the buff never shares the caller's arrays.
        /// </summary>
        public static Game_RoleBuff initADBuff(this Game_Role role, CommonCode.RefGameObject buffPfb, Game_Role_PropMod[] modData, Game_Role_PropMod[] overlapData, int curOverLap = 0)
        {
            if (role.hasBuff(buffPfb.rResName))
            {
                role.delBuff(buffPfb.rResName);
            }
            // The buff is added with the level's shared buff caster and the given overlap count.
            Game_RoleBuff buff = role.addBuff(buffPfb.loaded, Game_Level.rwInst.rLevelBuffCaster, null, 0, 0f, true, false, curOverLap);
            Game_Role_PropMod[] d = new Game_Role_PropMod[modData.Length];
            modData.CopyTo(d, 0);
            buff.rwModData = d;
            Game_Role_PropMod[] d2 = new Game_Role_PropMod[overlapData.Length];
            overlapData.CopyTo(d2, 0);
            buff.rwOverLapDate = d2;
            // The copied mods are applied first, then the role data is recalculated.
            buff.affect();
            role.reCalRoleData();
            return buff;
        }
        public static void overlapADBuff(this Game_Role role, CommonCode.RefGameObject buffPfb, int exOverLap = 0)
        {
            // Adds the same buff again without removing it, with exOverLap as extra overlap, and
            // leaves the mod arrays untouched.
            role.addBuff(buffPfb.loaded, Game_Level.rwInst.rLevelBuffCaster, null, 0, 0, true, false, exOverLap);
        }
        public static void calculateBuff(this Game_Role summon, Game_Role summoner, Game_RoleSkill skill)
        {
            // Each bonus is read from the skill's run data by its skill prop type.
            float hp = Ex.getProp(skill.rRunData, eRoleSkillPropType.summonHp);
            float atk = Ex.getProp(skill.rRunData, eRoleSkillPropType.summonAtkP);
            float def = Ex.getProp(skill.rRunData, eRoleSkillPropType.summonDefP);
            float move = Ex.getProp(skill.rRunData, eRoleSkillPropType.summonMoveSpd);
            float atkSpeed = Ex.getProp(skill.rRunData, eRoleSkillPropType.atk_spd);
            float castSpeed = Ex.getProp(skill.rRunData, eRoleSkillPropType.cast_spd);
            float fatalRate = Ex.getProp(skill.rRunData, eRoleSkillPropType.fatalRate);
            float fatalPower = Ex.getProp(skill.rRunData, eRoleSkillPropType.fatalPower);
            float hitRate = Ex.getProp(skill.rRunData, eRoleSkillPropType.hitRate);
            float addFireDmgRate = Ex.getProp(skill.rRunData, eRoleSkillPropType.damageFire_x);
            float addIceDmgRate = Ex.getProp(skill.rRunData, eRoleSkillPropType.damageIce_x);
            float addThunderDmgRate = Ex.getProp(skill.rRunData, eRoleSkillPropType.damageThunder_x);
            float addPoisonDmgRate = Ex.getProp(skill.rRunData, eRoleSkillPropType.damagePoison_x);
            float fireResist = Ex.getProp(skill.rRunData, eRoleSkillPropType.ignoreFireResist);
            float iceResist = Ex.getProp(skill.rRunData, eRoleSkillPropType.ignoreIceResist);
            float thunderResist = Ex.getProp(skill.rRunData, eRoleSkillPropType.ignoreThunderResist);
            float poisonResist = Ex.getProp(skill.rRunData, eRoleSkillPropType.ignorePoisonResist);
            float hpRestore = Ex.getProp(skill.rRunData, eRoleSkillPropType.summonHpRestore);
            float exEquipPowerRate = Ex.getProp(skill.rRunData, eRoleSkillPropType.equipPowerUpSummon);
            if (exEquipPowerRate > 0 && skill.rwFromItemData != null)
            {
                // Equipment power is scaled by 100, so 0.35 power becomes 35 points times the
                // rate.
                int exPower = (int)(Game_ItemEquip_Save.loadStr(skill.rwFromItemData[1])._rEquipPower * 100);
                hp += exPower * exEquipPowerRate;
                atk += exPower * exEquipPowerRate;
                def += exPower * exEquipPowerRate;
            }
            // The same local is reused for the atkSpdToGenSummon rate.
            exEquipPowerRate = Game_GlbRtData.rGlbRoleConditionData(summoner, "atkSpdToGenSummon");
            if (exEquipPowerRate > 0)
            {
                float oriAtkSpd = summoner.rwOriginalAtkSpd;
                float atkSpd = Ex.getProp(summoner.getFData(), eRolePropType.atkSpd, summoner);
                // Attack speed gained above the summoner's original adds to the summon; double the
                // base speed at rate 0.5 adds 0.5.
                atkSpeed += (((atkSpd / oriAtkSpd) - 1) * exEquipPowerRate);
            }
            // The buff is added only when some value is positive, so summons with no bonus get no
            // empty buff.
            if (hp > 0.0001f || atk > 0.0001f || def > 0.0001f || move > 0.0001f
                || atkSpeed > 0.0001f || castSpeed > 0.0001f || fatalRate > 0.0001f || fatalPower > 0.0001f
                || hitRate > 0.0001f || addFireDmgRate > 0.0001f || addIceDmgRate > 0.0001f
                || addThunderDmgRate > 0.0001f || addPoisonDmgRate > 0.0001f || fireResist > 0.0001f
                || iceResist > 0.0001f || thunderResist > 0.0001f || poisonResist > 0.0001f || hpRestore > 0.0001f)
            {
                // The buff prefab is loaded from its resource path on every call.
                GameObject buffPfb = ResLoader.Load<GameObject>("pfb/buff/summonPower");
                Game_RoleBuff buff = summon.addBuff(buffPfb, summoner, skill);
                Game_Role_PropMod[] modData = buff.rwModData;
                // Each mod in the prefab's list gets the value for its prop type. atkP and atkM
                // both take atk, defP and defM both take def, and other types keep the prefab's
                // value.
                for (int i = 0; i < modData.Length; i++)
                {
                    switch (modData[i]._prop._type)
                    {
                        case eRolePropType.hp:
                            modData[i]._prop._val = hp;
                            break;
                        case eRolePropType.atkP:
                            modData[i]._prop._val = atk;
                            break;
                        case eRolePropType.atkM:
                            modData[i]._prop._val = atk;
                            break;
                        case eRolePropType.defP:
                            modData[i]._prop._val = def;
                            break;
                        case eRolePropType.defM:
                            modData[i]._prop._val = def;
                            break;
                        case eRolePropType.moveSpd:
                            modData[i]._prop._val = move;
                            break;
                        case eRolePropType.atkSpd:
                            modData[i]._prop._val = atkSpeed;
                            break;
                        case eRolePropType.castSpd:
                            modData[i]._prop._val = castSpeed;
                            break;
                        case eRolePropType.fatalRate:
                            modData[i]._prop._val = fatalRate;
                            break;
                        case eRolePropType.fatalPower:
                            modData[i]._prop._val = fatalPower;
                            break;
                        case eRolePropType.hitRate:
                            modData[i]._prop._val = hitRate;
                            break;
                        case eRolePropType.damageFire_x:
                            modData[i]._prop._val = addFireDmgRate;
                            break;
                        case eRolePropType.damageIce_x:
                            modData[i]._prop._val = addIceDmgRate;
                            break;
                        case eRolePropType.damageThunder_x:
                            modData[i]._prop._val = addThunderDmgRate;
                            break;
                        case eRolePropType.damagePoison_x:
                            modData[i]._prop._val = addPoisonDmgRate;
                            break;
                        case eRolePropType.ignoreFireResist:
                            modData[i]._prop._val = fireResist;
                            break;
                        case eRolePropType.ignoreIceResist:
                            modData[i]._prop._val = iceResist;
                            break;
                        case eRolePropType.ignoreThunderResist:
                            modData[i]._prop._val = thunderResist;
                            break;
                        case eRolePropType.ignorePoisonResist:
                            modData[i]._prop._val = poisonResist;
                            break;
                        case eRolePropType.hpRestore:
                            modData[i]._prop._val = hpRestore;
                            break;
                        default:
                            continue;
                    }
                }
                buff.affect();
                // The summon's data is recalculated after the mods are applied, so its stats
                // include the bonus.
                summon.reCalRoleData(true);
            }
        }
        public static Game_Role generateSpeicalSummon(this GameObject pfb, Vector3 pos, Game_Role role, Game_RoleSkill skill, eRoleType type)
        {
            Game_Role summonRole = generateSummon(pfb, pos, role, skill);
            // The type is overwritten after generateSummon, so skill setup ran while the role was
            // still typed as a plain summon.
            summonRole.rMisc._roleType = type;
            return summonRole;
        }
        public static bool checkProp(this Game_Role checkRole, Game_RoleCheckProp[] checkList)
        {
            foreach (var data in checkList)
            {
                float rtProp = Ex.getProp(checkRole.getFData(), data._rtPropType, checkRole);
                // The base side is multiplied by _baseRate, so rate 0.5 with a base of 200
                // compares against 100.
                float baseProp = Ex.getProp(checkRole.getFData(), data._basePropType, checkRole) * data._baseRate;
                // Every entry must pass: the first failure returns false, an empty list returns
                // true, and an op not listed passes.
                switch (data._checkOp)
                {
                    case eCheckOp.equal:
                        // Equal and not-equal compare floored values, so 3.2 and 3.9 count as
                        // equal.
                        int e = rtProp.floor();
                        int e1 = baseProp.floor();
                        if (e != e1)
                        {
                            return false;
                        }
                        break;
                    case eCheckOp.not_equal:
                        int ne = rtProp.floor();
                        int ne1 = baseProp.floor();
                        if (ne == ne1)
                        {
                            return false;
                        }
                        break;
                    case eCheckOp.over:
                        if (rtProp <= baseProp)
                        {
                            return false;
                        }
                        break;
                    case eCheckOp.over_equal:
                        if (rtProp < baseProp)
                        {
                            return false;
                        }
                        break;
                    case eCheckOp.below:
                        if (rtProp >= baseProp)
                        {
                            return false;
                        }
                        break;
                    case eCheckOp.below_equal:
                        if (rtProp > baseProp)
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// cfg entries are (cumulative chance, min, max); a random draw picks an entry and the
        /// position within it is mapped through genPowerRateFromCfg to a value between min and max.
        /// </summary>
        public static float genEquipPowerFromCfg(this UnityEngine.Vector3[] cfg)
        {
            if (cfg.Length < 1)
            {
                return 0;
            }
            float sum = UnityEngine.Random.Range(0f, 1f);
            float acc = 0;
            foreach (Vector3 item in cfg)
            {
                // A draw of exactly 0 matches no entry and returns 0.
                if (item.x >= sum && sum > 0)
                {
                    // offset is the draw's position inside its band. With bands ending at 0.6 and
                    // 1.0, a draw of 0.8 gives (0.8-0.6)/(1.0-0.6) = 0.5.
                    float offset = (sum - acc) / (item.x - acc);
                    // The band position is reshaped by the global power-rate table before the lerp
                    // between min and max.
                    float temp = Mathf.Lerp(item.y, item.z, genPowerRateFromCfg(offset));
                    // Results within 0.005 of the top are rounded up to the max.
                    if (temp + 0.005f >= item.z)
                    {
                        temp = item.z;
                    }

                    return temp;
                }
                // acc holds the previous band's upper bound.
                acc = item.x;
            }
            // A draw above the last cumulative chance gives 0.
            return 0;
        }

        public static float genPowerRateFromCfg(this float temp)
        {
            var cfgArray = Vals.Inst._exVals._equipPower_Rate;
            if (cfgArray.Length < 1)
            {
                CommonCode.Ex.log("没获取到 _equipPower_Rate", Color.red);
                return 0;
            }
            float acc = 0;
            foreach (Vector3 item in cfgArray)
            {
                // This is the same band walk as genEquipPowerFromCfg, but with no random draw;
                // temp is the position to map.
                if (item.x >= temp)
                {
                    float offset = (temp - acc) / (item.x - acc);
                    float result = Mathf.Lerp(item.y, item.z, offset);
                    // Same 0.005 round-up to the band's max as above.
                    if(result + 0.005f >= item.z)
                    {
                        result = item.z;
                    }
                    return result;
                }
                acc = item.x;
            }
            // A temp above the last band gives 0.
            return 0;
        }

        /// <summary>
        /// Success adds 0.01 power and failure removes 0.01; at or above maxPower the change is 0,
        /// and with the default maxPower of 0 any non-negative power gets 0.
        /// </summary>
        public static float getPowerUpdateResult(this float origPower, float ratePower = 1, float maxPower = 0)
        {
            if (origPower >= maxPower)
                return 0;

            var cfg = Vals.Inst._exVals._equipPower_updateRate;
            float rate = getPowerUpdateRate(origPower);
            CommonCode.Ex.log($"强化概率：{rate} -> {rate * ratePower}", Color.red);
            // ratePower scales the chance, so rate 0.4 with ratePower 1.5 succeeds when the draw
            // is at most 0.6.
            if (UnityEngine.Random.Range(0f, 1f) <= rate * ratePower)
            {
                return 0.01f;
            }
            return -0.01f;
        }
        public static float getPowerUpdateRate(this float origPower)
        {
            var cfg = Vals.Inst._exVals._equipPower_updateRate;
            float temp = 0;
            foreach (Vector3 item in cfg)
            {
                // The first entry whose y is more than the power minus a 0.002 margin gives the
                // rate; past every entry the last rate is used.
                if(origPower - 0.002f < item.y)
                {
                    temp = item.z;
                    break;
                }
            }
            if (temp == 0 && cfg.Length > 0)
            {
                temp = cfg[cfg.Length - 1].z;
            }
            return temp;
        }
        /// <summary>
        /// (600|1|100)(1200|100|80)(1800|80|0)
        /// </summary>
        /// <param name="powStr"></param>
        /// <returns></returns>
        public static Vector3[] phaseEquipPowerCfg(this string powStr)
        {
            // When isNotNull fails, the result is an empty array, never null.
            Vector3[] cfg = new Vector3[0];
            if (powStr.isNotNull())
            {
                // Traced with the sample above: dropping the last character and every '(' leaves
                // 600|1|100)1200|100|80)1800|80|0, and splitting on ')' gives three entries.
                string[] item = powStr.Remove(powStr.Length - 1).Replace("(", "").Split(')');
                Vector3[] result = new Vector3[item.Length];
                for (var i = 0; i < item.Length; i++)
                {
                    string[] itemData = item[i].Split('|');
                    // A missing first field defaults to 1, and missing y and z fields use getVal's
                    // default.
                    float x = itemData.getVal<float>(0, 1), y = itemData.getVal<float>(1), z = itemData.getVal<float>(2);
                    result[i] = new Vector3(x, y, z);
                }
                cfg = result;
            }
            return cfg;
        }
        /// <summary>
        /// 获取item在array中的下标，若item不存在，则返回-1
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static int getArrayId<T>(this T[] array, T item)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Equals(item))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// array 取回随机的num个元素，arrayBan中的元素全部被排除
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <param name="num"></param>
        /// <param name="arrayBan"></param>
        /// <returns></returns>
        public static T[] getRandItems<T>(this T[] array, int num, T[] arrayBan = null)
        {
            int ban = 0;
            List<int> banId = new List<int>();
            if (arrayBan != null)
            {
                int temp = -1;
                foreach (T item in arrayBan)
                {
                    // Banned items that are not in the array, and repeated bans, are ignored, so
                    // ban counts distinct banned slots.
                    temp = getArrayId<T>(array, item);
                    if (temp >= 0 && !banId.Contains(temp))
                    {
                        ban++;
                        banId.Add(temp);
                    }
                }
            }
            int total = array.Length;
            if (total - ban < num)
            {
                CommonCode.Ex.logError(string.Format("总数量减屏蔽数量后小于随机数量{0}-{1}<={2}",total,ban,num));
                // If too few items remain, an error is logged and num is cut to what is left.
                num = total - ban;
            }
            T[] resultArray = new T[num];
            int index = 0;
            for (int i = 0; i < num; i++)
            {
                // The range shrinks by one each round because the chosen slot is added to banId and
                // skipped in later walks.
                int random = UnityEngine.Random.Range(0, total - i - ban);
                // index first moves to the next slot that is not banned, wrapping around the
                // array.
                while (banId.Contains(index %= total))
                {
                    index++;
                }
                // It then steps over random more free slots. With free slots 0, 2 and 3 and random
                // 1, a walk starting at 0 lands on 2.
                while (random > 0)
                {
                    while (banId.Contains((++index) % total))
                    {
                    }
                    random--;
                }
                index = index % total;
                resultArray[i] = array[index];
                banId.Add(index);
                // index then moves to the next free slot for the next round; the Count check ends
                // the loop once every slot is banned.
                do
                {
                    index++;
                } while (banId.Count < total && banId.Contains(index %= total));
                index %= total;
            }
            return resultArray;
        }
        /// <summary>
        /// SingleGetRandItems
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <param name="num"></param>
        /// <param name="arrayBan"></param>
        /// <returns></returns>
        public static T[] getRandItemsSingle<T>(this T[] array, int num, T[] arrayBan = null,bool needSort = false)
        {
            List<T> lis = new List<T>();
            lis.AddRange(array);
            // A null arrayBan is treated as an empty ban list.
            foreach (T item in arrayBan ?? new T[0])
            {
                // Remove drops only the first equal element, so a value banned once removes only
                // one copy.
                lis.Remove(item);
            }
            // Swaps each element with a random one from the whole list; the last index is never
            // picked as i.
            for (var i=0;i< lis.Count - 1;i++)
            {
                int rdm = UnityEngine.Random.Range(0, lis.Count);
                T temp = lis[i];
                lis[i] = lis[rdm];
                lis[rdm] = temp;
            }
            // The first num entries after the shuffle are kept.
            if(lis.Count > num)
            {
                for(var i= lis.Count - 1; i> num - 1; i--)
                {
                    lis.RemoveAt(i);
                }
            }
            if (needSort)
            {
                // Sort uses the default comparer for T.
                lis.Sort();
            }
            return lis.ToArray();
        }
        

        public static T[] copyArray<T>(this T[] array)
        {
            // A shallow copy: the elements themselves are shared.
            T[] retArray = new T[array.Length];
            for (var i = 0; i < array.Length; i++)
            {
                retArray[i] = array[i];
            }
            return retArray;
        }
        /// <summary>
        /// list 随机保留一定数量的元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static List<T> getRandItems<T>(this List<T> list, int num)
        {
            int total = list.Count;
            if (num >= total)
            {
                // When num covers the whole list, the same list comes back untouched. Otherwise
                // the list is changed in place and also returned.
                return list;
            }
            int needRemove = total - num;
            // Example: with 5 items and num 3, needRemove is 2. If nothing is removed at indexes
            // 4, 3 and 2, indexes 1 and 0 are then both removed.
            for (int i = list.Count - 1; i > -1; i--)
            {
                // Walking from the end, an element is removed at random, or always once the
                // remaining elements are exactly the number still to remove.
                if (i + 1 <= needRemove || UnityEngine.Random.Range(0f, 1f) > 0.5f)
                {
                    list.RemoveAt(i);
                    needRemove--;
                }
                if (needRemove == 0)
                {
                    return list;
                }
            }
            return list;
        }
        public static int getOppositeLayer(this Game_Role role)
        {
            // Any layer other than team_0 counts as team 1, so roles on other layers are treated
            // as team 1.
            if (role.gameObject.layer != eLayer.team_0.toInt())
            {
                // The result is a layer bit flag from toFlag; the E variants below return the enum
                // value instead.
                return eLayer.team_0.toFlag();
            }

            return eLayer.team_1.toFlag();
        }
        public static int getSelfLayer(this Game_Role role)
        {
            if (role.gameObject.layer != eLayer.team_0.toInt())
            {
                return eLayer.team_1.toFlag();
            }

            return eLayer.team_0.toFlag();
        }
        public static eLayer getOppositeLayerE(this Game_Role role)
        {
            if (role.gameObject.layer != eLayer.team_0.toInt())
            {
                return eLayer.team_0;
            }

            return eLayer.team_1;
        }
        public static eLayer getSelfLayerE(this Game_Role role)
        {
            if (role.gameObject.layer != eLayer.team_0.toInt())
            {
                return eLayer.team_1;
            }

            return eLayer.team_0;
        }
        public static System.Collections.Generic.HashSet<Game_Role> getSelfTeam(this Game_Role role)
        {
            if (role.gameObject.layer != eLayer.team_0.toInt())
            {
                return GameRolesManager.rTeam_1;
            }

            return GameRolesManager.rTeam_0;
        }
        public static HashSet<Game_Role> getRoleTeam(this Game_Role role, eRoleType type = eRoleType.summon)
        {
            // The team is chosen the same way as in getSelfTeam. The result is a new set holding
            // only the roles that mySummon accepts for this type.
            var originSet = role.gameObject.layer != eLayer.team_0.toInt() ?
                GameRolesManager.rTeam_1 :
                GameRolesManager.rTeam_0;
            var targetSet = new HashSet<Game_Role>();
            foreach (var item in originSet)
            {
                if (!role.mySummon(item, type))
                    continue;
                targetSet.Add(item);
            }
            return targetSet;
        }
        public static System.Collections.Generic.HashSet<Game_Role> getOppositeTeam(this Game_Role role)
        {
            if (role.gameObject.layer != eLayer.team_0.toInt())
            {
                return GameRolesManager.rTeam_0;
            }

            return GameRolesManager.rTeam_1;
        }
        public static void removeNull<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].Equals(null))
                {
                    list.RemoveAt(i);
                }
            }
        }
        public static float calculate(this Game_Role_PropMod mod, Game_Role_Property[] targetData
            , Game_Role_Property[] baseData, float power, Game_Role role = null)
        {
            // power raises the value by that fraction; 0.5 turns 10 into 15.
            float val = mod._prop._val;
            if (power > 0)
            {
                val += val * power;
            }
            switch (mod._prop._type)
            {
                // Runtime pool properties are changed against their max property instead of
                // through the general modifier path.
                case eRolePropType.rtHp:
                case eRolePropType.rtMana:
                case eRolePropType.rtShield:
                case eRolePropType.rtAngry:
                case eRolePropType.rtManaShield:
                case eRolePropType.rtGoldenAngry:
                case eRolePropType.rtThunderPower:
                case eRolePropType.rtHpShield:
                    return calculateRt(mod, targetData, val, role);
                default:
                    // Other properties go through Ex.mod with the mod's op, and the scaled value
                    // is returned.
                    Ex.mod(targetData, baseData, mod._op, mod._prop._type, val, true, role);
                    return val;
            }
        }
        /// <summary>
        /// Maps each runtime pool property to its max property. getCurRate, getChangeRate and
        /// getChangeVal also use this map.
        /// </summary>
        static Dictionary<eRolePropType, eRolePropType> _ratePropDic = new Dictionary<eRolePropType, eRolePropType>()
        {
            {eRolePropType.rtHp, eRolePropType.hp},
            {eRolePropType.rtMana, eRolePropType.mana},
            {eRolePropType.rtShield, eRolePropType.shield},
            {eRolePropType.rtAngry, eRolePropType.angry},
            {eRolePropType.rtManaShield, eRolePropType.manaShield},
            {eRolePropType.rtGoldenAngry, eRolePropType.goldenAngry},
            {eRolePropType.rtThunderPower, eRolePropType.thunderPower},
            {eRolePropType.rtHpShield, eRolePropType.hpShield},
        };
        private static float calculateRt(this Game_Role_PropMod mod, Game_Role_Property[] fData
            , float val, Game_Role role = null)
        {
            // rate is the pool's max value, not a percentage.
            float rate = fData.getProp(_ratePropDic[mod._prop._type], role);
            float originNowVal = fData.getProp(mod._prop._type, role);
            float numberChg = -1;
            if (mod._op == eOp.add)
            {
                numberChg = val;
                // add_none adds a flat amount; other ops take val as a fraction of the max. The
                // new value never goes above the max.
                originNowVal = Mathf.Min(rate, originNowVal + val);
            }
            else
            {
                // Example: max 200, current 150 and a non-add op with val 0.5 give numberChg 100,
                // and the pool becomes min(200, 250) = 200.
                numberChg = val * rate;
                originNowVal = Mathf.Min(rate, originNowVal + numberChg);
            }
            // Without a role, the value is written straight into the array.
            if (role == null)
            {
                fData.setProp(mod._prop._type, originNowVal, false);
            }
            else
            {
                switch (mod._prop._type)
                {
                    case eRolePropType.rtMana:
                        // Mana and mana shield go through the role so its own handling runs; other
                        // pools are written directly.
                        role.addRtMana(numberChg);
                        break;
                    case eRolePropType.rtManaShield:
                        role.addRtManaShield(numberChg);
                        break;
                    default:
                        fData.setProp(mod._prop._type, originNowVal, false);
                        break;
                }
            }
            // The returned change is the requested amount, not the amount left after the cap.
            return numberChg;
        }

        /// <summary>
        /// 计算角色属性
        /// </summary>
        public static void calculate(this Game_RolePropChange change, Game_Role_Property[] fromFData, Game_Role_Property[] fromOriData
            , Game_Role_Property[] toFData, float power
            , Game_Role fromRole, Game_Role toRole)
        {
            float fromVal;
            float oriFromVal = 1;

            switch (change._fromType)
            {
                default:
                    fromVal = fromFData.getProp(change._from, fromRole);
                    break;
                case eGame_RolePropChange_FromType.curRate:
                    fromVal = change._from.getCurRate(fromFData, fromOriData, fromRole);
                    // For curRate the scale is max hp when the source is rtHp; otherwise it is the
                    // property's own final value.
                    oriFromVal = fromFData.getProp(change._from == eRolePropType.rtHp ? eRolePropType.hp : change._from, fromRole);
                    break;
                case eGame_RolePropChange_FromType.changeVal:
                    fromVal = change._from.getChangeVal(fromFData, fromOriData, fromRole);
                    break;
                case eGame_RolePropChange_FromType.changeRate:
                    fromVal = change._from.getChangeRate(fromFData, fromOriData, fromRole);
                    // When the base value is about zero, the change rate is held between -1 and 1.
                    if (fromOriData.getProp(change._from, fromRole) < 0.001f)
                    {
                        //特殊限制最大为100% 
                        if (fromVal > 1)
                        {
                            fromVal = 1;
                        }
                        else if (fromVal < -1)
                        {
                            fromVal = -1;
                        }
                    }
                    // In changeRate mode, oriFromVal is the change value, or 1 when the base is
                    // about zero.
                    oriFromVal = fromOriData.getProp(change._from, fromRole) < 0.001f ? 1 : change._from.getChangeVal(fromFData, fromOriData, fromRole);
                    break;
            }
            float toVal = toFData.getProp(change._to, toRole);
            // Example: fromVal 100, _fromRate 0.2 and _toRate 0.5 give fComputeVal 20 and
            // toComputeVal 10.
            float fComputeVal = fromVal * change._fromRate;
            float toComputeVal = fComputeVal * change._toRate;
            // The transferred amount is capped at _maxRate, and the amount taken from the source
            // is reduced by the same factor.
            if (change._maxRate > 0 && toComputeVal > change._maxRate)
            {
                // In that example with _maxRate 5, toComputeVal becomes 5 and fComputeVal is
                // halved to 10.
                fComputeVal *= change._maxRate / toComputeVal;
                toComputeVal = change._maxRate;
            }
            float resultVal;
            if (!change._isMul)
            {
                resultVal = toComputeVal;
            }
            else
            {
                // With _isMul, the computed value acts as a fraction of the target's current
                // value.
                resultVal = toVal * toComputeVal;
            }
            if (power > 0)
            {
                resultVal += resultVal * power;
            }
            // power raises only the amount given to the target, not the amount taken from the
            // source.
            toFData.setProp(change._to, toVal + resultVal, false);
            if (change._keepFromVal)
            {
                return;
            }
            // Without _keepFromVal, the source keeps what was not transferred, scaled by
            // oriFromVal (in change-value mode, its current value minus the amount taken).
            float fResultVal = change._fromType == eGame_RolePropChange_FromType.changeVal
                ? fromFData.getProp(change._from, fromRole) - fComputeVal
                : oriFromVal * (fromVal - fComputeVal);
            // HP below 0.1 after a transfer becomes 1 so a drain can never bring it to zero.
            if (change._from == eRolePropType.hp || change._from == eRolePropType.rtHp)
            {
                //血量结果小于0.1时重置为1，避免被吸成0
                if (fResultVal < 0.1f)
                {
                    fResultVal = 1;
                }
            }
            fromFData.setProp(change._from, fResultVal, false);
        }
        /// <summary>
        /// 计算技能属性
        /// </summary>
        public static void calculate(this Game_RoleSkill_RtMod mod
            , Game_RoleSkill_Property[] skillData
            , Game_Role caster, Game_Role target, int exPower = -1)
        {
            // The source is the caster only for pick_caster; every other choice takes the target,
            // and a missing role does nothing.
            Game_Role fromRole = mod._fromRole == eChooseTarget.pick_caster ? caster : target;
            if (fromRole == null)
            {
                return;
            }
            Game_Role_Property[] fromFData = fromRole.getFData();
            Game_Role_Property[] fromOriData = fromRole.rBaseData;
            float fromVal;
            switch (mod._fromType)
            {
                default:
                    fromVal = fromFData.getProp(mod._from, fromRole);
                    break;
                case eGame_RolePropChange_FromType.curRate:
                    fromVal = mod._from.getCurRate(fromFData, fromOriData, fromRole);
                    break;
                case eGame_RolePropChange_FromType.changeVal:
                    fromVal = mod._from.getChangeVal(fromFData, fromOriData, fromRole);
                    break;
                case eGame_RolePropChange_FromType.changeRate:
                    fromVal = mod._from.getChangeRate(fromFData, fromOriData, fromRole);
                    break;
            }
            float toVal = skillData.getProp(mod._to);
            float fromChange = fromVal * mod._fromRate;
            float toChangeRate = mod._toRate;
            if (mod._isPower)
            {
                float power = skillData.getProp(eRoleSkillPropType.power);
                // A non-negative exPower replaces the skill's own power.
                if (exPower >= 0)
                {
                    power = exPower;
                }
                if (power > 0)
                {
                    toChangeRate += toChangeRate * power;
                }
            }
            // Each ascend level adds _perAscendAdd to the rate, after the power bonus.
            toChangeRate += skillData.getPropInt(eRoleSkillPropType.ascend) * mod._perAscendAdd;
            // Example: fromVal 50, _fromRate 2 and rate 0.1 without _isMul add 10 to the skill
            // value.
            float toChange = (mod._isMul ? toVal : 1) * fromChange * toChangeRate;
            skillData.setProp(mod._to, toVal + toChange);
        }
        /// <summary>
        /// 计算技能属性
        /// </summary>
        public static void calculate(this Game_RoleSkill_RtSkillMod mod
            , Game_RoleSkill_Property[] skillData)
        {
            // Both sides are read from the skill's own data, and unlike the role version there is
            // no exPower override.
            float fromVal = skillData.getProp(mod._from);
            float toVal = skillData.getProp(mod._to);
            float fromChange = fromVal * mod._fromRate;
            float toChangeRate = mod._toRate;
            if (mod._isPower)
            {
                float power = skillData.getProp(eRoleSkillPropType.power);
                if (power > 0)
                {
                    toChangeRate += toChangeRate * power;
                }
            }
            toChangeRate += skillData.getPropInt(eRoleSkillPropType.ascend) * mod._perAscendAdd;
            float toChange = (mod._isMul ? toVal : 1) * fromChange * toChangeRate;
            skillData.setProp(mod._to, toVal + toChange);
        }

        public static float getCurRate(this eRolePropType prop, Game_Role_Property[] fData
            , Game_Role_Property[] oriData, Game_Role fromRole)
        {
            var rateProp = prop;
            // For pool properties the rate is current over max; for others it is final over base,
            // using 1 when the divisor is zero.
            if (_ratePropDic.TryGetValue(prop, out rateProp))
            {
                return fData.getProp(prop, fromRole) / fData.getPropNoZero(rateProp, 1f);
            }
            else
            {
                return fData.getProp(prop, fromRole) / oriData.getPropNoZero(prop, 1f);
            }
        }
        public static float getChangeRate(this eRolePropType prop, Game_Role_Property[] fData
            , Game_Role_Property[] oriData, Game_Role fromRole)
        {
            var rateProp = prop;
            if (_ratePropDic.TryGetValue(prop, out rateProp))
            {
                // For pools this is (current minus max) over max, so 150 of 200 gives -0.25.
                return (fData.getProp(prop, fromRole) - fData.getProp(rateProp, fromRole)) / fData.getPropNoZero(rateProp, 1f);
            }
            else
            {
                return (fData.getProp(prop, fromRole) - oriData.getProp(prop, fromRole)) / oriData.getPropNoZero(prop, 1f);
            }
        }

        public static float getChangeVal(this eRolePropType prop, Game_Role_Property[] fData
            , Game_Role_Property[] oriData, Game_Role fromRole)
        {
            var rateProp = prop;
            if (_ratePropDic.TryGetValue(prop, out rateProp))
            {
                // For pools this is current minus max, so a full pool gives 0.
                return fData.getProp(prop, fromRole) - fData.getProp(rateProp, fromRole);
            }
            else
            {
                return fData.getProp(prop, fromRole) - oriData.getProp(prop, fromRole);
            }
        }

        public static bool CmpProp(this Game_Role one, Game_RoleCmpProp[] checkList, Game_Role another)
        {
            foreach (var data in checkList)
            {
                // The checks are the same as in checkProp, but each side comes from a different
                // role and has its own rate.
                float propOne = one.getFData().getProp(data._casterPropType, one) * data._casterRate;
                float propAnother = another.getFData().getProp(data._targetPropType, another) * data._targetRate;
                switch (data._checkOp)
                {
                    case eCheckOp.equal:
                        int e = propOne.floor();
                        int e1 = propAnother.floor();
                        if (e != e1)
                        {
                            return false;
                        }
                        break;
                    case eCheckOp.not_equal:
                        int ne = propOne.floor();
                        int ne1 = propAnother.floor();
                        if (ne == ne1)
                        {
                            return false;
                        }
                        break;
                    case eCheckOp.over:
                        if (propOne <= propAnother)
                        {
                            return false;
                        }
                        break;
                    case eCheckOp.over_equal:
                        if (propOne < propAnother)
                        {
                            return false;
                        }
                        break;
                    case eCheckOp.below:
                        if (propOne >= propAnother)
                        {
                            return false;
                        }
                        break;
                    case eCheckOp.below_equal:
                        if (propOne > propAnother)
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }
        public static bool cannotKillDirectly(this Game_Role role)
        {
            // Only treasure roles are protected.
            switch (role.rMisc._roleType)
            {
                case eRoleType.treasure:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 目前仅限为x y轴上的都是正数的曲线
        /// </summary>
        /// <param name="curve">Curve.</param>
        /// <param name="w">宽度</param>
        /// <param name="h">高度</param>
        public static float getCurveValueAge(this AnimationCurve curve, float w, float h)
        {
            // Each key segment is treated as a cubic Bezier scaled by w and h. The areas under the
            // segments are summed and divided by w.
            float age = 0;
            Keyframe[] keyframes = curve.keys;
            for (int i = 0; i < keyframes.Length - 1; i++)
            {
                Keyframe forward = keyframes[i];
                Keyframe backward = keyframes[i + 1];
                Vector2 forwardV2 = new Vector2(forward.time * w, forward.value * h);
                Vector2 backwardV2 = new Vector2(backward.time * w, backward.value * h);
                float verticalOffset = (backwardV2.x - forwardV2.x) / 3f;
                float heightWidthRate = h / w;

                //控制点
                Vector2 ctrpoint1 = forwardV2 + new Vector2(verticalOffset, verticalOffset * heightWidthRate * forward.outTangent);
                // The second control point uses the end key's outTangent.
                Vector2 ctrpoint2 = backwardV2 - new Vector2(verticalOffset, verticalOffset * heightWidthRate * backward.outTangent);
                float a = -forwardV2.y + 3 * ctrpoint1.y - 3 * ctrpoint2.y + backwardV2.y;
                float b = 3 * forwardV2.y - 6 * ctrpoint1.y + 3 * ctrpoint2.y;
                float c = -3 * forwardV2.y + 3 * ctrpoint1.y;
                float d = forwardV2.y;
                float wOffset = (backward.time - forward.time) * w;
                // This is the integral of a t³ + b t² + c t + d for t from 0 to 1, times the
                // segment width. Control points a third of the way in make x linear in t, so this
                // gives the area.
                float nextAge = (a / 4 + b / 3 + c / 2 + d) * wOffset;
                age += nextAge;
            }
            return age / w;
        }
        public static string FilterChar(this string inputValue)
        {
            return inputValue;
        }
        public static string RemoveLetters(this string inputStr)
        {
            char start = 'A';
            char end = 'z';
            StringBuilder newStr = new StringBuilder();
            System.Console.WriteLine("原始字符串：{0}", inputStr);
            // Example: "ab12C_d" gives "12", since the underscore lies between Z and a.
            for (int index = 0; index < inputStr.Length; index++)
            {
                // Characters from 'A' to 'z' are removed, including the symbols that lie between
                // 'Z' and 'a'.
                if (inputStr[index] < start || inputStr[index] > end)
                {
                    newStr.Append(inputStr[index]);
                }
            }
            System.Console.WriteLine("新字符串：{0}", newStr.ToString());
            return newStr.ToString();
        }
        public static void SetKeyword(this Material m, string keyword, bool state)
        {
            if (state)
                m.EnableKeyword(keyword);
            else
                m.DisableKeyword(keyword);
        }
        public static void SetRoleMaterialBlendMode(this Material material, eBlendMode blendMode)
        {
            // At most one of these keywords ends up enabled, and none for Opaque;
            // GetRoleMaterialBlendMode reads them back.
            SetKeyword(material, "_ALPHABLEND_ON", blendMode == eBlendMode.StandardAlpha);
            SetKeyword(material, "_ALPHAPREMULTIPLY_ON", blendMode == eBlendMode.PreMultipliedAlpha);
            SetKeyword(material, "_MULTIPLYBLEND", blendMode == eBlendMode.Multiply);
            SetKeyword(material, "_MULTIPLYBLEND_X2", blendMode == eBlendMode.Multiplyx2);
            SetKeyword(material, "_ADDITIVEBLEND", blendMode == eBlendMode.Additive);
            SetKeyword(material, "_ADDITIVEBLEND_SOFT", blendMode == eBlendMode.SoftAdditive);
            switch (blendMode)
            {
                case eBlendMode.Opaque:
                    material.SetInt("_SrcBlend", (int)BlendMode.One);
                    material.SetInt("_DstBlend", (int)BlendMode.Zero);
                    break;
                case eBlendMode.Additive:
                    material.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
                    material.SetInt("_DstBlend", (int)BlendMode.One);
                    break;
                case eBlendMode.SoftAdditive:
                    material.SetInt("_SrcBlend", (int)BlendMode.One);
                    material.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcColor);
                    break;
                case eBlendMode.Multiply:
                    material.SetInt("_SrcBlend", (int)BlendMode.Zero);
                    material.SetInt("_DstBlend", (int)BlendMode.SrcColor);
                    break;
                case eBlendMode.Multiplyx2:
                    material.SetInt("_SrcBlend", (int)BlendMode.DstColor);
                    material.SetInt("_DstBlend", (int)BlendMode.SrcColor);
                    break;
                // StandardAlpha and PreMultipliedAlpha both reach this default.
                default:
                    material.SetInt("_SrcBlend", (int)BlendMode.One);
                    material.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
                    break;
            }
            // Every mode except Opaque ignores projectors.
            material.SetOverrideTag("IgnoreProjector", blendMode == eBlendMode.Opaque ? "False" : "True");
        }
        public static eBlendMode GetRoleMaterialBlendMode(this Material material)
        {
            // The keywords are checked in a fixed order, so with more than one set the first match
            // wins; with none set the material counts as opaque.
            if (material.IsKeywordEnabled("_ALPHABLEND_ON"))
            {
                return eBlendMode.StandardAlpha;
            }
            if (material.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON"))
            {
                return eBlendMode.PreMultipliedAlpha;
            }
            if (material.IsKeywordEnabled("_MULTIPLYBLEND"))
            {
                return eBlendMode.Multiply;
            }
            if (material.IsKeywordEnabled("_MULTIPLYBLEND_X2"))
            {
                return eBlendMode.Multiplyx2;
            }
            if (material.IsKeywordEnabled("_ADDITIVEBLEND"))
            {
                return eBlendMode.Additive;
            }
            if (material.IsKeywordEnabled("_ADDITIVEBLEND_SOFT"))
            {
                return eBlendMode.SoftAdditive;
            }
            return eBlendMode.Opaque;
        }
        public static int getEnumTypeCount(this System.Type enumType)
        {
            // Names are counted, so enum members that share a value each count once.
            return System.Enum.GetNames(enumType).Length;
        }
        public static void tryDestroyFx(this UnityEngine.GameObject fxGo)
        {
            // Effects with a Game_Fx finish through their own end method; anything else is
            // destroyed through safeDestory.
            Game_Fx ex = fxGo.GetComponent<Game_Fx>();
            if (ex != null)
            {
                ex.end();
            }
            else
            {
                Ex_GameObject.safeDestory(fxGo);
            }
        }
        public static void pauseTrails(this GameObject go)
        {
            // GetComponentsInChildren includes the object itself and, by default, only active
            // children.
            var list = go.GetComponentsInChildren<TrailRenderer>();
            if (list != null)
            {
                foreach (var item in list)
                {
                    item.enabled = false;
                }
            }
        }
        public static void resumeTrails(this GameObject go)
        {
            var list = go.GetComponentsInChildren<TrailRenderer>();
            if (list != null)
            {
                foreach (var item in list)
                {
                    item.enabled = true;
                    // Trails are cleared on resume so they do not draw a line across the gap while
                    // paused.
                    item.Clear();
                }
            }
        }
        public static void resetTrails(this GameObject go)
        {
            var list = go.GetComponentsInChildren<TrailRenderer>();
            if (list != null)
            {
                foreach (var item in list)
                {
                    // Points are cleared without changing whether the trails are enabled.
                    item.Clear();
                }
            }
        }
    }
}
#pragma warning restore 108, 114 
