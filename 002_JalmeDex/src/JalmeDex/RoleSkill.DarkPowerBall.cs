/*
 * Charges and fires a growing ball. After the start clip, the charge loop drains mana per second
 * while held. It scales a ball effect at the attack point between a minimum and a maximum size and
 * lengthens the fly distance with charge time. On release, the cooldown resets and the end clip
 * plays. When its shoot event fires, the charged distance and size are written into the run data
 * and the effects are removed. onMsg refreshes the aim that the loop reapplies every frame. The
 * getTotem methods estimate full-charge time and distance from the same fields.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
    public class Game_RoleSkill_DarkPowerBall : Game_RoleSkill_PressBase {
        /// <summary>
        /// Key for the charge sound; coAction appends the GameObject instance ID before playing it,
        /// and the same key is used to stop it.
        /// </summary>
        private string _readySndKey = "DarkPowerBall";

        [HeaderAttribute("-------")]
        [SerializeField]
        private string _shootEvtStr;

        [SerializeField]
        private RefGameObject _effectPfb1;

        [SerializeField]
        private RefGameObject _effectPfb2;

        /// <summary>
        /// Minimum and maximum ball scale before the skill's size bonus is applied.
        /// </summary>
        [SerializeField]
        private ValMinMax _ballSize;

        /// <summary>
        /// Scale growth per second; only the getTotem estimates read it, while the real charge
        /// grows by Lerp over pressTime.
        /// </summary>
        [SerializeField]
        private float _scalePerTime;

        /// <summary>
        /// Extra fly distance added per second of charge.
        /// </summary>
        [SerializeField]
        private float _disPerTime;

        [HeaderAttribute("-audio-")]

        [FMODUnity.EventRef]
        [SerializeField]
        private string _sndReady;

        private Game_Fx _fxBall;
        private Game_Fx _fxBase;
        private Vector3 _shootDir;

        public override IEnumerator coAction(Game_Role target) {
            openInput();
            // The aim is captured at the start; onMsg replaces it while charging.
            _shootDir = _role.rwDir;
            _readySndKey += gameObject.GetInstanceID();
            _keepAction = true;
            setSkillSpeed(_clipStart, _clipEnd);

            // With a target, the role first faces it along the ground plane.
            if (target != null) {
                Vector3 v = target.rTrans.position - _role.rTrans.position;
                v.y = 0;
                _role.rwDir = v.normalized;
            }

            fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "press");

            if (_clipStart.isNotNull()) {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart));
            }

            fireEvts("ready", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "ready");

            Ex.fmod_play(_readySndKey, _sndReady);

            _fxBall = Game_ExFunc.instFx(this.getRepFx(_effectPfb1).loaded, _role.rAtkPos, 1.0f).GetComponent<Game_Fx>();
            _fxBase = Game_ExFunc.instFx(getRepFx(_effectPfb2).loaded, (_role.rCenterPos).fitOnTerrain(), 1.0f).GetComponent<Game_Fx>();

            float pressTime = Ex.getProp(rRunData, eRoleSkillPropType.pressTime);
            float skillSize = Ex.getProp(rRunData, eRoleSkillPropType.size);
            // Both bounds are multiplied by 1 plus the size prop. For example, min 1, max 3 and
            // size 0.5 give 1.5 and 4.5.
            float minBallSize = _ballSize._min * (1.0f + skillSize);
            float maxBallSize = _ballSize._max * (1.0f + skillSize);
            float oriFlyDis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            float flyDis = oriFlyDis;
            _fxBall.rTrans.localScale *= minBallSize;
            float ballScale = minBallSize;
            // The charge speed multiplier is clamped to at least 0.1. For example, _chargeUpRate
            // -0.5 charges at half speed.
            float chargeUpRate = CommonCode.Ex.max(1.0f + _chargeUpRate, 0.1f);

            _waitTime = 0;

            while (_keepAction) {
                // Mana is checked and spent per frame as a rate times delta time; running short
                // releases the charge.
                if (!isManaOk(Glb.rGameDTime)) break;
                costMana(Glb.rGameDTime);
                _role.rwDir = _shootDir;
                _role.showHintDir(true, _shootDir);

                // _waitTime stops growing once it reaches pressTime, but can overshoot by one
                // frame. Mathf.Lerp clamps its factor to 1, so the ball stays at max size, while
                // flyDis uses the raw time.
                if (_waitTime < pressTime) {
                    _waitTime += Glb.rGameDTime * chargeUpRate;
                }

                ballScale = Mathf.Lerp(minBallSize, maxBallSize, _waitTime / pressTime);
                // For example, atkDis 10, _disPerTime 3 and 2 s of charge give a fly distance of
                // 16.
                flyDis = oriFlyDis + _disPerTime * _waitTime;
                _fxBall.rTrans.localScale = Vector3.one * ballScale;
                _fxBall.rTrans.position = _role.rAtkPos;
                _fxBase.rTrans.position = (_role.rCenterPos).fitOnTerrain();
                move(false);
                yield return null;
            }

            Ex.fmod_stop(_readySndKey);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // The cooldown starts at release, before the end clip plays.
            cdReset();

            if (_clipEnd.isNotNull()) {
                // At the shoot event, the size is stored as ballScale minus 1 because the size
                // prop is read back as a 1-plus factor.
                float waitTime = playAniWithEvts(_role, _clipEnd, target, key => {
                    if (key == _shootEvtStr) {
                        Ex.setProp(rRunData, eRoleSkillPropType.atkDis, flyDis, false);
                        Ex.setProp(rRunData, eRoleSkillPropType.size, ballScale - 1.0f, false);
                        endFx();
                    }
                });

                // Until the clip time runs out, the ball follows the attack point unless the shoot
                // event has already removed it.
                while (waitTime > 0) {
                    if (_fxBall != null) {
                        _fxBall.rTrans.position = _role.rAtkPos;
                    }
                    waitTime -= Glb.rGameDTime;
                    yield return null;
                }
            }

            stopAction(false);
        }

        void OnDestroy() {
            endFx();
        }

        /// <summary>
        /// Removes the effects and stops the charge sound before the base class teardown.
        /// </summary>
        public override void stopAction(bool isCancel) {
            endFx();
            Ex.fmod_stop(_readySndKey);
            base.stopAction(isCancel);
        }

        void endFx() {
            if (_fxBall != null) {
                _fxBall.gameObject.safeDestory();
                _fxBall = null;
            }

            if (_fxBase != null) {
                _fxBase.end();
                _fxBase = null;
            }
        }

        public override object onMsg(params object[] rawData) {
            if (this == null) return null;
            base.onMsg(rawData);
            _shootDir = _role.rwDir;
            return null;
        }

        /// <summary>
        /// Time to grow from min to max size at _scalePerTime per second times the charge rate, at
        /// least 1 s. For example, 1.5 to 4.5 at 1 per second and rate 1 gives 3 s.
        /// </summary>
        public override float getTotemPressTime() {
            float skillSize = Ex.getProp(rRunData, eRoleSkillPropType.size);
            float minBallSize = _ballSize._min * (1.0f + skillSize);
            float maxBallSize = _ballSize._max * (1.0f + skillSize);
            float chargeScale = CommonCode.Ex.max(1.0f + _chargeUpRate, 0.1f);
            return CommonCode.Ex.max((maxBallSize - minBallSize) / (_scalePerTime * chargeScale), 1.0f);
        }

        /// <summary>
        /// Base distance plus that time times _disPerTime times the charge rate, never below the
        /// base. For example, 10 + 3·3·1 = 19.
        /// </summary>
        public override float getTotemAtkDis() {
            float atkDis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            float chargeScale = CommonCode.Ex.max(1.0f + _chargeUpRate, 0.1f);
            return CommonCode.Ex.max(atkDis + getTotemPressTime() * _disPerTime * chargeScale, atkDis);
        }
    }
}
