/*
 * Runs the floor box feature across a level's lifecycle from a lazily created singleton that
 * persists across scene loads and subscribes to static level, map and battle UI events in Awake.
 * Before each level loads, it decides whether boxes are active and which floor config applies;
 * after each map is built, it may spawn a box tower and tracks it until the tower reports back.
 * The box counts held are turned into stacked buffs or skill levels on the player and team,
 * reduced when the player takes enough damage, and cleared when the challenge is quit or counts
 * are reset. At level end, the buffs are stripped and a reward screen is shown when boxes are
 * held.
 */
using CommonCode;
using Season2;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SBox
{
    /// <summary>
    /// 生产地图的监听， 可以插入东西
    /// </summary>
    public class SBoxMapGenLisenter : MonoBehaviour
    {
        protected static SBoxMapGenLisenter _instance;

        /// <summary>
        /// Guards Init so that only the first call touches the instance.
        /// </summary>
        private static bool _inited;

        /// <summary>
        /// Counts the maps handled by DoAfterCreaterMap in this level; it is reset in
        /// OnBeforeLoadLevel, so the first map of each level is always skipped.
        /// </summary>
        private int _hasGenRoomCount = 0;
        /// <summary>
        /// Damage accumulated since the last box was lost, compared in OnPlayerGetHurt against a
        /// fraction of max HP.
        /// </summary>
        private float _hasGetDamge = 0;


        public static SBoxMapGenLisenter instance
        {
            get
            {
                // Created on first access on a hidden object that DontDestroyOnLoad keeps across
                // scene loads, so the handlers attached in Awake stay attached for the session.
                if (_instance == null)
                {
                    var go = new GameObject("SBoxMapGenLisenter");
                    go.hideFlags = HideFlags.HideInHierarchy;
                    GameObject.DontDestroyOnLoad(go);
                    _instance = go.AddComponent<SBoxMapGenLisenter>();
                }
                return _instance;
            }
        }

        public static void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            // Reading the property is what creates the object and runs Awake.
            var obj = instance;
        }

        /// 是否掷骰子的关卡
        public bool isRightLevel { get; private set; }
        public int floor { get; private set; }
        public SBoxFloorConfigData floorData { get; private set; }

        /// <summary>
        /// Extra spawn chance added to the floor's boxRate; it is non-zero only on endless levels,
        /// where it comes from saved event-mode data.
        /// </summary>
        private float _boxRateAdd = 0f;    //宝箱的几率增加

        /// <summary>
        /// These handlers are attached once and stay attached for as long as the object exists.
        /// </summary>
        private void Awake()
        {
            // 生成地图后
            Game_TileMap.onDelayLoadOrGenMapEvent += this.OnLoadOrGenMap;
            // 加载关卡 在创建之后
            Game_Level.onBeforeLoadLevelEvent += this.OnBeforeLoadLevel;
            // 加载关卡
            Game_Level.onAfterLoadLevelEvent += this.OnAfterLoadLevel;


            // 七日挑战提前退出
            Ui_Battle.onQuitEndlessEvent += this.OnQuitEndless;


            // 通关关卡
            Game_Level.onLevelOverEvent += this.OnLevelOver;

            Game_Level.onAddLevelBuffEvent += this.OnAddLevelBuff;
        }


        /// <summary>
        /// 提前退出七日挑战
        /// </summary>
        void OnQuitEndless()
        {
            // Counts are cleared before RefreshBoxBuffs, so buff stacks are reapplied from the
            // counts as they stand after the clear.
            SBoxDao.ClearBox();
            SBoxBattleUI.HideIfNotNull();

            RefreshBoxBuffs();
        }

        /// 清空宝箱buff
        private void ClearPlayerBuffs()
        {
            var player = Game_Level.rwInst.rPlayer;
            if (player != null && player.rIsAlive)
            {
                // Floors up to 200 use the small buff set and higher floors use the big set; each
                // of the first three entries is passed with multiplier 0, which makes
                // AddSkillOrBuff remove the buff or reset the skill.
                if (floor <= 200)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (i >= SBoxResConfig.instance.smallBuffs.Length)
                        {
                            break;
                        }
                        SBoxBuffSetDomain buffDomain = SBoxResConfig.instance.smallBuffs[i];
                        if (buffDomain.buffRef.loaded != null)
                        {
                            AddSkillOrBuff(player, buffDomain.buffRef.loaded, 0);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (i >= SBoxResConfig.instance.bigBuffs.Length)
                        {
                            break;
                        }
                        SBoxBuffSetDomain buffDomain = SBoxResConfig.instance.bigBuffs[i];
                        if (buffDomain.buffRef.loaded != null)
                        {
                            AddSkillOrBuff(player, buffDomain.buffRef.loaded, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Buffs are stripped before the reward decision, and onFinish is invoked on every path so
        /// the level flow can continue; when the reward canvas is shown, onFinish is deferred to
        /// that canvas's callback.
        /// </summary>
        void OnLevelOver(Action onFinish)
        {
            ClearPlayerBuffs();

            if (floor > 200)
            {
                // Above floor 200, the reward screen appears only on floors divisible by 10 (e.g.
                // 210, but not 215); at or below 200, it appears at the end of any active floor
                // where boxes are held.
                if (this.isRightLevel && floor % 10 == 0 && SBoxData.Data.GetBoxTotalCount() > 0)
                {
                    Debug.Log("展示宝箱");
                    SBoxRewardCanvas.instance.Show(floor, () =>
                    {
                        // Buffs are stripped again once the reward screen closes.
                        ClearPlayerBuffs();
                        onFinish?.Invoke();
                    });
                }
                else
                {
                    onFinish?.Invoke();
                }
            }
            else
            {
                if (this.isRightLevel && SBoxData.Data.GetBoxTotalCount() > 0)
                {
                    Debug.Log("展示宝箱");
                    SBoxRewardCanvas.instance.Show(floor, () =>
                    {
                        ClearPlayerBuffs();
                        onFinish?.Invoke();
                    });
                }
                else
                {
                    onFinish?.Invoke();
                }
            }
        }


        void OnBeforeLoadLevel(Data_Level lvData)
        {
            SBoxBattleUI.HideIfNotNull();

            // Per-level state is reset first, so a level that fails the checks below ends with
            // isRightLevel false and floor 0.
            _hasGenRoomCount = 0;
            _nowBoxTowers.Clear();
            isRightLevel = false;
            floor = 0;
            // 正常的关卡
            if (Check.isEndlessLevel(lvData._id) || Check.isCommonLevel(lvData._id))
            {
                // Both kinds of level have numeric ids that serve as the floor number.
                int lv = int.Parse(lvData._id);
                bool isCanActive = true;
                // 如果是打普通关卡
                if (Check.isCommonLevel(lvData._id))
                {
                    // A common level is active only at rwReachLevel + 1 or beyond; with
                    // rwReachLevel 120, level 120 is inactive and level 121 is active.
                    if (Game_SaveLoad.rwReachLevel + 1 > lv)
                    {
                        isCanActive = false;
                    }
                }
                if (isCanActive)
                {
                    isRightLevel = true;
                    floor = lv;
                    floorData = SingletonConfig<SBoxConfig>.instance.data.GetFloor(lv);
                    // A missing floor entry turns the feature off for this level, which keeps the
                    // later code that reads floorData behind the isRightLevel check.
                    if (floorData == null)
                    {
                        Debug.Log("未找到楼层宝箱配置:" + lv);
                        isRightLevel = false;
                    }

                    // Counts are cleared on every common level, but on endless levels only on
                    // floors ending in 1 (e.g. 201, 211), so boxes carry across a run of ten
                    // endless floors.
                    if (!Check.isEndlessLevel(lvData._id) || floor % 10 == 1)
                    {
                        // 如果是七日无尽，则10层只区清宝箱
                        SBoxDao.ClearBox();
                    }


                    _boxRateAdd = 0;
                    if (Check.isEndlessLevel(lvData._id))
                    {
                        _boxRateAdd = Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.FloorChest);
                    }
                }
                else
                {
                    SBoxDao.ClearBox();
                }
            }
            // 其他地方
            else
            {
                SBoxDao.ClearBox();
            }
        }


        #region 生成关卡
        void OnLoadOrGenMap(Game_TileMap map)
        {
            // Deferred through a coroutine so the spawn logic runs one frame after the map event.
            this.StartCoroutine(this.AfterCreaterMap(map));
        }

        IEnumerator AfterCreaterMap(Game_TileMap map)
        {
            yield return null;
            DoAfterCreaterMap(map);
        }

        /// 生成关卡（在地图生成之后）
        void DoAfterCreaterMap(Game_TileMap map)
        {
            if (map == null) return;
            if (!this.isRightLevel) return;
            // The counter rises only for active levels with a map, and the first map of each level
            // never gets a tower.
            if ((++_hasGenRoomCount) < 2) return;
            // A map that already holds a room event is skipped; a placed tower marks its own map
            // at the end of this method.
            if (map.isHaveRoomEvent.isNotNull()) return;
            // 盟军秘宝不生
            if (_hasGenRoomCount == 2)
            {
                // On the second map only, no tower is placed when the battle event state lists
                // this event key.
                var evt = Glb<Ui_Battle_evtState>.Inst;
                if (evt != null)
                {
                    string evtKey = "event_s3_foot";
                    if (evt.evtKeys.Contains(evtKey))
                        return;
                }
            }
            // 已经有特殊事件了
            if (Game_Level.SpecialEventProxy != null && !(Game_Level.SpecialEventProxy is SBoxTower))
            {
                return;
            }
            // No tower is placed once no monsters remain in the level.
            if ((Game_Level.rwInst == null) || (Game_Level.rwInst.levelMonLeft <= 0))
            {
                return;
            }

            //七日任务宝箱数量过多
            if (SBoxData.Data.GetBoxTotalCount() + _nowBoxTowers.Count >= floorData.boxMaxCount)
            {
                // The cap counts boxes already held plus towers spawned but not yet resolved; e.g.
                // with boxMaxCount 3, 2 held and 1 pending, spawning stops.
                return;
            }

            // 概率
            if (UnityEngine.Random.Range(0f, 1f) >= floorData.boxRate + this._boxRateAdd)
            {
                // A tower spawns only when the roll is below boxRate plus the endless bonus;
                // boxRate 0.3 with a bonus of 0.1 gives a 40% chance.
                return;
            }

            // 中间的物件
            Game_TileMap_Grid gridCenter = Season6.S6MapUtil.GetCenterGridPos(map);
            // Without a centre grid, no tower is placed.
            if (gridCenter == null) return;
            // 实例
            var obj = UnityEngine.GameObject.Instantiate(SBoxResConfig.instance.boxTower, map.transform);
            obj.transform.position = Game_ExFunc.fitOnTerrain(gridCenter.rCenterPos);
            int boxIndex = floorData.RandBox();
            // The tower calls back once, when it succeeds or is destroyed, which removes it from
            // _nowBoxTowers so the cap check above stops counting it.
            obj.onMoveOrDestroy = OnTowerActiveOrDestroy;
            obj.Init(boxIndex, map);
            _nowBoxTowers.Add(obj);

            // 通知地图已经生成过了
            map.isHaveRoomEvent = "floorBox";
        }
        
        /// <summary>
        /// Towers spawned this level that have not yet reported back; the list is cleared in
        /// OnBeforeLoadLevel.
        /// </summary>
        private List<SBoxTower> _nowBoxTowers = new List<SBoxTower>();
        void OnTowerActiveOrDestroy(SBoxTower boxTower)
        {
            _nowBoxTowers.Remove(boxTower);
        }


        void OnAfterLoadLevel(Data_Level lvData)
        {
            if (isRightLevel)
            {
                // The battle UI and the buffs are refreshed only on active levels, before the
                // player checks below.
                AComCanvas<SBoxBattleUI>.instance.Show();

                RefreshBoxBuffs();
            }


            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null) return;
            var player = Game_Level.rwInst.rPlayer;
            if (isRightLevel)
            {
                // 监听玩家死亡
                player.onDead -= this.OnPlayerDie;
                // Removing before adding keeps a single subscription when the same player object
                // carries over between levels.
                player.onDead += this.OnPlayerDie;
                // 监听玩家受伤
                this._hasGetDamge = 0;
                // The damage count restarts each level, and the hurt handler is attached with the
                // same remove-then-add pattern.
                player.rEvtManager._byHit -= this.OnPlayerGetHurt;
                player.rEvtManager._byHit += this.OnPlayerGetHurt;
            }
            else
            {
                player.onDead -= this.OnPlayerDie;
            }
        }

        ///// 玩家受到伤害
        void OnPlayerGetHurt(Game_Role caster, Game_RoleSkill skill, stHitExtraInfo info)
        {
            // A rate of zero or less turns off the loss of boxes through damage.
            if (SingletonConfig<SBoxConfig>.instance.data.hurtHPRate <= 0)
            {
                return;
            }
            // 没开宝箱不触发
            if (SBoxData.Data.GetBoxTotalCount() == 0)
            {
                // Damage taken while no boxes are held is discarded, so it never counts toward the
                // next loss.
                this._hasGetDamge = 0;
                return;
            }

            this._hasGetDamge += info.damage;
            var player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                float totalHp = player.getFData().getProp(eRolePropType.hp, player);
                // The threshold is max HP times hurtHPRate; with 1000 HP and 0.2, 200 accumulated
                // damage costs one box and restarts the count.
                if (this._hasGetDamge >= totalHp * SingletonConfig<SBoxConfig>.instance.data.hurtHPRate)
                {
                    this._hasGetDamge = 0;
                    int rand = UnityEngine.Random.Range(0, 3);
                    for (int i = 0; i < SBoxData.Data.boxCounts.Length; i++)
                    {
                        // Starts at a random type and wraps around, removing one box from the
                        // first non-empty type; rand 2 with counts [1,0,0] checks 2, then 0, and
                        // removes a type 0 box.
                        int index = (rand + i) % 3;
                        // 有宝箱该次
                        if (SBoxData.Data.boxCounts[index] > 0)
                        {
                            SBoxDao.AddBox(index, -1);
                            AComCanvas<SBoxBattleUI>.instance.PlayBreakEffect(index);
                            AComCanvas<SBoxBattleUI>.instance.RefreshBoxes();
                            RefreshBoxBuffs();
                            break;
                        }
                    }
                }
            }
        }

        void OnPlayerDie()
        {
        }

        /// 增加关卡Buff
        void OnAddLevelBuff(Game_Role role)
        {
            if (role == null)
            {
                return;
            }
            bool isselfPlayer = false;
            if (Game_Level.rwInst.rPlayer == role)
            {
                isselfPlayer = true;
            }
            // For each of the three box types, the floor's buff is stacked by the count of that
            // type; Player-type buffs go only to the local player, and the others go to any role
            // on the team_1 layer.
            for (int i = 0; i < 3; i++)
            {
                int multiCount = SBoxData.Data.GetBoxCount(i);
                var buff = SBoxResConfig.instance.GetBuffRef(this.floor, i);
                if (buff != null)
                {
                    var buffObj = buff.buffRef.loaded;
                    if (buffObj != null)
                    {
                        if (buff.type == SBoxBuffType.Player)
                        {
                            if (isselfPlayer)
                            {
                                AddSkillOrBuff(role, buffObj, multiCount);
                            }
                        }
                        else
                        {
                            // 是玩家的都加
                            if (role.gameObject.layer == eLayer.team_1.toInt())
                            {
                                AddSkillOrBuff(role, buffObj, multiCount);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies all three box buffs from the current counts and is called whenever the counts
        /// change; Player-type buffs go to the player, team buffs go to every living team_1 role,
        /// and a count of 0 removes them.
        /// </summary>
        public void RefreshBoxBuffs()
        {
            if (Game_Level.rwInst == null)
            {
                return;
            }
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null || !player.rIsAlive)
            {
                return;
            }

            for (int i = 0; i < 3; i++)
            {
                int multiCount = SBoxData.Data.GetBoxCount(i);
                var buff = SBoxResConfig.instance.GetBuffRef(floor, i);
                if (buff != null)
                {
                    var buffObj = buff.buffRef.loaded;
                    if (buffObj != null)
                    {
                        if (buff.type == SBoxBuffType.Player)
                        {
                            AddSkillOrBuff(player, buffObj, multiCount);
                        }
                        else
                        {
                            foreach (var temp in Game_Role.rTeam_1)
                            {
                                if (temp != null && temp.rIsAlive)
                                {
                                    AddSkillOrBuff(temp, buffObj, multiCount);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Objects that carry Game_RoleBuff are handled as buffs, and any other object as a passive
        /// or special skill keyed by the object's name.
        /// </summary>
        void AddSkillOrBuff(Game_Role role, GameObject buffObj, int buffMul)
        {
            if (buffObj == null)
            {
                return;
            }
            if (buffObj.GetComponent<Game_RoleBuff>() != null)
            {
                var temp = role.hasBuff(buffObj.name);
                if (buffMul > 0)
                {
                    if (temp == null)
                    {
                        role.addBuff(buffObj, role, null, 0, 0, true, false, buffMul, false, null, Array.Empty<object>());
                    }
                    else
                    {
                        // An existing buff is updated in place: its stack level is set to the
                        // count and its remaining time is reset to its full duration.
                        temp.wOverlapLv = buffMul;
                        temp.wTimeLeft = temp.rTime;
                    }
                }
                else
                {
                    if (temp)
                    {
                        role.delBuff(buffObj.name);
                    }
                }
            }
            else
            {
                string keyPre = buffObj.name;
                string key = keyPre;
                // The skill is cleared first, then set again at level buffMul - 1 when the count
                // is positive; 3 boxes give level 2, and 0 boxes leave it cleared.
                role.SetPassiveOrSPSkill(key, null, null, 0, null);
                if (buffMul > 0)
                {
                    role.SetPassiveOrSPSkill(key, keyPre, null, buffMul - 1, null);
                }
            }
        }
        #endregion
    }
}
