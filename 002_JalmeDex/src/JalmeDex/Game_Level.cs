/*
 * Handles moving between dungeon-style levels. Static entry points pick a concrete level subclass
 * through a factory, initialise it and keep it as the global instance, while transition coroutines
 * tear the old level down and build the next one. changeToLevel saves the game, suspends damage
 * and mana costs, and starts one transition coroutine. The handle of that coroutine sits in the
 * shared static _coLoad, and any further request is ignored until the coroutine clears it. Each
 * coroutine clears roles, tile maps and unused assets, calls load with the new data, lifts the
 * suspension and runs the caller's onLoaded callback. Static events let other code adjust data
 * before and after loading, and run asynchronous steps when a level ends.
 */
using CommonCode;
using DG.Tweening;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using static Season.SeasonDataOp;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    /// <summary>
    /// 地牢类型关卡。
    /// 此类为抽象类，实际使用的是 Game_Level_Normal 等子类
    /// </summary>
    public abstract partial class Game_Level : Game_Cell, IProduct
    {
        /// <summary>
        /// 结算界面，意外重连代理
        /// </summary>
        public static Action onFinishEndlessBattleBossProxy;
        public static Action<Data_Level> afterBossLevelChangeProxy;
        /// <summary>
        /// 特殊关卡事件代理
        /// </summary>
        public static UnityEngine.Object SpecialEventProxy;
        /// <summary>
        /// 角色重置初始化数据
        /// 入参：传送对象，返回：重置后属性数据
        /// </summary>
        public Func<Game_Role, Game_Role_Property[]> roleResetInitDataProxy;

        public static event Action afterBossEnterEvent;
        public static event Action onChangeLevelEvent;
        public static event Func<bool> onLevelOverCheckEvent;
        public static event Action<Game_Role> onAddLevelBuffEvent;
        /// <summary>
        /// Each handler receives a completion callback. DoOnLevelOver invokes the handlers one at a
        /// time and moves on only after the current one has called its callback.
        /// </summary>
        public static event Action<Action> onLevelOverEvent;
        /// <summary>
        /// 加载关卡前回调
        /// </summary>
        public static event Action<Data_Level> onBeforeLoadLevelEvent;

        public static event Action onLoadLevelBlackEvent;

        public static event Action<Data_Level> onAfterLoadLevelEvent;

        /// <summary>
        /// 是关卡
        /// </summary>
        public static bool rIsInLevel
        {
            // True whenever a Game_Level instance is registered in Glb. isPlayerAlive checks this
            // before touching rwInst.
            get { return Glb<Game_Level>.hasInst; }
        }
        /// <summary>
        /// Reads and writes go straight to the Glb registry, so assigning null here unregisters the
        /// level the same way reset does.
        /// </summary>
        public static Game_Level rwInst
        {
            get { return Glb<Game_Level>.Inst; }
            set { Glb<Game_Level>.Inst = value; }
        }

        protected Action onDestroyEvent;
        protected Data_Level _data;
        protected string _mode;
        protected Hashtable _exData;
        protected Game_Role _player;
        protected Vector3 _oldPlayerHitPos;
        protected bool _isInfinite;
        [SerializeField]
        protected Vector3 _gogogoPos;
        protected GameObject _touchPlane;
        public Game_Role rGuideMan;

        /// <summary>
        /// These are string keys for entries in the exData hashtable that load passes to init. The
        /// key text does not always match the constant name (_exData_exBossRate stores
        /// "addExBossRate"), so use the constants rather than literals.
        /// </summary>
        public const string _exData_dungeon = "dungeon";
        public const string _exData_dungeonRoom = "dungeonRoom";
        public const string _exData_dungeonFeature = "dungeonFeature";
        public const string _exData_monList = "monList";
        public const string _exData_monNum_x = "monNum_x";
        public const string _exData_addElite = "addElite";
        public const string _exData_addStrengthen = "addStrengthen";
        public const string _exData_exBossRate = "addExBossRate";
        public const string _exData_exElite = "exEliteList";
        public const string _exData_baseDropGold = "baseDropGold";
        public const string _exData_baseDropGoldRate = "baseDropGoldRate";
        public const string _exData_baseRoleExp = "baseDropRoleExp";
        public const string _exData_baseItemExp = "baseDropItemExp";
        public const string _exData_baseItemDropRate = "baseDropRate";
        public const string _exData_addDropGold = "addDropGold";
        public const string _exData_addDropGoldRate = "addDropGoldRate";
        public const string _exData_addRoleExp = "addRoleExp";
        public const string _exData_addItemExp = "addItemExp";
        public const string _exData_addItemDropRate = "addDropRate";
        public const string _exData_addBuff = "addBuff";
        public const string _exData_addSkill = "addSkill";

        protected RandRefPack _repRoomList;
        protected RefGameObject _repStartRoom;
        protected RefGameObject _repBossRoom;
        protected KeyValStr[] _repLight;
        protected KeyValStr[] _repFog;
        protected KeyValStr[] _repWeather;
        protected string[] _repPresetContent;
        protected float _rEliteMonRate;
        protected float _rStrengthenRate;
        protected float _rExBossRate;
        protected Game_Role _levelBuffCaster;
        private Hashtable _featureFunc;
        protected Data_Level_MonPack _repMonList;
        private List<string> _contentInfoKeys;
        public bool ignoreEvent;
        public static Level_EventsData specifyEventsData;
        private static long _pauseTime;
        protected Tweener _randRot;
        private const float _toMin = 0.016666668f;
        private int _lastMonCount;
        protected Game_TileMap _startMap;
        protected Game_TileMap _lastGenMap;
        protected Game_TileMap _endMap;
        public Action<Game_Role> onCreateBossEvent;
        protected IEnumerator _coGenMapMon;
        protected int fbh;
        protected int fbi;
        protected const string _content_addMon = "addMon";
        protected Action onLevelClearEvent;
        public static bool isCheckingLvOver;
        protected Game_TileMap _lastActiveMap;
        protected bool _isInBossFight;
        protected bool _bossEnterNoCheckRoomCount;
        private int setTimes;
        public bool _stayMove;
        private IEnumerator _coChristmasEvent;

        /// <summary>
        /// Implemented by each concrete subclass. load calls it once, after the factory creates the
        /// component and after onBeforeLoadLevelEvent listeners have had the level data.
        /// </summary>
        public abstract void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null);

        //静态接口

        private static IEnumerator _coLoad = null;
        /// <summary>
        /// 新的一关加载，重置数据
        /// </summary>
        public static void reset()
        {
            // _coLoad holds the one running transition coroutine, so clearing it lets
            // changeToLevel accept a new request. Clearing Inst makes rIsInLevel false.
            _coLoad = null;
            Glb<Game_Level>.Inst = null;
            clearDungeonInfo();
            Game_Patchs.clearPatch();
        }

        /// <summary>
        /// 过关时依次调用回调，并等待每个回调完成
        /// </summary>
        /// <returns></returns>
        private static IEnumerator DoOnLevelOver()
        {
            // A handler that never calls its callback keeps this coroutine waiting frame by frame,
            // and later handlers do not run. The final yield adds one frame even when no handlers
            // are attached.
            if (onLevelOverEvent != null)
            {
                if (onLevelOverEvent != null)
                    foreach (Action<Action> actionItem in onLevelOverEvent.GetInvocationList())
                    {
                        // The lambda captures this handler's own wait flag, so each callback
                        // releases only its own loop.
                        bool wait = true;
                        actionItem.Invoke(() => { wait = false; });
                        while (wait) 
                        {
                            yield return null;
                        }
                    }
            }
            yield return null;
        }

        //预加载

        public static IEnumerator preload(Data_Level levelData, Ui_Generic uiLoading, float from, float to)
        {
            // Progress maps linearly into the from..to slice of the loading bar. With from 0.2, to
            // 0.6 and four prefabs, the first message reports 0.2 + 1/4 * 0.4 = 0.3 and the last
            // reports 0.6. An empty preload list sends no progress message.
            int total = levelData._monPreload.Length;
            int loaded = 0;
            float dis = to - from;
            for (int i = 0; i < levelData._monPreload.Length; ++i)
            {
                // Each entry is a role prefab name under pfb/role/. Entries are loaded one per
                // step and handed to coPreloadRole before progress advances.
                Game_Role rolePfb = ResLoader.Load<GameObject>(string.Format("pfb/role/{0}", levelData._monPreload[i])).GetComponent<Game_Role>();
                yield return coPreloadRole(rolePfb);
                ++loaded;
                if (uiLoading != null)
                {
                    uiLoading.onMsg("msgProgress", from + loaded / (float)total * dis);
                }
            }
        }

        /// <summary>
        /// Only evaluates the loaded getter on every active, passive and special skill reference of
        /// the prefab, then yields one frame. The if bodies are empty, so any effect comes from
        /// that getter.
        /// </summary>
        private static IEnumerator coPreloadRole(Game_Role pfb)
        {
            if (pfb.rSkills.Length > 0)
            {
                foreach (RefGameObject r in pfb.rSkills)
                {
                    if (r.loaded) { }
                }
            }
            if (pfb.rPassiveSkills.Length > 0)
            {
                foreach (RefGameObject r in pfb.rPassiveSkills)
                {
                    if (r.loaded) { }
                }
            }
            if (pfb.rSpSkills.Length > 0)
            {
                foreach (RefGameObject r in pfb.rSpSkills)
                {
                    if (r.loaded) { }
                }
            }
            yield return null;
        }

        //load
        /// <summary>
        /// 地牢关卡。进入关卡，根据起始房间挂载，加载初始地图
        /// </summary>
        /// <param name="levelData">关卡数据对象</param>
        public static GameObject load(Data_Level levelData, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            // When isNull holds for mode, the factory builds Game_Level_Normal. Otherwise mode is
            // used as the product name and is also passed to init. A mode of Game_Level_FightBoss
            // makes refreshStarLevel take its boss variant.
            Game_ExFunc.checkShopRefresh();
            Game_ExFunc.checkSkinShopRefresh();
            GameObject go = new GameObject(levelData._id);
            Game_Level gm = Factory.create(mode.isNull() ? "Game_Level_Normal" : mode, go) as Game_Level;
            levelData.refreshStarLevel(mode == "Game_Level_FightBoss");
            //进入关卡前的回调，如果需要及早修改传入数据，可以监听此回调
            onBeforeLoadLevelEvent?.Invoke(levelData);

            // init runs after onBeforeLoadLevelEvent, so the level is built from whatever the
            // listeners changed in levelData.
            gm.init(levelData, isInfinite, player, mode, exData);
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.checkShowHighDropRate();
            }
            // Effect and state-message pools are trimmed between levels, before
            // onAfterLoadLevelEvent fires.
            SingletonUnity<fx_tool_pool>.Instance.clearHalf();
            SingletonUnity<ui_pool_stateMsg>.Instance.ClearPool();
            onAfterLoadLevelEvent?.Invoke(levelData);
            isCheckingLvOver = false;
            return go;
        }
        public static void unload()
        {
            if (rwInst != null)
            {
                // Destroys the current level's GameObject through safeDestory. Nothing happens
                // when no instance is registered.
                Ex_GameObject.safeDestory(rwInst.gameObject);
            }
        }

        /// <summary>
        /// True from the moment changeToLevel stores a transition coroutine until that coroutine
        /// clears _coLoad. isInChange reports the same static state from an instance.
        /// </summary>
        public static bool isInLoading()
        {
            return _coLoad != null;
        }
        /// <summary>
        /// 玩家是否存活
        /// </summary>
        public static bool isPlayerAlive()
        {
            // The checks run in order, so rwInst is dereferenced only once an instance exists, and
            // rPlayer only once it is non-null.
            if(!rIsInLevel)
            {
                return false;
            }
            if(rwInst.rPlayer == null)
            {
                return false;
            }
            if(!rwInst.rPlayer.rIsAlive)
            {
                return false;
            }
            return true;
        }

        public bool isInChange()
        {
            return _coLoad != null;
        }

        public static void changeToLevel(Data_Level levelData, bool isInfinite, eGame_Level_Change changeType, string mode = null, Hashtable exData = null, Action onLoaded = null, bool saveToServer = true)
        {
            // While a transition is running, further requests return silently, so a second level
            // change cannot be queued.
            if (_coLoad != null) { return; }
            if (Glb<Ui_Menu>.hasInst && Glb<Ui_Menu>.Inst.gameObject.activeInHierarchy) 
            {
                Glb<Ui_Menu>.Inst.gameObject.SetActive(false);
            }
            // Needs a current level. Coroutines running on the outgoing instance are stopped so
            // none keeps acting on it during teardown.
            rwInst.StopAllCoroutines();
            foreach(Game_Fx_Par parFx in FindObjectsOfType(typeof(Game_Fx_Par)) as Game_Fx_Par[])
            {
                parFx.EndOnLevelChange();
            }
            foreach(Game_Fx_Beam beamFx in FindObjectsOfType(typeof(Game_Fx_Beam)) as Game_Fx_Beam[])
            {
                beamFx.EndOnLevelChange();
            }
            // Progress is saved before the player is reset. saveToServer applies to this save
            // only; the patch callback below calls save with its defaults.
            Game_SaveLoad.save(saveToServer);
            
            Game_Role role = rwInst.rPlayer;
            if (role != null)
            {
                
                // Position locks, freezes and every buff tagged debuff are removed from the player
                // before the transition.
                if (role.rAi != null)
                {
                    role.rAi.freePosLock();
                }
                role.clearFreeze();
                role.delBuffByTag("debuff");
            }
            // Damage and mana costs stay suspended for the whole transition. coJumpToLevel,
            // coBaseLoading and DrectLoading set both flags back to false after the new level is
            // loaded.
            Game_GlbRtData._gStopCalDamage = true;
            Game_GlbRtData._gStopManaCost = true;

            onChangeLevelEvent?.Invoke();
            Game_Item.clearItemBuffer();
            Game_Patchs.initPatch(() =>
            {
                Game_SaveLoad.save();
            });

            // For a normal, non-infinite level, the analytics callback is appended with +=, so it
            // runs after any onLoaded the caller passed. The values describe the next floor: with
            // rwPlayLevel 200, Floor_ID is 201 and Floor_Type is 1; with 199, Floor_ID is 200 and
            // Floor_Type is 0.
            if(mode.isNull() && !isInfinite)
                onLoaded += () =>
            {
                string eventName = "Floor_Start";
                //加上关卡类型BOOS=0,地牢=1
                Dictionary<string, object> paramTable = new Dictionary<string, object>() 
                { 
                    { "Floor_Type", Game_SaveLoad.rwPlayLevel + 1 > 200 ? 1 : 0 }, 
                    { "Floor_ID",Game_SaveLoad.rwPlayLevel + 1} };
                Game_ExFunc.SendBI(eventName, paramTable);
                Game_ExFunc.BITimeEvent("Floor_End");
            };
            // Each change type sets the first-enemy delay, then stores the started coroutine in
            // _coLoad. A changeType not listed here starts nothing and leaves _coLoad null.
            switch (changeType)
            {
                case eGame_Level_Change.jumpFall:
                    Game_SaveLoad.rwFirstEnemyDelay = Game_SaveLoad.rwFirstEnemyDelayInit;
                    _coLoad = coJumpToLevel(levelData, isInfinite, mode, exData, onLoaded);
                    Glb.startCo(_coLoad);
                    break;
                case eGame_Level_Change.baseLoading:
                    Game_SaveLoad.rwFirstEnemyDelay = 0.1f;
                    _coLoad = coBaseLoading(levelData, isInfinite, mode, exData, onLoaded);
                    Glb.startCo(_coLoad);
                    break;
                case eGame_Level_Change.teleport:
                    Game_SaveLoad.rwFirstEnemyDelay = 2.5f;
                    _coLoad = coTeleport(levelData, isInfinite, mode, exData, onLoaded);
                    Glb.startCo(_coLoad);
                    break;
                case eGame_Level_Change.blackScreen:
                    Game_SaveLoad.rwFirstEnemyDelay = 0.1f;
                    _coLoad = coBlackScreen(levelData, isInfinite, mode, exData, onLoaded);
                    Glb.startCo(_coLoad);
                    break;
                case eGame_Level_Change.blackScreenArena:
                    Game_SaveLoad.rwFirstEnemyDelay = 0.1f;
                    _coLoad = coBlackScreen_Arena(levelData, isInfinite, mode, exData, onLoaded);
                    Glb.startCo(_coLoad);
                    break;
                case eGame_Level_Change.Direct:
                    Game_SaveLoad.rwFirstEnemyDelay = 0.1f;
                    _coLoad = DrectLoading(levelData, isInfinite, mode, exData, onLoaded);
                    Glb.startCo(_coLoad);
                    break;
            }
        }

        /// <summary>
        /// 记录召唤兽列表
        /// </summary>
        public static List<Game_Role> bufferSummon(Game_Role player)
        {
            // Returns an empty list rather than null for a missing or dead player, so callers can
            // iterate the result directly. Otherwise it keeps the living team-0 roles for which
            // mySummon is true; 3 is only the initial capacity.
            List<Game_Role> list = new List<Game_Role>(3);
            if (player == null || !player.rIsAlive)
            {
                return list;
            }
            foreach (Game_Role team in GameRolesManager.rTeam_0)
            {
                if (team != null && team.rIsAlive && player.mySummon(team))
                {
                    list.Add(team);
                }
            }
            return list;
        }

        //过场动画
        private static IEnumerator coJumpToLevel(Data_Level levelData, bool isInfinite, string mode = null, Hashtable exData = null, Action onLoaded = null)
        {
            yield return null;

            Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;
            Game_LightMgr lightMgr = Glb<Game_LightMgr>.Inst;

            Game_Role player = rwInst.rPlayer;
            // Summons are captured and frozen here, AI off and actions stopped. The same list is
            // repositioned after the new level loads.
            List<Game_Role> summonList = bufferSummon(player);
            foreach (Game_Role summon in summonList)
            {
                if (summon.rAi != null)
                {
                    summon.rAi.to(false);
                }
                summon.actionStop();
            }
            bool startMove = false;
            Spine.TrackEntry trackEntry = player.changeAni("loading_tiao", false, false);
            player.doJumpToLevel(0);
            if (trackEntry != null)
            {
                trackEntry.Event += (Spine.TrackEntry spineEntry, Spine.Event e) =>
                {
                    // The spine event name is compared only up to the first '#'. The first
                    // loading_weiyi event plays the jump sound once and releases the wait loop
                    // below.
                    if (e.Data.Name.Split('#')[0] == "loading_weiyi")
                    {
                        if (!startMove)
                            Ex.fmod_play("", Vals_Audio.Inst["onJumpNextLevel"], Vector3.zero);
                        startMove = true;
                    }
                };
                // When the jump clip ends, the player switches to the looping fall animation and
                // jump stage 1.
                trackEntry.Complete += (e) =>
                {
                    player.changeAni("loading_xh", true, false);
                    player.doJumpToLevel(1); ;
                };

            }
            else { Game_ExFunc.sendGa("debug", "Game_Level", "track of ani 'loading_tiao' is null", Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId); }
            // Waits at most 3 unscaled seconds for the spine event, so a null track or a missing
            // event cannot stall the transition.
            float waitMax = 3;

            while (!startMove && waitMax > 0)
            {
                waitMax -= Time.unscaledDeltaTime;
                yield return null;
            }
            Tweener playerShake = null;
            // Fades to black over 0.2 s. In the fade callback the camera tween is cleared, the
            // sprite starts a shake of up to 10 s (killed on landing), and the screen fades back.
            Glb<ScreenFlash>.Inst.fadeIn(Color.black, 0.2f, () =>
            {
                camMgr.clearTween();
                playerShake = player.rAni.transform.DOShakePosition(10f, 0.2f, 24, 90f, false, false);
                Glb<ScreenFlash>.Inst.fadeOut(0.2f, false);
            });
            lightMgr.changeLightState("fall", true, 0.2f);

            Game_ShaderVals shaderVals = Glb<Game_CamMgr>.Inst.GetComponent<Game_ShaderVals>();
            Vector4 origRange = shaderVals.rwFogRange;
            // For one second the fog range's y tracks 2 units above the player, so the fog follows
            // the fall.
            CommonCode.Ex.fromTo(0, 1, (val) =>
            {
                if (shaderVals == null) return;
                origRange.y = player.rTrans.position.y + 2;
                shaderVals.rwFogRange = origRange;
            }, 1f);
            // The player drops 100 units in one second, and the camera and light are snapped to
            // the player on every tween update.
            Vector3 fallPos = player.rTrans.position;
            Vector3 heightPos = fallPos;
            heightPos.y -= 100f;
            player.rTrans.DOMove(heightPos, 1).SetEase(Ease.InSine).OnUpdate(() =>
            {
                camMgr.chaseInstant();
                lightMgr.chaseInstant();
            });
            foreach (Game_Role summon in summonList)
            {
                if (summon == null) continue;
                // Summons are lifted 200 units. A summon with a summoning skill whose prefab does
                // not ignore damage has its damage and stealth flags switched off.
                Vector3 summonFallPos = summon.rTrans.position;
                summonFallPos.y += 200;
                summon.rTrans.position = summonFallPos;
                if(summon.rwSummonSkill != null && !ResLoader.Load<Game_Role>(string.Format("pfb/role/{0}", summon.name)).rwIgnoreDamage)
                {
                    summon.rwIgnoreDamage = false;
                    summon.rwStealth = false;
                }
            }
            {
                // The loading cloud effect is parented to the player so it moves with them, and it
                // is registered with Glb.gcReg.
                GameObject fx1Clone = GameObject.Instantiate(Vals.Inst._loadingClouds.loaded);
                Glb.gcReg(fx1Clone);
                Transform fx1Trans = fx1Clone.transform;
                fx1Trans.parent = player.rTrans;
                fx1Trans.localScale = Vector3.one;
                fx1Trans.localPosition = Vals.Inst._loadingClouds.loaded.transform.localPosition;
                Game_Fx fx = fx1Clone.GetComponent<Game_Fx>();
            }
            // Half a second into the fall the sprite moves to sorting order 10, and half a second
            // later teardown begins. Sorting returns to 0 on landing.
            yield return new WaitForSeconds(0.5f);
            player.rAni.GetComponent<Renderer>().sortingOrder = 10;
            yield return new WaitForSeconds(.5f);

            // Teardown order: roles, tile maps and collected objects are cleared and the old level
            // is destroyed before unused assets are released, with a frame between steps. load
            // then builds the new level with the same player object, and rwInst is read from here
            // on.
            GameRolesManager.clearAll(true);
            Game_TileMap.clear();
            Glb.gcCollect(true);
            unload();
            yield return null;
            Ex_GameObject.gc();
            yield return null;
            yield return ResLoader.UnloadUnusedAssets();
            Resources.UnloadUnusedAssets();
            yield return null;
            load(levelData, isInfinite, player, mode, exData);

            // The player reappears 100 units above the new start position. Suit trails are paused
            // now and resumed after landing.
            Vector3 pos = rwInst.getPlayerStartPos();
            heightPos = pos;
            heightPos.y += 100f;
            player.rTrans.position = heightPos;
            var suitAvatarGo = player?.rAniComp?.skinChange?._suitAvatar?.gameObject;
            suitAvatarGo?.pauseTrails();

            CommonCode.Ex.fromTo(0, 1, (val) =>
            {
                if (shaderVals == null) return;
                origRange = shaderVals.rwFogRange;
                origRange.y = player.rTrans.position.y + 2;
                shaderVals.rwFogRange = origRange;
            }, 1.3f);
            // After one second, light, fog and weather switch to the new level's normal state. The
            // landing callback sets them again.
            CommonCode.Ex.delayCallAbsLite(1, () =>
            {
                changeLightFogWeather(levelData,
                    "normal",
                    "normal",
                    "normal");
            });
            camMgr.chaseInstant();
            lightMgr.chaseInstant();

            yield return new WaitForSeconds(1);
            // The player drops onto the start point over 0.3 s, and the camera, light and fog
            // range update on each step.
            player.rTrans.DOMove(pos, 0.3f).SetEase(Ease.Linear).OnUpdate(() =>
            {
                camMgr.chaseInstant();
                lightMgr.chaseInstant();
                origRange = shaderVals.rwFogRange;
                origRange.y = player.rTrans.position.y + 2;
                shaderVals.rwFogRange = origRange;
            }).OnComplete(() =>
            {   
                // Landing plays the void switch sound when Game_Event.isInS3Space holds, and the
                // landing voice through the skin's audio replacement. It then plays the landing
                // animation, jump stage 2 and a camera shake. After that, sorting, the shake and
                // the sprite offset are reset and the grid refreshed before the battle UI returns.
                if (Game_Event.isInS3Space)
                    Ex.fmod_play("", "event:/void/void_switch");
                string voice = player.rAniComp.GetAudioReplace("event:/voice/player_land");
                Ex.fmod_play("", voice, Vector3.zero);
                player.changeAni("loading_luodi", false, true);
                player.doJumpToLevel(2);
                camMgr.hitShake(1f, 2f, 18);
                changeLightFogWeather(levelData,
                    "normal",
                    "normal",
                    "normal");

                player.rAni.GetComponent<Renderer>().sortingOrder = 0;
                if (playerShake != null)
                    playerShake.Kill();
                player.rAni.transform.localPosition = Vector3.zero;
                player.updateGrid();
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                Glb<Ui_Battle_Skills>.Inst.JumpLevelUpdata();
                // The map comes from the player's standing grid, read after updateGrid.
                Game_TileMap map = player.rwStandGrid.rMap;
                foreach (Game_Role summon in summonList)
                {
                    if (summon != null)
                    {
                        if (summon.rMisc._isImmortal)//召唤兽为场景道具时（龙大师宝箱或治疗宝物）
                        {
                            // Immortal summons get their AI back with a cleared cache, but they
                            // are not dropped or repositioned.
                            if (summon.rAi != null)
                            {
                                summon.rAi.to(true);
                                summon.rAi.clearCache();
                            }
                            continue;
                        }
                        
                        // Each summon lands after a random delay of 0 to 1 s. Up to 10 offsets are
                        // tried: a point on the unit sphere scaled by 0.5 to 1, with y zeroed, so
                        // at most 1 unit sideways. The first grid that exists, is not blocked and
                        // is not a wall wins; otherwise the summon lands on the player's position.
                        float genTime = Random.Range(0, 1f);
                        Vector3 newpos = pos;
                        map.randGetGroundGrid();
                            for (int i = 0; i < 10; ++i)
                            {
                                Vector3 horOffset = Random.onUnitSphere * Random.Range(0.5f, 1);
                                horOffset.y = 0;
                                Vector3 newpos2 = pos + horOffset;
                                Game_TileMap_Grid grid = map.getGridByWordPos(newpos2);
                                if (grid != null && !Ex.isBlocked(grid) && !grid.rwIsWall)
                                {
                                    newpos = newpos2;
                                    break;
                                }
                            }
                        // The summon starts 20 units above its target in the hit-fly animation and
                        // lerps down over 0.3 s. The tween checks that the summon is still alive
                        // on every step and at completion.
                        Vector3 startPos = newpos;
                        startPos.y += 20;
                        summon.rTrans.position = startPos;
                        summon.changeAni(summon.rAniComp._hitFly, true, true);

                        DOTween.To(() => { return 0f; }, (val) =>
                        {
                            if (summon != null && summon.rIsAlive)
                            {
                                Vector3 lerpPos = Vector3.Lerp(startPos, newpos, val);
                                summon.rTrans.position = lerpPos;
                            }
                        }, 1, 0.3f).SetEase(Ease.InSine).SetDelay(genTime).OnComplete(() =>
                        {
                            if (summon != null && summon.rIsAlive)
                            {
                                Glb<Game_CamMgr>.Inst.hitShake(0.5f, 0.6f, 18);
                                if (summon.rAi != null)
                                {
                                    summon.rAi.to(true);
                                }
                                summon.changeAni(summon.rAniComp._rise, false, true);
                                Ex.fmod_play("", Vals_Audio.Inst["onSummonCreatureFallGround"], Vector3.zero);
                            }
                        });
                    }
                }
            });
            // After 1.8 s of real time from the start of the landing tween, the player's AI is
            // enabled and its position lock released.
            yield return new WaitForSecondsRealtime(1.3f);
            yield return new WaitForSecondsRealtime(0.5f);

            if (player.rAi != null)
            {
                player.rAi.to(true);
                player.rAi.freePosLock();
            }
            camMgr.chaseInstant();
            lightMgr.chaseInstant();
            suitAvatarGo?.resumeTrails();
            // Skipped in the endless boss level. In other endless levels, a save-point effect
            // spawns on a new endless record when the last level id is at least rwReachLevel. The
            // first loaded map's teleport effect spawns whenever the map has one. Both are fitted
            // to the terrain under the player and parented to that map.
            if (!Check.isInEndlessBossLevel) 
            {

                if (Check.isEndlessLevel(rwInst.rData._id)) 
                {
                    GameObject logPoint = Vals.Inst._ui_refs._fx_telPort_endless.loaded;
                    if (logPoint != null && rwIsNewEndlessRecord && (Vals.Inst.getLastLevelId() >= Game_SaveLoad.rwReachLevel)) 
                    {
                        "无尽模式下存档点展示".log();
                        Vector3 logPos = Game_ExFunc.fitOnTerrain(player.rTrans.position);
                        GameObject.Instantiate(logPoint, logPos, Quaternion.identity).transform.parent = rwInst._loadedMap[0].rTrans;
                    }
                }
                GameObject telPort = rwInst._loadedMap[0].rData._teleportFx;
                if (telPort != null)
                {
                    Vector3 telPos = Game_ExFunc.fitOnTerrain(player.rTrans.position);
                    GameObject.Instantiate(telPort, telPos, Quaternion.identity).transform.parent = rwInst._loadedMap[0].rTrans;
                }
            }
            // _coLoad is cleared before the guide CG, so another level change can be requested
            // while it plays. onLoaded runs only after the CG coroutine ends.
            _coLoad = null;
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_normal"], Vector3.zero);
            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
            yield return coGuideMagicBook();

            if (onLoaded != null) { onLoaded(); }
        }


        private static IEnumerator coGuideMagicBook() 
        {
            // Runs only once agentia is unlocked and the season CG guide is not yet marked
            // complete.
            if (!Check.isAgentiaUnlocked()) yield break;
            if (!isGuideComplete("_season1_CG", true)) 
            {
                // Time is slowed to 0.0001 rather than stopped, which is why the waits here use
                // real time.
                Game_ExFunc.timeScaleSet(0.0001f);
                Game_GlbFunc.screenMask(1, 999);
                yield return new WaitForSecondsRealtime(0.5f);
                Anim2D_Title cg = GameObject.Instantiate(Vals_Season.Inst._seasonCGs.loaded).GetComponent<Anim2D_Title>();
                if (cg != null)
                {
                    // Fog density is zeroed while the CG plays and restored afterwards. The main
                    // camera is hidden after 0.01 s and shown again once InitAnim's callback
                    // reports the end.
                    Game_ShaderVals shaderVals = Glb<Game_CamMgr>.Inst.GetComponent<Game_ShaderVals>();
                    float origDensity = shaderVals.rwFogDensity;
                    shaderVals.rwFogDensity = 0;
                    bool isAnimEnd = false;
                    cg.InitAnim(() => 
                    {
                        isAnimEnd = true;
                    });
                    Camera mainCamera = Camera.main; 
                    CommonCode.Ex.delayCallAbsLite(0.01f, () => 
                    {
                        Ex_GameObject.to(mainCamera.gameObject, false);
                    });
                    while (!isAnimEnd) yield return null;
                    Ex_GameObject.to(mainCamera.gameObject, true);
                    shaderVals.rwFogDensity = origDensity;
                    yield return new WaitForSecondsRealtime(0.1f);    
                }
                // The time scale is restored and the guide marked complete even when the
                // instantiated CG has no Anim2D_Title.
                Game_ExFunc.timeScaleSet(1f);
                setGuideComplete("_season1_CG");
            }
        }

        private static IEnumerator DrectLoading(Data_Level levelData, bool isInfinite, string mode = null, Hashtable exData = null, Action onLoaded = null)
        {
            Game_Role player = rwInst.rPlayer;
            // Loads with no animation. Revive is re-enabled, summons are stopped, and after two
            // frames teardown and load run back to back.
            player.isCanRevive = true;
            foreach (Game_Role summon in bufferSummon(player))
            {
                if (summon.rAi != null)
                {
                    summon.rAi.to(false);
                }
                summon.actionStop();
            }
            yield return null;
            yield return null;

            GameRolesManager.clearAll(true);
            Game_TileMap.clear();
            Glb.gcCollect(true);
            unload();
            Ex_GameObject.gc();
            yield return ResLoader.UnloadUnusedAssets();
            Resources.UnloadUnusedAssets();
            // Unlike coBaseLoading, onLoaded runs here before _coLoad is cleared, so isInLoading
            // is still true inside the callback.
            load(levelData, isInfinite, player, mode, exData);
            if (onLoaded != null) { onLoaded(); }
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_normal"], Vector3.zero);
            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
            _coLoad = null;
        }

        private static IEnumerator coBaseLoading(Data_Level levelData, bool isInfinite, string mode = null, Hashtable exData = null, Action onLoaded = null)
        {
            // Waits one frame, then one second of scaled time, before teardown. The player
            // reference is taken before clearAll so it can be passed to load.
            yield return null;
            yield return new WaitForSeconds(1);
            Game_Role player = rwInst.rPlayer;
            GameRolesManager.clearAll(true);
            Game_TileMap.clear();
            Glb.gcCollect(true);
            unload();
            yield return null;
            Ex_GameObject.gc();
            yield return null;
            yield return ResLoader.UnloadUnusedAssets();
            Resources.UnloadUnusedAssets();
            yield return null;
            load(levelData, isInfinite, player, mode, exData);
            yield return null;
            // _coLoad is cleared before onLoaded, so the callback can start another changeToLevel.
            _coLoad = null;
            if (onLoaded != null) { onLoaded(); }
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_normal"], Vector3.zero);
            Game_GlbRtData._gStopManaCost = false;
            Game_GlbRtData._gStopCalDamage = false;
        }
    }
}
