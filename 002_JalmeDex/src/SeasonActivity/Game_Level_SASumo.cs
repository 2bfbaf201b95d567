/*
 * Runs a sumo-style wave survival level. init builds the arena map and its ring of edge markers,
 * sets up the player and UI, and then EnterBattle starts coBattle, which loops wave after wave. In
 * each wave NextWave picks the wave type, coBattleReminder plays the warning, coCreatMonsters
 * spawns a boss or a monster group (with traps or an extra buff on some types), and one shared
 * clock counts down until the wave is cleared, after which CheckAddTime may add time. Alongside
 * this, coCheckKill kills enemies that leave the circle around the player start and kills the
 * player after a grace period outside it. Exit shows rewards by waves reached, and OnEnd removes
 * the subscriptions, buffs and UI changes.
 */
using UnityEngine;
using JalmeDex;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using Season2;
namespace SeasonActivity
{
    public class Game_Level_SASumo : SAGame_Level
    {
        /// <summary>
        /// Seconds of game time between the ring-out checks in coCheckKill; checks run on this
        /// interval rather than every frame.
        /// </summary>
        private float _checkIntervalTime = 0.2f;

        /// <summary>
        /// Battle clock shared by all waves: it starts at _battleTotalTime, counts down only while
        /// a wave's timer runs, and can be raised by CheckAddTime up to _maxBattleTotalTime.
        /// </summary>
        private float _remainingTime;
        /// <summary>
        /// Combat time spent in the current wave. NextWave clears it, coBattleTimer adds to it, and
        /// CheckAddTime compares it with _maxCombatTime.
        /// </summary>
        private float _usedTime;
        /// <summary>
        /// Number of the current wave, starting at 1 after the first NextWave. It drives wave type,
        /// monster count, stat scaling and rewards.
        /// </summary>
        private int _waves;
        /// <summary>
        /// Trap objects spawned by CreatTrap; NextWave destroys them when the wave that follows a
        /// trap wave begins.
        /// </summary>
        private List<GameObject> _trapList = new List<GameObject>();

        /// <summary>
        /// Factory that attaches this level component to the GameObject passed as the first
        /// argument, or returns null when no GameObject is found there.
        /// </summary>
        private static IProduct create(params object[] msg)
        {
            GameObject res = msg.getVal<GameObject>(0);
            if(res == null) { return null; }
            return res.AddComponent<Game_Level_SASumo>();
        }
        

        /// <summary>
        /// Type of the current wave. NextWave sets it before coBattleReminder and coCreatMonsters
        /// read it.
        /// </summary>
        private eSAWavesType_Sumo _waveType = eSAWavesType_Sumo.Normal;
        /// <summary>
        /// Game time gathered since the last ring-out check. It is reset to 0 after each check and
        /// by EnterBattle.
        /// </summary>
        private float _lastCheckTime = 0f;
        /// <summary>
        /// How long the player has stayed outside the ring. It is reset to 0 as soon as a check
        /// finds the player back inside.
        /// </summary>
        private float _playerOutTime = 0f;

        /// <summary>
        /// Boss spawned by CreatBoss; on boss waves coBattle waits until it is null or dead.
        /// </summary>
        private Game_Role _nowBoss = null;
        /// <summary>
        /// Monster count for the current normal-style wave, used as the denominator of the progress
        /// bar in coBattle.
        /// </summary>
        private int _monTotality;

        private Game_Level_SumoRes _res = null;
        /// <summary>
        /// Cached enumerator of coBattleTimer, so StartBattleTimer and CloseBattleTimer stop and
        /// start the same coroutine.
        /// </summary>
        private IEnumerator _coBattleTimer = null;




        /// <summary>
        /// Sets up the level in a fixed order: store the arguments, clear battle UI events,
        /// subscribe AddRoleLevelBuff, load the level resources, run exInit, build the map, then
        /// set up the player, touch plane and UI, and finally start the battle. CreateMap runs
        /// before initPlayer, which places the player at getPlayerStartPos.
        /// </summary>
        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            _data = data;
            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;

            Glb<Ui_Battle>.Inst.rEvtState.clearEvts();
            // OnEnd removes this subscription; while it is active, each role that receives level
            // buffs also gets the sumo damage-reduction skill.
            Game_Level.onAddLevelBuffEvent += AddRoleLevelBuff;

            _res = ResLoader.Load<Game_Level_SumoRes>("Game_Level_SumoRes");
            // The loaded asset is replaced by an instance parented under this level, so later code
            // and OnEnd work on the scene copy.
            _res = Instantiate(_res, transform);
            _res.transform.localPosition = Vector3.zero;

            //选择不同的模式
            exInit();


            CreateMap();

            initPlayer(player);
            initTouchPlane();
            initUiAndOthers();


            EnterBattle();
        }


        /// <summary>
        /// Reuses a living player passed in, or builds a new one from the saved skills, skins,
        /// equips and perks. If a trial build id is set, the player is rebuilt from that build's
        /// equips and perks. Then it places the player at the start position, subscribes the revive
        /// callback, points the camera and light at the player, applies level buffs and removes
        /// buffs tagged "potion".
        /// </summary>
        private void initPlayer(Game_Role player = null)
        {
            if(player != null&& player.rIsAlive)
            {
                wPlayer = player;
            }
            else
            {
                GameObject playerObj = Instantiate(Vals.Inst._pfbPlayer.loaded);

                wPlayer = playerObj.GetComponent<Game_Role>();
                _player.initSkills(false);
                _player.initPlayerSkillsSlot();
                _player.setSkins(Game_SaveLoad.rSkins, false);
                _player.setEquips(Game_SaveLoad.rEquips,true);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks(), true);
                Game_ExFunc.refreshEquipNeedExp();
            }

