/*
 * A tornado skill held around the caster. On start it plays the clip and spawns an effect at the
 * caster, scaled up by the aoe rune radius when allowed. Each loop pass grows the effect and pays
 * mana. Every _checkInv it gathers live opposite-layer roles within a radius that widens with
 * elapsed time. The loop runs while _keepAction holds and _monNum is below _maxMonNum, breaks when
 * mana is short, and then stopAction ends the effect. use needs an AI target unless a form type is
 * set, and releasing the key clears _keepAction. flyMon and fallMon are the two halves of the
 * motion controlRole runs in one pass. The role spirals up around the caster with a shrinking
 * radius, is flung away with a fly freeze, and then takes attack damage beside a landing effect.
 */
using System;
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
    public class Game_RoleSkill_DarkTornado : Game_RoleSkill {
        [HeaderAttribute("------")]
        [SerializeField]
        private string _clipName;

        [SerializeField]
        private RefGameObject _effectPfb1;

        [SerializeField]
        private RefGameObject _effectPfb2;

        /// <summary>
        /// The hold loop runs only while _monNum is below this, so 0 ends it immediately.
        /// </summary>
        [SerializeField]
        private int _maxMonNum;

        /// <summary>
        /// Seconds per growth step: scaleRate is elapsed time divided by this.
        /// </summary>
        [SerializeField]
        private float _timeUnit;

        /// <summary>
        /// Fraction of the initial effect scale added per growth step.
        /// </summary>
        [SerializeField]
        private float _rangeAddFxPerTime = 0.01f;

        /// <summary>
        /// Radius added to the skill's radius prop per growth step.
        /// </summary>
        [SerializeField]
        private float _rangeAddSkillPerTime = 0.01f;

        /// <summary>
        /// Seconds that must be exceeded between area checks.
        /// </summary>
        [SerializeField]
        private float _checkInv = 0.1f;

        [HeaderAttribute("-audio-")]

        [SerializeField]
        private Game_RoleAudio _sndShoot;

        private Game_Fx _fx;

        private Hashtable _flyCoSet = new Hashtable(5);
        private bool _keepAction;
        /// <summary>
        /// Reset to zero at the start of every action.
        /// </summary>
        private int _monNum;

        [HeaderAttribute("---Rotation Config---")]
        //每个目标被旋转所花时间
        [SerializeField]
        private float _rotateDuration;
        //旋转的高度
        [SerializeField]
        private float _rotateHeight;
        //旋转的圈数
        [SerializeField]
        private int _rotateCount;
        //降落点的随机半径范围
        [SerializeField]
        private float _fallPointRangeRadius;
        //从空中降落到地面的时长
        [SerializeField]
        private float _fallDuration;
        //降落时推力
        [SerializeField]
        private Vector3 _fallForce;

        public override bool isActionSkill() { return true; }

        protected void Update() {
            updateCd();
        }

        override public bool canUse() {
            // Form-type skills skip every check; otherwise the disableActionSkill prop, cooldown
            // and mana all gate use.
            if (getFormType() != eRoleSkill_FormType.none) return true;
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f) return false;
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;
            return true;
        }

        override public bool use(bool isKeyDown = true, params object[] msgData) {
            if (getFormType() != eRoleSkill_FormType.none) {
                if (!_role.action(this)) {
                    return false;
                }
                return true;
            }

            if (isKeyDown) {
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                // Without an AI target the skill does not start, so this path needs a role with an
                // AI.
                if (target == null) return false;

                //这里这样写只是为了后续考虑怪物技能类型加入非Action的情况，目前忽略这种情形
                return _role.action(this, target);
            } else {
                // Clearing the flag ends the hold loop on its next pass, and stopAction then runs
                // after one more frame.
                _keepAction = false;
                return false;
            }
        }

        public override IEnumerator coAction(Game_Role target) {
            _keepAction = true;
            _monNum = 0;

            Ex.fmod_play(_sndShoot, _role);

            // The run events fire only when a clip is configured.
            if (_clipName.isNotNull()) {
                _role.changeAni(_clipName, true, true);
                fireEvts("run", _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, "run");
            }

            if (getRepFx(_effectPfb1).loaded != null) {
                // The effect is placed at the caster's position without a parent, so it stays
                // where it spawned.
                _fx = GameObject.Instantiate(getRepFx(_effectPfb1).loaded, _role.transform.position, Quaternion.identity).GetComponent<Game_Fx>();

                float baseScale = 1.0f;

                if (rRuneTypeAllowed.Contains("aoe")) {
                    baseScale = Ex.getScaleBaseRadius(this);
                }

                Vector3 scale = _fx.transform.localScale * baseScale;
                _fx.transform.localScale = scale;
            }

            float skillTime = 0;
            float checkStamp = 0;
            // _fx stays null when no effect is loaded, so the scale falls back to one.
            Vector3 initScale = _fx != null ? _fx.transform.localScale : Vector3.one;

            while (_keepAction && _monNum < _maxMonNum) {
                // For example, with _timeUnit 1 after 3 s, the defaults scale the effect by 1.03
                // and widen the radius by 0.03.
                float scaleRate = skillTime / _timeUnit;
                if (_fx != null) _fx.transform.localScale = initScale * (1 + scaleRate * _rangeAddFxPerTime);

                // The comparison is strict, so a check runs on the pass after accumulated time
                // exceeds _checkInv.
                if (checkStamp > _checkInv) {
                    checkStamp = 0;

                    // Each check is centred on the caster's current position.
                    Vector3 point = _role.transform.position;
                    float skillRadius = Ex.getProp(rRunData, eRoleSkillPropType.radius) + scaleRate * _rangeAddSkillPerTime;
                    eLayer targetLayer = _role.getOppositeLayerE();
                    var list = getTargetListByArea(targetLayer, skillRadius, point);

                    if (list.Length > 0) {
                        foreach (var hitOne in list) {
                            if (hitOne == null || !hitOne.rIsAlive) continue;

                            var freezeStatus = hitOne.rFreezeStatus;
                        }
                    }
                }

                // Mana is checked and spent on every pass; running short ends the loop.
                if (!isManaOk()) {
                    break;
                }

                costMana();

                checkStamp += Time.fixedDeltaTime;
                skillTime += Time.fixedDeltaTime;
                yield return null;
            }

            yield return null;
            stopAction(false);
        }

        void OnDestroy() {
            endFx();
        }

        /// <summary>
        /// Ends the effect, resets the cooldown and fires "end"; isCancel is not passed to the
        /// listeners.
        /// </summary>
        public override void stopAction(bool isCancel) {
            endFx();
            cdReset();
            fireEvts("end", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        void endFx() {
            if (_fx != null) {
                _fx.end();
                _fx = null;
            }
        }

        /// <summary>
        /// Freezes the role with forceEx, plays its hit-fly clip, then sweeps it through
        /// _rotateCount full turns plus a random 100–300 degrees over _rotateDuration. The height
        /// rises linearly to _rotateHeight while the radius shrinks toward zero.
        /// </summary>
        IEnumerator flyMon(Game_Role hitOne) {
            hitOne.freeze(this, eRoleFreezeType.forceEx, true, this);
            hitOne.changeAni(hitOne.getBaseAni(eAniTypeBase.hitFly), true, true);
            Vector3 point = _role.transform.position;
            Vector3 targetPos = hitOne.transform.position;
            float rotateRadius = (point - targetPos).magnitude;
            var tempRadius = rotateRadius;
            float totalDegree = _rotateCount * 360 + UnityEngine.Random.Range(100f, 300f);
            // The start angle comes from the x offset over the distance. For example, an x offset
            // of 3 at distance 5 gives acos(0.6), about 53.13 degrees.
            float initDegree = Mathf.Acos(Mathf.Abs(point.x - targetPos.x) / tempRadius) * Mathf.Rad2Deg;
            float newX, newZ, newY;
            yield return CommonCode.Ex.fromTo(0, totalDegree, x => {
                newX = tempRadius * Mathf.Cos((x + initDegree) * Mathf.Deg2Rad) + point.x;
                newZ = tempRadius * Mathf.Sin((x + initDegree) * Mathf.Deg2Rad) + point.z;
                newY = x / totalDegree * _rotateHeight;
                hitOne.transform.position = new Vector3(newX, newY, newZ);
                // The radius is updated after each move, so the next step uses it. For example,
                // halfway through the sweep it becomes half the starting distance.
                tempRadius = (1 - x / totalDegree) * rotateRadius;
            }, _rotateDuration);
        }

        /// <summary>
        /// Releases the forceEx freeze and picks a random landing point in a square of
        /// ±_fallPointRangeRadius around the role. It pushes the role with a fly freeze whose
        /// callback clears bWait, then waits for that callback. Afterwards it applies the atk prop
        /// as damage and spawns the landing effect.
        /// </summary>
        IEnumerator fallMon(Game_Role hitOne) {
            hitOne.freeze(this, eRoleFreezeType.forceEx, false, this);
            Vector3 targetPos = hitOne.transform.position;
            float pointX = UnityEngine.Random.Range(targetPos.x - _fallPointRangeRadius, targetPos.x + _fallPointRangeRadius);
            float pointZ = UnityEngine.Random.Range(targetPos.z - _fallPointRangeRadius, targetPos.z + _fallPointRangeRadius);
            // Direction from the caster to the landing point on the ground plane, scaled by
            // _fallForce.z with _fallForce.y as its vertical part.
            Vector3 dir = new Vector3(pointX, 0, pointZ) - _role.rTrans.position;
            dir.y = 0;
            dir.Normalize();
            dir *= _fallForce.z;
            dir.y = _fallForce.y;
            bool bWait = true;
            hitOne.freeze(this, eRoleFreezeType.fly, true, dir, _fallDuration, 0f, true, (Action)(() => { bWait = false; }));

            while (bWait) {
                yield return null;
            }

            onHit(_role, hitOne, this, Ex.getProp(rRunData, eRoleSkillPropType.atk), Vector3.up);
            GameObject.Instantiate(_effectPfb2.loaded, hitOne.transform.position, Quaternion.identity).GetComponent<Game_Fx>();
        }

        /// <summary>
        /// Runs the spiral lift and the push-and-land phase back to back in one coroutine, with the
        /// same math as flyMon followed by fallMon.
        /// </summary>
        IEnumerator controlRole(Game_Role hitOne) {
            hitOne.freeze(this, eRoleFreezeType.forceEx, true, this);
            hitOne.changeAni(hitOne.getBaseAni(eAniTypeBase.hitFly), true, true);
            Vector3 point = _role.transform.position;
            Vector3 targetPos = hitOne.transform.position;
            float rotateRadius = (point - targetPos).magnitude;
            var tempRadius = rotateRadius;
            float totalDegree = _rotateCount * 360 + UnityEngine.Random.Range(100f, 300f);
            float initDegree = Mathf.Acos(Mathf.Abs(point.x - targetPos.x) / tempRadius) * Mathf.Rad2Deg;
            float newX, newZ, newY;
            yield return CommonCode.Ex.fromTo(0, totalDegree, x => {
                newX = tempRadius * Mathf.Cos((x + initDegree) * Mathf.Deg2Rad) + point.x;
                newZ = tempRadius * Mathf.Sin((x + initDegree) * Mathf.Deg2Rad) + point.z;
                newY = x / totalDegree * _rotateHeight;
                hitOne.transform.position = new Vector3(newX, newY, newZ);
                tempRadius = (1 - x / totalDegree) * rotateRadius;
            }, _rotateDuration);
            // The forceEx freeze is released before the fly freeze starts, so the two do not
            // overlap.
            hitOne.freeze(this, eRoleFreezeType.forceEx, false, this);
            targetPos = hitOne.transform.position;
            float pointX = UnityEngine.Random.Range(targetPos.x - _fallPointRangeRadius, targetPos.x + _fallPointRangeRadius);
            float pointZ = UnityEngine.Random.Range(targetPos.z - _fallPointRangeRadius, targetPos.z + _fallPointRangeRadius);
            Vector3 dir = new Vector3(pointX, 0, pointZ) - _role.rTrans.position;
            dir.y = 0;
            dir.Normalize();
            dir *= _fallForce.z;
            dir.y = _fallForce.y;
            bool bWait = true;
            hitOne.freeze(this, eRoleFreezeType.fly, true, dir, _fallDuration, 0f, true, (Action)(() => { bWait = false; }));

            while (bWait) {
                yield return null;
            }

            onHit(_role, hitOne, this, Ex.getProp(rRunData, eRoleSkillPropType.atk), Vector3.up);
            GameObject.Instantiate(_effectPfb2.loaded, hitOne.transform.position, Quaternion.identity).GetComponent<Game_Fx>();
        }
    }

}
