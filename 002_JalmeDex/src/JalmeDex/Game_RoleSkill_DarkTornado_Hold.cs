/*
 * Holding the skill grows a tornado effect around the caster, pulls opposing roles inside it into
 * a forced freeze and spins them around the caster, then flings each one outward and damages it
 * when it lands. coAction runs the per-frame hold loop: it grows the radius with press time, scans
 * the area every checkInv seconds and starts one controlRole coroutine for each captured role.
 * Those coroutines read the shared _curRadius and _keepAction every frame, so the hold loop sets
 * their orbit size and decides when they end. Mana is paid every frame, and running out breaks the
 * loop into stopAction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace JalmeDex
{
    public class Game_RoleSkill_DarkTornado_Hold : Game_RoleSkill_PressBase
    {
        [Header("------")]
        [SerializeField] CommonCode.RefGameObject _effectPfb1;
        [SerializeField] CommonCode.RefGameObject _effectPfb2;
        [SerializeField] int _maxMonNum = 0;
        [SerializeField] float _radiusMax = 10f;
        [SerializeField] float _radiusAddPreSec = 1f;
        /// <summary>
        /// Roles this skill holds right now; a role is added when captured and removed when its
        /// landing callback deals damage, so one role is never captured twice at the same time.
        /// </summary>
        List<Game_Role> _hitList = new List<Game_Role>();

        [Header("-audio-")]
        [SerializeField] Game_RoleAudio _sndEnd;
        [SerializeField] Game_RoleAudio _sndShout;
        Game_Fx _fx = null;
        int _monNum = 0;
        float _forceDamage_x = 0;
        float _curRadius = 0f;
        [Header("---Rotation Config---")]
        [SerializeField] float _rotateSpeed = 0f;
        [SerializeField] float _rotateHeight = 0f;
        [SerializeField] float _riseSpeed = 2f;
        [SerializeField] float _fallDuration = 4f;
        [SerializeField] float _xPower = 10f;
        [SerializeField] float _zPower = 10f;
        [SerializeField] Game_RoleSkillEvt_CamShakeCfg _shakeCfg = null;
        [SerializeField] CommonCode.ValMinMax _hoverHeightOffset = null;
        [SerializeField] float _hoverSpeed = 4f;
        /// <summary>
        /// Freeze owner and force affector for captured roles: the summoner's main attack skill
        /// when this role is a substitute, otherwise this skill.
        /// </summary>
        Game_RoleSkill _skill = null;
        public override IEnumerator coAction(Game_Role target)
        {
            if (_role._misc.IsSubstitute)
                _skill = _role.rwSummoner.rMainAttckSkill;
            else
                _skill = this;
            openInput();
            setSkillSpeed();
            _keepAction = true;
            Ex.fmod_play(_sndShout, _role);
            fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "press");
            _forceDamage_x = Ex.getProp(rRunData, eRoleSkillPropType.forceDamage_x);
            _fx = Game_ExFunc.instFx(getRepFx(_effectPfb1).loaded, _role.rTrans.position).GetComponent<Game_Fx>();
            float checkStamp = 0;
            // Interval between area scans, shortened by a faster animation scale and floored at
            // 0.1 s; e.g. _checkInv 0.5 at scale 2 gives 0.25 s. checkStamp starts at 0 and must
            // exceed it, so the first scan comes only after one interval.
            float checkInv = CommonCode.Ex.max(_checkInv / getAniScale(), 0.1f);
            // The radius comes from the run data but never exceeds _radiusMax.
            float radiusMax = CommonCode.Ex.min(Ex.getProp(rRunData, eRoleSkillPropType.radius), _radiusMax);
            float pressTime = Ex.getProp(rRunData, eRoleSkillPropType.pressTime);
            _curRadius = 0f;
            var checkLayer = Game_ExFunc.getOppositeLayerE(_role);
            _monNum = 0;
            _waitTime = 0f;
            while (_keepAction)
            {
                if (_waitTime < pressTime)
                {
                    // Charge time grows faster with _chargeUpRate, and the multiplier is floored
                    // at 0.1; e.g. rate 0.5 with a 0.02 s frame adds 0.03. It stops growing once
                    // pressTime is reached.
                    _waitTime += CommonCode.Glb.rGameDTime * CommonCode.Ex.max(1 + _chargeUpRate, 0.1f);
                }
                // Mathf.Lerp clamps its factor to 0..1, so the radius grows linearly up to
                // radiusMax and then holds; e.g. pressTime 2 and _waitTime 1 give half of
                // radiusMax.
                _curRadius = Mathf.Lerp(0f, radiusMax, (_waitTime / pressTime));
                _fx.transform.localScale = Vector3.one * _curRadius;
                _fx.rTrans.position = _role.rTrans.position;
                // Scans stop for good once _monNum reaches _maxMonNum; _monNum counts captures
                // over the whole hold and does not go down when a role lands.
                if (checkStamp > checkInv && _monNum < _maxMonNum)
                {
                    checkStamp = 0;
                    Game_Role[] tarList = getTargetListByArea(checkLayer, _curRadius, _role.rTrans.position);
                    if (tarList.Length > 0)
                    {
                        foreach (var hitOne in tarList)
                        {
                            // Only living roles that no freeze currently holds are tried.
                            if (hitOne != null && hitOne.rIsAlive && hitOne.rFreezeStatus == eRoleFreezeType.none)
                            {
                                hitOne.freeze(_skill, eRoleFreezeType.forceEx, true, _skill);
                                // The freeze request can leave another affector in control, so the
                                // role is taken only if this skill became its force affector.
                                if (hitOne.rForceAffector == _skill)
                                {
                                    if (!_hitList.Contains(hitOne))
                                    {
                                        _hitList.Add(hitOne);
                                        // Each captured role gets its own orbit coroutine, started
                                        // through CommonCode.Glb.startCo.
                                        CommonCode.Glb.startCo(controlRole(hitOne));
                                        _monNum++;
                                    }
                                }
                            }
                        }
                    }
                }


                // Mana is checked against this frame's cost before it is paid; if the cost cannot
                // be paid, the hold ends at once.
                bool bIsManaOk = isManaOk(CommonCode.Glb.rGameDTime);
                if (!bIsManaOk)
                {
                    break;
                }
                costMana(CommonCode.Glb.rGameDTime);
                move(false);
                checkStamp += CommonCode.Glb.rGameDTime;
                yield return null;
            }
            // One more frame passes before stopAction ends the effect.
            yield return null;
            stopAction(false);
        }
        /// <summary>
        /// Bonus damage that grows with the time a role was held. It is zero when the forceDamage_x
        /// property is below 0.001, otherwise the property times the seconds, capped by the global
        /// _forceDamage_xMax; e.g. 5 per second held for 3 s gives 15 if the cap allows.
        /// </summary>
        float calculateForceDamage_x(float time)
        {
            if (_forceDamage_x < 0.001f)
                return 0f;
            return CommonCode.Ex.min(_forceDamage_x * time, Vals.Inst._exVals._forceDamage_xMax);
        }
        /// <summary>
        /// Clearing _keepAction makes every orbit coroutine leave its loop and release its role on
        /// its next frame.
        /// </summary>
        private void OnDestroy()
        {
            _keepAction = false;
            endFx();
        }
        public override void stopAction(bool isCancel)
        {
            endFx();
            base.stopAction(isCancel);
        }
        /// <summary>
        /// The tornado effect is ended and dropped only once, but the end sound plays on every
        /// call.
        /// </summary>
        void endFx()
        {
            if (_fx != null)
            {
                _fx.end();
                _fx = null;
            }
            Ex.fmod_play(_sndEnd, _role);
        }

        /// <summary>
        /// Orbits one captured role around the caster on the XZ plane, lifts it to _rotateHeight
        /// and bobs it there, then releases it into a fly freeze whose landing callback deals the
        /// damage.
        /// </summary>
        IEnumerator controlRole(Game_Role hitOne)
        {
            hitOne.changeAni(hitOne.getBaseAni(eAniTypeBase.hitFly), true, true);
            float forceTime = 0f;
            Vector3 rolePos = _role.rTrans.position;
            Vector3 hitPos = hitOne.rTrans.position;
            // The orbit radius starts at the full 3D distance to the caster.
            float rotateRadius = (rolePos - hitPos).magnitude;
            Vector3 roleToMonDir = (hitPos - rolePos);
            roleToMonDir.y = 0f;
            // Vector3.Angle returns only 0..180, so roles on the negative-z side are mirrored to
            // 360 minus the angle. E.g. a role straight along -z measures 90 and becomes 270; cos
            // 270 = 0 and sin 270 = -1 put it back where it was.
            float initDegree = Vector3.Angle(Vector3.right, roleToMonDir);
            if (hitPos.z < rolePos.z)
            {
                initDegree = 360f - initDegree;
            }
            float newY = hitPos.y;
            float changeAngle = 0f;
            bool getHeightPoint = false;
            bool hoverUp = true;
            Vector3 lastPosition = hitPos;
            // The Unity bool check on hitOne also ends the orbit when the role object is
            // destroyed.
            while (hitOne && hitOne.rIsAlive && _keepAction)
            {
                // The caster's position is read again each frame, so the orbit follows the caster
                // as it moves.
                rolePos = _role.rTrans.position;
                forceTime += CommonCode.Glb.rGameDTime;
                changeAngle += _rotateSpeed * CommonCode.Glb.rGameDTime;
                float newX = rotateRadius * Mathf.Cos((changeAngle + initDegree) * Mathf.Deg2Rad) + rolePos.x;
                float newZ = rotateRadius * Mathf.Sin((changeAngle + initDegree) * Mathf.Deg2Rad) + rolePos.z;
                // After the role first climbs above _rotateHeight, getHeightPoint stays true and
                // the rise turns into bobbing between _rotateHeight plus _hoverHeightOffset._min
                // and _max at _hoverSpeed.
                if (newY > _rotateHeight)
                {
                    getHeightPoint = true;
                }
                if (getHeightPoint)
                {
                    if (hoverUp)
                    {
                        if (newY > _rotateHeight + _hoverHeightOffset._max)
                        {
                            hoverUp = false;
                        }
                        else
                        {
                            newY += _hoverSpeed * CommonCode.Glb.rGameDTime;
                        }
                    }
                    else
                    {
                        if (newY < _rotateHeight + _hoverHeightOffset._min)
                        {
                            hoverUp = true;
                        }
                        else
                        {
                            newY -= _hoverSpeed * CommonCode.Glb.rGameDTime;
                        }
                    }
                }
                else
                {
                    newY += _riseSpeed * CommonCode.Glb.rGameDTime;
                }
                // The radius drifts one unit per second toward half of the current tornado radius,
                // so it follows the tornado as it grows.
                if (rotateRadius > _curRadius / 2f)
                {
                    rotateRadius -= CommonCode.Glb.rGameDTime;
                }
                else
                {
                    rotateRadius += CommonCode.Glb.rGameDTime;
                }
                // The previous position is kept so the release direction is the last orbit step,
                // which points along the orbit's tangent.
                lastPosition = hitOne.transform.position;
                hitPos = new Vector3(newX, newY, newZ);
                hitOne.transform.position = hitPos;
                yield return null;
            }
            if (hitOne != null)
            {
                hitOne.freeze(_skill, eRoleFreezeType.forceEx, false, _skill);
                // Fly time scales with release height; e.g. _fallDuration 4, a release at y 6 and
                // _rotateHeight 5 give 4.8 s.
                float flyTime = _fallDuration * (hitPos.y / _rotateHeight);
                Vector3 flyDir = hitPos - lastPosition;
                flyDir = flyDir.normalized;
                flyDir.x *= _xPower;
                flyDir.z *= _zPower;
                // The vertical part is dropped after normalizing, so the horizontal push never
                // exceeds _xPower and _zPower.
                flyDir.y = 0f;
                hitOne.freeze(_skill, eRoleFreezeType.fly, true, flyDir, flyTime, 0f, true, new System.Action(delegate ()
                {
                    // When the role lands on a spot that is not a valid stand position, it is
                    // moved to the center of the closest stand grid.
                    if (!Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(hitOne.rTrans.position, float.MinValue)))
                    {
                        var standInfo = Game_TileMap.getCloseMap(hitOne.rTrans.position);
                        if (standInfo != null)
                        {
                            var grid = standInfo.getClosetStandGrid(hitOne.rTrans.position);
                            Vector3 posTo = grid.rCenterPos;
                            hitOne.rTrans.position = posTo;
                        }
                    }
                    if (_skill != null)
                    {
                        // Damage is the overlap damage for the total capture count plus the
                        // hold-time bonus. Removing the role from _hitList lets a later scan
                        // capture it again.
                        float damage = getOverlapDamage(_monNum) + calculateForceDamage_x(forceTime);
                        Game_RoleSkill.onHit(_role, hitOne, this, damage, Vector3.one, _effectPfb2);
                        _hitList.Remove(hitOne);
                    }
                }), false);
            }
        }
    }
}
