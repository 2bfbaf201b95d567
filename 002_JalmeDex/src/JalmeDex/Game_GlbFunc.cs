/*
 * Gathers game-wide static helpers for a Unity game: a persistent screen-lock overlay with an
 * optional Spine animation, temporary screen masks, a full game reload, reward-string unpacking
 * that credits currencies, items and purchases, mapping of network error codes to localized
 * messages, and building and uploading arena role data as JSON. reloadGame locks the screen, masks
 * it and starts coReloadGame on the lazily created Loader. The coroutine freezes time, saves
 * prefs, runs clearBeforeReload, unlocks, runs resetGame, unloads assets and loads "loadingScene".
 * The fields _loader, _screenLock and _screenAni are shared across calls, and a non-null
 * _screenLock is what counts as "locked".
 */
using Season2;
using Season6;
using SeasonProperty;
using UnityEngine;
using CommonCode;
using System.Collections.Generic;
using System.Collections;
using System;
using Spine.Unity;
using DG.Tweening;
using FENNERA;

namespace JalmeDex
{
	/// <summary>
	/// 游戏用全局方法
	/// </summary>
	public static class Game_GlbFunc
	{
		/// <summary>
		/// Lazily created host for coroutines; it stays null until Loader is first read.
		/// </summary>
		static GlbLoader _loader;

		/// <summary>
		/// 游戏用挂载器,挂载可以break point和执行协动的挂载器
		/// </summary>
		static GlbLoader Loader
		{
			get
			{
				// The host GameObject is marked DontDestroyOnLoad, so coroutines started on it
				// keep running after coReloadGame loads a new scene.
				if (_loader == null)
				{
					GameObject go = new GameObject("Loader");
					_loader = go.AddComponent<GlbLoader>();
					GameObject.DontDestroyOnLoad(go);
				}
				return _loader;
			}

		}

		#region 屏蔽系统-绑定工具3

		/// <summary>
		/// The overlay instance; it stays non-null from the first lock until an unlock, and
		/// isScreenLocked reports exactly this.
		/// </summary>
		static GameObject _screenLock;
		/// <summary>
		/// The Spine animation currently shown in front of the screen; each new lock with an
		/// animation replaces it.
		/// </summary>
		static SkeletonAnimation _screenAni;

		/// <summary>
		/// With b true, shows or reuses the overlay, styles it, and optionally plays the animation
		/// at pfb/fx/{aniName}: "rc" once, then "xh" looping, with onAniEnd run when "rc"
		/// completes. With b false, destroys the overlay and plays "tc" on the current animation
		/// before destroying it. On unlock, onAniEnd runs only if an animation was present.
		/// </summary>
		public static void screenLock(this string msg, bool b = true, eScreenLock style = eScreenLock.msgBlink, string aniName = "", Action onAniEnd = null)
		{
			#region 解锁

			// Unlock path: the overlay is destroyed at once, while the animation gets an outro
			// before it is removed.
			if (!b)
			{
				if (_screenLock != null)
				{
					_screenLock.safeDestory();
					_screenLock = null;
				}
				
				if(_screenAni!=null)
				{
                    // The field is cleared before "tc" starts, so a lock issued during the outro
                    // creates a fresh animation instead of having it destroyed by this callback.
                    var delAni = _screenAni;
					_screenAni = null;
                    delAni.state.SetAnimation(0, "tc", false).Complete += ((e) =>
				    {
					    if (onAniEnd != null)
					    {
						    onAniEnd();
					    }
					    if (delAni == null)
					    {
						    return;
					    }
					    delAni.gameObject.safeDestory();
				    });
                }

				return;
			}

			#endregion

			// The prefab is instantiated only once and kept across scenes; later calls only
			// restyle the same instance.
			if (_screenLock == null)
			{
				_screenLock = GameObject.Instantiate(ResLoader.Load<GameObject>("ui/Ui_ScreenLock"));
				GameObject.DontDestroyOnLoad(_screenLock);
			}

			if (_screenLock != null)
			{
				// msgBlink and msgNotBlink both use a half-transparent black mask and differ only
				// in which text object shows the message. Any other style, none included, uses a
				// clear mask and hides both texts, so input is still blocked but nothing is
				// visible.
				if (style == eScreenLock.msgBlink)
				{
					_screenLock.uiImage("mask").color = new Color(0, 0, 0, 0.5f);
					_screenLock.uiText("msgBlink").gameObject.to(true);
					_screenLock.uiText("msgBlink").textSetLocal(msg, LangPack.rFontS);
					_screenLock.uiText("msg").gameObject.to(false);
				}
				else if (style == eScreenLock.msgNotBlink)
				{
					_screenLock.uiImage("mask").color = new Color(0, 0, 0, 0.5f);
					_screenLock.uiText("msg").gameObject.to(true);
					_screenLock.uiText("msg").textSetLocal(msg, LangPack.rFontS);
					_screenLock.uiText("msgBlink").gameObject.to(false);
				}
				else
				{
					_screenLock.uiImage("mask").color = Color.clear;
					_screenLock.uiText("msg").gameObject.to(false);
					_screenLock.uiText("msgBlink").gameObject.to(false);
				}

				// The two ring images show for every style except none.
				if (style != eScreenLock.none)
				{
					_screenLock.uiImage("Ring").gameObject.to(true);
					_screenLock.uiImage("Ring_s").gameObject.to(true);
				}
				else
				{
					_screenLock.uiImage("Ring").gameObject.to(false);
					_screenLock.uiImage("Ring_s").gameObject.to(false);
				}
				// With no animation name the lock ends here, and any animation from an earlier
				// lock keeps playing.
				if (aniName.isNull())
				{
					return;
				}
				else
				{
					string str = string.Format("pfb/fx/{0}", aniName);
					var screenAni = CommonCode.ResLoader.Load<SkeletonAnimation>(str);
					// A missing prefab at that path also leaves the overlay up with no new
					// animation.
					if (screenAni == null)
					{
						return;
					}
					// The previous animation plays its "tc" outro and destroys itself; this call's
					// onAniEnd is not attached to it.
					if (_screenAni != null)
					{
						var delAni = _screenAni;
						_screenAni = null;
						delAni.state.SetAnimation(0, "tc", false).Complete += (e) =>
						{
							if (delAni == null)
							{
								return;
							}
							delAni.gameObject.safeDestory();
						};
					}

					// The clone is parented under the front-screen root with its local transform
					// reset, so it sits at that root's origin at unit scale.
					_screenAni = GameObject.Instantiate(screenAni);
					_screenAni.transform.parent = Ex_ScreenFront.rRoot;
					_screenAni.transform.localPosition = Vector3.zero;
					_screenAni.transform.localEulerAngles = Vector3.zero;
					_screenAni.transform.localScale = new Vector3(1, 1, 1);
					// Tracks are cleared so "rc" starts cleanly.
					_screenAni.state.ClearTracks();
					// After "rc" completes, "xh" loops on whatever animation the field holds at
					// that moment; if an unlock has cleared the field, nothing loops.
					_screenAni.state.SetAnimation(0, "rc", false).Complete += (e) =>
						{
							{
								if (onAniEnd != null)
								{
									onAniEnd();
								}
								if (_screenAni != null)
								{
									_screenAni.state.SetAnimation(0, "xh", true);
								}
							}
						};
					// A zero-time update applies the first pose of "rc" right away instead of
					// waiting for the next frame.
					_screenAni.Update(0);
				}

			}
		}

