/*
 * Runs the player-death screen. onInit tints the screen, picks the replay-button label for
 * dungeon, level or season-race play, and sends failure analytics. Start spawns a separate loading
 * UI whose start, loop, end and fade Spine animations frame the screen, and shows who killed the
 * player. ui_btnReplay works out the level to return to, plays the end animation, reloads that
 * level and reopens the mode's UI. The loading UI is kept in a static field so the reload
 * callbacks can still reach it after this object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using CommonCode;
using Shimmer;
using DG.Tweening;

namespace JalmeDex {
	public class Ui_OnPlayerKilled : Ui_Generic {

		#region editer
		/// <summary>
		/// Set by the caller before Start runs; Start shows the death line only when damageType,
		/// oriDamage and casterName are all set, then clears all three.
		/// </summary>
		[HideInInspector] public string damageType = string.Empty;

		[SerializeField]				Vector3			_colorHsb				= default(Vector3);
		[SerializeField]				Text			_btnMsg					= null;
		[SerializeField]				GameObject		_btnReplay				= null;
		[HideInInspector] public float oriDamage				= 0.0f;
		[SerializeField]				Text			_lbl_dieDesc			= null;
		[SerializeField]				GameObject		_playerKillGuide		= null;
		[SerializeField]				Text			_text_topKillGuideMsg	= null;
		[SerializeField]				Text			_text_bottomKillGuideMsg = null;
		[SerializeField]				Animation		_killGuideAni			= null;
		[HideInInspector] public string casterName			= string.Empty;
		#endregion

		#region spine
		[SerializeField] SkeletonDataAsset		_ani	= null;
		[SerializeField, SpineAnimation(dataField="_ani")] string _start = null;
		[SerializeField, SpineAnimation(dataField="_ani")] string _loop = null;
		[SerializeField, SpineAnimation(dataField="_ani")] string _end = null;
		[SerializeField, SpineAnimation(dataField="_ani")] string _fade = null;
		#endregion

		#region variable
		Tweener _tween;
		/// <summary>
		/// Static, so it is shared by every instance; each Start overwrites it with a freshly
		/// spawned loading UI.
		/// </summary>
		static Ui_LevelLoading _uiLoad; 

		protected override void onInit() {
			Shimmer.Singleton<Shimmer.UIManager>.I.Close<UITips>();
			Ex.fmod_stop("bgm", -1f);
			Ex.fmod_stop("onBossComing", -1f);

			// hide guide
			Ui_Guide.hideGuide();

			// color
			Vector3 startHsb = new Vector3(0f, 1f, 1f);
			// The getter always returns 0, so the tween runs 0→1 over 4 seconds with InCirc
			// easing. The HSB effect moves from (0,1,1) to _colorHsb, slowly at first and fastest
			// near the end.
			_tween = DOTween.To(
				getter	: delegate() { return 0f; },
				setter	: delegate(float val) { 
					if (!Glb<Game_CamMgr>.hasInst) { return; }
					Vector3 tar = Vector3.Lerp(startHsb, _colorHsb, val);
					Glb<Game_CamMgr>.Inst.screenEffect("Hsb", tar.x, tar.y, tar.z);
				},
				endValue : 1f, duration : 4f).SetEase(Ease.InCirc);

			// hide replay
			Ex_GameObject.to(_btnReplay, false);
			// level mode
			int rated_ori = Game_SaveLoad.rwPlayLevel;
			// rated_ori is the level being played, reach_ori the cleared level; the label and the
			// replay target are both derived from them.
			int reach_ori = Game_SaveLoad.rwClearLevel;
			// A non-null level mode means dungeon play, where the button offers the current level
			// again.
			if (Ex.isNotNull(Game_Level.rwInst.rMode)) {
				int playLevel = Game_SaveLoad.rwPlayLevel;
				Data_Level data = Vals.Inst.getLevelByIndex(playLevel);
				// The season-race check comes first, so in that slot the button always reads as
				// quit, whatever the guide or level state.
				if(Game_SaveLoad.rSeasonRaceSlot == Game_SaveLoad.rwNetSaveSlot){
					Ex.textSetLocal(_btnMsg, "ui_seasonRace_quit", LangPack.rFontL);
				}else if (!Game_SaveLoad.isGuideComplete("_guide_firstPlay")) {
					Ex.textSetLocal(_btnMsg, "ui_playerKilled_GuideReplay", LangPack.rFontL);
				} else { 
                    Ex.textSet(_btnMsg, string.Format(Ex.local("ui_playerKilled_btnReplay"), data._id), LangPack.rFontL);
                }
            }
			// infinite mode
			else {
				// Example: playing 10 with 12 cleared gives 10; playing 10 with 8 cleared gives 9,
				// one below the level being played.
				int clearLevel	= reach_ori >= rated_ori ? rated_ori : rated_ori - 1;
				if(Game_SaveLoad.rSeasonRaceSlot == Game_SaveLoad.rwNetSaveSlot){
					Ex.textSetLocal(_btnMsg, "ui_seasonRace_quit", LangPack.rFontL);
				}else if (clearLevel >= rated_ori) {
                    Ex.textSet(_btnMsg, Ex.local("rerise"), LangPack.rFontL);
                } else {
                    Data_Level data = Vals.Inst.getCheckPointLevel(clearLevel);
                    // Falls back to the first level when no checkpoint exists at or below
                    // clearLevel.
                    if (data == null)  { data = Vals.Inst.getLevelByIndex(0); }
					Ex.textSet(_btnMsg, string.Format(Ex.local("ui_playerKilled_btnReplay"), data._id), LangPack.rFontL);
                }

                // The Floor_End event is sent only for non-infinite play. Floor IDs are one-based,
                // and floors above 200 are tagged with Enter_Type 1.
                if (!Game_Level.rwInst.rIsInfinite) {
                    string eventName = "Floor_End";
                    Dictionary<string, object> eventContent = new Dictionary<string, object>();
                    eventContent.Add("Floor_ID", Game_SaveLoad.rwPlayLevel + 1);
                    eventContent.Add("Enter_Type", Game_SaveLoad.rwPlayLevel + 1 > 200 ? 1 : 0);
                    eventContent.Add("Result", 1);
                    // Equipment slot indexes used here: 0 main hand, 1 off hand, 2 chest, 3 head,
                    // 4 shoes, 5 shoulder.
                    eventContent.Add("equip_head", "h_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[3] as string));
                    eventContent.Add("equip_shoulder", "s_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[5] as string));
                    eventContent.Add("equip_chest", "c_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[2] as string));
                    eventContent.Add("equip_shoes", "f_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[4] as string));
                    eventContent.Add("equip_mainhand", "w_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[0] as string));
                    eventContent.Add("equip_offhand", "w_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[1] as string));
                    Game_ExFunc.SendBI(eventName, eventContent);
                }
			}
			if (Check.isMainAndEndlessLevel) {
				bool isFailed = false;
				// The fail event is sent only when dying at the frontier: a normal, non-infinite
				// level equal to the reach level, or the endless record level.
				if (Game_SaveLoad.rwPlayLevel < Vals.Inst.getTotalNormalLevelCount() && Game_SaveLoad.rwPlayLevel == Game_SaveLoad.rwReachLevel && !Check.isLevelInfinite) {
					isFailed = true;
				}
                else if (Game_SaveLoad.rwPlayLevel == Game_SaveLoad.rwEndlessRecordLevel) {
					isFailed = true;
				}
				if (isFailed) {
					List<FireBaseEventData> dataList = new List<FireBaseEventData> ();
					FireBaseEventData eventData = new FireBaseEventData ();
					eventData.name = "Result";
					eventData.value = "Fail";
					dataList.Add (eventData);
					ExVersionFunManager.Instance.SendFireBaseEvent (FireBaseKey.FloorEnd, dataList.ToArray ());
				}
			}
		}

		/// <summary>
		/// Start runs after onInit, so the replay button is still hidden here.
		/// </summary>
		void Start() {
			Ex.fmod_play("", Vals_Audio.Inst["onLevelFail"], default(Vector3), null);

			Canvas uiInst	= GetComponent<Canvas>();
			_uiLoad			= GameObject.Instantiate(Vals.Inst._ui_refs._uiLevelLoading.loaded).GetComponent<Ui_LevelLoading>();
			// Placing the loading UI one sorting order below this canvas keeps the death screen
			// drawn above it.
			_uiLoad.ui_init(uiInst.sortingOrder - 1, false);
			// Once the one-shot start animation ends, the loading UI switches to the looping
			// animation and the replay button appears.
			_uiLoad.ui_show(_start, false).delayCallAbsLite(
				() => { 
					_uiLoad.ui_show(_loop, true);
					Ex_GameObject.to(_btnReplay, true);
				}
			);
			Ui_CgMode.showCgMask(false, 0.1f);

			if (casterName != string.Empty && oriDamage != 0 && damageType != string.Empty) {
				string damageMsg = string.Empty;
				if (damageType == "phy") {
					damageMsg = "ui_help_HarItemTitle1";
				} else if (damageType == "mana") {
					damageMsg = "ui_help_HarItemTitle2";
				} else if (damageType == "fire") {
					damageMsg = "ui_help_HarItemTitle3";
				} else if (damageType == "ice") {
					damageMsg = "ui_help_HarItemTitle4";
				} else if (damageType == "thunder") {
					damageMsg = "ui_help_HarItemTitle5";
				} else if (damageType == "poison") {
					damageMsg = "ui_help_HarItemTitle6";
				}
				Ex.textSet(_lbl_dieDesc, 
					string.Format(Ex.local("ui_playerKilled_dieDesc"), "#ffffff", Ex.local(casterName), "#ffffff", (int)oriDamage, Ex.local(damageMsg)), LangPack.rFontS);
				// Clearing the fields stops a later showing from repeating this death's details
				// unless the caller sets them again.
				casterName = string.Empty;
				oriDamage = 0;
				damageType = string.Empty;
				Ex_GameObject.to(_lbl_dieDesc.gameObject, true);
			} else {
				Ex_GameObject.to(_lbl_dieDesc.gameObject, false);
			}

			// player kill guide
			RefreshPlayerKillGuide();
			Game_ExFunc.sendYbEventStatistics("levelFailed", (Game_SaveLoad.rwPlayLevel + 1).ToString());
		}

		void OnDestroy() {
			// The tween must be killed here, or its setter would keep writing the HSB effect after
			// the screen is gone.
			if (_tween != null) { _tween.Kill(); }

			// stop screen effect
			if (!Glb<Game_CamMgr>.hasInst) { return; }
			Glb<Game_CamMgr>.Inst.screenEffectOff();
		}

		public void ui_btnReplay() {
			// Before the first-play guide is complete, replaying reloads the whole game instead of
			// restarting a level.
			if (!Game_SaveLoad.isGuideComplete("_guide_firstPlay")) {
                Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
                Destroy(gameObject);
                return;
            }

			// get target level
			Game_Level.changeLightFogWeather(Game_Level.rwInst.rData, "normal", "normal", "normal");

            bool isInDungeon    = Ex.isNotNull(Game_Level.rwInst.rMode);
            int rated_ori       = Game_SaveLoad.rwPlayLevel;
            int reach_ori       = Game_SaveLoad.rwClearLevel;
            int backLevel;
            Data_Level backLevelData;

			if (isInDungeon) {
				backLevel		= Game_SaveLoad.rwPlayLevel;
				backLevelData	= Vals.Inst.getLevelByIndex(backLevel);
			}
			else {
				// Outside dungeons, the same target level as the button label is used. backLevel
				// then becomes the checkpoint's one-based _id minus one; for example, _id "5"
				// gives index 4.
				backLevel		= (reach_ori >= rated_ori ? rated_ori : rated_ori - 1); 
				backLevel		= backLevel.max(0);
				backLevelData	= Vals.Inst.getCheckPointLevel(backLevel);
				if (backLevelData == null) { backLevelData = Vals.Inst.getLevelByIndex(0); }
				backLevel       = int.Parse(backLevelData._id) - 1;
			}
			// Clamps to 0 in both modes, so a negative play level never reaches changeToLevel.
			backLevel = backLevel.max(0);

			Ex_GameObject.to(_btnReplay, false);
			// restart
			_uiLoad.ui_show(_end, false).delayCallAbsLite(
				() => {
					// Copies go into locals because this object is destroyed at the end of this
					// callback, and another death screen's Start may replace the static _uiLoad
					// before the level-load callback runs.
					string fadeAni = _fade;
					Ui_LevelLoading uiLoad = _uiLoad;
					// load level
					Game_SaveLoad.rwPlayLevel = backLevel;
					// These mode flags are read before changeToLevel, and the completion callback
					// below uses these stored values.
					bool isInS3Space = Game_Event.isInS3Space;
					bool isInS4 = Season4.S4BattleManager.IsInRunning;
					bool isInS6 = Season6.S6BattleManager.IsInRunning;
					bool isInNewYear = NewYearBattleManager.IsInRunning;
					bool inSCompet = SCompet.SCBattleManager.running;
					if (inSCompet) {
						Season2.ASingleton<SCompet.SCBattleManager> .instance.OnExitFromOther ();
					}
					bool isSeason1Boss = (Game_Level.rwInst.rMode == "Game_Level_Season1Boss");
					if (isSeason1Boss) {
						Game_GlbFunc.screenLock("ui_msg_S1_Boss_fail", true, eScreenLock.msgBlink, "uiFx_arenaLoading", null);
					}
					// The second argument is true only when the return level is at or below the
					// cleared level.
					Game_Level.changeToLevel(backLevelData, backLevel <= reach_ori, eGame_Level_Change.baseLoading, null, null, 
						() => {
							// Outside dungeons, the battle UI and touch come back only after the
							// fade animation finishes, and the loading UI is then destroyed.
							if (!isInDungeon) {
								uiLoad.ui_show(fadeAni, false).delayCallAbsLite(() => {
									Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
									Glb<Ui_Battle>.Inst.wCanTouch = true;
									Ex_GameObject.safeDestory(uiLoad.gameObject);
								});
							}
							else{
								Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
								Glb<Ui_Battle>.Inst.wCanTouch = true;
								// For the Season1 boss, the game is almost frozen (time scale
								// 0.0001, DOTween at 0) and the magic book opens. If the book has
								// no global instance yet, it is created behind a loading screen
								// lock that its callback releases.
								if (isSeason1Boss) {
									Game_ExFunc.checkEquipUpgrade(true);
									Game_ExFunc.cancelTimeCtrl(false);
									Game_ExFunc.timeScaleSet(0.0001f);
									Ex.fmod_volume("bgm", 0.5f);
									DOTween.timeScale = 0;
									Game_GlbRtData._gStopLootTimeCost = true;
									if (!Game_SaveLoad.isGuideComplete("_hint_unlockAgentia")) {
									    Game_SaveLoad.setGuideComplete("_hint_unlockAgentia");
									}
									Glb<Game_CamMgr>.Inst.setCull(false);
									if (Glb.getGlbInst(Vals.Inst._ui_refs._uiMagicBook.loaded) == null) {
                                        Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_arenaLoading",
                                            () => {
                                                Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded).GetComponent<Ui_MagicBook>().IsOpen(true, false);
                                                Game_GlbFunc.screenLock("ui_loading", false, eScreenLock.msgBlink);
                                            }
                                            );
									}
                                    else {
                                        Glb.glbInst(Vals.Inst._ui_refs._uiMagicBook.loaded).GetComponent<Ui_MagicBook>().IsOpen(true, false);
									}
									// Clears the boss-fail screen lock raised before
									// changeToLevel.
									Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
								}
								else if (isInS3Space) {
									Ui_GameMode.OpenS3Ui();
								}
								else if (isInS4) {
									Ui_GameMode.OpenS4Ui();
								}
								else if (isInS6) {
									Ui_GameMode.OpenS6Ui();
								}
								else if (isInNewYear) {
									if (!Glb<Ui_GameActivity>.hasInst) {
										Glb.glbInst(Vals.Inst._ui_refs._uiGameActivity.loaded);
									}
									Glb<Ui_GameActivity>.Inst.ui_btnNewYear();
								}
								else if (!inSCompet) {
									if (isInDungeon) {
										Glb<Ui_Battle>.Inst.ui_btnOpenDungeonUi();
									}
								}
								// The dungeon path fades the loading UI after the mode UI is
								// opened, then destroys it.
								uiLoad.ui_show(fadeAni, false).delayCallAbsLite(
									() => {
										Ex_GameObject.safeDestory(uiLoad.gameObject);
									}
								);
							}
							// On both paths the battle UI ends up active; switching it off and on
							// makes Unity run OnDisable and OnEnable on its components.
							Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
							Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
						}, true);

					// Runs right after changeToLevel is called; the completion callback relies
					// only on captured locals and the static loading UI.
					Destroy(this.gameObject);
				}
			);
		}

		/// <summary>
		/// The top message controls the whole guide panel, while the bottom text is shown or hidden
		/// separately. The top text is only ever switched on here, because hiding the panel already
		/// hides it.
		/// </summary>
		public void RefreshPlayerKillGuide() {
			Vals_PlayerKillGuide.PlayerKillGuideResult killGuideTop = Vals_PlayerKillGuide.Inst.GetGuideMsg(true);
			if (killGuideTop != null) {
				_text_topKillGuideMsg.gameObject.SetActive(true);
				Ex.textSetLocal(_text_topKillGuideMsg, killGuideTop._langId);
			}
			_playerKillGuide.SetActive(killGuideTop != null);

			Vals_PlayerKillGuide.PlayerKillGuideResult killGuideBottom = Vals_PlayerKillGuide.Inst.GetGuideMsg(false);
			if (killGuideBottom != null) {
				Ex.textSetLocal(_text_bottomKillGuideMsg, killGuideBottom._langId, LangPack.rFontS);
			}
			_text_bottomKillGuideMsg.gameObject.SetActive(killGuideBottom != null);

			// The intro clip plays first, then ani_playerKillGuideLoot; none of it plays when no
			// top message exists.
			if (_playerKillGuide.activeSelf) {
				_killGuideAni.GetComponent<Ex_legacyAnimCtr>().Play("ani_playerKillGuideBegin", () => {
					_killGuideAni.GetComponent<Ex_legacyAnimCtr>().Play("ani_playerKillGuideLoot", null);
				});
			}
		}
		#endregion
	}
}
