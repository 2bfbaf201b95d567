/*
 * Fires a skill's projectiles: fire reads the multi-shot count from the skill's run data, CastFire
 * works out the spawn point and aim, and then one of four spawn patterns runs (single, fan, full
 * ring or side-by-side row). Every spawned Game_CastObj gets the same hit and end callbacks, and
 * both lead into makeHit. makeHit adds bonus damage from travel distance, applies the hit, fires
 * clone shots back through fire with the "divide" key, and plays hit effects and chained events.
 * CastFire sets the shared _role, _skill, _castDir and _castObjReplace before any spawn method
 * runs, and the spawn methods depend on them.
 */
using System;
using System.Collections;
using Shimmer;
using FMODUnity;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using CommonCode;
using System.Collections.Generic;
using Object = UnityEngine.Object;


namespace JalmeDex
{

    public class Game_RoleSkillEvt_Cast : Game_RoleSkillEvt
    {

        [SerializeField] protected string _boneName;
        [SerializeField] protected string[] _castBone;
        [SerializeField] protected bool _dirBaseRole;
        [SerializeField] protected bool _allow3dDir;
        [SerializeField] protected bool _allowNegDir;
        [SerializeField] protected bool _noUseMul;
        [SerializeField] protected float _castPosOffsetY;
        [SerializeField] protected RefGameObject _pfbCastObj;
        [SerializeField] protected RefGameObject _pfbHitObj;
        [SerializeField] protected RefGameObject _pfbDisappearObj;
        [SerializeField] protected string _endFire;
        [SerializeField] private bool _useExDataPos;
        [SerializeField] private bool _useAscendToArrowStack;

        [Header("-audio-")]
        [SerializeField] protected Game_RoleAudio _sndCast;
        [SerializeField] protected Game_RoleAudio _sndHit;
        [SerializeField] protected Game_RoleAudio _sndShout;
        [SerializeField] protected Game_RoleAudio _sndObjEnd;

        [SerializeField] [Tooltip("是否限制单个角色同帧只触发一个受击特效，建议仅会大量重复造成伤害的使用")] protected bool _limitFxHit;

        /// <summary>
        /// Instance IDs of roles that already got a hit effect in the frame stored in
        /// _curFrameCount; used only when _limitFxHit is set.
        /// </summary>
        private List<int> _hitRoles = new List<int>();
        //扇形
        /// <summary>弹射物释放扇型角度</summary>
        [SerializeField] protected float _fanAngle = 60;
        /// <summary>弹射物扇形分割角度</summary>
        [SerializeField] protected float _fanAngleInv = 10;
        /// <summary>平行排列间隔</summary>
        [SerializeField] protected float _wideInv = 1.5F;
        protected Game_Role _role;
        protected Game_RoleSkill _skill;
        /// <summary>
        /// Replacement for _pfbCastObj, looked up from the skill on each cast; every spawn method
        /// instantiates this rather than _pfbCastObj.
        /// </summary>
        protected RefGameObject _castObjReplace;
        /// <summary>
        /// Normalized aim set by calCastDir, or by fanCast for clone shots, and read by all spawn
        /// patterns.
        /// </summary>
        protected Vector3 _castDir;

        private int _curFrameCount;

        private static System.Collections.IEnumerable _boneList = Const._boneList;

