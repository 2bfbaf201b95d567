/*
 * Drives one summoned ghost sword that circles its summoner (or a portal role when one is set),
 * picks targets from a shared list, flies to them, strikes over and over, and then returns to
 * circling. initialize must run first: it places the ghost, reads the element type, spawns a
 * hidden combat entity whose stats and skill deliver the hits, and starts the orbit coroutine. The
 * coroutines hand control to each other: orbit → approach → attack → approach or return → orbit.
 * Update keeps the entity on the ghost's position and turns the ghost toward the camera, and
 * destroy releases effects, tweens, sound and the entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_GhostAtk_ghost : MonoBehaviour
    {
        [SerializeField]
        public RefGameObject _entityPfb;

        [SerializeField]
        private RefGameObject[] _entitySkillPfbList;

        [SerializeField]
        private TrailRenderer[] _trailList;

        [SerializeField]
        private tk2dSprite _sprite;

        /// <summary>
        /// Types 1 to 4 select a suffix here at index _type-1, and that suffix names both the
        /// sprite and the entity skill resource; type 0 keeps the defaults.
        /// </summary>
        private string[] _typeList = {"_fire","_ice","_thunder","_poison"};

        /// <summary>
        /// Seconds between target searches while orbiting.
        /// </summary>
        [SerializeField]
        private float _checkTargetInv=0.1f;

        /// <summary>
        /// Degrees of orbit per second; the same value also advances the clock that times height
        /// changes.
        /// </summary>
        [SerializeField]
        private float _aroundSpeed=180f;

        [SerializeField]
        private float _centerHeight=1.5f;
        [SerializeField]
        private float _minHeight=0.5f;
        [SerializeField]
        private float _maxHeight=2.3f;
        [SerializeField]
        private float _rotateTime=0.5f;
        [SerializeField]
        private float _moveInitSpeed=3f;
        [SerializeField]
        private float _moveMaxSpeed=5f;
        /// <summary>
        /// Added per second of approach time to _moveInitSpeed and capped by _moveMaxSpeed; at 0
        /// the approach speed stays at _moveInitSpeed.
        /// </summary>
        [SerializeField]
        private float _moveAccelerated=0f;
        /// <summary>
        /// Horizontal distance at which the approach switches to attacking; it is compared squared,
        /// so 1.5 becomes 2.25.
        /// </summary>
        [SerializeField]
        private float _atkRange=1.5f;
        /// <summary>
        /// Z tilt that the sword swings to during a strike; its sign follows the sprite's facing.
        /// </summary>
        [SerializeField]
        private float _atkAngle=90f;
        /// <summary>
        /// Distance travelled in each up or down bob during the approach.
        /// </summary>
        [SerializeField]
        private ValMinMax _moveDisOffset;
        [SerializeField]
        private ValMinMax _moveHeightOffset;
        [SerializeField]
        private AnimationCurve upMoveCurve;
        [SerializeField]
        private AnimationCurve downMoveCurve;

        [SerializeField]
        private ValMinMax _targetOffset;
        /// <summary>
        /// Recoil after each hit: _backHeight sets the height above the strike point and _backDis
        /// the horizontal distance away from it.
        /// </summary>
        [SerializeField]
        private ValMinMax _backHeight;
        [SerializeField]
        private ValMinMax _backDis;
        [SerializeField]
        private float _actionTime;
        [SerializeField]
        private AnimationCurve _actionCurve;
        [SerializeField]
        private float _backTime;
        [SerializeField]
        private AnimationCurve _backCurve;

        /// <summary>
        /// Orbit radius; initialize replaces it with twice the portal's collider size.
        /// </summary>
        private float _radius=1.5f;

        [SerializeField]
        private RefGameObject[] _startFxPfb;
        [SerializeField]
        private RefGameObject[] _endFxPfb;
        [SerializeField]
        private RefGameObject _hitFx;

        [Header("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndAround;
        [SerializeField]
        private Game_RoleAudio _sndAtk;
        
        
        /// <summary>
        /// Orbit angle at spawn, which is also the slot the ghost returns to after going back.
        /// </summary>
        private float _initAngle;
        private float _angle;
        private Transform _camTrans;
        private Game_RoleSkill _skill;
        private Game_Role _summoner;
        private Game_Role _portal;

        private Game_Role _entity;
        /// <summary>
        /// Element type read from the skill's summonType property; 0 means no element.
        /// </summary>
        private int _type=0;
        private Game_Role _curTarget;
        private TrailRenderer _trail;

        /// <summary>
        /// Shared with other ghosts; each TargetInfo counts how many ghosts have picked that
        /// target.
        /// </summary>
        private List<TargetInfo> _targetList;
        private Transform _body;
        private Transform _trans;
        /// <summary>
        /// Kept so destroy can kill these tweens, and so a new sprite flip waits until the running
        /// one has finished.
        /// </summary>
        private Tweener _lifeTween_goBack;
        private Tweener _lifeTween_rotateSprite;
        private bool _spriteRightDir=true;
        /// <summary>
        /// OnDestroy calls destroy, and destroy destroys this GameObject; this flag makes the
        /// second call return at once.
        /// </summary>
        private bool _destoryOnce;
        /// <summary>
        /// Orbit centre height, which is the followed role's Y plus _centerHeight, refreshed every
        /// Update.
        /// </summary>
        private Vector3 _followHeight;

        /// <summary>
        /// Entry point after spawning: stores the skill, portal and shared target list, then sets
        /// up the ghost. The portal must be non-null, because the private initialize reads its
        /// collider size and position.
        /// </summary>
        public void initialize(Game_RoleSkill skill, float angle, List<TargetInfo> targetList, Game_Role portal)
        {
            _summoner = skill.rRole;
            _portal = portal;
            _skill = skill;
            _targetList = targetList;
            _initAngle = angle;
            _angle = angle;
            initialize();
        }

        public Game_Role Entity
        {
            get
            {
                return _entity;
            }
        }

        /// <summary>
        /// Returns the portal when it exists (Unity's null check treats a destroyed object as
        /// missing), otherwise the summoner.
        /// </summary>
        private Game_Role getSummoner()
        {
            if (!_portal)
            {
                return _summoner;
            }
            return _portal;

        }

        /// <summary>
        /// Order matters here: _trans and _body are cached before anything moves, and _type is read
        /// before createEntity and the sprite and trail choice use it. The orbit coroutine starts
        /// last.
        /// </summary>
        private void initialize()
        {
            _destoryOnce = false;
            _trans = transform;
            _body = _trans.GetChild(0);
            _camTrans = Camera.main.transform;
            // Example: a collider size of 0.75 gives a radius of 1.5.
            _radius = _portal.rMisc._colSize * 2f;
            _followHeight = new Vector3(0f, _portal.rTrans.position.y + _centerHeight, 0f);
            // Spawn slot: the portal's facing is rotated by _initAngle around Y, scaled by the
            // radius, and _followHeight is added.
            _trans.position = _portal.rTrans.position + Ex.rotateY(_portal.rwDir, _initAngle)*_radius+_followHeight;
            _type = _skill.rRunData.getPropInt(eRoleSkillPropType.summonType, true);
            _entity = createEntity(getGhostSkillPfb());

            if (_type != 0 && _type<=_typeList.Length)
            {
                _sprite.SetSprite("fx_ghostSword"+_typeList[_type-1]);
            }
            // The trail uses index _type when that fits the array, and any other type falls back
            // to index 0. It starts hidden and is shown only while attacking.
            _trail = _trailList[0];
            if (_type != 0 && _type < _trailList.Length)
            {
                _trail = _trailList[_type ];
            }
            _trail.sortingOrder = -1;
            _trail.gameObject.SetActive(false);
                
            StartCoroutine(coAroundRole());
        }

        void OnDestroy()
        {
            destroy();
        }
        public void destroy()
        {
            if (_destoryOnce) {
                return;
            }

            _destoryOnce = true;
            // The end effect is chosen the same way as the trail (index _type if in range, else
            // index 0) and is spawned only if its prefab is loaded.
            var fxPfb = _endFxPfb[0];
            if (_type!=0 && _type<_endFxPfb.Length)
            {
                fxPfb = _endFxPfb[_type];
            }

            if(fxPfb.loaded)
            {
                Game_ExFunc.instFx(fxPfb.loaded, transform.position, 1f);
            }
            if (_lifeTween_goBack != null)
            {
                _lifeTween_goBack.Kill(false);
                _lifeTween_goBack = null;
            }
            if (_lifeTween_rotateSprite != null)
            {
                _lifeTween_rotateSprite.Kill(false);
                _lifeTween_rotateSprite = null;
            }
                
            _trans.DOKill(false);

            // Stops the loop sound that coMoveTarget started under this instance ID.
            Ex.fmod_stop(GetInstanceID().ToString(), -1f);

            // Sets the claim count to 0, so findTarget ranks this target as unclaimed.
            if (_curTargetInfo !=null) {
                _curTargetInfo._num = 0;
            }
            if (_entity)
                CommonCode.Ex_GameObject.safeDestory(_entity.gameObject);
            if (gameObject)
                CommonCode.Ex_GameObject.safeDestory(gameObject);
          
        }

        /// <summary>
        /// Each frame: destroys the ghost once the followed role is gone, keeps the entity on the
        /// ghost's position so hits come from there, refreshes the orbit height, and turns the
        /// ghost toward the flattened camera forward.
        /// </summary>
        void Update()
        {
            if (getSummoner()==null)
            {
                destroy();
                return;
            }

            if (_trans==null)
                return;

            if (_entity!=null)
                _entity.rTrans.position = _trans.position;

            if (_camTrans == null)
                return;
            

            _followHeight = new Vector3(0f, getSummoner().rTrans.position.y + _centerHeight, 0f);
            var dirA = _camTrans.forward;
            dirA.y = 0f;
            var dirB = _trans.forward;
           
            // The Y sign of the cross product tells which side the camera direction is on, which
            // turns the unsigned Vector3.Angle into a signed turn. Only a quarter is applied: a
            // 40° gap on the negative side becomes -10° this frame, so the ghost eases round
            // instead of snapping.
            var dirSign = Vector3.Cross(dirB, dirA).y < 0f ? -1f : 1f;
            var angle = Vector3.Angle(dirB, dirA);

            angle = dirSign * angle*0.25f;
            var rot = _trans.localEulerAngles;
            rot.y +=angle;
            _trans.localEulerAngles = rot;
            _trans.forward = Quaternion.Euler(0f, angle, 0f) * dirB;
        }

        /// <summary>
        /// Orbit state: circles the followed role, drifting between random heights, and every
        /// _checkTargetInv seconds looks for a target. Once one is found it hands control to
        /// coMoveTarget and ends. Otherwise it runs until the followed role dies or is gone.
        /// </summary>
        IEnumerator coAroundRole()
        {
            // Clears a leftover AI lock target first, with a short pause, so the search below is
            // not pinned to that target.
            if (checkEntityAI()) {
                if (Entity.rAi.rwLockTarget != null) {
                    Entity.rAi.rwLockTarget = null;
                    yield return new WaitForSeconds(0.2f);
                }
            }
            yield return null;
          
            // Height segments are timed in orbit degrees, not seconds: the first lasts 160–220°,
            // and later ones 60–180°.
            var changeAngleInv = UnityEngine.Random.Range(160f, 220f);
            float changeAngleStamp = 0f;
            float checkStamp = 0f;
            var startHeight = _trans.position.y;

            var minHeight = _minHeight + getSummoner().rTrans.position.y;
            var maxHeight = _maxHeight + getSummoner().rTrans.position.y;

            var endHeight = maxHeight;

            Vector3 startDir = Ex.rotateY(getSummoner().rwDir, _initAngle);
         
            while ( getSummoner()!=null && getSummoner().rIsAlive && _trans)
            {

                // checkStamp starts at 0, so the first frame searches at once.
                if (checkStamp <= 0f) {

                    checkStamp = _checkTargetInv;
                    _curTarget = findTarget();
                    if (_curTarget!=null) {
                        yield return coMoveTarget();
                        yield break;
                    }
                }

                    
                if (changeAngleStamp > changeAngleInv)
                {
                    changeAngleStamp = 0f;
                    changeAngleInv = UnityEngine.Random.Range(60f, 180f);
                    var offset = 0f;
                    
                    // From the top, the new end height drops between all and half of the way to
                    // minHeight. From the bottom, it rises between half and all of the way to
                    // maxHeight. In between, a coin flip picks the direction. Example with the
                    // role at Y 0 (min 0.5, max 2.3) and end 2.3: the offset lies in [-1.8, -0.9],
                    // so the next end is between 0.5 and 1.4.
                    if(endHeight>maxHeight-0.1f) {
                        offset = UnityEngine.Random.Range(minHeight - endHeight, (minHeight - endHeight) / 2f);
                    }else if(endHeight<minHeight+0.1f) {
                        offset = UnityEngine.Random.Range((maxHeight - endHeight) / 2f, maxHeight - endHeight);
                    }else if(UnityEngine.Random.Range(0f, 1f)>0.5f) {
                        offset = UnityEngine.Random.Range((maxHeight - endHeight) / 2f, maxHeight - endHeight);
                    }else {
                        offset = UnityEngine.Random.Range(minHeight - endHeight, (minHeight - endHeight) / 2f);
                    }
                    
                    startHeight = endHeight;
                    endHeight = startHeight + offset;
                }

                // Orbit point: the start direction rotated by the current angle, at _radius from
                // the followed role. Its Y moves from startHeight to endHeight by the share of the
                // segment's degrees that have passed.
                var tarPos = Ex.rotateY(startDir , _angle) * _radius + getSummoner().rTrans.position;
                tarPos.y = getSummoner().rTrans.position.y+startHeight+(endHeight- startHeight) * changeAngleStamp / changeAngleInv;

                var moveDir = tarPos - _trans.position;
                getSpriteDir(moveDir);

                _trans.position = tarPos;
                _angle += _aroundSpeed * Glb.rGameDTime;
                changeAngleStamp += _aroundSpeed * Glb.rGameDTime;
                checkStamp -= Glb.rGameDTime;
                yield return null;
            }
        }

        /// <summary>
        /// Approach state: flies horizontally toward the current target with rising speed and a
        /// bobbing height, and attacks once in range. It goes back when checkCallBack reports the
        /// target on the entity's layer. When the target stops being valid, it picks another target
        /// or returns.
        /// </summary>
        IEnumerator coMoveTarget()
        {
            yield return null;
            var time = 0f;
           
            var disOffset = _moveDisOffset.RandVal;
            var disStamp = 0f;

            bool up = false;
            AnimationCurve moveCurve = downMoveCurve;
            var initHeight = _trans.position.y;
            // Starts on the up curve if the ghost is above the orbit height, otherwise on the down
            // curve.
            if (initHeight>_followHeight.y) {
                up = true;
                  moveCurve = upMoveCurve;
            }
            var heightOffset = _moveHeightOffset.RandVal;

            Ex.fmod_play(GetInstanceID().ToString(), _sndAround._audio);

            while (isValidTarget(_curTarget))
            {
                if (_trans ==null) {
                    yield break;
                }

                // After each bob distance, picks a new height and distance, switches between the
                // up and down curves, and starts again from the current height.
                if (disStamp>disOffset) {

                    heightOffset = _moveHeightOffset.RandVal;
                    disStamp = 0f;
                    disOffset = _moveDisOffset.RandVal;
                    up =!up;
                    if (up) {
                        moveCurve = upMoveCurve;
                    }else {
                        moveCurve = downMoveCurve;
                    }
                    initHeight = _trans.position.y;
                }

                // Example: an initial speed of 3 with acceleration 2 reaches 6 after 1.5 s, which
                // is then capped to a maximum of 5.
                float speed = _moveInitSpeed + time * _moveAccelerated;
                speed = speed > _moveMaxSpeed ? _moveMaxSpeed : speed;

                var dir = _curTarget.rHitPos - _trans.position;
                dir.y = 0f;
                getSpriteDir(dir);

                var deltaPos = dir.normalized * speed * Glb.rGameDTime;
                var newPos = _trans.position + deltaPos;

                disStamp +=deltaPos.magnitude;

                // The curve input is the share of the current bob distance covered, clamped to 1
                // so the height holds at the segment's end until the next switch.
                var curve = Ex.min(disStamp / (disOffset), 1f);
                newPos.y = initHeight+moveCurve.Evaluate(curve) * heightOffset;
                
                _trans.position = newPos;

                if (checkCallBack()) {
                    yield return coGoBack();
                    yield break;
                }

                var disVec = _curTarget.rHitPos - _trans.position;
                disVec.y = 0f;
                var sqrMag = disVec.sqrMagnitude;
                // Only horizontal distance counts: out of range waits one frame, and in range
                // hands over to coAtkTarget.
                if (sqrMag > (_atkRange * _atkRange))
                {
                    yield return null;
                }
                else
                {
                    yield return coAtkTarget();
                    yield break;
                }

                // This line is reached only on out-of-range frames, so time measures approach time
                // for the acceleration.
                time += Glb.rGameDTime;
            }

            // The target is no longer valid: pick another one (which also raises its claim count),
            // or go back to orbiting.
            _curTarget = findTarget();
            if (_curTarget == null)
            {
                yield return coGoBack();
            }
            else
            {
              yield return  coMoveTarget();   
            }
        }

        /// <summary>
        /// Attack state: while the target stays valid, repeats strike and recoil with the trail
        /// shown. Each strike swings along _actionCurve to a point near the target and applies the
        /// hit through the entity's base skill, then recoils along _backCurve. Both phases scale
        /// with the entity's speed ratio.
        /// </summary>
        IEnumerator coAtkTarget()
        {
            yield return null;
            _trail.gameObject.SetActive(true);
            while (isValidTarget(_curTarget)) {
                // Recreates the entity if it was destroyed, because onHit below uses it as the
                // attacker.
                CheckEntityNull();
                var startPos = _trans.position;
                var targetPos = _curTarget.rHitPos;
                targetPos.y += _targetOffset.RandVal;

                var disVec = targetPos - startPos;
                getSpriteDir(disVec);

                // The swing tilt is set against the facing: facing right uses -_atkAngle and
                // facing left uses +_atkAngle. Z is lerped linearly while the position follows the
                // curve.
                var dir = _atkAngle;
                if (_spriteRightDir) {
                    dir = -_atkAngle;
                }

                var initZ = _trans.localEulerAngles.z;
                var changeAngele = dir - initZ;

                var timeStamp = 0f;
                var spdRate = 1f;
                // spdRate is the original speed over the current speed, using cast speed or attack
                // speed according to the skill's scaling type. Example: original 1 and current 2
                // give 0.5, so an _actionTime of 0.4 s becomes 0.2 s.
                if (_entity.rBaseSkill._aniScaleType == eRoleSkill_AniScaleType.use_castSpd)
                {
                    spdRate = _entity.rwOirginalCastSpd / _entity.getFData().getProp(eRolePropType.castSpd, _entity);
                }
                else
                {
                    spdRate = _entity.rwOriginalAtkSpd / _entity.getFData().getProp(eRolePropType.atkSpd, _entity);
                }


                var curActTime = _actionTime*spdRate;
                var divVal = 1f / curActTime;

                Ex.fmod_play(_sndAtk, getSummoner());
                while (timeStamp < curActTime)
                {
                    if (_trans == null) {
                        yield break;
                    }

                    var rate = timeStamp * divVal;

                    var pos = startPos + disVec * _actionCurve.Evaluate(rate);

                    var rot = _trans.localEulerAngles;
                    rot.z = initZ + changeAngele * (timeStamp / curActTime);

                    _trans.position = pos;
                    _trans.localEulerAngles = rot;

                    timeStamp += Glb.rGameDTime;
                    yield return null;
                }

                // Snaps to the exact end point, because the last frame's rate stays below 1.
                _trans.position = targetPos;
                
                // Checked again because the target may have become invalid during the swing.
                if (isValidTarget(_curTarget)) {
                    Game_RoleSkill.onHit(_entity, _curTarget, _entity.rBaseSkill, 0f, _entity.rwDir, _skill.getRepFx(_hitFx));
                }

                // Recoil point: back along the horizontal swing direction by a random distance,
                // and a random height above the strike point. The Z tilt eases back to 0.
                var backDir = -disVec;
                backDir.y = 0f;
                 backDir.Normalize();
                var backPos = targetPos+backDir*_backDis.RandVal;
                backPos.y = targetPos.y + _backHeight.RandVal;

                disVec = backPos - targetPos;

                dir = 0f;

                initZ = _trans.localEulerAngles.z;
                changeAngele = dir - initZ;

                timeStamp = 0f;
                var curBackTime = _backTime * spdRate;

                divVal = 1f / curBackTime;
                while (timeStamp < curBackTime)
                {
                    if (_trans == null) {
                        yield break;
                    }

                    var rate = timeStamp * divVal;
                    var pos = targetPos + disVec * _backCurve.Evaluate(rate);

                    var rot = _trans.localEulerAngles;
                    rot.z = initZ+ changeAngele * (timeStamp / curBackTime);

                    _trans.position = pos;
                    _trans.localEulerAngles = rot;

                    timeStamp += Glb.rGameDTime;
                    yield return null;
                }

                _trans.position = backPos;

            }

            _trail.gameObject.SetActive(false);
            _curTarget = findTarget();
            if (_curTarget!=null) {
                yield return coMoveTarget();
            }else {
                yield return coGoBack();
            }

        }

        /// <summary>
        /// Return state: tweens from the current position to the orbit slot over one second,
        /// recomputing the slot at each step so it follows a moving role. It then resets the angle
        /// and starts orbiting again. If the followed role is already gone, it ends without
        /// restarting.
        /// </summary>
        IEnumerator coGoBack()
        {
            var startPos = _trans.position;
            if (getSummoner()==null || getSummoner().rTrans == null)
            {
                yield break;
            }

            var backPos = getSummoner().rTrans.position+Ex.rotateY(getSummoner().rwDir, _initAngle)*_radius+_followHeight;
         
            var disVec = backPos - startPos;
            disVec.y = 0f;
            getSpriteDir(disVec);

            var time = 1f;
            // The tween runs a value from 0 to 1 that serves as the lerp factor; the getter
            // returns 0 so the tween starts from the beginning.
            _lifeTween_goBack = DOTween.To(() =>
            {
                return 0f;
            }, (val) =>
            {
                
                if (_trans == null) {
                    if (_lifeTween_goBack != null)
                    {
                        _lifeTween_goBack.Kill(false);
                    }
                    _lifeTween_goBack = null;
                    return;
                }

                if (getSummoner() != null) {
                    backPos = getSummoner().rTrans.position + Ex.rotateY(getSummoner().rwDir,_initAngle) * _radius+_followHeight;
                }

                var val2 = startPos+ (backPos - startPos)*val;
                _trans.position = val2;

            }, 1f, time).SetEase(Ease.Linear).
            OnComplete(() =>
            {
                _lifeTween_goBack = null;
            });
            
            // Waits as long as the tween lasts before the final snap and the restart of the orbit.
            yield return new WaitForSeconds(time);
            _angle = _initAngle;
            _trans.position = backPos;
            yield return coAroundRole();
        }

        /// <summary>
        /// Turns the body to face left or right on screen. The direction is taken into camera
        /// space, and since converting a Vector3 to a Vector4 sets w to 0, only rotation applies. A
        /// flip happens only past a ±0.1 dead zone when the facing actually changes, and is skipped
        /// while an earlier flip tween is still running.
        /// </summary>
        void getSpriteDir(Vector3 dir)
        {
            var localPos = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * ((Vector4)dir.normalized);
            
            if (_body==null) {
                return;
            }
            var initY = _body.transform.localEulerAngles.y;
            var finalY = 0f;

            if (localPos.x>0.1f && !_spriteRightDir) {
                if (_lifeTween_rotateSprite != null)
                {
                    return;
                }
                _spriteRightDir = true;
                finalY = 0f;
                // The trail's sorting order follows the facing: 1 when facing right, -1 when
                // facing left.
                _trail.sortingOrder = 1;
            }else if(localPos.x<-0.1f && _spriteRightDir) {
                if (_lifeTween_rotateSprite != null)
                {
                    return;
                }
                _spriteRightDir = false;
                finalY = 180f;
                _trail.sortingOrder = -1;
            }else {
                return;
            }

            // Rotates the body's Y from its current angle to 0 or 180 over _rotateTime.
            _lifeTween_rotateSprite = DOTween.To(() =>
            {
                return 0f;
            }, (val) =>
            {

                if (_body == null) {
                    if (_lifeTween_rotateSprite != null)
                    {
                        _lifeTween_rotateSprite.Kill(false);
                    }
                    _lifeTween_rotateSprite = null;
                    return;
                }

              
                var rot = _body.transform.localEulerAngles;

                rot.y = initY + (finalY - initY) * val;
                _body.transform.localEulerAngles = rot;

            }, 1f, _rotateTime).
            OnComplete(() =>
            {
                _lifeTween_rotateSprite = null;
            });
        }

        /// <summary>
        /// A locked AI target is chosen outright. Otherwise this picks the valid target with the
        /// lowest claim count, stopping early at a count of 0, so ghosts spread across targets. It
        /// raises the chosen entry's count and keeps that entry for destroy. Counts of 1000 or more
        /// are never picked. Example: counts 2, 1, 1 pick the first entry with 1 and raise it to 2.
        /// </summary>
        Game_Role findTarget()
        {
            if (checkEntityAI()) {
                if (Entity.rAi.rwLockTarget != null) {
                    return Entity.rAi.rwLockTarget;
                }
            }

            var num = 1000;
            Game_Role role = null;
            TargetInfo newInfo = new TargetInfo(null);
            foreach (var info in _targetList) {
                var target = info._target;
                if (isValidTarget(target)) {
                    if (info._num < num) {

                        newInfo = info;
                        num = info._num;
                        role = target;
                        if (num == 0) {
                            break;
                        }
                    }
                }
            }

            if (role!=null) {
                newInfo._num++;
                _curTargetInfo = newInfo;
            }
            return role;
        }

        TargetInfo _curTargetInfo;
        /// <summary>
        /// Called before each strike: recreates a missing entity, or calls disappear(true) on it if
        /// it is stealthed.
        /// </summary>
        void CheckEntityNull()
        {
            if (_entity==null) {
                _entity = createEntity(getGhostSkillPfb());
            }else {
                if (_entity.rwStealth) {
                    _entity.disappear(true);
                }
            }
        }

        /// <summary>
        /// True when the target is alive and on the entity's layer, which makes coMoveTarget give
        /// up the approach and go back.
        /// </summary>
        bool checkCallBack() {
            if (_curTarget==null) {
                return false;
            }
            if (!_curTarget.rIsAlive) {
                return false;
            }

            if (_curTarget.gameObject.layer== Entity.gameObject.layer) {
                return true;
            }
            return false;
        }

        bool checkEntityAI() {
            if (_entity==null) {
                return false;
            }
            if (_entity.rAi==null) {
                return false;
            }
            return _entity.rAi.enabled;
        }

        /// <summary>
        /// Rejects null, dead, fake-killed, stealthed and damage-immune roles. When the entity's AI
        /// has a lock target, every other role is rejected too.
        /// </summary>
        bool isValidTarget(Game_Role target)
        {
            if (target==null) {
                return false;
            }
            if (!target.rIsAlive)
            {
                return false;
            }
            if (target.rwFakeKill)
            {
                return false;
            }

            if (target.rwStealth)
            {
                return false;
            }
            if (target.rwIgnoreDamage)
            {
                return false;
            }


            if (checkEntityAI())
            {
                if (Entity.rAi.rwLockTarget != null)
                {
                    if (Entity.rAi.rwLockTarget != target)
                    {
                        return false;
                    }                   
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the hidden combat entity and returns null if there is no summoner or skill. It
        /// plays the type's start effect, instantiates the prefab far away at Y 1000, and gives it
        /// the summoner's layer and summoner links. It then sets the level from the source item or
        /// the summoner, installs the type skill or copies the rune data, applies buffs, hides the
        /// entity, and enables its AI after 0.01 s.
        /// </summary>
        Game_Role createEntity(RefGameObject newSkill)
        {
            if (getSummoner() == null || _skill == null)
            {
                return null;
            }
            var startFxPfb = _startFxPfb[0];
            if (_type != 0 && _type < _startFxPfb.Length)
            {
                startFxPfb = _startFxPfb[_type];
            }

            if (startFxPfb.loaded)
            {
                Game_ExFunc.instFx(startFxPfb.loaded, transform.position, 1f);
            }

            var newRole = UnityEngine.GameObject.Instantiate(_entityPfb.loaded, new Vector3(0f, 1000f, 0f), Quaternion.identity);
            newRole.name = _entityPfb.loaded.name;
            newRole.layer = _summoner.gameObject.layer;
            Game_Role summonRole = newRole.GetComponent<Game_Role>();
            summonRole.rwSummonSkill = _skill;
            summonRole.rwSummoner = _summoner;
            summonRole.rMisc._roleType = eRoleType.summon;
            if (_skill.rwFromItemData!=null) {

                // The saved equipment string in item data entry 1 supplies the entity's level and
                // quality.
                var ieSave = Game_ItemEquip_Save.loadStr(_skill.rwFromItemData[1]);
                summonRole.setLv(ieSave._lv,(int)ieSave._quality, 0f);
            }else {
                summonRole.setLv(_summoner.rLv, _summoner.rQuality, _summoner.rExPower, _summoner.rEquipPower);
            }
            
            summonRole.initSkills(true);
            if (newSkill != null)
            {
                summonRole.setTempBaseSkill(newSkill.loaded, true, _skill,0);
            }
            else
            {
                summonRole.rBaseSkill.setRuneData(_skill.getRuneData());
            }
            Game_ExFunc.calculateBuff(summonRole, _summoner, _skill);

            Game_Level.rwInst.addLevelBuff(summonRole,true);
            summonRole.disappear(true);
           
            Ex.delayCall(this, 0.01f, () =>
            {
                if (summonRole.rAi!=null) {
                    summonRole.rAi.to(true);
                }
            });
            _summoner.notify("msg_on_generateSummon", _summoner, summonRole, _skill);
            return summonRole;
        }

        /// <summary>
        /// Finds the entity skill prefab whose resource name ends in the type suffix. It returns
        /// null for type 0, a type out of range, or no match; with null, createEntity keeps the
        /// prefab's own base skill and copies the rune data.
        /// </summary>
        RefGameObject getGhostSkillPfb()
        {
            if (_type==0 || _type>_entitySkillPfbList.Length) {
                return null;
            }
            var resName = "skill_mon_ghostEntity" + _typeList[_type - 1];
            foreach (var skillPfb in _entitySkillPfbList)
            {
                if (skillPfb.rResName.Equals(resName))
                {
                    return skillPfb;
                }
            }
            return null;
        }
    }
}
