/*
 * Runs a timed, wave-based battle in which the player charges an energy tower and spends that
 * energy to break enemy shields. init builds the map, the player, the tower, the UI and the battle
 * data in a fixed order, and then starts coEnterBattle, which hands over to coBattle for the wave
 * loop. Each element charge the player gains adds one to a pending count; coBattleTimer
 * periodically flies that count into _energyVal, capped at maxEnergyVal. UseSkill and crystal
 * pickups both go through coRunSkill and RunSkill, which subtract energy from shield stacks and
 * kill roles whose stacks reach zero. The shared countdown kills the player when it runs out, and
 * clearing every wave ends the battle, with the award counted from the waves finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using FENNERA;
using Season2;
using JalmeDex;
using UnityEngine;
using Spine.Unity;
using UnityEngine.UI;
using static JalmeDex.Ex;
using Ex = JalmeDex.Ex;

namespace SeasonActivity
{
    /// <summary>
    /// Attached to a supplied GameObject by create; init must run before anything else, because
    /// every other method reads the fields it fills.
    /// </summary>
    public class Game_Level_SAElemCharge : SAGame_Level
    {
        //剩余时间
        private float _remainingTime;

        /// <summary>
        /// Holds the wave list, energy cap, skill cooldown, battle time and trap settings; it is
        /// assigned in InitBattleData and read by nearly every method.
        /// </summary>
        private SABattleConfigInfo_ElemCharges _battleData;

        /// <summary>
        /// Crystal pickups currently in the scene; GetCrystalObj moves a pickup from here into
        /// _dropObjsCache when it is collected.
        /// </summary>
        private List<Game_SceneDropObj> _dropObjs = new List<Game_SceneDropObj>();
        /// <summary>
        /// Deactivated pickups kept for reuse; RunSkill pops from here before it instantiates a new
        /// crystal. OnEnd destroys both collections.
        /// </summary>
        private Stack<Game_SceneDropObj> _dropObjsCache = new Stack<Game_SceneDropObj>();

        /// <summary>
        /// Traps spawned by CreatTrap; null entries are pruned before each spawn, and the list is
        /// emptied when a crystal skill fires and in OnEnd.
        /// </summary>
        private List<Game_SceneTrapFxObj> _trapObjs = new List<Game_SceneTrapFxObj>();

        /// <summary>
        /// Wave index starting at 1; after the last wave NextWave leaves it at _totalWave + 1, so
        /// _waves - 1 is the number of finished waves used for awards.
        /// </summary>
        private int _waves;

        private int _totalWave;

        /// <summary>
        /// Always waveInfo[_waves - 1]; after the final wave it stays on the last entry because
        /// NextWave stops updating it.
        /// </summary>
        private WaveInfo_ElemCharges _waveInfo = null;

        //元素能量值
        private int _energyVal = 0;

        /// <summary>
        /// Counts down to the next transfer of pending charges; it is reset to energyInvTime each
        /// time it elapses and whenever a wave's timer starts.
        /// </summary>
        private float _addEnergyInvTime = 0;

        /// <summary>
        /// Charges gathered from player events but not yet added to _energyVal; coFlyEnergy takes
        /// the whole amount and zeroes it.
        /// </summary>
        private int _addEnergyVal;

        //当前BOSS
        private Game_Role _nowBoss;

        /// <summary>
        /// Number of monsters spawned in a non-boss wave (monNum + specialMonNum); it is the
        /// denominator of the wave progress bar.
        /// </summary>
        private int _monTotality;

        /// <summary>
        /// Floating "current/max" energy text placed at the player start position, the same point
        /// as the tower.
        /// </summary>
        private Ui_3dWorld_FloatMsg _ui3DHp;

        /// <summary>
        /// Instance of the level resource prefab that supplies the hint effects, battle light,
        /// birth light, flash time and crystal trigger effect.
        /// </summary>
        private Game_Level_SAElemChargeRes _res;

        /// <summary>
        /// Counts down to the next trap spawn, reset from mireTrapInfo.invTime.
        /// </summary>
        private float _trapInvTime = 0;

        /// <summary>
        /// Tower object at the start position, parented to the first loaded map; it is destroyed in
        /// OnEnd.
        /// </summary>
        private GameObject _energyTowerRoot;

        /// <summary>
        /// The tower's Spine animation; its "effect_1" event times every skill release, and its
        /// bone "slot_yuansuqiu" is the target of flying energy.
        /// </summary>
        private Spine.Unity.SkeletonAnimation _ani;

        /// <summary>
        /// World-space bar attached to the tower, always filled with _energyVal / maxEnergyVal.
        /// </summary>
        private Ui_3dWorld_ProgressBar _uiProgress;

        /// <summary>
        /// True from the start of coRunSkill until the "effect_1" event; while it is set, UseSkill
        /// refuses and crystal pickups are ignored.
        /// </summary>
        private bool _isRunSkill;

        /// <summary>
        /// Index into _buffSpecialPool and _monSpecialPool; coBattleReminder picks it at random
        /// before CreatMonsters reads it.
        /// </summary>
        private int _specialMonType;

        /// <summary>
        /// One timer enumerator kept for the whole battle; StartBattleTimer stops it and starts it
        /// again instead of creating a new one each wave.
        /// </summary>
        private IEnumerator _coBattleTimer;

        /// <summary>
        /// Factory that takes the GameObject at msg[0] and adds this component to it; it returns
        /// null when no GameObject is given.
        /// </summary>
        private static IProduct create(object[] msg)
        {
            GameObject gameObject = msg.getVal<GameObject>(0, null);
            if (gameObject == null)
            {
                return null;
            }

            Game_Level_SAElemCharge game_Level_SAElemCharge = gameObject.AddComponent<Game_Level_SAElemCharge>();
            return game_Level_SAElemCharge;
        }

        /// <summary>
        /// The call order matters: CreateMap sets _endMap and _ui3DHp, initPlayer parents the tower
        /// to _loadedMap[0] and creates _uiProgress, and InitBattleData writes to both displays, so
        /// none of these may run earlier.
        /// </summary>
        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null,
            Hashtable exData = null)
        {
            _data = data;
            _isInfinite = isInfinite;
            _mode = mode;
            _exData = exData;
            Glb<Ui_Battle>.Inst.rEvtState.clearEvts();

            // Every role that receives a level buff then passes through AddRoleLevelBuff; OnEnd
            // removes this subscription.
            Game_Level.onAddLevelBuffEvent += AddRoleLevelBuff;

            Game_Level_SAElemChargeRes prefab =
                ResLoader.Load<Game_Level_SAElemChargeRes>("Game_Level_SAElemChargeRes");
            // The resource prefab is parented to this level object at its local origin, so it is
            // cleaned up with the level.
            _res = Instantiate(prefab, transform);
            _res.transform.localPosition = Vector3.zero;
            exInit();
            CreateMap();
            initPlayer(player);
            initTouchPlane();
            initUiAndOthers();
            InitBattleData();
            EnterBattle();
        }

        public void CreateMap()
        {
            // The start room prefab from the mode config is the only map loaded for this battle.
            Data_Map data = SingletonConfig<SABattleConfig_ElemCharges>.instance._map._startRoom.loaded
                .GetComponent<Data_Map>();

            Game_TileMap endMap = DirectLoadMap(data, true);
            endMap.ignoreTeleport = true;
            // Opens the map and removes the door of its enter bridge.
            endMap.delayLoadOrGen();
            endMap.rwIsOpen = true;
            if (endMap.rwEnterBridge != null)
            {
                endMap.rwEnterBridge.destroyDoor();
            }

            // _endMap supplies every grid lookup in the battle: the boss spawn grid, random ground
            // grids for monsters, and the trap grids.
            _endMap = endMap;

            _ui3DHp = Instantiate(SingletonConfig<SABattleConfig_ElemCharges>.instance._ui3DHpMsg.loaded)
                .GetComponent<Ui_3dWorld_FloatMsg>();
            _ui3DHp.rwPos = getPlayerStartPos();
        }

        /// <summary>
        /// Reuses a living player passed in; otherwise it builds one from the player prefab using
        /// the saved skins, equips and perks.
        /// </summary>
        private void initPlayer(Game_Role player = null)
        {
            if (player != null && player.rIsAlive)
            {
                wPlayer = player;
            }
            else
            {
                GameObject roleObj = Instantiate(Vals.Inst._pfbPlayer.loaded);
                wPlayer = roleObj.GetComponent<Game_Role>();
                _player.initSkills();

                _player.initPlayerSkillsSlot();
                _player.setSkins(Game_SaveLoad.rSkins);
                _player.setEquips(Game_SaveLoad.rEquips, true);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks(), true);
                Game_ExFunc.refreshEquipNeedExp();
            }

            // With a trial prefab id set on the manager, the player is rebuilt from the matching
            // SARolePrefabInfo entry's equips and perks; if no entry matches, the current setup is
            // kept.
            if (Ex.isNotNull(SingletonUnity<SABattleManager>.Instance.rRolePrefabId))
            {
                var data = SingletonConfig<SARolePrefabInfo>.instance._data.find((val) =>
                    val._id == SingletonUnity<SABattleManager>.Instance.rRolePrefabId);
                if (data != null)
                {
                    var equips = data.GetEquip();
                    var perks = data.GetPerks();
                    GameRolesManager.reCreatePlayer(equips, perks);
                }
            }

            _player.rTrans.position = getPlayerStartPos();
            Vector3 pos = getPlayerStartPos();
            _energyTowerRoot = Instantiate(SingletonConfig<SABattleConfig_ElemCharges>.instance._energyTower.loaded, pos,
                Quaternion.identity).gameObject;

            // The tower is parented to the first loaded map's transform, so it follows that map.
            _energyTowerRoot.transform.parent = _loadedMap[0].rTrans;
            _ani = _energyTowerRoot.transform.Find("ani").GetComponent<Spine.Unity.SkeletonAnimation>();
            _ani.PlayAnimation("idle", true);

            _uiProgress = Instantiate(SingletonConfig<SABattleConfig_ElemCharges>.instance._ui3dWorld.loaded)
                .GetComponent<Ui_3dWorld_ProgressBar>();
            _uiProgress.rwBaseTrans = _ani.transform;

            // Revives are handled by this class's own handler; OnEnd removes the subscription
            // again.
            Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;

            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("normal", 0.5f);
            Glb<Game_CamMgr>.Inst.battleCamEnd();
            Game_LightMgr gLm = Glb<Game_LightMgr>.Inst;

            Game_Level.changeLightFogWeather(_data, "normal", "normal", "normal");
            gLm.rwChaseTrans = _player.rTrans;

            Glb<Game_CamMgr>.Inst.clearTween();
            // The player gets level buffs here; AddRoleLevelBuff returns at once for roles on the
            // team_0 layer.
            addLevelBuff(_player, true);
        }

        /// <summary>
        /// Hides the standard battle buttons and the message and task panels; OnEnd shows those
        /// panels again.
        /// </summary>
        void initUiAndOthers()
        {
            var ui = Glb<Ui_Battle>.Inst;
            ui.showBtnBoss(false);
            ui.showBtnNextLevel(false);
            ui.showBtRec(false);
            ui.hideDungeonBtn();
            ui.showLevelInfo("");

            if (Glb<Ui_Battle_MsgRect>.hasInst)
            {
                Glb<Ui_Battle_MsgRect>.Inst.gameObject.SetActive(false);
            }

            if (Glb<Ui_Battle_Task>.hasInst)
            {
                Glb<Ui_Battle_Task>.Inst.gameObject.SetActive(false);
            }

            // UseSkill becomes the skill button callback; its bool result reports whether the
            // skill was actually fired.
            AComCanvas<SAElemChargesBattleUI>.instance.Init(UseSkill);
            AComCanvas<SAElemChargesBattleUI>.instance.SetPValue(0);
            ui.wCanTouch = true;
        }

        void InitBattleData()
        {
            // StopAllCoroutines runs before the counters are reset, so no earlier coroutine on
            // this component keeps writing to them.
            StopAllCoroutines();
            _battleData = SingletonConfig<SABattleConfig_ElemCharges>.instance._data;
            _totalWave = _battleData.waveInfo.Length;
            _energyVal = 0;
            _addEnergyVal = 0;
            _addEnergyInvTime = 0;
            _ui3DHp.setMsg(string.Format("{0}/{1}", _energyVal, _battleData.maxEnergyVal), strColor("#F6F6F6"), true);
            AComCanvas<SAElemChargesBattleUI>.instance.SetEnergyValText(string.Format("{0}/{1}", _energyVal,
                _battleData.maxEnergyVal));
            // The max-energy effect is shown only when the ratio reaches 1; with maxEnergyVal 20
            // and energy 0 the ratio is 0 and the effect stays off.
            AComCanvas<SAElemChargesBattleUI>.instance.rMaxValFx.SetActive((float)_energyVal / _battleData.maxEnergyVal >= 1);
            _uiProgress.setFill((float)_energyVal / _battleData.maxEnergyVal);
            _waves = 1;
            _waveInfo = _battleData.waveInfo[_waves - 1];
            // The time budget covers the whole battle, not one wave; it is never reset between
            // waves.
            _remainingTime = _battleData.battleTotalTime;
            AComCanvas<SAElemChargesBattleUI>.instance.SetTime(_remainingTime);
            AComCanvas<SAElemChargesBattleUI>.instance.SetWave($"{_waves}/{_totalWave}");
        }

        /// <summary>
        /// Gives non-team_0 roles the damage-reduction passive named in the SABattleConfig_Sumo
        /// config, a shield with its effect, and the "soulLinkImmune" tag.
        /// </summary>
        void AddRoleLevelBuff(Game_Role role)
        {
            if (role.gameObject.layer == Ex.toInt(eLayer.team_0)) return;
            if (role && role.rIsAlive)
            {
                string donotinterruptname = SingletonConfig<SABattleConfig_Sumo>.instance._damageReductionSkill.loaded.name;
                role.setPassiveSkill(donotinterruptname, donotinterruptname);
            }

            // The shield is added only when the role has none with that resource name, so an
            // existing shield keeps its stack count.
            if (!role.hasBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffShield.rResName))
            {
                role.addBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffShield.loaded, role);
                role.addBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffShieldFx.loaded, role);
            }

            role.addTagInSkillImmuneDic("soulLinkImmune");
        }

        /// <summary>
        /// Clears the damage-reduction passive from living roles of both teams; the immune tag is
        /// removed from team_1 roles only.
        /// </summary>
        void RemoveRoleLevelBuff()
        {
            string donotinterruptname = SingletonConfig<SABattleConfig_Sumo>.instance._damageReductionSkill.loaded.name;
            foreach (Game_Role role in GameRolesManager.rTeam_0)
            {
                if (role && role.rIsAlive)
                {
                    role.setPassiveSkill(donotinterruptname, null);
                }
            }

            foreach (Game_Role role in GameRolesManager.rTeam_1)
            {
                if (role && role.rIsAlive)
                {
                    role.setPassiveSkill(donotinterruptname, null);
                    role.removeTagInSkillImmuneDic("soulLinkImmune");
                }
            }
        }

        /// <summary>
        /// The target list is copied from rTeam_1_temp before the checks, so the skill later acts
        /// on this snapshot. The skill is refused with no energy, no targets, a skill already
        /// running, or a frozen player.
        /// </summary>
        private bool UseSkill()
        {
            List<Game_Role> role = new List<Game_Role>();
            role.AddRange(GameRolesManager.rTeam_1_temp);
            if (_energyVal <= 0) return false;
            if (role.Count <= 0) return false;
            if (_isRunSkill) return false;
            //技能或者受击的时候不能使用技能
            if (_player.rFreezeStatus != eRoleFreezeType.none) return false;
            // The strength is the energy held right now. Full energy picks the max hint and sound;
            // for example, 12 of 20 uses the normal hint and takes 12 stacks off each shield.
            StartCoroutine(coRunSkill(_energyVal >= _battleData.maxEnergyVal ? _res.refMaxHint : _res.refHint, role,
                _energyVal, null,
                _energyVal >= _battleData.maxEnergyVal ? "skill/skill_Ult_Energy_02" : "skill/skill_Ult_Energy_01"));
            // Energy is spent at once, before the animation ends. StartCoroutine also runs
            // coRunSkill up to its first yield, so _isRunSkill is already true here.
            _energyVal = 0;
            _ui3DHp.setMsg(string.Format("{0}/{1}", _energyVal, _battleData.maxEnergyVal), strColor("#F6F6F6"), true);
            AComCanvas<SAElemChargesBattleUI>.instance.SetEnergyValText(string.Format("{0}/{1}", _energyVal,
                _battleData.maxEnergyVal));
            AComCanvas<SAElemChargesBattleUI>.instance.rMaxValFx.SetActive((float)_energyVal / _battleData.maxEnergyVal >= 1);
            AComCanvas<SAElemChargesBattleUI>.instance.rMaxValFx.SetActive(false);
            _uiProgress.setFill((float)_energyVal/ _battleData.maxEnergyVal);
            // coSkillTimer drives only the cooldown display and ends with RefreshSkill.
            StartCoroutine(coSkillTimer());

            return true;
        }

        /// <summary>
        /// Applies one strike of energyVal to each role in the list; roles that are null or already
        /// dead are skipped.
        /// </summary>
        void RunSkill(List<Game_Role> list, int energyVal)
        {
            foreach (Game_Role role in list)
            {
                if (role == null)
                {
                    continue;
                }

                if (role.rIsAlive == false)
                {
                    continue;
                }

                // A role with the first-immune shield loses that buff and takes no other effect
                // from this strike.
                if (role.hasBuff("buff_SA_elemCharge_firstImmuneShield"))
                {
                    //为防止玩家释放技能第一次免疫不成功
                    role.delBuff("buff_SA_elemCharge_firstImmuneShield");
                    Ex.fmod_eventPlay("", "skill/skill_DarkMagic_Break");
                    role.addBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffShieldFx.loaded, role);
                    continue;
                }

                // Roles with the max-hit shield take no effect from a strike below maxEnergyVal.
                if (role.hasBuff("buff_SA_elemCharge_maxHitShield") && energyVal < _battleData.maxEnergyVal)
                {
                    //combo模式下如果发动的不是最大攻击，则对这些收集物不进行任何攻击
                    continue;
                }

                //如果有护盾，则根据能量值去解除
                Game_RoleBuff shieldBuff = role.hasBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffShield.rResName);
                if (shieldBuff != null)
                {
                    // The shield stack falls by the strike's energy. For example, 15 stacks hit by
                    // 12 leaves 3 and shows "3"; hit by 20 it goes to -5, shows "0" and the role
                    // is killed.
                    int overlape = shieldBuff.rOverlapLv - energyVal;
                    shieldBuff.wOverlapLv = overlape;
                    Ui_3dWorld_RoleStatus status = role.rUiStatus as Ui_3dWorld_RoleStatus;
                    if (status != null)
                    {
                        status.ShowExMsgText(max(overlape, 0).ToString());
                    }

                    if (overlape <= 0)
                    {
                        // A dying crystal carrier drops a pickup at its position, reusing a cached
                        // one when the stack is not empty.
                        if (role.hasBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffCrystal.rResName))
                        {
                            Game_SceneDropObj clone = null;
                            if (_dropObjsCache.Count > 0)
                            {
                                clone = _dropObjsCache.Pop();
                                clone.gameObject.SetActive(true);
                            }
                            else
                            {
                                clone = Instantiate(SingletonConfig<SABattleConfig_ElemCharges>.instance._crystalObj.loaded)
                                    .GetComponent<Game_SceneDropObj>();
                            }

                            _dropObjs.Add(clone);
                            // GetCrystalObj becomes the pickup callback of the dropped object.
                            clone.OnDrop(role.transform.position, GetCrystalObj);
                            Ex.fmod_eventPlay("", "skill/skill_Crystal_Drop");
                        }

                        role.kill();
                        // The kill is reported with the player as killer.
                        Game_Event.onRoleKilled(_player, role);
                    }
                }
                else
                {
                    // A role with no shield dies to any strike that reaches this point.
                    role.kill();
                    Game_Event.onRoleKilled(_player, role);
                }
            }
        }

        /// <summary>
        /// Collecting a crystal fires a free full-strength skill without touching _energyVal. While
        /// a skill runs or the player is frozen the call returns early and the pickup stays in the
        /// scene.
        /// </summary>
        protected void GetCrystalObj(Game_Role role, Game_SceneTriggerBase dropObj)
        {
            if (_isRunSkill) return;
            //正在技能或者受击的时候不能拾取
            if (_player.rFreezeStatus != eRoleFreezeType.none)
                return;
            // The trigger effect is attached to the player only when no child named after the
            // level-up effect resource exists.
            if (_player.transform.Find(Vals.Inst._fxLvUp.rResName) == null)
            {
                var fx = Instantiate(_res.refCrystalTrigger.loaded,
                    _player.rTrans.position,
                    Quaternion.identity);
                fx.transform.SetParent(_player.rTrans);
            }

            // The pickup is moved from the active list to the cache and hidden, so RunSkill can
            // reuse it.
            _dropObjs.Remove(dropObj as Game_SceneDropObj);
            _dropObjsCache.Push(dropObj as Game_SceneDropObj);
            dropObj.gameObject.SetActive(false);
            List<Game_Role> list = new List<Game_Role>();
            list.AddRange(GameRolesManager.rTeam_1_temp);
            // The strike uses maxEnergyVal against all current rTeam_1_temp roles, so max-hit
            // shields are also affected; the callback clears every trap at the moment of release.
            StartCoroutine(coRunSkill(_res.refCrystalHint, list, _battleData.maxEnergyVal,
                () =>
                {
                    foreach (var trap in _trapObjs)
                    {
                        if (trap != null && trap.gameObject != null)
                        {
                            trap.gameObject.safeDestory();
                        }
                    }
                    _trapObjs.Clear();
                }, "skill/skill_Ult_Energy_03"));
        }

        /// <summary>
        /// Sets _isRunSkill, spawns the charging effect on the tower's "slot_qiu" child and plays
        /// "skill" once before returning to idle. The wait ends only when the animation fires
        /// "effect_1".
        /// </summary>
        private IEnumerator coRunSkill(RefGameObject refHint, List<Game_Role> list, int energyVal, Action onEnd = null,
            string snd = null)
        {
            _isRunSkill = true;
            Instantiate(_res.refCharging.loaded, _ani.transform.Find("slot_qiu"));
            bool isWait = true;
            _ani.PlayAnimation("skill", false, () => { _ani.PlayAnimation("idle", true); })
                .Event += delegate(Spine.TrackEntry trackEntry, Spine.Event e)
            {
                if (e.Data.Name == "effect_1")
                {
                    isWait = false;
                }
            };
            while (isWait)
            {
                yield return null;
            }

            Instantiate(refHint.loaded, _energyTowerRoot.transform);
            if (snd.isNotNull())
            {
                Ex.fmod_eventPlay("", snd);
            }

            // The flag is cleared and onEnd is called before RunSkill. Roles in the list that died
            // during the wait are skipped by RunSkill's alive check.
            _isRunSkill = false;
            if (onEnd != null) onEnd();
            RunSkill(list, energyVal);
        }

        /// <summary>
        /// Counts skillCd down by game delta time each frame. With skillCd 5, after 2 s the display
        /// gets 3 and a ratio of 0.6; a skillCd of 0 or less ends after one frame.
        /// </summary>
        IEnumerator coSkillTimer()
        {
            float curSkillCD = _battleData.skillCd;

            do
            {
                yield return null;
                if (curSkillCD > 0)
                {
                    curSkillCD -= Glb.rGameDTime;
                    AComCanvas<SAElemChargesBattleUI>.instance.SetSkillCD(curSkillCD,
                        curSkillCD / _battleData.skillCd);
                }
            } while (curSkillCD > 0);

            AComCanvas<SAElemChargesBattleUI>.instance.RefreshSkill();
        }

        private void EnterBattle()
        {
            StartCoroutine(coEnterBattle());
        }

        /// <summary>
        /// Waits for loading to finish, shows the battle UI, waits for its intro animation and then
        /// starts the wave loop.
        /// </summary>
        private IEnumerator coEnterBattle()
        {
            while (Game_Level.isInLoading())
            {
                yield return null;
            }

            AComCanvas<SAElemChargesBattleUI>.instance.gameObject.SetActive(true);
            yield return AComCanvas<SAElemChargesBattleUI>.instance.coShowSkillAni();
            StartCoroutine(coBattle());
        }

        /// <summary>
        /// Each wave runs in order: reminder, spawn, start the timer, wait until the wave is clear,
        /// advance, stop the timer. After the last wave it waits 1 s and exits through the manager.
        /// </summary>
        private IEnumerator coBattle()
        {
            while (Game_Level.isInLoading())
            {
                yield return null;
            }

            while (_waves <= _totalWave)
            {
                if (_player == null || !_player.rIsAlive)
                {
                    yield return null;
                }

                AComCanvas<SAElemChargesBattleUI>.instance.SetPValue(0);
                yield return coBattleReminder();

                yield return coCreatMonsters();
                StartBattleTimer();
                // A boss wave ends only when _nowBoss is null or dead; other team_1 roles alive at
                // that moment do not hold it open.
                if (_waveInfo.waveType == eSAWavesType_ElemCharges.Boss)
                {
                    while (true)
                    {
                        if (_nowBoss == null || !_nowBoss.rIsAlive)
                        {
                            Ex.fmod_play("", Vals_Audio.Inst["onBossDie"]);
                            Ex.fmod_stop("bgm");
                            yield return DoSlowTime();
                            break;
                        }

                        yield return null;
                    }
                }
                else
                {
                    while (GameRolesManager.rTeam_1_Count > 0)
                    {
                        // Progress is the share of spawned monsters already gone: with
                        // _monTotality 10 and 4 alive, the bar shows 0.6.
                        AComCanvas<SAElemChargesBattleUI>.instance.SetPValue(1-
                            (float)GameRolesManager.rTeam_1_Count / _monTotality);
                        yield return null;
                    }
                    AComCanvas<SAElemChargesBattleUI>.instance.SetPValue(1);

                }


                // NextWave runs before CloseBattleTimer; the loop condition then sees the new
                // _waves value.
                NextWave();
                CloseBattleTimer();
            }

            //成功通关
            yield return new WaitForSeconds(1);
            SingletonUnity<SABattleManager>.Instance.Exit();
        }

        /// <summary>
        /// Past the last wave only the index grows, so the display and _waveInfo keep showing the
        /// final wave.
        /// </summary>
        void NextWave()
        {
            _waves++;
            if (_waves <= _battleData.waveInfo.Length)
            {
                AComCanvas<SAElemChargesBattleUI>.instance.SetWave($"{_waves}/{_totalWave}");
                _waveInfo = _battleData.waveInfo[_waves-1];
            }
        }

        /// <summary>
        /// Spawning is synchronous; the single yield just gives the spawned roles one frame before
        /// the timer starts.
        /// </summary>
        private IEnumerator coCreatMonsters()
        {
            if (_waveInfo.waveType == eSAWavesType_ElemCharges.Boss)
            {
                CreatBoss();
            }
            else
            {
                CreatMonsters();
            }

            yield return null;
        }

        /// <summary>
        /// Spawns one boss taken from bossPool; if the pool gives none, it logs and returns without
        /// changing _nowBoss.
        /// </summary>
        void CreatBoss()
        {
            RefGameObject[] bosses = _battleData.bossPool.RandData(1);
            if (bosses == null || bosses.Length == 0)
            {
                Debug.LogError("Boss预设获取异常！");
                return;
            }

            Game_TileMap_Grid enterGrid =
                _endMap.getGrid(_endMap.rData._bossGridPos.x, _endMap.rData._bossGridPos.y);
            // Falls back to a random ground grid when the map's boss grid is missing or holds a
            // map_block object.
            if (enterGrid == null ||
                enterGrid.rwMisc != null && enterGrid.rwMisc.tag == eTag.map_block.ToString())
            {
                log("no boss enter pos", Color.red);
                enterGrid = _endMap.randGetGroundGrid();
            }

            Game_Role prefab = bosses[0].loaded.GetComponent<Game_Role>();
            //计算boss上地面的高度
            var initPos = enterGrid.rCenterPos.fitOnTerrain();
            // The boss is created at Const._objInitPos and moved to the terrain-fitted position
            // only after its skills are initialised.
            Game_Role boss = Instantiate(prefab, Const._objInitPos, Quaternion.identity);
            boss.name = prefab.name;
            boss.rwMonType = MonType.Normal;
            boss.rwDropTpye = eRoleDropType.none;
            boss._misc._uiStatus = SingletonConfig<SABattleConfig_ElemCharges>.instance._ui3dHpMon;
            boss._misc._uiStatusAlways = true;
            boss.setLv(0);
            boss.initSkills(true);
            boss.transform.position = initPos;
            boss.changeAni();
            // The boss shield gets specialMonHp stacks; with specialMonHp 30 and maxEnergyVal 20,
            // at least two strikes are needed.
            boss.addBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffShield.loaded,caster: boss, exOverLap: _waveInfo.specialMonHp);
            boss.addBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffShieldFx.loaded, boss);
            Game_Level.rwInst.addLevelBuff(boss, true);
            Game_Level.rwInst.addLevelSkill(boss, true);
            boss.refreshUiStatus();
            (boss.rUiStatus as Ui_3dWorld_RoleStatus).ShowExMsgText(max(_waveInfo.specialMonHp, 0).ToString());
            // Boss properties come from bossPropInfo for the current wave, then reCalRoleData
            // recalculates the role data.
            SingletonConfig<SABattleConfig_ElemCharges>.instance._data.bossPropInfo.SetPropertyData(boss, _waves);
            boss.reCalRoleData();
            Game_ExFunc.instFxMonEnter(boss.rTrans.position);
            _nowBoss = boss;
            Ex.fmod_stop("onBossComing");
            Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_boss"]);
        }

        /// <summary>
        /// Spawns specialMonNum special monsters first (crystal or special type, with specialMonHp
        /// shields) and then monNum random monsters from monPool with monHp shields. In a normal
        /// wave refBuff stays null, so only the normal monsters spawn.
        /// </summary>
        void CreatMonsters()
        {
            List<RefGameObject> addMonType = new List<RefGameObject>();
            List<SALvInfoMonData> monData = new List<SALvInfoMonData>();
            _monTotality = _waveInfo.monNum + _waveInfo.specialMonNum;
            RefGameObject refBuff = null;
            RefGameObject refMon = null;
            switch (_waveInfo.waveType)
            {
                case eSAWavesType_ElemCharges.Crystal:
                    refBuff = SingletonConfig<SABattleConfig_ElemCharges>.instance._buffCrystal;
                    refMon = SingletonConfig<SABattleConfig_ElemCharges>.instance._monCrystal;
                    break;
                case eSAWavesType_ElemCharges.Special:
                    // _specialMonType was chosen in coBattleReminder, which runs before the spawn.
                    refBuff = SingletonConfig<SABattleConfig_ElemCharges>.instance._buffSpecialPool[_specialMonType];
                    refMon = SingletonConfig<SABattleConfig_ElemCharges>.instance._monSpecialPool[_specialMonType];
                    break;
            }

            _monTotality = _waveInfo.monNum + _waveInfo.specialMonNum;
            if (refBuff != null && refBuff.loaded != null && refMon != null && refMon != null)
            {
                for (int i = 0; i < _waveInfo.specialMonNum; i++)
                {
                    CreatMon(refMon, refBuff, _waveInfo.specialMonHp, addMonType, monData);
                }
            }

            for (int i = 0; i < _waveInfo.monNum; i++)
            {
                RefGameObject[] mons = SingletonConfig<SABattleConfig_ElemCharges>.instance._data.monPool.RandData(1);
                CreatMon(mons.randGet(), null, _waveInfo.monHp, addMonType, monData);
            }


            // monData holds one entry per distinct prefab and is handed to the manager.
            SingletonUnity<SABattleManager>.Instance.rwMonData =monData;
        }

        /// <summary>
        /// Spawns one monster on a random ground grid whose object is either empty or a Game_Role,
        /// then sets it up much as CreatBoss does. The shield stacks come from shieldOverLap.
        /// </summary>
        private void CreatMon(RefGameObject refMon, RefGameObject buff, int shieldOverLap, List<RefGameObject> addMonType, List<SALvInfoMonData> monData)
        {
            GameObject prefab = refMon.loaded;
            Game_TileMap_Grid grid = null;
            while (grid == null ||
                   grid.rwObj != null && grid.rwObj is not Game_Role)
            {
                grid = _endMap.randGetGroundGrid();
                var self = getPlayerStartPos().fitOnTerrain();
                self.y = 0;
                var target = grid.rCenterPos.fitOnTerrain();
                target.y = 0;
            }
            
            GameObject mon2 = Instantiate(prefab, Const._objInitPos, Quaternion.identity);
            mon2.name = prefab.name;
            Game_Role role = mon2.GetComponent<Game_Role>();
            role.rwMonType = MonType.Normal;
            role._misc._uiStatus = SingletonConfig<SABattleConfig_ElemCharges>.instance._ui3dHpMon;
            role._misc._uiStatusAlways = true;
            role.rwDropTpye = eRoleDropType.none;
            role.setLv(0);
            role.initSkills(true);
            role.rTrans.position = grid.rCenterPos.fitOnTerrain();
            role.changeAni();
            role.addBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffShield.loaded,caster: role, exOverLap: shieldOverLap);
            addLevelBuff(role, true);
            addLevelSkill(role, true);
            role.refreshUiStatus();
            (role.rUiStatus as Ui_3dWorld_RoleStatus).ShowExMsgText(max(shieldOverLap, 0).ToString());
            SingletonConfig<SABattleConfig_ElemCharges>.instance._data.monPropInfo.SetPropertyData(role, _waves);
            role.reCalRoleData();
            Game_ExFunc.instFxMonEnter(role.rTrans.position);
            // Crystal carriers get the extra buff plus the shield effect, other special monsters
            // get only their special buff, and normal monsters get only the shield effect.
            if (buff != null && buff.loaded != null)
            {
                role.addBuff(buff.loaded, role);
                if (buff.rResName == SingletonConfig<SABattleConfig_ElemCharges>.instance._buffCrystal.rResName)
                {
                    role.addBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffShieldFx.loaded, role);
                }
            }
            else
            {
                role.addBuff(SingletonConfig<SABattleConfig_ElemCharges>.instance._buffShieldFx.loaded, role);
            }
            // Only the first monster of each prefab is recorded in monData, so repeated prefabs
            // are listed once.
            if (!addMonType.Contains(refMon))
            {
                monData.Add(new SALvInfoMonData() { roleData = role.getFData(), name = role.rGameName, desc = role.rGameDesc });
                addMonType.Add(refMon);
            }
            
        }
        
        
        /// <summary>
        /// Shows the boss-killed UI, runs timeCtrl over _killTime with the kill curve, and waits
        /// 1.5 s less than _killTime before the next wave begins.
        /// </summary>
        IEnumerator DoSlowTime()
        {
            yield return null;
            Glb.glbInst(Vals.Inst._ui_refs._uiOnBossKilled.loaded);
            Game_ExFunc.timeCtrl(0, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
            yield return new WaitForSeconds(Vals.Inst._killTime - 1.5f);
        }

        //战斗提示
        public IEnumerator coBattleReminder()
        {
            if (_waveInfo.waveType != eSAWavesType_ElemCharges.Normal)
            {
                yield return new WaitForSecondsRealtime(1);
                if (_waveInfo.waveType == eSAWavesType_ElemCharges.Boss)
                {
                    Ex.fmod_play("onBossComing", Vals_Audio.Inst["onBossComing"]);
                }
                else
                {
                    Ex.fmod_play("Sumo_Start", "event:/s10/Sumo_Start");
                }

                if (_waveInfo.waveType == eSAWavesType_ElemCharges.Special)
                {
                    _specialMonType = UnityEngine.Random.Range(0, SingletonConfig<SABattleConfig_ElemCharges>.instance._monSpecialPool.Length);
                    yield return AComCanvas<SAElemChargesBattleUI>.instance.coSpecialWaveHint(
                        _waveInfo.waveType.ToString() + (_specialMonType + 1).ToString());
                }
                else
                {
                    yield return AComCanvas<SAElemChargesBattleUI>.instance.coSpecialWaveHint(
                        _waveInfo.waveType.ToString());
                }
            }
            else if (_waveInfo.waveType == eSAWavesType_ElemCharges.Boss)
            {
                Ex.fmod_play("onBossComing", Vals_Audio.Inst["onBossComing"]);
            }
            else
            {
                Ex.fmod_play("Sumo_Start", "event:/s10/Sumo_Start");
            }

            // Every wave then gets the same opening: the full effect from wave 2 onward, the
            // battle light for flashTime, the birth light, a 0.5 s pause, and the "Sumo_Start"
            // sound stopped.
            if (_waves != 1)
            {
                AComCanvas<SAElemChargesBattleUI>.instance.PlayFullEff();
            }
            AComCanvas<SAElemChargesBattleUI>.instance.SetPValue(0);
            _res.battleLight.gameObject.SetActive(true);
            yield return new WaitForSeconds(_res.flashTime);
            Ex.fmod_play("", "event:/s10/Sumo_Start2");
            PlayBirthLight();
            _res.battleLight.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            Ex.fmod_stop("Sumo_Start");
        }

        /// <summary>
        /// Clones the birth light effect under the same parent and places it at the start position
        /// plus birthLightOffSet.
        /// </summary>
        private void PlayBirthLight()
        {
            GameObject fx = Instantiate(_res.monBirthLightEffect,
                _res.monBirthLightEffect.transform.parent);
            fx.transform.position = getPlayerStartPos() +
                                    _res.birthLightOffSet;
            fx.SetActive(true);
        }

        /// <summary>
        /// Subscribes to the player's charge events and resets both interval timers, but not
        /// _remainingTime. Restarting the same enumerator resumes it at its last yield, so the
        /// countdown carries over across waves.
        /// </summary>
        private void StartBattleTimer()
        {
            if (_player != null)
            {
                _player.rRoleElemChargesMgr.onAddElemCharges += AddElemCharges;
            }

            _addEnergyInvTime = _battleData.energyInvTime;
            _trapInvTime = _battleData.mireTrapInfo.invTime;
            if (_coBattleTimer == null)
            {
                _coBattleTimer = coBattleTimer();
            }
            else
            {
                StopCoroutine(_coBattleTimer);
            }

            StartCoroutine(_coBattleTimer);
        }

        /// <summary>
        /// Unsubscribing between waves means charges gained during reminders and the boss slow-down
        /// are not counted.
        /// </summary>
        private void CloseBattleTimer()
        {
            if (_player != null)
            {
                _player.rRoleElemChargesMgr.onAddElemCharges -= AddElemCharges;
            }

            if (_coBattleTimer != null)
            {
                StopCoroutine(_coBattleTimer);
            }
        }

        /// <summary>
        /// Each frame subtracts game delta time from the battle time and both intervals. When the
        /// energy interval elapses, pending charges fly to the tower if there are any, and when the
        /// trap interval elapses, traps spawn.
        /// </summary>
        IEnumerator coBattleTimer()
        {
            while (_remainingTime > 0)
            {
                if (_player == null || !_player.rIsAlive)
                {
                    yield return null;
                }

                _remainingTime -= Glb.rGameDTime;
                _addEnergyInvTime -= Glb.rGameDTime;
                _trapInvTime -= Glb.rGameDTime;

                if (_addEnergyInvTime <= 0)
                {
                    _addEnergyInvTime = _battleData.energyInvTime;
                    if (_addEnergyVal > 0)
                    {
                        StartCoroutine(coFlyEnergy());
                    }
                }

                if (_trapInvTime <= 0)
                {
                    _trapInvTime = _battleData.mireTrapInfo.invTime;
                    CreatTrap();
                }


                AComCanvas<SAElemChargesBattleUI>.instance.SetTime(_remainingTime);
                yield return null;
            }

            // When time runs out, a living player is killed with revive disabled, and the kill is
            // reported with no killer.
            if (_player && _player.rIsAlive)
            {
                _player.isCanRevive = false;
                _player.kill();
                Game_Event.onRoleKilled(null, _player);
            }
        }

        private IEnumerator coFlyEnergy()
        {
            // The pending amount is taken and zeroed at once, so charges gained during the flight
            // go to the next batch.
            int addEnergyVal = _addEnergyVal;
            _addEnergyVal = 0;
            Ex.fmod_eventPlay("", "skill/skill_EnergyBall_Spawn");
            Game_Fx fx = Instantiate(_res.refElemCharge.loaded).GetComponent<Game_Fx>();

            Vector3 startPos = _player.rCenterPos;
            // The start is the player's centre plus a random offset: x and z each from -3 to 3, y
            // from 1 to 3.
            Vector3 rnd = new Vector3(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(1f, 3f), UnityEngine.Random.Range(-3f, 3f));
            startPos += rnd;
            fx.transform.position = startPos;
            Vector3[] path = new Vector3[3];
            path[0] = startPos;
            float percent = UnityEngine.Random.Range(0.2f, 0.4f);
            Vector3 centerPos = _ani.Skeleton
                .FindBone("slot_yuansuqiu")
                .GetWorldPosition(_ani.transform);
            path[2] = centerPos;
            // The middle control point leans toward the tower and is lifted: with percent 0.3 it
            // is 0.3 times the start plus 0.7 times the end, raised by 2 to 5 units.
            path[1] = path[0] * percent + path[2] * (1 - percent) + Vector3.up * UnityEngine.Random.Range(2f, 5f);
            float time = rand(0.5f, 1);
            bool isWait = true;
            // SetUpdate(true) makes the flight ignore time scale; the coroutine waits for
            // OnComplete.
            fx.transform.DOPath(path, time, PathType.CatmullRom, pathMode: PathMode.Full3D, 10)
                .SetUpdate(true)
                .SetEase(Ease.InQuad)
                .OnComplete(() => { isWait = false; });
            while (isWait)
            {
                yield return null;
            }

            fx.selfEnd();
            Ex.fmod_eventPlay("", "skill/skill_EnergyBall_Charge");
            _energyVal += addEnergyVal;
            // The sum is capped at the maximum: with max 20, energy 18 plus 5 gives 20.
            _energyVal = min(_energyVal, _battleData.maxEnergyVal);
            _ui3DHp.setMsg(string.Format("{0}/{1}", _energyVal, _battleData.maxEnergyVal),
                strColor("#F6F6F6"), true);
            AComCanvas<SAElemChargesBattleUI>.instance.SetEnergyValText(string.Format("{0}/{1}", _energyVal,
                _battleData.maxEnergyVal));
            _uiProgress.setFill((float)_energyVal / _battleData.maxEnergyVal);
            // The full sound plays only on the flight that first fills the meter, while the max
            // effect is still inactive.
            if ((float)_energyVal / _battleData.maxEnergyVal >= 1 && !AComCanvas<SAElemChargesBattleUI>.instance.rMaxValFx.activeSelf)
            {
                Ex.fmod_eventPlay("", "skill/skill_EnergyMeter_Full");
            }
            AComCanvas<SAElemChargesBattleUI>.instance.rMaxValFx.SetActive((float)_energyVal / _battleData.maxEnergyVal >= 1);

        }

        /// <summary>
        /// The element type and isMax flag are ignored; each event adds exactly one pending charge.
        /// </summary>
        private void AddElemCharges(eElemType type, bool isMax)
        {
            _addEnergyVal += 1;
        }

        private void CreatTrap()
        {
            // Radius grows per wave and is capped: base 2 with add 0.5 on wave 3 gives 3, unless
            // maxRadius is lower. Duration follows the same rule.
            float radius = _battleData.mireTrapInfo.baseRadius;
            radius += _battleData.mireTrapInfo.addRadius * (_waves - 1);
            radius = min(radius, _battleData.mireTrapInfo.maxRadius);
            
            float duration = _battleData.mireTrapInfo.baseDuration;
            duration += _battleData.mireTrapInfo.addDuration * (_waves - 1);
            duration = min(duration, _battleData.mireTrapInfo.maxDuration);
            int num = _waveInfo.mireTrapNum;
            // Grids holding a live trap are removed from the candidates, and each new trap removes
            // its grid too, so no two traps share a grid. Spawning stops early when no candidates
            // remain.
            List<Game_TileMap_Grid> list = new List<Game_TileMap_Grid>(_endMap.groundGrids);
            _trapObjs.removeNull();
            foreach (var trap in _trapObjs)
            {
                list.Remove(trap.mapGrid);
            }
            for (int i = 0; i < num; i++)
            {
                if(list.Count <= 0) break;
                Game_TileMap_Grid grid = list.randGet();
                Game_SceneTrapFxObj dropObj = Instantiate(SingletonConfig<SABattleConfig_ElemCharges>.instance._trapObj.loaded)
                    .GetComponent<Game_SceneTrapFxObj>();
                dropObj.hintTime = _battleData.mireTrapInfo.hintTime;
                dropObj.durationTime = duration;
                dropObj.transform.position =
                    grid.rCenterPos.fitOnTerrain();
                dropObj.mapGrid = grid;
                dropObj.Init(radius, null, null, null);
                _trapObjs.Add(dropObj);
                list.Remove(grid);
            }
        }
        
        /// <summary>
        /// OnEnd runs when this object is destroyed; Exit also adds it to the award callback.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            OnEnd();
        }

        /// <summary>
        /// Stops the danger sound, removes both event subscriptions and the level passives,
        /// destroys the spawned UI, pickups, traps and tower, and shows the hidden panels again.
        /// </summary>
        void OnEnd()
        {
            Ex.fmod_stop("Sumo_In_Danger_Loop");
            Game_Level.onAddLevelBuffEvent -= AddRoleLevelBuff;
            RemoveRoleLevelBuff();
            if (_res)
            {
                _res.gameObject.safeDestory();
            }

            Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
            AComCanvas<SAElemChargesBattleUI>.instance.ui_destroy();
            if (_ui3DHp)
            {
                _ui3DHp.gameObject.safeDestory();
            }

            if (_uiProgress)
            {
                _uiProgress.gameObject.safeDestory();
            }

            if (Glb<Ui_Battle_MsgRect>.hasInst)
            {
                Glb<Ui_Battle_MsgRect>.Inst.gameObject.SetActive(true);
            }

            if (Glb<Ui_Battle_Task>.hasInst)
            {
                Glb<Ui_Battle_Task>.Inst.gameObject.SetActive(true);
            }

            StopAllCoroutines();
            foreach (Game_SceneDropObj dropObj in _dropObjs)
            {
                if (dropObj != null)
                {
                    dropObj.gameObject.safeDestory();
                }
            }

            _dropObjs.Clear();
            while (_dropObjsCache.Count > 0)
            {
                Game_SceneDropObj dropObj = _dropObjsCache.Pop();
                if (dropObj != null)
                {
                    dropObj.gameObject.safeDestory();
                }
            }

            _dropObjsCache.Clear();
            foreach (Game_SceneTrapFxObj trap in _trapObjs)
            {
                if (trap != null)
                {
                    trap.gameObject.safeDestory();
                }
            }

            _trapObjs.Clear();
            _energyTowerRoot.safeDestory();
        }

        /// <summary>
        /// OnEnd is added after the caller's callback and runs when the award canvas invokes that
        /// callback.
        /// </summary>
        public override void Exit(Action onEnd = null)
        {
            onEnd += OnEnd;
            ShowAwardCanvas(onEnd);
        }

        /// <summary>
        /// The award counts finished waves (_waves - 1). Each award entry whose _wave is at most
        /// that count adds its non-null items.
        /// </summary>
        void ShowAwardCanvas(Action onEnd)
        {
            int wave = _waves - 1;
            List<CompositeItemData> awardItem = new List<CompositeItemData>();
            foreach (var awardData in SingletonConfig<SAAwardConfig_ElemCharges>.instance._data._award)
            {
                if (wave >= awardData._wave)
                {
                    if (awardData._awardData != null)
                    {
                        foreach (var item in awardData._awardData)
                        {
                            if (item != null)
                            {
                                awardItem.Add(item);
                            }
                        }
                    }
                }
            }
            // Extra awards repeat for every _exWave waves past (_awardMaxWave - _exWave). With max
            // 10, exWave 2 and 13 waves, num goes 5, 3, 1, so they are added three times.
            int num = wave;
            num -= (SingletonConfig<SAAwardConfig_ElemCharges>.instance._data._awardMaxWave - SingletonConfig<SAAwardConfig_ElemCharges>.instance._data._exWave);
            while (num > 0 && SingletonConfig<SAAwardConfig_ElemCharges>.instance._data._exAward != null && SingletonConfig<SAAwardConfig_ElemCharges>.instance._data._exAward.Length!=0)
            {
                //超出了发奖最大波次,但是配置了额外奖励
                foreach (var item in SingletonConfig<SAAwardConfig_ElemCharges>.instance._data._exAward)
                {
                    if (item != null)
                    {
                        awardItem.Add(item);
                    }
                }

                num -= SingletonConfig<SAAwardConfig_ElemCharges>.instance._data._exWave;
            }
            bool isAward = false;
            // Runs when the player collects the award. It records the wave count as the history
            // score only if it beats the saved one (a value that fails to parse counts as 0),
            // grants the items, uses up one award and saves.
            Action onSelfEnd = () =>
            {
                isAward = true;
                int score=0;
                int.TryParse(GActivity_SeasonActivity.rInfo.GetHistoryScore(eSAGameMode.ElemCharges, SingletonUnity<SABattleManager>.Instance.rDifficultyMode),out score);
                if (score < wave)
                {
                    GActivity_SeasonActivity.rInfo.SetHistoryScore(eSAGameMode.ElemCharges, SingletonUnity<SABattleManager>.Instance.rDifficultyMode, wave.ToString());
                }
                foreach (var temp in awardItem)
                {
                    Game_CompositeItem.AddItem(temp);
                }
                GActivity_SeasonActivity.rInfo.SubAwardNum(SingletonUnity<SABattleManager>.Instance.rGameMode, 1);
                Game_SaveLoad.save();
            };
            // Sends the end-of-battle analytics event; "is_rewarded" shows whether onSelfEnd ran
            // before this callback.
            onEnd += () =>
            {
                Dictionary<string, object> exData = new Dictionary<string, object>() { };
                exData.Add("Floor_Type", "elemCharges");
                exData.Add("Result", _waves);
                exData.Add("is_rewarded", isAward.ToString());

                if (Ex.isNotNull(SingletonUnity<SABattleManager>.Instance.rRolePrefabId))
                {

                    exData.Add("is_trial_bd", "True");
                    exData.Add("trial_bd_id", SingletonUnity<SABattleManager>.Instance.rRolePrefabId);
                }
                else
                {
                    exData.Add("is_trial_bd", "False");
                    // Saved equip slots map as 3 head, 5 shoulder, 2 chest, 4 shoes, 0 main hand
                    // and 1 off hand.
                    exData.Add("equip_head", "h_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[3] as string));
                    exData.Add("equip_shoulder", "s_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[5] as string));
                    exData.Add("equip_chest", "c_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[2] as string));
                    exData.Add("equip_shoes", "f_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[4] as string));
                    exData.Add("equip_mainhand", "w_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[0] as string));
                    exData.Add("equip_offhand", "w_" + Game_ExFunc.GetBIEquipMsg(Game_SaveLoad.rEquips[1] as string));
                }
                Game_ExFunc.SendBI("activity_floor_end", exData);
            };
            AComCanvas<SAAwardCanvas>.instance.Show(
                eSAGameMode.ElemCharges,
                local("saElemCharges_AwardseCanvas_title"),
                string.Format(local("saElemCharges_AwardseCanvas_desc"), _waves),
                awardItem.ToArray(),
                onEnd,
                onSelfEnd);
            Game_ExFunc.sendGa("game", "seasonActivity", "over", eSAGameMode.ElemCharges.ToString(), _waves.ToString());
        }


        /// <summary>
        /// If this component has already been destroyed, the handler only unsubscribes itself;
        /// otherwise it acts only when isRevive is true.
        /// </summary>
        protected override void OnPlayerReviveCallBack(bool isRevive)
        {
            if (this == null)
            {
                Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
                return;
            }

            if (isRevive)
            {
                Action revive = () =>
                {
                    _player.transform.position = getPlayerStartPos();
                    _player.revive(eLayer.team_0);
                    _player.rAni.Initialize(true);
                    // Equips are first set to six empty slots and then reapplied, and perks are
                    // applied with false before true.
                    _player.setEquips(new object[6], true);
                    _player.setEquips(Game_SaveLoad.rEquips, true);
                
                    _player.instCdAllSkills();
                    _player.setPerks(Game_SaveLoad.getPerks(), false);
                    _player.setPerks(Game_SaveLoad.getPerks(), true);
                    _player.refreshRtSkin();
                    // Sets the runtime rtAngry value to the role's angry property.
                    Ex.setProp(_player.getFData(), eRolePropType.rtAngry,
                        Ex.getProp(_player.getFData(), eRolePropType.angry, _player));
                    Glb<Game_LightMgr>.Inst.rwChaseTrans = _player.transform;
                    Game_ExFunc.refreshEquipNeedExp();
                    Instantiate(ResLoader.Load<GameObject>(string.Format("pfb/fx/{0}", "fx_buff_fuhuo"))).transform
                        .position = _player.rTrans.position;

                    GameObject revive_buff = ResLoader.Load<GameObject>("pfb/buff/buff_revive");
                    _player.addBuff(revive_buff, _player);
                    _player.isCanRevive = false;
                    _player.rwWaitRevive = false;
                    Game_Level.rwInst.addLevelBuff(_player, true);
                };
                // A trial player whose prefab entry is found is revived and rebuilt from that
                // entry; without a trial id or a matching entry, the saved-data revive above is
                // used.
                if (Ex.isNotNull(SingletonUnity<SABattleManager>.Instance.rRolePrefabId))
                {
                    var data = SingletonConfig<SARolePrefabInfo>.instance._data.find((val) =>
                 val._id == SingletonUnity<SABattleManager>.Instance.rRolePrefabId);
                    if (data != null)
                    {
                        _player.revive(eLayer.team_0);
                        _player.rAni.Initialize(true);
                        Game_Level.rwInst.addLevelBuff(_player, true);
                        var equips = data.GetEquip();
                        var perks = data.GetPerks();
                        GameRolesManager.reCreatePlayer(equips, perks);

                        _player.transform.position = getPlayerStartPos();
                        Ex.setProp(_player.getFData(), eRolePropType.rtAngry,
                            Ex.getProp(_player.getFData(), eRolePropType.angry, _player));
                        Glb<Game_LightMgr>.Inst.rwChaseTrans = _player.transform;
                        Game_ExFunc.refreshEquipNeedExp();
                        Instantiate(ResLoader.Load<GameObject>(string.Format("pfb/fx/{0}", "fx_buff_fuhuo"))).transform
                            .position = _player.rTrans.position;

                        GameObject revive_buff = ResLoader.Load<GameObject>("pfb/buff/buff_revive");
                        _player.addBuff(revive_buff, _player);
                        _player.isCanRevive = false;
                        _player.rwWaitRevive = false;
                    }
                    else
                    {
                        revive();
                    }
                }
                else
                {
                    revive();
                }
            }
        }
    }
}
