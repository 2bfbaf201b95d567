/*
 * Spawns waves of level monsters around the role, or around opposing targets, for as long as the
 * role lives. Start reads the role's depth from an S6OreRole or S6Tower component, picks the
 * matching settings row and precomputes the waits and wave size. A fire starts coGenMapMon only
 * when no earlier run is still recorded. The coroutine plays an optional activation clip once,
 * switches the state controller to active, then loops waves of clip, effect, sound and spawns.
 * Each spawned monster is recorded in _genMonList; onDead stops the coroutine and deletes those
 * monsters when _exPassiveSkillPfb is loaded.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using FMODUnity;
using JalmeDex;
using Spine;
using UnityEngine;
using Season6;

namespace JalmeDex
{
    /// <summary>
    /// 所在地块生成怪物
    /// </summary>
    public class Game_RoleSkillEvt_S6_GenMon : Game_RoleSkillEvt
    {
        /// <summary>
        /// One depth tier of spawn settings; Start copies a single entry's values into the private
        /// fields.
        /// </summary>
        [System.Serializable]
        class S6_GenMon
        {
            [Tooltip("先取值最后一个，如果所在深度小于等于则重新取值一次")]
            public int depth;
            [Tooltip("每波生成间隔")]
            public float genInv;
            [Tooltip("每波生成数量")]
            public int genNum;
            [Tooltip("场上存在上限，0为无上限，不建议无上限，性能扛不住")]
            public int existMax;
            /// <summary>
            /// Added to the wave size after each wave, so with 3 and +2 the waves hold 3, 5, 7 and
            /// so on.
            /// </summary>
            public int genNumPerAdd;
            [Tooltip("每波生成时长 除以 生成每个的间隔，得到每波生成数量")]
            public float genTime;
            /// <summary>
            /// Pause between single spawns within a wave; 0 or less spawns the whole wave in one
            /// frame.
            /// </summary>
            public float genOneInv;
        }
        
        [SerializeField]
        S6_GenMon[] _genMons;
        [SerializeField]
        private float _summonDisToCaster = 4f;

        [SerializeField]
        RefGameObject _exPassiveSkillPfb;
        [SerializeField]
        bool _posWithTarget = false;// pos取值 是否和target有关进行调整
        /// <summary>
        /// Only read when genInv is 0 or less.
        /// </summary>
        [SerializeField]
        private bool _onlyGenOnce = false;

        [SerializeField]
        private Game_RoleSkill_PlayFx _breakFxCfg;
        [SerializeField]
        private Game_RoleSkill_PlayFx _genFxCfg;
        [SerializeField]
        string _activeClip;
        [SerializeField]
        string _genClip;
        [SerializeField]
        string _genLoopClip;
        [SerializeField][EventRef]
        string _genSnd;
        
        private float _genInv;
        private int _genNum;
        private int _existMax;
        private int _genNumPerAdd;
        private float _genTime;
        private float _genOneInv;

        /// <summary>
        /// Never pruned, so entries can be destroyed roles; onDead checks each one before deleting
        /// it.
        /// </summary>
        private List<Game_Role> _genMonList = new List<Game_Role>();

        private bool _isActive = false;
        private Game_Role _role;
        private Game_RoleSkill _skill;
        private S6OreRole _oreRole;
        private S6Tower _tower;
        private S6RoleStateController _control;

        /// <summary>
        /// Built once in Start from the chosen row and reused every wave, so later changes to
        /// _genInv or _genOneInv do not affect the waits.
        /// </summary>
        private WaitForSeconds _genInvWait;
        private WaitForSeconds _genOneInvWait;
        
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _oreRole = _role.GetComponent<S6OreRole>();
            _tower = _role.GetComponent<S6Tower>();
            _control = _role.GetComponent<S6RoleStateController>();
            _role.onDead += onDead;

            int depth = 0;
            if (_oreRole)
                depth = _oreRole.depth;
            // When the role has both components, the tower's depth wins.
            if (_tower)
                depth = _tower.depth;
            // The last entry is the default, and every entry whose depth is at least the role's
            // overwrites it; since the loop runs downward, the lowest such index wins. E.g. depths
            // 2, 5, 9 with role depth 4: entry 2, then entry 1 is kept. Role depth 12 matches none
            // and keeps entry 2. An empty array leaves every value 0.
            for (int i = _genMons.Length - 1; i >= 0; i--)
            {
                if (i == _genMons.Length - 1)
                {
                    _genInv = _genMons[i].genInv;
                    _genNum = _genMons[i].genNum;
                    _existMax = _genMons[i].existMax;
                    _genNumPerAdd = _genMons[i].genNumPerAdd;
                    _genTime = _genMons[i].genTime;
                    _genOneInv = _genMons[i].genOneInv;
                }
                if (depth <= _genMons[i].depth)
                {
                    _genInv = _genMons[i].genInv;
                    _genNum = _genMons[i].genNum;
                    _existMax = _genMons[i].existMax;
                    _genNumPerAdd = _genMons[i].genNumPerAdd;
                    _genTime = _genMons[i].genTime;
                    _genOneInv = _genMons[i].genOneInv;
                }
            }

            _genInvWait = new WaitForSeconds(_genInv);
            if (_genOneInv > 0)
            {
                _genOneInvWait = new WaitForSeconds(_genOneInv);
            }
            
            // With genTime set, the wave size becomes genNum times genTime/genOneInv, capped at
            // existMax, e.g. 2 × (3/0.5) = 12; genOneInv must be above 0 here, and an existMax of
            // 0 leaves it uncapped.
            if (_genTime > 0)
            {
                _genNum *= (int)(_genTime / _genOneInv);
                if (_existMax > 0)
                    _genNum = _genNum.min(_existMax);
            }
        }

        /// <summary>
        /// Unsubscribes itself so a repeated death event does not run this again.
        /// </summary>
        void onDead()
        {
            _role.onDead -= onDead;
            if (_coGenMapMon != null)
            {
                StopCoroutine(_coGenMapMon);
            }
            foreach (var mon in _genMonList)
            {
                // Spawned monsters are deleted only when the passive-skill prefab is loaded;
                // otherwise they stay on the field.
                if (mon && _exPassiveSkillPfb.loaded)
                {
                    mon.del();
                }
            }
        }
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // The stored enumerator doubles as a running flag. coGenMapMon clears it only when
            // genInv is 0 or less and _onlyGenOnce is off, so only then can a later fire start
            // another run.
            if (_coGenMapMon == null)
            {
                StartCoroutine( _coGenMapMon = coGenMapMon());
            }            
        }

        IEnumerator _coGenMapMon;
        
        public IEnumerator coGenMapMon()
        {
            // _isActive survives restarts of the coroutine, so the activation clip, break effect
            // and toActive call happen only on the first run.
            if (!_isActive)
            {
                _isActive = true;
                
                if (_activeClip.isNotNull())
                {
                    // playAniWithEvts returns how long to wait; every animation event key inside
                    // the clip spawns the break effect at its bone.
                    float delay = _skill.playAniWithEvts(_role, _activeClip, null, key =>
                    {
                        if (_breakFxCfg._fxPfb.loaded && _isActive)
                        {
                            Game_ExFunc.instFx(_breakFxCfg._fxPfb.loaded, _role.getBonePos(_breakFxCfg._bonePt));
                        }
                    });
                    yield return new WaitForSeconds(delay);
                }
                
                _control.toActive();
            }
            
            while (_role && _role.rIsAlive && Game_Level.rwInst)
            {
                if (_genClip.isNotNull())
                {
                    TrackEntry track = _role.changeAni(_genClip, false, true);
                    // Waits the full clip duration, ignoring time scale, before the wave starts;
                    // changeAni must return a track here.
                    yield return new WaitForSeconds(track.Animation.Duration);
                }

                if (_genLoopClip.isNotNull())
                {
                    TrackEntry track = _role.changeAni(_genLoopClip, true, true);
                }

                if (_genFxCfg._fxPfb.loaded)
                {
                    Game_ExFunc.instFx(_genFxCfg._fxPfb.loaded, _role.getBonePos(_genFxCfg._bonePt));
                }
                
                if (_genSnd.isNotNull())
                {
                    Ex.fmod_play("", _genSnd);
                }

                // The level is checked again because the generation clip wait may have outlasted
                // it.
                if (Game_Level.rwInst == null)
                {
                    yield break;
                }

                for (int i = 0; i < _genNum; i++)
                {
                    if (_role == null || !_role.rIsAlive)
                    {
                        yield break;
                    }

                    // When the cap is reached this spawn is skipped, but the genOneInv wait still
                    // runs, so the wave keeps its length.
                    if (_existMax == 0 || GameRolesManager.rTeam_1_Count < _existMax)
                    {
                        Game_Role mon = Game_Level_S6.CreateOneMonster(getMonPos(i));
                        if (mon != null)
                        {
                            if (_exPassiveSkillPfb.loaded != null)
                            {
                                mon.SetPassiveOrSPSkill(_exPassiveSkillPfb.rResName, _exPassiveSkillPfb.rResName);
                            }
                            _genMonList.Add(mon);
                        }
                    }
                    if (_genOneInv > 0)
                    {
                        yield return _genOneInvWait;                        
                    }
                }

                if (_genNumPerAdd > 0)
                {
                    _genNum += _genNumPerAdd;
                }

                // genInv above 0 waits and loops forever. At 0 or less, _onlyGenOnce ends here and
                // leaves the enumerator set, so later fires do nothing. Without it, the enumerator
                // is cleared so the next fire runs one more wave.
                if (_genInv <= 0)
                {
                    if (_onlyGenOnce)
                        yield break;
                }
                else
                {
                    yield return _genInvWait;
                }

                if (_genInv <= 0)
                {
                    _coGenMapMon = null;
                    yield break;
                }
                
            }            
        }

        /// <summary>
        /// Spreads a wave evenly around the role. With _genNum 4 the offsets sit 0, 90, 180 and 270
        /// degrees from rwDir, at _summonDisToCaster. With _posWithTarget and opposing roles within
        /// 100, spawns cycle through the targets: with 6 spawns and 2 targets, indices 0, 2 and 4
        /// go to the first at ring steps 0, 1, 2, i.e. 0, 60, 120 degrees. The line to the spot is
        /// then clipped at obstacles and snapped to terrain.
        /// </summary>
        private Vector3 getMonPos(int index = 0)
        {
            float angle = 360f / _genNum;
            Vector3 dir = _role.rwDir;
            Vector3 pos = _role.rTrans.position;
            Vector3 summonPos = pos + CommonCode.Ex.rotateY(dir, angle * index) * _summonDisToCaster;
            
            if (_posWithTarget)
            {
                var targets = _skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(_role), 100, _role.rTrans.position);
                if (targets.Length != 0)
                {
                    dir = targets[index % targets.Length].rwDir;
                    pos = targets[index % targets.Length].rTrans.position;
                    summonPos = pos + CommonCode.Ex.rotateY(dir, angle * (index/targets.Length)) * _summonDisToCaster;
                }
            }
            
            summonPos = Game_ExFunc.findLineBlockedPos(pos, summonPos);
            summonPos = Game_ExFunc.fitOnTerrain(summonPos);
            Game_TileMap_Grid grid = Game_TileMap.getStandGrid(summonPos);
            // Up to 10 retries move the spot off blocked tiles; after that the last position is
            // returned even if its tile is still blocked.
            int safeSummon = 10;
            // 安全出生：被沙袋挤到别人身上 || 生成地块被挡住了
            while (grid.isBlocked() && safeSummon > 0)
            {
                safeSummon--;
                summonPos = Game_ExFunc.findMovePos(pos, summonPos);
                summonPos = Game_ExFunc.fitOnTerrain(summonPos);
                grid = Game_TileMap.getStandGrid(summonPos);
            }
            return summonPos;
        }
        
    }
}
