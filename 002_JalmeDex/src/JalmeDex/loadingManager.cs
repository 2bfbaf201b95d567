/*
 * Runs the game's startup as a Unity MonoBehaviour. It waits for YooAsset to be ready, creates
 * shared UI and service objects and registers the data listeners. One long coroutine then covers
 * the gate server, clock sync, optional real-name and play-time checks, login, save loading,
 * role-ID checks, config hot update, arena and season data, and loading the "main" scene. Each
 * network step uses the same pattern: a callback sets a local status number, the coroutine polls
 * it every frame, and a failure shows a message box to retry, reload or quit. The isUseServerData
 * field is set while the save loads and later decides how role-ID mismatches, arena map data and
 * season data are handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using DataNet;
using Debug = UnityEngine.Debug;
using SBox;
using SCompet;
using LitJson;
using DG.Tweening;

namespace JalmeDex
{
    /// <summary>
    /// Lives on the boot scene object; Awake, then Start, start the whole chain, and reloadGame can
    /// stop it at any yield.
    /// </summary>
    public class loadingManager : MonoBehaviour
    {
        /// <summary>
        /// Invoked once near the end of mainLoading, after all extra data coroutines have finished
        /// and just before the main scene starts loading.
        /// </summary>
        public static Action onAfterHotFix;
        /// <summary>
        /// Guards init() so that coInit calls it only while this is false; init sets it before
        /// sending its first analytics event.
        /// </summary>
        bool _isGaInit;
        /// <summary>
        /// Loading screen instance created in coInit; mainLoading, loadGameScene and reloadGame all
        /// send progress or fade calls to it, so it must exist before mainLoading starts.
        /// </summary>
        Ui_Generic uiLoading;
        /// <summary>
        /// Captured once at the start of mainLoading and used only to choose between the "Fail" and
        /// "NoNet" analytics labels when a connection step fails.
        /// </summary>
        bool isNetOk;
        /// <summary>
        /// Whole seconds since startup at the moment role-info loading begins; subtracted later to
        /// log how long loading the save took.
        /// </summary>
        int startLoadDataTime;
        /// <summary>
        /// Each subscriber returns a coroutine; loadOtherData takes them from GetInvocationList and
        /// yields them one at a time, so each finishes before the next starts.
        /// </summary>
        public static event Func<IEnumerator> onLoadOtherDataEvent;
        /// <summary>
        /// Run once before the save-loading retry loop in loadRoleData, in subscription order, and
        /// not run again when that loop retries.
        /// </summary>
        public static event Func<IEnumerator> onBeforeLoadDataEvent;
        /// <summary>
        /// Receives isUseServerData and runs after each successful save load; if a later account
        /// step fails, the loop restarts and these subscribers run again.
        /// </summary>
        public static event Func<bool, IEnumerator> onAfterLoadDataEvent;

        /// <summary>
        /// True only when loadRoleData parsed the server save string successfully; it is reset to
        /// false at the start of loadRoleData.
        /// </summary>
        bool isUseServerData;

        void Awake()
        {
            // Reading the property runs its getter here, before any other startup code asks for
            // the language; the result is discarded.
            _ = CommonCode.LangPack.rwLang;
            UnityEngine.Debug.Log("[loadingManager] Awake！");

            // 如果 YooAsset 预初始化已完成，立即标记 ResLoader
            if (HotUpdateContext.Package != null)
            {
                // If the package already exists at Awake, ResLoader is marked early; coInit marks
                // it again once HotUpdateContext reports ready.
                CommonCode.ResLoader.MarkInitialized(HotUpdateContext.Package);
                UnityEngine.Debug.Log($"[loadingManager] ResLoader 已初始化！Package = {HotUpdateContext.Package.PackageName}");
            }
        }

        /// <summary>
        /// Applies the startup resolution; it is called last in AfterAssetsInitialized, after all
        /// listeners are registered.
        /// </summary>
        static void onRuntimeInit()
        {
            //设置游戏分辨率
            if (Vals.Inst._versionType._curVersion == versionType.Steam)
            {
                // Steam builds restore their saved resolution settings through ResolutionManager
                // instead of the definition scale below.
                ResolutionSettings.ResolutionManager mng = new ResolutionSettings.ResolutionManager();
                mng.LoadSettings();
            }
            else
            {
                float scale;
                // The "definition" preference defaults to 1, so a fresh install uses the normal
                // scale.
                int h = PlayerPrefs.GetInt("definition", 1);
                // Any value other than 0 or 1, for example 2 or -1, falls to the default branch
                // and selects the high scale.
                switch (h)
                {
                    case 0: scale = CommonData.whScaleLow; break;
                    case 1: scale = CommonData.whScale; break;
                    default: scale = CommonData.whScaleHigh; break;
                }
                // The native resolution is captured before SetResolution, so the scale is applied
                // to the device's own size rather than to an earlier scaled one.
                CommonData.CaptureNativeResolution();
                CommonData.SetResolution(scale);
            }
        }

        /// <summary>
        /// Starts SDKs, the cheat check, login platforms and ads in this order, then reports the
        /// game start to analytics.
        /// </summary>
        void init()
        {
            SingletonUnity<ExVersionFunManager>.Instance.InitSDK();
            Ex_CheatCheck.Inst.init();

            //plateform
            BRIVERA.Login_Base.initPlateforms();

            JalmeDex.Ads.AdsManager.Instance.Init();

            _isGaInit = true;
            Game_ExFunc.sendGa("game", "startGame");
        }

        void Start()
        {
            StartCoroutine(coInit());
        }

        /// <summary>
        /// Polls every frame until HotUpdateContext.IsReady, because every resource below is loaded
        /// through ResLoader, which needs the package.
        /// </summary>
        IEnumerator coInit()
        {
            UnityEngine.Debug.Log($"[loadingManager] 等待 YooAsset 初始化...");
            while (!HotUpdateContext.IsReady)
            {
                yield return null;
            }

            CommonCode.ResLoader.MarkInitialized(HotUpdateContext.Package);
            UnityEngine.Debug.Log($"[loadingManager] YooAsset 已就绪，ResLoader 已初始化");

            // Must run before the loading UI is created, since it starts the tip UI, config values
            // and listeners that the rest of startup uses.
            AfterAssetsInitialized();

            Debug.Log($"[loadingManager] 加载 ui/Ui_Loading");
            // Loading the prefab through ResLoader is only possible after MarkInitialized above.
            uiLoading = GameObject.Instantiate(CommonCode.ResLoader.Load<GameObject>("ui/Ui_Loading")).GetComponent<Ui_Generic>();
            UnityEngine.Debug.Log($"[loadingManager] 加载 ui/Ui_Loading 成功！ 诊断已清理！");
            // Starts the intro tween; mainLoading waits for isTweenInEnd before doing any network
            // work.
            uiLoading.tweenInOut(true);
            // One frame passes before init so the loading screen can appear first.
            yield return null;

            if (!_isGaInit)
            {
                init();
            }
            // Runs as a separate coroutine, so coInit ends here while mainLoading continues.
            StartCoroutine(mainLoading());
        }

        /// <summary>
        /// Creates the shared objects and registers all listeners synchronously; the order of the
        /// Init calls below is the order in which they are registered.
        /// </summary>
        void AfterAssetsInitialized()
        {
            Vals_Version.Inst.Init();

            //tip
            var instTip = GameObject.Instantiate(CommonCode.ResLoader.Load<GameObject>("ui/Ui_Tip"));
            // Only the tip object is passed to DontDestroyOnLoad here, so it stays alive through
            // the single-mode load of the main scene.
            DontDestroyOnLoad(instTip);

            //purchase
            var instPurchase = GameObject.Instantiate(CommonCode.ResLoader.Load<GameObject>("Purchaser"));

            //gamenode
            var instGameNode = GameObject.Instantiate(CommonCode.ResLoader.Load<GameObject>("GameNode"));

            SingletonUnity<ExVersionFunManager>.Instance.InitLogType();

            // Safe mode lets DOTween handle tween targets that are destroyed mid-tween without
            // stopping the tween loop.
            DOTween.useSafeMode = true;
            // Reserves room for 500 tweeners and 50 sequences up front.
            DOTween.SetTweensCapacity(500, 50);

            UnityEngine.Debug.Log($"[loadingManager] 实例化游戏对象完成：[{instTip}],[{instPurchase}],[sgHotFix],[{instGameNode}]");

            //加载初始化
            #region 数据加载初始化
            Season2.DataLoadListener.Init();
            // The listener registrations from here to MulLoginCheck all run before onRuntimeInit
            // and before any save data is loaded.
            Season3.S3DataLoadListener.Init();
            Season4.S4DataLoadListener.Init();
            Season6.S6DataLoadListener.Init();
            Season7.S7DataLoadListener.Init();
            FENNERADataEventListener.init();
            S8DataListener.Init();
            SBoxData.Init();
            SCData.Init();
            SBoxMapGenLisenter.Init();
            Season7.S7BuffListener.Init();
            Season2.MapGenLisenter.Init();
            Season3.S3MapGenListener.Init();
            Season2.LanguageKeyConst.Init();
            Season2.BossSkillDeptEffectListener.Init();
            Season2.GAEventSender.Init();
            Season2.MonsterSkillDeptEffectListener.Init();
            Season2.PotionEffectListener.Init();
            Season2.S2PlayerEffectAddListener.Init();
            Season2.TalentDeptEffectListener.Init();
            Season2.TransactionDeptEffectListener.Init();
            Season2.SmeltDeptEffectListener.Init();
            Season2.ArenaDeptEffectListener.Init();
            Season2.SuitDeptEffectListener.Init();
            Season2.DecomposeDeptEffectListener.Init();
            UnityTypeBindings.Register();
            SCompet.SCEEnterPopCanvas.Init();
            // Main.InitGame runs between the listener registrations, after the ones above it and
            // before those that follow.
            Main.InitGame();
            IdVerify.IdVerifyListener.Init();//实名认证
            GMHelp.RtDataViewHelp.Init();
            MulLoginCheck.Init();
            #endregion

            // Resolution is set last, after every listener has been registered.
            onRuntimeInit();
        }

        /// <summary>
        /// Drives the whole loading sequence. The progress bar moves through fixed values: 0.1
        /// gate, 0.2 clock, 0.3 real-name, 0.4 role info, 0.5 save, 0.6 config, 0.7 other data,
        /// then 0.8 to 1.0 while the scene loads. Each step is awaited before the next starts.
        /// </summary>
        IEnumerator mainLoading()
        {
            CommonCode.Ex.log($"ui入场 @{Time.realtimeSinceStartup}", Color.green);

            // Network work starts only after the intro animation ends, plus one more frame.
            while (!uiLoading.isTweenInEnd)
                yield return null;

            yield return null;

            //通知游戏，正常结束循环
            Game_SaveLoad.rwNetSaveSlot = Game_SaveLoad.rwNetLoadSlot;
            // Reads the signature with false before login; loginAcount reads it again with true
            // after a successful login.
            Ex_CheatCheck.Inst.readSignature(false);
            isNetOk = !Check.isNoNet;

            CommonCode.Ex.log($"开始与服务器通信 @{Time.realtimeSinceStartup}", Color.green);
            uiLoading.onMsg("msgProgress", 0.1f);
            Game_ExFunc.sendGa("Process", "loadingProgress", "loadingServer_10");

            //网关服务器获取
            yield return checkGateServer();

            //同步时钟
            CommonCode.Ex.log($"开始同步时钟@{Time.realtimeSinceStartup}", Color.green);
            uiLoading.onMsg("msgProgress", 0.20f);
            yield return checkServerTime();

            uiLoading.onMsg("msgProgress", 0.25f);
            yield return checkGameStatus();

            uiLoading.onMsg("msgProgress", 0.3f);
            // Real-name and play-time checks run only for version types that require them; other
            // builds skip straight to login.
            if (Vals.Inst._versionType.rIsNeedReal)
            {
                //实名认证
                if (!IdVerify.IdVerifySDK.isVerified)
                {
                    Game_ExFunc.sendGa("Process", "loadingProgress", "realName_30");

                    // Cleared by the Check callback, which also re-checks the group; the loop
                    // below waits frame by frame until then.
                    bool waitRealName = true;
                    IdVerify.IdVerifySDK.Check(() =>
                    {
                        waitRealName = false;
                        Ex_CheatCheck.Inst.checkGroupChange();
                    });
                    while (waitRealName)
                        yield return null;

                    Game_ExFunc.sendGa("Process", "loadingProgress", "realNameOver_30");
                }
                else
                {
                    // A player who is already verified still gets the group-change check, matching
                    // the callback above.
                    Ex_CheatCheck.Inst.checkGroupChange();
                }

                //等待实名认证关闭后才算进入游戏
                while (IdVerify.IdVerifyCanvas.rHasInst)
                    yield return null;

                //防沉迷检查
                Ex_CheatCheck.Inst.checkPlayTime();
                // Waits until the play-time check started just above is no longer in progress.
                while (Ex_CheatCheck.Inst.rHasInCheckReal)
                    yield return null;
            }

            CommonCode.Ex.log($"登录账号@{Time.realtimeSinceStartup}", Color.green);
            uiLoading.onMsg("msgProgress", 0.35f);
            Game_ExFunc.sendGa("Process", "loadingProgress", "loginAccount_35");
            //sdk账号验证
            yield return loginAcount();

            // BI process IDs 2, 3 and 4 mark, in order, login done, all data loaded and scene
            // loaded.
            Game_ExFunc.SendBI("Game_Process", new Dictionary<string, System.Object> { { "Process_ID", 2 } });

            //加载角色信息
            startLoadDataTime = (int)Time.realtimeSinceStartup;
            CommonCode.Ex.log($"加载角色信息@{Time.realtimeSinceStartup}", Color.green);
            uiLoading.onMsg("msgProgress", 0.4f);
            yield return LoadRoleInfo();

            //加载角色数据
            CommonCode.Ex.log($"加载角色数据@{Time.realtimeSinceStartup}", Color.green);
            uiLoading.onMsg("msgProgress", 0.50f);
            Game_ExFunc.sendGa("Process", "loadingProgress", "loadingRoleData_40");
            yield return loadRoleData();

            // Runs only after loadRoleData has settled which save is in use.
            SingletonUnity<ExVersionFunManager>.Instance.StartYiDun();

            //检查角色ID是否存在不匹配
            CommonCode.Ex.log($"检查角色ID是否存在不匹配@{Time.realtimeSinceStartup}", Color.green);
            uiLoading.onMsg("msgProgress", 0.52f);
            yield return checkRoleInfos();

            {
                ///加载进入
                int loadTime = (int)Time.realtimeSinceStartup - startLoadDataTime;
                // loadTime is whole seconds; for example, start 12 and now 15.7 give 15 - 12 = 3 s
                // in the log.
                Ex_DataNetOp.SendGameLog(LogTag.Process, "进入游戏", $"进度{Game_SaveLoad.rwEndlessRecordLevel}层,加载存档耗时{loadTime}s", LogScene.Loading, LogSourceType.None, null, true);
            }

            // Continuous cheat checking starts only after the save and role ID have been checked.
            Ex_CheatCheck.Inst.startCheck();

            CommonCode.Ex.log($"同步配置文件@{Time.realtimeSinceStartup}", Color.green);
            uiLoading.onMsg("msgProgress", 0.6f);

            // Stops any coroutines already running on the hot-fix singleton before starting
            // DoBeginUpdate on it, so only this update runs; mainLoading waits on it through the
            // yield.
            SingletonUnity<SG_HotFix>.Instance.StopAllCoroutines();
            yield return SingletonUnity<SG_HotFix>.Instance.StartCoroutine(SingletonUnity<SG_HotFix>.Instance.DoBeginUpdate(() =>
            {
                // Runs after the update finishes: values are reloaded first, then the purchase
                // config and both language packs are refreshed from the updated data.
                Vals.forceReloadVals();

                //IAP配置
                Vals_IAPCfg.Inst.HotUpdateCfg();

                //语言包
                CommonCode.LangPack.HotFixLangPackUpCfg();
                CommonCode.Lang_Sensitive.HotFixLangPackUpCfg();
            })
            );

            // Checked after the config update; a transferred account ends the game inside that
            // coroutine.
            yield return CheckAccountTransfer();

            yield return CheckGameVersionCode();

            // When the dungeon is unlocked, the saved dungeon index is reset to -1 on every
            // startup.
            if (Check.isDungeonUnlocked())
            {
                Game_SaveLoad.setVal("lastDungeonIndex", -1);
            }

            //加载竞技场数据
            CommonCode.Ex.log($"加载竞技场数据@{Time.realtimeSinceStartup}", Color.green);
            uiLoading.onMsg("msgProgress", 0.65f);
            // Arena data needs the loaded save, because it checks whether the arena is unlocked
            // and uses isUseServerData.
            yield return loadArenaData();

            CommonCode.Ex.log($"加载赛季1数据@{Time.realtimeSinceStartup}", Color.green);
            uiLoading.onMsg("msgProgress", 0.68f);
            Game_ExFunc.sendGa("Process", "loadingProgress", "loadingSeasonData_68");
            //加载赛季1数据
            yield return loadSeasonData();

            /************其他数据加载******************/
            uiLoading.onMsg("msgProgress", 0.70f);
            // Compares the configured season ID with the saved one after season data is loaded,
            // and may reset the season save.
            yield return checkSeasonID();

            yield return loadOtherData();

            Game_ExFunc.SendBI("Game_Process", new Dictionary<string, System.Object> { { "Process_ID", 3 } });
            /************汇总******************/
            onAfterHotFix?.Invoke();
            // Called after onAfterHotFix and before the scene loads.
            NewcomerRankState.Init();
            CommonCode.Ex.log($"进入游戏@{Time.realtimeSinceStartup}", Color.green);
            // The scene progress fills the remaining 0.8 to 1.0 of the bar.
            yield return loadGameScene(0.8f);

            Game_ExFunc.SendBI("Game_Process", new Dictionary<string, System.Object> { { "Process_ID", 4 } });
        }

        /// <summary>
        /// Finds a usable gate server and retries until it gets the Ready state. A first failure
        /// asks for gate maintenance info, which ends as CheckGate and a 0.5 s wait. The next
        /// failure is Error, which is retried once silently, and a further Error shows a retry box.
        /// Example: fail, CheckGate, fail, silent retry, fail, box.
        /// </summary>
        IEnumerator checkGateServer()
        {
            // The server zone is fetched before the gate check, which can depend on it.
            yield return SingletonUnity<ExVersionFunManager>.Instance.coGetServerZone();
            #region
            Game_ExFunc.sendGa("Server", "Gate", "Connect", "Start");
            ServerState serverstate;
            // Becomes true after the first failure, so the maintenance-message query is made at
            // most once per call; later failures go straight to Error.
            bool hasCheckGateMsg = false;
            // Allows exactly one silent retry after the first Error state.
            bool firstRetry = false;
            while (true)
            {
                // Reset every pass; while a maintenance countdown box is open the state stays
                // waitCheck, so the wait loop below also covers the whole maintenance period.
                serverstate = ServerState.waitCheck;
                Ex_DataNetOp.CheckServerMaintain((string bestServer) =>
                {
                    serverstate = ServerState.Ready;
                    CommonCode.Ex.log("网关服务器获取成功！=> " + bestServer);
                },

                (long timeLeft) =>
                {
                    // When the countdown ends, the state becomes Maintain and the outer loop tries
                    // the gate again.
                    Game_ExFunc.popMsgBox_TimeLeft(CommonCode.Ex.local("ui_server_maintenance"), CommonCode.Ex.local("ui_server_maintenance_desc"), timeLeft, () =>
                        {
                            //维护时间结束，跳出等待并重试
                            serverstate = ServerState.Maintain;
                            CommonCode.Ex.log("维护时间结束！尝试重连服务器");
                        });
                },

                (int res) =>
                {
                    CommonCode.Ex.log("网关服务器获取失败！");
                    if (hasCheckGateMsg)
                    {//已经请求过网关服务器
                        serverstate = ServerState.Error;
                    }
                    else
                    {
                        hasCheckGateMsg = true;
                        Ex_DataNetOp.checkGateMaintainMsg(
                            (string gateRes) =>
                            {
                                serverstate = ServerState.CheckGate;
                            },
                            (long timeLeft) =>
                            {
                                Game_ExFunc.popMsgBox_TimeLeft(CommonCode.Ex.local("ui_server_maintenance"), CommonCode.Ex.local("ui_server_maintenance_desc"), timeLeft, () =>
                                {
                                    //维护时间结束，跳出等待并重试
                                    serverstate = ServerState.Maintain;
                                    CommonCode.Ex.log("维护时间结束！尝试重连服务器");
                                });
                            },
                            (int gateError) =>
                            {
                                // A failure of the maintenance-message query is handled like a
                                // success: both lead to a 0.5 s pause and another gate attempt.
                                serverstate = ServerState.CheckGate;
                            }
                        );
                    }
                }
                );

                // Each callback above sets exactly one new state; the loop polls once per frame
                // until one of them does.
                while (serverstate == ServerState.waitCheck)
                    yield return null;

                if (serverstate == ServerState.Error && !firstRetry)
                {
                    firstRetry = true;
                    continue;
                }

                if (serverstate == ServerState.Error)
                {
                    //无法同步服务器时间：a>断网、b>连接服务器超时
                    Game_ExFunc.sendGa("Server", "Gate", "Connect", isNetOk ? "Fail" : "NoNet");
                    bool bSyncServerRetry = false;
                    // Waits until the player presses retry; there is no quit option in this box.
                    Game_ExFunc.popMsgBox("error", "error_msgBox_msg_syncTimeFailed", "retry", true, () => { bSyncServerRetry = true; });
                    while (!bSyncServerRetry)
                    {
                        yield return null;
                    }
                    Game_ExFunc.sendGa("Server", "Gate", "Connect", isNetOk ? "Fail_retry" : "NoNet_retry");
                    continue;
                }
                //维护时间结束，进行一次临时启动
                else if (serverstate == ServerState.Maintain)
                {
                    // Shows that maintenance is over and loops back to check the gate again.
                    Ex.showTip(CommonCode.Ex.local("ui_server_maintenance_over"), default(Color), false, false, default(Color));
                    continue;
                }
                else if (serverstate == ServerState.CheckGate) yield return new WaitForSecondsRealtime(0.5f);
                else break;
            }
            #endregion
            // Reached only from the Ready state, through the final else break.
            yield break;
        }

        /// <summary>
        /// Resets the sync state, then repeats syncServerTime until it succeeds, showing a retry
        /// box after each failure. After success, keepSyncTime keeps the clock in sync from then
        /// on.
        /// </summary>
        IEnumerator checkServerTime()
        {
            CommonCode.Ex.log("time check");
            Game_ExFunc.sendGa("Server", "DataServer", "Connect", "Start");
            Game_SaveLoad.resetSyncTime();
            while (true)
            {
                // If an earlier sync already succeeded, the loop ends without a request.
                if (Game_SaveLoad.rIsSyncServerTimeOk)
                {//获取时间结束
                    break;
                }
                else
                {
                    // 0 means waiting, 1 success, -1 failure; reset on every pass.
                    int bWaitSyncTime = 0;//0等待结果，1成功，-1失败

                    Game_SaveLoad.syncServerTime(() =>
                    {
                        bWaitSyncTime = 1;
                    }, () =>
                    {
                        bWaitSyncTime = -1;
                    }
                    );

                    while (bWaitSyncTime == 0) yield return null;

                    // Success leaves the loop; only a -1 result reaches the failure box below.
                    if (bWaitSyncTime != -1)
                        break;
                }

                //获取失败
                {
                    //无法同步服务器时间：a>断网、b>连接服务器超时
                    bool bSyncTimeRetry = false;
                    Game_ExFunc.sendGa("Server", "DataServer", "Connect", isNetOk ? "Fail" : "NoNet");
                    Game_ExFunc.popMsgBox("error", "tip_net_failed", "retry", true, () => { bSyncTimeRetry = true; });
                    while (!bSyncTimeRetry)
                    {
                        yield return null;
                    }
                }

                // Logged after the player has pressed retry, just before the next sync attempt.
                Game_ExFunc.sendGa("Server", "DataServer", "Connect", isNetOk ? "Fail_retry" : "NoNet_retry");
            }  // while

            //服务器时间同步成功
            Game_SaveLoad.keepSyncTime();
        }

        /// <summary>
        /// Logs in until it succeeds and then settles the account-binding state. The outer loop
        /// repeats login after a failure marked -1. The inner loop polls refreshAccountList and
        /// maps its result to a code: 1 bound, 2 switch, 3 no forced login, 100 account ready, -2
        /// re-query, -1 retry. Codes 2, 3 and 100 end the coroutine.
        /// </summary>
        IEnumerator loginAcount()
        {
            CommonCode.Ex.log("login start");
            int bLoginOk = 0;
            while (true)
            {
                bLoginOk = 0;
                // Offline mode counts as a successful login without any network call.
                if (Vals.Inst._offlineMode)
                {
                    bLoginOk = 1;
                }
                else
                {
                    Ex_DataNetOp.login(() =>
                    {
                        bLoginOk = 1;
                        // Fires the save-list request on each login; both callbacks are empty, so
                        // nothing waits for it.
                        Ex_DataNetOp.getSaveInfoList(true, (SaveInfo[] res) =>  //登录游戏事件
                        { }, () =>
                        { });
                    }, (errorCode) =>
                    {
                        // For error codes 11 and 12, bLoginOk stays 0, so the coroutine keeps
                        // waiting while the update box or signature handling takes over.
                        if (errorCode == 11)
                        {
                            Game_ExFunc.popMsgBox("error", "error_msgBox_msg_oldVer", "ok", true, () =>
                            {
                                SingletonUnity<ExVersionFunManager>.Instance.Skip2Update(null);
                            });
                        }
                        else if (errorCode == 12)
                        {
                            Ex_CheatCheck.Inst.checkSignatureFail();
                        }
                        else if (errorCode == 8)
                        {
                            string bantips = CommonCode.Ex.local("error_msgBox_msg_BAN");
                            // The ban message adds the third-party ID only when one is stored.
                            if (CommonCode.Ex.isNotNull(Game_SaveLoad.rwThirdId))
                                bantips += $"\nID:{Game_SaveLoad.rwThirdId}";

                            Game_ExFunc.popMsgBox("error", bantips, "ok", false, () =>
                            {
                                // reloadGame with its defaults clears the save in slot 0, deletes
                                // all player prefs and reloads.
                                reloadGame(0);
                            }, () =>
                            {
                                FENNERA.FENNERACommon.QuitGame();
                            });

                            Ex_DataNetOp.GetCurAccountUserID(Game_SaveLoad.rwNetLoadSlot, (int id) =>
                            {
                                // A user ID of 0 is stored as -1, so rwRoleId_real is never 0
                                // after this callback.
                                if (id == 0)
                                    id = -1;
                                Game_SaveLoad.rwRoleId_real = id;
                            });
                        }
                        else
                        {
                            // Any other error shows the code; retry marks -1 so the outer loop
                            // logs in again, and the other button quits.
                            Game_GlbFunc.errorCodeMsgBox(errorCode, "retry", false, () =>
                            {
                                bLoginOk = -1;
                            }, () =>
                            {
                                FENNERA.FENNERACommon.QuitGame();
                            });
                        }
                    });
                }

                while (bLoginOk == 0) yield return null;

                if (bLoginOk == -1)
                {
                    // On test devices a failed login also clears the local save before the retry.
                    if (NetGateWhiteList.Inst.rwIsTestDevice)
                    {
                        //测试设备登录失败 清理下本地存档
                        Ex_DataNetOp.SendGameLog(LogTag.Process, "测试模式", "登录失败清本地数据", LogScene.testMod, LogSourceType.None, null, false);
                        Game_SaveLoad.ClearSaveInTestMod();
                    }
                    // Waits 0.3 s of real time before the next login attempt.
                    yield return new WaitForSecondsRealtime(0.3f);
                    continue;
                }

                Ex_CheatCheck.Inst.readSignature(true);
                BRIVERA.FENNERA_Login.resetLoginStatus();

                // Polls the account list until it reaches a final state; codes -2 and -1 query
                // again.
                while (true)
                {
                    bLoginOk = 0;
                    BRIVERA.FENNERA_Login.refreshAccountList((int result) =>
                    {
                        // Channels that do not force login skip binding entirely and return code
                        // 3.
                        if (!Ex_DataNetOp.rForceLogin)
                        {
                            bLoginOk = 3;
                        }
                        else if (BRIVERA.FENNERA_Login.RNeedLogin)
                        {
                            //账号登录
                            Ui_Account_Change uiChange = CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiAccountChange.loaded).GetComponent<Ui_Account_Change>();
                            // Opens the account change UI; its result is mapped to 1 (bound), 2
                            // (switch) or -1 (failed, closed or any other result).
                            uiChange.initUI(true, (AccountRes res, ChannelType type) =>
                            {
                                switch (res)
                                {
                                    case AccountRes.BindSuccess:
                                        bLoginOk = 1;
                                        // Refreshes the account list again after a bind succeeds;
                                        // the null callback means nothing waits on it.
                                        BRIVERA.FENNERA_Login.refreshAccountList(null);
                                        break;
                                    case AccountRes.Switch:
                                        bLoginOk = 2;
                                        break;
                                    case AccountRes.BindFail:
                                        bLoginOk = -1;
                                        Ex.showTip(CommonCode.Ex.local("tip_accountLogin_success_bind_fail"), Color.yellow, true, false, default(Color));
                                        break;
                                    case AccountRes.Close:
                                        bLoginOk = -1;
                                        break;
                                    default:
                                        bLoginOk = -1;
                                        break;
                                }
                            });
                        }
                        else
                        {
                            // A result of 1 means the list needs no further action, so the loop
                            // only waits one frame and asks again.
                            if (result == 1)
                            {//无需重复执行
                                bLoginOk = -2;
                            }
                            else
                            {
                                if (BRIVERA.FENNERA_Login.RIsAccountReady)
                                {
                                    bLoginOk = 100;
                                }
                                else
                                    bLoginOk = -1;
                            }
                        }
                    });

                    while (bLoginOk == 0)
                        yield return null;

                    if (bLoginOk == 1)
                    {//绑定成功
                        Ex.showTip(CommonCode.Ex.local("tip_bind_success"), default(Color), true, false, default(Color));
                        CommonCode.Ex.log("新账号绑定成功");
                        // This break leaves only the inner loop, so the outer loop runs login
                        // again after a successful bind.
                        break;
                    }
                    else if (bLoginOk == 2)
                    {
                        CommonCode.Ex.log("账号已绑定，是否切换？");
                        yield break;
                    }
                    else if (bLoginOk == 3)
                    {
                        CommonCode.Ex.log($"跳过该渠道强制登录:{Vals.Inst._versionType._curVersion}", Color.red);
                        yield break;
                    }
                    else if (bLoginOk == -2)
                    {//不需要进行登录相关操作
                        yield return null;
                        continue;
                    }
                    else if (bLoginOk == -1)
                    {
                        // A short 0.1 s pause keeps a failed or closed binding from being
                        // re-queried every frame.
                        yield return new WaitForSecondsRealtime(0.1f);
                        CommonCode.Ex.log("未完成登录？");
                        continue;
                    }
                    else
                    {
                        CommonCode.Ex.log("账号已绑定，进入游戏！");
                        yield break;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the role info for the save slot and stores it in wCurSlotRoleInfo. On a non-zero
        /// result it shows a retry box and then runs itself again as a nested coroutine, so it
        /// returns only after a success.
        /// </summary>
        static IEnumerator LoadRoleInfo()
        {
            //获取账号下的角色信息
            int tempCode = -1;
            UserNetDao.GetInfoByOrder(Game_SaveLoad.rwNetSaveSlot, (int result, UserInfoEntity entity) =>
            {
                tempCode = result;
                if (result == 0)
                {
                    CommonCode.Ex.log("成功初始化角色信息：" + entity.globalId);
                    Game_SaveLoad.wCurSlotRoleInfo = entity;
                }
            });
            while (tempCode < 0) yield return null;
            if (tempCode != 0)
            {
                bool bRetry = false;
                Game_ExFunc.popMsgBox("error", "error_getRoleInfoFail", "retry", true, () =>
                {
                    bRetry = true;
                });
                while (!bRetry) yield return null;
                // The recursive call is yielded, so the outer call finishes only after the retried
                // load completes.
                yield return LoadRoleInfo();
                yield break;
            }
        }

        /// <summary>
        /// Chooses between the server save and the local save, then loads account data and badge
        /// data. Any failure marked -1 restarts the loop from the server request, so all three
        /// steps run again. The before-load subscribers run once, before the loop.
        /// </summary>
        IEnumerator loadRoleData()
        {
            int isOk = 0;

            if (onBeforeLoadDataEvent != null)
            {
                var actions = onBeforeLoadDataEvent.GetInvocationList();
                for (int i = 0; i < actions.Length; ++i)
                {
                    // DynamicInvoke returns object, which is cast back to the coroutine; each
                    // subscriber's coroutine finishes before the next runs.
                    var coFunc = actions[i].DynamicInvoke() as IEnumerator;
                    yield return coFunc;
                }
            }

            isUseServerData = false;
            while (true)
            {
                isOk = 0;
                Ex_DataNetOp.loadFromServer(Game_SaveLoad.rwNetLoadSlot, (long serverTime, string saveStr) =>
                {
                    // The local save time is read from the save slot and compared in ticks with
                    // the server time.
                    long saveTime = Game_SaveLoad.getSaveTime(Game_SaveLoad.rwNetSaveSlot);
                    // Positive when the server copy is newer; for example, a 20,000,000-tick lead
                    // gives 2 s, which counts as newer, while 1 s or less does not.
                    double timeDiff = TimeSpan.FromTicks(serverTime - saveTime).TotalSeconds;
                    bool hasLocal = Game_SaveLoad.hasLocalSave();
                    // A local save that fails validation counts as missing, and its slot is
                    // cleared with any exception ignored, so the server copy is chosen below.
                    if (!SaveSecurityUtil.IsValid(Game_SaveLoad.getLocalSaveStr()))
                    {
                        hasLocal = false;
                        try
                        {
                            Game_SaveLoad.clearSave(Game_SaveLoad.rwNetSaveSlot);
                        }
                        catch
                        {
                        }
                    }

                    // The && binds tighter than ||, so the server copy is tried when there is no
                    // usable local save, or when the server string is non-empty and more than 1 s
                    // newer.
                    if (!hasLocal || CommonCode.Ex.isNotNull(saveStr) && timeDiff > 1d)
                    {
                        // Only a successful parse of the server string sets isUseServerData.
                        if (Game_SaveLoad.loadFromStr(saveStr))
                        {
                            CommonCode.Ex.log("use save on server");
                            isOk = 1;
                            isUseServerData = true;
                            return;
                        }
                        // A non-empty server string that fails to parse shows an error box;
                        // pressing ok marks -1, which starts the server request again.
                        if (CommonCode.Ex.isNotNull(saveStr))
                        {
                            Game_ExFunc.sendGa("debug", "ServerDataBroken", Ex_DataNetOp.getServerName(), Game_SaveLoad.rwRoleId);
                            Game_ExFunc.popMsgBox("error", "error_msg_loadServerDataFail", "ok", true, () => isOk = -1);
                            return;
                        }
                        // No usable local save and an empty server string: the local loader runs
                        // and loading counts as done.
                        Game_SaveLoad.loadLocal();
                        isOk = 1;
                        return;
                    }

                    // A local save exists and the server string is not newer, so the local save is
                    // kept.
                    if (CommonCode.Ex.isNotNull(saveStr))
                    {
                        CommonCode.Ex.log("use local save");
                        Game_SaveLoad.loadLocal();
                        isOk = 1;
                        return;
                    }

                    // A local save exists but the server has no data. The player is warned with
                    // the role ID: ok clears the slot and loads it again, and the other button
                    // retries the server request.
                    CommonCode.Ex.log("no data on server! start a new game!");
                    Game_SaveLoad.loadLocal();
                    Game_ExFunc.sendGa("data", "LoseData", Game_SaveLoad.rwRoleId + "_" + Game_SaveLoad.rwRoleLv.ToString(), Ex_DataNetOp._rIsEmailLogin ? Ex_DataNetOp._rwSystemAccount[0] : "null");
                    Game_ExFunc.popMsgBox("error", CommonCode.Ex.local("error_msgBox_msg_serverDataMiss") + " " + Game_SaveLoad.rwRoleId, "ok", false, () =>
                    {
                        Game_SaveLoad.clearSave(Game_SaveLoad.rwNetSaveSlot);
                        Game_SaveLoad.loadLocal();
                        isOk = 1;
                    }, () =>
                    {
                        isOk = -1;
                    });
                }, () =>
                {
                    // The request itself failed; retry marks -1 and the whole loop runs again.
                    Game_ExFunc.popMsgBox("error", "error_msgBox_msg_loadSaveFailed", "retry", true, () => isOk = -1);
                });

                while (isOk == 0) yield return null;
                if (isOk == -1)
                    continue;

                // The after-load subscribers get isUseServerData, so they know which copy was
                // loaded.
                if (onAfterLoadDataEvent != null)
                {
                    var actions = onAfterLoadDataEvent.GetInvocationList();
                    for (int i = 0; i < actions.Length; ++i)
                    {
                        var coFunc = actions[i].DynamicInvoke(isUseServerData) as IEnumerator;
                        yield return coFunc;
                    }
                }

                isOk = 0;
                // Account data loads from local storage when present; otherwise it is synced from
                // the network, with a retry box on a non-zero result.
                if (Game_AccountSaveLoad.hasLocalSave())
                {
                    Game_AccountSaveLoad.loadLocal();
                    isOk = 1;
                }
                else
                {
                    Game_AccountSaveLoad.SyncSansionHeadNet((int val) =>
                    {
                        if (val == 0)
                            isOk = 1;
                        else
                            Game_ExFunc.popMsgBox("error", "error_msgBox_msg_loadSaveFailed", "retry", true, () => isOk = -1);
                    });
                }

                while (isOk == 0) yield return null;
                if (isOk == -1)
                    continue;

                // Badge data is fetched and checked on every pass; only a 0 result lets loading
                // finish.
                Game_AccountSaveLoad.GetSansionBadgeDataAndCheck((int val) =>
                {
                    if (val == 0)
                        isOk = 1;
                    else
                        Game_ExFunc.popMsgBox("error", "error_msgBox_msg_loadSaveFailed", "retry", true, () => isOk = -1);
                });

                while (isOk == 0) yield return null;
                if (isOk == -1)
                    continue;

                break;
            }

            // A fire-and-forget save-list refresh after all data is loaded; both callbacks are
            // empty.
            Ex_DataNetOp.getSaveInfoList(true, (SaveInfo[] res) =>
            { }, () =>
            { });
        }

        /// <summary>
        /// Checks the role ID against the server. When the ID is "NULL" (first login) it builds the
        /// local ID from the server ID. Otherwise it compares the two and reloads or redirects on a
        /// mismatch. It then asks for confirmation when the last device differs and the local save
        /// is in use, and finally fetches the real role ID if none is stored.
        /// </summary>
        IEnumerator checkRoleInfos()
        {
            int isOk = 0;
            string deviceID = SystemInfo.deviceUniqueIdentifier;
            bool deviceChange = false;

            // The string "NULL" marks a save that has never received a role ID.
            if (Game_SaveLoad.rwRoleId == "NULL")
            {
                //1.首次登录
                int failTimes = 0;
                while (true)
                {
                    isOk = 0;
                    Ex_DataNetOp.getServerRoleInfoByOrder(Game_SaveLoad.rwNetSaveSlot, (infos) =>
                    {
                        string uniqueIdStr = infos.id.ToString();
                        // Pads the server ID to at least 6 characters by inserting characters from
                        // getRandLetter at random positions; for example, ID 1234 gets 2
                        // insertions, while an ID of 6 or more digits is kept unchanged.
                        for (int i = uniqueIdStr.Length; i < 6; ++i)
                        {
                            uniqueIdStr = uniqueIdStr.Insert(
                                UnityEngine.Random.Range(0, uniqueIdStr.Length),
                                Game_SaveLoad.getRandLetter()
                                );
                        }
                        Game_SaveLoad.rwRoleId = uniqueIdStr;
                        isOk = 1;
                        // A device change is flagged only when the server has a device ID and it
                        // differs from this device's unique identifier.
                        if (CommonCode.Ex.isNotNull(infos.deviceId) && infos.deviceId != deviceID)
                        {
                            deviceChange = true;
                        }
                    }, (errorId) =>
                    {
                        CommonCode.Ex.log($"获取角色信息失败：{errorId}", Color.red);
                        isOk = -1;
                    }
                    );

                    while (isOk == 0)
                        yield return null;

                    if (isOk != -1)
                        break;

                    // The first two failures retry after 1 s; from the third failure on, a box
                    // offers a reload that keeps prefs and save, or quitting.
                    failTimes++;
                    if (failTimes > 2)
                    {
                        Game_ExFunc.popMsgBox("error", "error_getRoleInfoFail", "ok", false, () => reloadGame(Game_SaveLoad.rwNetLoadSlot, false, false),
                        () =>
                        {
                            FENNERA.FENNERACommon.QuitGame();
                        });
                        // After the box is shown, this keeps waiting while isOk stays -1, leaving
                        // the box's buttons to reload or quit.
                        while (isOk == -1)
                            yield return null;
                    }

                    if (isOk == -1)
                        yield return new WaitForSecondsRealtime(1f);
                }
            }
            else
            {
                //2.账号已有数据
                string localId;
                int checkTimes = 0;

                while (true)
                {
                    isOk = 0;
                    // RemoveLetters strips the padding letters, giving back the numeric ID to
                    // compare with the server's.
                    localId = Game_ExFunc.RemoveLetters(Game_SaveLoad.rwRoleId);

                    Ex_DataNetOp.getServerRoleInfoByOrder(Game_SaveLoad.rwNetSaveSlot, (infos) =>
                    {
                        string serverId = infos.id.ToString();
                        bool isSdkIdChanged = false;
                        // A migrateUserId of 0 means a non-migrated account: any difference
                        // between the local and server IDs is a mismatch.
                        if (infos.migrateUserId == 0)            //非迁移账号
                            isSdkIdChanged = localId != serverId;
                        else if (infos.migrateUserId > 0 && localId != serverId)    //迁移账号
                        {
                            // For a migrated account, a local ID equal to the pre-migration ID is
                            // accepted, and the stored role ID is replaced with the new server ID.
                            isSdkIdChanged = localId != infos.migrateUserId.ToString();
                            if (!isSdkIdChanged && localId != serverId)
                            {
                                Game_SaveLoad.rwRoleId = serverId;
                            }
                        }
                        if (isSdkIdChanged)
                        {
                            isOk = 0;
                            // A mismatch with server data in use leads to code 1001 (tip, then
                            // reload). With local data in use, the game reloads at once with the
                            // save cleared, and isOk stays 0.
                            if (isUseServerData)
                            {
                                int loadTime = (int)Time.realtimeSinceStartup - startLoadDataTime;
                                Game_ExFunc.sendGa("data", "DataCover", Ex_DataNetOp.getServerName(), $"{serverId}_{localId}_go:{loadTime}");
                                isOk = 1001;
                            }
                            else
                            {
                                reloadGame(Game_SaveLoad.rwNetLoadSlot, false, true);
                                Game_ExFunc.sendGa("data", "DataCover", Ex_DataNetOp.getServerName(), $"{serverId}_{localId}_reload");
                            }
                        }
                        else
                            isOk = 1;
                        if (CommonCode.Ex.isNotNull(infos.deviceId) && infos.deviceId != deviceID)
                        {
                            deviceChange = true;
                        }
                    }
                    , (errorCode) =>
                    {
                        // The first two errors mark -1 for a retry after 1 s; later errors show a
                        // reload-or-quit box instead.
                        checkTimes++;
                        if (checkTimes > 2)
                        {
                            Game_ExFunc.popMsgBox("error", "error_getRoleInfoFail", "ok", false, () => reloadGame(Game_SaveLoad.rwNetLoadSlot, false, false),
                            () =>
                            {
                                FENNERA.FENNERACommon.QuitGame();
                            });
                        }
                        else
                            isOk = -1;
                    }
                    );

                    while (isOk == 0) yield return null;

                    if (isOk == 1001)
                    {//区服切换，延时一段时间
                        Ex.showTip(CommonCode.Ex.local("tip_account_check_fail") + " ERR:1001", Color.yellow, true, false, default(Color));
                        // Uses scaled time, unlike the other waits here, and lets the loading
                        // resources finish releasing before the reload.
                        yield return new WaitForSeconds(1f); //需要等loading资源回收完毕之后才可退出
                        reloadGame(Game_SaveLoad.rwNetLoadSlot, false, true);
                    }

                    if (isOk == -1)
                    {
                        yield return new WaitForSecondsRealtime(1f);
                        continue;
                    }
                    break;
                }
            }

            // Only a local save loaded after a device change needs confirmation, since the server
            // copy would already carry the other device's progress.
            if (deviceChange && !isUseServerData)
            {
                isOk = 0;
                // The stored save time is decoded with DateTime.FromBinary and shown in the
                // confirmation text.
                DateTime saveTime = DateTime.FromBinary(Game_SaveLoad.getSaveTime(Game_SaveLoad.rwNetSaveSlot));
                Ex_DataNetOp.SendGameLog(LogTag.Action, "切换设备登录", "提醒回档", LogScene.None, LogSourceType.None, null, false);
                Game_ExFunc.popMsgBox("hint", string.Format(CommonCode.Ex.local("ui_hint_diviceChangeConf"), saveTime.ToString()), "yes", false, () =>
                {
                    isOk = 1;
                    Ex_DataNetOp.SendGameLog(LogTag.Action, "切换设备登录", "确认登录", LogScene.None, LogSourceType.None, null, false);
                }, () =>
                {
                    // The second callback quits the game, so only the first button continues
                    // loading.
                    FENNERA.FENNERACommon.QuitGame();
                }, 10);
                while (isOk == 0) yield return null;
            }

            // A stored real role ID of 0 or below, including the -1 set after a ban, triggers a
            // fetch; the call is not awaited.
            if (Game_SaveLoad.rwRoleId_real <= 0)
            {
                Ex_DataNetOp.getServerRoleIdReal();
            }
        }

        /// <summary>
        /// When a global account exists, asks whether it has been migrated, retrying through an
        /// error box until the query returns 0. A migrated account gets a box that opens an
        /// external page and quits.
        /// </summary>
        IEnumerator CheckAccountTransfer()
        {
            int isOk;
            bool isWait;
            bool isTransferred;

            while (true)
            {
                // Without a global account there is nothing to check, and the coroutine ends at
                // once.
                if (CommonCode.Ex.isNull(DataNetManager.globalAccount))
                {
                    yield break;
                }

                isOk = -1;
                isWait = true;
                isTransferred = false;
                GlobalAccountDao.queryAccountMigrate((int code, AccountTransferEntity val) =>
                {
                    if (code == 0)
                    {
                        // The migrated flag is read only from a successful response.
                        isTransferred = val.migrated;
                    }
                    isOk = code;
                    isWait = false;
                });
                while (isWait) yield return null;
                if (isOk == 0)
                {
                    break;
                }
                else
                {
                    bool bRetry = false;
                    // A non-zero code offers retry, which repeats the query, or quitting.
                    Game_GlbFunc.errorCodeMsgBox(isOk, "retry", false, () => { bRetry = true; }, () =>
                    {
                        FENNERA.FENNERACommon.QuitGame();
                    });
                    while (!bRetry) yield return null;
                }
            }

            if (isTransferred)
            {
                isWait = true;
                // The migrated account's box leads only to the external page and quitting.
                Game_ExFunc.popMsgBox("hint", "ui_loading_accountTransferred", "ui_accountTransfer_navigateTapTap", true, () =>
                {
                    Application.OpenURL("https://www.taptap.com/app/154361");
                    FENNERA.FENNERACommon.QuitGame();
                    isWait = false;
                });
                while (isWait) yield return null;
            }
        }

        /// <summary>
        /// Repeats checkDataVersion at once after every failure, with no box and no delay, until it
        /// succeeds.
        /// </summary>
        IEnumerator checkGameStatus()
        {
            int isOk;
            do
            {
                isOk = 0;
                Ex_DataNetOp.checkDataVersion(() => isOk = 1, () => isOk = -1);
                while (isOk == 0) yield return null;
            } while (isOk == -1);
        }

        /// <summary>
        /// Compares the build's game version code with the one saved. Example: build 120 with saved
        /// 118 stores 120 and continues, while build 118 with saved 120 shows the update box.
        /// </summary>
        IEnumerator CheckGameVersionCode()
        {
            // The check runs only when the config enables the game version code.
            if (!Vals.Inst._exVals._isOpenGameVersionCode)
            {
                yield break;
            }
            // A saved code of 0 means none was stored yet, so the build's code is simply recorded.
            if (Vals.Inst._gameVersionCode >= Game_SaveLoad.rwGameVersionCode || Game_SaveLoad.rwGameVersionCode == 0)
            {
                Game_SaveLoad.rwGameVersionCode = Vals.Inst._gameVersionCode;
                yield break;
            }
            bool isForce = true;
            bool isOk = false; ;
            // The first callback opens the update URL and quits through the game's helper; the
            // second calls Application.Quit directly.
            Game_ExFunc.popMsgBox("error", "error_msg_oldGameVersion", "ok", isForce, () => { Application.OpenURL(VersionConfigs.Instance.GetURL()); FENNERA.FENNERACommon.QuitGame(); },
            () =>
            {
                Application.Quit();
            });
            while (!isOk) yield return null;


        }

        /// <summary>
        /// Runs only when the arena is unlocked. It fetches the arena score with a retry box, and
        /// also requests the arena map when the server save is in use. It may then ask for a
        /// preload on the next reload.
        /// </summary>
        IEnumerator loadArenaData()
        {
            if (!Check.isArenaUnlocked())
                yield break;

            int netOpRes;
            while (true)
            {
                netOpRes = 0;
                // The score is stored into the save as soon as it arrives; failure leads to the
                // retry box below.
                Ex_DataNetOp.getArenaScore(Game_SaveLoad.rwNetSaveSlot, (score) =>
                {
                    Game_SaveLoad.rwArenaScore = score;
                    CommonCode.Ex.log($"获取竞技场数据 score = {score} ", Color.red);
                    netOpRes = 1;
                }, () =>
                {
                    netOpRes = -1;
                });

                while (netOpRes == 0) yield return null;
                if (netOpRes == -1)
                {
                    bool bRetry = false;
                    Game_ExFunc.popMsgBox("error", "error_msgBox_msg_syncArenaInfoFailed", "retry", true, () => { bRetry = true; });
                    while (!bRetry) yield return null;
                }
                else break;
            }

            //竞技场关卡
            if (isUseServerData)
                Ex_DataNetOp.getArenaMapData(Game_SaveLoad.rwNetSaveSlot, (dataStr) =>
                {
                    // The map request is not awaited, so this callback may run after the method
                    // has returned. A string that does not parse into a map leaves the save
                    // unchanged.
                    ArenaMapSave mapData = CommonCode.JsonRW.loadStr<ArenaMapSave>(dataStr, false);
                    if (mapData != null)
                    {
                        // The generation ticks are always stored, so isArenaMapOutOfDate judges
                        // the fetched map by its own time.
                        Game_SaveLoad.rwArenaMapGenTicks = mapData._genTimeTicks;
                        if (!Check.isArenaMapOutOfDate())
                        {
                            // The map string and level are kept only when the map is still
                            // current.
                            Game_SaveLoad.rwArenaMapData = dataStr;
                            Game_SaveLoad.rwArenaMapLv = mapData._mapLv;
                        }
                    }
                }, null);

            // Sets the preload flag when the arena is unlocked and the save allows a preload now.
            if (Check.isArenaUnlocked() && Game_SaveLoad.rCanPreLoadNow)
                Game_SaveLoad.rwNeedPreReload = true;
        }

        /// <summary>
        /// Loads server season data when the server save is in use and the feature is unlocked. It
        /// then always fetches the current season and its start date, and whether this role is new
        /// in the season. Each step is retried until it succeeds.
        /// </summary>
        IEnumerator loadSeasonData()
        {
            if (isUseServerData && Check.isAgentiaUnlocked())
            {
                int netOpRes;
                int checkTime = 0;
                while (true)
                {
                    netOpRes = 0;
                    Ex_DataNetOp.getSeasonData((seasonData) => //加载赛季数据
                    {
                        Season.SeasonDataOp.loadFromStr(seasonData.data);
                        netOpRes = 1;
                    }, () =>
                    {
                        netOpRes = -1;
                    });

                    while (netOpRes == 0) yield return null;
                    if (netOpRes == -1)
                    {
                        checkTime++;
                        // The first two failures retry after 0.2 s of real time; from the third
                        // failure on, each failure shows a retry box.
                        if (checkTime < 3)
                        {
                            yield return new WaitForSecondsRealtime(0.2f);
                            continue;
                        }
                        bool bRetry = false;
                        Game_ExFunc.popMsgBox("error", "error_msgBox_getSeasonInfo_fail", "retry", true, () => { bRetry = true; });
                        while (!bRetry) yield return null;
                    }
                    else break;
                }
            }

            //获取当前赛季
            int checkSeason;
            do
            {
                checkSeason = 0;
                Ex_DataNetOp.GetNowSeasonInfo((info) =>
                {
                    Game_SaveLoad.rwSeasonIndex = info.num;

                    // A positive rank-time ID makes the start date come from that rank period
                    // instead of from the season info.
                    if (Vals_Season.Inst._seasonRankTimeID > 0)
                    {
                        SeasonNetDao.GetRankTime(Vals_Season.Inst._seasonRankTimeID, (result, timeInfo) =>
                        {
                            if (result == 0)
                            {
                                // Stored in the local short date format of the parsed begin time.
                                Season.SeasonDataOp.rwSeasonStartTime = DateTime.Parse(timeInfo.beginTime).ToShortDateString();
                                checkSeason = 1;
                            }
                            else
                            {
                                Game_ExFunc.popMsgBox("error", "error_msgBox_getSeasonInfo_fail", "retry", true, () => checkSeason = -1, () =>
                                {
                                    FENNERA.FENNERACommon.QuitGame();
                                });
                            }
                        });
                    }
                    else
                    {
                        // The begin time is cut to midnight, converted with ToLocalTime, and
                        // formatted; only the text before the first space, the date part, is kept.
                        DateTime dt = DateTime.Parse(info.beginTime);
                        dt = dt.Date;
                        dt = dt.ToLocalTime();
                        Season.SeasonDataOp.rwSeasonStartTime = dt.ToString().Split(' ')[0];
                        checkSeason = 1;
                    }
                }, () =>
                {
                    Game_ExFunc.popMsgBox("error", "error_msgBox_getSeasonInfo_fail", "retry", true, () => checkSeason = -1, () =>
                        {
                            FENNERA.FENNERACommon.QuitGame();
                        });
                }
                );

                // Retry sets -1, which repeats the whole request; quitting ends the game.
                while (checkSeason == 0)
                    yield return null;
            } while (checkSeason == -1);

            //新玩家
            int checkNew;
            do
            {
                checkNew = 0;
                Ex_DataNetOp.checkIsNewPlayer((isNew) =>
                {
                    checkNew = 1;
                    // Stores whether the role is new in this season; a failure shows a
                    // retry-or-quit box.
                    Season.SeasonDataOp.rwIsNewRoleInSeason = isNew;
                },
                () =>
                {
                    Game_ExFunc.popMsgBox("error", "error_msgBox_getSeasonInfo_fail", "retry", true, () => checkNew = -1, () =>
                        {
                            FENNERA.FENNERACommon.QuitGame();
                        });
                }
                );

                while (checkNew == 0)
                    yield return null;
            } while (checkNew == -1);
        }

        /// <summary>
        /// Runs each extra-data subscriber's coroutine to completion, one at a time in subscription
        /// order; with no subscribers it ends at once.
        /// </summary>
        IEnumerator loadOtherData()
        {
            if (onLoadOtherDataEvent != null)//有需要额外加载的数据表
            {
                var actions = onLoadOtherDataEvent.GetInvocationList();
                for (int i = 0; i < actions.Length; ++i)
                {
                    var coFunc = actions[i].DynamicInvoke() as IEnumerator;
                    yield return coFunc;
                }
            }
        }

        /// <summary>
        /// Compares the configured season ID with the stored local one: a newer config resets the
        /// season, equal IDs do nothing. An older config warns the player, and if they pick the
        /// second option the season is still reset to the config's ID.
        /// </summary>
        IEnumerator checkSeasonID()
        {
            if (Vals_Season.Inst._seasonID > Game_SaveLoad.rwLocalSeasonID)
            {
                ResetSeason();
            }
            else if (Vals_Season.Inst._seasonID < Game_SaveLoad.rwLocalSeasonID)
            {
                bool isForce = true;
                bool isOk = false;
                Game_ExFunc.popMsgBox("error", "error_msg_oldSeasonVersion", "ok", isForce, () => { Application.OpenURL(VersionConfigs.Instance.GetURL()); FENNERA.FENNERACommon.QuitGame(); },
                () =>
                {
                    isOk = true;
                });
                while (!isOk) yield return null;
                ResetSeason();
            }
        }

        void ResetSeason()
        {
            // The season save is reset only when seasons are unlocked, but the stored ID is always
            // updated, so the check does not repeat on the next start.
            if (Check.isSeasonUnlocked())
            {
                Game_SaveLoad.resetSeason();
            }
            Game_SaveLoad.rwLocalSeasonID = Vals_Season.Inst._seasonID;
        }

        /// <summary>
        /// Loads the "main" scene through YooAsset with activation held. Progress below 0.9 is
        /// mapped onto the remaining bar; for example, startRate 0.8 gives a step of 0.2, and
        /// progress 0.5 shows 0.8 + 0.5 * 0.2 = 0.9. From 0.9, the bar is set to 1 and the scene is
        /// activated.
        /// </summary>
        IEnumerator loadGameScene(float startRate = 0)
        {
            //防止loading界面资源回收
            while (CommonCode.Glb.getGlbInst(Vals.Inst._ui_refs._uiRrightAge.loaded) != null)
                yield return null;

            float step = 1 - startRate;
            // Single mode replaces the current scene; suspendLoad set to true holds activation
            // until UnSuspend, and 100 is the load priority.
            YooAsset.SceneHandle sceneHandle = YooAsset.YooAssets.LoadSceneAsync("main", UnityEngine.SceneManagement.LoadSceneMode.Single, UnityEngine.SceneManagement.LocalPhysicsMode.None, true, 100);

            while (!sceneHandle.IsDone)
            {
                // A held scene load stops reporting progress at 0.9 until activation, which is why
                // 0.9 is the switch point.
                if (sceneHandle.Progress < 0.9f)
                {
                    float val = sceneHandle.Progress;
                    uiLoading.onMsg("msgProgress", startRate + val * step);
                    yield return null;
                }
                else
                {
                    uiLoading.onMsg("msgProgress", 1f);
                    Game_ExFunc.sendGa("Process", "loadingProgress", "enterGame_100");
                    // Releasing the suspend lets Unity activate the scene; the inner loop then
                    // waits for the activation to complete.
                    sceneHandle.UnSuspend();

                    while (!sceneHandle.IsDone)
                        yield return null;

                    break;
                }
            }

            yield return null;
        }

        /// <summary>
        /// Fades out the loading screen, stops every coroutine on this component and reloads the
        /// game. clearAll, the default, clears the slot's save, deletes and saves all player prefs
        /// and reloads slot 0. clearSave clears only the given slot.
        /// </summary>
        void reloadGame(int slot, bool clearAll = true, bool clearSave = false)
        {
            if (clearAll)
            {
                Game_SaveLoad.clearSave(slot);
                Game_GlbFunc.PlayerPrefsDeleteAll();
                PlayerPrefs.Save();
                // Once prefs are wiped the reload always uses slot 0, whatever slot was passed in.
                slot = 0;
            }
            else if (clearSave)
                Game_SaveLoad.clearSave(slot);

            uiLoading.tweenInOut(false);
            // Stops the loading coroutines here, so a step that called reloadGame does not keep
            // running after the reload starts.
            StopAllCoroutines();
            Game_GlbFunc.reloadGame(slot);
        }
    }
}
