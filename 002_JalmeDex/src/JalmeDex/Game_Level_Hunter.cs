using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace JalmeDex
{
    //猎人关卡
    public class Game_Level_Hunter : Game_Level
    {
        //需击杀怪物数
        private int _needKill;

        //击杀超时时间
        private float _timeOut;

        //击杀计数
        private int _killCount;

        //配置字段key
        private const string _key_needKill = "needKill";
        
        private const string _key_timeOut = "timeOut";

        private bool isTimeOver;
        private const string tagTimeCount = "tagTimeCount";

        static IProduct create(params object[] msg)
        {
            var go = msg.getVal<GameObject>(0, null);
            if (go == null)
            {
                return null;
            }

            return go.AddComponent<Game_Level_Hunter>();
        }


        public override void init(
            Data_Level data,
            bool isInfinite,
            Game_Role player = null,
            string mode = null,
            Hashtable exData = null)
        {
            _data = data;
            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;

            //关卡变量
            initLevelVals();

            //地图初始化
            initLoadMap();

            //玩家初始化
            initPlayer(player);

            //触摸面板
            initTouchPlane();

            
            initUiAndOthers();
         
            StartCoroutine(coTimeCount(_timeOut));
        }

        void initLevelVals()
        {
            var data =
                JsonRW.loadStr<Dictionary<string, object>>(_exData.getVal<Data_DungeonShard>(_exData_dungeon, null).
                    _data);
            _needKill = data.getVal<int>(_key_needKill, -1);
            _timeOut = data.getVal<float>(_key_timeOut, -1f, true);

            exInit();
            
            //读取预设地图
            loadPresetAndRandom();
        }

        //地图初始化
        void initLoadMap()
        {
#if !free
            CommonCode.Ex.timeMark("init load");

            //加载-第一张地图
            var room = _repStartRoom ?? _data._startRoom;
            var obj = room.loaded;
            loadMap(obj != null ? obj.GetComponent<Data_Map>() : null, false);
            room.ReleaseAfterRead();

            //加载-第二张地图
            loadMap();

            //加载-第三张地图
            loadMap();

            //加载怪
            StartCoroutine(firstEnemyLoad());

            //打开地图门
            _loadedMap[0].rwIsOpen = true;
            //销毁第一张地图传送门
            _loadedMap[0].rwExitBridge.destroyDoor();

            //地图事件
            StartCoroutine(coUpdateMap());

            CommonCode.Ex.timeCost("init load");
#endif
        }

        //玩家初始化
        void initPlayer(Game_Role player = null)
        {
            if (null != player && player.rIsAlive)
            {
                wPlayer = player;
            }
            else
            {
                var go = Instantiate(Vals.Inst._pfbPlayer.loaded);
                wPlayer = go.GetComponent<Game_Role>();
#if !free
                _player.initSkills();
                _player.initPlayerSkillsSlot();
                _player.setSkins(Game_SaveLoad.rSkins, false);
                _player.setEquips(Game_SaveLoad.rEquips, true);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks(), true);
#endif

                Game_ExFunc.refreshEquipNeedExp();
            }

            Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;

            //init cam
            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("normal");
            Glb<Game_CamMgr>.Inst.battleCamEnd();

            //光照 -- 跟随PLAYER
            var lightMgr = Glb<Game_LightMgr>.Inst;
            changeLightFogWeather(_data);
            lightMgr.rwChaseTrans = _player.rTrans;

            //摄像机固定到PLAYER
            Glb<Game_CamMgr>.Inst.clearTween();

#if !free
            Game_SaveLoad.btRec_start(_data._id);

            addLevelBuff(_player);
#endif
        }

        void initUiAndOthers()
        {
            var ui = Glb<Ui_Battle>.Inst;
            ui.setLevelName(_data._id);

            ui.showBtnBoss(false);
            ui.showBtnNextLevel(false);

            //关卡类型
            ui.showBtRec(false);
            ui.showLevelInfo("hunter");
            ui.setLevelBar(0);
            ui.getLevelInfo("hunter")._killCountLeft.textSet((_needKill - _killCount).ToString());
        }

        //每个room的怪
        protected override void genMapMon(Game_TileMap map)
        {
            var monNum = map.rData.getMonNum();

            monNum = (int)(monNum * (1f + Game_GlbRtData.rGlbRtData(_exData_monNum_x)));
            var waves = (map.rData._customProps.monWaves).max(1);
            var totalGenNum = monNum * waves;

            _coGenMapMon = coGenMapMon_infinite(map, totalGenNum, monNum, waves);
            StartCoroutine(_coGenMapMon);
        }
        
        //技能关能用此方法生成怪物
        IEnumerator coGenMapMon_infinite(Game_TileMap map, int totalGenNum, int waveGen, int waveNum)
        {
            while (true)
            {
                var player = Game_Level.rwInst.rPlayer;
                if (null == player)
                {
                    yield return null;
                    continue;
                }

                var curGrid = Game_TileMap.getStandGrid(player.rTrans.position);
                if (null == curGrid || null == curGrid.rMap)
                {
                    yield return null;
                }
                else if (map.rData._customProps.monWavesDelay)
                {
                    if (curGrid.rMap == map)
                        break;

                    yield return null;
                }
                else
                {
                    if (map.rIsLoaded)
                        break;

                    yield return null;
                }
            }

            var randMonList = _repMonList == null
                ? _data._rLevelMonList.randGet()
                : _repMonList;

            _lastActiveMap = map;

            if (totalGenNum > 0)
            {
                for (var waveI = 0; waveI < waveNum; waveI++)
                {
                    for (var i = 0; i < waveGen; i++)
                    {
                        var monType = MonType.Normal;
                        var monCfg = randMonList.randChoose();
                        if (Random.Range(0f, 1f) < _rEliteMonRate)
                        {
                            monType = MonType.Elite;
                        }
                        else if (Random.Range(0f, 1f) < _rStrengthenRate)
                        {
                            monType = MonType.Strengthen;
                        }

                        var go = monCfg._monRef.loaded;
                        var grid = map.randGetGroundGrid();
                        while (null != grid.rwObj && !(grid.rwObj is Game_Role))
                        {
                            grid = map.randGetGroundGrid();
                        }

                        while (null != grid.rwMisc)
                        {
                            if (grid.rwMisc.tag != eTag.map_block.ToString())
                                break;

                            grid = map.randGetGroundGrid();
                        }

                        var obj = Instantiate(go, Const._objInitPos, Quaternion.identity);
                        obj.name = go.name;
                        var role = obj.GetComponent<Game_Role>();
                        role.rwDropTpye = monType == MonType.Elite ? eRoleDropType.elite : eRoleDropType.normal;
                        role.rwMonType = monType;
                        role.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
                        role.initSkills(true);
                        role.rTrans.position = grid.rCenterPos.fitOnTerrain() +
                                               (map.rIsMoveEnd
                                                   ? Vector3.zero
                                                   : new Vector3(0f, 1000f, 0f));
                        role.changeAni("", true);
                        addLevelBuff(role);
                        addLevelSkill(role);
                        if (map.rIsMoveEnd)
                        {
                            Game_ExFunc.instFxMonEnter(role.rTrans.position);
                        }

                        if (--totalGenNum < 1)
                        {
                            break;
                        }

                        yield return null;
                    }

                    yield return null;

                    while (GameRolesManager.rTeam_1_Count > 0)
                    {
                        yield return null;
                    }

                    if (totalGenNum < 1)
                    {
                        break;
                    }
                }
            }

            if (_player.rAi)
            {
                _player.rAi.reTarget();
            }

            while (GameRolesManager.rTeam_1_Count > 0)
            {
                yield return null;
            }

            var curIndex = _loadedMap.IndexOf(map);
            ++curIndex;
            if (curIndex < _loadedMap.Count)
            {
                Game_TileMap nextmap = _loadedMap[curIndex];
                nextmap.rwEnterBridge.destroyDoor();
                genMapMon(nextmap);
            }
        }

        //计时
        IEnumerator coTimeCount(float totalTime)
        {
            isTimeOver = false;
            var vals = Vals.Inst._curves._buffIconEndCurve;
            var ui_bt = Glb<Ui_Battle>.Inst;
            ui_bt.setLevelBar(0);
            yield return new WaitForSeconds(1f);
            while (totalTime > 0f)
            {
                if (null == _player || !_player.rIsAlive)
                    yield return null;
                else
                {
                    totalTime -= Time.smoothDeltaTime;
                    if (totalTime < 10f)
                    {
                        vals.Evaluate(1f - totalTime.frac());
                        if (!Ex.fmod_isPlaying(tagTimeCount))
                        {
                            Ex.fmod_play(tagTimeCount, Vals_Audio.Inst["onLevelTimeOutHint"], default, null);
                            CommonCode.Ex.coFunc(tagTimeCount, () =>
                                {
                                    if (this != null)
                                        return false;
                                    
                                    Ex.fmod_stop(tagTimeCount);
                                    return true;
                                }, 1);
                        }
                    }

                    ui_bt.setLevelBar(1f - totalTime / _timeOut);

                    yield return null;
                }
            }

            isTimeOver = true;
            if (null != _player && _player.rIsAlive)
            {
                Game_ExFunc.popHintMsg("tip_timeUp", _player.rHitPos);
                _player.getFData().setProp(eRolePropType.rtHp, 0);
                _player.kill(Vector3.up);
                Game_Event.onRoleKilled(null, _player, 0, eDamageType.anyType, null);
            }

            Ex.fmod_stop(tagTimeCount);
        }

        protected override void OnPlayerReviveCallBack(bool isRevive)
        {
            if (this == null)
            {
                Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
                return;
            }

            if (isRevive && isTimeOver)
            {
                StartCoroutine(coTimeCount(10));
            }
        }

        //胜利
        IEnumerator coVictory()
        {
            Game_GlbRtData._gStopCalDamage = true;
            Game_GlbRtData._gStopManaCost = true;
            if (null != _coGenMapMon)
            {
                StopCoroutine(_coGenMapMon);
            }

            yield return null;
            GameRolesManager.killAllMon();
            Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);
            Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
            Game_ExFunc.timeCtrl(0f, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            Glb<Ui_Battle>.Inst.gameObject.to(false);

            dropLevelAward();

            yield return new WaitForSeconds(1.5f);

            dropBossTreasue(_player.rTrans.position);

            Ex.fmod_play("", Vals_Audio.Inst["onLevelVictory"]);

            #region 普通剧情&无尽剧情关卡胜利

            yield return coOnLevelClear();

            #endregion
        }


        public override object onMsg(params object[] rawData)
        {
            switch (rawData.getVal(0, ""))
            {
                case "msg_on_kill":
                {
                    #region 击杀计数

                    ++_killCount;

                    #endregion



                    #region 胜利判定

                    if (_killCount == _needKill)
                    {
                        Ex.fmod_stop(tagTimeCount);
                        StopAllCoroutines();
                        StartCoroutine(
                            coVictory());
                    }

                    #endregion

                    CommonCode.Ex.textSet(Glb<Ui_Battle>.Inst.getLevelInfo("hunter")._killCountLeft,
                        (_needKill - _killCount).ToString());
                    break;
                }
            }

            return null;
        }
    }
}
