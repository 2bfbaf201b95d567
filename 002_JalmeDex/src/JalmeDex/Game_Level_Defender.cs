/*
 * Runs a wave-defence level in which the player must keep a spawned target role alive while
 * weighted waves of monsters appear on the last map. init parses the wave table from the dungeon
 * shard's JSON, builds the map and player, and starts coGenWave. coGenWave waits until the player
 * reaches the end map, then hands off to coCreateMon, which spawns each wave after a countdown. A
 * separate refreshTargetHP coroutine mirrors the target's health into the UI and kills the player
 * when the target dies. OnPlayerReviveCallBack then either marks the run lost or respawns the
 * target with restored health, and _target, _timeInst, waveID and isPlayerRevive are shared across
 * these coroutines and callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JsonFx.Json;
using Spine;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    /// <summary>
    /// 保卫地下城
    /// </summary>
    public class Game_Level_Defender : Game_Level
    {
        /// <summary>
        /// 随即当前波数
        /// </summary>
        Game_Level_Defender_Wave[] _waveList;

        /// <summary>
        /// Keys read from the shard JSON; wave entries are looked up as wave1, wave2 and so on.
        /// </summary>
        private const string _key_wave    = "wave";
        private const string _key_waveCD  = "waveCD";
        /// <summary>
        /// Seconds of countdown between waves; also the divisor for the level bar fill fraction.
        /// </summary>
        private       float  _waveCD;

        /// <summary>
        /// Role being defended; it is replaced by a fresh instance when the player is revived, and
        /// while it is missing or dead, wave spawning waits.
        /// </summary>
        Game_Role _target;

        /// <summary>
        /// Remaining countdown before the next wave spawns. It starts at zero, so the first wave
        /// spawns as soon as the target is alive; it is reset to _waveCD after each wave and zeroed
        /// by the next-round button.
        /// </summary>
        private float _timeInst;

        /// <summary>
        /// These values are applied only by UseCutomWaveCd.
        /// </summary>
        public float customWaveCd = 10;
        public int customWaveCount = 15;
        
        /// <summary>
        /// Index of the next wave to spawn in _waveList; it is cast to int wherever it is compared
        /// or used as an index.
        /// </summary>
        private DInt waveID = 0;

        /// <summary>
        /// Factory entry that adds this level component to the GameObject passed as the first
        /// message argument, or returns null when that argument is missing.
        /// </summary>
        private static IProduct create(object[] msg)
        {
            var go = msg.getVal<GameObject>(0, null);

            if (go == null)
                return null;

            return go.AddComponent<Game_Level_Defender>();
        }

        /// <summary>
        /// The call order matters: initLevelVals reads _exData, and initPlayer uses _endMap and
        /// _gogogoPos set by initLoadMap, so these calls must stay in this sequence before the wave
        /// coroutine starts.
        /// </summary>
        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            _data = data;

            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;

            initLevelVals();
            initLoadMap();
            initPlayer(player);
            initTouchPlane();
            initUiAndOthers();

            StartCoroutine(coGenWave());
        }

        /// <summary>
        /// Overrides the countdown with customWaveCd and resizes the wave list to exactly
        /// customWaveCount entries, keeping the first entries and filling any extra slots with the
        /// first wave. For example, three parsed waves and a count of 5 give waves 1, 2, 3, 1, 1; a
        /// count of zero or less keeps the parsed list.
        /// </summary>
        private void UseCutomWaveCd()
        {
            _waveCD = customWaveCd;

            if (customWaveCount <= 0)
            {
                return;
            }

            var list = new List<Game_Level_Defender_Wave>();
            
            for (int i = 0; i < customWaveCount; i++)
            {
                if (i < _waveList.Length)
                {
                    list.Add(_waveList[i]);
                }
                else
                {
                    list.Add(_waveList[0]);
                }
            }

            _waveList = list.ToArray();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Hides the sky colour animation when this level goes away, so it is not left showing
            // in the battle UI.
            if (Glb<Ui_Battle>.hasInst)
            {
                var info  = Ui_Battle.Inst.getLevelInfo("defender");
                if (info._skyColorAni) info._skyColorAni.gameObject.SetActive(false);
            }
        }

        private void Start()
        {
            // Starts with the sky colour animation hidden; coCreateMon only shows it after the
            // next-round button is pressed.
            if (Glb<Ui_Battle>.hasInst)
            {
                var info  = Ui_Battle.Inst.getLevelInfo("defender");
                if (info._skyColorAni) info._skyColorAni.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Parses the dungeon shard's JSON string into a key/value map, reads the wave countdown
        /// (20 seconds when absent) and builds up to 50 waves.
        /// </summary>
        private void initLevelVals()
        {
            var strs = _exData.getVal<Data_DungeonShard>(_exData_dungeon, null)._data;
            var kv   = CommonCode.JsonRW.loadStr<Dictionary<string, object>>(strs);

            _waveCD = kv.getVal<float>(_key_waveCD, 20);

            exInit();

            var   ls = new List<Game_Level_Defender_Wave>(50);
            // Reads wave1 through wave50 and stops at the first missing key, so wave numbering
            // must be contiguous.
            for (var ind = 1; ind < 50 + 1; ind++)
            {
                var k      = _key_wave + ind;
                var valStr = kv.getVal(k, null) as string;

                if (valStr.isNull())
                    break;

                // Each wave string is comma separated: the first field is the monster count and
                // every further field is a monster name, optionally followed by a space and its
                // weight. For example, "8, goblin 3, orc" gives 8 monsters drawn from goblin with
                // weight 3 and orc with weight 1.
                var vals = valStr.Split(',');
                for (int i = 0, iMax = vals.Length; i < iMax; i++)
                    vals[i] = vals[i].Trim();

                var wave = new Game_Level_Defender_Wave();

                wave._monNum = vals.getVal(0, 1);
                // One config is made per field after the count, so a wave string holding only a
                // count gets an empty monster list.
                wave._monList = new Data_Level_MonCfg[vals.Length - 1];

                for (int i = 1, iMax = vals.Length; i < iMax; i++)
                {
                    int    indx = i - 1;
                    var    tmp  = vals[i].Split(' ');
                    string name = tmp.getVal(0, "");

                    var monCfg = new Data_Level_MonCfg();

                    // Only the prefab path and weight come from the wave string; level, quality
                    // and power are copied from a random entry of the level's monster pool, picked
                    // separately for each monster config.
                    monCfg._monRef.rwAssetPath = string.Format("pfb/role/{0}", name);
                    monCfg._weight = tmp.getVal(1, 1);

                    //随机怪物参数（怪物池）
                    var defaultCfg = _data._rLevelMonList.randGet(null).randChoose();

                    monCfg._lv = defaultCfg._lv;
                    monCfg._quality = defaultCfg._quality;
                    monCfg._exPower = defaultCfg._exPower;
                    monCfg._equipPower = defaultCfg._equipPower;

                    wave._monList[indx] = monCfg;
                }

                ls.Add(wave);
            }

            _waveList = ls.ToArray();

            loadPresetAndRandom();
        }

        private void initLoadMap()
        {
            loadMap();
            // Opens the first loaded map and generates the last one, which becomes _endMap, where
            // waves spawn and the player must arrive.
            _loadedMap[0].rwIsOpen = true;

            _lastGenMap.delayLoadOrGen(null, rwStaticContentData, false);
            _endMap = _lastGenMap;
            
            {
                Vector2I start = _endMap.rData._startGridPos;
                var grid = _endMap.getGrid(start.x, start.y);

                // Falls back to a random ground grid when the configured start grid is missing or
                // blocked.
                if (grid == null || grid.isBlocked())
                {
                    grid = _endMap.randGetGroundGrid();
                }

                _gogogoPos = grid.rCenterPos;
            }
        }

        /// <summary>
        /// Reuses a living player passed in; otherwise it instantiates the player prefab and loads
        /// skills, equipment and perks from saved data.
        /// </summary>
        private void initPlayer(Game_Role player = null)
        {
            if (player != null && player.rIsAlive)
            {
                wPlayer = player;
            }
            else
            {
                var p = GameObject.Instantiate(Vals.Inst._pfbPlayer.loaded);
                wPlayer = p.GetComponent<Game_Role>();

                _player.initSkills(false);
                _player.initPlayerSkillsSlot();
                _player.setEquips(Game_SaveLoad.rEquips, true);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks(), true);

                Game_ExFunc.refreshEquipNeedExp();
            }

            //重生
            Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;

            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("normal");
            Glb<Game_CamMgr>.Inst.battleCamEnd();

            //传送特效
            if (_endMap.rData._teleportFx != null)
            {
                // The teleport effect is parented to the end map at the spawn point, and after 2
                // seconds every particle system in it stops looping, so it finishes its current
                // cycle instead of repeating.
                var teleportFx = GameObject.Instantiate(_endMap.rData._teleportFx, _gogogoPos, Quaternion.identity);
                teleportFx.transform.parent = _endMap.rTrans;
                CommonCode.Ex.delayCallLite(2, () =>
                {
                    Debug.Log(teleportFx + "/" + teleportFx.GetComponent<ParticleSystem>());

                    var fxs = teleportFx.GetComponentsInChildren<ParticleSystem>();

                    for (int i = 0, iMax = fxs.Length; i < iMax; i++)
                    {
                        var fx = fxs[i];

                        fx.loop = false;
                    }
                });
            }

            var lightMgr = Glb<Game_LightMgr>.Inst;
            Game_Level.changeLightFogWeather(_data);

            lightMgr.rwChaseTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.clearTween();

            //btrec
            Game_SaveLoad.btRec_start(_data._id);

            //添加关卡buff
            addLevelBuff(_player);

            //延迟
            CommonCode.Ex.delayCallLite(0.6f, initDefenceTarget);
        }

        /// <summary>
        /// Spawns the defended target from the dungeon shard's VIP prefab and gives it level and
        /// power from a random pool entry. It is placed 6 units below the player, moved onto a
        /// nearby map and onto the terrain. The HP coroutine started here is what detects the
        /// target's death.
        /// </summary>
        private void initDefenceTarget()
        {
            var vipCfg = _exData.getVal<Data_DungeonShard>(_exData_dungeon, null)._vipCfg;

            var lv = vipCfg._vipLevelCfgs[_data._rCurrentStarLevel];

            var pfb = vipCfg._vipRef.loaded;

            var go = GameObject.Instantiate(pfb, Const._objInitPos, Quaternion.identity);
            go.name = pfb.name;
            _target = go.GetComponent<Game_Role>();

            var defaultCfg = _data._rLevelMonList.randGet(null).randChoose();
            _target.setLv(defaultCfg._lv, defaultCfg._quality, defaultCfg._exPower, defaultCfg._equipPower);

            _target.rTrans.position = (_player.rTrans.position + new Vector3(0f, -6f, 0f)).getStandPosInNearMap().fitOnTerrain();

            StartCoroutine(refreshTargetHP());
        }

        private void initUiAndOthers()
        {
            var uiGlb = Glb<Ui_Battle>.Inst;
            uiGlb.setLevelName(_data._id);
            uiGlb.showBtnBoss(false);
            uiGlb.showBtnNextLevel(false);
            uiGlb.showBtRec(false);

            uiGlb.showLevelInfo("defender");
            uiGlb.setLevelBar(0);

            var info = uiGlb.getLevelInfo("defender");
            info._wave.textSet("");
            
            if (info._btnNextRound)
            {
                info.SetBtnNextRound(false);
            }
        }

        /// <summary>
        /// Turns weights into cumulative thresholds stored on each config, counting any weight
        /// below 1 as 1. For example, weights 3, 0 and 2 give thresholds 3, 4 and 6 and a total of
        /// 6.
        /// </summary>
        private int initChoose(Data_Level_MonCfg[] monList)
        {
            int totalRandVal = 0;
            foreach (var mon in monList)
            {
                totalRandVal += Mathf.Max(mon._weight, 1);
                mon._rateVal = totalRandVal;
            }

            return totalRandVal;
        }

        /// <summary>
        /// Picks a config by cumulative threshold using an integer draw from 0 to totalRandVal
        /// minus 1. With thresholds 3, 4 and 6, draws 0 to 2 choose the first config, 3 the second,
        /// and 4 or 5 the third. initChoose must have run on the same list first; an empty list
        /// returns null.
        /// </summary>
        private Data_Level_MonCfg randChoose(Data_Level_MonCfg[] monList, int totalRandVal)
        {
            var r = UnityEngine.Random.Range(0, totalRandVal);

            foreach (var mon in monList)
            {
                if (r < mon._rateVal)
                    return mon;
            }

            return null;
        }

#region 等待生成怪物

        /// <summary>
        /// Set by the next-round button so the spawn loop adds a 2 second pause before the next
        /// wave.
        /// </summary>
        private bool isClickNextBtn;
        /// <summary>
        /// Holds 0 while the run continues; it is set to -1 when a revive callback reports no
        /// revive, which makes refreshTargetHP stop all coroutines.
        /// </summary>
        private int isPlayerRevive = 0;

        /// <summary>
        /// Drives the whole level: it waits 3.5 seconds, then checks each frame until the player
        /// stands on the end map, spawns all waves, and waits until team 1 has no roles left. It
        /// then plays the victory sequence before handing over to coOnLevelClear.
        /// </summary>
        private IEnumerator coGenWave()
        {
            yield return new WaitForSeconds(3.5f);

            //等待进入最后地图
            while (true)
            {
                var grid = Game_TileMap.getStandGrid(_player.rTrans.position);

                if (grid == null || grid.rMap == null)
                    yield return null;
                else if (grid.rMap == _endMap)
                {
                    break;
                }
                else
                    yield return null;
            }

            yield return coCreateMon();

            //怪物都死了
            while (GameRolesManager.rTeam_1_Count > 0)
            {
                if (isTargetDied)
                    yield break;

                yield return null;
            }

            if (isTargetDied)
                yield break;

            //boss死亡停顿
            Game_GlbRtData._gStopCalDamage = true;
            // Damage and mana use stay paused while the kill sound, slow-time curve and hidden
            // battle UI present the win.
            Game_GlbRtData._gStopManaCost = true;

            Ex.fmod_play("", Vals_Audio.Inst["onBossDie"], default);

            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
            Game_ExFunc.timeCtrl(0f, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            Glb<Ui_Battle>.Inst.gameObject.to(false);
            //boss死亡停顿

            dropLevelAward();

            yield return new WaitForSeconds(1.5f);

            // Plays the target's animation and waits up to 5 seconds of game time for it to
            // complete; if the time runs out first, the animation is started again. On completion
            // the handler drops the treasure at a named bone, plays the victory sound and switches
            // the target to a second animation.
            bool bStop = true;
            float time;
            do
            {
                time = 5;

                _target.changeAni("fangshou_tc", false).Complete += (TrackEntry t) =>
                {
                    bStop = false;
                    dropBossTreasue(_target.getBonePos("xiangzi_xia"));
                    Ex.fmod_play("", Vals_Audio.Inst["onLevelVictory"], default);
                    _target.changeAni("fangshou_xh2");
                };

                while (bStop && time >= 0)
                {
                    time -= CommonCode.Glb.rGameDTime;
                    yield return null;
                }

            } while (time < 0 && bStop);

            //等待处理战利品
            yield return coOnLevelClear();
        }

        /// <summary>
        /// Spawns the waves in order. Each pass waits for a living target, runs the countdown while
        /// updating the level bar, then spawns the wave's monsters one per frame and resets the
        /// countdown.
        /// </summary>
        private IEnumerator coCreateMon()
        {
            var info = Ui_Battle.Inst.getLevelInfo("defender");

            if (info._btnNextRound)
            {
                info._btnNextRound.onClick.RemoveAllListeners();
                // Pressing next round only acts when no team 1 roles remain: it skips the rest of
                // the countdown by zeroing _timeInst and shows the sky colour animation.
                info._btnNextRound.onClick.AddListener(() =>
                {
                    if (GameRolesManager.rTeam_1_Count <= 0)
                    {
                        info.SetBtnNextRound(false);
                        isClickNextBtn = true;
                        _timeInst = 0;

                        if (info._skyColorAni) info._skyColorAni.gameObject.SetActive(true);
                    }
                }); 
            }

            while ((int) waveID < _waveList.Length)
            {
                //等待目标生成
                if (_target == null || !_target.rIsAlive)
                {
                    yield return null;
                    continue;
                }

                //波次倒计时
                while (_timeInst > 0f)
                {
                    // While the target is missing or dead, the countdown is not decremented, so it
                    // pauses until a revived target appears.
                    if (_target == null || !_target.rIsAlive)
                    {
                        yield return null;
                        continue;
                    }

                    if (isTargetDied)
                        yield break;

                    // The fill is the remaining fraction of the countdown; for example, 5 seconds
                    // left of 20 gives 0.25.
                    info.SetLevelBarFilAmount(_timeInst / _waveCD);
                    info.SetBtnNextRound(GameRolesManager.rTeam_1_Count <= 0);
                    _timeInst -= Time.smoothDeltaTime;

                    yield return null;
                }

                if (isTargetDied)
                    yield break;

                info.SetLevelBarFilAmount(_timeInst / _waveCD);

                if (isClickNextBtn)
                {
                    isClickNextBtn = false;
                    yield return new WaitForSeconds(2);

                    if (info._skyColorAni) info._skyColorAni.gameObject.SetActive(false);
                }

                var wave = _waveList[(int) waveID];
                // The wave label is one-based, e.g. "3/15" while spawning index 2.
                info._wave.textSet(string.Format("{0}/{1}", waveID + 1, _waveList.Length));

                info.SetLevelBarFilAmount(0);

                int monNum = wave._monNum;
                // Scales the count by the global monNum_x value and truncates, so 10 monsters give
                // 15 with monNum_x 0.5 and 12 with 0.25.
                monNum = (int)(monNum * (1.0f + Game_GlbRtData.rGlbRtData("monNum_x")));

                //计算随机信息
                int totalRandVal = initChoose(wave._monList);
                for (int i = 0, iMax = monNum; i < iMax; i++)
                {
                    MonType monType = MonType.Normal;

                    //配置刷怪
                    var monCfg = (_repMonList == null) ? randChoose(wave._monList, totalRandVal) : _repMonList.randChoose();

                    // Uses two separate rolls: the strengthen roll happens only when the elite
                    // roll fails.
                    if (Random.Range(0.0f, 1.0f) < _rEliteMonRate)
                    {
                        monType = MonType.Elite;
                    }
                    else if (Random.Range(0.0f, 1.0f) < _rStrengthenRate)
                    {
                        monType = MonType.Strengthen;
                    }
                    //配置刷怪

                    var pfb = monCfg._monRef.loaded;

                    Game_TileMap_Grid grid;

                    // Spawns at a random configured birth point when the map has any, else on a
                    // random ground grid. It then rerolls ground grids while the grid holds a
                    // non-role object, and again while it holds a misc object tagged map_block.
                    if (_endMap.rData._monBornPts.Length > 0)
                    {
                        Vector2I gridIndex = _endMap.rData._monBornPts.randGet(default(Vector2I));
                        grid = _endMap.getGrid(gridIndex.x, gridIndex.y);
                    }
                    else
                    {
                        grid = _endMap.randGetGroundGrid();
                    }

                    while (grid.rwObj != null && !(grid.rwObj is Game_Role))
                        grid = _endMap.randGetGroundGrid();
                    while (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString())
                        grid = _endMap.randGetGroundGrid();

                    var      go = GameObject.Instantiate(pfb, Const._objInitPos, Quaternion.identity);
                    go.name = pfb.name;
                    var role = go.GetComponent<Game_Role>();
                    role.rwDropTpye = monType == MonType.Elite ? eRoleDropType.elite : eRoleDropType.normal;
                    role.rwMonType = monType;
                    role.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
                    role.initSkills(true);
                    role.rTrans.position = grid.rCenterPos.fitOnTerrain();

                    role.changeAni("");

                    //添加关卡buff
                    addLevelBuff(role);

                    //怪物技能
                    addLevelSkill(role);
                    
                    role.getFData(false).setProp(eRolePropType.aiDis, 100f, false);

                    Game_ExFunc.instFxMonEnter(role.rTrans.position);
                    // Yielding after each spawn spreads a wave's monsters over consecutive frames.
                    yield return null;
                }

                waveID = ++waveID;
                // Restarts the countdown for the next wave; after the last wave the loop exits and
                // coGenWave starts waiting for team 1 to clear.
                _timeInst = _waveCD;
                wave = null;
            }
        }

        /// <summary>
        /// 是否打死怪物
        /// </summary>
        private bool isTargetDied
        {
            get
            {
                // Always returns false, so the early exits that check it do not trigger.
                return false;
            }
        }

        /// <summary>
        /// 刷新目标血量
        /// </summary>
        /// <returns></returns>
        private IEnumerator refreshTargetHP()
        {
            // Mirrors the target's health rate into the UI bar every frame while the target lives.
            // When the loop ends, it records the target's position for a later revive and, if the
            // player is alive, shows the time-up hint and kills the player with an explicit kill
            // event.
            while (_target != null && _target.rIsAlive)
            {
                Glb<Ui_Battle>.Inst.getLevelInfo("defender")._targetHp.fillAmount = _target._HpRate;
                yield return null;
            }
            
            diePos = _target.transform.position;

            //生成目标死亡，玩家也死亡
            if (_player != null && _player.rIsAlive)
            {
                //飘字
                Game_ExFunc.popHintMsg("tip_timeUp", _player.rHitPos);

                //kill player
                _player.getFData(false).setProp(eRolePropType.rtHp, 0f, false);
                _player.kill(Vector3.up, eKillType.normal);
                Game_Event.onRoleKilled(null, _player, 0, eDamageType.anyType);
            }
            
            // Stops every coroutine on this level, wave generation included, when a revive
            // callback has already reported no revive.
            if (isPlayerRevive == -1)
            {
                base.StopAllCoroutines();
            }
        }
#endregion

#region 重生相关
        //死亡记录点
        private Vector3 diePos = Vector3.zero;

        /// <summary>
        /// Handles the player's revive result: without a revive the run is marked lost, and with
        /// one a new target replaces the old one with restored health.
        /// </summary>
        protected override void OnPlayerReviveCallBack(bool isRevive)
        {
            // Unity reports a destroyed component as null; unsubscribing here stops the static
            // event from calling into it again.
            if (this == null)
            {
                Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
                return;
            }

            if(isRevive == false)
            {
                //没有保活
                isPlayerRevive = -1;
            }
            else
            {
                //被保活了

                //对比
                var oldFData = _target.getFData();
                var oldMaxHp = oldFData.getProp(eRolePropType.hp, _target);
                var oldHp = oldFData.getProp(eRolePropType.rtHp, _target);

                var oldTarget = _target;

                var vipCfg = _exData.getVal<Data_DungeonShard>(_exData_dungeon, null)._vipCfg;

                var lv = vipCfg._vipLevelCfgs[_data._rCurrentStarLevel];

                var pfb = vipCfg._vipRef.loaded;

                //血量恢复
                var go = GameObject.Instantiate(pfb, Const._objInitPos, Quaternion.identity);
                go.name = pfb.name;
                _target = go.GetComponent<Game_Role>();

                var defaultCfg = _data._rLevelMonList.randGet(null).randChoose();
                _target.setLv(defaultCfg._lv, defaultCfg._quality, defaultCfg._exPower, defaultCfg._equipPower);

                var newFData = _target.getFData();
                var newMaxHp = newFData.getProp(eRolePropType.hp, _target);
                var newHp = newFData.getProp(eRolePropType.rtHp, _target);

                // Restores health: an old health below half of the new maximum is raised to half,
                // otherwise 30 percent of the new maximum is added. With a new maximum of 1000,
                // old health 300 becomes 500 and old health 600 becomes 900.
                if(oldHp < (newMaxHp * 0.5f))
                {
                    _target.AddRtHPTo(newMaxHp * 0.5f);
                }
                else
                {
                    oldHp += newMaxHp*0.3f;
                    newFData.setProp(eRolePropType.rtHp, oldHp.max(1), false);
                    _target.AddRtHPTo(oldHp);
                }
                //血量恢复

                if (oldTarget != null)
                {
                    // The old target object is destroyed only after its health has been read.
                    Ex_GameObject.safeDestory(oldTarget.gameObject);
                }

                // Respawns where the last target was recorded, or at the player when no position
                // was recorded, since a zero vector counts as unrecorded.
                if(diePos != Vector3.zero)
                {
                    _target.transform.position = diePos;
                }
                else
                {
                    _target.transform.position = rPlayer.transform.position;
                }

                {
                    var reviveEffect = ResLoader.Load<GameObject>("pfb/buff/buff_revive");
                    var buff = _target.addBuff(reviveEffect, _target, null);
                }

                // The previous HP coroutine ended when the target died, so a new one is started to
                // watch the replacement.
                StartCoroutine(refreshTargetHP());

                isPlayerRevive = 0;
            }
        }
#endregion
    }
}
