/*
 * A hold-to-charge beam skill that fires one or more straight, evenly spaced beams in a locked
 * direction. coAction plays the start clip and then charges while input is held, draining mana,
 * growing a charge effect and extending the beam length. On release it plays the end clip, and the
 * shoot animation event spawns the beams and removes the charge effect. onMsg refreshes the aim
 * direction from the role's facing during the charge. stopAction and OnDestroy remove the charge
 * effect and stop the charge sound. The two getTotem methods estimate the full charge time and the
 * resulting reach from the same size and distance properties.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_BeamPulse : Game_RoleSkill_PressBase
    {
        [HeaderAttribute("-------")]
        [SerializeField]
        private string _shootEvtStr;

        [SerializeField]
        private RefGameObject _chargeFxPfb;

        [SerializeField]
        private RefGameObject _beamFxPfb;

        [SerializeField]
        private RefGameObject _hitFxPfb;

        [SerializeField]
        private ValMinMax _beamSize;

        [SerializeField]
        private float _beamDisInv = 10f;

        [SerializeField]
        private float _scalePerTime;

        [SerializeField]
        private float _lenPerTime;

        [HeaderAttribute("-audio-")]
        [SerializeField]
        [FMODUnity.EventRef]
        private string _sndReady;
        /// <summary>
        /// An instance id is appended in coAction so that each skill's charge sound can be stopped
        /// on its own.
        /// </summary>
        private string _readySndKey = "BeamPulse";

        private Game_Fx _chargeFx;
        private Vector3 _shootDir;

        /// <summary>
        /// If a target is given, the role first turns toward it on the horizontal plane. _shootDir
        /// is taken before that turn, so it is only updated afterwards by onMsg.
        /// </summary>
        public override IEnumerator coAction(Game_Role target)
        {
            openInput();
            _shootDir = _role.rwDir;
            _readySndKey += this.gameObject.GetInstanceID().ToString();
            _keepAction = true;

            setSkillSpeed(_clipStart, _clipEnd);
            if (target != null)
            {
                var newDir = target.rTrans.position - _role.rTrans.position;
                newDir.y = 0;
                _role.rwDir = newDir.normalized;
            }
            fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "press");

            if (_clipStart.isNotNull())
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart));
            }

            fireEvts("ready", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "ready");

            Ex.fmod_play(_readySndKey, _sndReady, Vector3.zero);
            _chargeFx = Game_ExFunc.instFx(getRepFx(_chargeFxPfb).loaded, _role.rAtkPos).GetComponent<Game_Fx>();
            int pierce = Ex.getPropInt(rRunData, eRoleSkillPropType.pierce);
            int reflect = Ex.getPropInt(rRunData, eRoleSkillPropType.reflect);

            int mulPower = Ex.getPropInt(rRunData, eRoleSkillPropType.mul);
            var mulX = Ex.getProp(rRunData, eRoleSkillPropType.mul_x);
            // Extra beam count. For example, mul 2 with mul_x 0.5 gives (int)3 = 3 beams.
            mulPower = (int)(mulPower * (1 + mulX));

            int fan = Ex.getPropInt(rRunData, eRoleSkillPropType.mul_fan);
            int spread = Ex.getPropInt(rRunData, eRoleSkillPropType.mul_spread);
            int parallel = Ex.getPropInt(rRunData, eRoleSkillPropType.mul_parallel);

            var size = Ex.getProp(rRunData, eRoleSkillPropType.size);
            // The size property scales both ends of the charge range. For example, a size of 0.5
            // turns a range of 1..2 into 1.5..3.
            float minSize = _beamSize._min * (1 + size);
            float maxSize = _beamSize._max * (1 + size);

            float oriBeamDis = Ex.getProp(rRunData, eRoleSkillPropType.beamDis);

            float pressTime = Ex.getProp(rRunData, eRoleSkillPropType.pressTime);

            float length = oriBeamDis;

            _chargeFx.rTrans.localScale *= minSize;
            var curSize = minSize;

            _waitTime = 0f;
            // Runs until _keepAction is cleared or mana runs out. Mathf.Lerp clamps its fraction,
            // so the size stops at maxSize. For example, min 1, max 3 and pressTime 2 at _waitTime
            // 1 give size 2. The length keeps following _waitTime; with beamDis 10 and _lenPerTime
            // 5 at _waitTime 1, it is 15.
            while (_keepAction)
            {
                if (!isManaOk(Time.smoothDeltaTime))
                    break;
                costMana(Time.smoothDeltaTime);
                move(false);
                _role.rwDir = _shootDir;
                _role.showHintDir(true, _shootDir);
                if (_waitTime < pressTime)
                {
                    // Charge speed is multiplied by 1 + _chargeUpRate, never below 0.1. Growth
                    // stops once pressTime is reached, though one step may overshoot it.
                    _waitTime += Glb.rGameDTime * (1f + _chargeUpRate).max(0.1f);
                }
                curSize = Mathf.Lerp(minSize, maxSize, _waitTime / pressTime);
                length = oriBeamDis + _lenPerTime * _waitTime;
                _chargeFx.rTrans.localScale = new Vector3(curSize, curSize, curSize);
                _chargeFx.rTrans.position = _role.rAtkPos;
                yield return null;
            }

            Ex.fmod_stop(_readySndKey);

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            cdReset();

            // Beam spacing grows with charge. For example, _beamDisInv 10, curSize 2 and maxSize 3
            // give a spacing of about 6.67.
            var curDisInv = Mathf.Lerp(0, _beamDisInv, curSize / maxSize);

            // The beams are fired only from the end clip's shoot event. Without an end clip, the
            // skill goes straight to stopAction.
            if (_clipEnd.isNotNull())
            {
                var waitTime = playAniWithEvts(_role, _clipEnd, target, (key) =>
                {
                    if (key == _shootEvtStr)
                    {
                        var shootPos = _role.rAtkPos;
                        var right = Vector3.Cross(Vector3.up, _shootDir);
                        // The start point shifts left so the row of beams is centred on the attack
                        // point. For 3 beams the offsets are -1, 0 and +1 spacing. For 4 beams
                        // they are -1.5, -0.5, 0.5 and 1.5.
                        if (fan == 0 && spread == 0)
                        {
                            if ((mulPower & 1) == 1)
                            {
                                shootPos += -right * curDisInv * (mulPower >> 1);
                            }
                            else
                            {
                                shootPos += -right * (curDisInv * ((mulPower >> 1) - 0.5f));
                            }
                        }

                        //平行射线
                        if (fan <= 0 && spread <= 0)
                        {
                            for (int k = 0; k < mulPower; k++)
                            {
                                var newShootPos = shootPos + right * k * curDisInv;
                                shootBeam(newShootPos, _shootDir, length, curSize);
                            }
                        }
                        endFx();
                    }
                });

                // Keeps the charge effect following the attack point until the end clip's duration
                // has passed. The shoot event may already have removed the effect.
                while (waitTime > 0)
                {
                    if (_chargeFx != null)
                    {
                        _chargeFx.rTrans.position = _role.rAtkPos;
                    }
                    waitTime -= Glb.rGameDTime;
                    yield return null;
                }
            }
            stopAction();
        }

        /// <summary>
        /// The effect is stretched to the beam's length, and its thickness is length times size.
        /// The hit test uses a flattened direction with width length * size / 6 over the full
        /// length. Every live target in it is hit, pushed from the beam's start, or along the
        /// role's facing if the offset is zero.
        /// </summary>
        void shootBeam(Vector3 shootPos, Vector3 dir, float length, float size)
        {
            var fx = Game_ExFunc.instFx(getRepFx(_beamFxPfb).loaded, shootPos).GetComponent<Game_Fx>();

            fx.setDir(dir);
            fx.rTrans.localScale = new Vector3(length, length * size, length * size);
            eLayer layer = Game_ExFunc.getOppositeLayerE(_role);
            dir.y = 0;
            Game_Role[] targets = getTargetListByForward(layer, shootPos, length * size / 6f, dir, length);
            if (targets.Length != 0)
            {
                foreach (var target in targets)
                {
                    if (target == null || !target.rIsAlive) continue;
                    var targetPos = target.rHitPos;
                    var offestVec = targetPos - shootPos;
                    if (offestVec == Vector3.zero)
                    {
                        offestVec = _role.rwDir;
                    }
                    onHit(_role, target, this, 0, offestVec, _hitFxPfb);
                }
            }
        }

        void OnDestroy()
        {
            endFx();
        }

        public override void stopAction(bool isCancel = false)
        {
            endFx();
            Ex.fmod_stop(_readySndKey);
            base.stopAction(isCancel);
        }

        /// <summary>
        /// Safe to call repeatedly, because the reference is cleared after the effect is destroyed.
        /// </summary>
        void endFx()
        {
            if (_chargeFx != null)
            {
                _chargeFx.gameObject.safeDestory();
                _chargeFx = null;
            }
        }

        public override object onMsg(params object[] rawData)
        {
            // Unity's overloaded null check is true after destruction, so the message is ignored
            // then.
            if (this == null)//测似有时this销毁后object:"msg_onTouchMove"这个消息会同时触发
            {
                return null;
            }

            base.onMsg(rawData);
            // Aim follows the role's facing as it stands after the base handling. coAction locks
            // the role's facing back to this direction every frame of the charge.
            _shootDir = _role.rwDir;
            return null;
        }
        /// <summary>
        /// Full charge time. For example, size range 1..3, _scalePerTime 0.5 and a rate of 1 give
        /// (3-1)/(0.5*1) = 4. The max(1) clamp keeps the result at 1 or more.
        /// </summary>
        public override float getTotemPressTime()
        {
            var keySize = eRoleSkillPropType.size;
            var size = Ex.getProp(rRunData, keySize);
            float minSize = _beamSize._min * (1 + size);
            float maxSize = _beamSize._max * (1 + size);

            var chargeUpRate = (1f + _chargeUpRate).max(0.1f);

            return ((maxSize - minSize) / (_scalePerTime * chargeUpRate)).max(1);
        }
        /// <summary>
        /// Reach after a full charge. For example, beamDis 10, a press time of 4 and _lenPerTime 5
        /// at a rate of 1 give 10 + 4*5 = 30. The result is never less than beamDis.
        /// </summary>
        public override float getTotemAtkDis()
        {
            var keyDis = eRoleSkillPropType.beamDis;
            var oriBeamDis = Ex.getProp(rRunData, keyDis);

            var chargeUpRate = (1f + _chargeUpRate).max(0.1f);

            return (oriBeamDis + getTotemPressTime() * _lenPerTime * chargeUpRate).max(oriBeamDis);
        }
    }
}