		/// <summary>
		/// reloadGame checks this to refuse a second reload while the first one holds the lock.
		/// </summary>
		public static bool isScreenLocked()
		{
			return _screenLock != null;
		}


		#endregion

		#region 屏蔽系统-临时屏蔽绘制流程

		/// <summary>
		/// Instantiates the screen-mask prefab and sets the duration of its alpha tween. The
		/// instance is not tracked here, and sortOrder (999 by default) places its canvas above
		/// lower-ordered ones.
		/// </summary>
		public static void screenMask(this float duration, int sortOrder = 999)
		{
			GameObject go = CommonCode.ResLoader.Load<GameObject>("ui/Ui_ScreenMask");
			Ex.log(string.Format("screenMask {0}", go), Color.red);
			GameObject scrMask = GameObject.Instantiate(go);
            scrMask.GetComponent<TweenAlpha_uGui>().setDuration(duration);
			scrMask.GetComponent<Canvas>().sortingOrder = sortOrder;
		}

		/// <summary>
		/// Same mask, but with the alpha tween disabled so it does not animate. reloadGame's call
		/// screenMask(999) resolves to this int overload.
		/// </summary>
		public static void screenMask(int sortOrder = 999)
		{
			GameObject go = CommonCode.ResLoader.Load<GameObject>("ui/Ui_ScreenMask");
			Ex.log(string.Format("screenMask {0}", go), Color.red);
			GameObject scrMask = GameObject.Instantiate(go);
            scrMask.GetComponent<TweenAlpha_uGui>().enabled = false;
			scrMask.GetComponent<Canvas>().sortingOrder = sortOrder;
		}

		#endregion

		#region ==== 外部接口、重新登陆用 ====

		/// <summary>
		/// 清PlayerPrefas 这里清是有目的的，因为做过模糊判断条件的处理，下个号再登陆，检测到版本为空的情况下如果判断失败会不稳定(老号会判别为新号)
		/// </summary>
		public static void PlayerPrefsDeleteAll()
		{
			ResolutionSettings.ResolutionManager resolutionManager = new ResolutionSettings.ResolutionManager();
			ResolutionSettings.ResolutionOption resolution = resolutionManager.GetCurrentResolution();
			ResolutionSettings.DisplayMode displayMode = resolutionManager.GetCurrentDisplayMode();
			PlayerPrefs.DeleteAll();
			if (Vals.Inst._versionType._curVersion == versionType.Steam)
			{
				resolutionManager.ApplySettings(resolution.Width, resolution.Height, displayMode);
			}
		}

