/*
 * Runs one arena duel between the player and an opponent rebuilt from saved role data. init reads
 * the match options from exData, loads the map, places both fighters and applies the arena, weekly
 * and npc buffs, then sets up UI, camera and light before starting coArena. coArena plays the
 * intro in coArenaReady, gives back control and starts the countdown, and waits for a result. It
 * then settles score and progress and hands off to coOnArenaEnd, which plays the exit, shows the
 * end UI and switches back to the play level. Auto save stays off from init until that switch.
 */
using CommonCode;
using FMODUnity;
using JsonFx.Json;
using FENNERA;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Game_Level_Arena : Game_Level
    {
        /// <summary>
        /// Factory: returns null when msg yields no GameObject at index 0; otherwise renames that
        /// object and attaches a new arena level component to it.
        /// </summary>
        private static IProduct create(object[] msg)
        {
            GameObject o = msg.getVal<GameObject>(0);
            if (o == null)
            {
                return null;
            }
            o.name = "ArenaBattle";
            return o.AddComponent<Game_Level_Arena>();
        }
        
        /// <summary>
        /// Opponent record taken from exData; its _roleData builds _vsRole in initPlayer and its
        /// _roleName backs rVsRoleName.
        /// </summary>
        ArenaRoleInfo _vsRoleInfo;
        Game_Role _vsRole;
        /// <summary>
        /// Called only from coArena, and only when the player is still alive after the fight loop
        /// ends.
        /// </summary>
        Action _onBattleWin;//战斗胜利的回调
        /// <summary>
        /// Reset in init; the fight loop in coArena exits as soon as it is true.
        /// </summary>
        bool _stopGame;

        public int weekEndNpcIndex => _weekEndNpcIndex;
        /// <summary>
        /// -1 means an ordinary arena fight. A value of 0 or more selects an entry in
        /// arena._weekEnd._roles, which adds that entry's buffs, takes its light and fog tags, and
        /// picks the npc end panel on a win.
        /// </summary>
        private int _weekEndNpcIndex = -1;
        /// <summary>
        /// Raw indexes copied from exData weekEndBuffs; each is reduced modulo the arena's weekly
        /// buff count when the buffs are applied.
        /// </summary>
        List<int> _weekEndBuffs = new List<int>();
        private bool _weekEnd;

        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            _data = data;
            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;

            _stopGame = false;
            // Auto save stays off for the whole duel; coOnArenaEnd turns it back on just before
            // leaving the level.
            SaveLoad._allowAutoSave = false;
            _vsRoleInfo = _exData["vsRole"] as ArenaRoleInfo;
            _onBattleWin = _exData["onBattleWin"] as Action;
            // exData must hold weekEnd, because unboxing a missing entry to bool throws.
            _weekEnd = (bool) _exData["weekEnd"]; // bool类型肯定有值
            string nodeData = _exData["nodeData"] as string;
            // nodeData is space separated: the first token is the node type and, for npc nodes,
            // the second is the npc index; e.g. "npc 7" gives type npc and index 7.
            var nodeType = nodeData.Split(' ');
            var type = nodeType[0];
            _buffNames.Clear();
            _weekEndBuffs.Clear();
            Data_Map weekEndLevel = null;
            _weekEndNpcIndex = -1;
            var randArena = Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv);
            // The arena data is looked up from the saved arena map level.
            Data_Arena arenaData = Data_Arena.getPfb(randArena);
            if (type == "npc") // 周本
            {
                _weekEndNpcIndex = int.Parse(nodeType[1]);
                // Wraps the npc index into the weekly role list: with 3 roles, index 7 becomes 1.
                _weekEndNpcIndex %= arenaData._weekEnd._roles.Count;
                // A weekly room replaces the default map; if randGet returns null, weekEndLevel
                // stays null and initLoadMap loads the level-based map instead.
                var room = arenaData._weekEnd._rooms.randGet();
                if (room != null)
                {
                    weekEndLevel = room.loaded.GetComponent<Data_Map>();
                }
            }

            // 周本buff
            if (_weekEnd)
            {
                var buffs = _exData["weekEndBuffs"] as List<int>;
                // The list must exist whenever weekEnd is true; its values are copied into this
                // level's own list.
                _weekEndBuffs.AddRange(buffs);
            }
            
            // The buff caster is created only while _levelBuffCaster is null. When it exists it is
            // the caster of every buff added in initPlayer, in place of the fighters themselves.
            if (Vals.Inst._pfbLevelBuffCaster.loaded
                && _levelBuffCaster == null)
            {
                _levelBuffCaster = Instantiate(Vals.Inst._pfbLevelBuffCaster.loaded)
                            .GetComponent<Game_Role>();
                // Once the caster initialises, it is removed from the role manager and made
                // stealthy and immune to damage.
                _levelBuffCaster._evtInit += () =>
                {
                    GameRolesManager.remove(_levelBuffCaster);
                    _levelBuffCaster.rwStealth = true;
                    _levelBuffCaster.rwIgnoreDamage = true;
                };
            }
            // initLoadMap must run before initPlayer, which reads the start and boss grids from
            // _lastGenMap.
            initLoadMap(weekEndLevel);

            initPlayer(player);
            initTouchPlane();
            initUiAndOthers();

            // 召唤物
            saveSummonInBuffer(player);
            foreach (var sm in _summonBuffer)
            {
                if (sm.rMisc._isImmortal)
                {
                    continue;
                }
                sm.disappear(true);
            }
            
            StartCoroutine(coArena());
            // The progress Start event uses the map level clamped to 0..5, e.g. level 8 is sent as
            // 5 and -1 as 0; the Complete and Fail events in coArena use the same clamp.
            Game_ExFunc.sendProgressArena(Vals.Inst.randArenaId(CommonCode.Ex.max(CommonCode.Ex.min(Game_SaveLoad.rwArenaMapLv, 5), 0)), GAProgressionStatus.Start);
            
        }

        /// <summary>
        /// Filled by saveSummonInBuffer; init hides its entries and coArena places and reveals
        /// them.
        /// </summary>
        List<Game_Role> _summonBuffer = new List<Game_Role>(5);
        /// <summary>
        /// Rebuilds the buffer from living team 0 roles that mySummon accepts as this player's
        /// summons; a null or dead player leaves it empty.
        /// </summary>
        private void saveSummonInBuffer(Game_Role player)
        {
            _summonBuffer.Clear();
            if (player == null
                || !player.rIsAlive)
            {
                return;
            }

            foreach (var role in GameRolesManager.rTeam_0)
            {
                if (role == null
                    || !role.rIsAlive)
                {
                    continue;
                }

                if (player.mySummon(role, eRoleType.summon))
                {
                    _summonBuffer.Add(role);
                }
            }
        }
        
        /// <summary>
        /// With no map given, loads the arena prefab for the saved map level capped at 5, e.g.
        /// level 7 loads map_arena_5.
        /// </summary>
        private void initLoadMap(Data_Map map = null)
        {
            if (map == null)
            {
                map = ResLoader.Load<Data_Map>("pfb/map/map_arena_" + CommonCode.Ex.min(Game_SaveLoad.rwArenaMapLv, 5));
            }

            loadMap(map, true);
            _loadedMap[0].rwIsOpen = true;

            // Generation is finished here so that the grid queries below work, and the generated
            // map becomes _endMap.
            _lastGenMap.delayLoadOrGen();
            _endMap = _lastGenMap;
            Vector2I startPos = _endMap.rData._startGridPos;
            Game_TileMap_Grid bornGrid = _endMap.getGrid(startPos.x, startPos.y);
            // Falls back to a random ground grid when the start grid is missing or blocked;
            // _gogogoPos keeps the chosen grid's centre.
            if(bornGrid == null || bornGrid.isBlocked())
            {
                bornGrid = _endMap.randGetGroundGrid();
            }
            _gogogoPos = bornGrid.rCenterPos;
        }

        /// <summary>
        /// Reuses the passed player if it is alive; otherwise builds a new one from the player
        /// prefab and the saved equips and perks.
        /// </summary>
        private void initPlayer(Game_Role player = null)
        {
            if (player != null
                && player.rIsAlive)
            {
                wPlayer = player;
            }
            else
            {
                GameObject go = Instantiate(Vals.Inst._pfbPlayer.loaded);

                wPlayer = go.GetComponent<Game_Role>();
                // Skills are set up before equips and perks; the opponent below goes through the
                // same sequence.
                _player.initSkills(false);
                _player.initPlayerSkillsSlot();
                _player.setEquips(Game_SaveLoad.rEquips, true);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks());
            }

            // 玩家身上加buff
            if (Game_SaveLoad.rwArenaBuff.isNotNull())
            {
                // rwArenaBuff is a space separated list of buff prefab names. Unknown names are
                // skipped, and each applied name is kept in _buffNames so that coOnArenaEnd can
                // remove it.
                foreach (string arenaBuff in Game_SaveLoad.rwArenaBuff.Split(' '))
                {
                    var arenaBuffInst = Game_RoleBuff.getPfb(arenaBuff);
                    if (arenaBuffInst == null)
                    {
                        continue;
                    }

                    var caster = _levelBuffCaster ? _levelBuffCaster : _player;
                    _player.addBuff(arenaBuffInst.gameObject, caster);
                    _buffNames.Add(arenaBuffInst.name);
                }
            }

            // dir is the unit diagonal (about 0.707, 0, 0.707). The player starts 30 units back
            // along it from the start position and the opponent 30 units forward from the boss
            // grid; coArenaReady then slides both onto their grids.
            Vector3 dir = new Vector3(1, 0, 1);
            dir.Normalize();
            Vector3 playerPos = getPlayerStartPos();
            _player.rTrans.position = playerPos - dir * 30f;
            
            Vector3 startPoint = _lastGenMap.getGrid(_lastGenMap.rData._bossGridPos.x, _lastGenMap.rData._bossGridPos.y).rCenterPos;
            // The opponent's target spot is the boss grid centre, snapped to the terrain.
            Vector3 vsRolePos = Game_ExFunc.fitOnTerrain(startPoint, float.MinValue);
            
            // The opponent's saved JSON goes through Check.CheckArenaData before it is
            // deserialized. If it yields null, the opponent fights with six empty equip slots
            // and no perks.
            var info = JsonRW.loadStr<ArenaRoleInfo_SubDataV2>(Check.CheckArenaData(_vsRoleInfo._roleData))
                ?? new ArenaRoleInfo_SubDataV2 { _equips = new object[6] };
            // The opponent comes from its own prefab, is put on the team_1 layer and is named
            // vsRole.
            var vsRoleGo = Instantiate(Vals.Inst._pfbAnotherPlayer.loaded);
            vsRoleGo.layer = Ex.toInt(eLayer.team_1);
            vsRoleGo.name = "vsRole";
            _vsRole = vsRoleGo.GetComponent<Game_Role>();
            // 初始化所有技能额外信息
            if (info._exData != null && info._exData.Count > 0)
            {
                _vsRole.initSkillExData(info._exData);
            }

            _vsRole.s2AddData = info._s2Value;
            // Saved season data is kept only when its season number matches the current season;
            // otherwise the opponent gets null.
            if (info._spSaveData != null)
            {
                var sps = Vals_Season.Inst._seasonID == info._spSaveData._seasonNum
                    ? info._spSaveData._saveData
                    : null;
                _vsRole._spSaveData = sps;
            }

            _vsRole.initSkills(false);
            _vsRole.initPlayerSkillsSlot();
            _vsRole.setSkins(info._skins, false);
            _vsRole.setEquips(info._equips, true);
            _vsRole.instCdAllSkills();
            _vsRole.setPerks(info._perks, true, null, info._seasonData);
            {
                // 对手身上加buff
                var arena = Data_Arena.getPfb(Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv));
                if (arena != null)
                {
                    if (arena._vsBuffs != null)
                    {
                        var caster = _levelBuffCaster ? _levelBuffCaster : _vsRole;
                        // Each loaded arena buff goes on the opponent only, and none are added to
                        // _buffNames, since only the player's buffs are removed later.
                        foreach (RefGameObject vsBuff in arena._vsBuffs)
                        {
                            if (vsBuff.loaded == null)
                            {
                                continue;
                            }

                            _vsRole.addBuff(vsBuff.loaded, caster);
                        }
                    }
                }

                // 周本buff
                if (_weekEnd && _weekEndBuffs.Count >= 0 && arena._weekEnd._buffs.Count > 0)
                {
                    var vsCaster = _levelBuffCaster ? _levelBuffCaster : _vsRole;
                    var playerCaster = _levelBuffCaster ? _levelBuffCaster : _player;
                    foreach (int index in _weekEndBuffs)
                    {
                        int realIndex = index % arena._weekEnd._buffs.Count;
                        ArenaWeekBuff arenaWeekBuff = arena._weekEnd._buffs[realIndex];
                        var buff = arenaWeekBuff._buff;
                        if (buff == null || buff.loaded == null)
                        {
                            continue;
                        }

                        if (arenaWeekBuff.type == ArenaWeekBuffType.VsRole)
                        {
                            _vsRole.addBuff(buff.loaded, vsCaster);
                        }
                        else if (arenaWeekBuff.type == ArenaWeekBuffType.Player)
                        {
                            _player.addBuff(buff.loaded, playerCaster);
                            _buffNames.Add(buff.rResName);
                        }
                        else
                        {
                            _vsRole.addBuff(buff.loaded, vsCaster);
                            _player.addBuff(buff.loaded, playerCaster);
                            _buffNames.Add(buff.rResName);
                        }
                    }
                }

                // Npc fights also add every buff in that npc's own list, using the same target
                // rules and without any modulo.
                if (_weekEndNpcIndex >= 0)
                {
                    var vsCaster = _levelBuffCaster ? _levelBuffCaster : _vsRole;
                    var playerCaster = _levelBuffCaster ? _levelBuffCaster : _player;
                    var buffs = arena._weekEnd._roles[_weekEndNpcIndex]._buffs;
                    foreach (ArenaWeekBuff arenaWeekBuff in buffs)
                    {
                        var buff = arenaWeekBuff._buff;
                        if (buff == null || buff.loaded == null)
                        {
                            continue;
                        }

                        if (arenaWeekBuff.type == ArenaWeekBuffType.VsRole)
                        {
                            _vsRole.addBuff(buff.loaded, vsCaster);
                        }
                        else if (arenaWeekBuff.type == ArenaWeekBuffType.Player)
                        {
                            _player.addBuff(buff.loaded, playerCaster);
                            _buffNames.Add(buff.rResName);
                        }
                        else
                        {
                            _vsRole.addBuff(buff.loaded, vsCaster);
                            _player.addBuff(buff.loaded, playerCaster);
                            _buffNames.Add(buff.rResName);
                        }
                    }
                }
                
                _vsRole.rTrans.position = vsRolePos + dir * 30f;
                _vsRole.rwDir = -_player.faceTo(_vsRole);
            }
            
            // Gives the opponent a child with a sphere collider (radius 1.2, centred 1 unit up)
            // and a Game_Role_Select component; with zero local offset it moves with the opponent.
            GameObject dummy_ = new GameObject ("dummy") { 
	            transform=
	            {
		            parent = _vsRole.rTrans, localScale = Vector3.one, localPosition = Vector3.zero, localEulerAngles = Vector3.zero
	            }, 
	            layer = 28 
            };
            var col = dummy_.AddComponent<SphereCollider>();
            col.center= new Vector3(0,1,0);
            col.radius = 1.2f;
            dummy_.AddComponent<Game_Role_Select>();
            
            //镜头
            GameObject dummy = new GameObject("dummy");
            dummy.transform.parent = this.transform;
            dummy.transform.position = Vector3.Lerp(playerPos, vsRolePos, 0.5f);
            Game_CamMgr.Inst.rwLookTrans = dummy.transform;

            Game_CamMgr.Inst.changeCamState("arena_far", 0.5f, false);
            Game_CamMgr.Inst.battleCamEnd();
            //光源切换到竞技场
            Game_LightMgr light = Game_LightMgr.Inst;
            // Npc fights take light and fog tags from the npc entry; other fights build them from
            // the uncapped map level, e.g. level 3 uses jingjichang_3.
            if (_weekEndNpcIndex >= 0)
            {
                var arena = Data_Arena.getPfb(Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv));
                ArenaWeekEndRole role = arena._weekEnd._roles[_weekEndNpcIndex];
                light.changeLightState(role._lightTag);
                light.changeFog(role._fogTag);
            }
            else
            {
                light.changeLightState("jingjichang_" + Game_SaveLoad.rwArenaMapLv);
                light.changeFog("jingjichang_" + Game_SaveLoad.rwArenaMapLv);
            }

            Game_Env.changeWeather("none");
            light.rwChaseTrans = dummy.transform;

            Game_CamMgr.Inst.clearTween();
            // The copies are made after all skins are set, so they receive the fighters' skin
            // lists.
            copyPlayers(false);
        }

        public ExSpine_RtSkinChange rCopyPlayerSkin => _copyPlayerSkin;
        public ExSpine_RtSkinChange rCopyVsRoleSkin => _copyVsRoleSkin;

        public string rPlayerName => Game_SaveLoad.rwRoleName;
        /// <summary>
        /// Reads the name from the opponent record stored in init.
        /// </summary>
        public string rVsRoleName => _vsRoleInfo._roleName;
        public Game_Role rVsRole => _vsRole;
        
        private ExSpine_RtSkinChange _copyPlayerSkin;
        private ExSpine_RtSkinChange _copyVsRoleSkin;
        /// <summary>
        /// Makes display copies through RoleHelpFun.copyRole and gives each copy its source's
        /// skins. With onlyPlayer true only the player copy is remade, as coOnArenaEnd does.
        /// </summary>
        void copyPlayers(bool onlyPlayer = false)
        {
            //复制玩家技能动画等
            var instP = RoleHelpFun.copyRole(_player,"playerCopy");
            var copyP = instP.GetComponent<ExSpine_RtSkinChange>();

            _copyPlayerSkin = copyP;
            _copyPlayerSkin.AddAllSkins(_player.rSkins);
            if (onlyPlayer)
                return;

            var instR = RoleHelpFun.copyRole(_vsRole, "vsRoleCopy");
            var copyR = instR.GetComponent<ExSpine_RtSkinChange>();

            _copyVsRoleSkin = copyR;
            _copyVsRoleSkin.AddAllSkins(_vsRole.rSkins);
        }

        /// <summary>
        /// Hides the dungeon buttons and shows the arena panel with the level's icon and name. It
        /// also binds _timeCount to the panel's timer text, which first shows the full battle time.
        /// </summary>
        private void initUiAndOthers()
        {
            Ui_Battle inst = Glb<Ui_Battle>.Inst;
            inst.showBtnBoss(false);
            inst.showBtnNextLevel(false);
            inst.showBtRec(false);
            inst.showLevelInfo("arena");
            inst.hideDungeonBtn();
            Ui_Battle_LevelInfo levelInfo = inst.getLevelInfo("arena");
            if (levelInfo != null)
            {
                int arenaLv = Game_SaveLoad.rwArenaMapLv;
                levelInfo._arenaLvIcon.sprite = Vals.Inst._arenaLvIcon.getVal(arenaLv, null);
                levelInfo._arenaLvName.textSet(Game_ExFunc.getArenaLvName(arenaLv));

                _timeCount = levelInfo._arenaTimeCount;
                showTimeCount(Vals.Inst._exVals._arenaBattleTime);
            }

            inst.rEvtState.clearEvts();
            // The CG mask goes up here and comes down in coArenaReady after the intro.
            Ui_CgMode.showCgMask(true, 0.4f);
        }

        private Text _timeCount;
        /// <summary>
        /// Formats seconds as minutes:seconds, e.g. 95.4 gives 01:35; zero or less shows 00:00. For
        /// whole values from 1 to 5, an active battle UI also shows the end warning.
        /// </summary>
        void showTimeCount(float timeLeft)
        {
            if (timeLeft > 0)
            {
                var ts = TimeSpan.FromSeconds(timeLeft);
                if (_timeCount != null)
                {
                    _timeCount.textSet(string.Format("{0:#00}:{1:#00}", (int)ts.TotalMinutes, ts.Seconds));
                }
            }
            else
            {
                if (_timeCount != null)
                {
                    _timeCount.textSet("00:00");
                }
            }

            if (Glb<Ui_Battle>.hasInst
                    && Glb<Ui_Battle>.Inst.gameObject.activeSelf
                    && (int)timeLeft > 0
                    && (int)timeLeft < 6)
            {
                Glb<Ui_Battle>.Inst.showArenaEndTime((int)timeLeft);
            }
        }

        IEnumerator _coTimeCount;
        /// <summary>
        /// Keeps the remaining time encoded between ticks. Each tick shows the decoded value, waits
        /// one second and stores the value minus one, so 90 shows 90, 89, … 1. At zero a living
        /// player has damage stopped and is killed through arena_kill, so coArena scores a timeout
        /// as a loss.
        /// </summary>
        IEnumerator coTimeCount(float timeLeft)
        {
            var remainTime = Sec_Bit.encode(timeLeft);
            while (Sec_Bit.decode(remainTime) > 0)
            {
                var decodeTime = Sec_Bit.decode(remainTime);
                showTimeCount(decodeTime);
                yield return new WaitForSeconds(1f);
                remainTime = Sec_Bit.encode(decodeTime - 1);
            }
            if (_player != null && _player.rIsAlive)
            {
                Game_GlbRtData._gStopCalDamage = true;
                _player.arena_kill(_player.rBaseSkill, Vector3.up, eKillType.normal);
            }
        }
        
        /// <summary>
        /// Intro: with damage and input off, stops both AIs and waits for the ready UI to be
        /// destroyed. It then slides both fighters onto their grids over 0.4 s, plays the landing
        /// and taunt animations, and hands camera and light to the player. Input and damage stay
        /// off for coArena to restore.
        /// </summary>
        IEnumerator coArenaReady()
        {
            Game_GlbRtData._gStopCalDamage = true;
            Glb<Ui_Battle>.Inst.wCanTouch = false;
            
            yield return null;
            
            _player.actionStop();
            if (_player.rAi != null)
            {
                _player.rAi.to(false);
            }
            if (_vsRole.rAi != null)
            {
                _vsRole.rAi.to(false);
            }
            GameObject readyUiObj = Glb.glbInst(Vals.Inst._ui_refs._uiArenaReadyBattle.loaded);
            // Polls each frame; a destroyed Unity object compares equal to null, which ends the
            // wait.
            while (readyUiObj != null)
            {
                yield return null;
            }
            
            Vector3 playerStartPos = _player.rTrans.position;
            Vector3 vsRoleStartPos = _vsRole.rTrans.position;
            
            Vector3 playerPos = getPlayerStartPos();
            Game_TileMap_Grid bossStartGrid = _lastGenMap.getGrid(_lastGenMap.rData._bossGridPos.x, _lastGenMap.rData._bossGridPos.y);
            Vector3 vsRolePos = Game_ExFunc.fitOnTerrain(bossStartGrid.rCenterPos, float.MinValue);
            
            _copyVsRoleSkin.setShader("Custom/Spine Vertex Lit");

            _player.changeAni("rc_luodi_xh", true);
            _vsRole.changeAni("rc_luodi_xh", true);
            yield return CommonCode.Ex.fromTo_raw(0, 1, (float rate) =>
            {
                _player.rTrans.position = Vector3.Lerp(playerStartPos, playerPos, rate);
                _vsRole.rTrans.position = Vector3.Lerp(vsRoleStartPos, vsRolePos, rate);
            }, 0.4f, Vals.Inst._curves._roleRotCurve);
            _player.changeAni("rc_luodi", false);
            _vsRole.changeAni("rc_luodi", false);
            yield return CommonCode.Ex.waitAbs(0.367f);
            // The shout sound may be swapped by the player's animation component before it plays.
            var fa = _player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaShout"]);
            Ex.fmod_play("", fa);
            _player.changeAni("rc_luodi_shiwei", false, true);
            _vsRole.changeAni("rc_luodi_shiwei", false, true);
            yield return CommonCode.Ex.waitAbs(1.7f);
            Ui_CgMode.showCgMask(false, 0.3f);
            Game_CamMgr cam = Game_CamMgr.Inst;
            cam.rwLookTrans = _player.rTrans;
            cam.changeCamState("normal", 0.5f, false);
            cam.battleCamEnd();

            Game_LightMgr light = Game_LightMgr.Inst;
            light.clear();
            
            light.rwChaseTrans = _player.rTrans;
            light.restoreLightState(0.5f);
        }
        
        IEnumerator coArena()
        {
            yield return coArenaReady();
            
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_arena"]);
            
            Glb<Ui_Battle>.Inst.gameObject.to(true);
            _ = _player.rwStandGrid.rMap;

            // Summons are spread around a circle of radius 3 centred on the player, starting
            // toward the opponent; with 4 summons they go at 0, 90, 180 and 270 degrees. Immortal
            // summons stay where they are and take no slot, though the step size still counts
            // them.
            if (_summonBuffer.Count > 0)
            {
                Vector3 centerPos = _player.transform.position;
                Vector3 faceDir = _vsRole.transform.position - _player.transform.position;
                faceDir.y = 0;
                faceDir = faceDir.normalized;
                float angle = 360.0f / _summonBuffer.Count;
                float angleStart = 0;
                foreach (Game_Role sm in _summonBuffer)
                {
                    if (sm == null)
                    {
                        continue;
                    }
                    
                    if (sm.rAi != null)
                    {
                        sm.rAi.to(true);
                    }
                    
                    if (!sm.rMisc._isImmortal)
                    {
                        sm.transform.position = Quaternion.Euler(0, angleStart, 0) * faceDir * 3 + centerPos;
                        sm.disappear(false);
                        angleStart += angle;
                        if (sm.rwStealth)
                        {
                            sm.rwIgnoreDamage = false;
                            sm.rwStealth = false;
                        }
                    }
                }
            }
            if (_player.rAi != null)
            {
                _player.rAi.to(true);
            }
            if (_vsRole.rAi != null)
            {
                _vsRole.rAi.to(true);
            }
            
            // Input, damage and mana cost turn on only after the intro; the countdown then starts
            // at the configured battle time.
            Glb<Ui_Battle>.Inst.wCanTouch = true;
            
            Game_GlbRtData._gStopCalDamage = false;
            Game_GlbRtData._gStopManaCost = false;
            
            StartCoroutine(_coTimeCount = coTimeCount(Vals.Inst._exVals._arenaBattleTime));
            while (!_stopGame && _player.rIsAlive && _vsRole.rIsAlive)
            {
                yield return null;
            }
            // Stopped here so that a fight decided by a death cannot later run the timeout kill.
            if (_coTimeCount != null)
            {
                StopCoroutine(_coTimeCount);
            }
            Game_SaveLoad.rwIsInArena = false;
            
            // On a win the callback runs, Complete is sent and the saved arena buffs are removed.
            // On a loss the lose score is added and clamped at 0, e.g. 10 plus -30 stores 0. If
            // both are dead, nothing is scored.
            if (_player.rIsAlive)
            {
                if (_onBattleWin != null)
                {
                    _onBattleWin();
                }
                CommonCode.Ex.log("player win");
                PlayerPrefs.Save();
                Game_ExFunc.sendProgressArena(Vals.Inst.randArenaId(CommonCode.Ex.max(CommonCode.Ex.min(Game_SaveLoad.rwArenaMapLv, 5), 0)), GAProgressionStatus.Complete);

                if (Game_SaveLoad.rwArenaBuff.isNotNull())
                {
                    foreach (string arenaBuff in Game_SaveLoad.rwArenaBuff.Split(' '))
                    {
                        if (_player.hasBuff(arenaBuff))
                        {
                            _player.delBuff(arenaBuff);
                        }
                    }
                }
            }
            else if (_vsRole.rIsAlive)
            {
                Ex.fmod_play("", Vals_Audio.Inst["onLevelFail"]);
                CommonCode.Ex.log("vsRole win");
                Game_SaveLoad.rwArenaScore = CommonCode.Ex.max(Game_SaveLoad.rwArenaScore + (int)Vals.Inst._exVals._arenaLoseScore, 0);
                Game_GlbFunc.saveArenaData_lvScore();
                PlayerPrefs.Save();
                Game_ExFunc.sendProgressArena(Vals.Inst.randArenaId(CommonCode.Ex.max(CommonCode.Ex.min(Game_SaveLoad.rwArenaMapLv, 5), 0)), GAProgressionStatus.Fail);
            }
            // For either result, damage and input go off, the boss-killed UI is created, and a
            // time curve starts one frame after any earlier time control is cancelled.
            Game_GlbRtData._gStopCalDamage = true;
            Glb<Ui_Battle>.Inst.wCanTouch = false;
            Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
            Game_ExFunc.cancelTimeCtrl();
            yield return null;
            Game_ExFunc.timeCtrl(0.0f, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            
            Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);
            Ex.fmod_stop("bgm");
            yield return coOnArenaEnd();
        }

        /// <summary>
        /// Exit: camera and light turn to the opponent and the battle UI hides. After 3 s a living
        /// player idles and then sinks 18 units over 0.4 s. The player copy is remade, _buffNames
        /// is stripped from a living player and the end UI runs; when it is destroyed, auto save
        /// resumes and the play level loads.
        /// </summary>
        IEnumerator coOnArenaEnd()
        {
            changeLightFogWeather(rwInst.rData, "normal", "normal", "normal");
            
            Game_CamMgr cam = Glb<Game_CamMgr>.Inst;
            cam.rwLookTrans = _vsRole.rTrans;
            cam.changeCamState("arena_end", 0.5f, false);
            cam.battleCamEnd();

            var light = Glb<Game_LightMgr>.Inst;
            light.rwChaseTrans = _vsRole.rTrans;
            
            if (_player.rAi != null)
            {
                _player.rAi.to(false);
            }

            Glb<Ui_Battle>.Inst.gameObject.to(false);
            Glb<Ui_Battle>.Inst.refreshDungeonBtn();

            yield return CommonCode.Ex.waitAbs(3f);

            if (_player.rIsAlive)
            {
                _player.actionStop();
                yield return CommonCode.Ex.fromTo_raw(0, 1, (float val) =>
                {
                    _player.changeAni("", true, true);
                }, 1f);
            }
            else
            {
                yield return CommonCode.Ex.waitAbs(1f);
            }
            
            {
                Vector3 playerPos = _player.rTrans.position;
                Vector3 outPos = playerPos + new Vector3(0, -18f, 0);
                yield return CommonCode.Ex.fromTo_raw(0, 1f, (float rate) =>
                {
                    _player.rTrans.position = Vector3.Lerp(playerPos, outPos, rate);
                }, 0.4f, Vals.Inst._curves._roleRotCurve);
            }

            copyPlayers(true);
            if (_player.rIsAlive)
            {
                foreach (string buffName in _buffNames)
                {
                    _player.delBuff(buffName);
                }
            }
            GameObject endUiObj;
            // The npc panel is a kept instance, shown only when a weekly npc fight is won; every
            // other result creates the arena end UI. Either way the loop waits for that object to
            // be destroyed.
            if (_weekEndNpcIndex >= 0 && _player.rIsAlive) // 周本
            {
                Ui_ArenaNpcEndBattle.instance.Show();
                endUiObj = Ui_ArenaNpcEndBattle.instance.gameObject;
            }
            else
            {
                endUiObj = Glb.glbInst(Vals.Inst._ui_refs._uiArenaEndBattle.loaded);
            }
            
            while (endUiObj != null)
            {
                yield return null;
            }

            // A dead player's reference is cleared; a living player's rig gets the Spine vertex
            // lit shader.
            if (!_player.rIsAlive)
            {
                _player = null;
            }
            else
            {
                var wpn = _player.rAni.GetComponent<ExSpine_RtSkinChange>();
                wpn.setShader("Custom/Spine Vertex Lit");
            }

            SaveLoad._allowAutoSave = true;

            int playLevel = Game_SaveLoad.rwPlayLevel;
            int unlockLevel = Game_SaveLoad.rwClearLevel;
            // The second argument is true only when the play level does not exceed the cleared
            // level, e.g. play 4 with clear 5 gives true. The callback turns on the new level's
            // player AI and the battle UI.
            Game_Level.changeToLevel(Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel), playLevel <= unlockLevel, eGame_Level_Change.blackScreen, null, null, () =>
            {
                // 返回地牢
                Game_Role playerTemp = Game_Level.rwInst.rPlayer;
                if (playerTemp.rAi != null)
                {
                    playerTemp.rAi.to(true);
                }
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_Battle>.Inst.wCanTouch = true;
                Glb<Ui_Battle>.Inst.ui_btnArenaRefresh();
            });
        }

        /// <summary>
        /// Returns false and changes nothing once either fighter is missing or dead. Otherwise it
        /// leaves the arena with the lose score applied and saved, freezes both fighters, turns off
        /// their AI and damage, and returns true.
        /// </summary>
        public override bool onLevelStop()
        {
            if (_player == null
                || !_player.rIsAlive)
            {
                return false;
            }

            if (_vsRole == null
                || !_vsRole.rIsAlive)
            {
                return false;
            }

            Game_SaveLoad.rwIsInArena = false;
            Game_SaveLoad.rwArenaScore = CommonCode.Ex.max(Game_SaveLoad.rwArenaScore + (int)Vals.Inst._exVals._arenaLoseScore, 0);
            Game_GlbFunc.saveArenaData_lvScore();
            PlayerPrefs.Save();

            // 显示按键提示
            Game_ExFunc.showCtrlHint();
           
            _player.actionStop();
            _player.changeAni("", true, true);
            if(_player.rAi != null)
            {
                _player.rAi.to(false);
            }
            _vsRole.actionStop();
            _vsRole.changeAni("", true, true);
            if (_vsRole.rAi != null)
            {
                _vsRole.rAi.to(false);
            }
            Game_GlbRtData._gStopCalDamage = true;
            return true;
        }
        
        /// <summary>
        /// Filled in initPlayer and removed from the player in coOnArenaEnd; as a set, a name added
        /// by several buff lists is removed only once.
        /// </summary>
        HashSet<string> _buffNames = new HashSet<string>();
    }
}
