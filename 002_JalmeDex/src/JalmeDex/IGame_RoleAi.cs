/*
 * Abstract base for a role's AI component, bound to its Game_Role by init. It keeps three target
 * slots (the normal target, a selected target and a timed lock target), and all of them are
 * filtered by defCheckCondition. Update counts the lock target's time down and drops it once it
 * expires or dies. Behaviour runs through AI_State objects held in _roleStateDic: startState
 * enters the first state, and changeState switches between registered states, exiting one before
 * entering the next. changeAi swaps the running coroutine after a short delay. The two
 * glbSearchTarget methods pick a target from the opposing or own team set, either by nearest
 * distance or by shortest grid path.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace JalmeDex
{
    /// <summary>
    /// 角色AI基类
    /// </summary>
    public abstract class IGame_RoleAi : Game_Cell, IProduct
    {
        /// <summary>
        /// Owning role, assigned in init. Almost every member dereferences it, so init must run
        /// before targeting, states or searches are used.
        /// </summary>
        public Game_Role _role;

        bool _beenAttached = false;
        /// <summary>
        /// Outside a level this always reads false. The setter keeps the value only while in a
        /// level and when the role's summoner is the level's player; any other write forces it to
        /// false.
        /// </summary>
        public bool rwBeenAttached
        {
            get
            {
                if (!Check.isInLevel())
                    return false;

                return _beenAttached;
            }
            set
            {
                if (Check.isInLevel() && _role.rwSummoner == Game_Level.rwInst.rPlayer)
                {
                    _beenAttached = value;                    
                }
                else
                {
                    _beenAttached = false;
                }
            }
        }

        /// <summary>
        /// Role types that defCheckCondition rejects for any team. A role of one of these types can
        /// never become a target, a selected target or a lock target.
        /// </summary>
        public List<eRoleType> rwBanRoleTypes = new List<eRoleType>()
        {
            eRoleType.trap,
            eRoleType.portal,

            eRoleType.spellDust,

            eRoleType.s6Tower,
            eRoleType.s6Ore1,
            eRoleType.s6Ore2,
            eRoleType.s6Ore3,
            eRoleType.s6Ore4,
        };

        Game_Role m_target;
        /// <summary>
        /// The setter stores the value, then clears it if defCheckCondition fails. A valid non-null
        /// target resets _stayTimes to 0, while assigning null leaves _stayTimes unchanged.
        /// </summary>
        protected Game_Role _target
        {
            get
            {
                return m_target;
            }
            set
            {
                this.m_target = value;
                if (!defCheckCondition(value))
                {
                    m_target = null;
                }
                if (m_target != null)
                {
                    _stayTimes = 0;
                }
            }
        }
        public int _stayTimes { get; set; }

        [NonSerialized]
        public bool ignorePathBlock = false;
        /// <summary>
        /// Rejects null and every type in rwBanRoleTypes. Damage-ignoring and stealth checks apply
        /// only when the candidate is on a different layer from the owner. For example, a stealthed
        /// role on the owner's layer passes, but the same role on the other layer fails.
        /// </summary>
        public bool defCheckCondition(Game_Role checkRole)
        {
            if (checkRole == null)
            {
                return false;
            }
            foreach (var banRoleType in rwBanRoleTypes)
            {
                if (checkRole.rMisc._roleType == banRoleType)
                {
                    return false;
                }
            }
            if (checkRole.gameObject.layer != _role.gameObject.layer)
            {
                if (checkRole.rwIgnoreDamage)
                {
                    return false;
                }
                if (checkRole.rwStealth)
                {
                    return false;
                }
            }

            return true;
        }


        protected Game_Role _selectTarget;
        protected Game_Role _lockTarget;
        protected Vector3 _lockPos = Vector3.zero;
        [SerializeField]
        protected AI_State _curState;
        /// <summary>
        /// Registered states keyed by type. Both changeState overloads and startState only switch
        /// to types found here; any other type is logged and the current state stays.
        /// </summary>
        protected Dictionary<AI_State_Type, AI_State> _roleStateDic = new Dictionary<AI_State_Type, AI_State>();
        public Action<AI_State_Type> onChangeStateCB;


        /// <summary>
        /// Destroys every registered state object and empties the dictionary, so later state
        /// changes find nothing to switch to.
        /// </summary>
        public void clearState()
        {
            foreach (var state in _roleStateDic)
            {
                GameObject.Destroy(state.Value);
            }
            _roleStateDic.Clear();
        }
        /// <summary>
        /// Reports NoInit until a state has been entered, because _curState is null before then.
        /// </summary>
        public AI_State_Type _curStateType
        {
            get
            {
                if (_curState == null)
                {
                    return AI_State_Type.NoInit;
                }
                return _curState._StateType;
            }
        }


        public void init(Game_Role role)
        {
            _role = role;
            onInit();
        }
        /// <summary>
        /// Runs the subclass cleanup first, then cancels any pending delayed coroutine start from
        /// changeAi so it cannot fire afterwards, and finally exits the active state.
        /// </summary>
        public void OnDestroy()
        {
            onDel();
            if (_tweenChange != null)
            {
                _tweenChange.Kill(false);
            }
            if (_curState != null)
            {
                _curState.Exit();
            }
        }
        public virtual void exInit(params object[] data)
        {
        }

        public abstract void to(bool bActive = false);




        /// <summary>
        /// Default lock length in seconds. rwLockTarget copies it into _lockTargetTimeOut, which
        /// Update counts down.
        /// </summary>
        protected float _lockTargetDuration = 5;
        protected float _lockTargetTimeOut;
        public Game_Role rwTarget
        {
            // A living lock target wins. A stealthed normal target reads as null, but the field
            // itself is not cleared, so it returns once stealth ends.
            get
            {
                if (_lockTarget != null && _lockTarget.rIsAlive)
                {
                    return _lockTarget;
                }
                if (_target != null && _target.rwStealth)
                {
                    return null;
                }
                return _target;
            }
            // An invalid value is ignored and the previous target is kept, unlike _target's own
            // setter, which clears the field.
            set
            {
                if (!defCheckCondition(value))
                {
                    return;
                }
                _target = value;
            }
        }
        public Game_Role rwSelectTarget
        {
            get
            {
                return _selectTarget;
            }
            // An invalid value becomes null, and onLockTarget is still called, including with
            // null.
            set
            {
                _selectTarget = value;
                if (!defCheckCondition(value))
                {
                    _selectTarget = null;
                }
                onLockTarget(_selectTarget);
            }
        }
        /// <summary>
        /// 锁定目标AI
        /// </summary>
        public Game_Role rwLockTarget
        {
            get
            {
                return _lockTarget;
            }
            // An invalid value leaves the lock empty and returns without touching the timer. A
            // valid one restarts the countdown from rwLockTargetDuration and notifies
            // onLockTarget. With the default of 5, the lock lasts about 5 seconds of game time.
            set
            {
                _lockTarget = value;
                if (!defCheckCondition(value))
                {
                    _lockTarget = null;
                }
                if (_lockTarget == null)
                {
                    return;
                }

                _lockTargetTimeOut = rwLockTargetDuration;
                onLockTarget(_lockTarget);
            }
        }

        public float rwLockTargetDuration
        {
            get
            {
                return _lockTargetDuration;
            }
            set
            {
                _lockTargetDuration = value;
            }
        }

        public float rwLockTargetTimeLeft
        {
            get
            {
                return _lockTargetTimeOut;
            }
            set
            {
                _lockTargetTimeOut = 0;
            }
        }

        public virtual void SkillUse(Game_RoleSkill castSkill)
        {
        }

        /// <summary>
        /// 锁定位置AI
        /// </summary>
        public Vector3 rwLockPos
        {
            get
            {
                return _lockPos;
            }
            set
            {
                _lockPos = value;
            }
        }
        /// <summary>
        /// Drops a dead lock target at once. Otherwise it subtracts Glb.rGameDTime while time
        /// remains. The lock is cleared on the first Update after the countdown reaches zero or
        /// below, not on the frame it crosses.
        /// </summary>
        protected void Update()
        {
            if (_lockTarget == null)
            {
                return;
            }
            if (!_lockTarget.rIsAlive)
            {
                _lockTarget = null;
                return;
            }
            if (_lockTargetTimeOut > 0)
            {
                _lockTargetTimeOut -= Glb.rGameDTime;
            }
            else
            {
                _lockTarget = null;
            }
        }



        protected virtual void onInit()
        {
        }
        protected virtual void onDel()
        {
        }
        public virtual void freePosLock()
        {
        }
        public virtual void onNotify(Game_Role target, Game_Role sender)
        {
        }
        /// <summary>
        /// Snaps the role onto the terrain. Roles whose _flyHeight.x exceeds 0.1 are lifted by that
        /// amount; for example, a height of 2 places them 2 units above the terrain point.
        /// </summary>
        public void fixPosOnMapMoveIn()
        {
            if (_role.rMisc._flyHeight.x > 0.1f)
            {
                Vector3 pos = _role.rTrans.position.fitOnTerrain();
                pos.y += _role.rMisc._flyHeight.x;
                _role.rTrans.position = pos;
                return;
            }
            _role.rTrans.position = _role.rTrans.position.fitOnTerrain();
        }

        /// <summary>
        /// Pending delayed start scheduled by changeAi. It is killed when replaced and in
        /// OnDestroy.
        /// </summary>
        Tweener _tweenChange;
        /// <summary>
        /// Stops the current coroutine, cancels any pending start, and schedules coAiNext to start
        /// 0.01 seconds later. The start only happens if the role still exists, this component has
        /// not been destroyed and it is enabled at that moment. _coAi is reassigned only when the
        /// coroutine actually starts. Passing null just clears _coAi.
        /// </summary>
        public void changeAi(IEnumerator coAiNext)
        {
            if (_coAi != null)
            {
                if (_role == null || this == null)
                {
                    return;
                }
                StopCoroutine(_coAi);
            }
            if (_role == null || this == null)
            {
                return;
            }
            if (_tweenChange != null)
            {
                _tweenChange.Kill(false);
            }
            if (coAiNext != null)
            {
                _tweenChange = CommonCode.Ex.delayCall(0.01F, () =>
                {
                    if (_role == null || this == null)
                    {
                        return;
                    }
                    if (!enabled)
                    {
                        return;
                    }
                    StartCoroutine(_coAi = coAiNext);
                });
            }
            else
            {
                _coAi = null;
            }
        }

        /// <summary>
        /// Does nothing while the GameObject is inactive. Unlike changeState, it works without a
        /// current state, so it is the call that can enter the first state. The state is entered
        /// with this component as its data.
        /// </summary>
        public void startState(AI_State_Type _newType)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            if (_roleStateDic.TryGetValue(_newType, out AI_State curState))
            {
                if (_curState != null)
                {
                    _curState.Exit();
                }
                _curState = curState;
                _curState.Enter(this);
            }
            if (curState == null)
            {
                CommonCode.Ex.log($"{this._role.rGameName} 没有对应的AI状态：{_newType}", Color.red);
            }
        }

        protected System.Collections.IEnumerator _coAi;
        /// <summary>
        /// Requires a live role, an enabled component and an existing current state.
        /// onChangeStateCB fires only when the type differs, yet startState still exits and
        /// re-enters when the type is the same.
        /// </summary>
        public void changeState(AI_State_Type _newType)
        {
            if (_role == null || this == null)
            {
                return;
            }
            if (!this.enabled)
            {
                return;
            }
            if (_curState == null)
            {
                return;
            }
            if (_curState._StateType != _newType)
            {
                onChangeStateCB?.Invoke(_newType);
            }
            startState(_newType);
        }
        /// <summary>
        /// Enters the state with an AI_Data_Move carrying the position and flags. This path does
        /// not invoke onChangeStateCB and skips startState's active-object check.
        /// </summary>
        public void changeState(AI_State_Type _newType, Vector3 pos, bool needRetarget = false, bool endStay = false)
        {
            if (_role == null || this == null)
            {
                return;
            }
            if (!this.enabled)
            {
                return;
            }
            if (_curState == null)
            {
                return;
            }
            if (_roleStateDic.TryGetValue(_newType, out AI_State curState))
            {
                if (_curState != null)
                {
                    _curState.Exit();
                }
                _curState = curState;
                _curState.Enter(new AI_Data_Move()
                {
                    _roleAi = this,
                    _pos = pos,
                    _needRetarget = needRetarget,
                    _endStay = endStay,
                });
            }
            if (curState == null)
            {
                CommonCode.Ex.log($"{this._role.rGameName} 没有对应的AI状态：{_newType}", Color.red);
            }
        }


        public virtual void move(Vector3 targetPos, bool isLockPos = false)
        {
        }
        protected virtual void onLockTarget(Game_Role target)
        {
        }
        public virtual void reTarget(Game_RoleSkill skill = null)
        {
        }

        /// <summary>
        /// 获取距离该目标所有技能距离中最近的伤害距离
        /// </summary>
        /// <param name="target"></param>
        /// <returns>正数，当前位置需要靠近这个距离才能使用技能，不然则是有多余的距离，负数表示所有技能距离均达不到</returns>
        public virtual float getAtkDisToTarget(Game_Role target)
        {
            // The base class always returns 100, which is positive, so glbSearchTarget_byPath's
            // negative-distance branch only triggers when a subclass overrides this.
            return 100;
        }

        /// <summary>
        /// 第一优先，当前锁定的敌人
        /// 第二优先，距离最近的敌人
        /// </summary>
        /// <returns></returns>
        public virtual Game_Role glbSearchTarget(bool searchEnemy = true)
        {
            // A living lock target bypasses the search entirely.
            if (_lockTarget != null && _lockTarget.rIsAlive)
            {
                return _lockTarget;
            }

            HashSet<Game_Role> _iterator = null;
            if (searchEnemy)
            {
                // Team set chosen by layer: a team_0 owner searches rTeam_1 for enemies and
                // rTeam_0 for allies, and the reverse for any other layer.
                _iterator = _role.gameObject.layer == eLayer.team_0.toInt() ? GameRolesManager.rTeam_1 : GameRolesManager.rTeam_0;
            }
            else
            {
                _iterator = _role.gameObject.layer == eLayer.team_0.toInt() ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;
            }

            Vector3 selfPos = _role.rTrans.position;
            float maxDis = _role.getFData(false).getProp(eRolePropType.aiDis, _role);
            // An aiDis below 1 means effectively unlimited range (10000).
            if (maxDis < 1)
            {
                maxDis = 10000;
            }

            Game_Role target = null;
            float minDis = 100000000;
            foreach (var n in _iterator)
            {
                if (n == null || !n.rIsAlive || n.rwStealth)
                {
                    continue;
                }
                if (!defCheckCondition(n))
                {
                    continue;
                }
                // The height difference is ignored, and squared distances are compared against
                // maxDis squared. For example, with aiDis 8 any candidate whose squared horizontal
                // distance exceeds 64 is skipped. The result is null if nothing qualifies.
                Vector3 disV = n.rTrans.position - selfPos;
                disV.y = 0;
                var dis = disV.sqrMagnitude;
                if (dis > maxDis * maxDis)
                {
                    continue;
                }
                if (dis < minDis)
                {
                    target = n;
                    minDis = dis;
                }
            }



            return target;
        }

        protected Game_Role glbSearchTarget_byPath(bool searchEnemy = true)
        {
            if (_lockTarget != null && _lockTarget.rIsAlive)
            {
                return _lockTarget;
            }

            // A missing or dead owner yields null, but only after the lock target check, so a
            // living lock target is still returned.
            if (_role == null || !_role.rIsAlive)
            {
                return null;
            }

            HashSet<Game_Role> _iterator = null;
            if (searchEnemy)
            {
                _iterator = _role.gameObject.layer == eLayer.team_0.toInt() ? GameRolesManager.rTeam_1 : GameRolesManager.rTeam_0;
            }
            else
            {
                _iterator = _role.gameObject.layer == eLayer.team_0.toInt() ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;
            }

            Vector3 selfPos = _role.rTrans.position;
            Game_TileMap_Grid selfGrid = Game_TileMap.getStandGrid(_role.rTrans.position);


            Game_Role target = null;
            Game_Role targetAll = null;
            int minStepTemp = 10000;
            float minDis = 100000000;
            foreach (var n in _iterator)
            {
                if (n == null || !n.rIsAlive || n.rwStealth)
                {
                    continue;
                }

                if (!defCheckCondition(n))
                {
                    continue;
                }

                Vector3 targetPos = n.rTrans.position;
                // Candidates for which getAtkDisToTarget is negative compete by full 3D squared
                // distance. The nearest of them wins over any path-based pick.
                if (getAtkDisToTarget(n) < 0)
                {
                    var dis = (targetPos - selfPos).sqrMagnitude;
                    if (dis < minDis)
                    {
                        target = n;
                        minDis = dis;
                        continue;
                    }
                }

                // Path search runs only while no negative-distance candidate has been found. The
                // candidate with the fewest path nodes is kept, and empty paths are ignored.
                if (target == null)
                {
                    Game_TileMap_Grid nGrid = Game_TileMap.getStandGrid(n.rTrans.position);

                    // Fills the shared _tempPath buffer, using Game_TileMap_Grid.isBlocked to
                    // decide which grids are blocked.
                    Ai_Generic.findPath(selfGrid, nGrid, ref _tempPath, Game_TileMap_Grid.isBlocked, 1024);
                    if (_tempPath.Count <= 0)
                    {
                    }
                    else if (_tempPath.Count < minStepTemp)
                    {
                        targetAll = n;
                        minStepTemp = _tempPath.Count;
                    }
                }
            }

            if (target != null)
            {
                return target;
            }

            return targetAll;
        }


        public virtual Game_RoleSkill isTargetOutAtkRange(Game_Role target, bool skipCd = false)
        {
            return null;
        }
        /// <summary>
        /// Keeps the current target when the search finds nothing.
        /// </summary>
        public virtual void searchTarget_closest()
        {
            var target = glbSearchTarget();
            if (target != null)
            {
                _target = target;
            }
        }



        protected virtual void notityAlly(Game_Role target, float radius = 9)
        {
        }




        /// <summary>
        /// Scratch path buffer reused by every glbSearchTarget_byPath call; its contents are
        /// overwritten on each findPath.
        /// </summary>
        RecycleLinkedList<Ai_Node> _tempPath = new RecycleLinkedList<Ai_Node>();
        public virtual void clearCache()
        {
        }
        public float lastFightTime;
        public float _fightStayTime = 1.1f;

        /// <summary>
        /// Stamps the current time plus exTime, so a positive exTime pushes the recorded fight time
        /// into the future.
        /// </summary>
        public void resetFightTime(float exTime = 0)
        {
            lastFightTime = Time.time + exTime;
        }

        /// <summary>
        /// The base implementation always reports out-of-fight, without reading lastFightTime or
        /// _fightStayTime.
        /// </summary>
        public virtual bool rIsOutFight {get { return true; } }
    }
}
