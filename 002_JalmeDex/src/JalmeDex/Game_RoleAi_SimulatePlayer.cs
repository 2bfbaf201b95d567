/*
 * Drives a computer-controlled role that acts like a player. A brain instance is created from a
 * prefab chosen by the AI type, and each frame its exce() result tells one coroutine loop which
 * action coroutine to start. On init, the role's cast skills are sorted into attack, defense and
 * movement lists by matching words against each skill's allowed rune types; the skill coroutines
 * later walk these lists. The action coroutines (walking a path, fleeing, returning to walkable
 * terrain, casting) share _currentAction with the loop. Each one resets it to none when it
 * finishes so the loop will accept a new decision, and the loop will not replace go or escape
 * until a short freeze has run out.
 */
using System;
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// AI 模拟玩家
    /// </summary>
    public class Game_RoleAi_SimulatePlayer : IGame_RoleAi
    {
        /// <summary>
        /// Read-only view of the serialized _aiType; change it through SetAIType so the brain
        /// instance is rebuilt for the new type.
        /// </summary>
        public SimulateAIType aiType => _aiType;

        #region Pb
        [SerializeField]
        private float _hpReduceInv;
        //阶段耗时
        [SerializeField]
        private float _stateTime;
        //单次点击技能id持续时间
        [SerializeField]
        private float _pressSkillTime;
        //按住技能id持续时间
        [SerializeField]
        private float _holdSkillTime;
        [SerializeField]
        private float _searchNextPosCD;
        [SerializeField]
        private Vector2[] _restoreRateList;
        /// <summary>
        /// Interval in seconds passed to the "coMoveSkill" lock in coMoveSkills, which throttles
        /// how often movement skills are tried; it defaults to 3.
        /// </summary>
        [SerializeField]
        private float _moveSkillInv = 3;
        [SerializeField]
        private SimulateAIType _aiType;
        /// <summary>
        /// Besides serving the Attack type, this reference is the fallback SetAIType uses when the
        /// prefab for the chosen type is null or not loaded.
        /// </summary>
        [SerializeField]
        //脑子对象 由aitype决定
        private RefGameObject _DTPfb;
        [SerializeField]
        //防守者的脑子
        private RefGameObject _defenseDTPfb;
        [SerializeField]
        //逃跑者的脑子
        private RefGameObject _escapeDTPfb;
        #endregion

        /// <summary>
        /// Handle of the running coBrain coroutine, kept so to() can stop it before starting
        /// another or when deactivating.
        /// </summary>
        private IEnumerator _main;
        /// <summary>
        /// Instance created under the role's transform from one of the three prefabs; coBrain
        /// compares its exce() result with _currentAction every frame.
        /// </summary>
        private DT _DT;
        /// <summary>
        /// Cached from Game_Level in onInit; the follow action passes it to coGo as the destination
        /// instead of _target.
        /// </summary>
        private Game_Role _player;
        /// <summary>
        /// Shared by coBrain and the action coroutines: the loop does nothing while a new decision
        /// equals it, each action sets it back to none to unlock the next decision, and backTerrain
        /// also makes the loop wait.
        /// </summary>
        private eAIActionType _currentAction;
        // 技能列表存储
        private List<Game_RoleSkill> _attackSkillList = new List<Game_RoleSkill>(3);
        private List<Game_RoleSkill> _defenseSkillList = new List<Game_RoleSkill>(3);
        private List<Game_RoleSkill> _assistSKillList = new List<Game_RoleSkill>(3);
        private List<Game_RoleSkill> _moveSKillList = new List<Game_RoleSkill>(2);

        /// <summary>
        /// Space-separated words passed to hasMatchWords against each skill's rRuneTypeAllowed in
        /// InitSkillList.
        /// </summary>
        private static readonly string _attackSkillRuneType = "hurt control buff_curse";
        private static readonly string _defenseSkillRuneType = "buff_bless";
        /// <summary>
        /// Movement words are tested separately from the attack and defense words, so one skill can
        /// land in the move list and also in the attack or defense list.
        /// </summary>
        private static readonly string _moveSkillRuneType = "move cast_inst";
        //主动技能的冷却时间
        private float _lastActiveSkillTime = -100000;

        //选择不同的模式，会影响行为
        public void SetAIType(SimulateAIType newAiType)
        {
            //值不变不需要切换脑子，避免霸体
            if (_aiType == newAiType)
            {
                // An unchanged type keeps the existing brain instance, so no new brain is created
                // and initialised.
                return;
            }

            _aiType = newAiType;
            // Before the role exists only the field changes; onInit later creates the brain for
            // the stored type.
            if (_role != null)
            {
                if (_DT != null)
                {
                    // The old brain's GameObject is destroyed before the replacement is created,
                    // so the field only ever refers to the newest instance.
                    UnityEngine.Object.Destroy(_DT.gameObject);
                }

                var dtRef = GetDT(_aiType);
                // Falls back to the Attack brain prefab when the selected reference or its loaded
                // asset is null.
                if (dtRef == null || dtRef.loaded == null)
                {
                    dtRef = _DTPfb;
                }

                _DT = UnityEngine.Object.Instantiate(dtRef.loaded, _role.rTrans).GetComponent<DT>();
                _DT.transform.localPosition = Vector3.zero;
                // The brain is positioned at the role's origin and initialised with this
                // component.
                _DT.init(this);
            }
        }

        /// <summary>
        /// Factory that takes the GameObject at msg index 0, with null as the default; it returns
        /// null when none is given, otherwise it adds a new component of this type to that object
        /// and returns it.
        /// </summary>
        private static IProduct create(object[] msg)
        {
            var go = msg.getVal(0, (GameObject)null);
            if (go == null)
            {
                return null;
            }
            var com = go.AddComponent<Game_RoleAi_SimulatePlayer>();
            return com;
        }

        /// <summary>
        /// Attack maps to _DTPfb and Defense to _defenseDTPfb; every other value, Escape included,
        /// maps to _escapeDTPfb.
        /// </summary>
        private RefGameObject GetDT(SimulateAIType aiType)
        {
            switch (aiType)
            {
                case SimulateAIType.Attack:
                    return _DTPfb;
                case SimulateAIType.Defense:
                    return _defenseDTPfb;
                default:
                    return _escapeDTPfb;
            }
        }

        protected override void onInit()
        {
            base.onInit();
            // When the role has no runtime skills, this returns before the skill lists are built,
            // the brain is created or _player is cached.
            if (_role.rRtSkills == null)
            {
                return;
            }

            // 初始化技能列表
            InitSkillList();

            // A brain already created by SetAIType is kept; otherwise one is created from the
            // prefab for the current type.
            if (_DT == null)
            {
                var dtRef = GetDT(_aiType);
                _DT = UnityEngine.Object.Instantiate(dtRef.loaded, _role.rTrans).GetComponent<DT>();
                _DT.transform.localPosition = Vector3.zero;
                _DT.init(this);
            }

            _player = Game_Level.rwInst.rPlayer;
        }

        /// <summary>
        /// 初始化技能列表，根据技能类型和特征分类
        /// </summary>
        private void InitSkillList()
        {
            // 主攻击技能加入攻击技能列表
            _attackSkillList.Add(_role.rMainAttckSkill);

            // 遍历角色的所有副技能
            var avaliableSkills = _role.rRtSkills;
            foreach (var skill in avaliableSkills)
            {
                // Only cast-type skills are sorted. Null entries and the main attack skill, which
                // is already first in the attack list, are skipped so nothing is added twice.
                if (skill == null || skill.rSkillType != eRoleSkillType.cast ||
                    skill == _role.rMainAttckSkill)
                    continue;
                // Example: a skill whose allowed rune types match both "move" and "hurt" goes into
                // the move list here and into the attack list just below.
                if (skill.rRuneTypeAllowed.hasMatchWords(_moveSkillRuneType))
                {
                    _moveSKillList.Add(skill);
                }

                // 检查技能是否属于攻击类型（伤害/控制类技能）
                if (skill.rRuneTypeAllowed.hasMatchWords(_attackSkillRuneType))
                {
                    _attackSkillList.Add(skill);
                }
                // 检查技能是否属于防守类型（增益类技能）
                else if (skill.rRuneTypeAllowed.hasMatchWords(_defenseSkillRuneType))
                {
                    // A skill reaches the defense list only when none of the attack words matched,
                    // so a skill matching both "hurt" and "buff_bless" counts as attack only.
                    _defenseSkillList.Add(skill);
                }
            }
        }

        public override void to(bool bActive)
        {
            // Toggles this MonoBehaviour together with the brain loop.
            enabled = bActive;
            if (bActive)
            {
                // Any earlier loop is stopped first, so only one coBrain runs at a time and it
                // starts again from the none action.
                if (_main != null) StopCoroutine(_main);
                StartCoroutine(_main = coBrain());
            }
            else
            {
                // changeAi, the same method coBrain uses to start each action coroutine, receives
                // null here before the loop itself is stopped.
                changeAi(null);
                if (_main != null)
                {
                    StopCoroutine(_main);
                    _main = null;
                }
                //当前的流程全部抛弃
            }
        }

        private IEnumerator coBrain()
        {
            _currentAction = eAIActionType.none;
            // Seconds for which a running go or escape action is protected from being replaced; it
            // is set to 0.5 when either one starts and counted down with Glb.rGameDTime.
            float freezeTime = 0;
            while (true)
            {
                //角色死亡后不思考
                if (_role == null || !_role.rIsAlive || !_role.canAction(false) || _currentAction == eAIActionType.backTerrain)
                {
                    // While the role is missing, dead, unable to act or returning to terrain, the
                    // loop only waits a frame. backTerrain is cleared by coBackTerrain itself when
                    // it finishes.
                    yield return null;
                    continue;
                }

                // If the terrain-fitted position is not movable, coBackTerrain starts. The
                // continue without a yield is safe because the next pass sees backTerrain and
                // yields.
                if (!_role.rTrans.position.fitOnTerrain().checkPosCanMove())
                {
                    _currentAction = eAIActionType.backTerrain;
                    changeAi(coBackTerrain());
                    continue;
                }

                // Every 6 seconds of Time.time, active-icon skills in slots 1 to 6 that are not
                // yet active are switched on. The initial -100000 makes the very first frame
                // qualify.
                if (_role != null && _lastActiveSkillTime + 6f < Time.time)
                {
                    //进入ai战斗模式，先放主动技
                    _lastActiveSkillTime = Time.time;
                    var skills = _role.rRtSkills;
                    for (int i = 0; i < 6; i++)
                    {
                        // getVal is asked for indices i + 1 with a null default, so slots 1 to 6
                        // are checked and slot 0 is not.
                        var rs = skills.getVal(i + 1, (Game_RoleSkill)null);
                        if (rs != null && rs.rSkillIconType == eSkillIconType.active && !rs.isActived())
                        {
                            rs.use(true, "AIMode");
                        }
                    }
                }
                // The brain's result is compared with the current action; an unchanged decision
                // only waits a frame and leaves the running action coroutine untouched.
                var action = _DT.exce();
                if (action == _currentAction)
                {
                    yield return null;
                    continue;
                }

                // Example: go starts with freezeTime 0.5; if Glb.rGameDTime is 1/60, about 30
                // frames pass before a different decision can replace it.
                if (_currentAction == eAIActionType.go || _currentAction == eAIActionType.escape)
                {
                    if (freezeTime > 0)
                    {
                        freezeTime -= Glb.rGameDTime;
                        yield return null;
                        continue;
                    }
                }
                // The new action is recorded before its coroutine is started, so that coroutine
                // can reset it to none when it finishes.
                _currentAction = action;
                switch (action)
                {
                    // attackBase uses only the role's base skill; attackSkill walks the whole
                    // attack list.
                    case eAIActionType.attackBase:
                        changeAi(coAttackSkill(true));
                        yield return null;
                        break;
                    case eAIActionType.attackSkill:
                        changeAi(coAttackSkill());
                        yield return null;
                        break;
                    // defense and assist only record the action and start no coroutine, so
                    // _currentAction keeps that value until the brain returns a different one.
                    case eAIActionType.defense:
                        break;
                    case eAIActionType.assist:
                        break;
                    case eAIActionType.go:
                        changeAi(coGo());
                        freezeTime = 0.5f;
                        break;
                    case eAIActionType.escape:
                        changeAi(coEscape());
                        freezeTime = 0.5f;
                        break;
                    // follow reuses coGo with _player as the destination instead of _target.
                    case eAIActionType.follow:
                        changeAi(coGo(_player));
                        yield return null;
                        break;
                    default:
                        break;
                }
            }
        }

        public override void searchTarget_closest()
        {
            // The search result replaces _target even when it is null.
            var searchedTarget = glbSearchTarget(true);
            _target = searchedTarget;
        }

        public override void onNotify(Game_Role target, Game_Role sender)
        {
            // An existing target is kept; the notified target is taken only when none is set, and
            // sender is not used.
            if (_target != null)
            {
                return;
            }
            _target = target;
        }

        private IEnumerator coGo(Game_Role role = null)
        {
            // A Defense AI ends here, before any movement skill or pathfinding.
            if (aiType == SimulateAIType.Defense) yield break;

            // Movement skills are tried first, subject to their throttle, before the path is
            // searched.
            yield return coMoveSkills();
            Game_Role target = role != null ? role : _target;

            if (_role != null && _role.rIsAlive && target != null && target.rIsAlive)
            {
                Vector3 targetPos = target.rTrans.position;
                Game_TileMap_Grid currentGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                Game_TileMap_Grid targetGrid = Game_TileMap.getStandGrid(targetPos);
                // Roles with passObjBlock search with isBlocked and all others with
                // isBlocked_withObj, passing 512 as the last argument.
                RecycleLinkedList<Ai_Node> path = _role.getFData(false).getPropBool(eRolePropType.passObjBlock)
                    ? Ai_Generic.findPath(currentGrid, targetGrid, Game_TileMap_Grid.isBlocked, 512)
                    : Ai_Generic.findPath(currentGrid, targetGrid, Game_TileMap_Grid.isBlocked_withObj, 512);

                // 如果没有找到有效路径，则忽略物件阻挡再寻一次，否则直接待机
                if (path == null || path.Count == 0)
                {
                    // The retry uses isBlocked and passes 1024, so grids blocked only by objects
                    // no longer stop the search.
                    path = Ai_Generic.findPath(currentGrid, targetGrid, Game_TileMap_Grid.isBlocked, 1024);
                    if (path == null || path.Count == 0)
                    {
                        // With no path even then, the animation is changed, the role faces its
                        // target for 0.1 s, and the action ends.
                        _role.changeAni("");
                        yield return coIdle(0.1f);
                        _currentAction = eAIActionType.none;
                        yield break;
                    }
                }

                // The first path node is the first waypoint; the loop below ends once every
                // waypoint has been removed.
                Game_TileMap_Grid nextGrid = path.First.Value as Game_TileMap_Grid;
                while (nextGrid != null)
                {
                    // While the role cannot act, this keeps waiting only if go is still the
                    // current action; once the loop has moved on, this coroutine quits.
                    if (!_role.canAction(false))
                    {
                        if (_currentAction != eAIActionType.go)
                        {
                            yield break;
                        }
                        yield return null;
                        continue;
                    }

                    // For the final grid it aims at the target's position captured before the
                    // search rather than at the grid centre, so a target that moves later is not
                    // followed during this run.
                    Vector3 toNextGrid = nextGrid == targetGrid ? (targetPos - _role.rTrans.position) : (nextGrid.rCenterPos - _role.rTrans.position);
                    toNextGrid.y = 0;
                    Vector3 nextDir = toNextGrid.normalized;
                    _role.rwDir = nextDir;

                    // Example: a move speed of 4 and rGameDTime of 0.02 give a step of 0.08, so a
                    // waypoint closer than 0.08 counts as reached and is removed from the path.
                    float moveStep = _role.getMoveSpd(true) * Glb.rGameDTime;
                    if (toNextGrid.sqrMagnitude > moveStep * moveStep)
                    {
                        Vector3 nextPos = _role.rTrans.position + nextDir * moveStep;

                        // Probes the grid at the position the role would reach this frame.
                        var trialNextGrid = Game_TileMap.getStandGrid(nextPos);
                        Game_Role blockRole = trialNextGrid?.rwObj as Game_Role;
                        // When the probed grid is missing or holds Const._objEmpty or
                        // Const._objTemp, the walk ends if that grid is the next waypoint itself
                        // or if the next waypoint holds any object.
                        if (trialNextGrid == null || trialNextGrid.rwObj == Const._objEmpty || trialNextGrid.rwObj == Const._objTemp)
                        {
                            if (nextGrid == trialNextGrid)
                            {
                                _role.changeAni("");
                                yield return coIdle(0.1f);
                                _currentAction = eAIActionType.none;
                                yield break;
                            }
                            else if (nextGrid.rwObj != null)
                            {
                                _role.changeAni("");
                                yield return coIdle(0.1f);   
                                _currentAction = eAIActionType.none;
                                yield break;
                            }
                        }
                        else if (!_role.getFData(false).getPropBool(eRolePropType.passObjBlock) && 
                            blockRole != null && blockRole != _role && blockRole.gameObject.layer != _role.gameObject.layer)
                        {
                            // A role without passObjBlock stops at once when the step would enter
                            // a grid held by another role on a different layer; the animation is
                            // not changed here.
                            _currentAction = eAIActionType.none;
                            yield break;
                        }

                        // The position is written directly after fitting its height to the
                        // terrain, and the move animation is played.
                        nextPos = nextPos.fitOnTerrain();
                        _role.rTrans.position = nextPos;
                        _role.changeAni(_role.getBaseAni(eAniTypeBase.move));
                    }
                    else
                    {
                        // Reaching a waypoint removes it and continues without yielding, so
                        // several close waypoints can be used up in one frame.
                        path.RemoveFirst();
                        nextGrid = path.Count > 0 ? (path.First.Value as Game_TileMap_Grid) : null;
                        continue;
                    }

                    yield return null;
                }

                _role.changeAni("");
                yield return coIdle(0.1f);
            }
            // Also reached when the role or target was missing or dead at the start, which leaves
            // the role standing where it is.
            _currentAction = eAIActionType.none;
        }

        // 停顿时面向目标
        private IEnumerator coIdle(float time, bool faceTarget = true)
        {
            if (faceTarget)
            {
                // Counts down in game time while turning the role toward _target each frame, and
                // ends early when the target is missing or dead.
                while (time > 0)
                {
                    if (_target == null || !_target.rIsAlive)
                    {
                        break;
                    }
                    Vector3 toTarget = _target.rTrans.position - _role.rTrans.position;
                    toTarget.y = 0;
                    _role.rwDir = toTarget.normalized;
                    time -= Glb.rGameDTime;
                    yield return null;
                }
            }
            else
            {
                // Without facing, the wait uses WaitForSeconds instead of the game delta.
                yield return new WaitForSeconds(time);
            }
        }

        private IEnumerator coEscape()
        {
            // Only an Escape AI clears rwTarget before fleeing.
            if (aiType == SimulateAIType.Escape)
            {
                rwTarget = null;
            }

            yield return coMoveSkills();
            // A new target search runs every 0.25 s while fleeing.
            float reSearchCd = 0.25f;
            // The destination is chosen once and chosen again only when the next step would land
            // on a missing or blocked grid.
            Vector3 nextPos = getNextEscapePos();

            while (true)
            {
                if (!_role.canAction(false))
                {
                    if (_currentAction != eAIActionType.escape)
                    {
                        yield break;
                    }
                    yield return null;
                    continue;
                }

                // Fleeing ends when the target is missing, dead or stealthed.
                if (_target == null || !_target.rIsAlive || _target.rwStealth)
                {
                    _role.changeAni("");
                    _currentAction = eAIActionType.none;
                    yield break;
                }
                if (reSearchCd > 0)
                {
                    reSearchCd -= Glb.rGameDTime;
                }
                else
                {
                    reSearchCd = 0.25f;
                    // When the search returns a different target, that target is adopted and the
                    // flee ends.
                    var searchedTarget = glbSearchTarget(true);
                    //重新选择了目标 此时认为逃跑终止，不需要继续了 
                    if (searchedTarget != _target)
                    {
                        _target = searchedTarget;
                        break;
                    }
                }

                float moveStep = _role.getMoveSpd(true) * Glb.rGameDTime;
                Vector3 toNextPos = nextPos - _role.rTrans.position;
                toNextPos.y = 0;
                _role.rwDir = toNextPos.normalized;

                if (toNextPos.sqrMagnitude > moveStep * moveStep)
                {
                    Vector3 moveEndPos = _role.rTrans.position + _role.rwDir * moveStep;
                    moveEndPos = moveEndPos.fitOnTerrain();
                    Game_TileMap_Grid nextGrid = Game_TileMap.getStandGrid(moveEndPos);
                    if (nextGrid == null || nextGrid.isBlocked())
                    {
                        nextPos = getNextEscapePos();
                        yield return null;
                        continue;
                    }
                    _role.rTrans.position = moveEndPos;//leverUpdate在帧尾部计算，距离太短先改变位置，避免抖动
                    // Unlike coGo, the role's grid is refreshed with updateGrid after each step.
                    _role.updateGrid();
                    _role.changeAni(_role.getBaseAni(eAniTypeBase.move));
                }
                else
                {
                    // When the destination is within one step, fleeing ends and the action is
                    // reset.
                    _role.changeAni("");
                    coIdle(0.1f);
                    _currentAction = eAIActionType.none;
                    break;
                }
                yield return null;
            }

            _currentAction = eAIActionType.none;
        }

        protected Vector3 getNextEscapePos()
        {
            // Returns the current position when there is no target, so coEscape treats it as
            // reached at once.
            Vector3 startPos = _role.rTrans.position;
            if (_target == null)
            {
                return startPos;
            }

            Vector3 failPos = startPos;
            Vector3 targetPos = _target.rTrans.position;
            // fleeDir points from the target toward this role; if both stand at the same point,
            // Normalize leaves a zero vector and the first pass searches around the role itself.
            Vector3 fleeDir = startPos - targetPos;
            fleeDir.Normalize();

            // 随机初始角度
            float baseAngle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            //每次旋转的弧度
            float deltaAngle = Mathf.PI / 30f;

            // First pass: 60 angles, each pi/30 apart so they cover a full circle from a random
            // start, each at a random radius of 6 to 10 around a point 6 units along fleeDir.
            // Example: role at the origin and target at (-1,0,0) give the centre (6,0,0), and
            // angle 0 with radius 8 tests (14,0,0).
            for (int i = 0; i < 60; i++)
            {
                float angle = (baseAngle + deltaAngle * i) % (Mathf.PI * 2f);
                float distance = UnityEngine.Random.Range(6f, 10f);
                float x = Mathf.Cos(angle) * distance;
                float z = Mathf.Sin(angle) * distance;

                Vector3 finalTrialPos = startPos + fleeDir * 6f + new Vector3(x, 0, z);

                var grid = Game_TileMap.getStandGrid(finalTrialPos);
                // A candidate is accepted only on a grid that belongs to a visible map and is not
                // blocked; its height is then fitted to the terrain.
                if (grid != null && grid.rMap != null && grid.rMap.rIsVisible && !grid.isBlocked())
                {
                    finalTrialPos = finalTrialPos.fitOnTerrain();
                    return finalTrialPos;
                }
            }
            //第一个没找到，找后面的
            for (int i = 0; i < 60; i++)
            {
                // The second pass repeats the same ring around the role itself, without the 6-unit
                // offset away from the target.
                float angle = (baseAngle + deltaAngle * i) % (Mathf.PI * 2f);
                float distance = UnityEngine.Random.Range(6f, 10f);
                float x = Mathf.Cos(angle) * distance;
                float z = Mathf.Sin(angle) * distance;

                Vector3 trialPos = startPos + new Vector3(x, 0, z);

                var grid = Game_TileMap.getStandGrid(trialPos);
                if (grid != null && grid.rMap != null && grid.rMap.rIsVisible && !grid.isBlocked())
                {
                    trialPos = trialPos.fitOnTerrain();
                    return trialPos;
                }
            }
            // If both passes fail, the current position is returned, so coEscape finds it reached
            // and ends.
            return failPos;
        }

        private IEnumerator coBackTerrain()
        {
            // Waits one frame before looking at the current grid.
            yield return null;
            Vector3 targetPos = Vector3.zero;
            Game_TileMap map = null;

            //如果我在无效地块或被阻挡的地块 返回有效地块
            var currentGrid = Game_TileMap.getStandGrid(_role.rTrans.position.fitOnTerrain());
            // When off every grid or on an invisible map, the role heads for the nearest map; when
            // its grid is blocked and not marked Const._objTemp, it stays on the current map.
            if (currentGrid == null || (currentGrid.rMap != null && !currentGrid.rMap.rIsVisible))
            {
                map = Game_TileMap.getCloseMap(_role.rTrans.position);
            }
            else if (currentGrid.isBlocked() && currentGrid.rwObj != Const._objTemp)
            {
                map = currentGrid.rMap;
            }

            // 找不到可返回的地图则原地待机
            if (map == null)
            {
                // Any other case, including an unblocked grid, leaves map null, so the role only
                // faces its target briefly and the action ends.
                _role.changeAni("");
                yield return coIdle(0.1f);
                _currentAction = eAIActionType.none;
                yield break;
            }

            // The destination is the centre of the closest grid the role can stand on in the
            // chosen map.
            targetPos = map.getClosetStandGrid(_role.rTrans.position).rCenterPos;
            while (true)
            {
                float moveStep = _role.getMoveSpd(true) * Glb.rGameDTime;
                Vector3 toTargetPos = targetPos - _role.rTrans.position;
                toTargetPos.y = 0;
                _role.rwDir = toTargetPos.normalized;

                // Moves straight there with no blocking checks. On arrival the role snaps to the
                // fitted point and the action is cleared, which lets coBrain decide again.
                if (toTargetPos.sqrMagnitude > moveStep * moveStep)
                {
                    Vector3 toNextPos = _role.rTrans.position + _role.rwDir * moveStep;
                    toNextPos = toNextPos.fitOnTerrain();
                    _role.rTrans.position = toNextPos;
                    _role.changeAni(_role.getBaseAni(eAniTypeBase.move));
                }
                else
                {
                    Vector3 toTargetPosFit = targetPos.fitOnTerrain();
                    _role.rTrans.position = toTargetPosFit;
                    _role.changeAni("");
                    _currentAction = eAIActionType.none;
                    yield break;
                }
                yield return null;
            }
        }

        private IEnumerator coAttackSkill(bool baseAtk = false)
        {
            if (baseAtk)
            {
                // The base skill is used once when it can be, and the coroutine then waits until
                // the role can act again.
                if (_role.rBaseSkill != null && _role.rBaseSkill.canUse())
                {
                    _role.rBaseSkill.use(true, "AIMode");
                    while (!_role.canAction(false))
                    {
                        yield return null;
                    }
                }
                yield return null;
                _currentAction = eAIActionType.none;
            }
            else
            {
                // One run goes through the whole attack list in order. A skill needs both needUse
                // and canUse, and active-icon skills that are already active are skipped.
                foreach (var skill in _attackSkillList)
                {
                    if (skill.needUse() && skill.canUse())
                    {
                        if (skill.rSkillIconType != eSkillIconType.active || !skill.isActived())
                        {
                            float timeStamp = 0;
                            switch (skill.rSkillIconType)
                            {
                                case eSkillIconType.normal:
                                case eSkillIconType.active:
                                    skill.use(true, "AIMode");
                                    while (!_role.canAction(false))
                                    {
                                        yield return null;
                                    }
                                    break;
                                // A hold skill is pressed and then released with use(false) after
                                // _holdSkillTime of game time, or earlier if the role can act
                                // again; after that it waits until the role can act.
                                case eSkillIconType.hold:
                                    skill.use(true, "AIMode");
                                    timeStamp = _holdSkillTime;
                                    while (timeStamp > 0 && !_role.canAction(false))
                                    {
                                        timeStamp -= Glb.rGameDTime;
                                        yield return null;
                                    }
                                    if (skill != null) { skill.use(false); }
                                    while (!_role.canAction(false))
                                    {
                                        yield return null;
                                    }
                                    break;
                                // A press skill follows the same pattern, timed by
                                // _pressSkillTime.
                                case eSkillIconType.press:
                                    skill.use(true, "AIMode");
                                    timeStamp = _pressSkillTime;
                                    while (timeStamp > 0 && !_role.canAction(false))
                                    {
                                        timeStamp -= Glb.rGameDTime;
                                        yield return null;
                                    }
                                    if (skill != null) { skill.use(false); }
                                    while (!_role.canAction(false))
                                    {
                                        yield return null;
                                    }
                                    break;
                            }
                            // One frame passes between skills that were actually used.
                            yield return null;
                        }
                    }
                }
                _currentAction = eAIActionType.none;
            }
        }

        protected IEnumerator coDefenseSkill()
        {
            foreach (var skill in _defenseSkillList)
            {
                // Picks skills for which needUse returns false and canUse returns true, and skips
                // active-icon skills that are already active.
                if (!skill.needUse() && skill.canUse())
                {
                    if (skill.rSkillIconType != eSkillIconType.active || !skill.isActived())
                    {
                        switch (skill.rSkillIconType)
                        {
                            case eSkillIconType.normal:
                            case eSkillIconType.active:
                                skill.use(true, "AIMode");
                                while (!_role.canAction(false))
                                {
                                    yield return null;
                                }
                                break;
                            case eSkillIconType.hold:
                                skill.use(true, "AIMode");
                                // Here hold and press skills are released after a fixed
                                // WaitForSeconds, whether or not the role can act again sooner.
                                yield return new WaitForSeconds(_holdSkillTime);
                                if (skill != null) { skill.use(false); }
                                while (!_role.canAction(false))
                                {
                                    yield return null;
                                }
                                break;
                            case eSkillIconType.press:
                                skill.use(true, "AIMode");
                                yield return new WaitForSeconds(_pressSkillTime);
                                if (skill != null) { skill.use(false); }
                                while (!_role.canAction(false))
                                {
                                    yield return null;
                                }
                                break;
                        }
                        yield return null;
                    }
                }
            }
            _currentAction = eAIActionType.none;
        }

        protected IEnumerator coMoveSkills()
        {
            //为了避免技能cd低频带来的左右横跳，使用一个CD，如果很多tick都想提前使用技能 就不使用这个CD了
            if (CommonCode.Ex.isLocked("coMoveSkill", _moveSkillInv, false))
            {
            }
            else
            {
                //不允许移动则不能放移动技能
                if (_role.getMoveSpd(true) <= 0) { yield break; }
                // The skills are tried only when the "coMoveSkill" lock call returns false and the
                // role's move speed is above zero; each usable skill in the move list is then cast
                // in turn.
                foreach (var skill in _moveSKillList)
                {
                    if (skill.canUse())
                    {
                        if (skill.rSkillIconType != eSkillIconType.active || !skill.isActived())
                        {
                            switch (skill.rSkillIconType)
                            {
                                case eSkillIconType.normal:
                                case eSkillIconType.active:
                                    skill.use(true, "AIMode");
                                    while (!_role.canAction(false))
                                    {
                                        yield return null;
                                    }
                                    break;
                                case eSkillIconType.hold:
                                    skill.use(true, "AIMode");
                                    // Movement skills are held for 40% of the configured time, so
                                    // a _holdSkillTime of 1 s releases after 0.4 s.
                                    yield return new WaitForSeconds(_holdSkillTime * 0.4f);
                                    if (skill != null) { skill.use(false); }
                                    while (!_role.canAction(false))
                                    {
                                        yield return null;
                                    }
                                    break;
                                case eSkillIconType.press:
                                    skill.use(true, "AIMode");
                                    yield return new WaitForSeconds(_pressSkillTime * 0.4f);
                                    if (skill != null) { skill.use(false); }
                                    while (!_role.canAction(false))
                                    {
                                        yield return null;
                                    }
                                    break;
                            }
                            yield return null;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the role this component controls.
        /// </summary>
        public Game_Role getRole() => _role;
    }

}
