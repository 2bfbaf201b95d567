/*
 * Runs one floor of an endless-mode level. init reads the floor from exData, sets up a monster
 * creator and a map creator on this GameObject, and restores saved kill progress when the run
 * resumes at the starting floor; BeginBattle then starts the DoBattle coroutine. DoBattle spawns
 * monster waves map by map until the floor's monster total has been created and cleared, then
 * either opens a boss map or moves to the next floor. Monster deaths advance the progress bar and
 * roll money drops, and a boss death waits for every monster to clear, pays the boss drop and
 * records the floor. Exit keeps the current progress unless the player is dead and unhooks the
 * shared callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace SCompet
{
    public class Game_Level_SC_Endless : ASCGame_Level
    {
        private SCMonsterCreator _monCreator;
        private SCEndlessMapCreator _mapCreator;
        
        /// <summary>
        /// Monster total for this floor, taken from _data._monNum; progress is kills divided by
        /// this value.
        /// </summary>
        private int _totalMonCount;
        /// <summary>
        /// Counted only while _listenProgressBar is true, and seeded from saved progress when
        /// resuming at the starting floor.
        /// </summary>
        private int _nowKillMonCount;
        /// <summary>
        /// Counts monsters requested by waves rather than monsters that actually appeared; DoBattle
        /// compares it with _totalMonCount to decide when spawning ends.
        /// </summary>
        private int _hasCreateMonCount;

        private int _floor;

        /// <summary>
        /// Turned on when DoBattle starts and off once the wave phase ends, so deaths during the
        /// boss phase no longer move the bar or roll normal drops.
        /// </summary>
        private bool _listenProgressBar;
        private float _nowProgress;

        /// <summary>
        /// Recorded when the boss dies and used as the origin for the shop and the flying money.
        /// </summary>
        private Vector3 _bossDiePos;
        /// <summary>
        /// Overwritten only when a positive boss drop is rolled; otherwise it keeps its current
        /// value, which starts at zero.
        /// </summary>
        private int _bossDropCount;
        
        /// <summary>
        /// Factory that expects a GameObject at index 0 of msg, returns null when there is none,
        /// and otherwise renames it and attaches this level component.
        /// </summary>
        static IProduct create(object[] msg)
        {
            var go = Ex.getVal<GameObject>(msg, 0, null);

            if (go == null)
                return null;

            go.name = "Game_Level_SC_Trial";

            return go.AddComponent<Game_Level_SC_Endless>();
        }

        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            _data = data;
            _isInfinite = isInfinite;

            _mode = mode;
            _exData = exData;

            // exData must be non-null and hold a boxed int under "floor"; a missing key gives
            // null, and the unboxing cast then throws.
            _floor = (int)exData["floor"];

            _bossEnterNoCheckRoomCount = false;

            // Reuses an existing creator component when there is one, so initialising the same
            // object again does not stack duplicate components.
            _monCreator = GetComponent<SCMonsterCreator>();
            if (_monCreator == null)
                _monCreator = gameObject.AddComponent<SCMonsterCreator>();

            _monCreator.hideFlags = HideFlags.HideInInspector;
            _monCreator.Init(data);

            // The buff caster is created only when its prefab is loaded and none exists yet; its
            // init callback takes it out of GameRolesManager and makes it stealthy and immune to
            // damage.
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

            Game_Env.reset();

            Glb<Ui_Battle>.Inst.rEvtState.clearEvts();
            exInit();

            ASingleton<SCAffixController>.instance.InitEndlessFloor(_floor);
            
            _mapCreator = GetComponent<SCEndlessMapCreator>();
            if (_mapCreator == null)
                _mapCreator = gameObject.AddComponent<SCEndlessMapCreator>();

            // The callback is assigned before Init, so any map Init creates is already routed to
            // OnCreateNewMap and the affix controller.
            _mapCreator.onCreateNewMapEvent = OnCreateNewMap;
            _mapCreator.hideFlags = HideFlags.HideInInspector;
            _mapCreator.Init(this);

            initPlayer(player);
            initTouchPlane();
            initUiAndOthers();

            // Static hook that points at this instance; Exit clears it, and OnDestroy clears it
            // only while it still points here.
            Game_Level.afterBossLevelChangeProxy = AfterBossLvChangeProxy;

            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("normal", 0.5f);
            Glb<Game_CamMgr>.Inst.battleCamEnd();

            var lightMgr = Glb<Game_LightMgr>.Inst;
            Game_Level.changeLightFogWeather(_data, "normal", "normal", "normal");
            lightMgr.rwChaseTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.clearTween();

            onCreateBossEvent += OnCreateBoss;
            _monCreator.onMonDieEvent += OnMonsterDie;
            _monCreator.onCreateMonEvent += OnCreateMon;

            _totalMonCount = _data._monNum;
            _nowKillMonCount = 0;
            _nowProgress = 0f;
            _hasCreateMonCount = 0;

            // Resume at the starting floor: with a total of 40 and lastProgress 0.25, kills and
            // created counts both start at 10, so DoBattle spawns only the remaining 30.
            var modeData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            if (_floor == SCEndlessBHandler.beginFloor)
            {
                _nowProgress = modeData.lastProgress;
                _nowKillMonCount = (int)(_totalMonCount * _nowProgress);
                _hasCreateMonCount = _nowKillMonCount;

                // A saved progress of 1 on a floor without a boss would end the floor at once, so
                // the counts go back to zero and the floor replays.
                if (_hasCreateMonCount >= _totalMonCount && !HasBoss())
                {
                    _nowProgress = 0f;
                    _nowKillMonCount = 0;
                    _hasCreateMonCount = 0;
                }
            }
            else
            {
                // On any later floor the saved progress is discarded and written to disk straight
                // away.
                modeData.lastProgress = 0f;
                Game_SaveLoad.save();
            }
            
            AComCanvas<SCEndlessBattleUI>.instance.SetBarProgress(_nowProgress, true);

            // Removing before adding keeps a second init from subscribing the handler twice.
            Vals.onGetMonSkillsEvent -= OnGetMonsterSkills;
            Vals.onGetMonSkillsEvent += OnGetMonsterSkills;
        }

        /// <summary>
        /// Filters, in place, the skill lists handed out for Elite and Strengthen monsters,
        /// dropping every skill whose loaded prefab name appears in the configured exclusion list;
        /// null lists, null references and unloaded prefabs are left alone.
        /// </summary>
        private void OnGetMonsterSkills(MonType type, List<RefGameObject>[] skillsArray)
        {
            if (skillsArray == null)
                return;

            if (type != MonType.Elite && type != MonType.Strengthen)
                return;
            
            foreach (var skills in skillsArray)
            {
                if(skills == null)
                    continue;

                // Walking backwards lets RemoveAt delete an entry without skipping the one that
                // slides into its place.
                for (int i = skills.Count - 1; i >= 0; i--)
                {
                    var refGo = skills[i];

                    if(refGo == null)
                        continue;

                    if(refGo.loaded == null)
                        continue;

                    var skillName = refGo.loaded.name;
                    var isExcluded = false;
                    foreach (var excludeSkill in SingletonConfig<SCEndlessConfig>.instance.data._excludeEliteSkills)
                    {
                        if (excludeSkill == skillName)
                        {
                            isExcluded = true;
                            break;
                        }
                    }

                    if (isExcluded)
                    {
                        skills.RemoveAt(i);
                    }
                }
            }
        }

        private void OnCreateMon(Game_Role mon)
        {
            ASingleton<SCAffixController>.instance.AddMonBuff(mon);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Delegate equality compares target and method, so a fresh delegate built from this
            // instance's method matches only when the proxy still belongs to this level; a proxy
            // set by another level is kept.
            if (Game_Level.afterBossLevelChangeProxy == new System.Action<Data_Level>(AfterBossLvChangeProxy))
            {
                Game_Level.afterBossLevelChangeProxy = null;
            }
            
            Vals.onGetMonSkillsEvent -= OnGetMonsterSkills;
        }

        /// <summary>
        /// On Normal difficulty at or past the configured max floor, it skips the shop and finishes
        /// the run; otherwise the shop opens at the boss death position and continues with
        /// GoToNextFloor when closed.
        /// </summary>
        private void AfterBossLvChangeProxy(Data_Level data)
        {
            if (SCBattleManager.difficultyMode == SCDifficultyMode.Normal &&
                _floor >= SingletonConfig<SCEndlessConfig>.instance.data._normal._maxFloor)
            {
                GoToNextFloor();
            }
            else
            {
                AComCanvas<SCEShopCanvas>.instance.Show(_bossDiePos, GoToNextFloor);
            }
        }

        void initPlayer(Game_Role player = null)
        {
            // A living player carried over from the previous floor is reused as is; only a missing
            // or dead player is rebuilt from the prefab with skills, equipment, perks and a start
            // position.
            if (player != null && player.rIsAlive)
            {
                wPlayer = player;
            }
            else
            {
                var go = GameObject.Instantiate(Vals.Inst._pfbPlayer.loaded);
                wPlayer = go.GetComponent<Game_Role>();
                
                _player.initSkills(false);
                _player.initPlayerSkillsSlot();
                _player.setEquips(Game_SaveLoad.rEquips);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks());
                Game_ExFunc.refreshEquipNeedExp();
                
                _player.rTrans.position = getPlayerStartPos();
            }

            Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;

            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("normal", 0.5f);
            Glb<Game_CamMgr>.Inst.battleCamEnd();

            var lightMgr = Glb<Game_LightMgr>.Inst;
            Game_Level.changeLightFogWeather(_data, "normal", "normal", "normal");
            lightMgr.rwChaseTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.clearTween();

            addLevelBuff(_player);
            // Registers this level with the player; Exit removes it again.
            _player.addCell(this);

            InitSummon();
        }

        /// <summary>
        /// Picks a random horizontal direction and a distance of 3 to 4 units from the player,
        /// pulls the point back with findLineBlockedPos, then fits it onto the terrain.
        /// </summary>
        private Vector3 GenerateSummonPosition()
        {
            var playerPos = _player.transform.position;
    
            Vector3 direction = new Vector3(1f, 0, 0);
    
            // The integer overload of Random.Range returns 0 to 359 degrees around the vertical
            // axis.
            Vector3 rotation = Quaternion.Euler(new Vector3(0, UnityEngine.Random.Range(0, 360), 0)) * direction;
            
            Vector3 dropPos = playerPos + rotation * UnityEngine.Random.Range(3f, 4f);
            dropPos = Game_ExFunc.findLineBlockedPos(playerPos, dropPos);

            return Game_ExFunc.fitOnTerrain(dropPos);
        }

        private void InitSummon()
        {
            // Each living buffered summon is moved to its own random spot near the player; null or
            // dead entries stay where they are.
            var summons = Game_Level.bufferSummon(_player);
            foreach (var summon in summons)
            {
                if(summon == null || !summon.rIsAlive)
                    continue;

                var nowPos = GenerateSummonPosition();
                summon.transform.position = nowPos;
            }
        }

        void initUiAndOthers()
        {
            var ui = Glb<Ui_Battle>.Inst;
            ui.showBtnBoss(false);
            ui.showBtnNextLevel(false);
            ui.showBtRec(false);
            ui.hideDungeonBtn();
            ui.showLevelInfo("");

            ui.wCanTouch = true;

            // Sets the endless battle UI to this floor and snaps the bar to the progress computed
            // in init.
            AComCanvas<SCEndlessBattleUI>.instance.Init(_floor);
            AComCanvas<SCEndlessBattleUI>.instance.SetBarProgress(_nowProgress, true);
        }

        private void OnCreateNewMap(Game_TileMap map)
        {
            ASingleton<SCAffixController>.instance.OnCreateMap(map);
        }

        public override void Exit()
        {
            Vals.onGetMonSkillsEvent -= OnGetMonsterSkills;
            
            // Progress is stored only while the player lives, and init reads it back when the run
            // resumes at the starting floor; Exit itself does not call Game_SaveLoad.save.
            var modeData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            if (!SCBattleManager.IsPlayerDead())
            {
                modeData.lastProgress = _nowProgress;
            }

            Game_Env.reset();

            _monCreator.Stop();
            
            ASingleton<SCAffixController>.instance.ClearPlayerBuffs();
            ASingleton<SCAffixController>.instance.Exit();
            
            // Stops DoBattle, WaitBossRealDie and DoShowRandAffix, so no wave, boss drop or affix
            // popup runs after exit.
            StopAllCoroutines();

            if (_player != null)
            {
                _player.removeCell(this);
                _player.delBuff("buff_revive");
            }

            Game_Level.afterBossLevelChangeProxy = null;
            
            AComCanvas<SCEndlessBattleUI>.instance.Hide();
        }

        /// <summary>
        /// Puts the player affixes back on after a revive and shows the endless UI again.
        /// </summary>
        public override void AfterPlayerRevive()
        {
            InitPlayerAffixes();
            AComCanvas<SCEndlessBattleUI>.instance.Show();
        }

        private void InitPlayerAffixes()
        {
            ASingleton<SCAffixController>.instance.AddPlayerBuffs();
            ASingleton<SCAffixController>.instance.InitFiendBuff();
            AComCanvas<SCEndlessBattleUI>.instance.RefreshAffixShows();
        }

        public override void BeginBattle()
        {
            var modeData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);

            InitPlayerAffixes();
            StartCoroutine(DoBattle());

            // The affix popup shows on every floor except the starting one, and on floor 1 only
            // when no progress was saved; resuming at floor 5 shows none, while a fresh floor 1
            // with progress 0 shows it.
            if (_floor != SCEndlessBHandler.beginFloor || (_floor == 1 && modeData.lastProgress <= 0f))
            {
                StartCoroutine(DoShowRandAffix());
            }
        }

        IEnumerator DoShowRandAffix()
        {
            // Waits one frame, then skips the popup if the player is missing or dead.
            yield return null;
            
            if(rPlayer == null || !rPlayer.rIsAlive)
                yield break;

            ShowRandAffix();
        }

        private void ShowRandAffix()
        {
            var modeData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            // floorAffixes is indexed by floor minus one, so floor 1 reads entry 0; floors past
            // the list, banned affixes and indices with no matching affix show nothing.
            if (_floor - 1 < modeData.floorAffixes.Count)
            {
                int affixIndex = modeData.floorAffixes[_floor - 1];

                if (!SingletonConfig<SCEndlessConfig>.instance.affixBan.IsBan(affixIndex, SCBattleManager.difficultyMode))
                {
                    var affixSet =
                        SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager
                            .difficultyMode);

                    var affixEntity = affixSet.FindAffixByGlobalIndex(affixIndex);
                    if (affixEntity != null)
                    {
                        var des = affixEntity.GetDes().local();
                        var panel = SCEAffixPop.CreatePop();
                        panel.Show(des);

                        SCAffixPopEffect.Create(rPlayer.transform.position).Show();
                    }
                }
            }
        }

        private void OnCreateBoss(Game_Role boss)
        {
            // Only the boss gets this death hook, and it is the one path into OnBossDie.
            boss.rEvtManager._onDead += (caster, skill) =>
            {
                OnBossDie(boss);
            };
            
            // The boss receives the normal monster buffs as well as the boss-only ones.
            ASingleton<SCAffixController>.instance.AddMonBuff(boss);
            ASingleton<SCAffixController>.instance.AddBossBuff(boss);
        }

        private void OnBossDie(Game_Role boss)
        {
            _bossDiePos = boss.transform.position;
            
            StartCoroutine(WaitBossRealDie());
        }

        IEnumerator WaitBossRealDie()
        {
            // Polls each frame until the creator reports no monsters left, so the boss drop and
            // floor completion come only after the field is clear.
            while (_monCreator.HasMonster())
            {
                yield return null;
            }
            
            DropBossMoney();
        }

        void DropBossMoney()
        {
            int dropCount = 0;
            // Normal config by default, switched to the Hard set on Hard difficulty.
            var dropMoneySet = SingletonConfig<SCEndlessConfig>.instance.data._normal._dropMoneySet;
            if (SCBattleManager.difficultyMode == SCDifficultyMode.Hard)
            {
                dropMoneySet = SingletonConfig<SCEndlessConfig>.instance.data._hard._dropMoneySet;
            }

            var bossSet = dropMoneySet._boss;

            if (Random.Range(0f, 1f) < bossSet.rCurDropRate)
            {
                // The integer Random.Range excludes its upper bound, so the +1 makes _valueRange.y
                // reachable.
                dropCount = Random.Range(bossSet._valueRange.x, bossSet._valueRange.y + 1);
            }

            if (dropCount > 0)
            {
                //奖励加成
                dropCount = Mathf.RoundToInt(dropCount * (1f + ASingleton<SCAffixController>.instance.moneyDropAddRate + ASingleton<SCAffixController>.instance.bossMoneyDropAddRate));
                _bossDropCount = dropCount;
            }
            
            // Pays the money, marks the floor done and resets battle progress to zero before
            // saving, so a later resume does not return to this boss.
            SCEndlessDao.AddMoney(SCBattleManager.difficultyMode, _bossDropCount);
            SCEndlessDao.FinishFloor(_floor, SCBattleManager.difficultyMode);
            SCEndlessDao.SetBattleProgress(SCBattleManager.difficultyMode, 0f);
            Game_SaveLoad.save();
            ASingleton<SCBattleManager>.instance.SaveRank();
            
            AComCanvas<SCEShopCanvas>.instance.ShowFlyMoney(_bossDiePos, _bossDropCount);
        }

        /// <summary>
        /// Advances progress for every counted death, then rolls a money drop from the normal or
        /// elite table by monster type.
        /// </summary>
        void OnMonsterDie(Game_Role mon)
        {
            if(!_listenProgressBar)
                return;

            _nowKillMonCount++;
            // With a total of 40, the tenth kill gives 0.25; the cap at 1 covers kills beyond the
            // total, for example when the last wave overshoots it.
            float progress = _nowKillMonCount / (_totalMonCount + 0f);
            progress = Mathf.Min(1f, progress);
            
            _nowProgress = progress;
            AComCanvas<SCEndlessBattleUI>.instance.SetBarProgress(progress, false);

            // A null monster still counts toward progress but gets no drop.
            if (mon == null)
                return;

            var dropMoneySet = SingletonConfig<SCEndlessConfig>.instance.data._normal._dropMoneySet;
            if (SCBattleManager.difficultyMode == SCDifficultyMode.Hard)
            {
                dropMoneySet = SingletonConfig<SCEndlessConfig>.instance.data._hard._dropMoneySet;
            }

            int dropCount = 0;
            
            // Every type other than Normal uses the elite table.
            if (mon.rwMonType == MonType.Normal)
            {
                var normalSet = dropMoneySet._normal;
                if (Random.Range(0f, 1f) < normalSet.rCurDropRate)
                {
                    dropCount = Random.Range(normalSet._valueRange.x, normalSet._valueRange.y + 1);
                }
            }
            else
            {
                var eliteSet = dropMoneySet._elite;
                if (Random.Range(0f, 1f) < eliteSet.rCurDropRate)
                {
                    dropCount = Random.Range(eliteSet._valueRange.x, eliteSet._valueRange.y + 1);
                }
            }

            if (dropCount > 0)
            {
                //奖励加成
                dropCount = Mathf.RoundToInt(dropCount * (1f + ASingleton<SCAffixController>.instance.moneyDropAddRate));
                
                SCEndlessDao.AddMoney(SCBattleManager.difficultyMode, dropCount);
                // Battle progress is written along with the money only when something dropped;
                // deaths without a drop leave the stored progress unchanged.
                SCEndlessDao.SetBattleProgress(SCBattleManager.difficultyMode, _nowProgress);

                // At most five coins fly per drop, while the full amount is credited; a drop of 12
                // flies 5 coins and adds 12.
                int flyMoneyCount = Mathf.Min(5, dropCount);

                var root = AComCanvas<SCEndlessBattleUI>.instance.transform as RectTransform;
                var parent = AComCanvas<SCEndlessBattleUI>.instance.moneyIcon.transform as RectTransform;
                
                for (int i = 0; i < flyMoneyCount; i++)
                {
                    AMonoPool<SCMoneyFlyEffectPool, SCMoneyFlyEffect>.instance.CreateEffect().Fly(mon.transform.position, root, parent, () => 
                    {
                        // The UI may be gone by the time a coin lands, so the collect effect plays
                        // only when an instance exists.
                        if(!AComCanvas<SCEndlessBattleUI>.IsNullInstance())
                            AComCanvas<SCEndlessBattleUI>.instance.PlayCollectEffect();
                    });
                }
                
                AComCanvas<SCEndlessBattleUI>.instance.RefreshMoney();
            }
        }

        /// <summary>
        /// True when the level data carries a boss reference.
        /// </summary>
        public bool HasBoss()
        {
            return _data._rBoss.isNotNull();
        }
        
        private List<int> _tempIndexList = new List<int>();

        /// <summary>
        /// Loops each frame through four states: wait while the player is missing or dead, wait
        /// while monsters are alive, spawn a wave while the created count is below the total, or
        /// finish the floor. Waves start on the second entry of _loadedMap.
        /// </summary>
        private IEnumerator DoBattle()
        {
            var ui = Glb<Ui_Battle>.Inst;

            ui.gameObject.to(true);
            ui.showBtnBoss(false);
            ui.showBtnNextLevel(false);
            ui.showBtRec(false);
            ui.hideDungeonBtn();
            ui.showLevelInfo("");

            ui.wCanTouch = true;

            AComCanvas<SCEndlessBattleUI>.instance.Init(_floor);
            AComCanvas<SCEndlessBattleUI>.instance.SetBarProgress(_nowProgress, true);

            _listenProgressBar = true;

            //生成怪物周期

            int monNumPerMap = _data._lockMapMonNum;

            var nowMonMap = _loadedMap[1];
            Game_TileMap bossMap = null;

            while (true)
            {
                if (_player == null || !_player.rIsAlive)
                {
                    yield return null;
                }
                else if (_monCreator.HasMonster())
                {
                    yield return null;
                }
                else if (_hasCreateMonCount < _totalMonCount)
                {
                    //生成怪物波次
                    if (!nowMonMap.rwIsOpen)
                    {
                        yield return null;
                        continue;
                    }
                    
                    // Wave size is _lockMapMonNum when positive, otherwise the map's own count,
                    // and at least 1; with a lock of 0 and a map count of 8, the wave has 8
                    // monsters.
                    int waveCount = monNumPerMap;
                    if (waveCount <= 0)
                        waveCount = nowMonMap.rData.getMonNum();

                    if (waveCount < 1)
                        waveCount = 1;

                    _monCreator.CreateOneWave(nowMonMap, waveCount);

                    // Adds the requested size, so the last wave can overshoot: 36 created plus a
                    // wave of 8 gives 44 against a total of 40.
                    _hasCreateMonCount += waveCount;

                    yield return null;

                    // Spawning and map handling wait until this wave is fully cleared.
                    while (true)
                    {
                        if (!_monCreator.HasMonster())
                            break;
                        yield return null;
                    }

                    // Once the last wave is out on a boss floor, the boss map is built now;
                    // otherwise a new map is created only if another wave would still leave
                    // monsters to spawn.
                    if (_hasCreateMonCount >= _totalMonCount && HasBoss())
                    {
                        bossMap = _mapCreator.CreateBossMap();
                    }
                    else
                    {
                        int nextMonCount = monNumPerMap;
                        int nowClearMapIndex = _loadedMap.IndexOf(nowMonMap);

                        if (nowClearMapIndex + 1 < _loadedMap.Count)
                        {
                            var nextMap = _loadedMap[nowClearMapIndex + 1];
                            if (nextMonCount <= 0)
                                nextMonCount = nextMap.rData.getMonNum();

                            if (nextMonCount < 1)
                                nextMonCount = 1;
                        }

                        // With a total of 40 and a next wave of 8: 24 created gives 32 < 40, so a
                        // map is created; 32 created gives 40, so none is created.
                        if (nextMonCount + _hasCreateMonCount < _totalMonCount)
                        {
                            _mapCreator.CreateNewMap();
                        }
                    }

                    int indexForMonMap = _loadedMap.IndexOf(nowMonMap);
                    // Moves to the next loaded map, opens it, loads it and removes its entry door;
                    // with no next map, the following wave spawns on the same map again.
                    if (indexForMonMap + 1 < _loadedMap.Count)
                    {
                        nowMonMap = _loadedMap[indexForMonMap + 1];
                        nowMonMap.rwIsOpen = true;
                        nowMonMap.delayLoadOrGen();
                        if (nowMonMap.rwEnterBridge != null)
                            nowMonMap.rwEnterBridge.destroyDoor();
                    }

                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    if (HasBoss())
                    {
                        _listenProgressBar = false;

                        // The map built after the last wave is reused; it is built here only when
                        // that step did not run, for example when resuming with every monster
                        // already created.
                        if (bossMap == null)
                        {
                            bossMap = _mapCreator.CreateBossMap();
                        }

                        var modeData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
                        // A saved progress of 1 makes a later resume at this floor skip straight
                        // to the boss phase.
                        if (modeData.lastProgress != 1f)
                        {
                            modeData.lastProgress = 1f;
                            Game_SaveLoad.save();
                        }

                        setBossMap(bossMap);
                        AComCanvas<SCEndlessBattleUI>.instance.ShowAsBoss();
                    }
                    else
                    {
                        _listenProgressBar = false;
                        GoToNextFloor();
                    }
                
                    yield break;
                }
                
                yield return null;
            }
        }

        /// <summary>
        /// Records the floor and rank, then either ends a Normal run at its max floor or loads
        /// floor + 1.
        /// </summary>
        private void GoToNextFloor()
        {
            SCEndlessDao.FinishFloor(_floor, SCBattleManager.difficultyMode);
            ASingleton<SCBattleManager>.instance.SaveRank();

            if (SCBattleManager.difficultyMode == SCDifficultyMode.Normal &&
                _floor >= SingletonConfig<SCEndlessConfig>.instance.data._normal._maxFloor)
            {
                AComCanvas<SCNormalEndlessOverCanvas>.instance.Show(OnJumpMenu);
            }
            else
            {
                SCEndlessBHandler.instance.GoToNextEndlessFloor(_floor + 1);
            }
            
            return;

            // Runs when the end canvas is dismissed: hides the shop, clears the run data for this
            // difficulty and exits the battle.
            void OnJumpMenu()
            {
                SCEShopCanvas.HideIfNotNull();
                var modeData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
                modeData.ClearForFinish();
                ASingleton<SCBattleManager>.instance.Exit();
            }
        }
    }
}
