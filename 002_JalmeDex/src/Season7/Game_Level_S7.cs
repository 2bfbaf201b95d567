/*
 * Runs a gauntlet level in which the player fights simulated opponents, built from stored role
 * data, one challenge position at a time under a countdown. init reads the setup table, picks an
 * affix and a map, places the player and the first opponent, and starts coS7Battle. That coroutine
 * plays the drop-in intro, enables fighting and waits on the shared _stopGame flag. onMsg advances
 * winCount on each opponent kill, and WaitReviveVsRole, RepeatReady and CoReliveReady then bring
 * in the next opponent. The timeout, the player's fall or the last win sets _stopGame, after which
 * coOnS7End shows the result and ManualExit restores the player and leaves the level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Season2;
using SeasonProperty;
using JalmeDex;
using UnityEngine;

namespace Season7
{
/// <summary>
/// Level behaviour attached by create; init must run before anything else, since every coroutine
/// and onMsg read the fields it fills.
/// </summary>
public class Game_Level_S7 : Game_Level
{
    /// <summary>
    /// Invoked as the landing animation starts, both in the first intro (coBattleReady) and in each
    /// replacement opponent's intro (CoReliveReady); it may be null.
    /// </summary>
    public System.Action onFinishReadyEvent;

    /// <summary>
    /// The player's living summons gathered in init. They are hidden before the intro and placed in
    /// a ring around the player once fighting starts. The 5 is only the initial capacity.
    /// </summary>
    List<JalmeDex.Game_Role> _summonBuffer = new List<JalmeDex.Game_Role>(5);
    // 记录要移除的Buff和被动技能
    HashSet<string>       _buffNames    = new HashSet<string>();
    /// <summary>
    /// Filled only in initPlayer and read in coOnS7End, which clears these names from a surviving
    /// player: buff names go to delBuff, and skill names go to SetPassiveOrSPSkill with null.
    /// </summary>
    HashSet<string>       _skillNames = new HashSet<string>();
    #region 服务起
    /// <summary>
    /// Takes a GameObject from slot 0 of msg, renames it and attaches this component; returns null
    /// when slot 0 yields no GameObject.
    /// </summary>
    static IProduct create(object[] msg)
    {
        var prefab = CommonCode.Ex.getVal<GameObject>(msg, 0);
        if (prefab == null)
            return null;
        prefab.name = "Game_Level_S7";
        return prefab.AddComponent<Game_Level_S7>();
    }
    #endregion

    #region 变量

    /// <summary>
    /// One entry per challenge position. A null entry is an empty position that counts as won
    /// without a fight, and the list's count becomes totalPosCount.
    /// </summary>
    List<ArenaRoleInfo> _vsRoleInfos;
    /// <summary>
    /// AI style per position, indexed by winCount whenever an opponent is built, so it is read in
    /// step with _vsRoleInfos.
    /// </summary>
    List<SimulateAIType> _aiTypes;

    /// <summary>
    /// The current opponent; it is destroyed and rebuilt for each position in WaitReviveVsRole.
    /// </summary>
    Game_Role     _vsRole;
    /// <summary>
    /// After exit, chooses between the arena refresh button (true) and the battle panel (false).
    /// </summary>
    bool          _isTest    = false;
    /// <summary>
    /// Set by the timeout, the player's fall or the last position won. coS7Battle polls it,
    /// WaitReviveVsRole gives up when it is set, and onMsg ignores kills after it.
    /// </summary>
    bool          _stopGame  = false;
    /// <summary>
    /// Cloned under this level from the chosen defense affix set. BeforeBattle receives winCount
    /// before each fight, and OnLvEnd calls OnBattleEnd.
    /// </summary>
    AS7Affix      _affix     = null;
    /// <summary>
    /// Empty midpoint object that the camera and light follow during the first intro.
    /// </summary>
    GameObject    _dummyObj  = null;
    /// <summary>
    /// Skin component of a hidden clone of the player, made once by copyPlayers and destroyed in
    /// ManualExit.
    /// </summary>
    ExSpine_RtSkinChange _copyPlayerSkin = null;
    // 时间倒计时
    IEnumerator _coTimeCount;
    /// <summary>
    /// Where the last opponent fell; the star drop and the next opponent's first placement use it.
    /// </summary>
    Vector3     _vsDiePos;
    #endregion

    #region 公共interface

    // 角色击杀数量
    public int killVsRoleCount { get; private set; }
    // 胜利数量
    public int winCount { get; private set; }
    // 总共挑战位次数量
    public int totalPosCount { get; private set; }
    // 额外玩家
    public int spaceRoleCount { get; private set;}
    /// <summary>
    /// isTrain and pointIndex are copied from the setup table in init and passed unchanged to the
    /// result screen.
    /// </summary>
    public bool isTrain { get; private set; }
    public int pointIndex { get; private set; }
    // 准备开始时的位置
    public Vector3 playerReadyPos { get; private set; }
    /// <summary>
    /// Ready points lie 30 units off the birth points along the normalized (1,0,1) diagonal, behind
    /// the player and beyond the opponent, so the intro slides them toward each other; for
    /// replacement opponents the ready point is instead 30 units farther from the player.
    /// </summary>
    public Vector3 vsRoleReadyPos { get; private set; }
    // 正式开始时的位置
    public Vector3 playerBirthPos { get; private set; }
    /// <summary>
    /// For the first opponent this is the map's boss grid; RandRelivePos picks it for each later
    /// opponent.
    /// </summary>
    public Vector3 vsRoleBirthPos { get; private set; }
    public ExSpine_RtSkinChange rCopyPlayerSkin => _copyPlayerSkin;
    public string rPlayerName => Game_SaveLoad.rwRoleName;
    public Game_Role rVsRole => _vsRole;

    /// <summary>
    /// The setup table must hold vsRoles, isTrain and pointIndex, because isTrain and pointIndex
    /// are unboxed directly and missing keys throw; vsSpaceCount, affixIndex and isTest are
    /// optional. Map loading comes before initPlayer, which reads the generated map for birth
    /// points, and summons are buffered only after the player is settled.
    /// </summary>
    public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null,
        Hashtable exData = null)
    {
        this._data       = data;
        _isInfinite = isInfinite;
        _mode       = mode;
        _exData     = exData;
        _stopGame   = false;

        // Autosave stays off for the whole fight and is switched back on only in ManualExit.
        SaveLoad._allowAutoSave = false;

        _vsRoleInfos = _exData["vsRoles"] as List<ArenaRoleInfo>;
        try
        {
            // A missing key or a non-int value throws in the cast, and the catch turns both cases
            // into zero.
            spaceRoleCount = (int)_exData["vsSpaceCount"];
        }
        catch
        {
            spaceRoleCount = 0;
        }
        
        _aiTypes = _exData["aiTypes"] as List<SimulateAIType>;

        S7DeffenseAffixDomain affixDomain = null;
        if (_exData.ContainsKey("affixIndex"))
        {
            // affixIndex selects a defense affix set. The AS7Affix on its prefab is cloned as a
            // child of this level, so the clone goes away with the level.
            var dindex   = (int)_exData["affixIndex"];
            affixDomain  = SingletonConfig<S7Config>.instance.GetDefenseAffixSet(dindex);
            if (affixDomain != null && affixDomain.affix != null)
            {
                var go = affixDomain.affix.loaded;
                if (go != null)
                {
                    var affix = go.GetComponent<AS7Affix>();
                    if (null != affix)
                    {
                        _affix = UnityEngine.Object.Instantiate(affix, transform);
                        _affix.name = affix.name;
                    }
                }
            }
        }

        Glb<Ui_Battle_MsgRect>.Inst.CheckS7ChatBtn();

        _isTest = false;
        if (_exData.ContainsKey("isTest"))
        {
            _isTest = (bool)_exData["isTest"];
        }

        // S7新增的奖八环节
        isTrain = (bool)_exData["isTrain"];
        // Unlike the optional keys above, these are unboxed without a check.
        pointIndex = (int)_exData["pointIndex"];

        // Counters restart at zero; initPlayer then raises winCount past any leading empty
        // positions.
        totalPosCount = _vsRoleInfos.Count;
        winCount = 0;
        killVsRoleCount = 0;

        // Clears leftovers from any earlier run on this instance.
        _dropIcons.Clear();
        _buffNames.Clear();
        _skillNames.Clear();

        // 开始进行初始化
        Data_Map  map = null;
        // The map comes from the affix set when that set lists any maps, else from the global
        // config list. A null result makes initLoadMap fall back to an arena map chosen by saved
        // level.
        if (affixDomain != null && affixDomain.maps.Count > 0)
        {
            var mapGo = CommonCode.Ex.randGet(affixDomain.maps).loaded;
            if (mapGo != null)
                map = mapGo.GetComponent<Data_Map>();
        }
        else
        if (SingletonConfig<S7Config>.instance.data.maps.Count > 0)
        {
            var mapGo = CommonCode.Ex.randGet(SingletonConfig<S7Config>.instance.data.maps).loaded;
            if (mapGo != null)
                map = mapGo.GetComponent<Data_Map>();
        }
        // Light and fog keys are the map name without its first four characters, lower-cased; for
        // example, a map named "map_Desert" gives "desert".
        if (map != null)
        {
            // 改变光照开关
            var mapName = map.name.Substring(4).ToLower();
            
            var lightMgr = Glb<Game_LightMgr>.Inst;
            lightMgr.changeLightState(mapName, true, 1);
            lightMgr.changeFog(mapName, 1);
        }
        // 改变天气
        Game_Env.changeWeather("none");
        // Builds one hidden caster per level. On its init event it leaves the role manager, turns
        // stealthy and ignores damage, so the buffs it casts come from a source that cannot be
        // targeted.
        if (Vals.Inst._pfbLevelBuffCaster.loaded && _levelBuffCaster == null)
        {
            _levelBuffCaster = UnityEngine.Object.Instantiate(Vals.Inst._pfbLevelBuffCaster.loaded).GetComponent<Game_Role>();
            _levelBuffCaster._evtInit += () =>
            {
                GameRolesManager.remove(_levelBuffCaster);
                _levelBuffCaster.rwStealth = true;
                _levelBuffCaster.rwIgnoreDamage = true;
            };
        }
        initLoadMap(map);
        initPlayer(player);
        initTouchPlane();
        initUiAndOthers();
        // Summons are gathered after initPlayer settles the player, then hidden so they stay out
        // of the intro; immortal summons stay visible.
        saveSummonInBuffer(player);
        foreach (var summon in _summonBuffer)
        {
            if (!summon.rMisc._isImmortal)
                summon.disappear();
        }
        // The first fight's index equals the number of leading empty positions already counted as
        // won.
        if(_affix != null)
            _affix.BeforeBattle(winCount);
        StartCoroutine(coS7Battle());
    }

    #endregion
    /// <summary>
    /// Collects team-0 roles that are alive and summoned by the player. A null or dead player
    /// leaves the buffer empty.
    /// </summary>
    void saveSummonInBuffer(Game_Role player)
    {
        _summonBuffer.Clear();
        if (player == null || !player.rIsAlive)
            return;
        foreach (var role in Game_Role.rTeam_0)
        {
            if (role != null && role.rIsAlive)
            {
                if (player.mySummon(role, eRoleType.summon))
                {
                    _summonBuffer.Add(role);
                }
            }
        }
    }

    /// <summary>
    /// The fallback map uses the saved arena map level capped at 5, so level 7 loads map_arena_5.
    /// The start point is the start grid of the last generated map, or a random ground grid when
    /// that grid is missing or blocked.
    /// </summary>
    void initLoadMap(Data_Map map = null)
    {
        if(map == null)
            map = ResLoader.Load<Data_Map>("pfb/map/map_arena_" + CommonCode.Ex.min(Game_SaveLoad.rwArenaMapLv, 5));
        // 9屏解决
        loadMap(map, true);

        _loadedMap[0].rwIsOpen = true;
        _lastGenMap.delayLoadOrGen();
        _endMap = _lastGenMap;
        var startPos = _endMap.rData._startGridPos;
        var standGrid = _endMap.getGrid(startPos.x, startPos.y);
        if (standGrid == null || standGrid.isBlocked())
            standGrid = _endMap.randGetGroundGrid();

        rGogogoPos = standGrid.rCenterPos;
    }
    
    /// <summary>
    /// Assigned as each opponent's bodySinkProxy; it does nothing.
    /// </summary>
    void VsRoleBodySinkProxy(Game_Role role)
    {
        // 不必处理锁屏情况，所有都会自动挂掉
    }

    /// <summary>
    /// Reuses a living player that is passed in; otherwise it instantiates a fresh player and sets
    /// its skills, equipment and cooldowns from saved data. It then applies perks, config buffs and
    /// the level buff, places both fighters, builds the first opponent and sets up the intro
    /// camera.
    /// </summary>
    void initPlayer(Game_Role player = null)
    {
        if (player != null && player.rIsAlive)
            wPlayer = player;
        else
        {
            GameObject playerGo = UnityEngine.Object.Instantiate(Vals.Inst._pfbPlayer.loaded);
            wPlayer = playerGo.GetComponent<Game_Role>();
            // 这里重新刷新了技能，不应该在开始关卡前主动刷新技能，否则武器的技能会丢失！怪怪怪！
            _player.initSkills(false);
            _player.initPlayerSkillsSlot();
            _player.setEquips(Game_SaveLoad.rEquips, true);
            _player.instCdAllSkills();
        }
        _player.setPerks(Game_SaveLoad.getPerks(false), false, null, null, false);
        _player.setPerks(Game_SaveLoad.getPerks(false), true, null, null, true);

        // 动态加一些Buff
        // 设置玩家的buff
        if (SingletonConfig<S7Config>.instance.data.playerBuffs.Count  > 0)
        {
            // Config entries that carry a Game_RoleBuff are added as buffs, cast by the hidden
            // caster when it exists. Any other entry is set as a passive or special skill under
            // its own name. Both kinds are recorded so coOnS7End can remove them.
            var caster = _levelBuffCaster ? _levelBuffCaster : _player;
            foreach (var refGo in SingletonConfig<S7Config>.instance.data.playerBuffs)
            {
                if (refGo.loaded != null)
                {
                    if (refGo.loaded.GetComponent<Game_RoleBuff>() != null)
                    {
                        _buffNames.Add(refGo.loaded.name);
                        _player.addBuff(refGo.loaded, caster);
                    }
                    else
                    {
                        _player.SetPassiveOrSPSkill(refGo.loaded.name, refGo.loaded.name);
                        _skillNames.Add(refGo.loaded.name);
                    }
                }
            }
        }
        addLevelBuff(_player);
        // The normalized diagonal is about (0.707, 0, 0.707), so the player's ready point sits
        // about (-21.2, 0, -21.2) from its birth point.
        var readyDir = new Vector3(1, 0, 1);
        readyDir.Normalize();
        playerBirthPos = getPlayerStartPos();
        playerReadyPos = playerBirthPos - readyDir * 30;
        _player.rTrans.position = playerReadyPos;
        // The opponent's birth point is the centre of the boss grid, fitted onto the terrain.
        var bossPos = _lastGenMap.getGrid(_lastGenMap.rData._bossGridPos.x, _lastGenMap.rData._bossGridPos.y).rCenterPos;
        bossPos = Game_ExFunc.fitOnTerrain(bossPos);
        vsRoleBirthPos = bossPos;
        {
            ArenaRoleInfo roleInfo = null;
            // Finds the first non-null position and counts each null entry before it as a win; for
            // example, [null, null, A] leaves winCount at 2 and builds A.
            for (int i = 0; i < _vsRoleInfos.Count; ++i)
            {
                if (_vsRoleInfos[i] == null)
                {
                    ++winCount;
                    continue;
                }
                roleInfo = _vsRoleInfos[i];
                break;
            }

            // Parses the opponent's stored data after Check.CheckArenaData. If parsing yields
            // null, a blank record with six empty equipment slots is used.
            var data = JsonRW.loadStr<ArenaRoleInfo_SubDataV2>(Check.CheckArenaData(roleInfo._roleData), false)
                ?? new ArenaRoleInfo_SubDataV2 { _equips = new object[6] };
            {
                //创建模拟玩家
                var playerGo = UnityEngine.Object.Instantiate(Vals.Inst._pfbAnotherPlayer.loaded);
                playerGo.layer = JalmeDex.Ex.toInt(eLayer.team_1);
                playerGo.name = "vsRole";
                _vsRole       = playerGo.GetComponent<Game_Role>();
                if (data._exData != null && data._exData.Count > 0)
                    _vsRole.initSkillExData(data._exData);
                _vsRole.s2AddData = data._s2Value;
                
                if (null != data._spSaveData)
                {
                    // Season save data is kept only when its season number matches the running
                    // season; otherwise the opponent gets null.
                    var retSD = Vals_Season.Inst._seasonID == data._spSaveData._seasonNum ? data._spSaveData._saveData : null;
                    _vsRole._spSaveData = retSD;
                }

                // This setup sequence is repeated in WaitReviveVsRole for each replacement
                // opponent.
                _vsRole.bodySinkProxy = VsRoleBodySinkProxy;
                _vsRole.isCanRevive = true;
                _vsRole.initSkills(false);
                _vsRole.initPlayerSkillsSlot();
                _vsRole.setSkins(data._skins, false);
                _vsRole.setEquips(data._equips, true);
                _vsRole.instCdAllSkills();
                _vsRole.setPerks(data._perks, true, null, data._seasonData);

                // 设置对手的思考方式
                var aiComp = _vsRole.GetComponent<Game_RoleAi_SimulatePlayer>();
                if (aiComp != null)
                {
                    // winCount is the index of the position now being fought, so the AI style
                    // matches that entry.
                    aiComp.SetAIType(_aiTypes[winCount]);
                }

                // 设置对手的buff
                if (SingletonConfig<S7Config>.instance.data.vsBuffs.Count  > 0)
                {
                    // Same buff-or-skill rule as for the player. These names are not recorded
                    // because the opponent object is destroyed afterwards.
                    var caster = _levelBuffCaster ? _levelBuffCaster : _vsRole;
                    foreach (var refGo in SingletonConfig<S7Config>.instance.data.vsBuffs)
                    {
                        if (refGo.loaded != null)
                        {
                            if (refGo.loaded.GetComponent<Game_RoleBuff>() != null)
                                _vsRole.addBuff(refGo.loaded, caster);
                            else
                                _vsRole.SetPassiveOrSPSkill(refGo.loaded.name, refGo.loaded.name);
                        }
                    }
                }
                
                // Mirrors the player's ready offset on the far side, so the two fighters start 60
                // units farther apart along the diagonal than their birth points.
                vsRoleReadyPos = bossPos + readyDir * 30;
                _vsRole.rTrans.position = vsRoleReadyPos;
                // 播放的时候一定要面对面
                _vsRole.rwDir = -_player.faceTo(_vsRole);

                // 设置对手tag
                var vsDummy = new GameObject("dummy")
                {
                    transform =
                    {
                        parent = _vsRole.rTrans,
                        localScale = Vector3.one,
                        localPosition = Vector3.zero,
                        localEulerAngles = Vector3.zero,
                    },
                    layer = eLayer.uiSelect.toInt()
                };
                // A child on the uiSelect layer with a sphere collider (radius 1.2, centred 1 unit
                // up) and Game_Role_Select gives the opponent a selectable area.
                var col = vsDummy.AddComponent<SphereCollider>();
                col.center = new Vector3(0, 1, 0);
                col.radius = 1.2f;
                vsDummy.AddComponent<Game_Role_Select>();
                // 设置关卡BUff
                addLevelBuff(_vsRole);
                
                //创建虚拟目标
                var dummyObj = new GameObject("dummy");
                dummyObj.transform.parent = transform;
                // The camera and light follow this point halfway between the two birth points
                // during the intro; coBattleReady switches both to the player afterwards.
                dummyObj.transform.position = Vector3.Lerp(playerBirthPos, vsRoleBirthPos, 0.5f);
                _dummyObj = dummyObj;
                Glb<Game_CamMgr>.Inst.rwLookTrans = dummyObj.transform;
                Glb<Game_CamMgr>.Inst.changeCamState("arena_far", 0.5f);
                Glb<Game_CamMgr>.Inst.battleCamEnd();
                Glb<Game_LightMgr>.Inst.rwChaseTrans = dummyObj.transform;

                Glb<Game_CamMgr>.Inst.clearTween();

                // Creates the hidden player clone if none exists yet.
                copyPlayers();
            }

        }
    }

    /// <summary>
    /// Makes one hidden clone of the player carrying all its skins, exposed through
    /// rCopyPlayerSkin. It returns early once a clone exists, and ManualExit destroys it.
    /// </summary>
    void copyPlayers()
    {
        if (_copyPlayerSkin != null)
            return;
        var copyPlayer = RoleHelpFun.copyRole(_player, "playerCopy", true);
        _copyPlayerSkin = copyPlayer.GetComponent<ExSpine_RtSkinChange>();
        _copyPlayerSkin.AddAllSkins(_player.rSkins);
        copyPlayer.gameObject.SetActive(false);
    }
    // 初始化ui和其他杂项
    void initUiAndOthers()
    {
        // Hides the boss, next-level, record and dungeon buttons, then shows the battle UI with
        // winCount of totalPosCount done and the full configured time. It also fades in a black
        // mask that coBattleReady lifts.
        var ui_battle = Glb<Ui_Battle>.Inst;
        ui_battle.showBtnBoss(false);
        ui_battle.showBtnNextLevel(false);
        ui_battle.showBtRec(false);
        ui_battle.hideDungeonBtn();
        ui_battle.showLevelInfo("");
        ui_battle.wCanTouch = true;

        // show
        AComCanvas<S7BattleUI>.instance.Show();
        AComCanvas<S7BattleUI>.instance.ShowFinished(winCount, totalPosCount);
        // 展示剩余时间
        showTimeCount(SingletonConfig<S7Config>.instance.data.time);

        // 清除暂停界面buff-----------
        ui_battle.rEvtState.clearEvts();

        // 进入后黑屏
        Ui_CgMode.showCgMask(true, 0.4f);
    }
    // 显示时间倒计时
    void showTimeCount(float timeLeft)
    {
        AComCanvas<S7BattleUI>.instance.SetLeftTime(timeLeft);
    }
    
    /// <summary>
    /// Intro run with damage and touch off. AI is turned off, both fighters fall from their ready
    /// points to their birth points over 0.4 s on the role curve, they land, the shout plays after
    /// 0.367 s, and 1.7 s later the mask lifts and camera and light return to the player. Damage
    /// and touch stay off until coS7Battle turns them on.
    /// </summary>
    IEnumerator coBattleReady()
    {
        Game_GlbRtData._gStopCalDamage = true;
        Glb<Ui_Battle>.Inst.wCanTouch = false;
        yield return null;
        
        _player.actionStop();
        
        if (null != _player.rAi)
        {
            _player.rAi.to(false);
        }
        if (null != _vsRole.rAi)
        {
            _vsRole.rAi.to(false);
        }
        
        var playerStartPos = _player.rTrans.position;
        var vsRoleStartPos = _vsRole.rTrans.position;
        // 进入下坠状态
        _player.changeAni("rc_luodi_xh", true, true);
        _vsRole.changeAni("rc_luodi_xh", true, true);
        yield return CommonCode.Ex.fromTo_raw(0, 1, rate =>
        {
            _player.rTrans.position = Vector3.Lerp(playerStartPos, playerBirthPos, rate);
            _vsRole.rTrans.position = Vector3.Lerp(vsRoleStartPos, vsRoleBirthPos, rate);
        }, 0.4f, Vals.Inst._curves._roleRotCurve);
        // 开始动作
        _player.changeAni("rc_luodi", false, false);
        _vsRole.changeAni("rc_luodi", false, false);
        
        // 声音提示
        onFinishReadyEvent?.Invoke();
        
        yield return CommonCode.Ex.waitAbs(367 / 1000f);
        
        string palySnd = _player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaShout"]);
        JalmeDex.Ex.fmod_play("", palySnd);
        
        // 进入喊话状态
        _player.changeAni("rc_luodi_shiwei", false, true);
        _vsRole.changeAni("rc_luodi_shiwei", false, true);
        
        yield return CommonCode.Ex.waitAbs(1.7f);
        
        
        // 陆续取消遮罩层
        Ui_CgMode.showCgMask(false, 0.3f);
        var camMgr = Glb<Game_CamMgr>.Inst;
        camMgr.rwLookTrans = _player.rTrans;
        camMgr.changeCamState("normal", 0.5f);
        camMgr.battleCamEnd();
        var lightMgr = Glb<Game_LightMgr>.Inst;
        lightMgr.clear();
        lightMgr.rwChaseTrans = _player.rTrans;
        lightMgr.restoreLightState();
    }

    /// <summary>
    /// Counts down in whole seconds, keeping the remaining time Sec_Bit-encoded between ticks and
    /// showing it each tick; a start of 90 shows 90, 89 … 1. At zero, a living player is killed
    /// through arena_kill with damage stopped, and _stopGame ends the battle.
    /// </summary>
    IEnumerator coTimeCount(float timeLeft)
    {
        float encodeTime = Sec_Bit.encode(timeLeft);
        while (Sec_Bit.decode(encodeTime) > 0)
        {
            float timeVal = Sec_Bit.decode(encodeTime);
            showTimeCount(timeVal);
            yield return new WaitForSeconds(1);
            encodeTime = Sec_Bit.encode(timeVal - 1);
        }
        if (_player != null && _player.rIsAlive)
        {
            Game_GlbRtData._gStopCalDamage = true;
            _player.arena_kill(_player.rBaseSkill, Vector3.up, eKillType.normal);
            _stopGame = true;
        }
    }

    // S7的战斗流程
    IEnumerator coS7Battle()
    {
        // Waits for the intro, then starts the music, shows the battle UI and places summons.
        yield return coBattleReady();
        JalmeDex.Ex.fmod_play("bgm", "event:/bgm/bgm_Union");
        Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);

        var map = _player.rwStandGrid.rMap;
        if (_summonBuffer.Count > 0)
        {
            var center = _player.transform.position;
            var dir = _vsRole.transform.position - _player.transform.position;
            dir.y = 0;
            dir = dir.normalized;
            // Non-immortal summons go on a circle of radius 3 around the player, starting toward
            // the opponent. The step divides 360 by the full buffer count, but only placed summons
            // advance the angle: 4 summons give 0, 90, 180 and 270 degrees, while 4 with one
            // immortal give 0, 90 and 180.
            var iv = 360f / _summonBuffer.Count;
            var cur = 0f;
            foreach (var summon in _summonBuffer)
            {
                if (summon == null)
                    continue;
                if (summon.rAi != null)
                {
                    summon.rAi.to(true);
                }
                if (!summon.rMisc._isImmortal)
                {
                    summon.transform.position = Quaternion.Euler(0, cur, 0) * dir * 3 + center;
                    summon.disappear(false);
                    cur += iv;
                    // A stealthy summon gets its collider and role checks back and becomes
                    // visible.
                    if (summon.rwStealth)
                    {
                        summon.rMisc._col.enabled = true;
                        summon.rMisc._isCheckRole = true;
                        summon.rwStealth = false;
                    }
                }
            }
        }

        if (null != _player.rAi)
        {
            _player.rAi.to(true);
        }
        if (null != _vsRole.rAi)
        {
            _vsRole.rAi.to(true);
        }
        // 开启摇杆
       
        Glb<Ui_Battle>.Inst.wCanTouch = true;
        // 开启战斗
        Game_GlbRtData._gStopCalDamage = false;
        Game_GlbRtData._gStopManaCost = false;

        AComCanvas<S7DirCanvas>.instance.Show();

        // The coroutine is kept so the wait loop below can stop it when the fight ends another
        // way.
        StartCoroutine(_coTimeCount = coTimeCount(SingletonConfig<S7Config>.instance.data.time));

        // The battle runs until _stopGame is set: by the timeout, the player's fall or the last position won (onMsg).
        while (!_stopGame)
        {
            yield return null;
        }

        // Stops the countdown so it cannot kill the player after the battle has ended.
        if (_coTimeCount != null)
            StopCoroutine(_coTimeCount);

        // 战斗结束了
        if (_player.rIsAlive)
        {
            // A living player stops in place. Otherwise a living opponent stops and the fail sound
            // plays; if neither is alive, neither branch runs.
            CommonCode.Ex.log("player win");
            _player.actionStop();
            _player.changeAni("");
        }
        else if (_vsRole.rIsAlive)
        {
            _vsRole.actionStop();
            _vsRole.changeAni("");
            JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onLevelFail"]);
            CommonCode.Ex.log("vsRole win");
        }
        // 停止造成伤害
        Game_GlbRtData._gStopCalDamage = true;
        Glb<Ui_Battle>.Inst.wCanTouch = false;
        // Any running time control is cancelled, and after one frame the kill slow-motion curve
        // plays.
        Game_ExFunc.cancelTimeCtrl();
        yield return null;

        // 慢动作
        Game_ExFunc.timeCtrl(0, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
        JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);
        JalmeDex.Ex.fmod_stop("bgm");
        // The ending sequence runs to completion, including waiting on the result screen.
        yield return coOnS7End();
    }

    /// <summary>
    /// Removes the direction canvas, resets light, fog and weather, turns camera and light to the
    /// opponent, turns off the player's AI, hides the battle UI and waits 3 s. A living player then
    /// clears its animation over 1 s; otherwise 1 s passes.
    /// </summary>
    IEnumerator coOnS7End()
    {
        S7DirCanvas.DestroyInNotNull();

        Game_Level.changeLightFogWeather(Game_Level.rwInst.rData, "normal", "normal", "normal");

        var camMgr = Glb<Game_CamMgr>.Inst;
        // 先把镜头转向vs目标，表示认输了
        camMgr.rwLookTrans = _vsRole.rTrans;
        camMgr.changeCamState("arena_end", 0.5f);
        camMgr.battleCamEnd();
        var lightMgr = Glb<Game_LightMgr>.Inst;
        lightMgr.rwChaseTrans = _vsRole.rTrans;
        if (null != _player.rAi)
        {
            _player.rAi.to(false);
        }
        Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
        Glb<Ui_Battle>.Inst.refreshDungeonBtn();
        yield return CommonCode.Ex.waitAbs(3f);

        if (_player.rIsAlive)
        {
            _player.actionStop();
            yield return CommonCode.Ex.fromTo_raw(0, 1, (float val) =>
            {
                _player.changeAni("");
                
            }, 1f);
        }
        else
        {
            yield return CommonCode.Ex.waitAbs(1f);
        }

        // 下坠
        Vector3 playerPos = _player.rTrans.position;
        // The player sinks 18 units straight down over 0.4 s to leave the arena.
        Vector3 outPos = playerPos + new Vector3(0, -18, 0);
        
        yield return CommonCode.Ex.fromTo_raw(0, 1, (float rate) =>
        {
           
            _player.rTrans.position = Vector3.Lerp(playerPos, outPos, rate);
        }, 0.4f,
            Vals.Inst._curves._roleRotCurve);
        
        // Only a surviving player has the buffs and skills recorded in initPlayer removed here.
        if (_player.rIsAlive)
        {
            // 移除之前的BUFF
            foreach (var buffTidName in _buffNames)
            {
                _player.delBuff(buffTidName);
            }

            foreach (var skillTidName in _skillNames)
            {
                _player.SetPassiveOrSPSkill(skillTidName, null);
            }
        }

        // The result canvas clears this flag through its callback, and ManualExit runs only after
        // that.
        bool wait = true;
        S7BattleResultData data = new S7BattleResultData();
        data.winCount = winCount;
        data.totalPosCount = totalPosCount;
        data.isTrain = isTrain;
        data.pointIndex = pointIndex;
        data.killCount = killVsRoleCount;
        data.spaceCount = spaceRoleCount;
        AComCanvas<S7BattleResultCanvas>.instance.Show(data, () =>
        {
            wait = false;
        });
        while (wait)
        {
            yield return null;
        }
        ManualExit();
    }

    // A fighter felled (Game_Event sends "msg_on_kill" with caster and target): the opponent's fall wins its position,
    // and empty positions after it, with a star dropped, and the next position's opponent comes; the player's fall or
    // the last position won ends the fight.
    public override object onMsg(params object[] rawData)
    {
        // Other messages, and any message after the fight has stopped, go to the base handler. For
        // a kill, slot 2 holds the fallen role.
        if (rawData.getVal(0, "") != "msg_on_kill" || _stopGame)
            return base.onMsg(rawData);
        var target = rawData.getVal<object>(2, null);
        if (target == (object)_player)
            _stopGame = true;
        else if (_vsRole != null && target == (object)_vsRole)
        {
            ++killVsRoleCount;
            // winCount rises by one, then moves past every empty position and stops at the end.
            // With [A, null, null, B] and winCount 0, killing A moves it to 3, so B comes next.
            // killVsRoleCount counts only real kills.
            do ++winCount; while (winCount < totalPosCount && _vsRoleInfos[winCount] == null);
            _vsDiePos = _vsRole.rTrans.position;
            StartCoroutine(DoDropStar(_vsDiePos));
            AComCanvas<S7BattleUI>.instance.ShowFinished(winCount, totalPosCount);
            // Winning the last position ends the fight; otherwise the next opponent is brought in
            // after a delay.
            if (winCount >= totalPosCount)
                _stopGame = true;
            else
                StartCoroutine(WaitReviveVsRole());
        }
        return null;
    }

    /// <summary>
    /// Kills all monsters, lets the affix finish and strips the config player buffs and skills,
    /// removing skills by prefixed key. Both onLevelStop and ManualExit call it.
    /// </summary>
    void OnLvEnd()
    {
        Game_Role.killAllMon();
        if (_affix != null)
            _affix.OnBattleEnd();
        
        // 移除关卡加产生的buff
        if (_player != null)
        {
            if (SingletonConfig<S7Config>.instance.data.playerBuffs.Count > 0)
            {
                foreach (var refGo in SingletonConfig<S7Config>.instance.data.playerBuffs)
                {
                    if (refGo.loaded != null)
                    {
                        if (refGo.loaded.GetComponent<Game_RoleBuff>() != null)
                            _player.delBuff(refGo.loaded.name);
                        else
                            _player.RemovePassiveOrSpSkillWithPreKey(refGo.loaded.name);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false without freezing anyone when either fighter is missing or dead. Otherwise it
    /// stops both fighters and their AI, stops damage and returns true.
    /// </summary>
    public override bool onLevelStop()
    {
        OnLvEnd();
        if (_player == null || !_player.rIsAlive)
            return false;
        if (_vsRole == null || !_vsRole.rIsAlive)
            return false;

        Game_ExFunc.showCtrlHint(null);
        _player.actionStop();
        _player.changeAni("");
        if (null != _player.rAi)
        {
            _player.rAi.to(false);
        }
        _vsRole.actionStop();
        _vsRole.changeAni("");
        if (null != _vsRole.rAi)
        {
            _vsRole.rAi.to(false);
        }

        Game_GlbRtData._gStopCalDamage = true;
        return true;
    }

    /// <summary>
    /// Scans every ground grid once, starting at a random index and wrapping, for the first grid
    /// with no object that is not blocked and lies farther than vsRoleDis from the player on the
    /// horizontal plane. With 10 grids and a start of 7, the order is 7, 8, 9, 0 … 6. If no grid
    /// fits, the previous vsRoleBirthPos is kept.
    /// </summary>
    Vector3 RandRelivePos()
    {
        var map = loadedMap[0];
        var pos = vsRoleBirthPos;
        var playerPos = rPlayer.transform.position;
        var disLen = SingletonConfig<S7Config>.instance.vsRoleDis;
        var sqDisLen = disLen * disLen;
        var startIndex = UnityEngine.Random.Range(0, map.groundGrids.Count);
        for (int i = 0; i < map.groundGrids.Count; ++i)
        {
            var index = (startIndex + i) % map.groundGrids.Count;
            var grid = map.groundGrids[index];
            if (grid != null && grid.rwObj == null && !JalmeDex.Ex.isBlocked(grid))
            {
                var tarPos = grid.rCenterPos;
                var posDelta = new Vector2(tarPos.x - playerPos.x, tarPos.z - playerPos.z);
                if (posDelta.sqrMagnitude > sqDisLen)
                {
                    pos = tarPos.fitOnTerrain();
                    break;
                }
            }
        }
        return pos;
    }

    /// <summary>
    /// After a 2 s pause, and only if the battle has not stopped meanwhile, destroys the fallen
    /// opponent and builds the next one from _vsRoleInfos[winCount], which onMsg has already moved
    /// to a non-null entry. The setup matches initPlayer, then the opponent is moved to a random
    /// far birth point.
    /// </summary>
    IEnumerator WaitReviveVsRole()
    {
        AComCanvas<S7DirCanvas>.instance.Hide();
        yield return new WaitForSeconds(2);
        if (_stopGame)
            yield break;

        var vsRoleData = JsonRW.loadStr<ArenaRoleInfo_SubDataV2>(Check.CheckArenaData(_vsRoleInfos[winCount]._roleData), false)
            ?? new ArenaRoleInfo_SubDataV2 { _equips = new object[6] };

        // The death spot is captured before the old opponent is destroyed, and the new opponent
        // appears there first.
        var curPos = _vsDiePos;
        // 复活db
        if (_vsRole != null)
        {
            GameObject.Destroy(_vsRole.gameObject);
        }
        //创建模拟玩家
        var playerGo = UnityEngine.Object.Instantiate(Vals.Inst._pfbAnotherPlayer.loaded);
        playerGo.layer = JalmeDex.Ex.toInt(eLayer.team_1);
        playerGo.name = "vsRole";
        _vsRole       = playerGo.GetComponent<Game_Role>();
        if (vsRoleData._exData != null && vsRoleData._exData.Count > 0)
            _vsRole.initSkillExData(vsRoleData._exData);
        _vsRole.s2AddData = vsRoleData._s2Value;
        if (null != vsRoleData._spSaveData)
        {
            var retSD = Vals_Season.Inst._seasonID == vsRoleData._spSaveData._seasonNum ? vsRoleData._spSaveData._saveData : null;
            _vsRole._spSaveData = retSD;
        }

        _vsRole.bodySinkProxy = VsRoleBodySinkProxy;
        _vsRole.isCanRevive = true;
        _vsRole.initSkills(false);
        _vsRole.initPlayerSkillsSlot();
        _vsRole.setSkins(vsRoleData._skins, false);
        _vsRole.setEquips(vsRoleData._equips, true);
        _vsRole.instCdAllSkills();
        _vsRole.setPerks(vsRoleData._perks, true, null, vsRoleData._seasonData);
        // 设置关卡BUff
        addLevelBuff(_vsRole);
        
        _vsRole.transform.position = curPos;
        
        // 播放的时候一定要面对面
        _vsRole.rwDir = -rPlayer.faceTo(_vsRole);
                
        _vsRole.bodySinkProxy = VsRoleBodySinkProxy;

        // 设置对手的思考方式
        var aiComp = _vsRole.GetComponent<Game_RoleAi_SimulatePlayer>();
        if (aiComp != null)
        {
            aiComp.SetAIType(_aiTypes[winCount]);
        }

        _vsRole.changeAni("");

        // 设置对手的buff
        if (SingletonConfig<S7Config>.instance.data.vsBuffs.Count  > 0)
        {
            var caster = _levelBuffCaster ? _levelBuffCaster : _vsRole;
            foreach (var refGo in SingletonConfig<S7Config>.instance.data.vsBuffs)
            {
                if (refGo.loaded != null)
                {
                    if (refGo.loaded.GetComponent<Game_RoleBuff>() != null)
                        _vsRole.addBuff(refGo.loaded, caster);
                    else
                        _vsRole.SetPassiveOrSPSkill(refGo.loaded.name, refGo.loaded.name);
                }
            }
        }
        // 随机角色的位置
        vsRoleBirthPos = RandRelivePos();
        // The opponent is moved to the new birth point and turned to face away from the player's
        // facing toward that point.
        _vsRole.rTrans.position = vsRoleBirthPos;
        _vsRole.rwDir = -rPlayer.faceTo(vsRoleBirthPos);
        // 让AI立刻思考逻辑
        var playerPos = _player.transform.position;
        var disDir = vsRoleBirthPos - playerPos;
        disDir.y = 0;
        // The ready point lies 30 units farther from the player along the same horizontal line; a
        // birth point 40 units east of the player gives a ready point 70 units east.
        var offDir = disDir.normalized * 30;
        var clspRePos = vsRoleBirthPos + offDir;
        vsRoleReadyPos = clspRePos;
        // The affix is told which position is about to be fought.
        if(_affix != null)
            _affix.BeforeBattle(winCount);
        _vsRole.GetComponent<IGame_RoleAi>().to(true);
        StartCoroutine(RepeatReady());
    }

    /// <summary>
    /// After the replacement intro, turns the battle UI, both AIs, touch, damage, mana cost and the
    /// direction canvas back on, as coS7Battle does at its start.
    /// </summary>
    IEnumerator RepeatReady()
    {
        yield return CoReliveReady();
        Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
        if (null != _player.rAi)
        {
            _player.rAi.to(true);
        }
        if (null != _vsRole.rAi)
        {
            _vsRole.rAi.to(true);
        }
        
        Glb<Ui_Battle>.Inst.wCanTouch = true;
        // 开启战斗
        Game_GlbRtData._gStopCalDamage = false;
        Game_GlbRtData._gStopManaCost = false;
        
        AComCanvas<S7DirCanvas>.instance.Show();
    }

    /// <summary>
    /// Like coBattleReady, but only the opponent falls, from vsRoleReadyPos to vsRoleBirthPos; the
    /// player stays put and shouts with it. After 0.3 s the camera and light return to the player.
    /// </summary>
    IEnumerator CoReliveReady()
    {
        Game_GlbRtData._gStopCalDamage = true;
        Glb<Ui_Battle>.Inst.wCanTouch = false;
        // 模拟角色直接移动到等待中的点
        _vsRole.rTrans.position = vsRoleReadyPos;
        yield return null;
        
        _vsRole.actionStop();
        
        if (null != _player.rAi)
        {
            _player.rAi.to(false);
        }
        if (null != _vsRole.rAi)
        {
            _vsRole.rAi.to(false);
        }
        
        // 进入下坠状态
        _vsRole.changeAni("rc_luodi_xh", true, true);
        // 声音提示
        onFinishReadyEvent?.Invoke();
        yield return null;
        yield return CommonCode.Ex.fromTo_raw(0, 1, rate =>
        {
            _vsRole.rTrans.position = Vector3.Lerp(vsRoleReadyPos, vsRoleBirthPos, rate);
        }, 0.4f, Vals.Inst._curves._roleRotCurve);
        _vsRole.changeAni("rc_luodi", false, false);
        // 开始动作
        yield return CommonCode.Ex.waitAbs(367 / 1000f);
        
        string palySnd = _player.rAniComp.GetAudioReplace(Vals_Audio.Inst["onArenaShout"]);
        JalmeDex.Ex.fmod_play("", palySnd);
        
        // 进入喊话状态
        _player.changeAni("rc_luodi_shiwei", false, true);
        _vsRole.changeAni("rc_luodi_shiwei", false, true);

        yield return CommonCode.Ex.waitAbs(0.3f);
        // 相机恢复正常
        var camMgr = Glb<Game_CamMgr>.Inst;
        camMgr.rwLookTrans = _player.rTrans;
        camMgr.changeCamState("normal", 0.5f);
        camMgr.battleCamEnd();
        var lightMgr = Glb<Game_LightMgr>.Inst;
        lightMgr.clear();
        lightMgr.rwChaseTrans = _player.rTrans;
        lightMgr.restoreLightState();
    }

    /// <summary>
    /// Runs after the result screen: it removes level effects, the player clone, monsters and the
    /// opponent, resets perks, drops a dead player and turns autosave back on. It then changes to
    /// the saved play level, passing whether its index is at most the clear index. When the change
    /// completes, it turns the player's AI on, enables touch and opens the arena refresh (test
    /// runs) or the battle panel.
    /// </summary>
    public void ManualExit()
    {
        OnLvEnd();
        
        // 移除复制的角色
        if (_copyPlayerSkin != null)
        {
            UnityEngine.GameObject.Destroy(_copyPlayerSkin.gameObject);
            _copyPlayerSkin = null;
        }
        
        Game_Role.killAllMon();
        AComCanvas<S7BattleUI>.instance.Hide();

        // 去掉对手
        if (_vsRole != null)
        {
            GameObject.Destroy(_vsRole.gameObject);
            _vsRole = null;
        }

        // 恢复成正常的玩家
        if (_player != null)
        {
            _player.setPerks(Game_SaveLoad.getPerks(false), false, null, null, false);
            _player.setPerks(Game_SaveLoad.getPerks(false), true, null, null, false);
        }
        // A dead player is dropped here; a living one gets its shader set.
        if (!_player.rIsAlive)
            _player = null;
        else
        {
            _player.rAniComp.skinChange.setShader("Custom/Spine Vertex Lit");
        }
        SaveLoad._allowAutoSave = true;

        // The play and clear indices are read from saved data before the level change starts.
        var startIndex = Game_SaveLoad.rwPlayLevel;
        var clearIndex = Game_SaveLoad.rwClearLevel;
        var levelData = Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel);
        
        Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject,false);
        Game_Level.changeToLevel(levelData, startIndex<= clearIndex, eGame_Level_Change.blackScreen, null, null, ()=>
        {
            var role = rPlayer;
            if (role != null && role.rAi != null)
            {
                role.rAi.to(true);
            }

            Glb<Ui_Battle>.Inst.wCanTouch = true;
            if (_isTest)
                Glb<Ui_Battle>.Inst.ui_btnArenaRefresh();
            else
            {
                S7Canvas.instance.ShowBattlePanel();
            }
        },false);
    }
    /// <summary>
    /// Star icons spawned on opponent kills; OnDestroy removes any that are still present.
    /// </summary>
    private List<GameObject> _dropIcons = new List<GameObject>();

    /// <summary>
    /// Plays the drop sound and spawns the configured star icon at startPos. It sends the icon in a
    /// random direction, a distance between half and one full tile width times dropLen away, fitted
    /// onto nearby terrain.
    /// </summary>
    private static DropStarIcon dropItemIcon(Vector3 startPos, bool useSpFx = false, float dropLen = 1.0f)
    {
        if (useSpFx)
            JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onBtDropSpItem"]);
        else
            JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onBtDropItem"]);
        var go = GameObject.Instantiate(SingletonConfig<S7Config>.instance.dropStarIcon, startPos, Quaternion.identity);
        var cont = go.GetComponent<DropStarIcon>();
        var vec = CommonCode.Ex.rotateY(Vector3.forward, UnityEngine.Random.Range(0f, 360f));
        vec *= UnityEngine.Random.Range(Const._tileSize.x * 0.5f, Const._tileSize.x) * dropLen;
        var dropPos = startPos + vec;
        dropPos = Game_ExFunc.fitOnTerrainNear(dropPos, 1f);
        cont.initDrop(dropPos , useSpFx);

        return cont;
    }

    /// <summary>
    /// Destroys the star icons that are still alive before the base cleanup runs.
    /// </summary>
    protected override void OnDestroy()
    {
        foreach (var go in _dropIcons)
        {
            if (go != null)
            {
                GameObject.Destroy(go);
            }
        }
        _dropIcons.Clear();
        base.OnDestroy();
    }

    /// <summary>
    /// Spawns one star where the opponent fell and records it for OnDestroy. The star holds still
    /// for 0.5 s, then flies.
    /// </summary>
    IEnumerator DoDropStar(Vector3 pos)
    {
        var dropIcon = dropItemIcon(pos, true, 1);
        _dropIcons.Add(dropIcon.gameObject);
        dropIcon.StopFly();
        yield return new WaitForSeconds(0.5f);
        dropIcon.Fly();
        yield return new WaitForSeconds(0.5f);
    }
}
}