		/// <summary>
		/// Starts a full reload into the given save slot. The synchronous part blocks input and
		/// stops sound, guides and autosave; the teardown runs in coReloadGame over several frames.
		/// </summary>
		public static void reloadGame(int useSlotIndex)
		{
			// Any active lock blocks the reload, including the one this method sets a few lines
			// below.
			if (isScreenLocked())
				return;

			//立即重置全局数据,让Finalizer模块可以参与运算.
			Shimmer.SingletonFactory.Destroy();

			if (Glb<Game_LightMgr>.hasInst)
			{
				Glb<Game_LightMgr>.Inst.changeFog("reloadgame");
			}
			// Setting the lock here is what makes a repeated call return early until coReloadGame
			// unlocks.
			screenLock(Ex.local("ui_screenMsg_connecting"), true);
			SndMgr_Fmod.stopAllAudio();

			if (Ui_Guide.isInGuide())
			{
				Ui_Guide.hideGuide();
			}

			if (Glb<Ui_ForgeDetail>.hasInst)
			{
				Glb<Ui_ForgeDetail>.Inst.ui_destroy();
			}

			// Autosave stays off through the whole reload; coReloadGame sets it to false again
			// after cleanup.
			SaveLoad._allowAutoSave = false;

			screenMask(999);

			// The coroutine runs on the persistent Loader because scene objects are torn down and
			// the scene is replaced while it runs.
			Loader.StartCoroutine(coReloadGame(useSlotIndex));
		}

		/// <summary>
		/// 切换区服前的清理
		/// </summary>
		static void clearBeforeReload()
		{
			// Coroutines and tweens are stopped first, so nothing keeps running against the roles,
			// map, level and saves that are cleared afterwards.
			if (Game_Level.rIsInLevel)
				Game_Level.rwInst.StopAllCoroutines();

			Glb.stopAllCo();//停止所有协动,UI全局和游戏全局的都在此.

			DOTween.Clear(false);

			clearUi();//销毁一些特殊类的引用;

			Glb.gcCollect(false);

			GameRolesManager.clearAll(false, true);
			GameRolesManager.freeze = false;

			Game_TileMap.clear();
			Game_Level.unload();
			Game_Env.reset();
			GameState.clearStates();

			Ex_DataNetOp.cleanLocalSaveInfoList();

			Game_SaveLoad.cleanLocalSave();
			Game_AccountSaveLoad.Inst.gameObject.safeDestory();

			if (Vals_Task.hasInst)
			{
				Vals_Task.Inst.Clear();
			}

			if (Vals_GuideMan.hasInst)
			{
				Vals_GuideMan.Inst.StopAllCoroutines();
			}

			if (NetSeasonRace.hasInst)
				NetSeasonRace.rInst.ClearData();

			if (Glb<Game_LightMgr>.hasInst)
			{
				Glb<Game_LightMgr>.Inst.clear();
			}

			if (Glb<Game_CamMgr>.hasInst)
			{
				Glb<Game_CamMgr>.Inst.screenEffectOff();
			}

			// Left true through cleanup so destroy handlers treat the teardown as a quit;
			// coReloadGame sets it back to false after the unlock.
			Glb._isQuiting = true;	//如果有销毁物体,当作退出,强制自动保存装置
		}

		/// <summary>
		/// 销毁各种挂载
		/// 销毁一些可以跨场景的Player Pref 绑定.
		/// </summary>
		static void clearUi()
		{
			// Instance references are cleared first, then any loading screens still in the scene
			// are found and destroyed.
			Glb.glbInstClear();//自动清除所有全局和关卡的instance引用.

			Ui_LevelLoading[] uis = GameObject.FindObjectsOfType<Ui_LevelLoading>();
			foreach (Ui_LevelLoading ui in uis)
			{
				// Entries destroyed earlier in this loop or by other code may already be null.
				if (ui == null)
					continue;
				ui.gameObject.safeDestory();
			}
		}

		/// <summary>
		/// Each WaitForEndOfFrame separates the steps by a frame: freeze time, store the slot and
		/// save prefs, clean up, unlock and reset, then unload assets and load the loading scene.
		/// </summary>
		static IEnumerator coReloadGame(int useSlotIndex)
		{
			// Both game time and DOTween time are set to zero so nothing advances during teardown;
			// resetGame sets both back to 1.
			Game_ExFunc.timeScaleSet(0);
			DOTween.timeScale = 0;
			yield return new WaitForEndOfFrame();

			// The slot is stored before cleanup so the next load picks up the requested slot.
			Game_SaveLoad.rwNetLoadSlot = useSlotIndex;

			PlayerPrefs.Save();	//显式保存

			yield return new WaitForEndOfFrame();

			clearBeforeReload();

			yield return new WaitForEndOfFrame();

			screenLock("", false);//屏蔽清除很快,但是绘制线程快照是需要一帧,所以不能抛给下一帧.

			// The quit flag set by clearBeforeReload is cleared so the new session is not treated
			// as quitting.
			SaveLoad._allowAutoSave = false;
			Glb._isQuiting = false;

			resetGame();

			yield return new WaitForEndOfFrame();
			ResLoader.ReleaseSceneHandles();
			yield return ResLoader.UnloadUnusedAssets();

			// After the scene handles and unused assets are released, a garbage collection runs
			// before the new scene is loaded.
			Resources.UnloadUnusedAssets();
			System.GC.Collect();

			// The hot-update package loads the scene when one exists; otherwise the built-in
			// SceneManager does.
			if (HotUpdateContext.Package != null)
			{
				yield return HotUpdateContext.Package.LoadSceneAsync("loadingScene");
			}
			else
			{
				UnityEngine.SceneManagement.SceneManager.LoadScene("loadingScene");
			}

		}
		/// <summary>
		/// Restores runtime globals to a fresh-start state. BGM volume is set back to 1 before the
		/// BGM is stopped, and the save singletons are destroyed only if they exist, while
		/// CheckManager is destroyed without a check.
		/// </summary>
		public static void resetGame()
		{
			Game_GlbRtData.restGVal();

			Game_ExFunc.timeScaleSet(1);
			Game_SaveLoad._rtIsFirstGameStart = true;//不上传换区，因为会重新动作
			Game_SaveLoad._rtIsFirstPopWindows = true;
			DOTween.Clear(false);
			DOTween.timeScale = 1;
			GameState.clearStates();
			Ex.fmod_volume("bgm", 1.0f);
			Ex.fmod_stop("bgm");

			GameRolesManager.clearAll(false, false);
			Game_Level.reset();
			Game_Env.reset();

			if (SPSave.rHasInstance)
			{
				SPSave.instance.gameObject.safeDestory();
			}
			if (SeasonCardSave.rHasInstance)
			{
				SeasonCardSave.instance.gameObject.safeDestory();
			}
			if (WarehouseSave.rHasInstance)
			{
				WarehouseSave.instance.gameObject.safeDestory();
			}

			CheckManager.instance.gameObject.safeDestory();
			LegendPropForgeSave.Recycle();
		}
		#endregion

