/*
 * Runs a single boss fight level on a boss room map. Static proxies let other code supply the map,
 * start the boss battle and handle the clear in place of the built-in steps. init loads the map,
 * sets up the player and UI, subscribes onBossLevelClear to the clear event, then starts the
 * battle through the proxy or after a 3 second delay.
 */
using System;
using System.Collections;
using CommonCode;
using JsonFx.Json;
using Spine;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    /// <summary>
    /// 格斗勇士
    /// </summary>
    public class Game_Level_FightBoss : Game_Level
    {
        /// <summary>
        /// When set, each proxy replaces a default step: recording the clear, starting the boss via
        /// setBossMap, and loading the room from _data._bossRoom.
        /// </summary>
        public static Action onBossClearProxy;
        public static Action bossBattleProxy;
        public static Func<Data_Map> mapRoomPreProxy;

        private static IProduct create(object[] msg)
        {
            var go = msg.getVal<GameObject>(0, null);

            if (go == null)
                return null;

            go.name = "FightBossBattle";

            return go.AddComponent<Game_Level_FightBoss>();
        }

        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            _data = data;

            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;

            // Event state is cleared before the map and UI are set up.
            Glb<Ui_Battle>.Inst.rEvtState.clearEvts();
            initLoadMap();
            initPlayer(player);
            initTouchPlane();
            initUiAndOthers();
            onLevelClearEvent += onBossLevelClear;

            if(bossBattleProxy != null)
            {
                bossBattleProxy?.Invoke();
            }
            else
            {
                CommonCode.Ex.delayCallAbsLite(3.00f, () =>
                {
                    setBossMap(_endMap);
                });
            }
        }

        private void onBossLevelClear()
        {
            if(onBossClearProxy != null)
            {
                onBossClearProxy?.Invoke();
            }
            else
            {
                // Records completion under the level id parsed as an integer; a non-numeric id or
                // any other failure is ignored.
                try
                {
                    Game_SaveLoad.addEndlessBossCompleteTime(int.Parse(_data._id));
                }
                catch
                {
                }
            }

            // Reported on every clear, whether or not the proxy ran.
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.s3Boss, 0, -1);
        }

        private void initLoadMap()
        {
            CommonCode.Ex.log("加载boss地图", Color.red);

            Data_Map bossMap = null;

            if(mapRoomPreProxy != null)
            {
                bossMap = mapRoomPreProxy.Invoke();
            }
            else
            {
                var refGo = _data._bossRoom;
                bossMap = refGo.loaded.GetComponent<Data_Map>();
                // The room reference is released once its Data_Map component has been read.
                refGo.ReleaseAfterRead();
            }

            loadMap(bossMap);
            _loadedMap[0].rwIsOpen = true;

            // Unlike the defender level, no static content data is passed when generating the map.
            _lastGenMap.delayLoadOrGen(null, null, false);
            _endMap = _lastGenMap;

            {
                Vector2I start = _endMap.rData._startGridPos;
                var grid = _endMap.getGrid(start.x, start.y);

                if (grid == null || grid.isBlocked())
                {
                    grid = _endMap.randGetGroundGrid();
                }

                _gogogoPos = grid.rCenterPos;
            }
        }

        /// <summary>
        /// Same setup as the defender level's player step, but without a revive subscription,
        /// teleport effect or defended target.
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

            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;

            Glb<Game_CamMgr>.Inst.changeCamState("normal");
            Glb<Game_CamMgr>.Inst.battleCamEnd();

            var lightMgr = Glb<Game_LightMgr>.Inst;
            Game_Level.changeLightFogWeather(_data);

            lightMgr.rwChaseTrans = _player.rTrans;

            Glb<Game_CamMgr>.Inst.clearTween();

            //btrec
            Game_SaveLoad.btRec_start(_data._id);

            //添加关卡buff
            addLevelBuff(_player);
        }

        private void initUiAndOthers()
        {
            var uiGlb = Glb<Ui_Battle>.Inst;
            uiGlb.showBtnBoss(false);
            uiGlb.showBtnNextLevel(false);
            uiGlb.showBtRec(false);
            uiGlb.hideDungeonBtn();

            // An empty name is passed, so no level-specific info panel is requested.
            uiGlb.showLevelInfo("");

            // Touch input is allowed once the UI has been set up.
            uiGlb.wCanTouch = true;
        }
    }
}