        /// <summary>
        /// Caches the sibling skill component and its role; CastFire fills these in itself if they
        /// are still null when it runs.
        /// </summary>
        protected virtual void Start() {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }


        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            // mul is the base projectile count before CastFire scales it.
            int mulPower = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.mul);
            CastFire(mulPower, key, caster, target, skill, exData);
        }


        protected void CastFire(int mulPower, string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            // Scales the count by 1 + mul_x and truncates it: mul 3 with mul_x 0.5 gives 4.5,
            // stored as 4. _noUseMul then forces a single projectile.
            float x = Ex.getProp(skill.rRunData, eRoleSkillPropType.mul_x);
            mulPower = (int)(mulPower * (1 + x));
            if (_noUseMul)
                mulPower = 1;

            int fan = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.mul_fan);
            int spread = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.mul_spread);
            int parallel = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.mul_parallel);

            int divide = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.divide);

            // Falls back to the call's arguments when Start has not run or found no role.
            if (_role == null) {
                _role = caster ?? skill.rRole;
            }
            if (_skill == null) {
                _skill = skill;
            }
            var (castPos, disVec) = calPosAndDisVec(target, exData);

            // These lambdas capture the local castPos itself, not its current value, so makeHit
            // and flyEnd later see the divide reassignment made below.
            var hitCallBack = new Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float>((fly, hitPos, hitOne, stackPfb, exDamageX) => {
                makeHit(key, fly, hitPos, hitOne, stackPfb, exDamageX, castPos, disVec);
            });
            var endCallBack = new Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float>((fly, hitPos, hitOne, stackPfb, exDamageX) => {
                flyEnd(key, fly, hitPos, hitOne, stackPfb, exDamageX, castPos, disVec);
            });

            // Clone shots take the spawn point from exData[0] and the count from the divide
            // property (2 with _noUseMul), and fan = 1 forces the fanCast path.
            if (key.Equals("divide")) {//分身
                castPos = exData.getVal(0, Vector3.one);
                mulPower = divide;
                if (_noUseMul)
                    mulPower = 2;
                fan = 1;
                spread = 0;
                parallel = 0;
            }

            calCastDir(exData, disVec);

            _sndCast.fmod_play(_role);
            _sndShout.fmod_play(_role);

            if (_role != null) {
                _role.notify("msg_enchant_cast", _role, target, skill, _castDir);
            }

            _castObjReplace = skill.getRepFx(_pfbCastObj);

            // Only one pattern runs, checked in the order fan, spread, parallel; with all three at
            // zero a single projectile is spawned and mulPower is ignored.
            if (fan == 0 && spread == 0 && parallel == 0) {
                defaultCast(target, castPos, hitCallBack, endCallBack);
            }
            else if (fan > 0) {
                fanCast(key, target, exData, castPos, mulPower, hitCallBack, endCallBack);
            }
            else if (spread > 0) {
                spreadCast(target, mulPower, castPos, hitCallBack, endCallBack);
            }
            else if (parallel > 0) {
                parallelCast(target, mulPower, castPos, hitCallBack, endCallBack);
            }
        }

        /// <summary> 计算释放位置 跟 hit目标的 dis向量 </summary>
        protected virtual (Vector3 castPos, Vector3 disVec) calPosAndDisVec(Game_Role target, object[] exData) {
            // The start point is exData[0] when there is no role or _useExDataPos is set,
            // otherwise the role's attack position; with a role, a bone named by _boneName, or
            // else the first bone in _castBone the role has, overrides either.
            var castPos = _role != null ? _role.rAtkPos : exData.getVal(0, Vector3.zero);
            if (_useExDataPos) {
                castPos = exData.getVal(0, Vector3.zero);
            }

            Vector3 disVec = Vector3.zero;

            if (_role != null) {
                if (_boneName.isNotNull() && _role.hasBone(_boneName)) {
                    castPos = _role.getBonePos(_boneName, 0f);
                }
                else {
                    for (int i = 0; i < _castBone.Length; i++) {
                        if (_role.hasBone(_castBone[i])) {
                            castPos = _role.getBonePos(_castBone[i], 0f);
                            break;
                        }
                    }
                }
            }

            castPos.y += _castPosOffsetY;

            // Aims at the target's hit position unless _dirBaseRole is set; if the target lies
            // more than 90 degrees from the role's facing and _allowNegDir is off, the facing
            // direction is used, so the shot does not fly behind the role.
            if (_role != null && target != null && !_dirBaseRole) {
                disVec = target.rHitPos - castPos;
                if (Vector3.Angle(disVec, _role.rwDir) > 90 && !_allowNegDir)
                    disVec = _role.rwDir;
            }
            else if (_role != null)
                disVec = _role.rwDir;

            // Without a role, the aim runs toward the point in exData[1].
            if (_role == null) {
                disVec = exData.getVal(1, Vector3.zero) - castPos; //编辑器模式下只有zore
            }
            return (castPos, disVec);
        }


        protected virtual void calCastDir(object[] exData, Vector3 disVec) {
            // Flattening before normalizing keeps the aim horizontal; a zero disVec stays zero
            // after normalizing.
            if (!_allow3dDir) {
                disVec.y = 0;
            }

            _castDir = disVec.normalized;


            // With two or more extra values the aim is replaced by a fixed diagonal. exData[1]
            // selects an extra angle (45 gives 135, -45 gives -135, 135 gives 45, 225 gives -45,
            // anything else 0). The aim's side in camera space picks the base axis. Example: 45
            // with the aim on the camera's right gives Vector3.right rotated by 180.
            if (exData is { Length: > 1 }) {
                int mul_direction = exData.getVal(1, 0);
                float angleSign = 0f;
                switch (mul_direction) {
                    case 45:
                        angleSign = 90 + 45;
                        break;
                    case -45:
                        angleSign = -90 - 45;
                        break;
                    case 135:
                        angleSign = 90 - 45;
                        break;
                    case 225:
                        angleSign = -90 + 45;
                        break;
                }

                //根据 视角方向 判断 左右
                if ((Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * _castDir).x > 0) {
                    _castDir = Vector3.right.rotateY(45 + angleSign);
                }
                else {
                    _castDir = Vector3.left.rotateY(45 - angleSign);
                }
            }
        }

        /// <summary>
        /// Overridable projectile setup; skipOne is passed through to init unchanged.
        /// </summary>
        protected virtual void castObjInit(Game_CastObj cast, Game_Role target, Vector3 dir, Game_Role skipOne = null) {
            cast.init(_role, target, _skill, dir, skipOne);
        }

        /// <summary> 默认发射 </summary>
        protected virtual void defaultCast(Game_Role target, Vector3 castPos, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> endFunc) {
            Game_CastObj cast;
            // Tries the effect pool first and instantiates the prefab only when the pool returns
            // nothing.
            var go = fx_tool_pool.Instance.getFx(_castObjReplace, castPos);
            if (go != null) {
                cast = go.GetComponent<Game_CastObj>();
            }
            else {
                GameObject obj = Instantiate(_castObjReplace.loaded, castPos, Quaternion.identity);
                cast = obj.GetComponent<Game_CastObj>();
            }
            cast._evtHit += hitFunc;
            castObjInit(cast, target, _castDir);
            cast._evtEnd += endFunc;
            // Announces each spawned projectile to listeners on the role.
            _role.notify("msg_on_castObj", _role, target, _skill, cast);
        }
        protected virtual void fanCast(string key, Game_Role target, object[] exData, Vector3 castPos, int mulPower, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> endFunc) {
            // The count is clamped to at least 1.
            var countFan = mulPower;
            countFan = countFan < 1 ? 1 : countFan;

            if (key.Equals("divide")) {
                // Clone shots aim along exData[1], which makeHit fills with the original
                // projectile's right axis.
                _castDir = exData.getVal(1, Vector3.one);
            }

            // The total spread is _fanAngleInv per gap, capped at _fanAngle, and the first shot
            // starts at half of it. Example: 4 shots with 10 and 60 give 30 degrees and gaps of
            // 10, so the directions are +15, +5, -5, -15; 8 shots would need 70, are capped to 60,
            // and get gaps of about 8.57.
            var allAngle = (_fanAngleInv  * (countFan - 1) > _fanAngle ? _fanAngle : _fanAngleInv * (countFan - 1));
            var oneAngle = countFan > 1 ? allAngle / (countFan - 1) : 0;
            var calDir = countFan > 1 ? _castDir.rotateY(allAngle * 0.5f) : _castDir;

            for (int i = 0; i < countFan; i++) {
                Game_CastObj cast;
                var go = fx_tool_pool.Instance.getFx(_castObjReplace, castPos);
                if (go != null) {
                    cast = go.GetComponent<Game_CastObj>();
                }
                else {
                    GameObject obj = Instantiate(_castObjReplace.loaded, castPos, Quaternion.identity);
                    cast = obj.GetComponent<Game_CastObj>();
                }

                if (i != 0) {
                    calDir = calDir.rotateY(-oneAngle);
                }

                cast._evtHit += hitFunc;

                // Clone shots pass the target just hit as skipOne; without a role the spawned
                // object is destroyed and the loop moves on without notifying.
                if (key.Equals("divide") && target != null) {
                    if (_role == null) {
                        Game_ExFunc.tryDestroyFx(cast.gameObject);
                        continue;
                    }
                    castObjInit(cast, target, calDir, target);
                }
                else {
                    castObjInit(cast, target, calDir);
                }

                cast._evtEnd += endFunc;

                _role.notify("msg_on_castObj", _role, target, _skill, cast);
            }
        }
        protected virtual void spreadCast(Game_Role target, int mulPower, Vector3 castPos, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> endFunc) {
            var countFan = mulPower;
            countFan = countFan < 1 ? 1 : countFan;
            // Shots are spread evenly round a full circle: 4 shots step by 90 degrees.
            var oneAngle = 360f / countFan;
            var calDir = _castDir;
            for (int i = 0; i < countFan; i++) {
                if (i != 0) {
                    calDir = calDir.rotateY(-oneAngle);
                }

                // Each shot starts _colSize out from the cast point along its own direction.
                var newOrigPos = castPos + calDir * _role.rMisc._colSize;
                Game_CastObj cast;
                var go = fx_tool_pool.Instance.getFx(_castObjReplace, newOrigPos);
                if (go != null) {
                    cast = go.GetComponent<Game_CastObj>();
                }
                else {
                    GameObject obj = Instantiate(_castObjReplace.loaded, newOrigPos, Quaternion.identity);
                    cast = obj.GetComponent<Game_CastObj>();
                }
                cast._evtHit += hitFunc;
                castObjInit(cast, target, calDir);
                cast._evtEnd += endFunc;
                _role.notify("msg_on_castObj", _role, target, _skill, cast);
            }
        }

        protected virtual void parallelCast(Game_Role target, int mulPower, Vector3 castPos, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> endFunc) {
            var countFan = mulPower;
            countFan = countFan < 1 ? 1 : countFan;
            var wide = _wideInv;
            var calDir = _castDir;

            // The row runs across the flattened aim. The start is shifted along that side axis by
            // wide times ((count >> 1) - 0.5), and each later shot steps back by wide. Example: 2
            // shots with wide 1.5 sit at +0.75 and -0.75. All shots share calDir and fly in
            // parallel.
            var tmp = calDir;
            tmp.y = 0;
            tmp.Normalize();
            var tempDir = tmp.rotateY(90);
            castPos += tempDir * wide * ((countFan >> 1) - 0.5f);

            for (int i = 0; i < countFan; i++) {
                if (i != 0) {
                    castPos += -tempDir * wide;
                }
                Game_CastObj cast;
                var go = fx_tool_pool.Instance.getFx(_castObjReplace, castPos);
                if (go != null) {
                    cast = go.GetComponent<Game_CastObj>();
                }
                else {
                    GameObject obj = Instantiate(_castObjReplace.loaded, castPos, Quaternion.identity);
                    cast = obj.GetComponent<Game_CastObj>();
                }
                cast._evtHit += hitFunc;
                castObjInit(cast, target, calDir);
                cast._evtEnd += endFunc;
                _role.notify("msg_on_castObj", _role, target, _skill, cast);
            }
        }

        /// <summary>
        /// Handles both a hit and the end of a flight. With hitOne set, it computes distance
        /// bonuses, applies the hit, may fire clones and stacks a weapon on the target. With no
        /// hitOne, it only plays the end sound. Hit effects and _endFire follow in both cases
        /// unless the target is immune.
        /// </summary>
        protected virtual void makeHit(string key, Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamageX, Vector3 castPos, Vector3 disVec) {
            if (hitOne != null) {
                float power = Ex.getProp(_skill.rRunData, eRoleSkillPropType.rangeDamage_x);
                float powerNear = Ex.getProp(_skill.rRunData, eRoleSkillPropType.nearDamage_x);
                int divide = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide);

                bool hitted = false;
                _sndHit.fmod_play(_role);
                float exDamage = 0;

                // The distance is horizontal only, from the cast point to the contact point.
                Vector3 dir = hitPos - castPos;
                dir.y = 0;
                float dis = dir.magnitude;

                // rangeDamage_x adds damage for each unit beyond _rangeDisFar and nearDamage_x for
                // each unit inside _rangeDisNear, and negative terms clamp to 0. Example: fixPower
                // 0.5, far distance 5 and dis 9 give 2 extra; with a near distance of 3 the near
                // term is 0.
                float fixPower = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(_skill.rRole, eRoleSkillPropType.rangeDamage_x, power, "msg_generic", _role, hitOne);
                if (0.0001f < fixPower || 0.0001f < powerNear) {
                    float distanceSub = dis - Vals.Inst._exVals._rangeDisFar;
                    exDamage += Ex.max(Ex.max(fixPower, 0) * distanceSub, 0); // 计算武器 rangeDamage_x
                    distanceSub = Vals.Inst._exVals._rangeDisNear - dis;
                    exDamage += Ex.max(Ex.max(powerNear, 0) * distanceSub, 0); // 计算武器 nearDamage_x
                    if (key.Equals("divide")) //分身
                        exDamage *= Ex.getProp(_skill.rRunData, eRoleSkillPropType.divideDamage_x);
                }
                else if (key.Equals("divide")) {
                    // For clones with no distance bonus, the extra equals divideDamage_x - 1, so a
                    // factor of 1.5 adds 0.5.
                    exDamage = Ex.getProp(_skill.rRunData, eRoleSkillPropType.divideDamage_x) - 1;
                }

                /// 计算飞行距离物理暴击（term_buff_moveLenthDefenceDamageUp）
                float termBuff = Game_GlbRtData.rGlbRoleConditionData(_role, "flyLenthFatalUp");
                // Adds dis times the condition value to fatalRate in the skill's run data before
                // onHit is called; fatalPower below follows the same pattern.
                if (termBuff > 0.001f) {
                    termBuff = dis * termBuff;
                    Ex.setProp(_skill.rRunData, eRoleSkillPropType.fatalRate, Ex.getProp(_skill.rRunData, eRoleSkillPropType.fatalRate) + termBuff); // 计算物理暴击
                }

                /// 计算飞行距离魔法暴击（term_buff_specialPowerMoveLenthDamageUp）
                termBuff = Game_GlbRtData.rGlbRoleConditionData(_role, "flyLenthFatalPowerUp");
                if (termBuff > 0.001f) {
                    termBuff = dis * termBuff;
                    Ex.setProp(_skill.rRunData, eRoleSkillPropType.fatalPower, Ex.getProp(_skill.rRunData, eRoleSkillPropType.fatalPower) + termBuff); // 计算魔法暴击
                }

                // The distance bonus and the projectile's own exDamageX are summed into one extra
                // damage value.
                hitted = Game_RoleSkill.onHit(_role, hitOne, _skill, exDamage + exDamageX, fly.rTrans.right, null, fly.onCastHitState, fly.rData);

                // Only non-clone shots fire clones, and only while the projectile's rHitCount is
                // below 2; the hit point and the projectile's right axis are passed as exData.
                if (divide > 0 && !key.Equals("divide") && fly.rHitCount < 2) {
                    fire("divide", _role, hitOne, _skill, hitPos, fly.rTrans.right);
                }

                // An immune target gets the disappear effect, if one is loaded, and the method
                // returns early, skipping hit effects and _endFire.
                if (hitOne.isSkillImmue(_skill)) {
                    if (_pfbDisappearObj.loaded == null)
                        return;
                    var pfbRep = _skill.getRepFx(_pfbDisappearObj);
                    var fx = fx_tool_pool.Instance.getFxWithDefaultGo(pfbRep, hitPos).GetComponent<Game_Fx>();
                    fx.setDir(disVec.normalized);
                    return;
                }
                // Effects from here on use the target's hit position rather than the contact
                // point.
                hitPos = hitOne.rHitPos;
                //打上武器
                if (hitted && stackPfb != null && stackPfb.loaded != null) {
                    int ascend = 0;
                    if (_useAscendToArrowStack) {
                        ascend = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.ascend);
                    }
                    var lastWeapons = hitOne.addArrowToStack(stackPfb.loaded, fly.rTrans.right, _skill, ascend);
                    _role.notify("msg_on_addArrowStack", _role, hitOne, _skill, lastWeapons);
                    hitOne.notify("msg_on_addArrowStack", _role, hitOne, _skill, lastWeapons);
                }
            }
            else {
                _sndObjEnd.fmod_play(_role);
            }

            // A hit prefab tagged cast_obj is spawned as a new projectile from _pfbHitObj itself,
            // not the skill's replacement, when the pool's busy check allows it.
            if (_pfbHitObj.loaded != null && _pfbHitObj.loaded.tag == eTag.cast_obj.ToString()) {
                if (SingletonUnity<fx_tool_pool>.Instance.CanLoadedFx(_pfbHitObj, EBusyLevel.Middle)) {
                    var go = fx_tool_pool.Instance.getFx(_pfbHitObj, hitPos);
                    if (go == null) {
                        go = Object.Instantiate(_pfbHitObj.loaded, hitPos, Quaternion.identity);
                    }
                    go.GetComponent<Game_CastObj>().init(_role, hitOne, _skill);
                }
            }
            else {
                // With _limitFxHit, a role already listed in _hitRoles gets no effect; the list is
                // cleared when the frame count changes, so each role gets at most one effect per
                // frame.
                if (_limitFxHit && hitOne && _hitRoles.Contains(hitOne.GetInstanceID())) {
                    //本帧该角色 已经受击一次特效了
                }
                else {
                    if (_limitFxHit) {
                        if (_curFrameCount != Time.frameCount) {
                            _curFrameCount = Time.frameCount;
                            _hitRoles.Clear();
                        }

                        if (hitOne) {
                            _hitRoles.Add(hitOne.GetInstanceID());
                        }
                    }

                    if (_pfbHitObj.loaded != null) {
                        var pfbRep = _skill.getRepFx(_pfbHitObj);
                        if (SingletonUnity<fx_tool_pool>.Instance.CanLoadedFx(pfbRep, EBusyLevel.Middle)) {
                            var go = fx_tool_pool.Instance.getFx(pfbRep, hitPos);

                            if (go == null) {
                                go = Object.Instantiate(pfbRep.loaded, hitPos, Quaternion.identity);
                            }

                            // The plain effect is turned along the shot direction and scaled from
                            // caster and target.
                            var fx = go.GetComponent<Game_Fx>();
                            fx.setDir(disVec.normalized);
                            fx.setScale(_role, hitOne);
                        }

                    }
                }
            }
            // Chained events named in _endFire run after every hit and flight end that immunity
            // does not cut short.
            if (Ex.isNotNull(_endFire)) {
                _skill.fireEvts(_endFire, _role, hitOne, _skill);
            }
        }

        /// <summary>
        /// Subclasses override this to change end-of-flight handling; here an end is treated
        /// exactly like a hit.
        /// </summary>
        protected virtual void flyEnd(string key, Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamageX, Vector3 castPos, Vector3 disVec) {
            makeHit(key, fly, hitPos, hitOne, stackPfb, exDamageX, castPos, disVec);
        }
    }
}