		#region ==== 有奖问卷 ====

		/// <summary>
		/// 奖励解包
		/// </summary>
		/// <param name="giftStr"></param>
		/// <param name="splitChar"></param>
		/// <param name="isNotTrue"></param>
		public static List<string[]> unpackGift(this string giftStr, char splitChar = ',', bool isNotTrue = false, GA_itemType itemType = GA_itemType.arena, string gaItemID = "default")
		{
			// Collects every parsed entry except those containing "IAP_"; this list is the return
			// value.
			var an = new List<string[]>();
			// Example with splitChar ';': "gold+100;item+sword,3" yields the entries
			// ["gold","100"] and ["item","sword,3"]. The "item" kind splits its second field on
			// ',', so it needs a different splitChar to carry a count.
			string[] giftList = giftStr.Split(splitChar);
			foreach (string abc in giftList)
			{
				string[] cc = abc.Trim().Split('+');
                // The whole entry is searched for "IAP_", so purchase entries are applied but
                // never returned.
                if(!abc.Contains("IAP_"))
                    an.Add(cc);
				// With isNotTrue set, entries are only parsed and returned, nothing is credited,
				// and IAP entries then leave no trace.
				if (isNotTrue)
					continue;

				// The first '+' field selects the reward kind; unknown kinds reach default and are
				// only returned.
				string type = cc.getVal(0, "");
				switch (type)
				{
					case "gold":
						{
							// Gold, gem and coin amounts are registered with the cheat check
							// before being added; seasonCoin is added without it.
							Ex_CheatCheck.Inst.legalAddSource(eCheckType.gold, cc.getVal(1, 0), "unpackGift");
							Game_SaveLoad.rwGold += cc.getVal(1, 0);
							break;
						}
					case "gem":
						{
							Ex_CheatCheck.Inst.legalAddSource(eCheckType.gem, cc.getVal(1, 0), "unpackGift");
							Game_SaveLoad.rwGem += cc.getVal(1, 0);
							//GA Event 钻石获取资源
							Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Source, cc.getVal(1, 0), itemType, gaItemID);
							break;
						}
					case "coin":
						{
							Ex_CheatCheck.Inst.legalAddSource(eCheckType.coin, cc.getVal(1, 0), "unpackGift");
							// Coin rewards go to the non-event coin value.
							Game_SaveLoad.wNotEventCoin += cc.getVal(1, 0);
							break;
						}
					case "seasonCoin":
						{
							Game_SaveLoad.rwSeasonCoin += cc.getVal(1, 0);
							break;
						}
					case "skin":
						{
							string skinName = cc.getVal(1, "");
							// A skin is granted only when its prefab is found; otherwise the entry
							// is skipped.
							if (Ui_SkinChange.getSkinPfb(skinName) != null)
							{
								Game_SaveLoad.addItem(skinName, 1, true);
							}
							break;
						}
					case "capsuleToysTicket":
						GActivity_CapsuleToysConfig.rInfo.AddTicket(false, cc.getVal(1, 0));
						break;
					case "capsuleToysHighTicket":
						GActivity_CapsuleToysConfig.rInfo.AddTicket(true, cc.getVal(1, 0));
						break;
					case "cookingWorkshopTicket":
						GActivity_CookingWorkshop.rInfo.AddTicket(false, cc.getVal(1, 0));
						break;
					case "cookingWorkshopHighTicket":
						GActivity_CookingWorkshop.rInfo.AddTicket(true, cc.getVal(1, 0));
						break;
					case "wheelDiscContestDice":
						GActivity_WheelDiscContest.instance.AddDice(cc.getVal(1, 0), false);
						break;
					case "wheelDiscContestDiceHigh":
						GActivity_WheelDiscContest.instance.AddDice(cc.getVal(1, 0), true);
						break;
					case "item":
						{
							string[] itemProp = cc.getVal(1, "").Split(',');

							// The continue statements in this case move on to the next entry,
							// which here has the same effect as break.
							if (itemProp.Length == 0)
							{
								continue;
							}
							else
							{
								string itemName = itemProp[0];
								var isPfb = Game_Item.getPfb(itemName);
								if (isPfb == null)
								{//不存在
									continue;
								}

								int giveCount = 1;//发放的数量

								if (itemProp.Length > 1)
								{
									// A count that fails to parse keeps the default of 1; e.g.
									// "sword,x" grants one sword.
									try
									{
										giveCount = int.Parse(itemProp[1]);
									}
									catch
									{
									}
								}
								//读装备品质
								for (int forCount = 0; forCount < giveCount; forCount++)
								{
									// One unit is generated per loop pass, so a count of 3 for an
									// equip creates three separately generated equips. Equips read
									// their quality from field 2 and their node index from field
									// 3, while runes read their node index from field 2.
									Game_Item gi = isPfb.GetComponent<Game_Item>();
									if(gi.rType == eItemType.equip)
									{
										eItemQuality quality = cc.getVal(2, "").toEnum<eItemQuality>();
										int itemNodeIndex = cc.getVal(3, 1);
										Game_SaveLoad.addItem(Game_ItemEquip.genNewEquip(isPfb.name, itemNodeIndex, quality, "none"), 1, true);
									}
									else if (gi.rType == eItemType.rune)
									{
										int itemNodeIndex = cc.getVal(2, 1);
										Game_SaveLoad.addItem(Game_ItemRune.genNewRune(isPfb.name, itemNodeIndex), 1, true);
									}
									else
									{
										Game_SaveLoad.addItem(itemName, 1, true);
									}
								}

							}
							break;
						}
					case "goods":
						{
							string itemName = cc.getVal(1, "");
							var isPfb = Game_Item.getPfb(itemName);

							if (isPfb == null)
							{//不存在
								continue;
							}

							Game_Item giPfb = isPfb.GetComponent<Game_Item>();
							// Equips and runes are rejected for "goods"; they can only come
							// through "item".
							if (giPfb.rType == eItemType.equip || giPfb.rType == eItemType.rune)
							{//装备不允许奖励,避免展现错误.
								continue;
							}

							// The count comes from field 2, e.g. "goods+potion+5" adds five
							// potions after registering them with the cheat check.
							int giveCount = cc.getVal(2, 1);//发放的数量
							Ex_CheatCheck.Inst.legalAddSource(itemName, giveCount, "unpackGift");
							Game_SaveLoad.addItem(itemName, giveCount, true);
							break;
						}
					case "IAP_monGift1":
						{
							Game_SaveLoad.activeMonthlyGift(Vals_IAPCfg.Inst.getIapCfg("monGift1")._monthlyGift);

							Ex.showTip(Ex.local("tips_redeem_Iap_monGift1"), Color.green);
							break;
						}
					case "IAP_seasonCard":
						{
							Game_SaveLoad.SetSeasonCardVal("high", (int)Vals.Inst._exVals._seasonNumber, "0");

							Ex.showTip(Ex.local("tips_redeem_Iap_seasonCard"), Color.green);
							break;
						}
					case "IAP_giftUncle":
						{
							Game_SaveLoad.rwIsPayNovicesReward = true;
							Ex.showTip(Ex.local("tips_redeem_Iap_giftUncle"), Color.green);
							break;
						}
					case "headPortrait":
						{
							string headID = cc.getVal(1, "");
							// The head portrait is saved only if its ID exists in the config and
							// AddHead returns true; the account save is then written at once.
							if (Vals_HeadPortrait.Inst.GetData(headID) == null) break;

							var headSave = Game_AccountSaveLoad.GetHeadPortraitSave();
							if (!headSave.AddHead(headID)) break;
							Game_AccountSaveLoad.SetHeadPortraitSave(headSave);
							Game_AccountSaveLoad.save(true);
						}
						break;
					case "IAP_minebooster":
						{
							// Ex.min caps the added hoes and sweeps at the configured maxima, so a
							// config adding 10 with a cap of 6 adds 6. Every ore index then
							// receives _addEachOreCount, and the save is written immediately.
							S6Dao.AddHoe(Ex.min(MineBoosterIapConfig.Data._addHoleCount, (int)SingletonConfig<S6Config>.instance.data.maxHole));
							S6Data.Data.rwSweepCount += Ex.min(MineBoosterIapConfig.Data._addSweepCount, (int)MineBoosterIapConfig.Data._maxSweepCount);
							S6Data.Data.mineBoosterIapNum += (int)MineBoosterIapConfig.Data._upgradeOreCount;
							for (int i = 0; i < S6Data.Data.oreLeng; i++)
							{
								S6Data.Data.AddOreCount(i, MineBoosterIapConfig.Data._addEachOreCount);
							}
							Game_SaveLoad.save(true);
							Ex.showTip(Ex.local("tips_redeem_Iap_minebooster"), Color.green);
							break;
						}
					case "IAP_monthlymine":
						{
							Game_SaveLoad.activeMonthlyGift("s6MonGift");

							Ex.showTip(Ex.local("tips_redeem_Iap_monthlymine"), Color.green);
							break;
						}
					case "IAP_AccumulateGA":
						// The second field is read as a float amount for the accumulated-purchase
						// activity.
						Vals_GameActivity.Inst.AddAccumulateIap(cc.getVal(1, 0f));
						break;
					case "IAP_PrivilegePackage":
						PrivilegePackageIapConfig.ePrivilegePackageType privilegePackageType;
						privilegePackageType = cc.getVal(1, "").toEnum<PrivilegePackageIapConfig.ePrivilegePackageType>();
						PrivilegePackageIapConfig.instance.AddPrivilegeLv(privilegePackageType, 1);
						Ex.showTip(Ex.local("tips_redeem_Iap_PrivilegePackage"), Color.green);
						break;
					case "IAP_CapsuletoysPackage":
						// The stage index is 0-based while the tip key suffix is 1-based: stage 0
						// selects "tips_redeem_Iap_CapsuletoysPackage1".
						int stage = cc.getVal(1, 0);
						CapsuletoysPackageIapConfig.instance.PurchaseSucceed(stage);
						Ex.showTip(Ex.local("tips_redeem_Iap_CapsuletoysPackage" + (stage + 1)), Color.green);
						break;
					case "IAP_CookingWorkshop":
						int stage1 = cc.getVal(1, 0);
						CookingWorkshopIapConfig.instance.PurchaseSucceed(stage1);
						Ex.showTip(Ex.local("tips_redeem_Iap_cookingWorkshopPackage" + (stage1 + 1)), Color.green);
						break;
					case "IAP_WheelDiscContest":
						int stage2 = cc.getVal(1, 0);
						WheelDiscContestIapConfig.instance.PurchaseSucceed(stage2);
						Ex.showTip(Ex.local("tips_redeem_Iap_wheelDiscContestPackage" + (stage2 + 1)), Color.green);
						break;
					case "IAP_newSeasonCard":
						SingletonConfig<SeasonCardConfig>.instance.PurchaseSucceed();
						break;
					case "s3Ticket":
						// A missing ID falls back to "s3_ticket", which adds general tickets.
						// Otherwise field 3 chooses between hidden-boss tickets and regular boss
						// tickets for that boss ID, and field 2 gives the amount.
						var bossBattleID = cc.getVal(1, "s3_ticket");
						var ticket = cc.getVal(2, 0);
						var isHideBossBattle = cc.getVal(3, false);//是否是隐藏boss挑战
						if (bossBattleID == "s3_ticket")
						{
							Season3.Season3Dao.AddTicket(ticket);
						}
						else if (isHideBossBattle)
						{
							Season3.Season3Dao.AddHideBossBattleTicket(bossBattleID, ticket);
						}
						else
						{
							Season3.Season3Dao.AddBossTicketCount(bossBattleID, ticket);
						}
						break;
					default:
						break;
				}
			}
			return an;
		}

