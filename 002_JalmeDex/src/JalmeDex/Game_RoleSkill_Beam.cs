/*
 * Runs a channelled beam skill for a game role. After a short ready animation, it fires one or
 * more beams every frame: along parallel lines, in a fan, or in a full circle that can spin. Each
 * beam is raycast against scene geometry so it can reflect, and boxed for enemy roles against a
 * pierce budget. coAction owns the loop: it reads the skill props once, moves the origin, and
 * eases the drawn direction toward _shootDir, which player input (through onMsg) or the
 * coAIChangeDir coroutine sets. Each frame's hits drive hit effects every frame, division messages
 * every _divideInv seconds, and mana cost plus damage once per tick. stopAction and OnDestroy tear
 * down the spawned objects, tween and coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;

namespace JalmeDex {

    public class Game_RoleSkill_Beam : Game_RoleSkill {

        //-ai-
        IEnumerator _coAIChangeDir;

        /// <summary>
        /// Bone names tried in order; the first bone the role has becomes the beam origin,
        /// otherwise the role's own position is used.
        /// </summary>
        [SerializeField]
        private string[] _castBone;

        /// <summary>
        /// _clipReady plays once before firing, and setSkillSpd adds its length to the skill
        /// duration; _clipName loops while the beam is live. An empty string skips either clip.
        /// </summary>
        [SerializeField]
        private string _clipReady, _clipName;

        /// <summary>
        /// _beamDisInv is the sideways spacing between parallel beams; _beamSize times the size
        /// bonus gives the hit box width.
        /// </summary>
        [SerializeField]
        private float _beamDisInv = 10, _beamSize = 1;

        [SerializeField]
        private RefGameObject _fxBeam;

        [SerializeField]
        private RefGameObject _fxBeamCast;

        [SerializeField]
        private RefGameObject _fxBeamEnd;

        [SerializeField]
        private RefGameObject _fxHit;

        /// <summary>
        /// _divideInv is the period of division messages, clamped by init to at most _checkInv;
        /// _checkInv is the base damage and mana tick; _fanAngle is the full width of fan mode in
        /// degrees.
        /// </summary>
        [SerializeField]
        private float _divideInv, _checkInv = 0.2f, _fanAngle = 60;

        /// <summary>
        /// Degrees per second that the circular spread mode spins; zero keeps it fixed.
        /// </summary>
        [SerializeField]
        private float _yRotSpeed;

        /// <summary>
        /// When set, Start launches coAction itself, and the loop re-reads the origin bone every
        /// frame.
        /// </summary>
        [SerializeField]
        private bool _autoOpen = false;

        /// <summary>
        /// Seconds between each 0.5 degree steering step in coAIChangeDir.
        /// </summary>
        [SerializeField]
        private float _aiChangeDirSpd = 0.01f;
        /// <summary>
        /// Set by onMsg under the skill's name. A positive value makes coAction schedule an
        /// automatic stop after that many seconds; -1 means no limit.
        /// </summary>
        private float _aiTimeOut = -1;

        //-audio-
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;
        /// <summary>
        /// Per-beam runtime objects, indexed by beam number and sized to the beam count in
        /// coAction. shootBeam fills slots lazily, and stopAction destroys them and nulls the
        /// arrays.
        /// </summary>
        Game_Fx_Beam[] _rtBeamList;
        Transform[] _rtBeamCastList;
        Transform[] _rtBeamEndList;

        /// <summary>
        /// Pooled hit effects reused from frame to frame; unused ones are parked at _outScreenPos
        /// rather than destroyed.
        /// </summary>
        List<Game_Fx> _rtHitFxList  = new List<Game_Fx>(32);
        private static readonly Vector3 _outScreenPos = new Vector3(0f, 1000f, 0);

        /// <summary>
        /// _size is 1 plus the size bonus and scales line width and effect scale; _openInput gates
        /// direction input until the ready clip has played.
        /// </summary>
        float _size;
        bool _openInput;
        /// <summary>
        /// Delayed call for the AI timeout, killed on stop.
        /// </summary>
        Tweener _aiTween;

        /// <summary>
        /// _shootDir is the aim the drawn beam direction eases toward, written by onMsg,
        /// coAIChangeDir and coAction; _logicSize is the full hit box width, halved by shootBeam.
        /// </summary>
        Vector3 _shootDir;
        float _logicSize;

        [Header("------")]
        [NonSerialized, ShowInInspector]
        static IEnumerable _boneList = Const._boneList;
        public override bool isActionSkill() {
            return true;
        }

        public override void init(Game_Role role) {
            base.init(role);
            // A zero or too long division period falls back to the tick length. For example,
            // _divideInv 0.5 with _checkInv 0.2 becomes 0.2.
            if(_divideInv == 0 || _divideInv > _checkInv) {
                _divideInv = _checkInv;
            }
        }

        protected void Update() {
            // Only the cooldown needs a per-frame tick here; the beam loop runs in coAction.
            updateCd();
        }

        public override bool canUse() {
            // With a form type set, every other check is skipped. The disableActionSkill prop
            // works as a flag: any value above 0.5 blocks use.
            if(getFormType() != eRoleSkill_FormType.none) {
                return true;
            }
            if(_role.getFData(false).getProp(eRolePropType.disableActionSkill, _role) > 0.5f) {
                return false;
            }
            if(!isCdOK()) {
                return false;
            }
            if(!isManaOk()) {
                return false;
            }
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData) {
            // In a form, a key press hands the skill straight to the role's action, with no target
            // or condition check.
            if(isKeyDown && getFormType() != eRoleSkill_FormType.none) {
                if(!_role.action(this)) {
                    return false;
                }
                return true;
            }
            //被动技能使用
            if(isKeyDown) {
                // The target comes from the role's AI when it has one, else null.
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;

                if(!checkUseCondition(target)) {
                    return false;
                }

                //-当符合ai释放模式时,朝向目标,目标超时时不变向
                string val = msgData.getVal(0, "");
                if(val == "AIMode") {
                    // Any earlier steering coroutine is stopped first, so this path never leaves
                    // two of them writing _shootDir.
                    if(_coAIChangeDir != null) {
                        StopCoroutine(_coAIChangeDir);
                    }
                    StartCoroutine(_coAIChangeDir = coAIChangeDir(target));
                }
                return _role.action(this, target);
            }
            else {
                // A key release stops the running action instead of starting one, so use(false)
                // doubles as the stop call for the AI timeout.
                _role.actionStop(this);
                return false;
            }
        }

        public override object onMsg(params object[] rawData) {
            // Unity's overloaded equality treats a destroyed component as null, so messages
            // arriving after destruction are dropped.
            if(this == null)
                return null;

            string msg = rawData.getVal(0, "");
            //1. 设置释放技能的方向
            if(msg.Equals("msg_setSkillData")) {
                // Direction input is ignored before the ready clip finishes and after stop.
                if(!_openInput) {
                    return null;
                }

                // The stick vector maps into camera space: x along the camera's right, y along its
                // flattened forward. For example, (1,1) normalizes to about (0.71,0.71), an aim
                // halfway between right and forward.
                Vector2 data = rawData.getVal(1, Vector2.zero);
                data.Normalize();

                Game_CamMgr rCam = Glb<Game_CamMgr>.Inst;
                Vector3 hor = rCam.rTrans.right * data.x;
                Vector3 near = rCam.rCamDirWithoutY* data.y;
                Vector3 dir =  hor+ near;
                // A zero vector keeps the previous aim, but the event below still fires and
                // carries the zero vector.
                if(dir != Vector3.zero) {
                    dir.Normalize();
                    _shootDir = dir;
                    _role.showHintDir(true, _shootDir);
                }
                fireEvts(msg, null, null, this, dir);
            }
            //2. 技能超时时间,若为-1,则不超时
            else if(msg.Equals(this.name)) {
                // A message named after this skill's GameObject carries the timeout; the default
                // of -1 disables it.
                _aiTimeOut = rawData.getVal(1, -1f);
            }

            return null;
        }

        /// <summary>
        /// ai自动更变方向
        /// 枪械默认是手动,但开启了技能系统后自动化
        /// </summary>
        IEnumerator coAIChangeDir(Game_Role target = null) {
            // The first aim snaps straight to a live target, or to the role's facing if there is
            // none. After that, steering is gradual.
            if(target == null || !target.rIsAlive) {
                _shootDir = _role.rwDir;
            }
            else
                _shootDir = target.rTrans.position - _role.rTrans.position;
            _shootDir.y = 0;
            _shootDir = _shootDir.normalized;
            while(true) {
                // Ends once the skill or the role is destroyed, or the role dies.
                if(this == null || _role == null || !_role.rIsAlive) {
                    yield break;
                }
                if(target == null || !target.rIsAlive) {
                    // A lost target asks the AI to pick a new one; with no target available, it
                    // polls every 0.2 s.
                    if(_role.rAi != null) {
                        _role.rAi.reTarget(null);
                        target = _role.rAi.rwTarget;
                    }

                    if(target == null || !target.rIsAlive) {
                        yield return new WaitForSeconds(0.2f);
                        continue;
                    }
                }

                Vector3 dir = target.rTrans.position - _role.rTrans.position;
                dir.y = 0;
                // Within 2 degrees the aim is left alone, and the loop waits one frame. Otherwise,
                // in Unity's coordinates, a positive cross product y means the target lies to the
                // right, and a positive 0.5 degree yaw turns toward it. WaitForSeconds resumes at
                // most once a frame, so at 60 fps the turn is at most about 30 degrees a second.
                var angle = Vector3.Angle(dir, _shootDir);
                if( angle > 2) {
                    var cross= Vector3.Cross(_shootDir, dir);
                    if(cross.y > 0) {
                        _shootDir = Quaternion.Euler(new Vector3(0, 0.5f, 0)) * _shootDir;
                    }
                    else {
                        _shootDir = Quaternion.Euler(new Vector3(0, -0.5f, 0)) * _shootDir;
                    }
                    _role.showHintDir(true, _shootDir);
                    // Sends the same event as player input, so listeners see one message shape for
                    // both.
                    fireEvts("msg_setSkillData", null, null, this, _shootDir);
                    yield return new WaitForSeconds( _aiChangeDirSpd);
                }
                else {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// The timeout reuses the key-release branch of use.
        /// </summary>
        private void aiTimeOutStop() {
            use(false);
        }

        private void setSkillSpd() {
            // Order matters: the duration is reset, the ready clip's length is added, then speed
            // is recomputed from that total.
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipReady);
            calculateSkillSpd();
        }

        private void Start() {
            // Auto-open skills start their loop on their own, aimed at the AI's current target, so
            // the role must have an AI here.
            if(_autoOpen) {
                StartCoroutine(coAction(_role.rAi.rwTarget));
            }
        }

        private void OnDestroy() {
            // Destroys everything the beam spawned, since those objects are instantiated without a
            // parent and would outlive this component.
            if(_rtBeamList != null) {
                for(int i = 0; i < _rtBeamList.Length; i++) {
                    Game_Fx_Beam obj = _rtBeamList[i];
                    if(obj == null) {
                        continue;
                    }
                    CommonCode.Ex_GameObject.safeDestory(obj.gameObject);
                }
                _rtBeamList = null;
            }
            if(_rtBeamCastList != null) {
                for(int i = 0; i < _rtBeamCastList.Length; i++) {
                    Transform obj = _rtBeamCastList[i];
                    if(obj == null) {
                        continue;
                    }
                    CommonCode.Ex_GameObject.safeDestory(obj.gameObject);
                }
                _rtBeamCastList = null;
            }
            if(_rtBeamEndList != null) {
                for(int i = 0; i < _rtBeamEndList.Length; i++) {
                    Transform obj = _rtBeamEndList[i];
                    if(obj == null) {
                        continue;
                    }
                    CommonCode.Ex_GameObject.safeDestory(obj.gameObject);
                }
                _rtBeamEndList = null;
            }
            
            // Pooled hit effects are destroyed here, unlike stopAction, which only hides them.
            delAllHitFx();
            if(_coAIChangeDir != null) {
                StopCoroutine(_coAIChangeDir);
                _coAIChangeDir = null;
            }
            if(_aiTween != null) {
                _aiTween.Kill();
                _aiTween = null;
            }
        }

        public override IEnumerator coAction(Game_Role target) {
            // Input stays closed until the ready clip ends; speed is computed after a 0.1 s wait.
            _openInput = false;
            yield return new WaitForSeconds(0.1f);
            setSkillSpd();
            if(_aiTimeOut > 0) {
                // The lambda checks _aiTween because stopAction kills and nulls it; a cleared
                // handle means the skill has already stopped.
                _aiTween = CommonCode.Ex.delayCall(_aiTimeOut, () => {
                    if(_aiTween == null)
                        return;
                    aiTimeOutStop();
                });
            }

            if(target != null) {
                _role.faceTo(target);
            }

            //播放准备动作
            if(_clipReady.Length > 0) {
                // Waits for the length returned by the ready clip before firing.
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipReady));
            }
            _openInput = true;
            if(_clipName.Length > 0) {
                _role.changeAni(_clipName, true);
            }

            yield return null;

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            // The origin is the first available cast bone, else the role's position.
            Vector3 shootPos = _role.rTrans.position;
            for(int i = 0; i < _castBone.Length; i++) {
                if(_role.hasBone(_castBone[i])) {
                    shootPos = _role.getBonePos(_castBone[i]);
                    break;
                }
            }
            //-计算方向上的位移
            Vector3 shootPosInit;

            // Without a target, the aim is one unit along the role's facing. The direction is
            // flattened, and shootDirRight, the cross of up with it, is its right-hand ground
            // perpendicular, used to space parallel beams.
            Vector3 targetPos = target != null ? target.rCenterPos : shootPos + _role.rwDir;
            _shootDir = targetPos - shootPos;
            _shootDir.y = 0;
            _shootDir.Normalize();
            Vector3 shootDirRight = Vector3.Cross(Vector3.up, _shootDir);

            //计算技能增益
            int pierce = rRunData.getPropInt(eRoleSkillPropType.pierce);
            int reflect = rRunData.getPropInt(eRoleSkillPropType.reflect);
            int mulPower = rRunData.getPropInt(eRoleSkillPropType.mul);
            float mulPower_x = rRunData.getProp(eRoleSkillPropType.mul_x);
            mulPower = (int)(mulPower * (1 + mulPower_x));
            int fan = rRunData.getPropInt(eRoleSkillPropType.mul_fan);
            int spread = rRunData.getPropInt(eRoleSkillPropType.mul_spread);
            int parallel = rRunData.getPropInt(eRoleSkillPropType.mul_parallel);
            
            float beamDis = rRunData.getProp(eRoleSkillPropType.beamDis);
            // Size bonuses at or below 0.001 are ignored. A bonus of 0.5 gives _size 1.5 and, with
            // _beamSize 1, a hit box 1.5 wide.
            _size = 1;
            float sizeInc = rRunData.getProp(eRoleSkillPropType.size);
            if(sizeInc > 0.001f) {
                _size += sizeInc;
            }
            _logicSize = _beamSize * _size;
            // Fresh arrays are made for each cast; shootBeam builds the beams in them lazily.
            _rtBeamList = new Game_Fx_Beam[mulPower];
            _rtBeamCastList = new Transform[mulPower];
            _rtBeamEndList = new Transform[mulPower];

            // Local copy of the spacing field.
            float _beamDisInv = this._beamDisInv;

            shootPosInit = shootPos;
            if(fan == 0 && spread == 0) {
                // Parallel beams are centred on the aim line. With 3 beams at spacing 10 the first
                // starts 10 to the left, giving offsets -10, 0, 10. With an even count the start
                // shifts by (count/2 - 0.5) * spacing.
                if((mulPower & 1) != 0) {//odd
                    shootPosInit += (-shootDirRight * _beamDisInv) * (mulPower >> 1);
                }
                else {
                    // With 4 beams at spacing 10, the start is 15 to the left, giving offsets -15,
                    // -5, 5 and 15.
                    shootPosInit += (-shootDirRight * (_beamDisInv * ((mulPower >> 1) - 0.5f)));//旋转半个光束
                }
            }

            Vector3 dir = _shootDir;
            _role.showHintDir(true, dir);
            // curYRot accumulates the spread spin; checkStamp counts down to the next damage tick
            // and divideStamp to the next division message. Both start at zero, so the first pass
            // does both.
            float curYRot = 0;
            float checkStamp = 0;
            float divideStamp = 0;

            // One entry per beam-role hit across all beams this frame, so a role crossed by two
            // beams appears twice. That total count is what getOverlapDamage receives.
            List<KeyValuePair<Game_Role, Vector3>> totalHitList = new(32);
            HashSet<Game_Role> totalHitSet = new();
            // Unity's bool conversion ends the loop once the role or this component is destroyed.
            while(_role && this) {
                //1.更新目标位置
                if(_autoOpen) {
                    // Auto-open skills recompute the origin every frame.
                    shootPos = _role.rTrans.position;
                    for(int i = 0; i < _castBone.Length; i++) {
                        if(_role.hasBone(_castBone[i])) {
                            shootPos = _role.getBonePos(_castBone[i]);
                            break;
                        }
                    }
                    shootPosInit = shootPos;
                    if(fan == 0 && spread == 0) {
                        if((mulPower & 1) != 0) {//odd
                            shootPosInit += (-shootDirRight * _beamDisInv) * (mulPower >> 1);
                        }
                        else {
                            shootPosInit += (-shootDirRight * (_beamDisInv * ((mulPower >> 1) - 0.5f)));//旋转半个光束
                        }
                    }
                }

                
                //更新射击方向和起点
                if(dir != _shootDir || shootPos != _role.rTrans.position) {
                    // Runs when the aim or position changed. The check compares against the role's
                    // position, not the bone's, so once the origin is a bone at a different spot,
                    // this branch runs every frame.
                    shootPos = _role.rTrans.position;
                    for(int i = 0; i < _castBone.Length; i++) {
                        if(_role.hasBone(_castBone[i])) {
                            shootPos = _role.getBonePos(_castBone[i]);
                            break;
                        }
                    }
                    // The drawn aim turns at 12.56 radians per second, scaled by Glb.rGameDTime,
                    // and snaps once within 0.1 degree. At 60 fps that is about 0.21 radians,
                    // roughly 12 degrees, per frame.
                    if(Vector3.Angle(dir, _shootDir) > 0.1f) {
                        dir = Vector3.RotateTowards(dir, _shootDir, 12.56f * Glb.rGameDTime, 10000);
                    }
                    else {
                        dir = _shootDir;
                    }
                    shootDirRight = Vector3.Cross(Vector3.up, dir);
                    shootPosInit = shootPos;
                    if(fan == 0 && spread == 0) {
                        if((mulPower & 1) != 0) {//odd
                            shootPosInit += (-shootDirRight * _beamDisInv) * (mulPower >> 1);
                        }
                        else {
                            shootPosInit += (-shootDirRight * (_beamDisInv * ((mulPower >> 1) - 0.5f)));//旋转半个光束
                        }
                    }
                }
                //2.生成光束
                totalHitList.Clear();
                // Fan mode spreads beams evenly across _fanAngle about Y. For example, 3 beams
                // over 60 degrees sit at offsets 30, 0 and -30. Indices are passed negated to mark
                // fan beams.
                if(fan > 0) {
                    fan = mulPower;
                    fan = fan.max(1);
                    float perAngle = _fanAngle / (fan - 1);
                    Vector3 dir1 = CommonCode.Ex.rotateY(dir, _fanAngle * 0.5f);
                    for(int i = 0; i < fan; i++) {
                        if(i != 0) {
                            dir1 = CommonCode.Ex.rotateY(dir1, -perAngle);
                        }
                        shootBeam(totalHitList, -i, shootPosInit, dir1, pierce, reflect, beamDis);
                    }
                }
                else if(spread > 0) {

                    //角度偏移
                    if( Mathf.Abs(_yRotSpeed) > 0) {
                        curYRot += _yRotSpeed * Time.smoothDeltaTime;
                        if(curYRot > 360) {
                            curYRot -= 360;
                        }
                        else if(curYRot < -360) {
                            curYRot += 360;
                        }
                    }
                    spread = mulPower;
                    spread = spread.max(1);
                    float perAngle = 360f / spread;
                    Vector3 dir1 = CommonCode.Ex.rotateY(dir, curYRot);
                    for(int i = 0; i < spread; i++) {
                        if(i != 0) {
                            dir1 = CommonCode.Ex.rotateY(dir1, -perAngle);
                        }
                        shootBeam(totalHitList, -i, shootPosInit, dir1, pierce, reflect, beamDis);
                    }
                }
                else {
                    // Parallel mode: beam i starts i spacings to the right of the leftmost start
                    // computed above.
                    for(int i = 0; i < mulPower; i++) {
                        Vector3 shootPosInit1 = shootPosInit + shootDirRight * i * _beamDisInv;
                        shootBeam(totalHitList, i, shootPosInit1, dir, pierce, reflect, beamDis);
                    }
                }
                //3.矫正命中特效的个数
                hideAllHitFx(_rtHitFxList);
                int hitIndex = 0;
                foreach(var pair in totalHitList) {
                    var hitRole = pair.Key;
                    if(hitRole == null || !hitRole.rIsAlive)
                        continue;
                    var fx = getHitFx(hitIndex, _rtHitFxList);
                    //-显示击中特效
                    fx.transform.position = hitRole.rHitPos;
                    fx.setScale(hitRole, _role);
                    hitIndex++;
                }
                // Division messages go out every _divideInv seconds, one per live hit, each
                // carrying the direction from the origin to the hit point.
                divideStamp -= Glb.rGameDTime;
                if(divideStamp < 0) {
                    divideStamp = _divideInv;
                    if(totalHitList.Count > 0) {
                        foreach(var pair in totalHitList) {
                            var hitRole = pair.Key;
                            if(hitRole == null || !hitRole.rIsAlive)
                                continue;
                            Vector3 delta = hitRole.rHitPos - shootPos;
                            Vector3 dir1 = delta.normalized;
                            _role.notify("msg_on_beamDivision", _role, hitRole, this, dir1);
                        }
                    }
                }
                // Between ticks the frame ends here, so mana cost and damage happen only once per
                // tick.
                if(checkStamp > 0) {
                    checkStamp -= Glb.rGameDTime;

                    yield return null;
                    continue;
                }
                calculateSkillSpd();
                // The tick shrinks as animation speed rises and never goes below 0.1 s. With
                // _checkInv 0.2 and a scale of 4, 0.05 is raised to 0.1.
                checkStamp = _checkInv / getAniScale();
                checkStamp = checkStamp.max(0.1f);
                // mana不足 & 无动作转发
                if(!isManaOk()) {
                    break;
                }
                // Running out of mana leaves the loop and ends the skill; otherwise each tick
                // costs mana and raises a cast event.
                costMana();
                _role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir); //攻击事件
                //-兼容被动技能
                if(totalHitList.Count > 0) {
                    // Damage per hit comes from getOverlapDamage using the total hit count. Each
                    // live hit then plays the hit sound and applies onHit with its beam direction.
                    float perOverlapDamage = getOverlapDamage(totalHitList.Count);
                    foreach(var pair in totalHitList) {
                        Game_Role hitRole = pair.Key;
                        Vector3 vInfo = pair.Value;
                        if(hitRole == null || !hitRole.rIsAlive)
                            continue;
                        Ex.fmod_play(_sndHit, _role, default, null);
                        onHit(_role, hitRole, this, perOverlapDamage, vInfo); //击中事件
                    }
                }
                yield return null;
            }
            //兼容立即失效
            hideAllHitFx(_rtHitFxList);
            stopAction(false);
        }

        /// <summary>
        /// Draws one beam and appends its hits. A negative index marks a fan or spread beam, and
        /// its absolute value picks the slot. The beam raycasts the scene layer, reflects off
        /// surfaces up to reflect times, and box-checks each segment for enemies. totalLen is the
        /// remaining length, cut by each wall-hit segment. pierce counts the extra roles it can
        /// pass; once it goes negative, the beam ends at that role.
        /// </summary>
        void shootBeam(List<KeyValuePair<Game_Role, Vector3>> totalHitList,  int index, Vector3 shootPos, Vector3 dir, int pierce, int reflect, float totalLen) {
            bool back = index < 0;
            index = index.abs();
            // The arrays are null after stopAction, so a late call draws nothing.
            if(_rtBeamList == null) {
                return;
            }
            Game_Fx_Beam rtBeam = _rtBeamList[index];
            if(rtBeam == null) {
                // Created lazily; the line width is set from _size only at creation.
                var objGO = UnityEngine.Object.Instantiate(getRepFx(_fxBeam).loaded);
                rtBeam = objGO.GetComponent<Game_Fx_Beam>();
                _rtBeamList[index] = rtBeam;
                objGO.GetComponent<LineRenderer>().startWidth = _size;
                objGO.GetComponent<LineRenderer>().endWidth = _size;
            }

            //-光束发射点
            var beamCast = back ? _rtBeamCastList[0] : _rtBeamCastList[index];
            if(beamCast == null) {
                beamCast = UnityEngine.Object.Instantiate(getRepFx(_fxBeamCast).loaded).transform;
                _rtBeamCastList[index] = beamCast;

                beamCast.position = shootPos;
                // Scale grows by _size once, at creation.
                beamCast.localScale *= _size;
            }
            else {
                beamCast.position = shootPos;
            }
            //-光束结束点
            var beamEnd = _rtBeamEndList[index];
            if(beamEnd == null) {
                beamEnd = UnityEngine.Object.Instantiate(getRepFx(_fxBeamEnd).loaded).transform;
                _rtBeamEndList[index] = beamEnd;
                beamEnd.localScale *= _size;
            }
            rtBeam.rPosList.Clear();
            rtBeam.rPosList.Add(shootPos);

            Vector3 curShootPos = shootPos;
            Vector3 shootDir1 = dir;
            // Runs up to reflect+1 segments, with i = -1 for the first, unreflected one. With
            // reflect 2, up to three segments.
            for(int i = -1; i < reflect; i++) {
                bool hitScene = false;
                //-1.射线检测
                RaycastHit hit;
                // Only the scene layer stops the beam; roles are found by the box check below.
                if(Physics.Raycast(curShootPos, shootDir1, out hit, totalLen, CommonCode.Ex.toBit(eLayer.scene))) {
                    beamEnd.position = hit.point;
                    hitScene = true;
                }
                //-2.做出一条细长的检测盒子,1次攻击范围 / 检查起点 / 分割段数 / 射击方向
                Vector3 hitPos = hitScene ? hit.point - shootDir1 * 0.1f : curShootPos + shootDir1 * totalLen;
                float hitDis = (hitPos - curShootPos).magnitude;
                // Half of _logicSize is passed as the box size.
                var size = _logicSize / 2f;
                Game_Role[] hits = getTargetListByForward(Game_ExFunc.getOppositeLayerE(_role), curShootPos, size, shootDir1, hitDis, true);
                
                if(hitScene) {
                    // Only wall-hit segments use up length, since a segment ending in open air
                    // breaks the loop below.
                    totalLen -= hitDis;
                }
                for(int ii = 0; ii < hits.Length; ii++) {
                    Game_Role hitRole = hits[ii];
                    if(hitRole == null || !hitRole.rIsAlive)
                        continue;

                    //需要加击中特效
                    totalHitList.Add(Vals.pair(hitRole, shootDir1));

                    //-1.调整穿透数
                    pierce--;
                    if(pierce < 0) {
                        float dis = (hitRole.rHitPos - curShootPos).magnitude;
                        Vector3 hitPos1 = curShootPos + shootDir1 * dis;

                        rtBeam.rPosList.Add(hitPos1);
                        beamEnd.position = hitPos1;
                        rtBeam.beamPos();
                        rtBeam.wBeamWidth = 1;
                        return;
                    }
                }
                //-2.调整反射
                curShootPos = hitPos;
                // Reflects about the surface normal for the next segment. Without a scene hit the
                // loop breaks right after, so that direction goes unused.
                Vector3 norm = hit.normal;
                norm.Normalize();
                shootDir1 = Vector3.Reflect(shootDir1, norm);

                Vector3 hitPos2 = hitPos;
                rtBeam.rPosList.Add(hitPos2);
                if(!hitScene) {
                    beamEnd.position = hitPos;
                    break;
                }
                continue;
            }
            // Reached once every reflection is spent or the last segment ended in open air.
            rtBeam.beamPos();
            rtBeam.wBeamWidth = 1;
        }

        /// <summary>
        /// Returns the pooled effect at index, creating and appending one when the pool is short.
        /// Callers count up from 0, so the pool grows one at a time.
        /// </summary>
        Game_Fx getHitFx(int index, List<Game_Fx> rtHitFxList) {
            if(index < rtHitFxList.Count) {
                return rtHitFxList[index];
            }
            else {
                var objGO = UnityEngine.Object.Instantiate(getRepFx(_fxHit).loaded);
                var fx = objGO.GetComponent<Game_Fx>();
                rtHitFxList.Add(fx);
                return fx;
            }
        }

        void hideAllHitFx(List<Game_Fx> rtHitFxList) {
            // Null entries are removed before the remaining effects are parked off screen.
            rtHitFxList.removeNull();
            foreach(var fx in rtHitFxList) {
                fx.transform.position = _outScreenPos;
            }
        }

        void delAllHitFx() {
            // Called from OnDestroy; destroyed entries are skipped.
            foreach(var fx in _rtHitFxList) {
                if(fx == null)
                    continue;
                CommonCode.Ex_GameObject.safeDestory(fx.gameObject);
            }
        }

        public override void stopAction(bool isCancel) {
           
            // Ends a cast: hides the aim hint, closes input, starts the cooldown, destroys the
            // beam objects, fires the end events, then stops steering and the timeout.
            _role.showHintDir(false, default);
            _openInput = false;
            cdReset();

            // Object cleanup runs only while _rtBeamList is set, so a second call skips it but
            // still fires the end events.
            if(_rtBeamList != null) {
                for(int i = 0; i < _rtBeamList.Length; i++) {
                    Game_Fx_Beam obj = _rtBeamList[i];
                    if(obj == null) {
                        continue;
                    }
                    CommonCode.Ex_GameObject.safeDestory(obj.gameObject);
                }
                _rtBeamList = null;
                for(int i = 0; i < _rtBeamCastList.Length; i++) {
                    Transform obj = _rtBeamCastList[i];
                    if(!obj) {
                        continue;
                    }
                    CommonCode.Ex_GameObject.safeDestory(obj.gameObject);
                }
                _rtBeamCastList = null;
                for(int i = 0; i < _rtBeamEndList.Length; i++) {
                    Transform obj = _rtBeamEndList[i];
                    if(obj == null) {
                        continue;
                    }
                    CommonCode.Ex_GameObject.safeDestory(obj.gameObject);
                }
                _rtBeamEndList = null;
                
                hideAllHitFx(_rtHitFxList);
            }

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");

            if(_coAIChangeDir != null) {
                StopCoroutine(_coAIChangeDir);
                _coAIChangeDir = null;
            }
            if(_aiTween != null) {
                _aiTween.Kill();
                _aiTween = null;
            }
        }
    }

}
