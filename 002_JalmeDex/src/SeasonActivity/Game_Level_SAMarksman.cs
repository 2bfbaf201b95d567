/*
 * Runs a marksman-style season activity level. Monsters spawn in waves at a gate ahead of the
 * player's start point and walk back toward it. Each kill scores by how far along the scoring line
 * the monster died, and each monster that reaches the start costs one hit point. init builds the
 * map, player, UI and battle data, then coEnterBattle hands off to coBattle, which for each wave
 * runs the reminder, the spawn and reach-check coroutines in parallel and coCheckBattle, then
 * calls NextWave. Exit shows the award canvas, which grants items, unlocks the next difficulty and
 * records the best grade; OnEnd then unsubscribes handlers and destroys spawned objects.
 */
namespace SeasonActivity
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using CommonCode;
    using DG.Tweening;
    using Season2;
    using JalmeDex;
    using UnityEngine;
    using Random = UnityEngine.Random;

    public class Game_Level_SAMarksman : SAGame_Level
    {
        /// <summary>
        /// Per-difficulty settings loaded in InitBattleData; they supply the wave count, hit
        /// points, scoring and spawn distances, monster and boss pools, and wave-type weights.
        /// </summary>
        private SABattleConfigData_Marksman _battleData;
        private int _waves;
        private int _totalWave;
        private eSAWavesType_Marksman _wavesType;
        /// <summary>
        /// Hit points left in this run: lowered by one for each monster that reaches the start
        /// point and clamped at 0, and the player is killed when it reaches 0.
        /// </summary>
        private int _hp;
        private int _score;
        /// <summary>
        /// Number of monsters planned for the current wave; set only in coCreatMonsters, so boss
        /// waves keep the previous value.
        /// </summary>
        private int _monTotality;
        /// <summary>
        /// Monsters removed this wave, whether killed or having reached the start; reset in
        /// coBattleReminder, and divided by _monTotality to fill the progress bar.
        /// </summary>
        private int _killMonCount;
        private SASkillInfo_Marksman _skillData;
        /// <summary>
        /// Spawn grid size: one column of five points, so _birthPos holds exactly five entries.
        /// </summary>
        private const int _monCountX = 1;
        private const int _monCountY = 5;
        /// <summary>
        /// Half-width of the random square used when the teleport skill scatters monsters around
        /// _monInitPos.
        /// </summary>
        private const float _monDisVal = 2.5f;
        /// <summary>
        /// Point _fullScoreDis along the line from the start toward the boss grid; kills at or past
        /// this projected distance earn the full score.
        /// </summary>
        private Vector3 _fullPos;
        private Vector3 _monInitPos;
        private Game_Role _nowBoss;
        private Ui_3dWorld_FloatMsg _ui3DHp;
        private GameObject _effMap;
        private Vector3[] _birthPos = new Vector3[_monCountY];
        /// <summary>
        /// Set by coCreatEnemy only after spawning is done and cleared by NextWave; both check
        /// loops wait for it, so a wave cannot end while rTeam_1 is briefly empty between spawn
        /// batches.
        /// </summary>
        private bool _craetMonEnd;
        /// <summary>
        /// Recycled score pop-ups: OnKillCallBack pops one or makes a new one, and the message's
        /// finish callback pushes it back.
        /// </summary>
        private readonly Stack<Ui_3dWorld_FloatMsg> _3dMsgPool = new Stack<Ui_3dWorld_FloatMsg>();
        private Game_Fx_Par _effDoor;
        /// <summary>
        /// Undo action for the active skill, run by coSkillTimer when the skill time runs out and
        /// again by OnEnd.
        /// </summary>
        private Action _onRemoveSkill;
        private bool _isDoubleScore;

        /// <summary>
        /// Factory entry: takes the GameObject at index 0 of msg and adds this component to it, or
        /// returns null when none is given.
        /// </summary>
        private static IProduct create(object[] msg)
        {
            GameObject go = msg.getVal<GameObject>(0, null);
            return go == null ? null : go.AddComponent<Game_Level_SAMarksman>();
        }

        /// <summary>
        /// The order matters: InitBattleData writes to _ui3DHp and reads _endMap, both made in
        /// CreateMap, and it updates the marksman UI that initUiAndOthers initialises.
        /// </summary>
        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            _data = data;
            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;

            Glb<Ui_Battle>.Inst.rEvtState.clearEvts();

            exInit();

            CreateMap();

            // Removed again in OnEnd, together with the revive handler added in initPlayer.
            Game_Level.onAddLevelBuffEvent += AddRoleLevelBuff;
            initPlayer(player);

            initTouchPlane();
            initUiAndOthers();
            // Resets all per-run values and spawn positions before the coroutines start.
            InitBattleData();
            EnterBattle();
        }

        public void CreateMap()
        {
            SABattleConfig_Marksman data = SingletonConfig<SABattleConfig_Marksman>.instance;
            // Loads only the configured start room; this one map serves as both the entry and
            // _endMap.
            Data_Map startPre = data._map._startRoom.loaded.GetComponent<Data_Map>();
            Game_TileMap enterMap = DirectLoadMap(startPre, true);
            enterMap.ignoreTeleport = false;
            enterMap.delayLoadOrGen();

            Vector3 tpPos = getPlayerStartPos();
            // The teleport effect is parented to the first loaded map so it belongs to that map's
            // transform.
            Instantiate(_loadedMap[0].rData._teleportFx, tpPos, Quaternion.identity).transform.parent = _loadedMap[0].rTrans;

            enterMap.rwIsOpen = true;
            if (enterMap.rwEnterBridge != null)
                enterMap.rwEnterBridge.destroyDoor();

            // InitBattlePos later looks up the boss grid on _endMap to find the direction monsters
            // come from.
            _endMap = enterMap;

            // World-space hit point label placed at the player's start point;
            // coCheckMonReachInitPos and InitBattleData update its text.
            _ui3DHp = Instantiate(data._ui3DHpMsg.loaded).GetComponent<Ui_3dWorld_FloatMsg>();
            _ui3DHp.rwPos = getPlayerStartPos();
        }

        private void initPlayer(Game_Role player = null)
        {
            // A living player passed in is kept as it is; otherwise a fresh one is built from the
            // saved skins, equips and perks.
            if (player != null && player.rIsAlive)
                wPlayer = player;
            else
            {
                GameObject playerObj = Instantiate(Vals.Inst._pfbPlayer.loaded);
                wPlayer = playerObj.GetComponent<Game_Role>();

                _player.initSkills();
                _player.initPlayerSkillsSlot();

                _player.setSkins(Game_SaveLoad.rSkins, false);
                _player.setEquips(Game_SaveLoad.rEquips, true);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks(false));
                Game_ExFunc.refreshEquipNeedExp();
            }

            // When a trial role prefab id is set, the player is rebuilt with that prefab's equips
            // and perks instead.
            if (SingletonUnity<SABattleManager>.Instance.rRolePrefabId.isNotNull())
            {
                SARolePrefabData prefabInfo = SingletonConfig<SARolePrefabInfo>.instance._data.find(val => val._id == SingletonUnity<SABattleManager>.Instance.rRolePrefabId);
                if (prefabInfo != null)
                {
                    object[] arr = prefabInfo.GetEquip();
                    Hashtable perks = prefabInfo.GetPerks();
                    GameRolesManager.reCreatePlayer(arr, perks, default);
                }
            }
            // Revive is turned off, so reaching 0 hit points ends the player for good.
            _player.isCanRevive = false;
            _player.rTrans.position = getPlayerStartPos();

            Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;

            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.battleCamEnd();
            Game_LightMgr scRef = Glb<Game_LightMgr>.Inst;
            // The difficulty name is passed as all three light, fog and weather keys.
            Game_Level.changeLightFogWeather(_data,
                SingletonUnity<SABattleManager>.Instance.rDifficultyMode.ToString(),
                SingletonUnity<SABattleManager>.Instance.rDifficultyMode.ToString(),
                SingletonUnity<SABattleManager>.Instance.rDifficultyMode.ToString());
            scRef.rwChaseTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.clearTween();
            addLevelBuff(_player, true);
        }

        private void initUiAndOthers()
        {
            Ui_Battle battleUi = Glb<Ui_Battle>.Inst;
            battleUi.showBtnBoss(false);
            battleUi.showBtnNextLevel(false);
            battleUi.showBtRec(false);
            battleUi.hideDungeonBtn();
            battleUi.showLevelInfo("");
            if (Glb<Ui_Battle_MsgRect>.hasInst)
                Glb<Ui_Battle_MsgRect>.Inst.gameObject.SetActive(false);
            if (Glb<Ui_Battle_Task>.hasInst)
                Glb<Ui_Battle_Task>.Inst.gameObject.SetActive(false);

            // The skill button is wired to UseSkill.
            AComCanvas<SAMarksmanBattleUI>.instance.Init(UseSkill);
            battleUi.wCanTouch = true;
        }

        private void InitBattleData()
        {
            // Stops any coroutines still running from an earlier battle before the values are
            // reset.
            StopAllCoroutines();
            _battleData = SingletonConfig<SABattleConfig_Marksman>.instance.GetData(SingletonUnity<SABattleManager>.Instance.rDifficultyMode);
            // One skill is picked at random for the whole run.
            _skillData = SingletonConfig<SABattleConfig_Marksman>.instance.RandSkill();
            _totalWave = _battleData._maxWave;
            _hp = _battleData._hp;
            _ui3DHp.setMsg($"{_hp}/{_battleData._hp}", "#F6F6F6".strColor());
            // Waves count from 1; coBattle runs while _waves <= _totalWave.
            _waves = 1;
            _wavesType = eSAWavesType_Marksman.Normal;
            _score = 0;
            _isDoubleScore = false;
            AComCanvas<SAMarksmanBattleUI>.instance.SetPValue(0);
            AComCanvas<SAMarksmanBattleUI>.instance.SetScore(_score);
            AComCanvas<SAMarksmanBattleUI>.instance.SetWave($"{_waves}/{_totalWave}");
            InitBattlePos();
        }

        private void InitBattlePos()
        {
            Vector3 bornPos = Game_ExFunc.fitOnTerrain(getPlayerStartPos());
            Game_TileMap_Grid midGrid = _endMap.getGrid(_endMap.rData._bossGridPos.x, _endMap.rData._bossGridPos.y);

            // Falls back to a random ground grid when the boss grid is missing or blocked (&&
            // binds before ||, so the tag is checked only on a grid that has a misc object).
            if (midGrid == null || midGrid.rwMisc != null && midGrid.rwMisc.tag == eTag.map_block.ToString())
            {
                "no boss enter pos".log(Color.red);
                midGrid = _endMap.randGetGroundGrid();
            }

            // Unit direction from the terrain-fitted start toward the boss grid centre; both the
            // scoring point and the monster gate lie along it.
            Vector3 vec = (Game_ExFunc.fitOnTerrain(midGrid.rCenterPos) - bornPos).normalized;
            _fullPos = bornPos + (vec * _battleData._fullScoreDis);
            _effMap = Instantiate(SingletonConfig<SABattleConfig_Marksman>.instance._effMap.loaded, transform);
            _effMap.transform.position = _fullPos;
            _monInitPos = bornPos + (vec * _battleData._monInitDis);

            // With _monCountX 1, pos is _monInitPos + (0,0,5), and the five points sit at z
            // offsets +5, +2.5, 0, -2.5 and -5 around _monInitPos.
            Vector3 row = new Vector3(0, 0, 2.5f);
            Vector3 col = new Vector3(0, 0, -2.5f);
            Vector3 step = new Vector3(2.5f, 0, 0);

            Vector3 pos;
            for (int x = 0; x < _monCountX; x++)
            {
                pos = _monInitPos + row * 2 + step * x;
                for (int y = 0; y < _monCountY; y++)
                {
                    _birthPos[x * _monCountY + y] = pos + (col * y);
                }
            }
        }

        private void EnterBattle()
        {
            StartCoroutine(coEnterBattle());
        }

        private IEnumerator coEnterBattle()
        {
            // Waits until level loading finishes before the camera state and UI are switched.
            while (Game_Level.isInLoading())
            {
                yield return null;
            }

            Glb<Game_CamMgr>.Inst.changeCamState("sa_marksman");
            Glb<Game_CamMgr>.Inst.rwIsDynamicRot = false;

            AComCanvas<SAMarksmanBattleUI>.instance.gameObject.SetActive(true);
            // The skill intro animation finishes before the first wave begins.
            yield return AComCanvas<SAMarksmanBattleUI>.instance.coShowSkillAni(_skillData);
            StartCoroutine(coBattle());
        }

        private IEnumerator coBattle()
        {
            while (_waves <= _totalWave)
            {
                yield return coBattleReminder();
                // Spawning and the reach check run as separate coroutines alongside coCheckBattle,
                // which alone decides when the wave ends.
                StartCoroutine(coCreatEnemy());
                StartCoroutine(coCheckMonReachInitPos());
                yield return coCheckBattle();
                // The wave number advances even after the last wave, so once the loop ends _waves
                // is _totalWave + 1. The award code treats _waves > _totalWave as a cleared run.
                NextWave();
                yield return new WaitForSeconds(1);
            }

            yield return new WaitForSeconds(1);
            SingletonUnity<SABattleManager>.Instance.Exit();
        }

        private IEnumerator coCheckBattle()
        {
            // Terrain-fitted start point that enemies are sent toward.
            Vector3 initPos = Game_ExFunc.fitOnTerrain(getPlayerStartPos());

            float time = 0;
            if (_wavesType == eSAWavesType_Marksman.Boss)
            {
                while (true)
                {
                    // A boss wave ends only once spawning is complete and the boss is gone or
                    // dead.
                    if (_craetMonEnd)
                    {
                        if (_nowBoss == null || !_nowBoss.rIsAlive)
                            break;
                    }

                    yield return null;
                    time += Glb.rGameDTime;
                    if (_nowBoss != null)
                    {
                        if (_nowBoss.rIsAlive)
                        {
                            if (time > 0.05f)
                            {
                                time = 0;
                                // The move order toward the start is repeated every 0.05 seconds
                                // of game time, so the boss keeps heading back even if its AI
                                // chose another target.
                                _nowBoss.rAi.move(initPos);
                            }
                        }
                    }
                }

                JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);
                JalmeDex.Ex.fmod_stop("bgm");
                AComCanvas<SAMarksmanBattleUI>.instance.SetPValue(1);
                // The boss death plays a slow-motion sequence before the grade UI root is shown
                // again.
                yield return DoSlowTime();
                AComCanvas<SAMarksmanBattleUI>.instance.showTRoot(true);
            }
            else
            {
                while (true)
                {
                    // Guards against dividing by zero before _monTotality is set.
                    if (_monTotality > 0)
                        AComCanvas<SAMarksmanBattleUI>.instance.SetPValue((float)_killMonCount / _monTotality);
                    if (_craetMonEnd && GameRolesManager.rTeam_1_Count <= 0)
                        break;
                    yield return null;

                    time += Glb.rGameDTime;

                    if (time > 0.05f)
                    {
                        time = 0;
                        // Every 0.05 seconds each living hostile role on team 1 is sent toward the
                        // start again.
                        foreach (Game_Role role in GameRolesManager.rTeam_1)
                        {
                            if (role != null && role.rIsAlive && !role.rIsFriendly)
                            {
                                role.rAi.move(initPos);
                            }
                        }
                    }
                }

                AComCanvas<SAMarksmanBattleUI>.instance.SetPValue(1);
            }
        }

        private IEnumerator coCheckMonReachInitPos()
        {
            float time = 0;
            Vector3 initPos = Game_ExFunc.fitOnTerrain(getPlayerStartPos());

            while (true)
            {
                yield return null;
                // Stops once spawning is finished and no team 1 roles remain.
                if (_craetMonEnd && GameRolesManager.rTeam_1_Count <= 0)
                    break;

                time += Glb.rGameDTime;
                if (time >= 0.05f)
                {
                    time = 0;

                    // Takes a snapshot of the hostile roles first, so role.del() runs outside the
                    // enumeration of rTeam_1.
                    Game_Role[] arr = new Game_Role[GameRolesManager.rTeam_1_Count];
                    int i = 0;
                    foreach (Game_Role role in GameRolesManager.rTeam_1)
                    {
                        if (!role.rIsFriendly)
                        {
                            if (i < GameRolesManager.rTeam_1_Count)
                                arr[i++] = role;
                        }
                    }

                    for (int j = 0; j < arr.Length; j++)
                    {
                        Game_Role role = arr[j];
                        if (role == null) continue;
                        if (!role.rIsAlive) continue;
                        
                        Vector3 pos = Game_ExFunc.fitOnTerrain(role.rTrans.position);
                        Vector3 dis = pos - initPos;
                        // A monster within 0.5 units of the start, after both positions are fitted
                        // to the terrain, counts as having reached the player.
                        if (dis.magnitude <= 0.5f)
                        {
                            JalmeDex.Ex.fmod_play("Marksman_Injured", "event:/s10/Marksman_Injured");
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(SingletonConfig<SABattleConfig_Marksman>.instance._effReach, role.rTrans.position);
                            _hp--;
                            // A monster that reaches the start also counts as removed, so the
                            // progress bar can still reach 1.
                            _killMonCount++;
                            _hp = CommonCode.Ex.max(_hp, 0);
                            // Hit points of 3 or less are drawn in red.
                            var strHp = _hp <= 3 ? _hp.ToString().rich(Color.red, 0) : _hp.ToString();
                            _ui3DHp.setMsg($"{strHp}/{_battleData._hp}", "#F6F6F6".strColor());
                            role.del();
                            // At 0 hit points the player is killed and the kill event is raised
                            // with no killer.
                            if (_hp <= 0)
                            {
                                _player.isCanRevive = false;
                                _player.kill(Vector3.up);
                                Game_Event.onRoleKilled(null, _player, 0);
                            }
                        }
                    }
                }
            }
        }

        private IEnumerator coBattleReminder()
        {
            // The full-progress effect plays between waves, from wave 2 onward.
            if (_waves != 1)
                AComCanvas<SAMarksmanBattleUI>.instance.PlayFullEff();

            AComCanvas<SAMarksmanBattleUI>.instance.SetPValue(0);
            AComCanvas<SAMarksmanBattleUI>.instance.SetWave($"{_waves}/{_totalWave}");
            _killMonCount = 0;
            yield return new WaitForSeconds(1);
            // Special waves show their own hint before monsters spawn.
            if (_wavesType != eSAWavesType_Marksman.Normal)
            {
                yield return AComCanvas<SAMarksmanBattleUI>.instance.coSpecialWaveHint(_wavesType);
            }
        }

        private IEnumerator coCreatEnemy()
        {
            // The gate effect is created once and afterwards only reactivated; coCreatMonsters and
            // CreatBoss call selfEnd on it when they finish.
            if (_effDoor == null)
            {
                _effDoor = Instantiate(SingletonConfig<SABattleConfig_Marksman>.instance._effMonDoor.loaded, transform).GetComponent<Game_Fx_Par>();
                _effDoor.transform.position = _monInitPos;
            }
            else
            {
                _effDoor.gameObject.SetActive(true);
            }

            yield return new WaitForSeconds(1);
            if (_wavesType == eSAWavesType_Marksman.Boss)
                yield return CreatBoss();
            else
                yield return coCreatMonsters();

            yield return null;
            // Marks spawning as done one frame after the spawn coroutine returns; both check loops
            // wait for this flag.
            _craetMonEnd = true;
        }

        private IEnumerator coCreatMonsters()
        {
            // Picks _monTypeNum monster kinds for the wave; each spawned monster is a random
            // choice among them.
            SAMonInfo_Marksman[] rand = _battleData._monPool.RandData(_battleData._monTypeNum);
            if (rand == null || rand.Length == 0)
            {
                Debug.LogError("小怪预设获取异常！");
                yield break;
            }

            List<RefGameObject> monList = new List<RefGameObject>();
            List<SALvInfoMonData> lvMonList = new List<SALvInfoMonData>();

            List<Game_Role> curNewCreatMon = new List<Game_Role>();

            // The number of monsters depends on the wave number.
            _monTotality = _battleData.GetMonCount(_waves);
            int addMonCount = 0;
            List<Game_Role> monObjs = new List<Game_Role>();

            for (int i = 0; i < _monTotality; i++)
            {
                // addMonCount cycles 0 to 4, so every group of five monsters reuses the same five
                // spawn points.
                Vector3 pos = Game_ExFunc.fitOnTerrain(_birthPos[addMonCount]);
                SAMonInfo_Marksman cur = rand.randGet(null);

                GameObject prefab = cur._mon.loaded;
                // Spawned at Const._objInitPos and moved to its spawn point only after its
                // properties are set.
                GameObject monObj = Instantiate(prefab, Const._objInitPos, Quaternion.identity);
                monObj.name = prefab.name;
                Game_Role monRole = monObj.GetComponent<Game_Role>();
                monRole.rwMonType = MonType.Normal;
                monRole.setLv(0, 0);

                monRole.initSkills(true);
                SingletonConfig<SABattleConfig_Marksman>.instance.GetPropertyInfo(cur._propertyId)
                    .SetMonProperty(monRole, _waves - 1, _totalWave - 1);
                monRole.reCalRoleData();
                monRole.rTrans.position = pos;
                monRole.changeAni("", true, true);
                // While hidden and inactive, the monster is stealthed and immortal; the activation
                // loop below clears both flags.
                monRole._misc._isStealth = true;
                monRole._misc._isImmortal = true;
                addLevelBuff(monRole, true);
                addLevelSkill(monRole, true);
                if (_wavesType == eSAWavesType_Marksman.HighSpeed)
                {
                    GameObject buff = SingletonConfig<SABattleConfig_Marksman>.instance._buffMoveSpdUp.loaded;
                    monRole.addBuff(buff, monRole, null);
                }

                monObjs.Add(monRole);
                // lvMonList gets one entry per distinct prefab, checked against monList, and is
                // handed to SABattleManager as rwMonData.
                if (!monList.Contains(cur._mon))
                {
                    lvMonList.Add(new SALvInfoMonData()
                    {
                        roleData = monRole.getFData(),
                        name = monRole.rGameName,
                        desc = monRole.rGameDesc
                    });
                    monList.Add(cur._mon);
                }

                if (monRole.rUiStatus)
                    monRole.rUiStatus.gameObject.SetActive(false);
                monRole.gameObject.SetActive(false);

                if (++addMonCount >= _monCountY)
                    addMonCount = 0;
            }

            addMonCount = 0;
            SingletonUnity<SABattleManager>.Instance.rwMonData = lvMonList;
            yield return null;
            Vector3 initPos = Game_ExFunc.fitOnTerrain(getPlayerStartPos());
            // Activates monsters in batches of five: after each batch it waits a frame, orders the
            // batch to move to the start, then waits one second.
            for (int i = 0; i < _monTotality; i++)
            {
                Game_Role monObj = monObjs[i];
                if (monObj != null)
                {
                    monObj.gameObject.SetActive(true);
                    monObj.rAi.to(true);
                    monObj._misc._isStealth = false;
                    monObj._misc._isImmortal = false;
                    if (monObj.rUiStatus)
                        monObj.rUiStatus.gameObject.SetActive(true);
                    SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(SingletonConfig<SABattleConfig_Marksman>.instance._effMonCreat, monObj.rTrans.position);
                    monObj.onBeforeKilled += OnKillCallBack;
                    curNewCreatMon.Add(monObj);
                }

                // A trailing batch of fewer than five gets no move call here; the periodic move in
                // coCheckBattle drives it.
                if (++addMonCount >= _monCountY)
                {
                    yield return null;
                    foreach (Game_Role role in curNewCreatMon)
                    {
                        if (role == null) continue;
                        role.rAi.move(initPos);
                    }

                    curNewCreatMon.Clear();
                    yield return new WaitForSeconds(1);
                    addMonCount = 0;
                }
            }

            if (_effDoor)
                _effDoor.selfEnd();
        }

        private IEnumerator CreatBoss()
        {
            // A boss wave spawns exactly one boss drawn from the boss pool.
            SAMonInfo_Marksman[] rand = _battleData._bossPool.RandData(1);
            if (rand == null || rand.Length == 0)
            {
                Debug.LogError("Boss预设获取异常！");
                yield break;
            }

            Game_Role prefab = rand[0]._mon.loaded.GetComponent<Game_Role>();
            Vector3 pos = _monInitPos;
            Game_Role monRole = Instantiate(prefab, Const._objInitPos, Quaternion.identity);
            monRole.name = prefab.name;
            // Uses the boss drop type; OnKillCallBack scales its score by the wave's monster
            // count.
            monRole.rwDropTpye = eRoleDropType.boss;
            monRole.setLv(0, 0);

            SingletonConfig<SABattleConfig_Marksman>.instance.GetPropertyInfo(rand[0]._propertyId)
                .SetMonProperty(monRole, _waves - 1, _totalWave - 1);
            monRole.reCalRoleData();
            monRole.initSkills(true);
            monRole.transform.position = pos;
            monRole.changeAni("", true, true);
            Game_Level.rwInst.addLevelBuff(monRole, true);
            Game_Level.rwInst.addLevelSkill(monRole, true);
            // Boss kills go through the same scoring callback as normal monsters.
            monRole.onBeforeKilled += OnKillCallBack;
            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(SingletonConfig<SABattleConfig_Marksman>.instance._effMonCreat, monRole.rTrans.position);
            _nowBoss = monRole;
            AComCanvas<SAMarksmanBattleUI>.instance.showTRoot(false);
            JalmeDex.Ex.fmod_stop("onBossComing");
            JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onBossShow"]);
            JalmeDex.Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_boss"]);
            yield return null;
            // Ordered to walk to the start one frame after it spawns; coCheckBattle keeps renewing
            // this order.
            monRole.rAi.move(Game_ExFunc.fitOnTerrain(getPlayerStartPos()));
            yield return new WaitForSeconds(1);
            if (_effDoor)
                _effDoor.selfEnd();
        }

        private IEnumerator DoSlowTime()
        {
            yield return null;
            Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
            // Runs the kill-boss time curve over _killTime; the coroutine returns 1.5 seconds
            // before that time is up.
            Game_ExFunc.timeCtrl(0, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            yield return new WaitForSeconds(Vals.Inst._killTime - 1.5f);
        }

        private void NextWave()
        {
            // Resets the spawn flag for the next wave; the loop in coBattle checks the new wave
            // number.
            _waves++;
            _craetMonEnd = false;

            // Waves before _specialEnterWave are always normal.
            if (_waves < _battleData._specialEnterWave)
            {
                _wavesType = eSAWavesType_Marksman.Normal;
                return;
            }

            // A special wave is always followed by a normal one, so special waves never come back
            // to back.
            if (_wavesType != eSAWavesType_Marksman.Normal)
            {
                _wavesType = eSAWavesType_Marksman.Normal;
                return;
            }

            // Weighted pick: with rates 3 and 1, total is 4 and pos falls in 0..3; pos 0 to 2
            // picks the first entry and pos 3 the second. If all rates are 0, no entry matches and
            // the type stays Normal.
            int total = 0;
            foreach (SAWavesInfo_Marksman info in _battleData._wavesInfo)
            {
                total += info._rate;
            }

            int pos = Random.Range(0, total);
            total = 0;
            foreach (SAWavesInfo_Marksman info in _battleData._wavesInfo)
            {
                total += info._rate;
                if (total > pos)
                {
                    _wavesType = info.rType;
                    break;
                }
            }
        }

        /// <summary>
        /// Projects the kill point onto the start-to-_fullPos line. With _fullScoreDis 20 and
        /// _fullScore 100, a projected length of 10 gives 50, and a length of 30 is capped at 100.
        /// </summary>
        public int GetScore(Vector3 pos)
        {
            Vector3 midPos = Game_ExFunc.fitOnTerrain(getPlayerStartPos());
            Vector3 vec1 = _fullPos - midPos;
            Vector3 vec2 = pos - midPos;
            Vector3 project = Vector3.Project(vec2, vec1.normalized);
            return CommonCode.Ex.max((int)(CommonCode.Ex.min(project.magnitude / _battleData._fullScoreDis, 1f) * _battleData._fullScore), 0);
        }

        public void OnKillCallBack(Game_Role role)
        {
            // Shares the kill count with the reach check; together they drive the progress bar.
            _killMonCount++;
            int score = GetScore(role.transform.position);
            
            Ui_3dWorld_FloatMsg msg = null;
            if (_3dMsgPool.Count > 0)
            {
                msg = _3dMsgPool.Pop();
            }
            else
            {
                msg = Instantiate(SingletonConfig<SABattleConfig_Marksman>.instance._ui3DScoreMsg.loaded).GetComponent<Ui_3dWorld_FloatMsg>();
            }
            // A boss on a boss wave scores its distance score times the wave's monster count, so
            // that one kill stands in for a full wave.
            if (role.rMisc._roleType == eRoleType.boss && _wavesType == eSAWavesType_Marksman.Boss)
                score *= _battleData.GetMonCount(_waves);

            // The doubling applies after the boss multiplier.
            if (_isDoubleScore)
                score *= 2;
            _score += score;
            msg.gameObject.SetActive(true);
            // When the message finishes, it is returned to _3dMsgPool and hidden, ready for the
            // next kill.
            msg.setMsg($"+{score}", CommonCode.Ex.strColor("#FFDC50"), GameRolesManager.rIsPlayerTeam(role), 1, () =>
            {
                _3dMsgPool.Push(msg);
                msg.gameObject.SetActive(false);
            } );
            Vector3 pos = role.rCurStatePos;
            msg.rwPos = pos;

            Vals vals = Vals.Inst;
            // Tweens 0 to 1 over 0.5 to 0.7 seconds: the pop-up rises by up to 3 units along the
            // rise curve, scales between 0.9 and 1.1 in the first half and fades by the default
            // curve in the second half.
            DOTween.To(() => 0f, (val) =>
            {
                if (msg == null || !msg.isActiveAndEnabled)
                    return;

                Vector3 posTmp = pos;
                posTmp.y += vals._curves._riseMsgCurve.Evaluate(val) * 3;
                msg.rwPos = posTmp;
                if (val < 0.5f)
                {
                    float curve = vals._curves._defCurve.Evaluate(val);
                    float scale = 0.9f + curve * 0.2f;
                    msg.rTrans.localScale = new Vector3(scale, scale, scale);
                }
                else
                {
                    float curve = vals._curves._defCurve.Evaluate(val);
                    msg.setAlpha(curve);
                }
            }, 1f, Random.Range(0.5f, 0.7f)).SetEase(Ease.Linear).OnComplete(() => msg?.call_destroy());

            AComCanvas<SAMarksmanBattleUI>.instance.SetScore(_score);
        }

        /// <summary>
        /// Applies the run's skill and sets _onRemoveSkill so coSkillTimer can undo it when the
        /// skill time ends.
        /// </summary>
        private void UseSkill()
        {
            switch (_skillData._skillId)
            {
                case "hitDownMoveSpd":
                case "upRangeAtkDis":
                    {
                        GameObject playerBuff = _skillData._skill.loaded;
                        _player.addBuff(playerBuff, _player, null, 0);
                        // The undo removes the buff by the prefab's name.
                        _onRemoveSkill = () => { _player.delBuff(playerBuff.name); };
                        break;
                    }
                case "prison":
                    {
                        GameObject playerBuff = _skillData._skill.loaded;
                        // The buff goes onto every team 1 role present at cast time; the undo
                        // removes it from those present when it runs.
                        foreach (Game_Role role in GameRolesManager.rTeam_1)
                        {
                            role.addBuff(playerBuff, role);
                        }
                        _onRemoveSkill = () =>
                        {
                            foreach (Game_Role role in GameRolesManager.rTeam_1)
                            {
                                role.delBuff(playerBuff.name);
                            }
                        };
                        break;
                    }
                case "monTeleportsBeginPos":
                    MonTeleportsBeginPos();
                    break;
                case "doubleScore":
                    DoubleScore();
                    break;
            }

            StartCoroutine(coSkillTimer());
        }

        /// <summary>
        /// Counts the skill duration and cooldown down separately by game time; the undo runs once
        /// when the duration ends, and RefreshSkill runs on every frame from when the cooldown
        /// reaches 0 until both are done.
        /// </summary>
        private IEnumerator coSkillTimer()
        {
            bool isSkillEnd = false;
            float curSkillTime = _skillData._skillTime;
            float curSkillCD = _skillData._skillCD;
            do
            {
                yield return null;
                if (curSkillTime > 0)
                {
                    curSkillTime -= Glb.rGameDTime;
                }

                if (curSkillCD > 0)
                {
                    curSkillCD -= Glb.rGameDTime;
                    AComCanvas<SAMarksmanBattleUI>.instance.SetSkillCD(curSkillCD, curSkillCD / _skillData._skillCD);
                }

                if (curSkillTime <= 0 && !isSkillEnd)
                {
                    if (_onRemoveSkill != null)
                        _onRemoveSkill();
                    isSkillEnd = true;
                }

                if (curSkillCD <= 0)
                {
                    AComCanvas<SAMarksmanBattleUI>.instance.RefreshSkill();
                }
            } while (curSkillTime > 0 || curSkillCD > 0);
        }

        private void MonTeleportsBeginPos()
        {
            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(SingletonConfig<SABattleConfig_Marksman>.instance._effMonTeleportsBeginMask, _monInitPos);
            _onRemoveSkill = null;
            // This skill has no duration: _skillTime is set to 0 on the shared skill data before
            // coSkillTimer reads it, so the timer only runs the cooldown.
            _skillData._skillTime = 0;

            // Same snapshot as in the reach check, so moving roles does not happen inside the
            // rTeam_1 enumeration.
            Game_Role[] arr = new Game_Role[GameRolesManager.rTeam_1_Count];
            int i = 0;
            foreach (Game_Role role in GameRolesManager.rTeam_1)
            {
                if (!role.rIsFriendly)
                {
                    if (i < GameRolesManager.rTeam_1_Count)
                        arr[i++] = role;
                }
            }

            for (int j = 0; j < arr.Length; j++)
            {
                if (arr[j] == null) continue;
                if (!arr[j].rIsAlive) continue;
                if (arr[j].rIsFriendly) continue;
                SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(SingletonConfig<SABattleConfig_Marksman>.instance._effMonTeleportsBegin, arr[j].rTrans.position);
                Vector3 pos = _monInitPos;
                // Each monster lands at a random point within plus or minus 2.5 units of the gate
                // on x and z, fitted to the terrain.
                pos.x += Random.Range(-_monDisVal, _monDisVal);
                pos.z += Random.Range(-_monDisVal, _monDisVal);
                arr[j].rTrans.position = Game_ExFunc.fitOnTerrain(pos);
            }
        }

        /// <summary>
        /// Doubles kill scores until _onRemoveSkill clears the flag and ends the effect attached to
        /// the player.
        /// </summary>
        private void DoubleScore()
        {
            _isDoubleScore = true;
            Game_Fx_Par eff = Instantiate(SingletonConfig<SABattleConfig_Marksman>.instance._effDoubleScore.loaded, _player.transform).GetComponent<Game_Fx_Par>();
            eff.transform.localPosition = Vector3.zero;
            _onRemoveSkill = () =>
            {
                _isDoubleScore = false;
                if (eff)
                    eff.end();
            };
        }

        /// <summary>
        /// Handler for level buffs: living roles on the team 0 layer ignore damage while still
        /// showing their hit points, so the run is lost only through _hp.
        /// </summary>
        private void AddRoleLevelBuff(Game_Role role)
        {
            if (role && role.rIsAlive)
            {
                if (role.gameObject.layer == JalmeDex.Ex.toInt(eLayer.team_0))
                {
                    role.rwIgnoreDamage = true;
                    role.rwInIgnoreDamageShowHp = true;
                }
            }
        }

        /// <summary>
        /// Undoes AddRoleLevelBuff for every living team 0 role.
        /// </summary>
        private void RemoveRoleLevelBuff()
        {
            foreach (Game_Role role in GameRolesManager.rTeam_0)
            {
                if (role && role.rIsAlive)
                {
                    role.rwIgnoreDamage = false;
                    role.rwInIgnoreDamageShowHp = false;
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // OnEnd also runs through the callback built in Exit, so it can run both at exit and
            // on destroy.
            OnEnd();
        }

        private void OnEnd()
        {
            Game_Level.onAddLevelBuffEvent -= AddRoleLevelBuff;
            Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
            RemoveRoleLevelBuff();
            // Runs any pending skill undo so buffs and the double-score flag do not outlive the
            // level.
            _onRemoveSkill?.Invoke();
            AComCanvas<SAMarksmanBattleUI>.instance.ui_destroy();
            if (_ui3DHp) Ex_GameObject.safeDestory(_ui3DHp.gameObject);
            while (_3dMsgPool.Count > 0)
            {
                Ex_GameObject.safeDestory(_3dMsgPool.Pop().gameObject);
            }

            if (_effDoor)
                Ex_GameObject.safeDestory(_effDoor.gameObject);
            if (_effMap)
                Ex_GameObject.safeDestory(_effMap);

            // Clears the pooled effects this level spawned through fx_tool_pool.
            SingletonUnity<fx_tool_pool>.Instance.clearFx(SingletonConfig<SABattleConfig_Marksman>.instance._effMonTeleportsBeginMask);
            SingletonUnity<fx_tool_pool>.Instance.clearFx(SingletonConfig<SABattleConfig_Marksman>.instance._effMonTeleportsBegin);
            SingletonUnity<fx_tool_pool>.Instance.clearFx(SingletonConfig<SABattleConfig_Marksman>.instance._effReach);
            SingletonUnity<fx_tool_pool>.Instance.clearFx(SingletonConfig<SABattleConfig_Marksman>.instance._effMonCreat);

            if (Glb<Ui_Battle_MsgRect>.hasInst)
                Glb<Ui_Battle_MsgRect>.Inst.gameObject.SetActive(true);
            if (Glb<Ui_Battle_Task>.hasInst)
                Glb<Ui_Battle_Task>.Inst.gameObject.SetActive(true);
            Glb<Game_CamMgr>.Inst.rwIsDynamicRot = true;
            StopAllCoroutines();
        }

        public override void Exit(Action onEnd = null)
        {
            // OnEnd is appended so it runs when the award canvas finishes, followed by the
            // analytics callback added in ShowAwardCanvas.
            onEnd += OnEnd;
            ShowAwardCanvas(onEnd);
        }

        private void ShowAwardCanvas(Action onEnd)
        {
            List<CompositeItemData> awardItem = new List<CompositeItemData>();

            SAAwardInfo_Marksman awardInfo = SingletonConfig<SAAwardConfig_Marksman>.instance.GetAwardInfo(SingletonUnity<SABattleManager>.Instance.rDifficultyMode);

            SAAwardData_Marksman curGradeAward = null;
            // Every tier whose threshold the score meets adds all of its items, so higher scores
            // receive the items of each lower tier too; curGradeAward holds the tier that names
            // the title and stays null when no tier is met.
            foreach (SAAwardData_Marksman info in awardInfo._data)
            {
                if (_score >= info._score)
                {
                    if (curGradeAward != null)
                    {
                        if (curGradeAward._score < _score)
                        {
                            curGradeAward = info;
                        }
                    }
                    else
                        curGradeAward = info;

                    foreach (CompositeItemData itemData in info._awardData)
                    {
                        awardItem.Add(itemData);
                    }
                }
            }

            bool isAward = false;

            // Claim action passed to the canvas: grants the items, may unlock the next difficulty,
            // uses one award count and saves.
            Action call = () =>
            {
                isAward = true;
                foreach (CompositeItemData itemData in awardItem)
                {
                    Game_CompositeItem.AddItem(itemData);
                }

                // After a cleared run, _waves is _totalWave + 1.
                if (_waves > _totalWave)
                {
                    // The unlock moves forward only when the current difficulty is at least the
                    // one already unlocked.
                    if (GActivity_SeasonActivity.rInfo.GetUnlockDifficultyMode(eSAGameMode.Marksman) <= SingletonUnity<SABattleManager>.Instance.rDifficultyMode)
                    {
                        eSADifficultyMode[] dataArr = SingletonConfig<SABattleConfig_Marksman>.instance._data._curHasDifficultyMode;
                        var index = dataArr.findIndex(val => val == SingletonUnity<SABattleManager>.Instance.rDifficultyMode);

                        // The index check keeps the highest configured difficulty from unlocking
                        // anything past the end of the list.
                        if (index + 1 < dataArr.Length)
                        {
                            GActivity_SeasonActivity.rInfo.SetUnlockDifficultyMode(eSAGameMode.Marksman, dataArr[index + 1]);
                        }
                    }
                }

                GActivity_SeasonActivity.rInfo.SubAwardNum(SingletonUnity<SABattleManager>.Instance.rGameMode, 1);
                Game_SaveLoad.save();
            };

            // Analytics sent when the canvas finishes; is_rewarded reflects whether the claim
            // action ran.
            onEnd += () =>
            {
                Dictionary<string, object> sendMsg = new Dictionary<string, object>();
                sendMsg.Add("Floor_Type", "marksman");
                sendMsg.Add("Result", _waves);
                sendMsg.Add("is_rewarded", isAward.ToString());
                if (SingletonUnity<SABattleManager>.Instance.rRolePrefabId.isNotNull())
                {
                    sendMsg.Add("is_trial_bd", "True");
                    sendMsg.Add("trial_bd_id", SingletonUnity<SABattleManager>.Instance.rRolePrefabId);
                }
                else
                {
                    sendMsg.Add("is_trial_bd", "False");
                    // Each key reads the equip slot index shown here; the index decides which
                    // equip string that field reports.
                    sendMsg.Add("equip_head", "h_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[3] as string));
                    sendMsg.Add("equip_shoulder", "s_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[5] as string));
                    sendMsg.Add("equip_chest", "c_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[2] as string));
                    sendMsg.Add("equip_shoes", "f_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[4] as string));
                    sendMsg.Add("equip_mainhand", "w_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[0] as string));
                    sendMsg.Add("equip_offhand", "w_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[1] as string));
                }
                Game_ExFunc.SendBI("activity_floor_end", sendMsg);
            };

            // The title is a localisation key: either the met tier's key or the no-rating key.
            string title = curGradeAward == null ? "saMarksman_AwardCanvas_noRatingTitle" : curGradeAward._scoreLangId;
            AComCanvas<SAAwardCanvas>.instance.Show(eSAGameMode.Marksman, title.local(), string.Format("saMarksman_AwardCanvas_desc".local(), _score), awardItem.ToArray(), onEnd, call);
            // The best grade is stored per difficulty as its language id and replaced only when
            // the stored tier is missing or has a lower threshold.
            if (curGradeAward != null)
            {
                string curHistory = GActivity_SeasonActivity.rInfo.GetHistoryScore(eSAGameMode.Marksman, SingletonUnity<SABattleManager>.Instance.rDifficultyMode);
                SAAwardData_Marksman historyGradeAward = null;
                if (curHistory.isNotNull())
                {
                    foreach (SAAwardData_Marksman info in awardInfo._data)
                    {
                        if (info._scoreLangId == curHistory)
                        {
                            historyGradeAward = info;
                            break;
                        }
                    }
                }

                if (historyGradeAward == null || historyGradeAward._score < curGradeAward._score)
                {
                    GActivity_SeasonActivity.rInfo.SetHistoryScore(eSAGameMode.Marksman, SingletonUnity<SABattleManager>.Instance.rDifficultyMode, title);
                }
            }

            // Sends the mode, difficulty and localised grade title to the game analytics service.
            Game_ExFunc.sendGa("game", "seasonActivity", "difficultyMode", eSAGameMode.Marksman.ToString(), SingletonUnity<SABattleManager>.Instance.rDifficultyMode.ToString(), title.local());
        }
    }
}