		#endregion

		#region ==== 网络 快捷通讯 ====

		/// <summary>
		/// 错误编码转换为本地化key
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		static string errorCodeToMsg(this int code)
		{
			switch (code)
			{
				case 1:
					return "tip_net_failed";
				case 2:
					return "tip_net_timeOut";
				case 3:
					return "tip_net_notLogin";
				case 4:
					return "tip_net_accountExist";
				case 5:
					return "tip_net_accountNotExist";
				case 6:
					return "tip_net_psdError";
				case 7:
					return "tip_net_notMatch";
				case 8:
					return "tip_net_ban";
				case 9:
					return "tip_net_loginAgain";
				case 10:
					return "tip_net_thumbAgain";
				case 11:
					return "tip_net_verOld";
				case 1001:
					return "tip_net_notExist";
				case 1002:
					return "tip_net_expired";
				case 1003:
					return "tip_net_collectedByOther";
				case 1004:
					return "tip_net_collectedBySelf";
				default:
					return "";
			}
		}

		/// <summary>
		/// Shows a yellow localized tip only when the code maps to a key.
		/// </summary>
		public static void errorCodeTip(this int code)
		{
			string msg = errorCodeToMsg(code);
			if (msg.isNotNull())
			{
				Ex.showTip(Ex.local(msg), Color.yellow, true);
			}
		}

