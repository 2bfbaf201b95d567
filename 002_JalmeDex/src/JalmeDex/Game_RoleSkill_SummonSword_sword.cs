/*
 * Drives one summoned sword through a loop of coroutines: idle hovering near the summoner, flying
 * to a target, orbiting and striking it, then retargeting or blinking back to idle. Each sword
 * owns a hidden helper `Game_Role` (the entity). Its position is synced to the sword every frame,
 * it acts as the attacker in hits, and its AI-enabled flag gates whether the sword may chase.
 * Targets come from the `TargetInfo` list shared with the skill. `findTarget` takes the valid
 * record with the fewest swords and increments its `_num`, while `leaveCurrentTarget` and
 * `destroy` lower it, which spreads swords across targets. The element `_type`, read from the
 * skill's `summonType`, indexes the trail, flash, hit-effect and sprite choices.
 */
using UnityEngine;
using System.Collections;
using CommonCode;
using System.Collections.Generic;
using System;
using DG.Tweening;

namespace JalmeDex
{
    public class Game_RoleSkill_SummonSword_sword : MonoBehaviour
    {
        /// <summary>
        /// Indexed with `_type - 1`. Type 0 means no element. Type 2, for example, gives sprite
        /// "fx_summonBlade_ice" and skill resource "skill_mon_atk_ice_summon".
        /// </summary>
        private string[] _typeList = new string[] { "_fire", "_ice", "_thunder", "_poison" };

        /// <summary>
        /// Units per second along the sword's current facing while chasing.
        /// </summary>
        [SerializeField] private float _flySpd;
        /// <summary>
        /// Base seconds between hits, multiplied by the entity's speed ratio in `coAtkTarget`.
        /// </summary>
        [SerializeField] private float _initHitInv = 0.5F;
        /// <summary>
        /// Degrees per second of the orbit around a target, before the ×1.5 factor and the random
        /// sign.
        /// </summary>
        [SerializeField] private float _rotationSpd;
        /// <summary>
        /// Seconds between target searches while idling and while attacking.
        /// </summary>
        [SerializeField] private float _checkTargetInv = 0.1f;
        /// <summary>
        /// Easing curve that `getFloatY` uses for both idle bobbing and attack height changes.
        /// </summary>
        [SerializeField] private AnimationCurve _curve;

        //resource
        [SerializeField] private tk2dSprite _sprite;
        [SerializeField] private Transform _eye;
        [SerializeField] public RefGameObject _entityPfb;
        [SerializeField] private RefGameObject[] _entitySkillPfbList;
        /// <summary>
        /// Indexed directly by `_type` with no bounds check. The same holds for `_flashFxPfb`, so
        /// each needs more than `_type` entries.
        /// </summary>
        [SerializeField] private RefGameObject[] _hitFxPfb;
        [SerializeField] private RefGameObject[] _flashFxPfb;
        [SerializeField] private GameObject[] _trailList;

        [SerializeField] private Game_RoleAudio _sndHit;

        // 展示实体
        private Game_Role _entity;
        private Transform _trans;
        /// <summary>
        /// The configured summon count, unclamped. `needFindNewTarget` compares it with the number
        /// of valid targets.
        /// </summary>
        private int _swordNum;
        private float gap;
        /// <summary>
        /// Incremented each time idle is entered and decremented when idle is left for a chase.
        /// </summary>
        private int _swordPlaceIndex;
        private float _curHitInv;
        private Vector3 _lastSwordDir;
        private Game_RoleSkill _skill;
        private Game_Role _summoner;
        private Game_Role _portal;
        private int _type;
        private GameObject _trail;
        private Game_Role _curTarget;
        /// <summary>
        /// Stops `destroy` from running twice, for example once when called directly and again from
        /// the `OnDestroy` that `safeDestory` triggers.
        /// </summary>
        private bool _destoryOnce;
        private float _initAngle;
        /// <summary>
        /// The skill's list, shared by reference with every other sword.
        /// </summary>
        private List<TargetInfo> _targetList;
        private HashSet<Game_Role> _chooseTargetSet = new HashSet<Game_Role>();

