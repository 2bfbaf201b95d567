/*
 * Runs a Season 4 battle through an S4NormalBattle component that it adds to its own object.
 * EnterBattle resolves the map point and picks a random ghost from the area's ghost skill. It then
 * gathers tower, debuff, shop and affix buffs into four target lists with stack counts, and starts
 * a coroutine that hands control to S4NormalBattle and resets time scale, UI and camera. The Add
 * methods apply those lists to a role, and AddGhostSkill puts the ghost skill that drives elite
 * spawning on the player. Exit, or a level load outside a switch, ends the battle, and ClearBuffs
 * strips player buffs and every skill keyed with the skill prefix.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season2;
using Season3;
using JalmeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Ex = JalmeDex.Ex;

namespace Season4
{
    /// <summary>
    /// A singleton through ASingleton, so the static members first check InstanceIsNull before they
    /// read the instance.
    /// </summary>
    public class S4BattleManager : ASingleton<S4BattleManager>
    {
        /// <summary>
        /// Added in Awake. Battle state, useTime and the switching flag are all read from it.
        /// </summary>
        private S4NormalBattle _normalBattle;

        /// <summary>
        /// Prefix for the keys of skills set by AddSkillOrBuff. ClearBuffs finds and removes those
        /// skills by this prefix.
        /// </summary>
        private const string SKILL_KEY_PRE = "s4_skill_";
        /// <summary>
        /// Name substrings that sort gathered buff prefabs into the monster, ghost and ally lists
        /// in EnterBattle. A name that matches none of them goes to the player list.
        /// </summary>
        private const string MON_BUFF = "s4mon";
        private const string GHOST_BUFF = "s4ghost";
        private const string FRIEND_BUFF = "s4ally";


        /// <summary>
        /// Static, so IsPlayerDead works without an instance. It is set by the revive callback and
        /// cleared only at the start of each EnterBattle.
        /// </summary>
        private static bool _playerDead = false;

        private GameObject _ghostSkillPre;
        private GameObject _ghostPre;
        /// <summary>
        /// Random index into the area ghost skill's _ghostEnemys array, chosen in EnterBattle and
        /// later passed to SetGhostEnemy in AddGhostSkill.
        /// </summary>
        private int _ghostIndex;
        private Data_Level_MonCfg _ghostMonCfg;

        public GameObject ghostSkillPre
        {
            get
            {
                return _ghostSkillPre;
            }
        }

        public List<GameObject> elitePreList
        {
            get
            {
                return _elitPreList;
            }
        }

        public GameObject ghostPre
        {
            get
            {
                return _ghostPre;
            }
        }

        public Data_Level_MonCfg ghostMonCfg
        {
            get
            {
                return _ghostMonCfg;
            }
        }

        public S4NormalBattle normalBattle
        {
            get
            {
                return _normalBattle;
            }
        }

        public int areaIndex
        {
            get
            {
                return _areaIndex;
            }
        }

        /// <summary>
        /// Set by EnterBattle. A value above 1 makes IsInMulBattle true, and a value above 0 makes
        /// ExitSpace clear the endless multiple award.
        /// </summary>
        public int battleCount { get; private set; }
        /// <summary>
        /// Renames the object and adds S4NormalBattle to it; the two handlers subscribed here are
        /// removed again in OnDestroy.
        /// </summary>
        private void Awake()
        {
            this.gameObject.name = "S4BattleManager";
            _normalBattle = this.gameObject.AddComponent<S4NormalBattle>();

            Game_Event.onPlayerReviveCallBack += onPlayerReviveCallBack;
            Game_Level.onBeforeLoadLevelEvent += OnBeforeLoadLevel;
        }

        private int _gpIndex;
        private int _areaIndex;
        private int _pIndex;
        public float useTime
        {
            get
            {
                return _normalBattle.useTime;
            }
        }

        public bool IsBattleing()
        {
            return _normalBattle.state == BattleState.Battle;
        }

        /// <summary>
        /// A level load ends the battle, except while S4NormalBattle reports that it is switching,
        /// so the battle survives loads made during a switch.
        /// </summary>
        void OnBeforeLoadLevel(Data_Level lvData)
        {
            if (IsSwithing)
                return;

            Exit();
        }

        private void OnDestroy()
        {
            Game_Level.onBeforeLoadLevelEvent -= OnBeforeLoadLevel;
            Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;
        }

        /// <summary>
        /// Ends any running battle before the canvas is shown.
        /// </summary>
        public static void ShowS4Canvas()
        {
            S4BattleManager.Exit();
            S4NormalBattle.ShowS4Canvas();
        }

        //玩家自行退出
        public void ManualExit()
        {
            _normalBattle.ManualExit();
        }

        /// <summary>
        /// Only a false value sets the flag. A true value never clears it; only EnterBattle does.
        /// </summary>
        private void onPlayerReviveCallBack(bool value)
        {
            if (!value)
            {
                _playerDead = true;
            }
        }


        /// <summary>
        /// Does nothing when no instance exists, so it can be called from anywhere without creating
        /// the singleton.
        /// </summary>
        public static void Exit()
        {
            if (!ASingleton<S4BattleManager>.InstanceIsNull())
            {
                ASingleton<S4BattleManager>.instance.ExitSpace();
            }
        }

        public static bool IsInMulBattle()
        {
            // The short-circuit && reads instance only when IsInRunning is true, so an instance
            // already exists at that point.
            if (S4BattleManager.IsInRunning && S4BattleManager.instance.battleCount > 1)
                return true;
            return false;
        }

        public static bool IsInRunning
        {
            get
            {
                // True only when the level's special event proxy is this manager's own
                // S4NormalBattle.
                if (!ASingleton<S4BattleManager>.InstanceIsNull() && Game_Level.SpecialEventProxy == S4BattleManager.instance._normalBattle)
                    return true;
                return false;
            }
        }

        public static bool IsSwithing
        {
            get
            {
                if (!ASingleton<S4BattleManager>.InstanceIsNull() && S4BattleManager.instance._normalBattle.IsSwithing())
                    return true;
                return false;
            }
        }

        public static bool IsPlayerDead()
        {
            return _playerDead;
        }

        public void CreateBossWave(int count)
        {
            _normalBattle.CreateBossWave(count);
        }

        /// <summary>
        /// Exits S4NormalBattle and, if EnterBattle ran with a positive battle count, clears the
        /// endless multiple award that it also cleared on entry.
        /// </summary>
        private void ExitSpace()
        {
            if (_normalBattle != null)
            {
                _normalBattle.ExitBattle();
            }

            if (battleCount > 0)
            {
                Game_SaveLoad.ClearEndlessMultipleAward();
            }
        }
        /// <summary>
        /// Buff prefabs for each target, rebuilt by every EnterBattle from the sources collected
        /// there.
        /// </summary>
        private List<GameObject> _playerBuffs = new List<GameObject>();
        private List<GameObject> _friendBuffs = new List<GameObject>();
        private List<GameObject> _monBuffs = new List<GameObject>();
        private List<GameObject> _ghostBuffs = new List<GameObject>();

        /// <summary>
        /// Stack count for each prefab, summed over all its sources. AddSkillOrBuff reads it as the
        /// buff multiplier.
        /// </summary>
        private Dictionary<GameObject, int> _buffCountMap = new Dictionary<GameObject, int>();

        /// <summary>
        /// Finds or adds the S4MonsterCreator component on this object on first use and caches it.
        /// </summary>
        public S4MonsterCreator monCreator
        {
            get
            {
                if (_monCreator == null)
                {
                    _monCreator = this.gameObject.GetComponent<S4MonsterCreator>();
                    if (_monCreator == null)
                    {
                        _monCreator = this.gameObject.AddComponent<S4MonsterCreator>();
                    }
                }
                return _monCreator;
            }
        }

        private S4MonsterCreator _monCreator;
        public void EnterBattle(int gpIndex, GameObject screenEffect, int battleCount)
        {
            _gpIndex = gpIndex;
            this.battleCount = battleCount;
            Game_SaveLoad.ClearEndlessMultipleAward();

            int pIndex = 0, areaIndex = 0;
            // Splits the global point index into the area index and the in-area point index, which
            // the config and save-data lookups below use.
            MapData.ChangeGlobalToLocal(gpIndex, out pIndex, out areaIndex);
            _areaIndex = areaIndex;
            _pIndex = pIndex;

            // ghostSkills is indexed per area. Its loaded prefab must carry
            // Game_RoleSkillEvt_S4_SumEnemy, whose ghost list supplies this battle's ghost prefab
            // and config.
            var refBuff = SingletonConfig<Season4BattleConfig>.instance.ghostSkills[areaIndex];
            _ghostSkillPre = refBuff.loaded;

            var skillEvt = _ghostSkillPre.GetComponent<Game_RoleSkillEvt_S4_SumEnemy>();

            // The integer Random.Range excludes its upper bound, so with 3 ghost enemies the index
            // is 0, 1 or 2.
            _ghostIndex = UnityEngine.Random.Range(0, skillEvt._ghostEnemys.Length);

            _ghostPre = skillEvt._ghostEnemys[_ghostIndex]._monCfg._monRef.loaded;

            _ghostMonCfg = skillEvt._ghostEnemys[_ghostIndex]._monCfg;

            _playerDead = false;
            AddAllLightAndFogStates();
            // Lists and counts are cleared so that buffs from an earlier battle don't carry over.
            _monBuffs.Clear();
            _ghostBuffs.Clear();
            _playerBuffs.Clear();
            _friendBuffs.Clear();

            _buffCountMap.Clear();
            // GetAllBuff returns distinct keys, so here each prefab starts with its own count; the
            // additive branch matters when the affix below adds to an existing entry.
            foreach (var buff in GetAllBuff(areaIndex, pIndex))
            {
                GameObject buffObj = buff.Key;
                if (_buffCountMap.ContainsKey(buffObj))
                {
                    _buffCountMap[buffObj] = _buffCountMap[buffObj] + buff.Value;
                }
                else
                {
                    _buffCountMap[buffObj] = buff.Value;
                }
                // The first matching substring wins. A prefab named "s4ghost_atk" goes to the
                // ghost list, and a name with none of the three goes to the player list.
                if (buffObj.name.Contains(MON_BUFF))
                {
                    _monBuffs.Add(buffObj);
                }
                else if (buffObj.name.Contains(GHOST_BUFF))
                {
                    _ghostBuffs.Add(buffObj);
                }
                else if (buffObj.name.Contains(FRIEND_BUFF))
                {
                    _friendBuffs.Add(buffObj);
                }
                else
                {
                    _playerBuffs.Add(buffObj);
                }
            }


            // The area's affix can add one more buff, with its count added to any count already
            // gathered. For example, a tower buff at 1 plus an affix count of 2 gives 3.
            var curArea = Season4Data.Data.global.mapData.areas[areaIndex];
            var affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(curArea.affix);
            if (affix != null)
            {
                AffixBuffType buffType;
                int cnt = 0;
                var fBuffObj = affix.GetBattleBuff(areaIndex, pIndex, out buffType, out cnt);
                if (fBuffObj != null && cnt > 0)
                {
                    if (_buffCountMap.ContainsKey(fBuffObj))
                    {
                        _buffCountMap[fBuffObj] = _buffCountMap[fBuffObj] + cnt;
                    }
                    else
                    {
                        _buffCountMap[fBuffObj] = cnt;
                    }
                    // Unlike tower buffs, affix buffs are sorted by the returned AffixBuffType,
                    // not by their name.
                    switch (buffType)
                    {
                        case AffixBuffType.Mon:
                            _monBuffs.Add(fBuffObj);
                            break;
                        case AffixBuffType.Ghost:
                            _ghostBuffs.Add(fBuffObj);
                            break;
                        case AffixBuffType.Friend:
                            _friendBuffs.Add(fBuffObj);
                            break;
                        case AffixBuffType.Player:
                            _playerBuffs.Add(fBuffObj);
                            break;
                    }
                }
            }


            if (Game_Level.rwInst.rPlayer)
            {
                // Allows the player to revive within this battle.
                Game_Level.rwInst.rPlayer.isCanRevive = true;
            }

            // The rest runs as a coroutine because it waits one frame and later waits to destroy
            // the screen effect.
            StartCoroutine(DoEnterBattle(gpIndex, screenEffect));
        }

        IEnumerator DoEnterBattle(int gpIndex, GameObject screenEffect)
        {
            // Parented to the main camera so the effect moves with the view while roles are freed
            // and S4NormalBattle enters the battle.
            screenEffect.transform.SetParent(Camera.main.transform);
            ComBattleUtil.FreeRoles();
            ComBattleUtil.EnableBattle(false);
            _normalBattle.EnterBattle(gpIndex);

            Season4Canvas.DestroyIfNotNull();

            // Unity time, DOTween time and bgm volume are set back to normal, and the loot time
            // cost is resumed.
            Time.timeScale = 1f;
            DOTween.timeScale = 1f;
            Ex.fmod_volume("bgm", 1f);

            Game_GlbRtData._gStopLootTimeCost = false;

            if (Glb<Ui_Battle>.hasInst)
            {
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                Glb<Ui_Battle>.Inst.slowUpdate();
            }
            Ui_GameMode.onDestroy();

            // Waits one frame before touching the camera and the event-state UI.
            yield return null;

            var cam = Glb<Game_CamMgr>.Inst;

            if (cam != null)
            {
                cam.setCull(true);
                cam.enabled = true;
            }

            Ui_Battle_evtState stateUi = Glb<Ui_Battle_evtState>.Inst;
            if (stateUi != null)
            {
                stateUi.clearEvts();
            }


            // The screen effect lives 5 seconds. The null check covers an effect already destroyed
            // in the meantime, since Unity compares destroyed objects equal to null.
            yield return new WaitForSeconds(5f);
            if (screenEffect != null)
                GameObject.Destroy(screenEffect);
        }

        public static void AddAllLightAndFogStates()
        {
        }

        /// <summary>
        /// Starts the fog and light transitions together over crossTime, waits that long, then
        /// calls onFinish.
        /// </summary>
        public IEnumerator SwitchEnvironment(EnvironmentSetting envSet, System.Action onFinish = null)
        {
            var lightMgr = Glb<Game_LightMgr>.Inst;
            lightMgr.ChangeFogState(envSet.fog, envSet.fog._tag, envSet.crossTime);
            lightMgr.ChangeLightState(envSet.light, envSet.light._tag, true, envSet.crossTime);
            yield return new WaitForSeconds(envSet.crossTime);
            onFinish?.Invoke();
        }

        /// <summary>
        /// Points the camera from this object to the player and switches its state; unlike
        /// RestoreCamState, it expects a player to exist.
        /// </summary>
        public void SetCameraState(string stateTag, float time)
        {
            Game_Role player = Game_Level.rwInst.rPlayer;
            Glb<Game_CamMgr>.Inst.SetLookTrans(this.transform, player.transform);
            Glb<Game_CamMgr>.Inst.changeCamState(stateTag, time);
        }

        /// <summary>
        /// Does nothing without a player, and unlocks the camera state after switching. A time of
        /// -1 is passed to changeCamState as given.
        /// </summary>
        public void RestoreCamState(string oldCamTag, float time = -1)
        {
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                Glb<Game_CamMgr>.Inst.SetLookTrans(this.transform, player.transform);
                Glb<Game_CamMgr>.Inst.changeCamState(oldCamTag, time);
                Glb<Game_CamMgr>.Inst.UnLockState();
            }
        }

        /// <summary>
        /// Places the temple on the grid chosen by GetCageGridPos, fitted to the terrain. map and
        /// dataLevel are set before Init is called.
        /// </summary>
        public S4Temple CreateTempleAtRoom(Game_TileMap map, Data_Level dataLevel)
        {
            var grid = GetCageGridPos(map);
            S4Temple temple = GameObject.Instantiate(SingletonConfig<Season4BattleConfig>.instance.temple, map.transform);
            Vector3 pos = Game_ExFunc.fitOnTerrain(grid.rCenterPos);
            temple.transform.position = pos;

            temple.map = map;
            temple.dataLevel = dataLevel;
            temple.Init();
            return temple;
        }

        /// <summary>
        /// Draws up to 100 random ground grids, skipping any that hold a Game_Role or are listed in
        /// _posList. After 100 tries it returns the last grid drawn, even if occupied; the draw
        /// before the loop is always replaced on the first pass.
        /// </summary>
        private Game_TileMap_Grid RandGetGridPos(Game_TileMap map)
        {
            var grid = map.randGetGroundGrid();
            int count = 0;
            while (true)
            {
                ++count;
                if (count > 100)
                {
                    break;
                }

                grid = map.randGetGroundGrid();
                if (grid.rwObj != null && grid.rwObj is Game_Role)
                {
                    continue;
                }
                CommonCode.Vector2I pos = grid.getGlbPos();
                Vector2Int pos2 = new Vector2Int(pos.x, pos.y);
                if (!_posList.Contains(pos2))
                {
                    break;
                }
            }
            return grid;
        }


        private List<Vector2Int> _posList = new List<Vector2Int>();

        /// <summary>
        /// Prefers the map center, found by integer division: a 31 by 20 map gives grid (15, 10). A
        /// missing, blocked or role-occupied center falls back to a random grid.
        /// </summary>
        private Game_TileMap_Grid GetCageGridPos(Game_TileMap map)
        {
            CommonCode.Vector2I tarWh = map.rData._wh;

            Vector2Int pos = new Vector2Int(tarWh.x / 2, tarWh.y / 2);
            Game_TileMap_Grid grid = map.getGrid(pos.x, pos.y);
            if (grid == null || Ex.isBlocked(grid) || (grid.rwObj != null && grid.rwObj is Game_Role))
            {
                _posList.Clear();
                grid = RandGetGridPos(map);
            }

            return grid;
        }

        private List<string> _tempList = new List<string>();

        /// <summary>
        /// Prefabs with Game_RoleBuff are added as buffs with buffMul as the multiplier, after
        /// deleting any buff of the same name. Other prefabs become a passive or special skill
        /// keyed SKILL_KEY_PRE plus the name; the key is set to null first, then set again.
        /// </summary>
        MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj, int buffMul)
        {
            if (buffObj.GetComponent<Game_RoleBuff>() != null)
            {
                role.delBuff(buffObj.name);
                return role.addBuff(buffObj, role, null, 0, 0, true, false, buffMul,false,null);
            }
            else
            {
                string buffName = buffObj.name;
                string buffKey = SKILL_KEY_PRE + buffName;
                role.SetPassiveOrSPSkill(buffKey, null, null);
                return role.SetPassiveOrSPSkill(buffKey, buffName, null);
            }
        }

        /// <summary>
        /// The multiplier is the count that EnterBattle stored in _buffCountMap for this prefab.
        /// </summary>
        MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj)
        {
            int buffMul = 1;
            _buffCountMap.TryGetValue(buffObj, out buffMul);
            return AddSkillOrBuff(role, buffObj, buffMul);
        }

        /// <summary>
        /// Removes both forms, since the name alone doesn't show whether it was added as a buff or
        /// as a skill.
        /// </summary>
        void RemoveSkillOrBuff(Game_Role role, string skillName)
        {
            role.delBuff(skillName);
            string buffKey = SKILL_KEY_PRE + skillName;
            role.SetPassiveOrSPSkill(buffKey, null, null);
        }


        /// <summary>
        /// Each Add method applies its whole list and then asks the role once to refresh its
        /// properties, after all buffs are in.
        /// </summary>
        public void AddFiendBuff(Game_Role role)
        {
            foreach (var buff in _friendBuffs)
            {
                AddSkillOrBuff(role, buff);
            }

            role.DelayRefeshProperty();
        }

        public void AddMonBuff(Game_Role mon)
        {
            foreach (var buff in _monBuffs)
            {
                AddSkillOrBuff(mon, buff);
            }

            mon.DelayRefeshProperty();
        }

        public void AddGhostBuff(Game_Role ghost)
        {
            foreach (var buff in _ghostBuffs)
            {
                AddSkillOrBuff(ghost, buff);
            }
            ghost.DelayRefeshProperty();
        }

        public void AddPlayerBuffs()
        {
            // Player buffs are skipped when there is no player.
            var player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                foreach (var buff in _playerBuffs)
                {
                    AddSkillOrBuff(player, buff);
                }
                player.DelayRefeshProperty();
            }
        }


        /// <summary>
        /// 获取所有Buff与Debuff
        /// </summary>
        /// <returns></returns>
        private Dictionary<GameObject, int> GetAllBuff(int areaIndex, int pIndex)
        {
            // Collects from three sources into one map. Each indexer write replaces an earlier
            // value, so a prefab supplied by two towers keeps the last count rather than a sum.
            Dictionary<GameObject, int> buffList = new Dictionary<GameObject, int>();
            var mapData = Season4Data.Data.global.mapData;
            foreach (var curArea in mapData.areas)
            {
                foreach (var p in curArea.points)
                {
                    // Only occupied buff towers count, and they count in every area. If their area
                    // passes IsValidMolizy the count is 2 instead of 1.
                    if (p.towerType == TowerType.Buff && p.status == MapPointStatus.Occupied)
                    {
                        int gpIndex = MapData.GetGlobalPosIndex(p.index, curArea.areaIndex);
                        var towerRef = (SingletonConfig<Season4Config>.instance).GetTowerBuffRef(gpIndex);
                        if (towerRef != null)
                        {
                            var buff2 = towerRef.loaded;
                            if (buff2 != null)
                            {
                                if (Season4Data.Data.IsValidMolizy(curArea.areaIndex))
                                    buffList[buff2] = 2;
                                else
                                    buffList[buff2] = 1;
                            }
                        }
                    }
                }
            }


            // The battle point is either a found debuff tower itself or lies in range of a found
            // one in the current area. In both cases that tower's debuff is added with count 1.
            var owner = mapData.GetPos(_gpIndex);
            //诅咒涂鸦
            if (owner.towerType == TowerType.Debuff)
            {
                if (owner.status == MapPointStatus.Found)
                {
                    var towerRef = (SingletonConfig<Season4Config>.instance).GetTowerDeBuffRef(_gpIndex);
                    if (towerRef != null)
                    {
                        var buff = towerRef.loaded;
                        if (buff != null)
                        {
                            buffList[buff] = 1;
                        }
                    }
                }
            }
            else
            {
                //诅咒涂鸦范围
                if (owner.InDebuffRange())
                {
                    if (mapData.areas[areaIndex].points[owner.debuffPoint].status == MapPointStatus.Found)
                    {
                        int gpIndex = MapData.GetGlobalPosIndex(owner.debuffPoint, areaIndex);
                        var towerRef = (SingletonConfig<Season4Config>.instance).GetTowerDeBuffRef(gpIndex);
                        if (towerRef != null)
                        {
                            var buff = towerRef.loaded;
                            if (buff != null)
                            {
                                buffList[buff] = 1;
                            }
                        }
                    }
                }
            }


            //增价药剂
            long newSearverTime = Game_SaveLoad.rTimeOnServer;
            // A shop buff counts while its parsed expiry ticks exceed the server time. An
            // exception on one entry is caught, so the remaining entries are still read.
            foreach (S4SelfBuffEntity shopBuff in Season4Data.Data.self.buffs)
            {
                try
                {
                    if (DateUtil.ParseDateTimeOrZero(shopBuff.expiredTime).Ticks > newSearverTime)
                    {
                        var towerRef = (SingletonConfig<Season4Config>.instance).GetShopBuffRef(shopBuff.index);
                        if (towerRef != null)
                        {
                            var buff = towerRef.loaded;
                            if (buff != null)
                            {
                                buffList[buff] = 1;
                            }
                        }
                    }
                }
                catch { }
            }
            return buffList;
        }


        /// <summary>
        /// Refilled by DoTriggerGhostSkill from the ghost skill's elitePreList and exposed through
        /// elitePreList.
        /// </summary>
        private List<GameObject> _elitPreList = new List<GameObject>();


        /// <summary>
        /// Set by AddGhostSkill and cleared by RemoveGhostSkill. While it is null, the trigger,
        /// elite and clear methods do nothing except call onFinish.
        /// </summary>
        Game_RoleSkillEvt_S4_SumEnemy _ghostSkill;

        /// <summary>
        /// Returns the last entry of the ghost skill's elite list, or null when there is no ghost
        /// skill or no elite.
        /// </summary>
        public GameObject GetOneElite()
        {
            if (_ghostSkill != null)
            {
                var script = _ghostSkill.GetComponent<Game_RoleSkillEvt_S4_SumEnemy>();
                if (script.eliteList.Count > 0)
                {
                    return script.eliteList[script.eliteList.Count - 1].gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// onFinish runs at once without a ghost skill; otherwise it runs after the boss-battle
        /// coroutine ends.
        /// </summary>
        public void TriggerGhostSkill(System.Action onFinish = null)
        {
            if (_ghostSkill != null)
            {
                StartCoroutine(DoTriggerGhostSkill(onFinish));
            }
            else
            {
                onFinish?.Invoke();
            }
        }

        IEnumerator DoTriggerGhostSkill(System.Action onFinish)
        {
            // Cleared first so that the list holds only this trigger's elites.
            _elitPreList.Clear();
            if (_ghostSkill != null)
            {
                var script = _ghostSkill.GetComponent<Game_RoleSkillEvt_S4_SumEnemy>();
                yield return script.coEnterBossBattle();
                _elitPreList.AddRange(script.elitePreList);
            }
            onFinish?.Invoke();
        }

        public void OnCreateTempleMon(Game_Role mon, int templeId)
        {
        }

        /// <summary>
        /// Adds the area's ghost skill prefab to the player and sets its elite count. The base
        /// comes from the point type, minus the buff's minusCount, doubled if the buff's area
        /// passes IsValidMolizy; for example, base 5 with minusCount 1 in such an area gives 3.
        /// </summary>
        public void AddGhostSkill()
        {
            Game_Role role = Game_Level.rwInst.rPlayer;
            if (role != null)
            {
                var mapData = Season4Data.Data.global.mapData.GetPos(_gpIndex);

                var skill = (Game_RoleSkill)AddSkillOrBuff(role, _ghostSkillPre);
                _ghostSkill = skill.GetComponent<Game_RoleSkillEvt_S4_SumEnemy>();
                int eliteCount = SingletonConfig<Season4Config>.instance.data.GetEliteCount(mapData.type);

                int areaIndex;
                var buff = Season4Data.Data.GetBuffAdd<S4DownGenGhostRateBuff>(false, out areaIndex);
                if (buff != null)
                {
                    if (Season4Data.Data.IsValidMolizy(areaIndex))
                    {
                        eliteCount -= buff.minusCount * 2;
                    }
                    else
                    {
                        eliteCount -= buff.minusCount;
                    }
                }

                _ghostSkill.elitCount = eliteCount;
                _ghostSkill.SetGhostEnemy(_ghostIndex);
                role.DelayRefeshProperty();
            }
        }

        public void ClearGhostElite()
        {
            if(_ghostSkill != null)
            {
                _ghostSkill.clearEliteRole();
            }
        }

        public void RemoveGhostSkill()
        {
            // Needs both a player and a ghost skill. The field is cleared so later calls do
            // nothing.
            Game_Role role = Game_Level.rwInst.rPlayer;
            if (role != null && _ghostSkill != null)
            {
                RemoveSkillOrBuff(role, _ghostSkill.name);
                _ghostSkill = null;
            }
        }

        /// <summary>
        /// 这里必须等一下Buff的Awake方法被调用后才行
        /// </summary>
        public void ClearBuffs()
        {
            // Elites are cleared first. Then player-list buffs are deleted by name, and every
            // special or passive skill whose key starts with SKILL_KEY_PRE is reset, which
            // includes the ghost skill.
            ClearGhostElite();
            if (Game_Level.rwInst != null)
            {
                var role = Game_Level.rwInst.rPlayer;
                if (role != null)
                {


                    foreach (var buff in _playerBuffs)
                    {
                        if (buff != null)
                        {
                            role.delBuff(buff.name);
                        }
                    }


                    // Matching keys are copied to _tempList before being set to null, so the
                    // dictionary is not changed while it is being enumerated.
                    _tempList.Clear();
                    if (role.rRtSpSkills != null)
                    {
                        foreach (var skillKey in role.rRtSpSkills.Keys)
                        {
                            if (skillKey.StartsWith(SKILL_KEY_PRE))
                            {
                                _tempList.Add(skillKey);
                            }
                        }
                        foreach (var skillKey in _tempList)
                        {
                            role.setSpSkill(skillKey, null, null);
                        }
                        _tempList.Clear();
                    }

                    if (role.rRtPassiveSkills != null)
                    {
                        foreach (var skillKey in role.rRtPassiveSkills.Keys)
                        {
                            if (skillKey.StartsWith(SKILL_KEY_PRE))
                            {
                                _tempList.Add(skillKey);
                            }
                        }
                        foreach (var skillKey in _tempList)
                        {
                            role.setPassiveSkill(skillKey, null, null);
                        }
                        _tempList.Clear();
                    }

                    role.DelayRefeshProperty();
                }
            }
        }
    }
}