		/// <summary>
		/// Opens an "error" message box with the mapped key and the given buttons and callbacks;
		/// unmapped codes open nothing.
		/// </summary>
		public static void errorCodeMsgBox(this int code, string btnText = "", bool noCancelBtn = true, Action onOk = null, Action onCancel = null)
		{
			string msg = errorCodeToMsg(code);
			if (msg.isNotNull())
			{
				"error".popMsgBox(msg, btnText, noCancelBtn, onOk, onCancel);
			}
		}

		#endregion

		#region ==== 排位赛-保存数据 ====

		/// <summary>
		/// Treats slot 0 of the equip array as the weapon. It loads the equip's save string and
		/// returns the first space-separated word of its subtype, or an empty tag when the slot is
		/// empty or not a string.
		/// </summary>
		static string getWpTag(object[] equips)
		{
			string wpTag = "";
			string wpInfo = equips[0] as string;
			if (wpInfo.isNotNull())
			{
				string[] itemData = Ex.toItemData(wpInfo);
				Game_ItemEquip ei = (Game_Item.getPfb(itemData[0]) as Game_ItemEquip);
				wpTag = Game_ItemEquip_Save.loadStr(itemData[1]).getSubType(ei).Split(' ')[0];
			}

			return wpTag;
		}

		/// <summary>
		/// 生成本次状态-最新的位置竞技角色数据
		/// </summary>
		public static ArenaRoleInfo CreateArenaRoleInfo()
		{
			ArenaRoleInfo newArenaRoleInfo = new ArenaRoleInfo()
			{
				_userId = Game_SaveLoad.rCurSlotRoleInfo.id,
				_roleName = Game_SaveLoad.rwRoleName,
				_arenaLv = Game_SaveLoad.rArenaLv,
				_arenaScore = Game_SaveLoad.rwArenaScore,
				_arenaTag = Game_SaveLoad.rwArenaTag,
				_roleLv = Game_SaveLoad.rwRoleLv,
				_serverName = DataNet.DataNetManager.nowServerName,
				_roleData = CreateArenaData()
			};
			return newArenaRoleInfo;
		}

