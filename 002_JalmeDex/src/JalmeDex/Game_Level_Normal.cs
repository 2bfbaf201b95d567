using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using JalmeDex;

namespace JalmeDex
{
     //正常关卡
    public class Game_Level_Normal : Game_Level
    {
        private int _roomGenCount;
        private bool _roomGenBossCount;
        private List<float> _showElite = new List<float>();

        static IProduct create(params object[] msg)
        {
            var go = msg.getVal<GameObject>(0, null);
            if (go == null)
            {
                return null;
            }

            return go.AddComponent<Game_Level_Normal>();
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
            if (Game_SaveLoad.rwResetPerkCode != (int)Vals.Inst._exVals._resetPerkCode)
            {
                if (!Check.isPerkUnlocked())
                    Game_SaveLoad.rwResetPerkCode = (int)Vals.Inst._exVals._resetPerkCode;
                else
                    Game_SaveLoad.clearAllPerks();
            }

            //关卡变量
            initLevelVals();

            //地图初始化
            initLoadMap();

            //玩家初始化
            initPlayer(player);

            //触摸面板
            initTouchPlane();

            initUiAndOthers();
            CommonCode.Ex.log("level init end");
            if (!Glb<Ui_OfflineRes>.hasInst)
                Vals_GuideMan.Inst.CheckGuideMan();
            else
            {
                Vals_GuideMan.Inst.StartCoroutine(Vals_GuideMan.Inst.coWaitCheckGuideMan());
            }
        }

        protected void initLevelVals()
        {
            fbi = _data._monNum;
            _roomGenCount = fbi;

            //exdata 初始化
            exInit();

            //读取预设地图
            loadPresetAndRandom();
            Game_Event.isInS3Space = false;
        }

        public void InitLoadMap()
        {
            _roomGenBossCount = false;
            _roomGenCount = fbi;
            initLoadMap();
        }

