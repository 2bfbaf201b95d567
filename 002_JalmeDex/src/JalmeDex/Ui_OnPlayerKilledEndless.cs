/*
 * Runs the end screen of an endless run, with three outcomes: fail (id 0), new record (id 1) or
 * finished run (id 2, set through setFinish). onInit stops music, hides every result element and,
 * after a tiny delay, tweens a screen HSB effect. It then plays a Spine intro, and the intro's
 * completion fills in floor progress, statistics, the death cause and effects for the outcome.
 * Start plays a sound and sends analytics. The replay button either calls the finish callback or
 * reloads the last normal level, and then the panel destroys itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using CommonCode;

using DG.Tweening;

using Shimmer;

namespace JalmeDex
{
    // 玩家死亡时的再来一次界面。
    public class Ui_OnPlayerKilledEndless : Ui_Generic
    {
        [HideInInspector]
        public string casterName = string.Empty;
        [HideInInspector]
        public float oriDamage = 0f;
        [HideInInspector]
        public string damageType = string.Empty;
        [SerializeField]
        private UnityEngine.GameObject _failMask;
        [SerializeField]
        private UnityEngine.GameObject _newRecordMask;
        [SerializeField]
        private Vector3 _colorHsb;
        [SerializeField]
        private GameObject _btnReplay;
        Tweener _tween;
        [SerializeField]
        private GameObject _uiFail;
        [SerializeField]
        private GameObject _uiNewRecord;
        [SerializeField]
        private GameObject _uiFinish;
        [SerializeField]
        private Text _lbl_dieDesc;
        int _uiId;
        bool _isFinish = false;
        [SerializeField]
        private RefGameObject _fx_newRecord;
        [SerializeField]
        private RefGameObject _fx_finish;
        [SerializeField]
        private Transform _fxPos;
        [SerializeField]
        private Text _textBtn;
        [SerializeField]
        private Spine.Unity.SkeletonGraphic _ani;
        [Header("---展示内容---")]
        bool isNewRecord = false;
        [SerializeField]
        ui_tool_groupChange _infos;
        [SerializeField]
        Text _textTime;
        [SerializeField]
        Text _textKill;
        [SerializeField]
        Text _textGold;
        [SerializeField]
        Text _textEquip;
        [SerializeField]
        Text[] _textStart;
        [SerializeField]
        Text[] _textNext;
        [SerializeField]
        Text[] _textCurrent;
        [SerializeField]
        int _startX;
        [SerializeField]
        int _endX;

        [SerializeField]
        private GameObject _playerKillGuide;
        [SerializeField]
        private Text _text_topKillGuideMsg;
        [SerializeField]
        private Text _text_bottomKillGuideMsg;

        [SerializeField]
        private Animation _killGuideAni;

        System.Action _OnFinish = null;

        /// <summary>
        /// Recomputed in onInit as _endX - _startX, so 600 only applies before that.
        /// </summary>
        int barLength = 600;
        protected override void onInit()
        {
            Shimmer.Singleton<UIManager>.I.Close<UITips>();

            Ex.fmod_stop("bgm", -1);
            Ex.fmod_stop("onBossComing", -1f);

            Ui_Guide.hideGuide();
            barLength = _endX - _startX;
            Ex_GameObject.to(_uiFail, false);
            Ex_GameObject.to(_uiNewRecord, false);
            Ex_GameObject.to(_btnReplay, false);
            Ex_GameObject.to(_uiFinish, false);
            Ex_GameObject.to(_infos.gameObject, false);
            Ex_GameObject.to(_lbl_dieDesc.gameObject, false);
            Ex_GameObject.to(_ani.gameObject, false);
            var startHsb = new Vector3(0, 1, 1);

            // A new record wins over a finished run when _uiId is chosen: 1 for a record,
            // otherwise 2 if finished, otherwise 0.
            isNewRecord = (Season.SeasonDataOp.rwIsNewEndlessRecord);
            Ex.delayCallAbsLite(0.001f, () =>
            {
                // _uiId is computed inside the delayed call, so a setFinish made right after the
                // panel opens is still seen here.
                _uiId = isNewRecord ? 1 : _isFinish ? 2 : 0;
                // The getter always returns 0, so the tween runs 0 to 1. It lasts 1 s for a
                // finished run and 2 s otherwise, and lerps the HSB screen effect from (0,1,1) to
                // _colorHsb.
                _tween = DOTween.To(() => { return 0f; }, (val) =>
                {
                    // Skips the update when no camera manager instance exists.
                    if (!Glb<Game_CamMgr>.hasInst) return;

                    var v3 = Vector3.Lerp(startHsb, _colorHsb, val);
                    Glb<Game_CamMgr>.Inst.screenEffect("Hsb", v3.x, v3.y, v3.z);
                }, 1f, _uiId == 2 ? 1 : 2)
                .SetEase(Ease.InCirc).OnComplete(() =>
                {
                    Glb<Game_CamMgr>.Inst.screenEffectOff();
                    Ex_GameObject.to(_ani.gameObject, true);
                    // The intro is "rc", "rc2" or "rc3" for ids 0, 1 and 2, and the loop queued
                    // after it is "xh", "xh2" or "xh3". The Complete handler is attached only to
                    // the intro entry.
                    _ani.AnimationState.SetAnimation(0, (_uiId > 0) ? ("rc" + (_uiId + 1)) : "rc", false).Complete +=
                        Ui_OnPlayerKilledEndless_Complete;
                    _ani.AnimationState.AddAnimation(0, (_uiId > 0) ? ("xh" + (_uiId + 1)) : "xh", true, 0);
                }).SetUpdate(true);

                // The kill guide is refreshed in the same delayed call, after _uiId and
                // isNewRecord are known.
                RefreshPlayerKillGuide();
            });
        }

        private void Ui_OnPlayerKilledEndless_Complete(Spine.TrackEntry trackEntry)
        {
            // Goes on only for entries whose string form starts with "rc", which is true of all
            // three intro names.
            if (!trackEntry.ToString().StartsWith("rc"))
            {
                return;
            }

            if (isNewRecord)
            {
                Ex.fmod_play("", Vals_Audio.Inst["onEndlessNewRecord"]);
            }

            // Exactly one outcome panel is shown, and _infos switches to the group with the same
            // id.
            Ex_GameObject.to(_uiFail, _uiId == 0);
            Ex_GameObject.to(_uiNewRecord, _uiId == 1);
            Ex_GameObject.to(_uiFinish, _uiId == 2);
            Ex_GameObject.to(_infos.gameObject, true);
            _infos.changeToID(_uiId);
            switch (_uiId)
            {
                case 1:
                    // An effect is spawned under _fxPos only if its prefab has loaded; a fail
                    // spawns none.
                    if (_fx_newRecord.loaded != null)
                        GameObject.Instantiate(_fx_newRecord.loaded, _fxPos);
                    break;
                case 2:
                    if (_fx_finish.loaded != null)
                        GameObject.Instantiate(_fx_finish.loaded, _fxPos);
                    break;
            }
            Ex_GameObject.to(_btnReplay, true);
            Ex.textSetLocal(_textBtn, _uiId == 2 ? "ui_btn_backToInfiniteLevel" : "ui_btn_backToInfiniteLevel_r");

            // The death line is shown only when caster, damage and damage type have all been set
            // before the intro finished.
            if (casterName != string.Empty && oriDamage != 0 && damageType != string.Empty)
            {
                string dType = string.Empty;
                // Maps the damage type to a localisation key; an unlisted type leaves dType empty.
                if (damageType == "phy")     dType = "ui_help_HarItemTitle1";
                else if (damageType == "mana")    dType = "ui_help_HarItemTitle2";
                else if (damageType == "fire")    dType = "ui_help_HarItemTitle3";
                else if (damageType == "ice")     dType = "ui_help_HarItemTitle4";
                else if (damageType == "thunder") dType = "ui_help_HarItemTitle5";
                else if (damageType == "poison")  dType = "ui_help_HarItemTitle6";

                // The format receives a colour, the localised caster, the colour again, the damage
                // cut to an int (152.7 shows as 152) and the localised type.
                Ex.textSet(_lbl_dieDesc, string.Format(Ex.local("ui_playerKilled_dieDesc"), "#f6b506", Ex.local(casterName), "#f6b506", (int)oriDamage, Ex.local(dType)), LangPack.rFontS);

                // Refresh
                casterName = string.Empty;
                // Cleared after use so the same cause is not shown again.
                oriDamage = 0;
                damageType = string.Empty;

                Ex_GameObject.to(_lbl_dieDesc.gameObject, true);
            }
            else
            {
                Ex_GameObject.to(_lbl_dieDesc.gameObject, false);
            }

            Ex_GameObject.to(_failMask, !isNewRecord);
            Ex_GameObject.to(_newRecordMask, isNewRecord);

            // The displayed floor is rwPlayLevel + 1.
            var curFloor = Game_SaveLoad.rwPlayLevel + 1;
            var StartFloor = Season.SeasonDataOp.ChallengeInfo.StartLevel;
            // The next save floor is capped at the total level count.
            var nextFloor = Ex.min(Vals.Inst.getNextLevelId() + 2, Vals.Inst.getTotalLevelCount());
            // For a finished run the current floor is stepped back by one and the next floor is
            // set equal to it, so the marker sits at the end of the bar.
            if (_uiId == 2)
            {
                curFloor--;
                nextFloor = curFloor;
                Ex_GameObject.to(_textNext[_uiId].gameObject, true);
            }
            else if (nextFloor == Vals.Inst.getTotalLevelCount())
            {
                // At the cap there is no further save floor, so its label is hidden.
                Ex_GameObject.to(_textNext[_uiId].gameObject, false);
            }
            else
            {
                Ex_GameObject.to(_textNext[_uiId].gameObject, true);
            }

            Ex.textSet(_textCurrent[_uiId], string.Format(Ex.local("ui_endless_floorCur"), curFloor));
            Ex.textSet(_textStart[_uiId], string.Format(Ex.local("ui_endless_floorStart"), StartFloor));
            Ex.textSet(_textNext[_uiId], string.Format(_uiId == 2 ? Ex.local("ui_endless_floorFinish") : Ex.local("ui_endless_floorSave"), nextFloor));

            // Places the current-floor label along the bar. With _startX 100, _endX 700 (barLength
            // 600), start 10, current 15 and next 20: 600 * 5 / 10 + 100 = 400.
            var xForCur = ((float)barLength) * (curFloor - StartFloor) / (nextFloor - StartFloor) + _startX;
            // Clamped only from below at _startX; the y position is fixed at 122.
            _textCurrent[_uiId].GetComponent<RectTransform>().anchoredPosition = new Vector2(Ex.max(xForCur, _startX), 122);

            Ex.textSet(_textGold, Season.SeasonDataOp.ChallengeInfo.GoldCount);
            Ex.textSet(_textEquip, Season.SeasonDataOp.ChallengeInfo.EquipCount);
            var passTime = Season.SeasonDataOp.ChallengeInfo.getTime();
            Ex.textSet(_textTime, string.Format(Ex.local("ui_endless_passTime"), passTime[0], passTime[1]));
            // The divisor passTime[0] is raised to at least 1, so a zero value does not divide by
            // zero.
            Ex.textSet(_textKill, string.Format(Ex.local("ui_endless_KPM"), Season.SeasonDataOp.ChallengeInfo.KillCount / Ex.max(passTime[0], 1)));
        }
        void Start()
        {
            // _isFinish is read here, so setFinish must come before Start for this branch to see
            // it.
            if (_isFinish)
            {
                Ex.fmod_play("", Vals_Audio.Inst["onEndlessNewRecord"]);
            }
            else
            {
                Ex.fmod_play("", Vals_Audio.Inst["onEndlessFinish"]);
            }
            Ui_CgMode.showCgMask(false, 0.1f);

            // Reports the displayed floor number as a string.
            Game_ExFunc.sendYbEventStatistics("levelFailed", (Game_SaveLoad.rwPlayLevel + 1).ToString());

            // 死亡时BI上报
            string eventName = "Floor_End";
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("Floor_ID", Game_SaveLoad.rwPlayLevel + 1);
            // Enter_Type is 1 for floors above 200, else 0.
            dictionary.Add("Enter_Type", (Game_SaveLoad.rwPlayLevel + 1) > 200 ? 1 : 0);
            dictionary.Add("Result", 1);
            // Equipment slot indices used here: 0 main hand, 1 off hand, 2 chest, 3 head, 4 shoes,
            // 5 shoulder. Both weapon slots get the "w_" prefix.
            dictionary.Add("equip_head", "h_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[3] as string));
            dictionary.Add("equip_shoulder", "s_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[5] as string));
            dictionary.Add("equip_chest", "c_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[2] as string));
            dictionary.Add("equip_shoes", "f_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[4] as string));
            dictionary.Add("equip_mainhand", "w_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[0] as string));
            dictionary.Add("equip_offhand", "w_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[1] as string));
            Game_ExFunc.SendBI(eventName, dictionary);
        }

        private void OnDestroy()
        {
            // Killing the tween stops its setter from running after the panel is gone. The screen
            // effect is then turned off if the camera manager still exists.
            if (_tween != null) _tween.Kill();
            if (!Glb<Game_CamMgr>.hasInst) return;

            Glb<Game_CamMgr>.Inst.screenEffectOff();
        }

        public void setFinish(System.Action onFinish)
        {
            // Makes the end screen take the finish path (id 2 unless a new record was set) and
            // stores the callback that the replay button invokes.
            _isFinish = true;
            _OnFinish = onFinish;
        }

        // UGUI
        public void ui_btnReplay()
        {
            // Hiding the button first blocks a second click.
            Ex_GameObject.to(_btnReplay, false);

            // Finish path: plays the "tc2" outro, calls _OnFinish after 0.2 s and destroys the
            // panel after 0.5 s, with no level change.
            if (_isFinish)
            {
                _ani.AnimationState.SetAnimation(0, "tc2", false);
                Ex.delayCallAbsLite(0.2f, () =>
                {
                    _OnFinish?.Invoke();
                });
                Ex.delayCallAbsLite(0.5f, () =>
                {
                    Destroy(gameObject);
                });
                return;
            }

            // Before leaving, resets weather, light and fog, restores the bless rate from
            // Vals_Season and clears the new-record flag.
            Game_Level.changeLightFogWeather(Game_Level.rwInst.rData, "normal", "normal", "normal");
            Season.SeasonDataOp.rwEndLessBlessRate = (float)Vals_Season.Inst._blessRate;
            Season.SeasonDataOp.rwIsNewEndlessRecord = false;
            int clearLevel = Game_SaveLoad.rwClearLevel;

            // Goes to the last normal level, at index total normal count minus 1.
            int newLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
            Data_Level newLevelData = Vals.Inst.getLevelByIndex(newLevel);


            Game_SaveLoad.rwPlayLevel = newLevel;
            // The screen stays locked until the level-change callback shows the battle UI again,
            // enables touch and unlocks it.
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "uiFx_arenaLoading");
            // The second argument is true when the target level is not above rwClearLevel.
            Game_Level.changeToLevel(newLevelData, newLevel <= clearLevel, eGame_Level_Change.blackScreen, null, null, () =>
            {
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                Glb<Ui_Battle>.Inst.wCanTouch = true;
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "");
            });

            // The outro plays and the panel is destroyed after 0.5 s while the level change goes
            // on.
            _ani.AnimationState.SetAnimation(0, isNewRecord ? "tc2" : "tc", false);
            Ex.delayCallAbsLite(0.5f, () =>
            {
                Destroy(gameObject);
            });
        }

        public void RefreshPlayerKillGuide()
        {
            // No kill guide for a new record or a finished run; the death line is hidden too.
            if (isNewRecord || _isFinish)
            {
                _playerKillGuide.SetActive(false);
                Ex.textSet(_text_bottomKillGuideMsg, "", LangPack.rFontS);
                Ex_GameObject.to(_lbl_dieDesc.gameObject, false);
                return;
            }

            // GetGuideMsg(true) supplies the top message and GetGuideMsg(false) the bottom one;
            // each is set only when a result comes back.
            Vals_PlayerKillGuide.PlayerKillGuideResult result = Vals_PlayerKillGuide.Inst.GetGuideMsg(true);
            if (result != null)
            {
                _text_topKillGuideMsg.gameObject.SetActive(true);
                Ex.textSetLocal(_text_topKillGuideMsg, result._langId);
            }
            
            // The guide root shows only when a top message exists, so a bottom message alone stays
            // hidden under it.
            _playerKillGuide.SetActive(result != null);

            result = Vals_PlayerKillGuide.Inst.GetGuideMsg(false);
            if (result != null)
            {
                Ex.textSetLocal(_text_bottomKillGuideMsg, result._langId, LangPack.rFontS);
            }
            _text_bottomKillGuideMsg.gameObject.SetActive(result != null);

            // Plays the intro animation, then switches to the loop animation when the intro
            // completes.
            if(_playerKillGuide.activeSelf)
               _killGuideAni.GetComponent<Ex_legacyAnimCtr>().Play("ani_playerKillGuideBegin", () =>
               {
                   _killGuideAni.GetComponent<Ex_legacyAnimCtr>().Play("ani_playerKillGuideLoot");
               });
        }
    }
}