		/// <summary>
		/// 生成本次状态-最新的位置竞技配置
		/// </summary>
		public static string CreateArenaData()
		{
			int qualityLv;
			return CreateArenaData(out qualityLv);
		}

		/// <summary>
		/// Returns the arena JSON and outputs the highest equip quality as an int, 0 when no slot
		/// holds a valid equip; e.g. slots with qualities 2, 4 and 3 output 4. The V2 format, with
		/// season and newcomer data, is used once seasons are unlocked; otherwise the older format
		/// is used.
		/// </summary>
		public static string CreateArenaData(out int eqQuality)
		{
			object[] equips = Game_SaveLoad.rEquips;
			Hashtable perks = Game_SaveLoad.getPerks(true);
			string wpTag = getWpTag(equips);
			int roleLv = Game_SaveLoad.rwRoleLv;

			string jsonStr = "";
			eqQuality = 0;
			for (int i = 0; i < equips.Length; i++)
			{
				string equipSave = equips[i] as string;
				if (equipSave.isNotNull())
				{
					string[] itemData = Ex.toItemData(equipSave);
					// Equips whose prefab is not found do not count toward the quality.
					if (Game_Item.getPfb(itemData[0]) == null)//不存在
					{
						continue;
					}

					Game_ItemEquip_Save ies = Game_ItemEquip_Save.loadStr(itemData[1]);
					if ((int)ies._quality > eqQuality)
					{
						eqQuality = (int)ies._quality;
					}

				}
			}
			if (Check.isSeasonUnlocked())
			{
				ArenaRoleInfo_SubDataV2 arenaData = new ArenaRoleInfo_SubDataV2();
				arenaData._equips = equips;
				arenaData._perks = perks;
				arenaData._reachLv = Game_SaveLoad.rwEndlessRecordLevel;
				arenaData._exp = Game_SaveLoad.rwExp;
				arenaData._skins = Game_SaveLoad.rSkins;
				arenaData._s2Value = S2PlayerEffectAddListener.GetNowAddData();
				arenaData._spSaveData = SPSave.instance.GetArenaSpSaveData();
				arenaData._dungeonProc = Vals.Inst.getDungeonProc();

				string allRankStr = string.Empty;
				string seasonRankStr = string.Empty;
				// Builds "id:rank," pairs for every configured season, keeping the trailing comma;
				// e.g. two seasons s1 and s2 with ranks 5 and 0 give "s1:5,s2:0,".
				for (int index = 0; index < Vals_SeasonAward.Inst.GetDataLeng(); index++)
				{
					var seasonData = Vals_SeasonAward.Inst.GetIndexData(index);
					int rank = Game_SaveLoad.GetSeasonAllRank(seasonData._seasonID);
					allRankStr += $"{seasonData._seasonID}:{rank},";

					rank = Game_SaveLoad.GetSeasonNewPlayRank(seasonData._seasonID);
					seasonRankStr += $"{seasonData._seasonID}:{rank},";
				}
				arenaData._historicalSeasonData._allRankStr = allRankStr;
				arenaData._historicalSeasonData._seasonRankStr = seasonRankStr;
				arenaData._historicalSeasonData._newcomerRank = Game_SaveLoad.GetNewcomerRankFinalRank();

				SeasonInfoData _tempInfoData = new SeasonInfoData();
				_tempInfoData._sId = Game_SaveLoad.rwSeasonIndex;
				_tempInfoData._sScore = Game_SaveLoad.achievementScore;
				arenaData._seasonData = _tempInfoData;
				arenaData._headid = Game_SaveLoad.rwHeadIconId;
				arenaData._historicalSeasonData._scompetCups.AddRange(SCompet.SCData.Data.GetAllCups());

				// Extra skill data is included only while a level with a player is loaded.
				if (Game_Level.rIsInLevel && Game_Level.rwInst.rPlayer != null)
				{
					var exData = Game_Level.rwInst.rPlayer.RSkillEcData;
					arenaData._exData = exData;
				}

				jsonStr = CommonCode.JsonRW.saveStr(arenaData, false);
			}
			else
			{
				ArenaRoleInfo_SubData arenaData = new ArenaRoleInfo_SubData();
				arenaData._equips = equips;
				arenaData._skins = Game_SaveLoad.rSkins;
				arenaData._s2Value = S2PlayerEffectAddListener.GetNowAddData();
				arenaData._spSaveData = SPSave.instance.GetArenaSpSaveData();
				arenaData._perks = perks;
				arenaData._reachLv = Game_SaveLoad.rwEndlessRecordLevel;
				Ex.log($"赛季等级 level = {arenaData._reachLv}", Color.red);
				arenaData._exp = Game_SaveLoad.rwExp;
				arenaData._dungeonProc = Vals.Inst.getDungeonProc();
				string allRankStr = string.Empty;
				string seasonRankStr = string.Empty;
				for (int index = 0; index < Vals_SeasonAward.Inst.GetDataLeng(); index++)
				{
					var seasonData = Vals_SeasonAward.Inst.GetIndexData(index);
					int rank = Game_SaveLoad.GetSeasonAllRank(seasonData._seasonID);
					allRankStr += $"{seasonData._seasonID}:{rank},";

					rank = Game_SaveLoad.GetSeasonNewPlayRank(seasonData._seasonID);
					seasonRankStr += $"{seasonData._seasonID}:{rank},";
				}
				arenaData._historicalSeasonData._allRankStr = allRankStr;
				arenaData._historicalSeasonData._seasonRankStr = seasonRankStr;
				arenaData._historicalSeasonData._newcomerRank = Game_SaveLoad.GetNewcomerRankFinalRank();
				arenaData._headid = Game_SaveLoad.rwHeadIconId;
				arenaData._historicalSeasonData._scompetCups.AddRange(SCompet.SCData.Data.GetAllCups());

				if (Game_Level.rIsInLevel && Game_Level.rwInst.rPlayer != null)
				{
					var exData = Game_Level.rwInst.rPlayer.RSkillEcData;
					arenaData._exData = exData;
				}

				jsonStr = CommonCode.JsonRW.saveStr(arenaData, false);
			}
			return jsonStr;
		}

