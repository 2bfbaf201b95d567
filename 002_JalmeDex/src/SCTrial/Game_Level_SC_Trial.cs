/*
 * Runs one session of the trial tower: a single map with four towers, floors that advance as
 * monsters die, a shield that drains over time and ends the run at zero, and boss fights with
 * affix selection on floors ending in 3, 6 or 0. init builds the map, towers, player, UI and
 * camera, and BeginBattle starts the coroutines. DoBattle keeps the monster count topped up,
 * ListenShield drains the shield, and OnMonsterDie adds shield and progress. CheckProgressFull
 * decides between a boss fight and WaitToNextFloor, which saves the floor and may switch the
 * active tower. Exit stops all coroutines and restores the player and camera.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using SCompet;
using Season2;
using JalmeDex;
using UnityEngine;
using static JalmeDex.Game_TileMap;

namespace SCTrial
{
    /// <summary>
    /// 试炼之塔地图
    /// </summary>
    public class Game_Level_SC_Trial : ASCGame_Level
    {
        /// <summary>
        /// 到达新层后的回调
        /// </summary>
        public System.Action<int> onGoToNewFloorEvent;
        /// <summary>
        /// Tower whose task is currently active; it changes only in RandTower and is null until the
        /// first activation.
        /// </summary>
        public SCTrialTower nowActiveTower{get;private set;}
        private SCTrialMonsterCreator _monCreator;
        /// <summary>
        /// Filled with four towers by CreateTowers in creation order, which RandTower relies on
        /// when it picks an index from 0 to 3.
        /// </summary>
        private List<SCTrialTower> _towers = new List<SCTrialTower>();
        private SCTAffixController _affixController;
        /// <summary>
        /// Current floor; starts at exData "floor" and goes up by one in WaitToNextFloor.
        /// </summary>
        private int _floor;
        public int floor { get { return _floor; } }
        public SCTrialMonsterCreator monCreator { get { return _monCreator; } }
        public SCTAffixController affixController { get { return _affixController; } }
        /// <summary>
        /// Multiplier on shield gained from kills: 2 while DoubleGetShield is in effect, otherwise
        /// 1.
        /// </summary>
        public float shieldGetMul { get; private set; } = 1;

        /// <summary>
        /// Progress summed over every floor cleared this session, not reset per floor, so
        /// full-floor checks subtract the floors already climbed.
        /// </summary>
        private float _totalProgress;
        //每只怪物的进度百分比
        private float _pPerMon;
        public float progressPerMon { get { return _pPerMon; } }
        /// <summary>
        /// Shield capacity from config; it is cast to int at each use, both for clamping and for
        /// the fraction passed to the UI.
        /// </summary>
        private DInt _totalShield;
        /// <summary>
        /// Current shield as a float, so per-frame drains of deltaTime times speed can accumulate
        /// below one point.
        /// </summary>
        private float _nowShield;
        private DInt _shieldReduceSpeed;
        /// <summary>
        /// When false, kills and extra progress still add shield but do not advance floor progress;
        /// DoBossBattle clears it during a fight.
        /// </summary>
        private bool _listenProgress = false;
        /// <summary>
        /// Set once the shield reaches zero; stops DoBattle, ListenShield and further shield gains
        /// from kills.
        /// </summary>
        private bool _isOver = false;
        private SCTrialFloorSetDomain _floorSet;
        /// <summary>
        /// Floor the session started on, used to turn the cumulative _totalProgress into progress
        /// on the current floor.
        /// </summary>
        private int _beginFloor;

        /// <summary>
        /// True while the player is still stealthed after a revive; ListenShield does not drain the
        /// shield during that time.
        /// </summary>
        private bool _waitAfterRevive;

        /// <summary>
        /// Factory that takes the GameObject from msg[0], renames it and attaches this component;
        /// returns null when no GameObject is given.
        /// </summary>
        private static IProduct create(object[] msg)
        {
            GameObject pfb = CommonCode.Ex.getVal<GameObject>(msg, 0, null);
            if (pfb == null) return null;
            pfb.name = "Game_Level_SC_Trial";
            return pfb.AddComponent<Game_Level_SC_Trial>();
        }
        /// <summary>
        /// exData must hold an int under "floor" and a float under "shieldP", because both are
        /// unboxed with direct casts. The monster creator is prepared for the floor before
        /// CreateMap and initPlayer run, and the event handlers are attached only after the player
        /// exists.
        /// </summary>
        public override void init(JalmeDex.Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            _data = data;
            _waitAfterRevive = false;
            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;
            // Unboxing (int) throws unless the stored value is exactly an int.
            _floor = (int)exData["floor"];
            _beginFloor = _floor;
            _totalProgress = 0;
            shieldGetMul = 1;
            _floorSet = SingletonConfig<SCTrialConfig>.instance.data.GetFloorSet(_floor);
            // Each kill on this floor is worth 1 / monNum of a floor; with monNum 20 each kill
            // adds 0.05.
            _pPerMon = 1.0f / _floorSet.monNum;
            _totalShield = SingletonConfig<SCTrialConfig>.instance.data.shield;
            _nowShield = (int)_totalShield;
            // Starting shield is a fraction of capacity: capacity 1000 and shieldP 0.4 give 400.
            float p = (float)exData["shieldP"];
            _nowShield = ((int)_totalShield) * p;
            _shieldReduceSpeed = SingletonConfig<SCTrialConfig>.instance.data.shieldReduceSpeed;
            _bossEnterNoCheckRoomCount = false;
            this.nowActiveTower = null;
            // Reuses helper components already on this object so repeated init calls do not add
            // duplicates.
            _affixController = GetComponent<SCTAffixController>();
            if (_affixController == null)
            {
                _affixController = gameObject.AddComponent<SCTAffixController>();
            }

            _monCreator = GetComponent<SCTrialMonsterCreator>();
            if (_monCreator == null)
            {
                _monCreator = gameObject.AddComponent<SCTrialMonsterCreator>();
            }
            _monCreator.hideFlags = HideFlags.HideInInspector;
            _monCreator.Init(data);
            _monCreator.OnRefreshFloor(_floor);
            #region buff施法人和刷新Buff
            // The level buff caster is created only once and is removed from the role manager and
            // made stealthed and immune to damage as soon as it initialises.
            if (Vals.Inst._pfbLevelBuffCaster.loaded && _levelBuffCaster == null)
            {
                _levelBuffCaster = GameObject.Instantiate(Vals.Inst._pfbLevelBuffCaster.loaded).GetComponent<Game_Role>();
                _levelBuffCaster._evtInit += () =>
                {
                    GameRolesManager.remove(_levelBuffCaster);
                    _levelBuffCaster.rwStealth = true;
                    _levelBuffCaster.rwIgnoreDamage = true;
                };
            }
            #endregion

            Game_Env.reset();

            // 功能类初始化
            Ui_Battle.Inst.rEvtState.clearEvts();

            exInit();

            CreateMap();

            initPlayer(player);

            initTouchPlane();

            initUiAndOthers();

            // 设置大逃杀的相机
            Game_CamMgr.Inst.rwLookTrans = _player.rTrans;
            Game_CamMgr.Inst.changeCamState("normal", 0.5f, false);
            Game_CamMgr.Inst.battleCamEnd();

            // 设置大逃杀的灯光阴影
            Game_LightMgr luhcMgr = Game_LightMgr.Inst;
            JalmeDex.Game_Level.changeLightFogWeather(_data);
            luhcMgr.rwChaseTrans = _player.rTrans;
            Game_CamMgr.Inst.clearTween();
            // From here kills feed OnMonsterDie and any boss created gets a death hook through
            // OnCreateBoss.
            onCreateBossEvent += OnCreateBoss;
            _monCreator.onMonDieEvent += OnMonsterDie;
            _monCreator.onCreateMonEvent += OnCreateMon;

            // The previous field of view is stored so Exit can restore it after this level forces
            // 40.
            _oldCameraField = UnityEngine.Camera.main.fieldOfView;
            UnityEngine.Camera.main.fieldOfView = 40;
        }

        /// <summary>
        /// Fraction of shield left; 250 of 1000 returns 0.25, which WaitToNextFloor saves as
        /// shieldProgress for the next session.
        /// </summary>
        public float GetNowShieldP()
        {
            return _nowShield / (int)_totalShield;
        }

        public void SetListenProgress(bool value)
        {
            _listenProgress = value;
        }

        /// <summary>
        /// Adds shield directly, without shieldGetMul, clamped to capacity, and refreshes the bar.
        /// </summary>
        public void AddShield(int value)
        {
            _nowShield += value;
            _nowShield = Mathf.Min(_nowShield, (int)_totalShield);
            SCTrialBattleUI.instance.SetShieldProgress((int)_nowShield, (int)_totalShield);
        }

        /// <summary>
        /// Doubles kill shield for continueTime seconds; a second call before the delay ends does
        /// not extend it, since the first delayed call still resets the multiplier to 1.
        /// </summary>
        public void DoubleGetShield(float continueTime)
        {
            shieldGetMul = 2;
            SCTrialBattleUI.instance.ShowDoubleShieldEffect(true);
            this.delayCall(continueTime,()=>{
                shieldGetMul = 1;
                SCTrialBattleUI.instance.ShowDoubleShieldEffect(false);
            });
        }

        private void AddProgressTest()
        {
            AddExtraProgress(UnityEngine.Random.Range(0.5f, 3f));
        }

        /// <summary>
        /// Adds any amount of progress, including values above one floor, and plays the UI effect
        /// only if the battle UI is showing; the floor check runs only while progress is being
        /// listened to.
        /// </summary>
        public void AddExtraProgress(float value)
        {
            _totalProgress += value;
            if (SCTrialBattleUI.IsShowing())
            {
                SCTrialBattleUI.instance.PlayGetProgressEffect(_totalProgress);
            }            
            if (_listenProgress)
            {
                CheckProgressFull();
            }
        }

        /// <summary>
        /// Loads the single trial map from config, opens it and removes its entry door, then places
        /// the player start point and the four towers on it.
        /// </summary>
        public void CreateMap()
        {
            Data_Map _data_map = SingletonConfig<SCTrialConfig>.instance.data.map.loaded.GetComponent<Data_Map>();
            //主体地图生成
            Game_TileMap map = DirectLoadMap(_data_map);
            map.ignoreTeleport = true;
            map.delayLoadOrGen();
            map.rwIsOpen = true;
            if (map.rwEnterBridge != null)
                map.rwEnterBridge.destroyDoor();
            _endMap = map;

            // Start position is taken after the map is generated so it reflects the loaded grids.
            rGogogoPos = getPlayerStartPos();

            CreateTowers();
        }

        /// <summary>
        /// Places one tower in each of the four directions from the map centre, choosing which
        /// config tower goes where from a shuffled index list.
        /// </summary>
        private void CreateTowers()
        {
            Game_TileMap_Grid centerGrid = Season6.S6MapUtil.GetCenterGridPos(_endMap);
            List<int> indexList = new List<int>();
            // Each value 0 to 3 is inserted at a position drawn by Random.Range(0, Count), whose
            // upper bound is exclusive.
            for (int i = 0; i < 4; i++)
            {
                int ind = UnityEngine.Random.Range(0,indexList.Count);
                indexList.Insert(ind,i);
            }
            // The nth call takes indexList[n] because _towers.Count grows by one after each call.
            CreateTower(indexList,centerGrid,new Vector2Int(-1,0));
            CreateTower(indexList,centerGrid,new Vector2Int(1,0));
            CreateTower(indexList,centerGrid,new Vector2Int(0,1));
            CreateTower(indexList,centerGrid,new Vector2Int(0,-1));           
        }

        /// <summary>
        /// Instantiates the config tower with the given index under the map, records that index on
        /// it, and places it at the grid chosen by GetTowerNodeByDir.
        /// </summary>
        private void CreateTower(List<int> indexList, Game_TileMap_Grid centerGrid, Vector2Int dir)
        {
            int towerIndex = indexList[_towers.Count];
            SCTrialTower pfb = SingletonConfig<SCTrialConfig>.instance.towers[towerIndex].loaded.GetComponent<SCTrialTower>();
            Game_TileMap_Grid nodeGrid = this.GetTowerNodeByDir(centerGrid,dir.x,dir.y);
            SCTrialTower towerNode = GameObject.Instantiate(pfb,_endMap.transform);
            towerNode.name = pfb.name;
            towerNode.index = towerIndex;
            towerNode.Init();
            towerNode.onClickEvent = OnTowerClick;
            towerNode.transform.position = nodeGrid.rCenterPos;
            _towers.Add(towerNode);
        }

        private void OnTowerClick(SCTrialTower tower)
        {
        }

        /// <summary>
        /// Walks out from the centre one grid at a time until a grid is missing and returns the
        /// grid two steps before that gap. Example: grids exist at steps 1 to 7 and step 8 is
        /// missing, so step is 8 and the result is at step 6, one inside the last grid. If no gap
        /// is found within 99 steps, step stays 0 and the offset is -2.
        /// </summary>
        private Game_TileMap_Grid GetTowerNodeByDir(Game_TileMap_Grid from,int xStep,int yStep)
        {
            Vector2I p = from.localPos;
            int step = 0;
            for (int i = 1; i < 100; i++)
            {
                if (_endMap.getGrid(p.x + xStep * i, p.y + yStep * i) == null)
                {
                    step = i;
                    break;
                }                
            }
            int realStep = step - 2;
            return _endMap.getGrid(p.x + xStep * realStep, p.y + yStep * realStep);
        }

        private void OnCreateMon(JalmeDex.Game_Role mon, bool isSpecial)
        {
        }

        /// <summary>
        /// Turns off distance-based target search on the player's AI, which initPlayer turned on.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_player != null)
            {
                _player.GetComponent<Game_RoleAi_Player>().searchTargetByDis = false;
            }            
        }

        #region 大逃杀管理函数
        /// <summary>
        /// Uses the given player if it is alive, otherwise builds a new one from the saved skills,
        /// equipment and perks and puts it at the map start. Either way it wires camera, light,
        /// level buffs and revive handling, then repositions summons around the player.
        /// </summary>
        private void initPlayer(Game_Role player=null)
        {
            //如果由外部传入player，使用外部传入的
            if (player != null && player.rIsAlive)
            {
                // A living player passed in keeps its state and position; only the setup after
                // this branch is applied.
                wPlayer = player;
            }
            //否则按照大厅角色创建
            else
            {
                GameObject playerObj = GameObject.Instantiate(Vals.Inst._pfbPlayer.loaded);
                wPlayer = playerObj.GetComponent<Game_Role>();
                _player.initSkills(false);
                _player.initPlayerSkillsSlot();
                _player.setEquips(Game_SaveLoad.rEquips, true);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks(), true);
                Game_ExFunc.refreshEquipNeedExp();
                _player.rTrans.position = this.getPlayerStartPos();
            }            

            // Subscribes on every initPlayer call, so the handler is added once per init.
            Game_Event.onPlayerReviveCallBack+=OnPlayerReviveCallBack;

            
            // 设置大逃杀的相机
            Game_CamMgr.Inst.rwLookTrans = _player.rTrans;
            Game_CamMgr.Inst.changeCamState("normal", 0.5f, false);
            Game_CamMgr.Inst.battleCamEnd();

            // 设置大逃杀的灯光阴影
            Game_LightMgr luhcMgr = Game_LightMgr.Inst;
            JalmeDex.Game_Level.changeLightFogWeather(_data);
            luhcMgr.rwChaseTrans = _player.rTrans;
            Game_CamMgr.Inst.clearTween();

            // Level buffs are applied after the camera and light are set up, to the player chosen
            // above.
            addLevelBuff(_player, true);

            // Exit and OnDestroy turn this back off.
            _player.GetComponent<Game_RoleAi_Player>().searchTargetByDis = true;
            _player.addCell(this);
            this.InitSummon();
        }

        /// <summary>
        /// Applies the light and fog of the current floor's config with a one-second transition;
        /// called after _floor has been incremented.
        /// </summary>
        private void RefreshLightAndFog()
        {
            SCTrialFloorSetDomain floorSet = SingletonConfig<SCTrialConfig>.instance.data.GetFloorSet(_floor);
            Game_LightMgr luhcMgr = Game_LightMgr.Inst;
            luhcMgr.changeLightState(floorSet.light,true,1);
            luhcMgr.changeFog(floorSet.fog,1);
        }

        /// <summary>
        /// Picks a point 3 to 4 units from the player in a random horizontal direction, pulls it
        /// back where the line from the player is blocked, then fits it onto the terrain.
        /// </summary>
        private Vector3 GenerateSummonPosition()
        {
            // 获取角色位置
            Vector3 rolePosition = _player.transform.position;

            // 生成一个单位长度的方向向量
            Vector3 baseDirection = new Vector3(1f, 0f, 0f);

            // 在方向上随机选择一个旋转角度
            Vector3 randomDirection = Quaternion.Euler(new Vector3(0f, UnityEngine.Random.Range(0, 360), 0f)) * baseDirection;

            // 随机生成一个位置
            Vector3 randomPosition = rolePosition + randomDirection * UnityEngine.Random.Range(3f, 4f);

            // 修正位置，使其水平移动
            randomPosition = Game_ExFunc.findLineBlockedPos(rolePosition, randomPosition, 1f);

            // 确保位置在地面上方
            randomPosition = Game_ExFunc.fitOnTerrain(randomPosition);

            return randomPosition;
        }

        /// <summary>
        /// Moves each living summon returned by bufferSummon to its own random position near the
        /// player.
        /// </summary>
        private void InitSummon()
        {
            var summonList = bufferSummon(_player);
            foreach (var summon in summonList)
            {
                if (summon != null && summon.rIsAlive)
                {
                    var position = GenerateSummonPosition();
                    summon.transform.position = position;
                }
            }
        }

        /// <summary>
        /// Hides the standard level buttons, enables touch and starts the trial battle UI at the
        /// current floor and accumulated progress.
        /// </summary>
        private void initUiAndOthers()
        {
            Ui_Battle ui = Ui_Battle.Inst;
            ui.showBtnBoss(false);
            ui.showBtnNextLevel(false);
            ui.showBtRec(false);
            ui.hideDungeonBtn();
            // levelInfo
            ui.showLevelInfo("");

            //TouchScreen
            ui.wCanTouch = true;

            SCTrialBattleUI.instance.Init(_floor);
            SCTrialBattleUI.instance.SetBarProgress(_totalProgress);
            SCTrialBattleUI.instance.ShowAsNormal();
        }

        /// <summary>
        /// Tears the session down. StopAllCoroutines ends DoBattle, ListenShield, DoSpecialMon and
        /// any pending floor change or boss fight together.
        /// </summary>
        public override void Exit()
        {
            Game_Env.reset();
            _monCreator.Stop();
            this.StopAllCoroutines();
            if (_player!=null)
            {
                // The revive buff is deleted so it does not carry out of the trial.
                _player.removeCell(this);
                _player.delBuff("buff_revive");
                _player.GetComponent<Game_RoleAi_Player>().searchTargetByDis = false;
            }            
            if (this.nowActiveTower != null)
            {
                this.nowActiveTower.StopTask();
            }
            _affixController.Exit();
            SCTrialBattleUI.instance.Hide();
            SCTTowerDir.DestroyInNotNull();
            // Restores the field of view saved in init.
            UnityEngine.Camera.main.fieldOfView = _oldCameraField;
        }

        #endregion

        /// <summary>
        /// Reapplies affix buffs to the player and the player's summons, lets the active tower
        /// react, and starts DoWaitPlayWake so the shield does not drain while the player is still
        /// stealthed.
        /// </summary>
        public override void AfterPlayerRevive()
        {
            this.InitPlayerAffixes();
            if (this.nowActiveTower != null)
            {
                this.nowActiveTower.OnPlayerRelive();
            }
            SCTrialBattleUI.instance.Show();
            _player.GetComponent<Game_RoleAi_Player>().searchTargetByDis = true;
            StartCoroutine(DoWaitPlayWake());
        }

        /// <summary>
        /// Holds _waitAfterRevive true each frame while the player is alive and stealthed; it
        /// clears when stealth ends or the player dies or is gone.
        /// </summary>
        IEnumerator DoWaitPlayWake()
        {
            _waitAfterRevive = true;
            while (_player!=null && _player.rIsAlive && _player.rwStealth)
            {
                yield return null;
            }
            _waitAfterRevive = false;
        }

        private void InitPlayerAffixes()
        {
            _affixController.AddPlayerBuffs();
            this.InitFiendBuff();
        }

        /// <summary>
        /// Gives affix buffs to every team-0 role whose rwSummoner is the player, skipping the
        /// player itself.
        /// </summary>
        private void InitFiendBuff()
        {
            HashSet<Game_Role> set = JalmeDex.GameRolesManager.rTeam_0;
            Game_Role player = JalmeDex.Game_Level.rwInst.rPlayer;
            if(player == null)
            {
                return;
            }
            foreach (var monster in set)
            {
                if (monster == player) continue;
                if (monster.rwSummoner != player) continue;
                _affixController.AddFiendBuff(monster);
            }
        }

        /// <summary>
        /// Starts the fight: shows the tower direction UI, sets up affixes for the starting floor,
        /// and runs DoBattle.
        /// </summary>
        public override void BeginBattle()
        {
            SCTTowerDir.instance.Show();
            _affixController.Init(_floor);
            InitPlayerAffixes();
            this.StartCoroutine(DoBattle());
        }

        /// <summary>
        /// Every boss gets a death handler so OnBossDie runs when it dies.
        /// </summary>
        private void OnCreateBoss(Game_Role boss)
        {
            boss.rEvtManager._onDead += delegate (Game_Role caster, Game_RoleSkill skill) {
                this.OnBossDie(boss);
            };
        }

        private void OnBossDie(Game_Role boss)
        {
            StartCoroutine(WaitBossRealDie());
        }

        /// <summary>
        /// Loops each frame until the monster creator reports no monsters, then ends.
        /// </summary>
        IEnumerator WaitBossRealDie()
        {
            while (_monCreator.HasMonster())
            {
                yield return null;
            }
        }
        
        /// <summary>
        /// Ignores deaths after the run is over. Shield gain depends on the kill type: special
        /// monsters use specialMonSet, normal monsters shieldAddPerMon, and anything else
        /// shieldAddPerElite.
        /// </summary>
        private void OnMonsterDie(Game_Role mon, bool isSpecial)
        {
            if (_isOver)
            {
                return;
            }            
            float addShield = 0;
            if(isSpecial)
            {
                addShield = (int)SingletonConfig<SCTrialConfig>.instance.data.specialMonSet.shieldAddPerMon;
            }
            else
            {
                if(mon.rwMonType == MonType.Normal)
                {
                    addShield = (int)SingletonConfig<SCTrialConfig>.instance.data.shieldAddPerMon;
                }
                else
                {
                    addShield = (int)SingletonConfig<SCTrialConfig>.instance.data.shieldAddPerElite;
                }
            }
            // Example: shieldAddPerMon 10 with DoubleGetShield active adds 20, clamped to
            // capacity.
            _nowShield += addShield*shieldGetMul;
            _nowShield = Mathf.Min(_nowShield, (int)_totalShield);

            SCTrialBattleUI.instance.SetShieldProgress((int)_nowShield, (int)_totalShield);
            
            // Progress per kill is the current floor's 1 / monNum, added only while listening.
            if(_listenProgress)
            { 
                _totalProgress += _pPerMon;
                CheckProgressFull();
            }
        }

        /// <summary>
        /// 检查进度是否满了
        /// </summary>
        private void CheckProgressFull()
        {
            //这个判断的原因：修改floor时该变量暂时变为false了
            if (!_listenProgress)
            {
                return;
            }
            // The bar is updated before the canvas check, so progress still shows while affix
            // selection is open.
            SCTrialBattleUI.instance.SetBarProgress(_totalProgress);
            if (SCTFloorAffixSelCanvas.IsShowing())
            {
                return;
            }
            // Floor is full once cumulative progress passes the floors already climbed: began on
            // 5, now on 7, progress 2.4 leaves 0.4, so with monNum 10 six more kills are needed.
            if(_totalProgress - (_floor - _beginFloor) >= 1)
            {
                // Floors ending in 3, 6 or 0, such as 3, 6, 10 and 13, finish with a boss.
                if((_floor%10) == 3 || (_floor%10) == 6 || (_floor%10) == 0)
                {
                    // A boss fight starts only if no boss is alive and the active tower is not
                    // waiting on a KillBosss task; otherwise the floor advances without one.
                    if(this.HasBoss()==false && 
                        (nowActiveTower == null || 
                        (nowActiveTower.waitingFinishTask == false || nowActiveTower.taskType != SCTrialTaskType.KillBosss)))
                    {
                        StartCoroutine(DoBossBattle());  
                    }
                    else
                    {
                        GoToNextFloor();
                    }                           
                }
                else
                {
                    GoToNextFloor();
                }
            }     
        }

        private Game_Role _nowBoss;
        /// <summary>
        /// Keeps the created boss so HasBoss can report whether it is still alive.
        /// </summary>
        public Game_Role CreateOneBoss()
        {
            Game_Role boss = _monCreator.CreateOneBoss(_endMap);
            _nowBoss = boss;
            return boss;
        }

        /// <summary>
        /// 生成boss
        /// </summary>
        /// <returns></returns>
        IEnumerator DoBossBattle()
        {
            // Stops progress from counting during the fight, so kills do not trigger another floor
            // change.
            _listenProgress = false;
            JalmeDex.Ex.fmod_play("bgm",Vals_Audio.Inst["bgm_boss"]);
            Game_Role boss = CreateOneBoss();
            SCTrialBattleUI.instance.ShowAsBoss();
            // Waits each frame until the boss is destroyed or dead.
            while (true)
            {
                if (boss == null || boss.rIsAlive == false)
                {
                    break;
                }
                yield return null;
            }

            JalmeDex.Ex.fmod_stop("bgm");

            // Plays the boss-kill slow motion before the floor advances.
            yield return this.DoSlowTime();

            // Progress listening resumes only when the active tower is not waiting on a KillBosss
            // task; otherwise it stays off until SetListenProgress turns it back on.
            if((nowActiveTower == null || 
                    (nowActiveTower.waitingFinishTask == false || nowActiveTower.taskType != SCTrialTaskType.KillBosss)))
            {
                _listenProgress = true;
                SCTrialBattleUI.instance.ShowAsNormal();
            }            
            GoToNextFloor();
        }

        /// <summary>
        /// Waits one frame, shows the boss-kill UI and starts the time curve, then waits 1.5
        /// seconds less than the kill time so the next steps overlap the end of the effect.
        /// </summary>
        IEnumerator DoSlowTime()
        {
            yield return null;
            Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
            Game_ExFunc.timeCtrl(0,Vals.Inst._killTime,Vals.Inst._curves._killBossTimeCurve);
            yield return new WaitForSeconds(Vals.Inst._killTime - 1.5f);
        }

        public bool HasBoss()
        {
            if(_nowBoss != null && _nowBoss.rIsAlive)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each frame, unless the run is over, drains shield by deltaTime times the reduce speed.
        /// Draining pauses while the player is missing, dead, waiting to revive, still stealthed
        /// after a revive, or while the affix or tower confirmation canvas is open.
        /// </summary>
        IEnumerator ListenShield()
        {
            while (true)
            {
                yield return null;
                if (_isOver)
                {
                    break;
                }
                if (this._player == null || this._player.rIsAlive == false || this._player.rwWaitRevive || SCTFloorAffixSelCanvas.IsShowing() || this._waitAfterRevive || SCTTowerOpenSureCanvas.IsShowing())
                {
                    continue;
                }
                // Example: speed 20 at 60 frames per second takes about 0.33 per frame, so 20 per
                // second.
                _nowShield -= Time.deltaTime * ((int)_shieldReduceSpeed);
                _nowShield = Mathf.Max(0, _nowShield);
                if (_nowShield > 0)
                {
                    SCTrialBattleUI.instance.SetShieldProgress((int)_nowShield, (int)_totalShield);
                }
                else
                {
                    // At zero the run ends: the tower confirmation canvas is closed, revive is
                    // disabled, the player is killed and the kill event is raised with no killer.
                    SCTrialBattleUI.instance.Hide();
                    if (SCTTowerOpenSureCanvas.IsShowing())
                    {
                        SCTTowerOpenSureCanvas.instance.UI_OnCloseBttClick();
                    }
                    _isOver = true;
                    _player.isCanRevive = false;
                    _player.kill(Vector3.up);
                    Game_Event.onRoleKilled(null,_player,0,eDamageType.anyType,null);
                }
            }
        }

        /// <summary>
        /// Spawns a wave of special monsters, then checks once a second and spawns a new wave
        /// whenever none remain; the timer pauses while the player is dead or missing.
        /// </summary>
        IEnumerator DoSpecialMon()
        {
            Game_TileMap map = _loadedMap[0];
            DInt monCount = SingletonConfig<SCTrialConfig>.instance.data.specialMonSet.count;
            bool wait = true;
            void Finish()
            {
                wait = false;
            }
            // Finish is called by the creator when the wave is done, which releases the wait loop
            // below.
            this._monCreator.CreateOneWave(_endMap,(int)monCount,true,Finish);
            while (wait)
            {
                yield return null;
            }
            float waitCheckTime = 1f;
            while (true)
            {
                if (_player == null || _player.rIsAlive == false)
                {
                    yield return null;
                    continue;
                }
                waitCheckTime-=Time.deltaTime;
                if(waitCheckTime <= 0)
                {
                    waitCheckTime = 1;
                    if(!this._monCreator.HasSpecialMonster())
                    {
                        wait = true;   
                        _monCreator.CreateOneWave(_endMap,(int)monCount,true,Finish);
                        while (wait)
                        {
                            yield return null;
                        }           
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Main battle loop. It starts progress listening and the shield and special-monster
        /// coroutines, fills the map to the floor's monMax, then once a second tops up the
        /// difference until the run is over.
        /// </summary>
        IEnumerator DoBattle()
        {
            _listenProgress = true;
            _isOver = false;
            this.StartCoroutine(ListenShield());
            this.StartCoroutine(DoSpecialMon());
            Ui_Battle ui = Ui_Battle.Inst;
            GameObject uiObject = ui.gameObject;
            Ex_GameObject.to(uiObject, true);
            ui.showBtnBoss(false);
            ui.showBtnNextLevel(false);
            ui.showBtRec(false);
            ui.hideDungeonBtn();

            // levelInfo
            ui.showLevelInfo("");

            // Touch Screen
            ui.wCanTouch = true;
            int maxMon = _data._lockMapMonNum;
            Game_TileMap map = _loadedMap[0];

            bool wait = true;
            void Finish()
            {
                wait = false;
            }

            // The first wave is awaited through the Finish callback before the top-up loop starts.
            this._monCreator.CreateOneWave(_endMap,_floorSet.monMax,false,Finish);
            while (wait)
            {
                yield return null;
            }

            float waitCheckTime = 1f;
            while (true)
            {
                if (_isOver)
                {
                    yield break;
                }
                if (_player == null || _player.rIsAlive == false)
                {
                    yield return null;
                    continue;
                }
                // rGogogoPos follows the player every frame while the player is alive.
                rGogogoPos = _player.transform.position;                
                waitCheckTime-=Time.deltaTime;
                if(waitCheckTime <= 0)
                {
                    waitCheckTime = 1;
                    // _floorSet is read each time, so a new floor's monMax applies at once; with
                    // monMax 12 and 9 alive, 3 are spawned.
                    int needMonCount = _floorSet.monMax - this._monCreator.GetMonsterCount();
                    if(needMonCount > 0)
                    {
                        _monCreator.CreateOneWave(_endMap,needMonCount,false);
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Only one floor change runs at a time; the handle is cleared by WaitToNextFloor when it
        /// ends or gives up.
        /// </summary>
        private void GoToNextFloor()
        {
            if(_waitToNextFloorCo == null)
            {
                _waitToNextFloorCo = StartCoroutine(WaitToNextFloor());
            }
        }

        private Coroutine _waitToNextFloorCo = null;

        private float _oldCameraField;

        /// <summary>
        /// Waits until the tower confirmation canvas closes, then gives up if the player is dead or
        /// waiting to revive. Otherwise it moves to the next floor, refreshes floor data, light,
        /// fog and UI, saves progress, may activate a new tower, and raises onGoToNewFloorEvent.
        /// </summary>
        IEnumerator WaitToNextFloor()
        {
            while (SCTTowerOpenSureCanvas.IsShowing())
            {
                yield return null;                
            }
            Game_Role player = GameRolesManager.rwPlayer;
            // Clearing the handle lets a later CheckProgressFull start the floor change again.
            if (player == null || player.rIsAlive == false || player.rwWaitRevive)
            {
                _waitToNextFloorCo = null;
                yield break;
            }
            int preFloor = _floor;  
            _floor ++;
            SCTrialBHandler.instance.OnGoToNextFloor(_floor);
            _floorSet = SingletonConfig<SCTrialConfig>.instance.data.GetFloorSet(_floor);
            _pPerMon = 1.0f / _floorSet.monNum;
            _monCreator.OnRefreshFloor(_floor);
            RefreshLightAndFog();
            SCTrialBattleUI.instance.OnGoToNextFloor(_floor);
            // Saves the shield fraction so the next session can restart from it through exData
            // "shieldP".
            SCompet.SCData.Data.trialData.shieldProgress = GetNowShieldP();

            // After a boss floor, memory is freed over several frames and the affix selection
            // canvas is shown; saving waits until an affix is picked.
            if((preFloor%10) == 3 || (preFloor%10) == 6 || (preFloor%10) == 0)
            {
                // 释放资源
                Glb.gcCollect(true);
                yield return null;
                Ex_GameObject.gc();
                yield return null;
                Resources.UnloadUnusedAssets();
                yield return null;

                player.clearFreeze();
                SCTrialBattleUI.instance.OnShowAffixSelCanvas();
                SCTFloorAffixSelCanvas.instance.Show(preFloor,(index)=>{
                    SCTrialDao.FinishFloor(preFloor);
                    // Pads the list with -1 up to the new floor count, then stores the choice at
                    // _floor - 1. Moving from floor 3 to 4 with two entries pads to four and
                    // writes index 3.
                    while(SCompet.SCData.Data.trialData.affixes.Count < _floor)
                    {
                        SCompet.SCData.Data.trialData.affixes.Add(-1);
                    }
                    SCompet.SCData.Data.trialData.affixes[_floor-1] = index;
                    Game_SaveLoad.save();
                    SCompet.SCBattleManager.instance.SaveRank();
                    _affixController.OnGotoNextFloor(_floor);
                    SCTrialBattleUI.instance.RefreshAffixesShow();
                    SCTrialBattleUI.instance.OnSelectAffix();
                });               
            }
            else
            {
                SCTrialDao.FinishFloor(preFloor);
                Game_SaveLoad.save();
                SCompet.SCBattleManager.instance.SaveRank();
                _affixController.OnGotoNextFloor(_floor);
            }
            
            // Towers activate from towerActiveBeginFloor onward every towerActiveFloorStep floors:
            // begin 5 and step 3 give floors 5, 8 and 11, unless the active tower is still waiting
            // to finish its task.
            if(_floor >= (int)SingletonConfig<SCTrialConfig>.instance.affixSet.towerActiveBeginFloor)
            {
                if(((DInt)_floor - SingletonConfig<SCTrialConfig>.instance.affixSet.towerActiveBeginFloor) % (int)SingletonConfig<SCTrialConfig>.instance.affixSet.towerActiveFloorStep == 0)
                {
                    if(this.nowActiveTower == null || !this.nowActiveTower.waitingFinishTask)
                    {
                        this.RandTower();
                    }
                }
            }
            // The handle is cleared before an affix choice is made, but CheckProgressFull returns
            // early while that canvas is open, so no second floor change starts meanwhile.
            _waitToNextFloorCo = null;
            if(onGoToNewFloorEvent != null)
            {
                onGoToNewFloorEvent(_floor);
            }
        }

        /// <summary>
        /// Picks one of the four towers at random, activates it and deactivates the current one.
        /// </summary>
        private void RandTower()
        {
            int ind = UnityEngine.Random.Range(0,4);
            // If the pick equals the current tower it moves to the next index, wrapping 3 to 0, so
            // the same tower is never chosen twice in a row.
            if (this.nowActiveTower != null && ind == this._towers.IndexOf(this.nowActiveTower))
            {
                ind ++;
                ind %= 4;
            }
            if(this.nowActiveTower != null)
            {
                this.nowActiveTower.Active(false);
            }
            this.nowActiveTower = this._towers[ind];
            this.nowActiveTower.Active(true);
        }

    }
}
