/*
 * Runs one persistent component that watches for tampering and enforces play-time and spending
 * limits for non-adult accounts. The Inst getter builds it from a loaded prefab on first use.
 * Awake hooks DataNetManager events, so server visits are tallied per IP and heartbeat failures
 * lead to a reload prompt. init reads ban status and sends visit counts saved before the last
 * pause. startCheck restarts three coroutines: a frame-rate and server-clock comparison that flags
 * sped-up clocks, a resource scan that reports gains above per-type limits, and a play-time loop.
 * Known grants go through legalAddSource or legalAddCoin, which move the baselines in _lastCounts
 * so those gains do not read as anomalies.
 */
using CommonCode;
using DataNet;
using IdVerify;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Meant to exist once. Awake destroys a copy that appears while Inst already holds an
    /// instance, and the prefab's own fields supply every threshold used below.
    /// </summary>
    public class Ex_CheatCheck : MonoBehaviour
    {
        public Ex_CheatCheck()
        {

        }

        /// <summary>
        /// Assigned only by the Inst getter, after Instantiate has returned. Awake's duplicate test
        /// reads it.
        /// </summary>
        static Ex_CheatCheck _instance;

        public static Ex_CheatCheck Inst
        {
            get
            {
                if (_instance == null)
                {
                    // The prefab named "Checker" must carry an Ex_CheatCheck component. Otherwise
                    // GetComponent yields null, _instance stays null, and the next access loads
                    // yet another copy.
                    GameObject obj = GameObject.Instantiate(ResLoader.Load<GameObject>("Checker"));
                    _instance = obj.GetComponent<Ex_CheatCheck>();
                    // HideAndDontSave keeps the object out of the hierarchy and out of saved
                    // scenes. DontDestroyOnLoad keeps it alive across scene loads, so its
                    // coroutines and event subscriptions persist.
                    obj.hideFlags = HideFlags.HideAndDontSave;
                    GameObject.DontDestroyOnLoad(obj);
                }

                return _instance;
            }
        }


        /// <summary>
        /// 失败警告时间（单位：秒）
        /// </summary>
        [SerializeField]
        int saveWarningDelayInSec = 300;
        /// <summary>
        /// Starts negative so the first warning need not wait a full delay. With the 300-second
        /// default, a third failure at realtime 130 gives 130 - (-180) = 310, which passes the
        /// delay test.
        /// </summary>
        float lastWarnTime = -180f;

        /// <summary>
        /// Failures counted since the last resetFailWarnTime. A warning needs at least
        /// _warningFailTime of them.
        /// </summary>
        private int _curFialTime;
        private int _warningFailTime = 3;
        int warnCount = 2;

        bool isWarned;
        /// <summary>
        /// Warns only on the third or later failure since the last reset, and no sooner than
        /// saveWarningDelayInSec after the previous warning or reset. Example: failures at realtime
        /// 100, 110 and 130 give counts 1, 2 and 3. The third passes both tests, so it warns, sets
        /// the count back to 0 and sets lastWarnTime to 130.
        /// </summary>
        public void showSaveFailWarning()
        {
            _curFialTime++;
            if (_curFialTime < _warningFailTime) return;

            // Failures throttled here still raise _curFialTime. Once the delay has passed, the
            // very next failure warns at once.
            if (Time.realtimeSinceStartup - lastWarnTime < saveWarningDelayInSec) return;

            // The count and the timer restart before the login query is sent, so they restart even
            // if that callback never arrives.
            resetFailWarnTime();
            Ex.showTip(CommonCode.Ex.local("tip_saveDataFail_warning"), Color.yellow);
            Ex_DataNetOp.isLogin(res =>
            {
                Game_ExFunc.sendGa("Server", "saveDataFail", string.Format("login_{0}", res), Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId);
            });
        }

        /// <summary>
        /// Public, so any caller restarts both the failure count and the delay window. After that,
        /// a warning needs three fresh failures and saveWarningDelayInSec seconds measured from
        /// this moment.
        /// </summary>
        public void resetFailWarnTime()
        {
            lastWarnTime = Time.realtimeSinceStartup;
            _curFialTime = 0;
        }

        //map<ip,count>
        Dictionary<string, int> serverVists = new Dictionary<string, int>();
        /// <summary>
        /// PlayerPrefs key that holds the JSON visit snapshot. saveVisits writes it, and pushVisits
        /// reads it and then deletes it.
        /// </summary>
        string saveKey = "game_serverVists";
        /// <summary>
        /// Realtime at which the current visit window began. saveVisits reports the seconds elapsed
        /// since then, and resetVisits restarts it.
        /// </summary>
        float startTime;

        /// <summary>
        /// 载入时调用
        /// </summary>
        void Awake()
        {
            //防止重复添加
            if (_instance != null)
            {
                // Returning before the event subscriptions keeps a duplicate from hooking the
                // DataNetManager events a second time before it is destroyed.
                Debug.LogWarning("Destroying duplicate Ex_CheatCheck object - only one is allowed per scene!");
                Destroy(gameObject);
                return;
            }

            // Opens the first visit window. The two handlers added next feed serverVists and react
            // to heartbeat failures for as long as the object lives.
            startTime = Time.realtimeSinceStartup;
            DataNet.DataNetManager.visitServerEvent += OnServerVisit;
            DataNet.DataNetManager.heartBeatFailEvent += OnLoseServer;
        }
        /// <summary>
        /// A nonzero result or a ban sets _forceAdult, which lets checkCanPay allow every payment
        /// and stops the play-time loop from adding time. The callback only ever sets the flag to
        /// true, never back to false. pushVisits then sends any snapshot left from an earlier
        /// pause.
        /// </summary>
        public void init()
        {
            IdVerifyNetDao.IsBan((result, ban) => {
                if (result != 0 || ban) {
                    _forceAdult = true;
                }
            });
            pushVisits();

            // The null test keeps repeated init calls from attaching the reporting handler more
            // than once. It also skips attaching when any other handler is already present.
            if (DInt.OnValueCheatEvent == null)
            {
                DInt.OnValueCheatEvent += delegate ()
                {
                    Game_ExFunc.sendGa("cheat", "changeMemory", Ex_DataNetOp.getServerName(), Game_SaveLoad.rwRoleId);
                    Ex_DataNetOp.SendGameLog(LogTag.Data, "内存修改", "DInt", LogScene.cheatCheck, LogSourceType.None);
                };
            }
        }

        /// <summary>
        /// stopCheck runs first so that a second call does not start duplicate coroutines. It also
        /// clears isChecking, which a stopped checkTime would otherwise leave true, blocking every
        /// later checkTimeScale.
        /// </summary>
        public void startCheck()
        {
            stopCheck();
            StartCoroutine("check");
            StartCoroutine("checkSource");
            StartCoroutine("startCheckPlayTime");
            checkOnceAtStart();
        }

        public void stopCheck()
        {
            // This also stops a checkTime coroutine started by checkTimeScale, which is why
            // resetCheck has to clear isChecking afterwards.
            StopAllCoroutines();
            resetCheck();
        }

        void resetCheck()
        {
            // Clearing the baselines makes the first scan after a restart record the current
            // counts instead of reporting the gap since the last session.
            resetCheckSource();
            isChecking = false;
        }

        //掉线时间监测
        private void OnLoseServer(int state, int loseCount)
        {
            // State 3 only triggers a fresh login. State 9 freezes the game and forces a reload
            // whatever loseCount is. Every other state falls through to the loseCount test: with
            // warnCount 2, counts 0 and 1 are ignored, and 2 or more freeze the game the same way.
            switch(state)
            {
                case 3:
                    Ex_DataNetOp.login(null, null);
                    return;
                case 9:
                    // A tiny time scale halts gameplay while the box is shown. reloadGame is wired
                    // both to the callback passed with 60 and to the box's button, so the reload
                    // comes from whichever fires first.
                    Game_ExFunc.timeScaleSet(0.00001f);
                    CommonCode.Ex.delayCallAbs(60, () =>
                    {
                        Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
                    });
                    Game_ExFunc.popMsgBox("error", "tip_net_loginAgain", "ok", true, () =>
                    {
                        Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
                    });
                    return;
            }

            if (loseCount < warnCount)
            {
                return;
            }
            //标记时间静止
            Game_ExFunc.timeScaleSet(0.00001f);
            CommonCode.Ex.delayCallAbs(60, () =>
            {
                Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
            });
            Game_ExFunc.popMsgBox("error", "ui_error_loseSever_warn", "ok", true, () =>
            {
                Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
            }, onCancel: () =>
            {
                Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
            });
            // The event records whether Check.isNoNet held at the moment of the reload.
            Game_ExFunc.sendGa("Server", "loseServer", "reload", Check.isNoNet ? "NoNet" : "NetOk");
        }

        //服务器访问记录
        void OnServerVisit(string url, string command)
        {
            // URLs without an IP are ignored. Each visit raises that IP's count and sends an event
            // labelled with the command and the hour. Example: "/game/login" becomes "-game-login"
            // after the slash replacement, then "login" once "-game-" is removed, giving
            // "login_13" at hour 13.
            string ip = CommonCode.Ex.getIpFromUrl(url);
            if (CommonCode.Ex.isNull(ip))
            {
                return;
            }
            if (serverVists.ContainsKey(ip))
            {
                serverVists[ip]++;
            }
            else
            {
                serverVists.Add(ip, 1);
            }
            // The server-time ticks converted to hours, modulo 24, give the hour of day from 0 to
            // 23. The cast to int then drops the fraction.
            double playHour = TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServerNoZone).TotalHours % 24;
            Game_ExFunc.sendGa("Server", "connections", ip, $"{command.Replace('/', '-').Replace("-game-", "")}_{(int)playHour}");
        }

        /// <summary>
        /// Pausing saves the current tallies to PlayerPrefs, and resuming sends whatever snapshot
        /// is stored. In both cases the in-memory tally and its window restart, so a visit ends up
        /// either saved or still counting, not both.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                saveVisits();
            }
            else
            {
                pushVisits();
            }
            resetVisits();
        }

        //保存记录
        void saveVisits()
        {
            // Nothing is written when no visits were seen, which leaves an unsent earlier snapshot
            // in place. Otherwise SetString below replaces any earlier snapshot.
            if (serverVists.Count < 1)
            {
                return;
            }
            // Every entry gets the same whole-second window length. pushVisits relies on this when
            // it takes a single duration for the total.
            int time = (int)(Time.realtimeSinceStartup - startTime);
            if (time < 0)
            {
                return;
            }
            int index = 0;
            // Each entry is serialized to its own JSON string and stored in a string array,
            // because JsonUtility cannot serialize the Dictionary directly.
            JsonPack pack = new JsonPack();
            pack._JsonStrs = new string[serverVists.Count];
            foreach (string key in serverVists.Keys)
            {
                ServerVist data = new ServerVist()
                {
                    _visitUrlIp = key,
                    _count = serverVists[key],
                    _time = time
                };
                string json = JsonUtility.ToJson(data);
                pack._JsonStrs[index++] = json;
            }

            PlayerPrefs.SetString(saveKey, JsonUtility.ToJson(pack));
        }

        //发送记录数据
        void pushVisits()
        {
            // Sends a count event and a duration event for each IP, then totals. Counts are
            // summed, while allTime keeps the first nonzero duration, since every entry carries
            // the same window length. Example: entries (a, 3, 120) and (b, 2, 120) give totals of
            // 5 visits and 120 seconds.
            string save = PlayerPrefs.GetString(saveKey, string.Empty);
            if (CommonCode.Ex.isNotNull(save))
            {
                JsonPack pack = JsonUtility.FromJson<JsonPack>(save);
                if (pack != null && pack._JsonStrs != null)
                {
                    int allCount = 0;
                    float allTime = 0f;
                    foreach (string str in pack._JsonStrs)
                    {
                        ServerVist data = JsonUtility.FromJson<ServerVist>(str);

                        Game_ExFunc.sendGa("Server", data._count, "Visits", data._visitUrlIp, "count");
                        Game_ExFunc.sendGa("Server", data._time, "Visits", data._visitUrlIp, "duration");

                        allCount += data._count;
                        if (allTime == 0f)
                        {
                            allTime = data._time;
                        }
                    }

                    // The totals are skipped when every count is zero or every duration is zero.
                    if (allCount > 0 && allTime > 0f)
                    {
                        Game_ExFunc.sendGa("Server", allCount, "Visits", "all", "count");
                        Game_ExFunc.sendGa("Server", allTime, "Visits", "all", "duration");
                    }
                }
                // The key is deleted even when the pack parsed to nothing, so a snapshot is sent
                // at most once.
                PlayerPrefs.DeleteKey(saveKey);
            }
        }

        //重置
        void resetVisits()
        {
            serverVists.Clear();
            // Restarting startTime here means the next saved duration covers only the span since
            // this pause or resume.
            startTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// A run is flagged when fewer than serverCheckDuration * deadRate server seconds pass
        /// while serverCheckDuration local seconds are counted. With the defaults that limit is 150
        /// * 0.75 = 112.5 seconds.
        /// </summary>
        [HeaderAttribute("--- time check ---")]
        [SerializeField]
        float deadRate = 0.75f;
        /// <summary>
        /// Default frame-rate threshold. A measured rate above it ends the check before the server
        /// stage.
        /// </summary>
        [SerializeField]
        float fpsLine = 18f;
        [SerializeField]
        float checkFpsDuration = 60f;
        /// <summary>
        /// Local seconds, counted as scaled deltaTime, between the two server time requests.
        /// </summary>
        [SerializeField]
        float serverCheckDuration = 150f;
        /// <summary>
        /// Scaled seconds before the first time check and between later checks. WaitForSeconds
        /// follows Time.timeScale, so a raised time scale shortens both waits.
        /// </summary>
        [SerializeField]
        float firstCheckDelay = 300f;
        [SerializeField]
        float checkDelay = 600f;
        /// <summary>
        /// A stored fps below this value is reported once per device, guarded by the "sendLowFPS"
        /// pref.
        /// </summary>
        [SerializeField]
        int lowFPS2GA = 20;

        /// <summary>
        /// Rate measured by the last checkTime_1. checkTime_2 may store it as the player's own
        /// threshold.
        /// </summary>
        float fps = 40f;

        /// <summary>
        /// Waits firstCheckDelay before the first check, then checkDelay between checks.
        /// checkTimeScale drops a tick if the previous check is still running.
        /// </summary>
        IEnumerator check()
        {
            yield return new WaitForSeconds(firstCheckDelay);
            checkTimeScale();

            while (true)
            {
                yield return new WaitForSeconds(checkDelay);
                checkTimeScale();
            }
        }

        const string _fpsLineKey = "playerFpsLine";
        /// <summary>
        /// Per-device threshold that falls back to fpsLine. checkTime_2 overwrites it with the
        /// measured fps after a slow run that turned out to keep pace with the server, so later
        /// samples above that rate skip the server test.
        /// </summary>
        private float _playerFpsLine
        {
            get
            {
                return PlayerPrefs.GetFloat(_fpsLineKey, fpsLine);
            }
            set
            {
                PlayerPrefs.SetFloat(_fpsLineKey, value);
            }
        }

        string il2cppCode = string.Empty;

        /// <summary>
        /// True from checkTimeScale until checkTime finishes, which prevents overlapping
        /// measurements. isOver is set by checkTime_1 when the server stage can be skipped.
        /// </summary>
        bool isChecking;
        bool isOver;

        public void checkTimeScale()
        {
            if (isChecking)
            {
                return;
            }
            isChecking = true;
            StartCoroutine("checkTime");
        }

        /// <summary>
        /// The server stage runs only when checkTime_1 found the frame rate at or below both
        /// thresholds.
        /// </summary>
        IEnumerator checkTime()
        {
            yield return checkTime_1();
            if (!isOver)
            {
                yield return checkTime_2();
            }

            isChecking = false;
        }

        /// <summary>
        /// Counts frames over checkFpsDuration seconds of scaled time. Example: 1200 frames in 60
        /// seconds gives 20 fps, which is above the default fpsLine of 18, so the run stops here.
        /// Because deltaTime follows Time.timeScale, a raised time scale ends the loop in fewer
        /// frames, which lowers fps and sends the run on to the server timing.
        /// </summary>
        IEnumerator checkTime_1()
        {
            isOver = false;
            float during = checkFpsDuration;
            int frame = 0;
            while (during > 0)
            {
                during -= Time.deltaTime;
                frame++;
                yield return null;
            }
            fps = frame / checkFpsDuration;
            // A frame rate above either threshold ends the check; only slow samples go on to the
            // server timing, and isOver is cleared at the start of each sample, so each run
            // decides afresh.
            if (fps > fpsLine)
            {
                isOver = true;
            }
            else if (fps > _playerFpsLine)
            {
                isOver = true;
            }
        }

        /// <summary>
        /// Measures how much server time passes while serverCheckDuration seconds of scaled
        /// deltaTime pass locally. The first request repeats until a time arrives. After each error
        /// it shows a box and waits for either the button or the callback passed with 30 before
        /// asking again.
        /// </summary>
        IEnumerator checkTime_2()
        {
            ServerState serverState = ServerState.waitCheck;
            long startTime = 0, endTime = 0;
            while (true)
            {
                serverState = ServerState.waitCheck;
                Ex_DataNetOp.getTimeOnServer(resTime =>
                {
                    serverState = ServerState.Ready;
                    startTime = resTime;
                }, () =>
                {
                    serverState = ServerState.Error;
                });
                while (serverState == ServerState.waitCheck) yield return null;
                if (serverState != ServerState.Error)
                {
                    break;
                }
                bool bSyncServerRetry = false;
                Game_ExFunc.popMsgBox("error", "error_msg_cheat_syncTimeFailed", "server_reconnect", false, () =>
                {
                    bSyncServerRetry = true;
                }, () =>
                {
                    CommonCode.Ex.delayCallLite(30, () =>
                    {
                        bSyncServerRetry = true;
                    });
                });
                while (!bSyncServerRetry) yield return null;
            }
            if (serverState == ServerState.Ready)
            {
                // Counts scaled deltaTime, so a raised time scale completes this stretch in fewer
                // real seconds, and therefore fewer server seconds.
                float during = 0;
                while (during < serverCheckDuration)
                {
                    during += Time.deltaTime;
                    yield return null;
                }
                //第二次请求
                int requestCount = 0;
                // requestCount records how many attempts the second request took. A retry through
                // the error box adds waiting time to the measured server gap.
                while (true)
                {
                    requestCount++;
                    serverState = ServerState.waitCheck;
                    Ex_DataNetOp.getTimeOnServer(resTime =>
                    {
                        serverState = ServerState.Ready;
                        endTime = resTime;
                    }, () =>
                    {
                        serverState = ServerState.Error;
                    });
                    while (serverState == ServerState.waitCheck)
                    {
                        during += Time.deltaTime;
                        yield return null;
                    }
                    if (serverState != ServerState.Error)
                    {
                        break;
                    }
                    bool bSyncServerRetry = false;
                    Game_ExFunc.popMsgBox("error", "error_msg_cheat_syncTimeFailed", "server_reconnect", false, () =>
                    {
                        bSyncServerRetry = true;
                    }, () =>
                    {
                        CommonCode.Ex.delayCallLite(10, () =>
                        {
                            bSyncServerRetry = true;
                        });
                    });
                    while (!bSyncServerRetry) yield return null;
                }
                //第二次请求成功返回
                if (serverState == ServerState.Ready)
                {
                    // Server times are in ticks, so the difference converts to seconds. Example:
                    // at double speed, the 150 local seconds take about 75 server seconds, and 75
                    // < 112.5 sends the cheater box and the addSpeed event.
                    double spendTime = TimeSpan.FromTicks(endTime - startTime).TotalSeconds;
                    if (spendTime < serverCheckDuration * deadRate)
                    {
                        Game_ExFunc.popMsgBox("error", "error_msg_cheater", "ok", true, () =>
                        {
                            FENNERA.FENNERACommon.QuitGame();
                        });
                        Game_ExFunc.sendGaCheat(Game_SaveLoad.rwRoleId, "addSpeed");
                    }
                    else if (spendTime > serverCheckDuration && requestCount < 2)
                    {
                        //减速检测
                        _playerFpsLine = fps;
                        // The device model is sent only while the pref is 0, and setting it to 1
                        // stops any repeat.
                        if (fps < lowFPS2GA && PlayerPrefs.GetInt("sendLowFPS", 0) == 0)
                        {
                            Game_ExFunc.sendGa("data", "LowFPS", SystemInfo.deviceModel);
                            PlayerPrefs.SetInt("sendLowFPS", 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on Android. It wipes the player prefs, then shows a box whose two buttons both
        /// quit the game. The confirm button first opens the URL supplied by VersionConfigs.
        /// </summary>
        public void checkSignatureFail()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }
            //修改玩家数据
            Game_GlbFunc.PlayerPrefsDeleteAll();
            Game_ExFunc.popMsgBox("error", "error_msgBox_msg_sgFail", "ok", true, () =>
            {
                UnityEngine.Application.OpenURL(VersionConfigs.Instance.GetURL());
                FENNERA.FENNERACommon.QuitGame();
            }, () =>
            {
                FENNERA.FENNERACommon.QuitGame();
            });
        }

        /// <summary>
        /// 签名读取完成
        /// </summary>
        public void readSignature(bool isComplete)
        {

        }

        #region 资源检查

        [HeaderAttribute("————资源检查————")]
        [SerializeField]
        float _sourceCheckDelay = 10;

        /// <summary>
        /// Per-type limits looked up by _type. legalAddCoin reads the coin entry's _maxCount
        /// without a null check, so a coin entry has to be configured.
        /// </summary>
        [SerializeField]
        CheckData[] _checkData;
        /// <summary>
        /// Each checker takes part in resetCheckSource, in every scan and in item-name grants.
        /// </summary>
        [SerializeField]
        Checker_Base[] _checkers;
        /// <summary>
        /// Count recorded at the previous check for each key. Keys are the resource names below
        /// plus item names written by checker callbacks.
        /// </summary>
        private Dictionary<string, int> _lastCounts = new Dictionary<string, int>();
        private string gemName = "gems";
        private string goldName = "golds";
        private string coinName = "coins";
        private string shardName = "shards";
        private string rebelGift = "rebelGift";

        /// <summary>
        /// Accumulates reported uses of one item, and once the running total exceeds _reportVal it
        /// reports and starts over. Example with _reportVal 100: uses of 60 and then 50 give 110
        /// &gt; 100, so a report is sent and the total drops back to 0. A total exactly equal to
        /// _reportVal does not report.
        /// </summary>
        [Serializable]
        class ItemMonitor
        {
            public string _itemId;
            public int _reportVal;
            int _curVal;

            public void Add(int count)
            {
                _curVal += count;
                if (_curVal > _reportVal)
                {
                    string gaString = $"{Game_SaveLoad.rwRoleId}_{_curVal}_{Ex_DataNetOp.getServerName()}_{Game_SaveLoad.rwVipLv}";
                    // Only the first 64 characters of the label are kept.
                    if (gaString.Length > 64)
                    {
                        gaString = gaString.Substring(0, 64);
                    }
                    Game_ExFunc.sendGa("cheat", "itemMonitors", _itemId, gaString);
                    Ex_DataNetOp.SendGameLog(LogTag.Info, "用量异常检测", $"{_itemId}_{_curVal}", LogScene.cheatCheck, LogSourceType.None);
                    reset();
                }
                // Any item whose id contains "voucher" also logs its current holding on every
                // call, whether or not the threshold was crossed.
                if (_itemId.Contains("voucher"))
                {
                    Ex_DataNetOp.SendGameLog(LogTag.Resource, "宝箱钥匙", $"{_itemId}={Game_SaveLoad.getItemNum(_itemId, ItemGroup.Other)}", LogScene.None, LogSourceType.Keys);
                }
            }

            public void reset()
            {
                _curVal = 0;
            }
        }
        [SerializeField]
        ItemMonitor[] _itemMonitors;
        private int _nextWarnTime = 1;

        /// <summary>
        /// Returns the _checkData entry whose _type matches the requested type.
        /// </summary>
        public CheckData FindCheckData(eCheckType type)
        {
            return CommonCode.Ex.find<CheckData>(_checkData, val => { return val._type == type; });
        }

        private void resetCheckSource()
        {
            _lastCounts.Clear();
            //重置检测器
            foreach (Checker_Base checker in _checkers)
            {
                checker.reset();
            }
        }

        /// <summary>
        /// Waits _sourceCheckDelay real seconds, then waits frame by frame until Check.isInLevel
        /// holds, so scans happen only inside a level.
        /// </summary>
        IEnumerator checkSource()
        {
            while (true)
            {
                yield return new WaitForSecondsRealtime(_sourceCheckDelay);

                while (!Check.isInLevel())
                {
                    yield return null;
                }
                checkSources();
            }
        }

        /// <summary>
        /// addNum is the change since the previous call for this key, however much time has passed.
        /// The first call for a key records the count and yields 0. Example: baseline 500, count
        /// now 1700, maxCount 1000 gives 1200 &gt; 1000, which is reported. The baseline becomes
        /// 1700 whether or not a report was sent, and decreases never report.
        /// </summary>
        public void SetCheckData(int curCount, int maxCount, string dicKey, string Ga)
        {
            if (!_lastCounts.ContainsKey(dicKey))
            {
                _lastCounts.Add(dicKey, curCount);
            }


            //检测增量
            //每秒增加数据不超过maxCount
            int addNum = curCount - _lastCounts[dicKey];
            if (addNum > maxCount)
            {
                Game_ExFunc.sendGa("cheat", Ga, "ExAdd", string.Format("{0}_{1}_{2}", Game_SaveLoad.rwRoleId_real, addNum, Ex_DataNetOp.getServerName()));
                Ex_DataNetOp.SendGameLog(LogTag.Resource, "增量异常", $"{Ga}_{addNum}", LogScene.cheatCheck, LogSourceType.None);
            }
            _lastCounts[dicKey] = curCount;
        }

        /// <summary>
        /// Checks each configured type against its own limit and then lets every checker scan its
        /// items.
        /// </summary>
        private void checkSources()
        {
            for (int i = 0; i < _checkData.Length; i++)
            {
                CheckData data = _checkData[i];
                switch (data._type)
                {
                    case eCheckType.gold:
                        SetCheckData(Game_SaveLoad.rwGold, data._maxCount, goldName, "golds");
                        break;
                    case eCheckType.gem:
                        SetCheckData(Game_SaveLoad.rwGem, data._maxCount, gemName, "gems");
                        break;
                    case eCheckType.coin:
                        SetCheckData(Game_SaveLoad.rwCoin, data._maxCount, coinName, "coins");
                        break;
                    case eCheckType.shard:
                        // continue moves on to the next _checkData entry. Shards are skipped until
                        // the dungeon is unlocked and recovery shards exist.
                        if (!Check.isDungeonUnlocked() || Game_SaveLoad._rwRecoveryShards == null)
                            continue;
                        // Owned shards plus recovery shards scaled by rDungeonRecoveryRate,
                        // truncated to int. Example: 300 + (int)(50 * 0.5) = 325.
                        int curCount = Game_SaveLoad.getTotalShardNums() + (int)(Game_SaveLoad._rwRecoveryShards._val * Vals.Inst._exVals.rDungeonRecoveryRate);
                        SetCheckData(curCount, data._maxCount, shardName, "shards");
                        break;
                    case eCheckType.rebelGift:
                        SetCheckData(Game_SaveLoad.rRebelGiftCount, data._maxCount, rebelGift, "_chect_rebelGift_");
                        break;
                    default:
                        break;
                }
            }

            foreach (Checker_Base checker in _checkers)
            {
                checker.checkItems();
            }
        }

        /// <summary>
        /// 仅合金
        /// </summary>
        /// <param name="count"></param>
        public void legalAddCoin(int count)
        {
            int num = Game_SaveLoad.rwCoin;
            if (!_lastCounts.ContainsKey(coinName))
            {
                _lastCounts.Add(coinName, num);
                return;
            }

            int addnum = num - count - _lastCounts[coinName];
            CheckData data = FindCheckData(eCheckType.coin);
            if (addnum > data._maxCount)
            {
                Game_ExFunc.sendGa("cheat", "coins", "ExAdd", string.Format("{0}_{1}_{2}", Game_SaveLoad.rwRoleId, addnum, Ex_DataNetOp.getServerName()));
                Ex_DataNetOp.SendGameLog(LogTag.Resource, "增量异常", $"{addnum}", LogScene.cheatCheck, LogSourceType.Coins);
            }

            _lastCounts[coinName] = num;
        }

        /// <summary>
        /// Called before the grant is applied. SetCheckData first settles any gain up to now, then
        /// the baseline is raised by Count so the coming grant nets to zero at the next scan.
        /// Example: gems at 500 with Count 200 sets the baseline to 700, and after the grant the
        /// scan sees 700 - 700 = 0. Counts below 1, types without CheckData and other types change
        /// nothing.
        /// </summary>
        public void legalAddSource(eCheckType type, int Count, string getPlace = "")
        {
            if (Count < 1)
            {
                return;
            }

            CheckData data = CommonCode.Ex.find<CheckData>(_checkData, v => { return v._type == type; });

            if (data != null)
            {
                switch (type)
                {
                    case eCheckType.gem:
                        SetCheckData(Game_SaveLoad.rwGem, data._maxCount, gemName, "gems");
                        _lastCounts[gemName] = Game_SaveLoad.rwGem + Count;
                        Ex_DataNetOp.SendMergeLog(LogTag.Data, "额外资源", $"{getPlace}_{Count}", LogScene.None, LogSourceType.Gems);
                        break;
                    case eCheckType.gold:
                        SetCheckData(Game_SaveLoad.rwGold, data._maxCount, goldName, "golds");
                        _lastCounts[goldName] = Game_SaveLoad.rwGold + Count;
                        Ex_DataNetOp.SendMergeLog(LogTag.Data, "额外资源", $"{getPlace}_{Count}", LogScene.None, LogSourceType.Golds);
                        break;
                    case eCheckType.coin:
                        SetCheckData(Game_SaveLoad.rwCoin, data._maxCount, coinName, "coins");
                        _lastCounts[coinName] = Game_SaveLoad.rwCoin + Count;
                        Ex_DataNetOp.SendMergeLog(LogTag.Data, "额外资源", $"{getPlace}_{Count}", LogScene.None, LogSourceType.Coins);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the grant to every checker. Each one gets a callback that stores the new count as
        /// itemName's baseline in _lastCounts whenever it is invoked.
        /// </summary>
        public void legalAddSource(string itemName, int Count, string getPlace = "")
        {
            foreach (Checker_Base checker in _checkers)
            {
                checker.legalAddSource(itemName, Count, getPlace, (newNum) =>
                {
                    _lastCounts[itemName] = newNum;
                });
            }
        }
        /// <summary>
        /// Uses of items without a matching monitor are ignored after the log line.
        /// </summary>
        public void addItemUse(string itemId, int useCount)
        {
            CommonCode.Ex.log($"useItem:{itemId} {useCount}", Color.yellow);
            ItemMonitor monitor = CommonCode.Ex.find<ItemMonitor>(_itemMonitors, val => { return val._itemId == itemId; });
            if (monitor == null)
            {
                return;
            }
            monitor.Add(useCount);
        }

        #endregion 资源检查

        #region 熔炼石检查
        [HeaderAttribute("————高级熔炼石检测————")]
        [SerializeField]
        string[] _checkSmeltItems;

        [SerializeField]
        int _checkCount = 1000;

        [SerializeField]
        int _checkSumCount = 5000;
        /// <summary>
        /// origSWCoin is the count before the change and addCount is the change. An id listed in
        /// both _checkSmeltItems and _checkSWItems is logged twice, once for each list.
        /// </summary>
        public void checkSmeltLog(string itemID, int origSWCoin, int addCount)
        {
            int newNum = origSWCoin + addCount;
            if (CommonCode.Ex.contains(_checkSmeltItems, itemID))
            {
                Ex_DataNetOp.SendMergeLog(LogTag.Resource, $"熔炼石{itemID.Replace("equip_smelt_", "")}", $"老:{origSWCoin},变量:{addCount},新:{newNum}",
                    LogScene.None, LogSourceType.Smelt);
            }
            if (CommonCode.Ex.contains(_checkSWItems, itemID))
            {
                Ex_DataNetOp.SendGameLog(LogTag.Resource, $"狩猎场资源_{itemID}", $"老:{origSWCoin},变量:{addCount},新:{newNum}",
                    LogScene.SeasonWildpark, LogSourceType.Smelt);
            }
        }
        #endregion

        #region 赛季狩猎场资源
        [HeaderAttribute("————赛季狩猎场资源监测————")]
        [SerializeField]
        string[] _checkSWItems;
        #endregion

        #region 启动检测
        /// <summary>
        /// Runs once, synchronously, from startCheck. It only logs holdings at or above fixed
        /// limits and never blocks play.
        /// </summary>
        void checkOnceAtStart()
        {
            //检测词缀数量
            if (Check.isDungeonUnlocked())
            {
                int num = Vals.Inst.getDunegonShardNums("T11");
                if (num > 200)//超过最大数值200
                {
                    Game_ExFunc.sendGa("cheat", "shards", "Max+T11", $"{Game_SaveLoad.rwRoleId}_{num}_{Ex_DataNetOp.getServerName()}_{Game_SaveLoad._maxShardNum}");
                    Ex_DataNetOp.SendGameLog(LogTag.Data, "T11词缀数量", $"{num}", LogScene.cheatCheck, LogSourceType.Shards);
                }
                int num2 = Vals.Inst.getDunegonShardNums("T12");
                if (num2 > 200)//超过最大数值200
                {
                    Game_ExFunc.sendGa("cheat", "shards", "Max+T12", $"{Game_SaveLoad.rwRoleId}_{num2}_{Ex_DataNetOp.getServerName()}_{Game_SaveLoad._maxShardNum}");
                    Ex_DataNetOp.SendGameLog(LogTag.Data, "T12词缀数量", $"{num2}", LogScene.cheatCheck, LogSourceType.Shards);
                }
            }

            //检测资源
            if (Game_SaveLoad.rwGem >= 100000)
            {
                Ex_DataNetOp.SendGameLog(LogTag.Data, "钻石总量", $"{Game_SaveLoad.rwGem}", LogScene.cheatCheck, LogSourceType.Gems);
            }
            if (Game_SaveLoad.rwGold >= 20000000)
            {
                Ex_DataNetOp.SendGameLog(LogTag.Data, "金币总量", $"{Game_SaveLoad.rwGold}", LogScene.cheatCheck, LogSourceType.Golds);
            }
            if (Game_SaveLoad.rwCoin >= 450000)
            {
                Ex_DataNetOp.SendGameLog(LogTag.Data, "合金总量", $"{Game_SaveLoad.rwCoin}", LogScene.cheatCheck, LogSourceType.Coins);
            }

            //检测高级熔炼石数量
            int sum = 0;
            int num3 = 0;
            // Empty ids are skipped. Each item at or above _checkCount is logged on its own, and
            // the total across all items is logged once if it reaches _checkSumCount.
            foreach (string itemID in _checkSmeltItems)
            {
                if (!CommonCode.Ex.isNull(itemID))
                {
                    num3 = Game_SaveLoad.getItemNum(itemID, ItemGroup.Smelt);
                    sum += num3;
                    if (num3 >= _checkCount)
                    {
                        Ex_DataNetOp.SendGameLog(LogTag.Data, "高级熔炼石", $"{itemID}={num3}", LogScene.cheatCheck, LogSourceType.Smelt);
                    }
                }
            }
            if (sum >= _checkSumCount)
            {
                Ex_DataNetOp.SendGameLog(LogTag.Data, "高级熔炼石", $"总数={sum}", LogScene.cheatCheck, LogSourceType.Smelt);
            }
        }
        #endregion

        #region 防沉迷
        /// <summary>
        /// Minutes between play-time ticks in startCheckPlayTime.
        /// </summary>
        [SerializeField]
        float _checkTimeInMin = 1;
        string nowMonBuf = "";

        /// <summary>
        /// Key for this month's remaining pay allowance. It is built on first use and cached, so a
        /// session that spans a month change keeps using the month it started in. The format yields
        /// "payMon" followed by the four-digit year, a dot and the two-digit month, and the fixed
        /// fallback applies only if the split gives fewer than three parts.
        /// </summary>
        private string rNowMon
        {
            get
            {
                if (CommonCode.Ex.isNull(nowMonBuf))
                {
                    string[] res = System.DateTime.Now.ToString("yyyy:MM:dd").Split(':');
                    nowMonBuf = res.Length > 2 ? "payMon" + res[0] + "." + res[1] : "payMon2021.5";
                }
                return nowMonBuf;
            }
        }

        /// <summary>
        /// While true, checkCanPay allows every payment and startCheckPlayTime adds no play time.
        /// </summary>
        [HeaderAttribute("---防沉迷---")]
        [SerializeField]
        private bool _forceAdult = true;//防止玩家通过修改可删玩家预存设置为非青少年
        /// <summary>
        /// On first read, picks the first configured IdState, or a default one when none is
        /// configured.
        /// </summary>
        public IdState rCurIDState
        {
            get
            {
                if (_curState == null)
                {
                    if (_IdStates != null && _IdStates.Length > 0)
                    {
                        _curState = _IdStates[0];
                    }
                    else
                    {
                        _curState = new IdState();
                    }
                }
                return _curState;
            }
            set
            {
                _curState = value;
            }
        }
        IdState _curState;
        /// <summary>
        /// Adults always read 0. Reading calls checkNewSaveDay, which zeroes the stored value on a
        /// new local date. Because of that, "+= step" on the first tick of a day reads 0, and the
        /// setter's own check then returns false and stores the step.
        /// </summary>
        private float rwTodayPlayTime
        {
            get
            {
                if (rCurIDState._group == IdGroup.adult)
                {
                    return 0;
                }
                checkNewSaveDay();
                return PlayerPrefs.GetFloat("PlayTimeToday", 0);
            }
            set
            {
                if (checkNewSaveDay())
                {
                    return;
                }
                PlayerPrefs.SetFloat("PlayTimeToday", value);
            }
        }

        /// <summary>
        /// Compares the stored date with today's local date. On a change it zeroes today's time,
        /// stores the new date and returns true.
        /// </summary>
        private bool checkNewSaveDay()
        {
            if (PlayerPrefs.GetString("lastSavePlayTime", "") != System.DateTime.Now.ToString("yyyy/MM/dd"))
            {
                PlayerPrefs.SetFloat("PlayTimeToday", 0);
                PlayerPrefs.SetString("lastSavePlayTime", System.DateTime.Now.ToString("yyyy/MM/dd"));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Adults always read 0. Writing 0 or less, or writing while the group is adult, deletes
        /// the key instead of storing a value.
        /// </summary>
        private float rwTotalPlayTime
        {
            get
            {
                if (rCurIDState._group == IdGroup.adult)
                {
                    return 0;
                }
                return PlayerPrefs.GetFloat("totalPlayTime", 0);
            }
            set
            {
                if (value <= 0 || rCurIDState._group == IdGroup.adult)
                {
                    if (PlayerPrefs.HasKey("totalPlayTime"))
                    {
                        PlayerPrefs.DeleteKey("totalPlayTime");
                    }
                }
                else
                {
                    PlayerPrefs.SetFloat("totalPlayTime", value);
                }
            }
        }
        /// <summary>
        /// Adults get int.MaxValue, meaning no limit. Otherwise the stored value is read, with this
        /// month's _maxPayPerMon as the default. Writing -1 deletes the key, so the next read falls
        /// back to that default.
        /// </summary>
        private float rwMonPayLeft
        {
            get
            {
                //成人时，无限制
                if (rCurIDState._group == IdGroup.adult)
                {
                    return int.MaxValue;
                }
                return PlayerPrefs.GetFloat(rNowMon, rCurIDState._maxPayPerMon);
            }
            set
            {
                if (value == -1)
                {
                    if (PlayerPrefs.HasKey(rNowMon))
                    {
                        PlayerPrefs.DeleteKey(rNowMon);
                    }
                }
                else
                {
                    PlayerPrefs.SetFloat(rNowMon, value);
                }
            }
        }
        [SerializeField]
        IdState[] _IdStates;
        /// <summary>
        /// Refills the month allowance from the current state and clears the total play time.
        /// </summary>
        private void resetData()
        {
            rwMonPayLeft = rCurIDState._maxPayPerMon;
            rwTotalPlayTime = 0;
        }

        /// <summary>
        /// Does nothing when the group is unchanged. If no configured state has the new group, the
        /// current state stays, but the data is still reset.
        /// </summary>
        public void resetGroup(IdGroup group)
        {
            if (group != rCurIDState._group)
            {
                foreach (IdState state in _IdStates)
                {
                    if (state._group == group)
                    {
                        rCurIDState = state;
                        break;
                    }
                }
                resetData();
            }
        }

        /// <summary>
        /// Returns early when the SDK id already matches the current group (group + 1) or lies
        /// outside 1 to 5. Otherwise id - 1 becomes the group, so an id of 3 gives group value 2.
        /// Ban times come from a comma-separated list. A parse failure leaves the new state with
        /// its group set and later fields at their defaults.
        /// </summary>
        public void checkGroupChange()
        {
            IdVerifyDataEntity data = IdVerifySDK.data;
            if (data.id == (int)rCurIDState._group + 1 || data.id <= 0 || data.id > 5)
            {
                return;
            }
            try
            {
                rCurIDState = new IdState();
                rCurIDState._group = (IdGroup)data.id - 1;
                string str = data.banTimes;
                string[] bans = str.Split(',');
                rCurIDState._banTimes = new int[bans.Length];
                if (bans.Length > 0)
                {
                    for (int i = 0; i < bans.Length; i++)
                    {
                        rCurIDState._banTimes[i] = int.Parse(bans[i]);
                    }
                }
                rCurIDState._dayPlayTimeInHour = data.dayPlayTime;
                rCurIDState._totolPlayTimeInHour = data.totalPlayTime;
                rCurIDState._maxPayOnce = data.maxPayOnce;
                rCurIDState._maxPayPerMon = data.maxPayMon;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Only the monthly allowance is reduced. _forceAdult does not affect this method.
        /// </summary>
        public void addCost(float cost)
        {
            if (rCurIDState._group == IdGroup.adult)
            {
                return;
            }
            rwMonPayLeft -= cost;
        }
        /// <summary>
        /// A negative limit means no limit of that kind. Example: _maxPayOnce 50 refuses a payment
        /// of 100. With 80 left this month, a payment of 100 gives 80 - 100 &lt; 0 and is refused.
        /// </summary>
        public bool checkCanPay(float addCost)
        {
            if (rCurIDState._group == IdGroup.adult || _forceAdult)
            {
                return true;
            }

            if (rCurIDState._maxPayOnce >= 0 && rCurIDState._maxPayOnce < addCost)
            {
                Ex.showTip(string.Format(CommonCode.Ex.local("ui_hint_payOnceOver"), rCurIDState._maxPayOnce), Color.yellow);
                return false;
            }
            if (rCurIDState._maxPayPerMon >= 0 && rwMonPayLeft - addCost < 0)
            {
                Ex.showTip(string.Format(CommonCode.Ex.local("ui_hint_payMonOver"), rCurIDState._maxPayPerMon), Color.yellow);
                return false;
            }

            return true;
        }
        bool _isInReal;
        Game_Cell _curMsgBox;

        /// <summary>
        /// True while a play-time box is open, while the verify canvas exists, or between
        /// confirming the box and the SDK callback.
        /// </summary>
        public bool rHasInCheckReal
        {
            get
            {
                return _curMsgBox || IdVerifyCanvas.rHasInst || _isInReal;
            }
        }
        /// <summary>
        /// The decision uses only the server date and hour, not the stored play totals. On Friday,
        /// Saturday and Sunday the box appears unless the hour is 20; on other days it always
        /// appears. Confirming starts verification, then re-reads the group and runs this check
        /// again. Cancelling quits.
        /// </summary>
        public void checkPlayTime()
        {

            if (rCurIDState._group == IdGroup.adult)
            {
                return;
            }
            if (_curMsgBox || IdVerifyCanvas.rHasInst)
            {
                //实名认证中不要叠加询问
                return;
            }
            var date = new System.DateTime(Game_SaveLoad.rTimeOnServer);
            if (date.DayOfWeek == System.DayOfWeek.Friday || date.DayOfWeek == System.DayOfWeek.Saturday || date.DayOfWeek == System.DayOfWeek.Sunday)
            {
                if (!(date.Hour >= 20 && date.Hour < 21))
                {
                    _curMsgBox = Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("ui_hint_totalPlayTimeOut"), "ok", false, () =>
                    {
                        _isInReal = true;
                        _curMsgBox = null;
                        IdVerifySDK.Check(() =>
                        {
                            checkGroupChange();
                            _isInReal = false;
                            checkPlayTime();
                        });
                    }, () =>
                    {
                        _curMsgBox = null;
                        Application.Quit();
                    });
                    return;
                }
            }
            else
            {
                _curMsgBox = Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("ui_hint_totalPlayTimeOut"), "ok", false, () =>
                {
                    _isInReal = true;
                    _curMsgBox = null;
                    IdVerifySDK.Check(() =>
                    {
                        checkGroupChange();
                        _isInReal = false;
                        checkPlayTime();
                    });
                }, () =>
                {
                    _curMsgBox = null;
                    Application.Quit();
                });
                return;
            }
        }
        /// <summary>
        /// Every _checkTimeInMin real minutes, the global minute total grows unconditionally.
        /// Today's and total hours grow only for non-adult, non-forced accounts when real-name
        /// checks are needed. addStep is in hours: 1 minute / 60 = 0.0167.
        /// </summary>
        IEnumerator startCheckPlayTime()
        {
            float addStep = _checkTimeInMin / 60;
            while (true)
            {
                yield return new WaitForSecondsRealtime(_checkTimeInMin * 60);
                Game_SaveLoad.rwTotalPlayTimeInMin += _checkTimeInMin;
                CommonCode.Ex.log($"检测游戏时间：{rCurIDState._group}：{rwTotalPlayTime}", Color.yellow);
                if (Vals.Inst._versionType.rIsNeedReal)
                {
                    if (!_forceAdult)
                    {
                        if (rCurIDState._group != IdGroup.adult)
                        {
                            rwTodayPlayTime += addStep;
                            rwTotalPlayTime += addStep;
                            checkPlayTime();
                        }
                    }
                }
            }
        }
        bool _isInTestMod;
        float _buffTodayTime;
        float _buffTotalTime;
        float _buffPayLeft;
        /// <summary>
        /// Saves the test-server flag and, for non-adult accounts needing real-name checks, the
        /// play totals and remaining allowance before the prefs are wiped.
        /// </summary>
        void buffData()
        {
            _isInTestMod = NetGateWhiteList.Inst.isInTestServer();
            if (!Vals.Inst._versionType.rIsNeedReal)
                return;
            if (rCurIDState._group == IdGroup.adult)
            {
                return;
            }
            _buffTotalTime = rwTotalPlayTime;
            _buffTodayTime = rwTodayPlayTime;
            _buffPayLeft = rwMonPayLeft;
        }
        /// <summary>
        /// Re-applies the test-server flag, then writes the buffered values back through the same
        /// properties, under the same conditions as buffData.
        /// </summary>
        void recoverData()
        {
            if (_isInTestMod)
            {
                NetGateWhiteList.Inst.setTestServer();
            }
            if (!Vals.Inst._versionType.rIsNeedReal)
                return;
            if (rCurIDState._group == IdGroup.adult)
            {
                return;
            }
            rwTotalPlayTime = _buffTotalTime;
            rwTodayPlayTime = _buffTodayTime;
            rwMonPayLeft = _buffPayLeft;
        }
        /// <summary>
        /// The order matters: values are read before Game_GlbFunc wipes the prefs and are written
        /// back afterwards.
        /// </summary>
        public void playerPrefsDeleteAll()
        {
            buffData();
            Game_GlbFunc.PlayerPrefsDeleteAll();
            recoverData();
        }
        #endregion
    }
}
