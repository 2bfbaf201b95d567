/*
 * Runs a kill race against one rival role. The player and the rival built by initVSRole each earn
 * progress from kill messages, and the player wins on reaching the needKill count read from the
 * dungeon shard. init sets the counters, loads the first rooms, creates both roles at the start
 * position and fills the "competition" UI with names and empty bars. loadMap spends a monster
 * budget, taken from the level's monster number, on each counted room. Once the budget runs out,
 * it switches to the boss room or stops loading, and marks the end map. Update watches the rival
 * and revives it five seconds after each death.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using static CommonCode.Ex;
using static JalmeDex.Game_ExFunc;
using static JalmeDex.Game_GlbRtData;

namespace JalmeDex
{
    public class Game_Level_Competition : Game_Level
    {
        private int _killCount;
        private int _levelMonLeft;
        /// <summary>
        /// Monster budget still to place in newly loaded rooms. Each counted room subtracts its
        /// monster total in loadMap.
        /// </summary>
        private int _roomGenCount;
        /// <summary>
        /// Set when a counted room loads after the budget is already spent; that room is the boss
        /// room when the level has a boss.
        /// </summary>
        private bool _roomGenBossCount;

        /// <summary>
        /// The rival's arena record, taken from exData["vsRole"]. When it is null, the rival keeps
        /// the default setup and no rival name is shown.
        /// </summary>
        private ArenaRoleInfo _vsRoleInfo;
        private Game_Role _vsRole;
        /// <summary>
        /// Kills credited to the player or to roles the player summoned, as decided by checkRole.
        /// </summary>
        private int _playerKillCount;
        private int _vsRoleKillCount;

        /// <summary>
        /// Comes from the shard JSON's "needKill" entry, and is -1 when that entry is absent.
        /// </summary>
        private int _targetCount;

        /// <summary>
        /// Factory hook. It adds the level component to the GameObject passed as the first
        /// argument, or returns null when none is given.
        /// </summary>
        private static IProduct create(params object[] msg)
        {
            var obj = msg.getVal(0, null as GameObject);
            if (obj == null)
            {
                return null;
            }

            return obj.AddComponent<Game_Level_Competition>();
        }

        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null,
            Hashtable exData = null)
        {
            _data = data;
            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;
            _vsRoleBorn = false;
            // The "as" cast leaves this null when the entry is missing or of another type.
            _vsRoleInfo = _exData["vsRole"] as ArenaRoleInfo;
            initLevelVals();
            initLoadMap();
            initPlayer(player);
            initTouchPlane();
            initUiAndOthers();
            CommonCode.Ex.log("level init end");
        }

        private void initLevelVals()
        {
            //room num
            _levelMonLeft = _data._monNum;
            _roomGenCount = _levelMonLeft;
            var shardData = _exData.getVal<Data_DungeonShard>(_exData_dungeon, null);
            var dic = CommonCode.JsonRW.loadStr<Dictionary<string, object>>(shardData._data);
            _targetCount = dic.getVal("needKill", -1, true);
            _vsRoleKillCount = 0;
            _playerKillCount = 0;
            exInit();
            loadPresetAndRandom();
        }

        private void initLoadMap()
        {
            CommonCode.Ex.timeMark("init load");
            RefGameObject map = _repStartRoom ?? _data._startRoom;
            loadMap(map.loaded != null ? map.loaded.GetComponent<Data_Map>() : null, false);
            map.ReleaseAfterRead();
            loadMap();
            loadMap();
            StartCoroutine(firstEnemyLoad());
            _loadedMap[0].rwIsOpen = true;
            _loadedMap[0].rwExitBridge.destroyDoor();
            StartCoroutine(coUpdateMap());
            CommonCode.Ex.timeCost("init load");
        }

        /// <summary>
        /// Same player setup as other levels, except skins are not set. A newly made player is also
        /// placed at the start position. In non-infinite runs, the first map's teleport effect is
        /// spawned there and parented to that map.
        /// </summary>
        private void initPlayer(Game_Role player = null)
        {
            if (player != null && player.rIsAlive)
            {
                wPlayer = player;
            }
            else
            {
                var play = Instantiate(Vals.Inst._pfbPlayer.loaded);
                wPlayer = play.GetComponent<Game_Role>();
                
                _player.initSkills(false);
                _player.initPlayerSkillsSlot();
                _player.setEquips(Game_SaveLoad.rEquips);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks());
                
                refreshEquipNeedExp();
                _player.rTrans.position = getPlayerStartPos();
                //teleport fx
                if (!_isInfinite && _loadedMap[0].rData._teleportFx != null)
                {
                    var pos = _player.rTrans.position.fitOnTerrain();
                    Instantiate(_loadedMap[0].rData._teleportFx, pos, Quaternion.identity).transform
                        .parent =
                        _loadedMap[0].rTrans;
                }
            }

            //generate vs role
            _vsRole = initVSRole();
            _vsRole.rTrans.position = getPlayerStartPos();
            _vsRole.changeAni("");
            CommonCode.Ex.delayCall(this, 3f, () =>
            {
                if (_vsRole.rAi != null)
                {
                    _vsRole.rAi.to(true);
                }
            });
            
            Game_CamMgr.Inst.rwLookTrans = _player.rTrans;
            Game_CamMgr.Inst.changeCamState("normal", .5f);
            Game_CamMgr.Inst.battleCamEnd();

            Game_LightMgr camMgr = Game_LightMgr.Inst;
            Game_Level.changeLightFogWeather(_data);
            camMgr.rwChaseTrans = _player.rTrans;
            Game_CamMgr.Inst.clearTween();
            Game_SaveLoad.btRec_start(_data._id);
            addLevelBuff(_player);
        }

        /// <summary>
        /// Parses the rival's stored data when present. Skill extra data is applied before
        /// initSkills, while equipment and perks are applied after the slots are built. Setting
        /// _vsRoleBorn makes Update start watching for the rival's death.
        /// </summary>
        private Game_Role initVSRole()
        {
            var dat = _vsRoleInfo != null
                ? CommonCode.JsonRW.loadStr<ArenaRoleInfo_SubDataV2>(Check.CheckArenaData(_vsRoleInfo._roleData))
                : null;

            var role = Instantiate(Vals.Inst._pfbCompetitionPlayer.loaded);
            role.layer = (int)eLayer.team_0;
            role.name = "vsRole";
            var play = role.GetComponent<Game_Role>();
            
            if (dat != null && dat._exData != null && dat._exData.Count > 0)
            {
                play.initSkillExData(dat._exData);
            }
            play.initSkills(false);
            play.initPlayerSkillsSlot();
            if (dat != null)
            {
                play.setEquips(dat._equips);
            }
            play.instCdAllSkills();
            if (dat != null)
            {
                play.setPerks(dat._perks, true, _vsRoleInfo, dat._seasonData);
            }
            _vsRoleBorn = true;
            return play;
        }

        private void initUiAndOthers()
        {
            Ui_Battle uiBt = Ui_Battle.Inst;
            uiBt.setLevelName(_data._id);
            uiBt.showBtnBoss(false);
            uiBt.showBtnNextLevel(false);
            uiBt.showBtRec(false);
            uiBt.showLevelInfo("competition");
            var uiLvInfo = uiBt.getLevelInfo("competition");
            uiLvInfo._playerProgress.value = 0;
            uiLvInfo._enemyProgress.value = 0;
            if (uiLvInfo._playerName != null)
            {
                CommonCode.Ex.textSet(uiLvInfo._playerName, Game_SaveLoad.rwRoleName);
            }

            if (uiLvInfo._vsRoleName != null && _vsRoleInfo != null)
            {
                CommonCode.Ex.textSet(uiLvInfo._vsRoleName, _vsRoleInfo._roleName);
            }
        }
        /// <summary>
        /// In non-infinite runs with a boss, loading stops (returns null) once the budget is spent
        /// and the boss flag is set; if the budget is spent but the flag is not set yet, the boss
        /// room or its replacement is loaded instead. Without a boss, loading stops as soon as the
        /// budget is spent.
        /// </summary>
        protected override Game_TileMap loadMap(Data_Map customMap = null, bool countGen = true)
        {
            if (!_isInfinite)
            {
                if (_data._rBoss.isNotNull())
                {
                    if (_roomGenCount < 1 && _roomGenBossCount)
                    {
                        return null;
                    }

                    if (_roomGenCount < 1 && _data._bossRoom.rResName.isNotNull())
                    {
                        var bRoom = _repBossRoom ?? _data._bossRoom;
                        customMap = bRoom.loaded != null ? bRoom.loaded.GetComponent<Data_Map>() : null;
                        bRoom.ReleaseAfterRead();
                    }
                }
                else
                {
                    if (_roomGenCount < 1)
                    {
                        return null;
                    }
                }
            }

            // Counted loads subtract monsters × waves. Budget 20, room with 4 monsters, monNum_x
            // 0.5 and 2 waves: cost (4 + (int)2) × 2 = 12, leaving 8. The next such room takes it
            // to -4. The load after that becomes the boss room, sets the flag and is recorded as
            // _endMap.
            var map = base.loadMap(customMap, countGen);
            if (!_isInfinite)
            {
                if (countGen)
                {
                    if (_roomGenCount > 0)
                    {
                        var monNum = map.rData.getMonNum();
                        monNum += (int)(monNum * _exData_monNum_x.rGlbRtData());
                        monNum *= map.rData._customProps.monWaves.max(1);
                        _roomGenCount -= monNum;
                    }
                    else
                    {
                        _roomGenBossCount = true;
                    }
                }

                //room boss
                if (_data._rBoss.isNotNull())
                {
                    if (_roomGenCount < 1 && _roomGenBossCount)
                    {
                        _endMap = map;
                    }
                }
                else
                {
                    if (_roomGenCount < 1)
                    {
                        _endMap = map;
                    }
                }
            }

            return map;
        }

        //check kill 
        private bool checkRole(Game_Role role, Game_Role killer)
        {
            if (killer == null)
            {
                return false;
            }

            if (role == killer)
            {
                return true;
            }

            if (role.rMisc._roleType == eRoleType.summon && role.rwSummoner == killer)
            {
                return true;
            }

            if (role.rMisc._roleType == eRoleType.totem && role.rwSummoner == killer)
            {
                return true;
            }

            if (role.rMisc._roleType == eRoleType.trap && role.rwSummoner == killer)
            {
                return true;
            }

            if (role.rMisc._roleType == eRoleType.portal && role.rwSummoner == killer)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True while the rival is alive and being watched. It is cleared on death so recovery is
        /// scheduled only once, and set again after the revive.
        /// </summary>
        private bool _vsRoleBorn;

        /// <summary>
        /// Polls the rival every frame and schedules one recovery per death.
        /// </summary>
        private void Update()
        {
            if (_vsRoleBorn && !_vsRole.rIsAlive)
            {
                _vsRoleBorn = false;
                needRecoveryVSRole();
            }
        }

        private void needRecoveryVSRole()
        {
            var deadPos = _vsRole.rTrans.position;
            // After 5 s, unless the level object has been destroyed, the rival is revived on
            // team_0. It goes back to its death position if that spot is still a valid place to
            // stand, otherwise to a position from the first room.
            CommonCode.Ex.delayCallLite(5, () =>
            {
                if (this == null)
                {
                    return;
                }
                _vsRole.revive(eLayer.team_0);
                _vsRole.rTrans.position = calculateBornPos(deadPos).fitOnTerrain();
                _vsRoleBorn = true;
            });
        }

        private Vector3 calculateBornPos(Vector3 deadPos)
        {
            if (deadPos.checkStandPosValid())
            {
                return deadPos;
            }

            return Game_TileMap.getAPosFromFirstRoom();
        }
        
        private List<float> _showElite = new List<float>();
        
        /// <summary>
        /// Turns off damage and mana cost, stops monster generation and, one frame later, kills the
        /// remaining monsters. It then plays the boss-kill effects, hides the battle UI and drops
        /// the award. After 1.5 s it drops the treasure and runs the level-clear sequence.
        /// </summary>
        private IEnumerator coVictory()
        {
            Game_GlbRtData._gStopCalDamage = true;
            Game_GlbRtData._gStopManaCost = true;

            if (_coGenMapMon != null)
            {
                StopCoroutine(_coGenMapMon);
            }
            yield return null;

            GameRolesManager.killAllMon();

            Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);
            Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
            timeCtrl(0, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            Ui_Battle.Inst.gameObject.to(false);
            dropLevelAward();
            
            yield return new WaitForSeconds(1.5f);
            
            //dropTreasue
            dropBossTreasue(_player.rTrans.position);
            
            Ex.fmod_play("", Vals_Audio.Inst["onLevelVictory"]);
            yield return coOnLevelClear();
        }

        /// <summary>
        /// The caster is read from index 1. Each kill raises one side's bar by 1/_targetCount: with
        /// 30 needed, the 15th player kill sets it to 0.5. Victory fires only on exact equality, so
        /// it starts once, and with the -1 default it never fires. Rival kills only move the enemy
        /// bar.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            if (rawData.getVal(0, "") == "msg_on_kill")
            {
                var caster = rawData.getVal(1, null as Game_Role);
                var uiLvInfo = Ui_Battle.Inst.getLevelInfo("competition");
                if (checkRole(caster, _player))
                {
                    ++_playerKillCount;
                    uiLvInfo._playerProgress.value = (float)_playerKillCount / _targetCount;
                    if (_playerKillCount == _targetCount)
                    {
                        StartCoroutine(coVictory());
                    }
                }
                else if (checkRole(caster, _vsRole))
                {
                    ++_vsRoleKillCount;
                    uiLvInfo._enemyProgress.value = (float)_vsRoleKillCount / _targetCount;
                }
            }

            return null;
        }
    }
}
