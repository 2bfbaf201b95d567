/*
 * Runs a timed boss-damage level: the level has only a boss map, and the score is the total damage
 * that roles on the team_0 layer deal to the boss before a countdown runs out. init sets up the
 * level data, buff caster, map, player, touch plane and UI, and subscribes OnCreateBoss;
 * BeginBattle then resets the timer and score, hooks the hit and revive events and starts
 * DoBattle. OnCreateBoss makes the boss immortal and adds the strength skills or buffs set up for
 * the current boss index, while Game_RoleState change events pause the countdown. When time runs
 * out with the player alive, all monsters are killed and the result panel shows the score; Exit
 * and OnDestroy remove the event handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Season2;
using UnityEngine;

namespace JalmeDex
{
    public class Game_Level_ActivityNewYear : Game_Level
    {
        /// <summary>
        /// Factory for the level: the component is added to the GameObject taken from the first
        /// message value, and null is returned when there is none.
        /// </summary>
        private static CommonCode.IProduct create(object[] msg)
        {
            var root = CommonCode.Ex.getVal<GameObject>(msg, 0);
            if (root == null)
                return null;

            return root.AddComponent<Game_Level_ActivityNewYear>();
        }

        public Game_Role boss { get; private set; }
        /// <summary>
        /// Called before BeginBattle; it sets up the level but does not start the countdown, and
        /// the OnCreateBoss subscription it adds is removed again in OnDestroy.
        /// </summary>
        public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
        {
            _data = data;
            _isInfinite = isInfinite;

            _mode = mode;
            _exData = exData;


            _bossEnterNoCheckRoomCount = false;
            // The buff caster is created only once per level; when it initialises it is taken out
            // of GameRolesManager and made stealthed and immune to damage.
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

            Game_Env.reset();

            CommonCode.Glb<Ui_Battle>.Inst.rEvtState.clearEvts();

            exInit();

            InitMaps();

            initPlayer(player);

            initTouchPlane();

            initUiAndOthers();

            // A no-op handler of this level is stored so OnDestroy can tell whether the proxy is
            // still its own before clearing it.
            afterBossLevelChangeProxy = AfterBossLvChangeProxy;
            CommonCode.Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            CommonCode.Glb<Game_CamMgr>.Inst.changeCamState("normal", 0.5f, false);
            CommonCode.Glb<Game_CamMgr>.Inst.battleCamEnd();
            var lightMgr = CommonCode.Glb<Game_LightMgr>.Inst;
            changeLightFogWeather(_data, "normal", "normal", "normal");
            lightMgr.rwChaseTrans = _player.rTrans;
            CommonCode.Glb<Game_CamMgr>.Inst.clearTween();

            this.onCreateBossEvent += OnCreateBoss;
        }

        Data_Map GetBossRoomPre()
        {
            return rData._bossRoom.loaded.GetComponent<Data_Map>();
        }

        private void InitMaps()
        {
            // The boss room is the only map loaded, and it is opened at once; _endMap is the map
            // DoBattle later passes to setBossMap.
            var bossMap = this.DirectLoadMap(GetBossRoomPre(), true);
            bossMap.delayLoadOrGen();
            bossMap.rwIsOpen = true;

            _endMap = bossMap;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            onCreateBossEvent -= OnCreateBoss;

            Game_RoleState.beforePlayChangeStateEvent -= BeforeChangeBossState;
            Game_RoleState.afterPlayChangeStateEvent -= AfeterChangeBossState;
            Game_Event.onPlayerReviveCallBack -= this.OnPlayerRevive;
            Game_Event._onHitCallBack -= OnHitCallBack;
            NewYearBattleUI.HideIfNotNull();

            // Two delegates made from the same instance method on the same object are equal, so
            // the proxy is cleared only while it still points at this level.
            if (afterBossLevelChangeProxy == new Action<Data_Level>(AfterBossLvChangeProxy))
            {
                afterBossLevelChangeProxy = null;
            }
        }
        private void AfterBossLvChangeProxy(Data_Level data) { }

        #region ~~~~~~ 玩家 ~~~~~~
        private void initPlayer(Game_Role player = null)
        {
            // A passed-in player is reused only while alive; otherwise a new one is built and gets
            // skills, skill slots, equipment, cooldowns and perks in that order before being
            // placed at the start position.
            if (player != null && player.rIsAlive)
            {
                wPlayer = player;
            }
            else
            {
                // 初始化人物
                var go = UnityEngine.Object.Instantiate(Vals.Inst._pfbPlayer.loaded);
                wPlayer = go.GetComponent<Game_Role>();
                _player.initSkills(false);
                _player.initPlayerSkillsSlot();
                // 装备
                _player.setEquips(Game_SaveLoad.rEquips);
                _player.instCdAllSkills();
                // 天赋
                _player.setPerks(Game_SaveLoad.getPerks(false), bActive: false);
                Game_ExFunc.refreshEquipNeedExp();
                _player.rTrans.position = getPlayerStartPos();
            }
            Game_Event.onPlayerReviveCallBack += this.OnPlayerReviveCallBack;

            CommonCode.Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            CommonCode.Glb<Game_CamMgr>.Inst.changeCamState("normal", 0.5f, false);
            CommonCode.Glb<Game_CamMgr>.Inst.battleCamEnd();
            var lightMgr = CommonCode.Glb<Game_LightMgr>.Inst;

            changeLightFogWeather(_data, "normal", "normal", "normal");

            lightMgr.rwChaseTrans = _player.rTrans;
            CommonCode.Glb<Game_CamMgr>.Inst.clearTween();
            // buff_dungeon处理
            addLevelBuff(_player, true);

            _player.addCell(this);

            InitSummon();
        }

        /// <summary>
        /// Picks a point 3 to 4 units from the player in a random horizontal direction; e.g. an
        /// angle of 90 turns (1,0,0) into (0,0,-1), so a distance of 3.5 gives player + (0,0,-3.5),
        /// which then goes through findLineBlockedPos and fitOnTerrain.
        /// </summary>
        private Vector3 GenerateSummonPosition()
        {
            Vector3 playerPosition = _player.transform.position;

            Vector3 initialDirection = new Vector3(1, 0, 0);

            // The integer Random.Range overload gives whole degrees from 0 to 359.
            Vector3 randomDirection = Quaternion.Euler(new Vector3(0, UnityEngine.Random.Range(0, 360), 0)) * initialDirection;

            Vector3 summonPosition = playerPosition + (randomDirection * UnityEngine.Random.Range(3f, 4f));


            summonPosition = Game_ExFunc.findLineBlockedPos(playerPosition, summonPosition);

            return Game_ExFunc.fitOnTerrain(summonPosition);
        }

        private void InitSummon()
        {
            var summons = (bufferSummon(_player));
            foreach (var summon in summons)
            {
                // Null or dead summons are skipped and keep their current position.
                if (summon == null || !summon.rIsAlive)
                    continue;

                var summonPosition = GenerateSummonPosition();

                summon.transform.position = summonPosition;
            }
        }
        #endregion

        #region ~~~~~~ ui 相关 ~~~~~~
        private void initUiAndOthers()
        {
            var ui = CommonCode.Glb<Ui_Battle>.Inst;
            ui.showBtnBoss(false);
            ui.showBtnNextLevel(false);
            ui.showBtRec(false);
            ui.hideDungeonBtn();
            ui.showLevelInfo("");
            ui.wCanTouch = true;
        }
        #endregion
        /// <summary>
        /// Stops every coroutine on this level, including DoBattle, and takes the revive buff and
        /// the level cell off the player.
        /// </summary>
        public void Exit()
        {
            Game_Env.reset();
            this.StopAllCoroutines();
            if (_player != null)
            {
                _player.removeCell(this);
                _player.delBuff("buff_revive");
            }
            Game_Event._onHitCallBack -= OnHitCallBack;
            Game_Event.onPlayerReviveCallBack -= this.OnPlayerRevive;
            afterBossLevelChangeProxy = null;
            NewYearBattleUI.HideIfNotNull();
        }

        /// <summary>
        /// While a boss state-change animation plays, the countdown in DoBattle stops and resumes
        /// in the handler below.
        /// </summary>
        private void BeforeChangeBossState()
        {
            _pauseTime = true;
        }

        private void AfeterChangeBossState()
        {
            _pauseTime = false;
        }

        private void OnCreateBoss(Game_Role boss)
        {
            // The handlers are removed before being added, so creating a boss more than once still
            // leaves only one subscription each.
            if (boss.GetComponent<Game_RoleState>() != null)
            {
                Game_RoleState.beforePlayChangeStateEvent -= BeforeChangeBossState;
                Game_RoleState.beforePlayChangeStateEvent += BeforeChangeBossState;
                Game_RoleState.afterPlayChangeStateEvent -= AfeterChangeBossState;
                Game_RoleState.afterPlayChangeStateEvent += AfeterChangeBossState;
            }
            // The boss is made immortal (with the extra DoT-buff flag set), so the fight ends on
            // the timer rather than on a kill.
            boss._misc._isImmortal = true;
            boss._misc._immortalNeedDotBuff = true;
            boss.DelayRefeshProperty();
            this.boss = boss;
            var bosses = Vals_GameActivity.Inst.newYearCfg._bosses;
            var skills = bosses[ASingleton<NewYearBattleManager>.instance.bossIndex]
                ._strengthSkills;
            foreach (var skillKey in skills)
            {
                // Each configured key is tried as a skill prefab first, then as a buff prefab; a
                // key that matches neither is skipped.
                var skillInst = Game_RoleSkill.getPfb(skillKey);
                if (skillInst == null)
                {
                    var buffInst = Game_RoleBuff.getPfb(skillKey);

                    if (buffInst != null)
                    {
                        AddSkillOrBuff(boss, buffInst.gameObject);
                    }
                }
                else
                {
                    AddSkillOrBuff(boss, skillInst.gameObject);
                }
            }
        }

        /// <summary>
        /// For a buff, any buff with the same name is removed before the new one is added with the
        /// multiplier; for a skill, SetPassiveOrSPSkill is called with null and then with the skill
        /// name, with exPower of buffMul - 1, so the default of 1 gives 0.
        /// </summary>
        private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj, int buffMul = 1)
        {
            if (buffObj.GetComponent<Game_RoleBuff>() != null)
            {
                role.delBuff(buffObj.name);
                return role.addBuffWithEffectMul(buffObj, role, null, buffMul);
            }
            else
            {
                var skillName = buffObj.name;
                role.SetPassiveOrSPSkill(skillName, null);
                return role.SetPassiveOrSPSkill(skillName, skillName, exPower: buffMul - 1);
            }
        }

        public bool HasBoss()
        {
            return _data._rBoss.isNotNull();
        }
        private bool _pauseTime = false;
        private float _leftTime = 0;
        private long _score = 0;
        private bool _waitBossEnter = false;
        /// <summary>
        /// Call after init; handlers are removed before being added so that calling it again does
        /// not double-count hits or revives.
        /// </summary>
        public void BeginBattle()
        {
            _leftTime = Vals_GameActivity.Inst.newYearCfg._totalTime;
            Game_Event.onPlayerReviveCallBack -= OnPlayerRevive;
            Game_Event.onPlayerReviveCallBack += OnPlayerRevive;
            _score = 0;
            _pauseTime = false;
            Game_Event._onHitCallBack -= OnHitCallBack;
            Game_Event._onHitCallBack += OnHitCallBack;
            StartCoroutine(DoBattle());
        }

        /// <summary>
        /// `this == null` also catches a destroyed Unity object, whose handler may still be
        /// subscribed to the static event.
        /// </summary>
        private void OnHitCallBack(Game_Role caster, Game_Role target, float oriDamage)
        {
            if (this == null || caster == null || target == null)
            {
                return;
            }
            if (caster.gameObject.layer == Ex.toInt(eLayer.team_0))
            {
                if (target == boss)
                {
                    // Damage is added as an absolute value cut to a long; e.g. an oriDamage of
                    // -152.7 adds 152.
                    _score += (long)(Mathf.Abs(oriDamage));
                    AComCanvas<NewYearBattleUI>.instance.ShowDamage(_score);
                }
            }
        }
        /// <summary>
        /// Runs once and then unsubscribes itself; a false value stops DoBattle and every other
        /// coroutine here, so no result panel is shown.
        /// </summary>
        private void OnPlayerRevive(bool value)
        {
            Game_Event.onPlayerReviveCallBack -= OnPlayerRevive;
            if (!value)
            {
                StopAllCoroutines();
            }
        }

        protected override void onBossEnter()
        {
            base.onBossEnter();
            _waitBossEnter = false;
        }
        private IEnumerator DoBattle()
        {
            // The wait flag is raised before setBossMap so the wait below cannot miss onBossEnter
            // clearing it.
            _waitBossEnter = true;
            yield return null;
            this.setBossMap(_endMap);

            while (Ui_BossStatus.instance == null || !Ui_BossStatus.instance.gameObject.activeInHierarchy)
            {
                yield return null;
            }
            // The boss HP bar is locked once the boss status UI first becomes active.
            Ui_BossStatus.instance.LockHp(1f);
            while (_waitBossEnter)
            {
                yield return null;
            }
            var ui = CommonCode.Glb<Ui_Battle>.Inst;
            CommonCode.Ex_GameObject.to(ui.gameObject, true);
            ui.showBtnBoss(false);
            ui.showBtnNextLevel(false);
            ui.showBtRec(false);
            ui.hideDungeonBtn();
            ui.showLevelInfo("");
            ui.wCanTouch = true;
            AComCanvas<NewYearBattleUI>.instance.Show();
            AComCanvas<NewYearBattleUI>.instance.Init();
            AComCanvas<NewYearBattleUI>.instance.ShowTime(_leftTime);
            if (_player.rAi != null)
            {
                _player.rAi.to(true);
            }
            while (true)
            {
                // While the player is dead, the boss status bar is hidden and the timer is frozen.
                if (_player == null || !_player.rIsAlive)
                {
                    if (Ui_BossStatus.instance != null)
                        Ui_BossStatus.instance.gameObject.SetActive(false);
                    yield return null;
                    continue;
                }
                // The player's position is recorded every frame they are alive, even while the
                // timer is paused.
                rGogogoPos = _player.transform.position;
                if (_pauseTime)
                {
                    yield return null;
                    continue;
                }
                if (Ui_BossStatus.instance != null)
                    Ui_BossStatus.instance.gameObject.SetActive(true);
                // The countdown drops by the frame time; e.g. 60s at 60 fps runs about 3600
                // frames.
                _leftTime -= Time.deltaTime;
                AComCanvas<NewYearBattleUI>.instance.ShowTime(_leftTime);
                if (_leftTime <= 0)
                {
                    break;
                }
                else
                {
                    yield return null;
                }
            }

            AComCanvas<NewYearBattleUI>.instance.Hide();

            if (_player != null && _player.rIsAlive)
            {
                Game_Role.killAllMon();
                //显示结算面板
                yield return new WaitForSeconds(1.5f);
                // Aliveness is checked again after the 1.5s wait, because the player can die
                // between the kill and the result panel.
                if (_player != null && _player.rIsAlive)
                {
                    var bossIdx = ASingleton<NewYearBattleManager>.instance.bossIndex;
                    // The result panel gets the boss index and the final score, and its callback
                    // leaves the activity through ManualExit.
                    AComCanvas<UI_NewYearBResultCanvas>.instance.Show(bossIdx, _score, () =>
                    {
                        ASingleton<NewYearBattleManager>.instance.ManualExit();
                    });
                }
            }
        }


    }
}