        private const float _swordRowLength = 2.5f;     //总长
        private const float _disFromRole = 2.0f;               //离人距离
        private const float _heightPos = 1.5f;          //高度
        private const float _heightMax = 2.5f;          //浮动上限
        private const float _heightMin = 0.5f;          //浮动下限
        private const float _floatPeriod = 1.0f;        //浮动周期
        /// <summary>
        /// Passed to `RotateTowards` as a radian limit, so the facing turns at most 10 radians per
        /// second.
        /// </summary>
        private const float _rotationAngle = 10.0f;     //转弯角度
        /// <summary>
        /// Seconds between re-rolls of the vertical attack offset.
        /// </summary>
        private const float _risePeriod = 0.5f;         //上升周期

        /// <summary>
        /// Must be called once, right after instantiation. It creates the entity and starts
        /// `coIdle`, so the portal and the skill's run data must already be valid.
        /// </summary>
        public void initialize(Game_RoleSkill skill, float angle, List<TargetInfo> targetList, Game_Role portal)
        {
            _summoner = skill.rRole;
            _portal = portal;
            _skill = skill;
            _initAngle = angle;

            _swordNum = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summon);
            gap = _swordRowLength / _swordNum;
            _swordPlaceIndex = 0;
            _targetList = targetList;

            initlize();
        }

        private Game_Role getSummoner()
        {
            // The Unity bool test treats a destroyed portal as missing and falls back to the
            // skill's own role.
            if (!_portal)
                return _summoner;

            return _portal;
        }

        public Game_Role Entity => _entity;

        private void Update()
        {

            // Keeps the entity, which deals the hits, at the sword's position.
            if (_entity != null)
                _entity.rTrans.position = gameObject.transform.position;

        }

        private void initlize()
        {
            _destoryOnce = false;
            _trans = transform;
            _lastSwordDir = -_portal.rwDir;
            _type = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.summonType);

            _curTarget = null;
            _entity = createSwordEntity(getSwordSkillPfb());
            _trail = _trailList[0];
            // Falls back to trail 0 when the type has no entry of its own.
            if (_type != 0 && _type < _trailList.Length)
                _trail = _trailList[_type];

            //疾影飞剑
            if (_type != 0 && _type <= _typeList.Length)
            {
                _sprite.SetSprite("fx_summonBlade" + _typeList[_type - 1]);
            }

            // The sword is placed at its idle spot before the flash, so the flash plays where the
            // sword appears.
            _trans.position = getIdlePos(_swordPlaceIndex);