        //地图初始化
        protected void initLoadMap()
        {
#if !free
            CommonCode.Ex.timeMark("init load");

            if (!_isInfinite)
            {
                //加载-第一张地图
                var room = _repStartRoom ?? _data._startRoom;
                var obj = room.loaded;
                loadMap(obj != null ? obj.GetComponent<Data_Map>() : null, false);
                room.ReleaseAfterRead();

                //加载-第二张地图
                loadMap();

                //加载-第三张地图
                loadMap();
            }
            else
            {
                //加载-第一张地图
                loadMap(null, false);

                //加载-第二张地图
                loadMap();

                //加载-第三张地图
                loadMap();
            }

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
        protected void initPlayer(Game_Role player = null)
        {
            if (null != player && player.rIsAlive)
            {
                wPlayer = player;
                Game_SaveLoad.CheckPerksState();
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
                _player.rTrans.position = getPlayerStartPos();

                #region 拉取战斗场景

                if (!_isInfinite && null != _loadedMap[0].rData._teleportFx)
                {
                    var initWorldPos = _player.rTrans.position.fitOnTerrain();
                    Instantiate(_loadedMap[0].rData._teleportFx, initWorldPos, Quaternion.identity).transform.parent =
                        _loadedMap[0].rTrans;
                }

                #endregion
            }

            //init cam
            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("normal");
            Glb<Game_CamMgr>.Inst.battleCamEnd();

            //init light
            var lightMgr = Glb<Game_LightMgr>.Inst;
            changeLightFogWeather(_data);
            lightMgr.rwChaseTrans = _player.rTrans;

            //摄像机固定到PLAYER
            Glb<Game_CamMgr>.Inst.clearTween();

#if !free
            //避免储存数据受关卡记录刷新变化而影响
            Game_SaveLoad.btRec_start(_data._id);

            addLevelBuff(_player);
#endif
        }

        void initUiAndOthers()
        {
            var ui = Glb<Ui_Battle>.Inst;
            ui.setLevelName(_data._id);

            if (_isInfinite)
            {
                var bossCfg = _data._rBoss.randChoose();
                if (bossCfg != null && !Game_SaveLoad.isBossKilled(_data._id, bossCfg._monRef.rResName))
                {
                    ui.showBtnBoss(true);
                    ui.showBtnNextLevel(false);
                }
                else
                {
                    //思维计数
                    if (bossCfg != null && Game_SaveLoad.isBossKilled(_data._id, bossCfg._monRef.rResName))
                    {
                        if (Game_SaveLoad.rwReachLevel < Vals.Inst.getTotalLevelCount())
                        {
                            if (_data._id == (Game_SaveLoad.rwReachLevel + 1)
                                .ToString()) //当前关卡id是否与（已到达关卡数+1）相等
                            {
                                Game_SaveLoad.rwReachLevel++;
                            }
                        }
                    }
                    else
                    {
                        if (Game_SaveLoad.rwReachLevel < Vals.Inst.getTotalLevelCount())
                        {
                            if (_data._id == (Game_SaveLoad.rwReachLevel + 1)
                                .ToString() && // 当前关卡id是否与（已到达关卡数+1）相等
                                Game_SaveLoad.rwReachLevel == Game_SaveLoad.rwClearLevel
                            ) // 当前已解锁关卡是否与（已清关卡数）相等
                            {
                                Game_SaveLoad.rwReachLevel++;
                            }
                        }
                    }

                    ui.showBtnBoss(false);
                    ui.showBtnNextLevel(true);
                }

                //无限关卡类型
                ui.showLevelInfo("");
                ui.showBtRec(true);
                var killPerMin = Game_SaveLoad.btRec_getKillPerMin(_data._id);
                ui.setBtRec(killPerMin, killPerMin);
                ui.setLootTimeLeft(Game_SaveLoad.rwLootTimeLeft);
                if (Game_SaveLoad.rIsFirstPlay == false)
                {
                    //再次进入游戏: 检查是否生成离线箱子
                    if (Game_SaveLoad._rtIsFirstGameStart)
                    {
                        checkOfflineRes(killPerMin);
                    }
                }
                else //第一次进入游戏
                {
                    Game_SaveLoad.rwLastLoginTime = Game_SaveLoad.rTimeOnServer;
                }
            }
            else
            {
                ui.showBtnBoss(false);
                ui.showBtnNextLevel(false);

                //正常关卡类型
                ui.showBtRec(_mode.isNull());
                var killPerMin = Game_SaveLoad.btRec_getKillPerMin(_data._id);
                ui.setBtRec(killPerMin, killPerMin);
                ui.setLootTimeLeft(Game_SaveLoad.rwLootTimeLeft);
                if (Game_SaveLoad.rIsFirstPlay)
                {
                    Game_SaveLoad.rwLastLoginTime = Game_SaveLoad.rTimeOnServer;
                }

                ui.showLevelInfo(_mode.isNull() ? "base" : "normal");
                ui.setLevelBar(0);
                var bar = ui.getLevelInfo("normal");
                if (null != bar)
                {
                    if (_showElite.Count > 0 || _data._rBoss.isNotNull())
                    {
                        bar._eliteFrame.gameObject.to(true);
                        bar.hideAllEliteIcon();
                        bar._bossIcon.gameObject.to(_data._rBoss.isNotNull());
                    }
                    else
                        bar._eliteFrame.gameObject.to(false);
                }
            }

            Game_SaveLoad._rtIsFirstGameStart = false;
        }

        protected override Game_TileMap loadMap(Data_Map customMap = null, bool countGen = true)
        {
            if (!_isInfinite)
            {
                //不是无尽生成逻辑

                if (_data._rBoss.isNotNull())
                {
                    //生成普通地图后，最后生成BOSS地图
                    if (_roomGenCount < 1 && _roomGenBossCount)
                    {
                        return null;
                    }

                    var room = _repBossRoom ?? _data._bossRoom;
                    var go = room.loaded;
                    //生成最后一张地图:BOSS地图
                    if (_roomGenCount < 1 && null != go)
                    {
                        customMap = go.GetComponent<Data_Map>();
                    }

                    room.ReleaseAfterRead();
                }
                else if (_roomGenCount < 1)
                {
                    return null;
                }
            }

            var retMap = base.loadMap(customMap, countGen);

            //生成关卡数量：怪物数/上限
            if (!_isInfinite)
            {
                if (countGen)
                {
                    if (_roomGenCount > 0)
                    {
                        var monNum = retMap.rData.getMonNum();
                        monNum += (int)(monNum * Game_GlbRtData.rGlbRtData(_exData_monNum_x));
                        monNum *= retMap.rData._customProps.monWaves.max(1);
                        _roomGenCount -= monNum;
                    }
                    else
                    {
                        _roomGenBossCount = true;
                    }
                }

                if (_data._rBoss.isNotNull()) //BOSS地图
                {
                    //生成普通地图后，最后生成boss地图
                    if (_roomGenCount < 1 && _roomGenBossCount)
                    {
                        _endMap = retMap;
                        //boss房
                        _endMap.isBossRoom = true;
                        if (rLoadedMap.Count < 3)
                        {
                            retMap.delayLoadOrGen(_contentData,
                                _lastGenMap == _startMap
                                    ? null
                                    : rwStaticContentData, _lastGenMap != _loadedMap[0]);
                        }
                    }
                }
                else if (_roomGenCount < 1) //普通地图
                {
                    _endMap = retMap;
                    //最后一张地图:退出地图
                    if (rLoadedMap.Count < 3)
                    {
                        retMap.delayLoadOrGen(_contentData,
                            _lastGenMap == _startMap ? null : rwStaticContentData,
                            _lastGenMap != _loadedMap[0]);
                    }
                }
            }

            return retMap;
        }

        public override object onMsg(params object[] rawData)
        {
            switch (rawData.getVal(0, ""))
            {
                case "msg_on_kill":
                {
                    #region 击杀计数

                    if (rawData.Length > 2) //带着固浆召唤物（会多计数）excel 里放一个召唤物的死亡判定录入
                    {
                        var role = (Game_Role)rawData[2];
                        if (null != role)
                        {
                            if (role.notAddKillCount)
                            {
                                return null;
                            }
                        }
                    }

                    ++fbh;

                    #endregion

                    break;
                }
            }

            return null;
        }
    }
}