            // A trial build id replaces the player's own gear; if the id matches no entry in
            // SARolePrefabInfo, the player set up above stays as it is.
            if (SingletonUnity<SABattleManager>.Instance.rRolePrefabId.isNotNull())
            {
                SARolePrefabData data = SingletonConfig<SARolePrefabInfo>.instance._data.find(val => val._id == SingletonUnity<SABattleManager>.Instance.rRolePrefabId);
                if (data != null)
                {
                    object[] equip = data.GetEquip();

                    Hashtable perks = data.GetPerks();
                    GameRolesManager.reCreatePlayer(equip, perks,default);
                }
            }

            _player.rTrans.position = this.getPlayerStartPos();

            // OnEnd removes this subscription; OnPlayerReviveCallBack also removes it itself if it
            // fires after this component is destroyed.
            Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;

            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("normal", 0.5f, false, null);
            Glb<Game_CamMgr>.Inst.battleCamEnd();

            Game_LightMgr lightMgr = Glb<Game_LightMgr>.Inst;
            Game_Level.changeLightFogWeather(_data, "normal", "normal", "normal");
            lightMgr.rwChaseTrans = _player.rTrans;

            Glb<Game_CamMgr>.Inst.clearTween();

            addLevelBuff(_player);
            _player.delBuffByTag("potion");
        }
        /// <summary>
        /// Loads the sumo start room as the only map, opens it, removes the entry bridge door so
        /// the arena stays closed, keeps it as _endMap (used by spawning and traps), and places the
        /// ring markers.
        /// </summary>
        public void CreateMap()
        {
            Data_Map dataMap = SingletonConfig<SABattleConfig_Sumo>.instance._map._startRoom.loaded.GetComponent<Data_Map>();
            Game_TileMap gameMap = DirectLoadMap(dataMap, true);
            gameMap.ignoreTeleport = true;
            gameMap.delayLoadOrGen(null, null, false);
            gameMap.rwIsOpen = true;
            if (gameMap.rwEnterBridge != null)
            {
                gameMap.rwEnterBridge.destroyDoor();
            }
            this._endMap = gameMap;

            CreatEffMap();
        }

        /// <summary>
        /// Places edge markers on a circle around the start position, flattened to y = 0.
        /// _outDistance is compared elsewhere against squared distances, so its square root is the
        /// ring radius: with _outDistance 100 the markers stand 10 units away. One marker every 20
        /// degrees gives 360 / 20 = 18 markers, parented to the first loaded map.
        /// </summary>
        public void CreatEffMap()
        {
            Vector3 initPos = Game_ExFunc.fitOnTerrain(getPlayerStartPos());
            initPos.y = 0f;
            float maxDistance = SingletonConfig<SABattleConfig_Sumo>.instance._outDistance;
            maxDistance = Mathf.Sqrt(maxDistance);
            Vector3 tempPos = Vector3.left;
            float numAngle = 20;
            for (int i = 0; i < 360 / numAngle; i++)
            {
                var angle = Quaternion.AngleAxis(numAngle * i, Vector3.up);
                var targetPos = angle * tempPos * maxDistance + initPos;
                var tempObj = Instantiate(SingletonConfig<SABattleConfig_Sumo>.instance._effMap.loaded, targetPos, Quaternion.identity);
                tempObj.transform.parent = _loadedMap[0].rTrans;
            }
        }

        /// <summary>
        /// Hides the boss, next-level and record buttons, the dungeon button and the level info,
        /// and hides the low-frequency and daily task panels. OnEnd shows those two panels again.
        /// </summary>
        private void initUiAndOthers()
        {
            Ui_Battle uiBattle = Glb<Ui_Battle>.Inst;
            uiBattle.showBtnBoss(false);
            uiBattle.showBtnNextLevel(false);
            uiBattle.showBtRec(false);

            uiBattle.hideDungeonBtn();
            uiBattle.showLevelInfo("");

            //低频任务
            if (Glb<Ui_Battle_MsgRect>.hasInst)
            {
                Glb<Ui_Battle_MsgRect>.Inst.gameObject.SetActive(false);
            }

            // 日常任务
            if (Glb<Ui_Battle_Task>.hasInst)
            {
                Glb<Ui_Battle_Task>.Inst.gameObject.SetActive(false);
            }

            AComCanvas<SASumoBattleUI>.instance.Init();





            uiBattle.wCanTouch = true;
        }

        /// <summary>
        /// Resets the clock, wave counter, wave type and check timer. StopAllCoroutines runs before
        /// coBattle starts, so a second call does not leave an older battle loop or kill checker
        /// running.
        /// </summary>
        private void EnterBattle()
        {
            _remainingTime = SingletonConfig<SABattleConfig_Sumo>.instance._data._timeInfo._battleTotalTime;
            _usedTime = 0f;
            _waves = 0;
            _waveType = eSAWavesType_Sumo.Normal;
            _lastCheckTime = 0f;

            AComCanvas<SASumoBattleUI>.instance.SetTime(_remainingTime);

            StopAllCoroutines();
            StartCoroutine(coBattle());
        }

        /// <summary>
        /// Main wave loop. It waits for loading to finish, then starts coCheckKill and repeats:
        /// advance the wave, play the reminder, spawn, run the clock until the wave is cleared,
        /// stop the clock, and possibly add time. The loop has no exit; it ends only when the
        /// coroutines are stopped.
        /// </summary>
        private IEnumerator coBattle()
        {
            while (isInLoading())
            {
                yield return null;
            }
            StartCoroutine(coCheckKill());

            while (true)
            {
                if (_player == null || !_player.rIsAlive)
                {
                    yield return null;
                }

                NextWave();

                yield return coBattleReminder();//预警&&修整

                yield return coCreatMonsters();

                // The clock runs only from the moment monsters are spawned until the wave is
                // cleared, so reminder and add-time animations do not use up battle time.
                StartBattleTimer();

                //等已召唤的怪全部被清掉
                if (_waveType == eSAWavesType_Sumo.Boss)
                {
                    while (_nowBoss != null && _nowBoss.rIsAlive)
                    {
                        yield return null;
                    }

                    JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);
                    JalmeDex.Ex.fmod_stop("bgm");
                    yield return DoSlowTime();

                    AComCanvas<SASumoBattleUI>.instance.showTRoot(true);
                }
                else
                {
                    while (GameRolesManager.rTeam_1_Count > 0)
                    {
                        // Progress is the share of the wave already removed: with _monTotality 10
                        // and 4 enemies left it shows 1 - 4/10 = 0.6.
                        AComCanvas<SASumoBattleUI>.instance.SetPValue(1f - GameRolesManager.rTeam_1_Count / (float)_monTotality);
                        yield return null;
                    }
                    // Sets the bar once more after the loop, so it shows the final value (1 when
                    // no enemies remain) instead of the last value from inside the loop.
                    AComCanvas<SASumoBattleUI>.instance.SetPValue(1f - GameRolesManager.rTeam_1_Count / (float)_monTotality);
                }
                CloseBattleTimer();

                // Runs after CloseBattleTimer, so _usedTime holds exactly the combat time of the
                // wave just cleared.
                yield return CheckAddTime();
            }



        }

        /// <summary>
        /// Advances the wave and picks its type. After a Normal wave the config chooses the type
        /// for the new wave number; after any special wave the next one is always Normal, so
        /// special waves never follow each other. Traps from a trap wave are removed here, at the
        /// start of the next wave.
        /// </summary>
        private void NextWave()
        {
            _waves++;
            _usedTime = 0f;

            AComCanvas<SASumoBattleUI>.instance.SetWave(_waves);
            if (_waveType == eSAWavesType_Sumo.Trap &&_trapList.Count > 0)
            {
                for (int i = 0; i < _trapList.Count; i++)
                {
                    // The type is still the previous wave's here, which is why this check finds
                    // the trap wave that just ended.
                    _trapList[i].safeDestory();
                }
                _trapList.Clear();
            }

            if (_waveType == eSAWavesType_Sumo.Normal)
            {
                _waveType = SingletonConfig<SABattleConfig_Sumo>.instance._data.GetWaveType(_waves);
            }
            else
            {
                _waveType = eSAWavesType_Sumo.Normal;
            }
        }

        //包括召唤怪的
        private IEnumerator coCheckKill()
        {
            Vector3 initPos = Game_ExFunc.fitOnTerrain(getPlayerStartPos());
            initPos.y = 0f;
            float maxDistance = SingletonConfig<SABattleConfig_Sumo>.instance._outDistance;
            bool isPlyaerOut = false;
            float playerDeadTime = SingletonConfig<SABattleConfig_Sumo>.instance._data._timeInfo._playerDeadTime;
            bool isPlayEff = false;
            while (true)
            {
                if (_player == null || !_player.rIsAlive)
                {
                    JalmeDex.Ex.fmod_stop("Sumo_In_Danger_Loop");
                    yield return null;
                }
                yield return null;
                _lastCheckTime += Glb.rGameDTime;
                if (_lastCheckTime >= _checkIntervalTime)
                {

                    Game_Role[] team1;

                    // The snapshot is sized by the total enemy count, but friendly roles are
                    // skipped. Unused slots stay null and the loop below skips them, and killing
                    // roles during the loop does not change the collection being iterated.
                    team1 = new Game_Role[GameRolesManager.rTeam_1_Count];
                    int temtId = 0;
                    foreach (Game_Role val in GameRolesManager.rTeam_1)
                    {
                        if (temtId >= GameRolesManager.rTeam_1_Count)
                        {
                            break;
                        }

                        //怪物得计算暂时召唤怪物得代码
                        if (!val.rIsFriendly)
                        {
                            team1[temtId] = val;
                            temtId += 1;
                        }
                    }
                   
                    for (int i = 0; i < team1.Length; i++)
                    {
                        Game_Role role = team1[i];
                        if (role == null || !role.rIsAlive)
                        {
                            continue;
                        }

                        if (role != null && role.rIsAlive && checkIsKill(role, initPos, maxDistance))
                        {
                            role.kill(Vector3.up,eKillType.sumoSA);
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(
                          SingletonConfig<SABattleConfig_Sumo>.instance._effKill,
                          role.transform.position);
                        }
                    }

                    // team_0 is copied first so kills inside the loop do not change the collection
                    // while it is read.
                    Game_Role[] team0 = new Game_Role[GameRolesManager.rTeam_0.Count];

                    GameRolesManager.rTeam_0.CopyTo(team0);

                    for (int i = 0; i < team0.Length; i++)
                    {
                        Game_Role role = team0[i];
                        if (role == null || !role.rIsAlive)
                        {
                            continue;
                        }

                        if (checkIsKill(role, initPos, maxDistance))
                        {
                            if (role == _player)
                            {
                                if (!isPlayEff)
                                {
                                    AComCanvas<SASumoBattleUI>.instance.SetShieldDangerTip(true);
                                        isPlayEff = true;
                                    JalmeDex.Ex.fmod_play("Sumo_In_Danger_Loop", "event:/s10/Sumo_In_Danger_Loop");

                                }


                                if (!isPlyaerOut)
                                {
                                    isPlyaerOut = true;
                                }
                                else
                                {
                                    // _lastCheckTime is added rather than the fixed interval,
                                    // because a check can fire after slightly more than 0.2 s
                                    // depending on frame time.
                                    _playerOutTime += _lastCheckTime;
                                    if (_playerOutTime >= playerDeadTime)
                                    {
                                        role.kill(Vector3.up, eKillType.fire);
                                        Game_Event.onRoleKilled(null, _player);
                                    }
                                }

                            }
                            else
                            {
                                role.kill(Vector3.up, eKillType.sumoSA);
                                SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(
                              SingletonConfig<SABattleConfig_Sumo>.instance._effKill,
                              role.transform.position);
                            }
                        }
                        else
                        {
                            // Coming back inside resets the grace period completely, so stepping
                            // out again starts counting from zero.
                            if (role == _player)
                            {
                                isPlyaerOut = false;
                                _playerOutTime = 0f;
                                AComCanvas<SASumoBattleUI>.instance.SetShieldDangerTip(false);
                                isPlayEff = false;
                                JalmeDex.Ex.fmod_stop("Sumo_In_Danger_Loop");

                            }
                        }
                    }

                    _lastCheckTime = 0f;
                }
            }
        }

        /// <summary>
        /// Returns true when the role is on or beyond the ring. Both points are flattened to y = 0
        /// and the squared distance is compared with the squared limit: a role at offset (6, 0, 8)
        /// has 36 + 64 = 100 and is out when the limit is 100.
        /// </summary>
        private bool checkIsKill(Game_Role role, Vector3 initPos, float distance)
        {
            Vector3 rolePos = Game_ExFunc.fitOnTerrain(role.transform.position);
            rolePos.y = 0f;
            return (rolePos - initPos).sqrMagnitude >= distance;
        }

        /// <summary>
        /// Spawns the boss or the monster group for the current wave type, then yields one frame
        /// before coBattle starts the clock.
        /// </summary>
        private IEnumerator coCreatMonsters()
        {
            if (_waveType == eSAWavesType_Sumo.Boss)
            {
                CreatBoss();
            }
            else
            {
                CreatMonsters();
            }
            yield return null;
        }

        /// <summary>
        /// Spawns one random boss from the boss pool. It uses the map's boss grid, or a random
        /// ground grid if that grid is missing or blocked, and scales the boss stats by wave
        /// number. It also sets _nowBoss, which coBattle waits on, hides the T root until the boss
        /// dies, and switches to boss music.
        /// </summary>
        private void CreatBoss()
        {
            RefGameObject[] monList = SingletonConfig<SABattleConfig_Sumo>.instance._data._bossPool.RandData(1);
            if (monList == null || monList.Length == 0)
            {
                Debug.LogError("Boss预设获取异常！");
                return;
            }

            Game_TileMap_Grid grid = _endMap.getGrid(_endMap.rData._bossGridPos.x, _endMap.rData._bossGridPos.y);
            if (grid == null || (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString()))
            {
                CommonCode.Ex.log("no boss enter pos", Color.red);
                grid = _endMap.randGetGroundGrid();
            }
            Game_Role monster = monList[0].loaded.GetComponent<Game_Role>();
            Vector3 pos = Game_ExFunc.fitOnTerrain(grid.rCenterPos);

            Game_Role role = Instantiate(monster, Const._objInitPos, Quaternion.identity);
            role.name = monster.name;

            role.rwDropTpye = eRoleDropType.boss;


            // The level is set to zero first; SetPropertyData below sets the wave-based stats, and
            // reCalRoleData applies them.
            role.setLv(0,0);
            role.initSkills();
            role.transform.position = pos;
            role.changeAni();
            Game_Level.rwInst.addLevelBuff(role);
            Game_Level.rwInst.addLevelSkill(role);

            SingletonConfig<SABattleConfig_Sumo>.instance._data._bossPropInfo.SetPropertyData(role, _waves);
            role.reCalRoleData();
            Game_ExFunc.instFxMonEnter(role.rTrans.position);
            _nowBoss = role;

            AComCanvas<SASumoBattleUI>.instance.showTRoot(false);
            JalmeDex.Ex.fmod_stop("onBossComing");
            JalmeDex.Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_boss"]);
        }

        /// <summary>
        /// Spawns the wave's monsters from _monTypeNum random prefabs. The count comes from the
        /// wave number, is doubled on DoubleCount waves, and on Deadly and Resistance waves each
        /// monster gets the buff set for that wave type. Trap waves place traps first. One info
        /// entry per distinct prefab used is published to SABattleManager.rwMonData.
        /// </summary>
        private void CreatMonsters()
        {
            RefGameObject[] monList = SingletonConfig<SABattleConfig_Sumo>.instance._data._monPool.RandData(SingletonConfig<SABattleConfig_Sumo>.instance._data._monTypeNum);
            if (monList == null || monList.Length == 0)
            {
                Debug.LogError("小怪预设获取异常！");
                return;
            }

            List<RefGameObject> usedMon = new List<RefGameObject>();
            List<SALvInfoMonData> monData = new List<SALvInfoMonData>();
            _monTotality = SingletonConfig<SABattleConfig_Sumo>.instance._data._monNumInfo.GetNum(_waves);
            RefGameObject temMon = null;


            switch (_waveType)
            {
                case eSAWavesType_Sumo.DoubleCount:
                    _monTotality *= 2;
                    break;
                case eSAWavesType_Sumo.Deadly:
                case eSAWavesType_Sumo.Resistance:
                    var data = SingletonConfig<SABattleConfig_Sumo>.instance._data._waveInfo.find(val => val.rType == _waveType);
                    if (data != null)
                    {
                        temMon = data._ref;
                    }
                    break;
                case eSAWavesType_Sumo.Trap:
                    CreatTrap();
                    break;
            }

            // If the pool pick above failed the method has already returned, so this loop always
            // has prefabs to choose from.
            for (int i = 0; i < _monTotality; i++)
            {
                var mon = monList.randGet();
                GameObject monster = mon.loaded;
                Game_TileMap_Grid grid = null;


                // Picks random ground grids until one lies strictly inside the ring and is empty
                // or holds only a role, so monsters never start outside the ring, where
                // coCheckKill would kill them at once.
                while (grid == null ||
                    (grid.rwObj != null && !(grid.rwObj is Game_Role))
                    )
                {
                    grid = _endMap.randGetGroundGrid();
                    Vector3 initPos = Game_ExFunc.fitOnTerrain(getPlayerStartPos());
                    initPos.y = 0f;
                    float maxDistance = SingletonConfig<SABattleConfig_Sumo>.instance._outDistance;

                    Vector3 rolePos = Game_ExFunc.fitOnTerrain(grid.rCenterPos);
                    rolePos.y = 0f;
                    if ((rolePos - initPos).sqrMagnitude >= maxDistance)
                    {
                        grid = null;
                    }
                }

                // The spawn is created at Const._objInitPos and moved onto its grid only after
                // level and skills are set.
                GameObject go = Instantiate(monster, Const._objInitPos, Quaternion.identity);
                go.name = monster.name;
                Game_Role role = go.GetComponent<Game_Role>();

                role.rwMonType = MonType.Normal;
                role.setLv(0,0);
                role.initSkills();

                role.rTrans.position = Game_ExFunc.fitOnTerrain( grid.rCenterPos);
                role.changeAni();
                addLevelBuff(role);
                addLevelSkill(role);
                SingletonConfig<SABattleConfig_Sumo>.instance._data._monPropInfo.SetPropertyData(role, _waves);
                role.reCalRoleData();
                Game_ExFunc.instFxMonEnter(role.rTrans.position);
                if (temMon != null&& temMon.loaded!=null)
                {
                    role.addBuff(temMon.loaded,role);
                }
                // Each prefab is recorded once even if it spawned several times.
                if (!usedMon.Contains(mon))
                {
                    monData.Add(new SALvInfoMonData
                    {
                        roleData = role.getFData(false),
                        name = role.rGameName,
                        desc = role.rGameDesc
                    });

                    usedMon.Add(mon);
                }
            }

            SingletonUnity<SABattleManager>.Instance.rwMonData = monData;
        }

        /// <summary>
        /// After the boss dies, waits one frame, shows the boss-killed UI and runs the kill time
        /// curve over _killTime, then returns 1.5 s before that time ends so the next step overlaps
        /// the end of the slow motion.
        /// </summary>
        private IEnumerator DoSlowTime()
        {
            yield return null;
            Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
            Game_ExFunc.timeCtrl(0f, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            yield return new WaitForSeconds(Vals.Inst._killTime - 1.5f);
        }


        /// <summary>
        /// Warning and rest phase before spawning. It plays the boss or normal start sound, waits
        /// for the special-wave hint on non-Normal waves, plays the full-screen effect from wave 2
        /// on, resets the progress bar, and flashes the battle light for _res.flashTime. Then it
        /// shows the birth light and waits 0.5 s before stopping the start sound.
        /// </summary>
        public IEnumerator coBattleReminder()
        {
            //预警
            #region 波次类型
            if (_waveType == eSAWavesType_Sumo.Boss)
            {
                JalmeDex.Ex.fmod_play("onBossComing", Vals_Audio.Inst["onBossComing"]);
            }
            else
            {
                JalmeDex.Ex.fmod_play("Sumo_Start", "event:/s10/Sumo_Start");
            }
            #endregion


            if (_waveType != eSAWavesType_Sumo.Normal)
            {
                yield return AComCanvas<SASumoBattleUI>.instance.coSpecialWaveHint(_waveType);
            }
            if (_waves != 1) { AComCanvas<SASumoBattleUI>.instance.PlayFullEff(); }

            AComCanvas<SASumoBattleUI>.instance.SetPValue(0f);//修整
            this._res.battleLight.gameObject.SetActive(true);
            yield return new WaitForSeconds(_res.flashTime);
            JalmeDex.Ex.fmod_play("", "event:/s10/Sumo_Start2");
            PlayBirthLight();

            this._res.battleLight.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            JalmeDex.Ex.fmod_stop("Sumo_Start");
        }


        /// <summary>
        /// Copies the birth light effect under the same parent as its template and places it at the
        /// start position plus the configured offset.
        /// </summary>
        private void PlayBirthLight()
        {
            GameObject go = Instantiate(this._res.monBirthLightEffect, this._res.monBirthLightEffect.transform.parent, false);
            go.transform.position = getPlayerStartPos() + _res.birthLightOffSet;
            go.SetActive(true);
        }
        
        /// <summary>
        /// Restarts the cached timer. Because the same enumerator is reused, it continues its
        /// countdown loop instead of running its first line again, so the per-wave reset of
        /// _usedTime comes from NextWave.
        /// </summary>
        private void StartBattleTimer()
        {
            if (_coBattleTimer == null)
            {
                _coBattleTimer = coBattleTimer();
            }
            else
            {
                StopCoroutine(_coBattleTimer);
            }
            StartCoroutine(_coBattleTimer);
        }

        private void CloseBattleTimer()
        {
            if (_coBattleTimer != null)
            {
                StopCoroutine(_coBattleTimer);
            }
        }

        /// <summary>
        /// Counts down the shared clock while the player is alive, and pauses while the player is
        /// dead or missing. When the clock reaches zero, it disables revive and kills the player,
        /// which ends the run.
        /// </summary>
        private IEnumerator coBattleTimer()
        {
            _usedTime = 0f;
            while (_remainingTime > 0f)
            {
                if (_player == null || !_player.rIsAlive)
                {
                    yield return null;
                    continue;
                }

                _usedTime += Glb.rGameDTime;
                _remainingTime -= Glb.rGameDTime;

                AComCanvas<SASumoBattleUI>.instance.SetTime(_remainingTime);

                yield return null;
            }

            if (_player && _player.rIsAlive)
            {
                _player.isCanRevive = false;
                _player.kill(Vector3.up, eKillType.normal);
                Game_Event.onRoleKilled(null, _player);
            }
        }

        /// <summary>
        /// Adds time only if the wave was cleared within _maxCombatTime, and never lets the clock
        /// exceed _maxBattleTotalTime. Example: 50 s left, award 30, cap 70 gives 50 + 30 = 80 &gt;
        /// 70, so 70 - 50 = 20 s is added. The addition happens only after the UI animation
        /// finishes.
        /// </summary>
        private IEnumerator CheckAddTime()
        {
            TimeBattleInfo_Sumo info = SingletonConfig<SABattleConfig_Sumo>.instance._data._timeInfo;
            if (_usedTime > info._maxCombatTime)
            {
                yield break;
            }

            int addTime = _remainingTime + info._awardTime <= info._maxBattleTotalTime ? (int)info._awardTime : (int)info._maxBattleTotalTime - (int)_remainingTime;
            if(addTime > 0)
            {
                yield return AComCanvas<SASumoBattleUI>.instance.ShowAddTime(_remainingTime, addTime);

                _remainingTime += addTime;
                _remainingTime = _remainingTime.min(info._maxBattleTotalTime);
            }


        }

        /// <summary>
        /// Places up to 30 traps on distinct ground grids inside the ring, under _endMap, and
        /// records them in _trapList. Each trap allows 100 tries; if a grid is still not found
        /// after that, the trap is skipped, so fewer than 30 may appear.
        /// </summary>
        private void CreatTrap()
        {
            WaveInfo_Sumo wave = SingletonConfig<SABattleConfig_Sumo>.instance._data._waveInfo.find(val => val.rType == _waveType);
            if (wave == null || wave._ref == null || wave._ref.loaded == null)
            {
                Debug.LogError("陷阱波次 预设获取异常，请检查配置！！");
                return;
            }

            int temTrapNum = 30;

            List<Game_TileMap_Grid> alreadyPos = new List<Game_TileMap_Grid>();

            for (int i = 0; i < temTrapNum; i++)
            {
                Game_TileMap_Grid grid = null;
                int TryTimes = 0;
                while (grid == null || alreadyPos.Contains(grid))
                {
                    grid = _endMap.randGetGroundGrid();
                    Vector3 initPos = Game_ExFunc.fitOnTerrain(getPlayerStartPos());
                    initPos.y = 0f;
                    float maxDistance = SingletonConfig<SABattleConfig_Sumo>.instance._outDistance;

                    Vector3 rolePos = Game_ExFunc.fitOnTerrain(grid.rCenterPos);
                    rolePos.y = 0f;
                    if ((rolePos - initPos).sqrMagnitude >= maxDistance)
                    {
                        grid = null;
                    }

                    TryTimes++;
                    if (grid == null && TryTimes >= 100) { break; }
                }

                if (grid != null)
                {
                    alreadyPos.Add(grid);
                    GameObject go = Instantiate(wave._ref.loaded, this._endMap.transform);

                    go.transform.position = Game_ExFunc.fitOnTerrain(grid.rCenterPos);
                    _trapList.Add(go);
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            //胜利 点击再来一次返回时 立刻调用 OnDestroy 否则调用OnEnd
            //因为胜利后的面板还停在场上
            OnEnd();
        }


        /// <summary>
        /// Undoes what init and initPlayer set up: it stops the danger sound, removes both event
        /// subscriptions, removes the level skill and tag from living roles, destroys the resources
        /// and the UI, clears pooled kill effects, shows the task panels again and stops all
        /// coroutines.
        /// </summary>
        private void OnEnd()
        {
            JalmeDex.Ex.fmod_stop("Sumo_In_Danger_Loop");
            Game_Level.onAddLevelBuffEvent -= AddRoleLevelBuff;
            this.RemoveRoleLevelBuff();
            if (this._res)
            {
                _res.gameObject.safeDestory();
            }

            Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
            SingletonUnity<fx_tool_pool>.Instance.clearFx(SingletonConfig<SABattleConfig_Sumo>.instance._effKill);

            AComCanvas<SASumoBattleUI>.instance.ui_destroy();

            //低频任务
            if (Glb<Ui_Battle_MsgRect>.hasInst)
            {
                Glb<Ui_Battle_MsgRect>.Inst.gameObject.SetActive(true);
            }

            // 日常任务
            if (Glb<Ui_Battle_Task>.hasInst)
            {
                Glb<Ui_Battle_Task>.Inst.gameObject.SetActive(true);
            }

            StopAllCoroutines();
        }

        /// <summary>
        /// Appends OnEnd to the caller's callback and hands it to the reward panel, so cleanup runs
        /// when the panel finishes.
        /// </summary>
        public override void Exit(Action onEnd = null)
        {
            onEnd += OnEnd;
            ShowAwardCanvas(onEnd);
        }

        /// <summary>
        /// Handler for the level-buff event. Roles on the team_0 layer are skipped; a living role
        /// of any other layer gets the damage-reduction skill as a passive, and the role gets the
        /// "soulLinkImmune" immune tag even when not alive.
        /// </summary>
        private void AddRoleLevelBuff(Game_Role role)
        {
            if (role.gameObject.layer == (int)eLayer.team_0) return;
            if (role && role.rIsAlive)
            {
                string skillName = SingletonConfig<SABattleConfig_Sumo>.instance._damageReductionSkill.loaded.name;
                role.setPassiveSkill(skillName, skillName, null, 0);
            }

            role.addTagInSkillImmuneDic("soulLinkImmune");
        }

        /// <summary>
        /// Counterpart of AddRoleLevelBuff: it calls setPassiveSkill with only the skill name on
        /// living roles of both teams, and removes the immune tag from living enemies.
        /// </summary>
        private void RemoveRoleLevelBuff()
        {
            string skillName = SingletonConfig<SABattleConfig_Sumo>.instance._damageReductionSkill.loaded.name;
            foreach (Game_Role role in GameRolesManager.rTeam_0)
            {
                if (role && role.rIsAlive)
                {
                    role.setPassiveSkill(skillName);
                }
            }
            foreach (Game_Role enemyRole in GameRolesManager.rTeam_1)
            {
                if (enemyRole && enemyRole.rIsAlive)
                {
                    enemyRole.setPassiveSkill(skillName);
                    enemyRole.removeTagInSkillImmuneDic("soulLinkImmune");
                }
            }
        }

        /// <summary>
        /// Collects the items of every award entry whose wave threshold was reached, plus _exAward
        /// once per _exWave waves beyond the base threshold. Example: 25 waves, _awardMaxWave 20
        /// and _exWave 5 give 25 - 15 = 10, so the loop runs for 10 and 5 and adds _exAward twice.
        /// The items are granted only if the player confirms.
        /// </summary>
        private void ShowAwardCanvas(Action onEnd)
        {
            List<CompositeItemData> awardItem = new List<CompositeItemData>();
            foreach (SAAwardData_Sumo data in SingletonConfig<SAAwardConfig_Sumo>.instance._data._award)
            {
                if (_waves >= data._wave && data._awardData != null)
                {
                    foreach (CompositeItemData itemData in data._awardData)
                    {
                        if (itemData != null)
                        {
                            awardItem.Add(itemData);
                        }
                    }
                }
            }
            int exWave = _waves;
            exWave -= SingletonConfig<SAAwardConfig_Sumo>.instance._data._awardMaxWave - SingletonConfig<SAAwardConfig_Sumo>.instance._data._exWave;
            while (exWave > 0 && SingletonConfig<SAAwardConfig_Sumo>.instance._data._exAward != null && SingletonConfig<SAAwardConfig_Sumo>.instance._data._exAward.Length > 0)
            {
                foreach (CompositeItemData itemData in SingletonConfig<SAAwardConfig_Sumo>.instance._data._exAward)
                {
                    if (itemData != null)
                    {
                        awardItem.Add(itemData);
                    }
                }
                exWave -= SingletonConfig<SAAwardConfig_Sumo>.instance._data._exWave;
            }

            bool isAward = false;

            // Confirmation grants the items, stores the wave count as the new best score when it
            // beats the old one (an unparsable old score counts as 0), uses up one award count for
            // the game mode and saves.
            Action onOk = delegate
            {
                isAward = true;
                int historyValue;
                int.TryParse(GActivity_SeasonActivity.rInfo.GetHistoryScore(eSAGameMode.Sumo, SingletonUnity<SABattleManager>.Instance.rDifficultyMode), out historyValue);
                if (historyValue < _waves)
                {
                    GActivity_SeasonActivity.rInfo.SetHistoryScore(eSAGameMode.Sumo, SingletonUnity<SABattleManager>.Instance.rDifficultyMode, _waves.ToString());

                }

                foreach (CompositeItemData itemData in awardItem)
                {
                    Game_CompositeItem.AddItem(itemData);
                }

                GActivity_SeasonActivity.rInfo.SubAwardNum(SingletonUnity<SABattleManager>.Instance.rGameMode);
                Game_SaveLoad.save();
            };


            // Analytics event sent when the panel ends. isAward is true only if the confirm
            // callback ran before this one. Gear slots are read from rEquips by index: 3 head, 5
            // shoulder, 2 chest, 4 shoes, 0 main hand, 1 off hand.
            onEnd += delegate ()
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("Floor_Type", "sumo");
                data.Add("Result", _waves);
                data.Add("is_rewarded", isAward.ToString());
                if (SingletonUnity<SABattleManager>.Instance.rRolePrefabId.isNotNull())
                {
                    data.Add("is_trial_bd", "True");
                    data.Add("trial_bd_id", SingletonUnity<SABattleManager>.Instance.rRolePrefabId);
                }
                else
                {
                    data.Add("is_trial_bd", "False");
                    data.Add("equip_head", "h_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[3] as string));
                    data.Add("equip_shoulder", "s_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[5] as string));
                    data.Add("equip_chest", "c_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[2] as string));
                    data.Add("equip_shoes", "f_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[4] as string));
                    data.Add("equip_mainhand", "w_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[0] as string));
                    data.Add("equip_offhand", "w_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[1] as string));
                }
                Game_ExFunc.SendBI("activity_floor_end", data);
            };

            AComCanvas<SAAwardCanvas>.instance.Show(eSAGameMode.Sumo, "saSumo_AwardseCanvas_title".local(), string.Format("saSumo_AwardseCanvas_desc".local(),this._waves), awardItem.ToArray(), onEnd, onOk);
            Game_ExFunc.sendGa("game", "seasonActivity", "over", eSAGameMode.Sumo.ToString(), _waves.ToString());
        }


        protected override void OnPlayerReviveCallBack(bool isRevive)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // callback arriving after destruction only removes itself.
            if (this == null)
            {
                Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
                return;
            }
            if (isRevive)
            {
                // Default revive: moves the player to the start, revives on team_0, clears and
                // then reapplies the saved equips and perks, refills rtAngry to the angry value,
                // plays the revive effect and buff, disables further revives and applies the level
                // buffs again.
                Action temAction = new Action(() =>
                {

                    _player.transform.position = getPlayerStartPos();
                    _player.revive(eLayer.team_0);
                    _player.rAni.Initialize(true);
                    _player.setEquips(new object[6], true);
                    _player.setEquips(Game_SaveLoad.rEquips, true);
                    _player.instCdAllSkills();
                    _player.setPerks(Game_SaveLoad.getPerks(), false);
                    _player.setPerks(Game_SaveLoad.getPerks(), true);

                    _player.refreshRtSkin();
                    _player.getFData().setProp(eRolePropType.rtAngry, _player.getFData().getProp(eRolePropType.angry, _player));
                    Glb<Game_LightMgr>.Inst.rwChaseTrans = _player.transform;
                    Game_ExFunc.refreshEquipNeedExp();
                    Instantiate(ResLoader.Load<GameObject>(string.Format("pfb/fx/{0}", "fx_buff_fuhuo"))).transform.position = _player.rTrans.position;
                    GameObject m_revive_Buff = ResLoader.Load<GameObject>("pfb/buff/buff_revive");
                    this._player.addBuff(m_revive_Buff, this._player, null, 0, 0f, true, false);
                    _player.isCanRevive = false;
                    _player.rwWaitRevive = false;
                    Game_Level.rwInst.addLevelBuff(_player);

                });

                // A trial build revives the player and rebuilds it from that build's equips and
                // perks instead of the saved gear. If the id matches no build, the default revive
                // is used.
                if (SingletonUnity<SABattleManager>.Instance.rRolePrefabId.isNotNull())
                {
                    //自定义角色
                    SARolePrefabData data = SingletonConfig<SARolePrefabInfo>.instance._data.find(val => val._id == SingletonUnity<SABattleManager>.Instance.rRolePrefabId);
                    if (data != null)
                    {
                        this._player.revive(eLayer.team_0);
                        _player.rAni.Initialize(true);
                        Game_Level.rwInst.addLevelBuff(_player);

                        object[] equip = data.GetEquip();

                        Hashtable perks = data.GetPerks();
                        GameRolesManager.reCreatePlayer(equip, perks,default);
                        _player.transform.position = getPlayerStartPos();
                        _player.getFData().setProp(eRolePropType.rtAngry, _player.getFData().getProp(eRolePropType.angry, _player));
                        Glb<Game_LightMgr>.Inst.rwChaseTrans = _player.transform;
                        Game_ExFunc.refreshEquipNeedExp();
                        Instantiate(ResLoader.Load<GameObject>(string.Format("pfb/fx/{0}", "fx_buff_fuhuo"))).transform.position = _player.rTrans.position;
                        GameObject m_revive_Buff = ResLoader.Load<GameObject>("pfb/buff/buff_revive");
                        this._player.addBuff(m_revive_Buff, this._player, null, 0, 0f, true, false);
                        _player.isCanRevive = false;
                        _player.rwWaitRevive = false;

                    }
                    else
                    {
                        temAction.Invoke();
                    }
                }
                else
                {
                    temAction.Invoke();
                }
            }
        }

    }
}