		/// <summary>
		/// 保存竞技数据到服务器
		/// </summary>
		public static void saveArenaData(Action onOk = null, Action onFail = null)
		{
			int qualityLv;
			string jsonStr = CreateArenaData(out qualityLv);
			string wpTag = getWpTag(Game_SaveLoad.rEquips);
			int roleLv = Game_SaveLoad.rwRoleLv;
			Ex_DataNetOp.setArenaData(Game_SaveLoad.rwNetSaveSlot
				, Game_SaveLoad.rArenaLv, Game_SaveLoad.rwArenaScore, wpTag, roleLv, qualityLv, jsonStr
				, onOk, onFail);
		}

		/// <summary>
		/// 保存竞技场简略信息
		/// </summary>
		public static void saveArenaData_lvScore()
		{
			// Uploads only arena level and score, with empty callbacks, so the outcome is not
			// observed.
			Ex_DataNetOp.setArenaData(Game_SaveLoad.rwNetSaveSlot
				, Game_SaveLoad.rArenaLv, Game_SaveLoad.rwArenaScore, () => { }, () => { });
		}

		/// <summary>
		/// Builds the older ArenaRoleInfo_SubData format directly, without the season-unlock check
		/// and without _newcomerRank. It scans quality the same way and uploads the tag, level,
		/// quality and JSON, but not arena level or score, with empty callbacks.
		/// </summary>
		public static void saveArenaData_roleInfo()
		{
			object[] equips = Game_SaveLoad.rEquips;
			Hashtable perks = Game_SaveLoad.getPerks(true);
			string wpTag = getWpTag(equips);
			int roleLv = Game_SaveLoad.rwRoleLv;
			ArenaRoleInfo_SubData arenaData = new ArenaRoleInfo_SubData();
			int qualityLv = 0;
			for (int i = 0; i < equips.Length; i++)
			{
				string equipSave = equips[i] as string;
				if (equipSave.isNotNull())
				{
					string[] itemData = Ex.toItemData(equipSave);
					if (Game_Item.getPfb(itemData[0]) == null)//不存在
					{
						continue;
					}

					Game_ItemEquip_Save ies = Game_ItemEquip_Save.loadStr(itemData[1]);
					if ((int)ies._quality > qualityLv)
					{
						qualityLv = (int)ies._quality;
					}

				}
			}
			arenaData._equips = equips;
			arenaData._skins = Game_SaveLoad.rSkins;
			arenaData._perks = perks;
			arenaData._s2Value = S2PlayerEffectAddListener.GetNowAddData();
			arenaData._spSaveData = SPSave.instance.GetArenaSpSaveData();
			arenaData._reachLv = Game_SaveLoad.rwEndlessRecordLevel;
			arenaData._dungeonProc = Vals.Inst.getDungeonProc();
			arenaData._exp = Game_SaveLoad.rwExp;
			string allRankStr = string.Empty;
			string seasonRankStr = string.Empty;
			for (int index = 0; index < Vals_SeasonAward.Inst.GetDataLeng(); index++)
			{
				var seasonData = Vals_SeasonAward.Inst.GetIndexData(index);
				int rank = Game_SaveLoad.GetSeasonAllRank(seasonData._seasonID);
				allRankStr += $"{seasonData._seasonID}:{rank},";

				rank = Game_SaveLoad.GetSeasonNewPlayRank(seasonData._seasonID);
				seasonRankStr += $"{seasonData._seasonID}:{rank},";
			}
			arenaData._historicalSeasonData._allRankStr = allRankStr;
			arenaData._historicalSeasonData._seasonRankStr = seasonRankStr;
			arenaData._headid = Game_SaveLoad.rwHeadIconId;
			arenaData._historicalSeasonData._scompetCups.AddRange(SCompet.SCData.Data.GetAllCups());
			if (Game_Level.rIsInLevel && Game_Level.rwInst.rPlayer != null)
			{
				var exData = Game_Level.rwInst.rPlayer.RSkillEcData;
				arenaData._exData = exData;
			}
			string jsonStr = CommonCode.JsonRW.saveStr(arenaData, false);
			Ex_DataNetOp.setArenaData(Game_SaveLoad.rwNetSaveSlot, wpTag, roleLv, qualityLv, jsonStr, () => { }, () => { });
		}
		#endregion
	}
}
