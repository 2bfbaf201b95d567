/*
 * Summons ghost monsters at a target's position each time the skill event fires, and swaps them
 * for elite monsters on random ground tiles once a boss battle begins. Start keeps a ghost config
 * already chosen through SetGhostEnemy, or else makes a weighted random pick. It also hands the
 * ghost and elite list instances to static fields on Game_RoleSkill_S4_SumEnemy, so code that
 * reads those fields sees every add and clear made here. The first summon releases coAngry, which
 * repeatedly swaps every ghost's normal buff for the angry buff and back. coEnterBossBattle
 * deletes the ghosts and makes fire ignore later calls; clearEliteRole and OnDestroy destroy
 * whatever game objects are still listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season2;
using Season4;
using Sirenix.OdinInspector;
using Spine;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_S4_SumEnemy : Game_RoleSkillEvt
    {
        /// <summary>
        /// Weighted pool for the ghost pick; each weighted pick writes a running total into every
        /// entry's _monCfg._rateVal, so these shared configs change whenever a choice is made.
        /// </summary>
        [SerializeField]
        public RefGhostEnemy[] _ghostEnemys;
        /// <summary>
        /// Weighted pool used by genElite for each boss-battle elite, picked the same way as the
        /// ghosts.
        /// </summary>
        [SerializeField]
        private Data_Level_MonCfg[] _ghostElites;
        [SerializeField]
        private string _clipEnter;
        [SerializeField]
        private RefGameObject _enterFxPfb;
        [SerializeField]
        private RefGameObject _outFxPfb;
        [SerializeField]
        private RefGameObject _changeFxPfb;
        [SerializeField][FMODUnity.EventRef]
        protected string _sndSummon;
        [SerializeField]
        private RefGameObject _normalBuffPfb;
        [SerializeField]
        private RefGameObject _angryBuffPfb;
        /// <summary>
        /// Seconds of game time that must pass with the temple flag off before the ghosts turn
        /// angry; the counter drops back to zero while the flag is on.
        /// </summary>
        [SerializeField]
        private float _angryCD;
        [Header("以下是检测据点buff效果配置")]
        [SerializeField]
        private RefGameObject _downRateBuffPfb;
        [SerializeField]
        private float _downRate;
        [SerializeField]
        private RefGameObject _downEliteBuffPfb;
        
        private Game_Role _role;
        private Game_RoleSkill _skill;
        /// <summary>
        /// Entries can turn null once a ghost object is destroyed, so every loop over this list
        /// skips nulls.
        /// </summary>
        private List<Game_Role> _ghostList = new List<Game_Role>();
        private List<Game_Role> _eliteList = new List<Game_Role>();
        /// <summary>
        /// Holds each elite prefab once, even when several spawned elites share the same prefab.
        /// </summary>
        private List<GameObject> _elitePreList = new List<GameObject>();
        /// <summary>
        /// Number of elites coEnterBossBattle spawns.
        /// </summary>
        public int elitCount = 3;
        private bool _startCoAngry;
        private bool _inAngry;
        private int _ghostCount;
        private bool _inBossBattle;
        [HideInInspector]
        public bool rwCanAngry = true;
        public List<Game_Role> ghostList => _ghostList;

        public List<Game_Role> eliteList => _eliteList;
        public List<GameObject> elitePreList => _elitePreList;

        private RefGhostEnemy _ghostEnemy;
        private int _nowKillCount;
        /// <summary>
        /// Start picks a random ghost only when none is set, so a call before Start replaces the
        /// random choice, while a later call still changes what later fires summon; index must lie
        /// inside _ghostEnemys.
        /// </summary>
        public void SetGhostEnemy(int index)
        {
            _ghostEnemy = _ghostEnemys[index];
        }
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            Game_Event.reg(this);
            _ghostCount = 0;
            _nowKillCount = 0;
            _inBossBattle = false;
            _inAngry = false;
            // The static fields receive these same list objects rather than copies, so later Add
            // and Clear calls here show through them.
            Game_RoleSkill_S4_SumEnemy.rwGhostList = _ghostList;
            Game_RoleSkill_S4_SumEnemy.rwEliteList = _eliteList;
            // Starting with the flag off lets the anger timer count; while it is on, coAngry keeps
            // its counter at zero.
            Game_RoleSkill_S4_SumEnemy.rwTempleActive = false;
            if (_ghostEnemy == null)
            {
                _ghostEnemy = randChoose(_ghostEnemys);
            }
        }

        private void OnDisable()
        {
            Game_Event.remove(this);
        }
        public override object onMsg(params object[] rawData)
        {
            return null;
        }
        

        /// <summary>
        /// Idles one frame at a time until fire sets _startCoAngry, then quits for good if
        /// rwCanAngry is false. Otherwise it loops: e.g. with _angryCD 10 and the temple off, after
        /// 10 s every ghost stops, loses the normal buff and gains the angry buff. It then waits,
        /// swaps the buffs back and starts counting again. _inAngry is true only during the wait.
        /// </summary>
        private IEnumerator coAngry()
        {
            while (!_startCoAngry)
            {
                yield return null;
            }

            if (!rwCanAngry)
            {
                yield break;
            }

            while (true)
            {
                float angryCd = 0;
                while (angryCd < _angryCD)
                {
                    if (!Game_RoleSkill_S4_SumEnemy.rwTempleActive)
                    {
                        angryCd += Glb.rGameDTime;
                    }
                    else
                    {
                        // A reset rather than a pause, so a full _angryCD has to pass again after
                        // the temple flag clears.
                        angryCd = 0;
                    }
                    yield return null;
                }
                
                float waitTime = 0;
                foreach (var g in _ghostList)
                {
                    if (g == null)
                    {
                        continue;
                    }
                    g.actionStop();
                    if (_normalBuffPfb.loaded)
                    {
                        g.delBuff(_normalBuffPfb.rResName);
                    }

                    if (_angryBuffPfb.loaded)
                    {
                        // Each ghost overwrites waitTime, so the wait lasts the rTime of the last
                        // ghost buffed; with no living ghost or no loaded angry buff it stays 0.
                        waitTime = g.addBuff(_angryBuffPfb.loaded, _role, _skill).rTime;
                    }
                }
                
                _inAngry = true;
                yield return new WaitForSeconds(waitTime);
                foreach (var g in _ghostList)
                {
                    if (g == null)
                    {
                        continue;
                    }
                    g.actionStop();
                    if (_angryBuffPfb.loaded)
                    {
                        g.delBuff(_angryBuffPfb.rResName);
                    }

                    if (_normalBuffPfb.loaded)
                    {
                        g.addBuff(_normalBuffPfb.loaded, _role, _skill);
                    }
                }

                _inAngry = false;
            }
        }
        /// <summary>
        /// Ignores calls during the boss battle or when the caster is missing or dead; otherwise
        /// one ghost appears at target's position, so target must not be null.
        /// </summary>
        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_inBossBattle)
            {
                return;
            }
            if (caster == null || !caster.rIsAlive)
            {
                return;
            }
            _ghostCount++;
            if (!_startCoAngry)
            {
                _startCoAngry = true;
            }
            // Invincible, with the enter clip and outside the team, so the init callback removes
            // it from GameRolesManager and it gets the ghost buff instead of the monster buff.
            Game_Role ghostRole = createRole(target.rTrans.position, _ghostEnemy._monCfg, true, true, false);
            _ghostList.Add(ghostRole);

        }

        /// <summary>
        /// Instantiates the config's prefab and sets a baseline level 1 before initSkills, then the
        /// configured level and power values. The role stays AI-less, damage-immune and stealthed
        /// until the enter clip ends, then gets its AI back. After that, invincible decides whether
        /// immunity and stealth remain: ghosts keep both, elites lose both.
        /// </summary>
        private Game_Role createRole(Vector3 pos, Data_Level_MonCfg monCfg, bool invincible, bool playEnter = false,bool inTeam = true)
        {
            GameObject ghostRoot = Instantiate(monCfg._monRef.loaded, pos, Quaternion.identity);
            Game_Role ghostRole = ghostRoot.GetComponent<Game_Role>();
            ghostRole.setLv(1, 0, 0, 0);
            ghostRole.initSkills(true);
            ghostRole.rwDropTpye = eRoleDropType.none;
            ghostRole.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);

            
            Ex.fmod_play("",_sndSummon);
            
            // Runs when the role raises its init event, not during this call, so the AI and
            // protection changes happen after createRole has returned.
            ghostRole._evtInit += () =>
            {
                
                if (!inTeam)
                {
                    GameRolesManager.remove(ghostRole);
                }

                if (ghostRole.rAi != null)
                {
                    ghostRole.rAi.to(false);
                }

                ghostRole.rwIgnoreDamage = true;
                ghostRole.rwStealth = true;
                if (inTeam && _changeFxPfb.loaded != null)
                {
                    
                    Game_ExFunc.instFx(_changeFxPfb.loaded, Game_ExFunc.fitOnTerrain(pos));
                }
                
                // Default hold when no enter clip plays. With a clip, e.g. 1.2 s long at time
                // scale 2, the hold becomes 0.6 s.
                float time = 0.1f;
                if (playEnter && CommonCode.Ex.isNotNull(_clipEnter))
                {
                    TrackEntry track = ghostRole.changeAni(_clipEnter, false);
                    if (track != null)
                    {
                        time = track.Animation.Duration / track.TimeScale;
                    }
                }
                ghostRole.delayCall(time, () =>
                {
                    // The role can be destroyed during the delay, so the callback checks it before
                    // touching the AI or flags.
                    if (ghostRole != null && ghostRole.rAi != null)
                    {
                        ghostRole.rAi.to(true);
                        ghostRole.rwIgnoreDamage = invincible;
                        ghostRole.rwStealth = invincible;
                    }
                });
            };

            // inTeam picks both the sound and the buff type: team members get the monster buff,
            // summoned ghosts the ghost buff.
            if (inTeam)
            {
                Ex.fmod_play("", "event:/s4/ghost_transform");
                ASingleton<S4BattleManager>.instance.AddMonBuff(ghostRole);
            }
            else
            {
                Ex.fmod_play("", "event:/s4/ghost_generate");
                ASingleton<S4BattleManager>.instance.AddGhostBuff(ghostRole);
            }
            return ghostRole;
        }
        /// <summary>
        /// Sets the flag first so fire stops summoning, deletes every live ghost and empties the
        /// list, then spawns elitCount elites all in one frame. _eliteList is not cleared first, so
        /// elites from an earlier call stay listed.
        /// </summary>
        public IEnumerator coEnterBossBattle()
        {
            _inBossBattle = true;
            int count = elitCount;
            foreach (var ghost in _ghostList)
            {
                if (ghost != null)
                {
                    ghost.del();
                }
            }
            _ghostList.Clear();
            

            for (int i = 0; i < count; i++)
            {
                genElite(null);
            }

            yield return null;
        }
        
        /// <summary>
        /// Turns off the AI and plays the first clip in rAniComp._dead. The length of that clip
        /// replaces waitTime, while the passed value is kept when no track comes back. The role is
        /// tweened over that time to its terrain-fitted position with a -2 offset, and the out
        /// effect spawns where it ends. Returns the time used.
        /// </summary>
        private float roleOut(float waitTime,Game_Role role)
        {
            role.rAi.to(false);
            TrackEntry track = role.changeAni(role.rAniComp._dead[0], false);
            if (track != null)
            {
                waitTime = track.AnimationTime;
            }
            
            role.rTrans.DOMove(Game_ExFunc.fitOnTerrain(role.rTrans.position, -2f),
                    waitTime)
                .OnComplete(() =>
                {
                    if (_outFxPfb.loaded != null)
                    {
                        
                        Game_ExFunc.instFx(_outFxPfb.loaded, Game_ExFunc.fitOnTerrain(role.rTrans.position));
                    }
                });
            return waitTime;
        }

        /// <summary>
        /// Picks an elite config by weight and spawns it at a random free ground tile as a mortal
        /// team member with no enter clip.
        /// </summary>
        private void genElite(Game_Role role)
        {
            Data_Level_MonCfg monCfg =  randChoose(_ghostElites);
            Vector3 pos = genRandomPos();
            Game_Role ghostRole = createRole(pos, monCfg, false, false,true);
            _eliteList.Add(ghostRole);
            if (!_elitePreList.Contains(monCfg._monRef.loaded))
            {
                _elitePreList.Add(monCfg._monRef.loaded);
            }
            
        }

        /// <summary>
        /// Keeps redrawing random ground tiles, with no retry limit, while a tile is blocked by
        /// anything other than Const._objTemp; a tile blocked by Const._objTemp is accepted.
        /// </summary>
        private Vector3 genRandomPos()
        {
            Game_TileMap tileMap = Game_Level.rwInst.rLastMap;
            Game_TileMap_Grid grid = tileMap.randGetGroundGrid();;
            while (grid.isBlocked() && grid.rwObj != Const._objTemp)
            {
                grid = tileMap.randGetGroundGrid();

            }
            return Game_ExFunc.fitOnTerrain(grid.rCenterPos);
        }
        /// <summary>
        /// Each weight counts as at least 1, and each entry stores the running total. E.g. weights
        /// 3, 0, 2 give totals 3, 4, 6, and a roll in 0..5 picks the first entry for 0-2, the
        /// second for 3 and the third for 4-5. An empty array rolls Random.Range(0, 0), which
        /// returns 0, finds nothing and returns null.
        /// </summary>
        private RefGhostEnemy randChoose(RefGhostEnemy[] monList)
        {
            int totalRate = 0;
            foreach (var enemy in monList)
            {
                totalRate += Mathf.Max(enemy._monCfg._weight, 1);
                enemy._monCfg._rateVal = totalRate;
            }

            int targetRateVal = Random.Range(0, totalRate);
            foreach (var enemy in monList)
            {
                if (targetRateVal < enemy._monCfg._rateVal)
                {
                    return enemy;
                }
            }
            return null;
        }
        /// <summary>
        /// Same cumulative weighted draw as the ghost overload, applied to the configs directly.
        /// </summary>
        private Data_Level_MonCfg randChoose(Data_Level_MonCfg[] monList)
        {
            int totalRate = 0;
            foreach (var config in monList)
            {
                totalRate += Mathf.Max(config._weight, 1);
                config._rateVal = totalRate;
            }

            int targetRateVal = Random.Range(0, totalRate);
            foreach (var config in monList)
            {
                if (targetRateVal < config._rateVal)
                {
                    return config;
                }
            }
            return null;
        }
        /// <summary>
        /// Matches by name prefix, so a prefab name finds its instances, which Unity names with a
        /// "(Clone)" suffix.
        /// </summary>
        private bool checkHasElite(string name)
        {
            foreach (var role in _eliteList)
            {
                if (role != null && role.name.StartsWith(name))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 销毁精英节点
        /// </summary>
        public void clearEliteRole()
        {
            foreach (var go in _eliteList)
            {
                if (go == null)
                {
                    continue;
                }
                // Kills any DOTween tween on the transform, such as the sink from roleOut, before
                // the object goes away.
                go.rTrans.DOKill();
                Ex_GameObject.safeDestory(go.gameObject);
            }
            _eliteList.Clear();
        }

        /// <summary>
        /// Only ghosts are destroyed here; elites stay until clearEliteRole runs.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var go in _ghostList)
            {
                if (go == null)
                {
                    continue;
                }
                go.rTrans.DOKill();
                Ex_GameObject.safeDestory(go.gameObject);
            }
            _ghostList.Clear();
        }
    }
}