            UnityEngine.Object.Instantiate(_flashFxPfb[_type].loaded, _eye.position, Quaternion.identity);
            // Post-increment: idle starts with place 0, and the stored index becomes 1.
            StartCoroutine(coIdle(_swordPlaceIndex++));
        }

        private void OnDestroy()
        {
            destroy();
        }

        /// <summary>
        /// Kills running tweens such as the rise in `coIdle`, deletes the entity, and sets the
        /// current target record's `_num` to 0 rather than decrementing it, so any other swords on
        /// that target stop being counted there.
        /// </summary>
        public void destroy()
        {
            if (_destoryOnce)
                return;
            _destoryOnce = true;

            _trans.DOKill(false);

            if (_entity != null)
            {
                _entity.del();
                _entity = null;
            }

            if (_curTargetInfo != null)
            {
                _curTargetInfo._num = 0;
            }

            if (gameObject)
                Ex_GameObject.safeDestory(gameObject);
        }

        private IEnumerator coIdle(int placeIndex)
        {
            // A lock left over from an earlier chase is cleared here. Without this, `findTarget`
            // would return that role again at once.
            if (checkEntityAI() && Entity.rAi.rwLockTarget != null)
            {
                Entity.rAi.rwLockTarget = null;
                yield return new WaitForSeconds(0.1f);
            }

            yield return null;
            _trans.right = Vector3.down;
            _trail.SetActive(false);

            // Starting at -1 makes the first frame search for a target and begin a float
            // half-cycle immediately.
            float checkStamp = -1;
            float floatStamp = -1;
            bool floatUp = true;

            // A random delay of 0–0.15 s before bobbing starts, so swords created together do not
            // move in step.
            float waitTime = UnityEngine.Random.Range(0f, 0.15f);

            while (getSummoner() != null && getSummoner().rIsAlive)
            {
                if (checkStamp < 0.0f)
                {
                    checkStamp = _checkTargetInv;
                    _curTarget = findTarget(null);
                    // The entity's AI is switched on only after a 0.01 s delayed call, so a target
                    // found before then does not start a chase.
                    if (_curTarget != null && checkEntityAI())
                    {
                        _trail.SetActive(true);
                        _swordPlaceIndex--;
                        // The sword rises 3 units over 0.1 s, and the coroutine waits out that
                        // tween before steering.
                        _trans.DOMoveY(_trans.position.y + 3.0f, 0.1f);
                        yield return new WaitForSeconds(0.1f);
                        yield return coMoveTarget();
                        yield break;
                    }
                }
                Vector3 pos = getIdlePos(placeIndex);

                if (waitTime < 0.0001f)
                {
                    //浮动
                    if (floatStamp < 0.0f)
                    {
                        // `floatUp` starts true and is flipped first, so the first half-cycle
                        // heads toward `_heightMin`. The direction then alternates every
                        // `_floatPeriod`.
                        floatUp = !floatUp;
                        floatStamp = _floatPeriod;
                    }
                    // The curve input runs from 0 to 1 across the period. With 0.5 s left it is
                    // 0.5, giving y = 1.5 + (target − 1.5)·curve(0.5). The result is an absolute
                    // world y value.
                    pos.y = getFloatY(1 - floatStamp / _floatPeriod, _heightPos, floatUp ? _heightMax : _heightMin);
                }
                _trans.position = pos;

                if (waitTime > 0.0001f)
                    waitTime -= Glb.rGameDTime;

                checkStamp -= Glb.rGameDTime;
                floatStamp -= Glb.rGameDTime;
                yield return null;
            }
        }

        /// <summary>
        /// Eases from `baseY` to `targetY`. For example, base 1.5, target 0.5 and curve(0.5) = 0.5
        /// give 1.0.
        /// </summary>
        private float getFloatY(float val, float baseY, float targetY)
        {
            float h = targetY - baseY;
            return baseY + h * _curve.Evaluate(val);
        }

        /// <summary>
        /// The spot opposite the summoner's facing, rotated about Y by the sword's initial angle, 2
        /// units out from `rCenterPos` and 1.5 units above it.
        /// </summary>
        private Vector3 getIdlePos(int placeIndex)
        {
            Vector3 dir = -getSummoner().rwDir;
            return getSummoner().rCenterPos + CommonCode.Ex.rotateY(dir, _initAngle) * _disFromRole
                + Vector3.up * _heightPos;
        }

        private TargetInfo _curTargetInfo;

        private IEnumerator coMoveTarget()
        {
            float offsetY = getOffsetY(_curTarget);
            float radius = getRadius(_curTarget);

            // The radius is squared once so it can be compared with `sqrMagnitude`. For a mass-M
            // target, 2.5² = 6.25, so the sword arrives within 2.5 units.
            radius *= radius;

            yield return null;

            while (isValidTarget(_curTarget))
            {
                // The sword turns back if the entity's AI is off, or if the target shares the
                // entity's layer.
                if (!checkEntityAI() || checkCallBack())
                {
                    yield return coGoBack();
                    yield break;
                }

                Vector3 targetPos = _curTarget.rCenterPos;
                targetPos.y += offsetY;

                //到达点
                if (((targetPos - _trans.position).sqrMagnitude) < radius)
                {
                    yield return coAtkTarget(offsetY);
                    yield break;
                }

                Vector3 targetForward = (targetPos - _trans.position).normalized;
                Vector3 forward = _trans.right.normalized;

                // Within 3° the facing is left alone. Beyond that it turns by at most
                // `_rotationAngle`·dt radians, and a magnitude delta of 0 keeps it unit length.
                if (Vector3.Angle(forward, targetForward) > 3.0f)
                {
                    forward = Vector3.RotateTowards(
                        forward,
                        targetForward,
                        _rotationAngle * Glb.rGameDTime,
                        0.0f);
                }

                // The sword moves along its current facing, not straight at the target, so its
                // path bends as it turns.
                _trans.position += forward * _flySpd * Glb.rGameDTime;
                _trans.right = forward;

                yield return null;
            }

            // Reached when the target stops being valid. The sword picks another target, which
            // increments that record's count, or returns to idle.
            _curTarget = findTarget(null);

            if (_curTarget == null)
                yield return coGoBack();
            else
                yield return coMoveTarget();
        }

        /// <summary>
        /// Random vertical aim offset, wider for bigger body masses. It is rolled once per
        /// approach.
        /// </summary>
        private float getOffsetY(Game_Role target)
        {
            switch (target.rMisc._mass)
            {
                case eRoleBodyMass.S: return UnityEngine.Random.Range(-0.3f, 0.3f);

                case eRoleBodyMass.M: return UnityEngine.Random.Range(-0.5f, 0.5f);

                case eRoleBodyMass.L: return UnityEngine.Random.Range(-1.0f, 1.0f);

                default: return UnityEngine.Random.Range(-1.5f, 1.5f);
            }
        }

        /// <summary>
        /// Extra vertical offset inside an orbit, re-rolled every `_risePeriod` seconds.
        /// </summary>
        private float getOffsetYRotate(Game_Role target)
        {
            switch (target.rMisc._mass)
            {
                case eRoleBodyMass.S: return UnityEngine.Random.Range(-0.15f, 0.15f);

                case eRoleBodyMass.M: return UnityEngine.Random.Range(-0.25f, 0.25f);

                case eRoleBodyMass.L: return UnityEngine.Random.Range(-0.7f, 0.7f);

                default: return UnityEngine.Random.Range(-0.75f, 0.75f);
            }
        }

        private float getRadius(Game_Role target)
        {
            /*
                小中大补中的半径
                小：2
                中：2.5
                大：3
                补：3.5
            */
            switch (target.rMisc._mass)
            {
                case eRoleBodyMass.S: return 2f;

                case eRoleBodyMass.M: return 2.5f;

                case eRoleBodyMass.L: return 3.0f;

                default: return 3.5f;
            }
        }

        /// <summary>
        /// Orbits the target and strikes it. The orbit speed is `_rotationSpd` × 1.5 with a random
        /// sign. The first hit lands on the first frame of the loop, because `hitInvStamp` starts
        /// at -1.
        /// </summary>
        private IEnumerator coAtkTarget(float offsetY)
        {
            yield return null;

            Vector3 lastPos = _trans.position;
            float hitInvStamp = -1.0f;

            float rotateSpd = _rotationSpd * _heightPos;

            rotateSpd *= UnityEngine.Random.Range(0f, 1f) > 0.5f ? 1 : -1;

            if (isValidTarget(_curTarget))
            {
                float moveStamp = -1.0f;
                float OffsetYRotate = getOffsetYRotate(_curTarget);
                float lastTargetY = getTargetY(_curTarget, offsetY, OffsetYRotate);
                float radius = getRadius(_curTarget);

                float checkStamp = -1.0f;

                while (isValidTarget(_curTarget))
                {
                    //角色死亡
                    if (!checkEntityAI())
                    {
                        yield return coGoBack();
                        yield break;
                    }

                    Vector3 pos = getRotatePos(_curTarget, offsetY, rotateSpd, radius);

                    if (moveStamp < 0.0f)
                    {
                        OffsetYRotate = getOffsetYRotate(_curTarget);
                        moveStamp = _risePeriod;
                    }

                    float aniScale = 1.0f;

                    // The hit interval scales by original speed divided by current speed. For
                    // example, an original attack speed of 1 and a current one of 2 give 0.5 × 0.5
                    // = 0.25 s between hits.
                    if (_entity.rBaseSkill._aniScaleType == eRoleSkill_AniScaleType.use_castSpd)
                    {
                        aniScale = _entity.rwOirginalCastSpd / Ex.getProp(
                            _entity.getFData(false),
                            eRolePropType.castSpd,
                            _entity
                            );
                    }
                    else
                    {
                        aniScale = _entity.rwOriginalAtkSpd / Ex.getProp(
                            _entity.getFData(false),
                            eRolePropType.atkSpd,
                            _entity
                            );
                    }

                    _curHitInv = _initHitInv * aniScale;

                    if (checkStamp < 0.0f)
                    {
                        checkStamp = _checkTargetInv;
                        // The sword moves on only when `needFindNewTarget` allows it. The new
                        // target's count is raised by `findTarget` and the old one's lowered by
                        // `leaveCurrentTarget`.
                        if (needFindNewTarget())
                        {
                            var one = findTarget(_curTarget);
                            if (one != null)
                            {
                                leaveCurrentTarget(_curTarget);

                                _curTarget = one;
                                yield return coMoveTarget();
                                yield break;
                            }
                        }
                    }

                    // `moveStamp` runs from 0.5 down to 0, so the curve input goes from 0 to 0.5.
                    // Height eases from the target's centre plus offset toward `getTargetY`.
                    pos.y = getFloatY((0.5f - moveStamp) / _floatPeriod, _curTarget.rCenterPos.y + offsetY, getTargetY(_curTarget, offsetY, OffsetYRotate));

                    _trans.position = pos;

                    //捕捉偏转
                    _trans.right = (_trans.position - lastPos).normalized;

                    lastPos = _trans.position;

                    //造成伤害
                    if (hitInvStamp < 0.0f)
                    {
                        hitInvStamp = _curHitInv;
                        makeHit(_curTarget);
                    }
                    else
                    {
                        hitInvStamp -= Glb.rGameDTime;
                    }

                    moveStamp -= Glb.rGameDTime;

                    checkStamp -= Glb.rGameDTime;

                    yield return null;
                }
            }

            _curTarget = findTarget(null);

            if (_curTarget == null)
                yield return coGoBack();
            else
                yield return coMoveTarget();
        }

        /// <summary>
        /// Flashes at the sword's current position, waits a frame, teleports to the idle spot,
        /// flashes again, then re-enters idle with the next place index. If the summoner is gone at
        /// either check, the chain ends and the sword stays where it is.
        /// </summary>
        private IEnumerator coGoBack()
        {
            if (getSummoner() == null)
            {
                yield break;
            }
            _trail.SetActive(false);
            UnityEngine.Object.Instantiate(_flashFxPfb[_type].loaded, _eye.position, Quaternion.identity);
            yield return null;

            if (getSummoner() == null)
            {
                yield break;
            }
            _lastSwordDir = -getSummoner().rwDir;

            _trans.position = getIdlePos(_swordPlaceIndex);
            _trans.right = Vector3.down;

            UnityEngine.Object.Instantiate(_flashFxPfb[_type].loaded, _eye.position, Quaternion.identity);
            yield return coIdle(_swordPlaceIndex++);
        }

        /// <summary>
        /// The higher of the offset target height and the y that `fitOnTerrain` gives at the
        /// target's position.
        /// </summary>
        private float getTargetY(Game_Role target, float offsetY, float offsetY2)
        {
            return CommonCode.Ex.max(target.rCenterPos.y + offsetY + offsetY2,
                target.rTrans.position.fitOnTerrain().y);
        }

        private Vector3 getRotatePos(Game_Role target, float offsetY, float spd, float radius)
        {
            Vector3 centerPos = target.rCenterPos;
            centerPos.y += offsetY;
            // `RotateAround` moves the transform by spd·dt degrees about the vertical through the
            // offset centre. The result is then flattened and rescaled, so the orbit keeps an
            // exact horizontal `radius`.
            _trans.RotateAround(centerPos, Vector3.up, spd * Glb.rGameDTime);

            Vector3 dir = _trans.position - centerPos;
            dir.y = 0.0f;

            return centerPos + dir.normalized * radius;
        }

        /// <summary>
        /// Allows a switch only when there are more valid targets than swords and the current
        /// target has more than one sword. With 3 swords, 4 valid targets and 2 swords on the
        /// current target, it returns true.
        /// </summary>
        private bool needFindNewTarget()
        {
            int availableCount = 0;
            bool currentfound = false;
            foreach (var item in _targetList)
            {
                if (item._target == null) continue;
                if (isValidTarget(item._target))
                {
                    if (item._target == _curTarget && item._num > 1)
                    {
                        currentfound = true;
                    }
                    availableCount++;
                }
            }

            if (availableCount <= _swordNum)
                return false;

            return currentfound;
        }

        private Game_Role findTarget(Game_Role skipOne = null)
        {
            // A locked AI target is returned without touching any `_num` count.
            if (checkEntityAI() && Entity.rAi.rwLockTarget != null)
                return Entity.rAi.rwLockTarget;

            int minTargetNum = 1000;
            Game_Role _first = null;
            TargetInfo _firstRecord = new TargetInfo(null);

            foreach (var item in _targetList)
            {
                TargetInfo targetRecord = item;
                if (targetRecord == null)
                    continue;
                var target = targetRecord._target;
                if (target == null)
                    continue;

                if (!isValidTarget(target))
                    continue;

                if (skipOne != null &&
                    target == skipOne)
                    continue;

                //记录目标数量最少的
                if (targetRecord._num < minTargetNum)
                {
                    minTargetNum = item._num;
                    _first = target;
                    _firstRecord = item;
                    //最小的记录
                    if (minTargetNum == 0)
                    {
                        break;
                    }
                }
            }

            // The chosen record's count goes up and it becomes `_curTargetInfo`, which `destroy`
            // resets.
            if (_first != null)
            {
                _firstRecord._num += 1;
                _curTargetInfo = _firstRecord;
            }

            return _first;
        }

        private void leaveCurrentTarget(Game_Role target)
        {
            // Only the first record that matches the role is decremented.
            foreach (var item in _targetList)
            {
                if (item._target == target)
                {
                    item._num -= 1;
                    return;
                }
            }
        }

        private void makeHit(Game_Role skipOne)
        {
            var pfb = _hitFxPfb[_type];
            // The `skipOne` argument is passed as the struck role, with the entity as attacker,
            // the entity's base skill, and the hit effect chosen by `_type`.
            Game_RoleSkill.onHit(_entity,
                skipOne,
                _entity.rBaseSkill,
                0.0f,
                default(Vector3),
                pfb);

            //腾龙引起的魔剑爆炸音效
            Ex.fmod_play(_sndHit, _entity);
        }

        /// <summary>
        /// Returns null when there is no summoner or skill. Otherwise the clone starts at y = 1000,
        /// takes the summoner's layer, and is linked to the summoner and skill. Its level comes
        /// from item save data (element 1) when the skill came from an item, and from the
        /// summoner's stats otherwise. It then receives either the element skill or the skill's
        /// rune data, buffs and level buffs. Its AI starts after a 0.01 s delay.
        /// </summary>
        private Game_Role createSwordEntity(RefGameObject newSkill)
        {
            if (getSummoner() == null || _skill == null)
            {
                return null;
            }
            GameObject clone = UnityEngine.Object.Instantiate(_entityPfb.loaded, new Vector3(0.0f, 1000.0f, 0.0f), Quaternion.identity);
            clone.name = _entityPfb.loaded.name;
            clone.layer = _summoner.gameObject.layer;
            Game_Role summonRole = clone.GetComponent<Game_Role>();
            summonRole.rwSummonSkill = _skill;
            summonRole.rwSummoner = _summoner;

            summonRole.rMisc._roleType = eRoleType.summon;

            if (_skill.rwFromItemData != null)
            {
                var save = Game_ItemEquip_Save.loadStr(_skill.rwFromItemData[1]);
                summonRole.setLv(save._lv, (int)save._quality, 0f);
            }
            else
            {
                summonRole.setLv(_summoner.rLv, _summoner.rQuality, _summoner.rExPower, _summoner.rEquipPower);
            }

            summonRole.initSkills(true);
            if (newSkill != null)
            {
                summonRole.setTempBaseSkill(newSkill.loaded, true, _skill);
            }
            else
            {
                summonRole.rBaseSkill.setRuneData(_skill.getRuneData());
            }

            Game_ExFunc.calculateBuff(summonRole, _summoner, _skill);

            Game_Level.rwInst.addLevelBuff(summonRole, true);

            summonRole.disappear(true);

            CommonCode.Ex.delayCall(this, 0.01f, () =>
            {
                if (summonRole.rAi != null)
                    summonRole.rAi.to(true);
            });

            _summoner.notify("msg_on_generateSummon", _summoner, summonRole, _skill);

            return summonRole;
        }

        private RefGameObject getSwordSkillPfb()
        {
            // Only the upper bound of `_entitySkillPfbList` is checked, but `_typeList` is indexed
            // with `_type - 1`, so `_type` must also be at most 4.
            if (_type == 0 || _type > _entitySkillPfbList.Length)
            {
                return null;
            }
            string _resNameKeyWord = "skill_mon_atk" + _typeList[_type - 1] + "_summon";
            foreach (var i in _entitySkillPfbList)
            {
                if (i.rResName.Equals(_resNameKeyWord))
                {
                    return i;
                }
            }
            return null;
        }

        private void CheckEntityNull()
        {
            // Recreates a missing entity. An existing one that is stealthed gets `disappear(true)`
            // called on it.
            if (_entity == null)
            {
                _entity = createSwordEntity(getSwordSkillPfb());
                return;
            }
            if (_entity.rwStealth)
            {
                _entity.disappear(true);
            }
        }

        //召唤剑检查实体是否存在，是否存活
        private bool checkEntityAI()
        {
            if (_entity == null || _entity.rAi == null)
                return false;

            return _entity.rAi.enabled;
        }

        //召唤物返回玩家
        private bool checkCallBack()
        {
            // The entity's layer is copied from the summoner, so a living target on the summoner's
            // layer sends the sword home.
            if (_curTarget == null || !_curTarget.rIsAlive)
                return false;

            if (_curTarget.gameObject.layer == Entity.gameObject.layer)
                return true;
            return false;
        }

        private bool isValidTarget(Game_Role target)
        {
            if (target == null)
                return false;

            if (!target.rIsAlive)
                return false;

            if (target.rwFakeKill)
                return false;

            if (target.rwStealth)
                return false;

            if (target.rwIgnoreDamage)
                return false;

            // While the entity's AI holds a lock, every other role counts as invalid. This ends
            // the chase or orbit loops on them.
            if (checkEntityAI() && Entity.rAi.rwLockTarget != null && Entity.rAi.rwLockTarget != target)
                return false;

            return true;
        }
    }
}
