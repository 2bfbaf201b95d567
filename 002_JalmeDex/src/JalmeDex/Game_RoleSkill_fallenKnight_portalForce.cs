/*
 * A boss action skill that charges mana and cooldown up front and plays a start clip until its
 * "ji_fang" event. It then turns untargetable and, for up to `_timeHole` seconds, spawns holes at
 * the player's current position. Each hole's effect grows over `_timeChangeScale` before it
 * becomes active. Every `_checkInv` seconds, active holes catch roles inside them by applying
 * `_buff`, or a forceEx freeze when no buff is set, and add them to that hole's target list.
 * Catching `_player` ends the phase early. The role then teleports beside the hole that caught the
 * player, or otherwise the busiest hole, and strikes that hole's targets on the "da" event. After
 * that it frees every caught role and removes all holes. `_holeList`, `_fxLoopLight` and the
 * caught targets are shared between the coroutine and the cancel path of `stopAction`.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;

namespace JalmeDex
{
    public class Game_RoleSkill_fallenKnight_portalForce : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private string _clipStart;
        [SerializeField]
        private string _clipWait;
        [SerializeField]
        private string _clipFall;
        [SerializeField]
        private string _clipJump;
        /// <summary>
        /// Each hole draws a random radius from this range; the radius also sets the hole and hint
        /// effect scale.
        /// </summary>
        [SerializeField]
        private CommonCode.ValMinMax _radiusInv;
        /// <summary>
        /// Maximum seconds the hole phase lasts.
        /// </summary>
        [SerializeField]
        private float _timeHole;
        /// <summary>
        /// Seconds between catch checks across all active holes.
        /// </summary>
        [SerializeField]
        private float _checkInv;
        /// <summary>
        /// Seconds between new holes; for example, 2 with a 10 s `_timeHole` spawns about five
        /// holes.
        /// </summary>
        [SerializeField]
        private float _createHoleInv;
        /// <summary>
        /// Seconds the hole effect takes to grow from zero to its radius; the hole cannot catch
        /// anyone until this finishes.
        /// </summary>
        [SerializeField]
        private float _timeChangeScale = 1f;
        /// <summary>
        /// Catch radius is the hole radius times this rate; for example, radius 4 gives a 3.04
        /// catch radius.
        /// </summary>
        [SerializeField]
        private float _logicRadiusRate = 0.76f;

        [SerializeField]
        private Game_RoleAudio _sndSwordInGround;
        [SerializeField]
        private Game_RoleAudio _sndMakePortal;
        [SerializeField]
        private Game_RoleAudio _sndJumpIn;
        [SerializeField]
        private Game_RoleAudio _sndJumpOut;
        /// <summary>
        /// When loaded, caught roles get this buff; when not, they are frozen with forceEx instead.
        /// </summary>
        [SerializeField]
        private CommonCode.RefGameObject _buff;
        [SerializeField]
        private CommonCode.RefGameObject _pfbFxHole;
        [SerializeField]
        private CommonCode.RefGameObject _pfbFxHint;
        [SerializeField]
        private CommonCode.RefGameObject _pfbFxFallHole;
        [SerializeField]
        private CommonCode.RefGameObject _pfbFxOutHole;
        [SerializeField]
        private CommonCode.RefGameObject _pfbFxHit;
        [SerializeField]
        private CommonCode.RefGameObject _pfbFxBlade;
        [SerializeField]
        private CommonCode.RefGameObject _pfbFxLoopLight;
        private Game_Role _player;
        /// <summary>
        /// Set by `forceTarget` when `_player` is caught; a non-null value ends the hole loop.
        /// </summary>
        private KnightHoleInfo _holeCatchPlayer;
        private List<KnightHoleInfo> _holeList = new List<KnightHoleInfo>();
        /// <summary>
        /// Effect spawned on "ji_fang"; it is ended when the hole phase ends or on cancel.
        /// </summary>
        private Game_Fx _fxLoopLight;

        protected void Update()
        {
            updateCd();
        }
        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// Unlike `use`, this performs no target or use-condition check.
        /// </summary>
        public override bool canUse()
        {
            var curForm = getFormType();

            if (curForm != eRoleSkill_FormType.none) return true;

            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;
            return true;
        }

        /// <summary>
        /// The target is always the level's player, who must be alive, rather than an AI target.
        /// </summary>
        public override bool use(bool isKeyDown = true, params System.Object[] msgData)
        {
            var curForm = getFormType();
            if (curForm != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null))
                {
                    return false;
                }
                return true;
            }


            if (!isKeyDown) return false;
            var player = Game_Level.rwInst.rPlayer;
            if (player == null || !player.rIsAlive) return false;
            return _role.action(this, player);
        }
        private void setSkillSpd()
        {
            resetSkillDuration();

            // 自动计算技能速度
            calculateSkillSpd();
        }
        public override IEnumerator coAction(Game_Role target)
        {
            // Mana and cooldown are charged at the start, so a cancel through `stopAction` still
            // keeps them spent.
            costMana();
            cdReset();
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            //起跳
            var isJumpDone = false;
            // The completion callback switches to `_clipWait`; the coroutine waits for the
            // "ji_fang" event rather than for the clip's duration.
            var totalAniDur = playAniWithEvts(_role, _clipStart, null, (key) =>
              {
                  if (key.Equals("ji_fang"))
                  {
                      isJumpDone = true;
                      Ex.fmod_play(_sndSwordInGround, _role);
                      if (_pfbFxLoopLight.loaded != null)
                      {
                          var pos = Game_ExFunc.fitOnTerrain(_role.getBonePos("jian"));
                          _fxLoopLight = Object.Instantiate(_pfbFxLoopLight.loaded, pos, Quaternion.identity).GetComponent<Game_Fx>();
                      }
                  }
              }, () => { _role.changeAni(_clipWait); });

            while (!isJumpDone) //等待进入坑坑状态
            {
                yield return null;
            }

            // 进入坑状态
            var checkStamp = -1f;
            // Both stamps start at -1, so the first loop frame creates a hole and runs a check
            // immediately.
            var createHoleStamp = -1f;
            var holeTimeStamp = _timeHole;
            _holeCatchPlayer = null;
            _player = target;

            // Making the role stealthed also keeps its own holes from catching it, because
            // `forceTarget` rejects stealthed roles.
            isCannotAttack(true);

            // The phase ends when the timer runs out, the player is gone or dead, or the player is
            // caught.
            while (holeTimeStamp > 0 && _player != null && _player.rIsAlive && _holeCatchPlayer == null)
            {
                holeTimeStamp -= CommonCode.Glb.rGameDTime;

                //创建坑坑
                if (createHoleStamp > 0)
                {
                    createHoleStamp -= CommonCode.Glb.rGameDTime;
                }
                else
                {
                    createHoleStamp = _createHoleInv;
                    Ex.fmod_play(_sndMakePortal, _role);
                    createHole(_player.rTrans.position);
                }

                //检查
                if (checkStamp > 0)
                {
                    checkStamp -= CommonCode.Glb.rGameDTime;
                    yield return null;
                    continue;
                }

                checkStamp = _checkInv;
                foreach (var holeInfo in _holeList)
                {
                    // Holes whose effect is still growing are skipped.
                    if (!holeInfo.startForce) continue;
                    forceTarget(holeInfo);
                }

                yield return null;
            }

            isCannotAttack(false);

            if (_fxLoopLight != null)
            {
                _fxLoopLight.end();
                _fxLoopLight = null;
            }

            //获得掉入的目标
            var hitHole = _holeCatchPlayer ?? (_holeList.Count > 0 ? getRandomHole() : null);
            if (hitHole == null)
            {
                stopAction();
                yield break;
            }

            //跳出坑坑
            if (_pfbFxFallHole.loaded != null)
            {
                Object.Instantiate(_pfbFxFallHole.loaded, Game_ExFunc.fitOnTerrain(_role.rTrans.position), Quaternion.identity);
            }
            Ex.fmod_play(_sndJumpIn, _role);
            yield return new WaitForSeconds(playAniWithEvts(_role, _clipFall));

            // Teleports beside the chosen hole and faces it before the strike.
            var attackPos = getJumpPos(hitHole.position);
            _role.rTrans.position = attackPos;
            _role.faceTo(hitHole.position);
            if (_pfbFxOutHole.loaded != null)
            {
                Object.Instantiate(_pfbFxOutHole.loaded, attackPos, Quaternion.identity);
            }
            Ex.fmod_play(_sndJumpOut, _role);

            totalAniDur = playAniWithEvts(_role, _clipJump, null, (key) =>
                       {
                           if (key.Equals("da"))
                           {
                               if (_pfbFxBlade.loaded != null)
                               {
                                   Object.Instantiate(_pfbFxBlade.loaded, _role.getBonePos("atk"), Quaternion.identity).GetComponent<Game_Fx>().setDir(_role.rwDir);
                               }

                               // Only targets caught by the chosen hole are hit.
                               foreach (var target in hitHole.targetList)
                               {
                                   if (target == null) continue;
                                   hitTarget(target);
                               }
                           }
                       }, null);
            yield return new WaitForSeconds(totalAniDur);
            // Targets must be released before `clearHole` empties `_holeList`, because
            // `clearTargetList` walks that list.
            clearTargetList();
            clearHole();
            stopAction();
        }

        /// <summary>
        /// On cancel, this undoes what the coroutine would otherwise clean up: caught roles, holes,
        /// stealth and the loop effect.
        /// </summary>
        public override void stopAction(bool isCancel = false)
        {
            if (isCancel)
            {
                clearTargetList();
                clearHole();
                isCannotAttack(false);
                if (_fxLoopLight != null)
                {
                    _fxLoopLight.end();
                    _fxLoopLight = null;
                }
            }
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        /// <summary>
        /// Checks that the target is alive and within 6 units horizontally.
        /// </summary>
        private bool checkTargetInRange(Game_Role target)
        {
            if (target == null || !target.rIsAlive) return false;

            var dis = target.rTrans.position - _role.rTrans.position;
            dis.y = 0;
            var range = 6;
            return dis.sqrMagnitude < range * range;
        }
        private void hitTarget(Game_Role target)
        {
            if (_pfbFxHit.loaded != null)
            {
                Game_ExFunc.instFxHit(_pfbFxHit.loaded, target, _role);
            }
            onHit(_role, target, this);
        }

        /// <summary>
        /// The hint effect shows at full radius at once, while the hole effect tweens from zero;
        /// the tween's completion activates the hole and ends the hint.
        /// </summary>
        private void createHole(Vector3 pos)
        {
            var newHole = new KnightHoleInfo();
            newHole.position = pos;
            newHole.radius = _radiusInv.RandVal;
            newHole.startForce = false;
            newHole.fxHint = Object.Instantiate(_pfbFxHint.loaded, pos, Quaternion.identity).GetComponent<Game_Fx>();
            newHole.fxHint.transform.localScale = Vector3.one * newHole.radius;

            newHole.fxHole = Object.Instantiate(_pfbFxHole.loaded, pos, Quaternion.identity).GetComponent<Game_Fx>();
            newHole.fxHole.transform.localScale = Vector3.zero;
            newHole.fxHole.transform.DOScale(Vector3.one * newHole.radius, _timeChangeScale)
                                     .OnComplete(delegate ()
                                     {
                                         newHole.startForce = true;
                                         newHole.fxHint.end();
                                         newHole.fxHint = null;
                                     });

            _holeList.Add(newHole);
        }
        /// <summary>
        /// DOKill stops a growing tween, so its OnComplete does not later reactivate a cleared
        /// hole.
        /// </summary>
        private void clearHole()
        {
            foreach (var holeInfo in _holeList)
            {
                if (holeInfo.fxHole != null)
                {
                    holeInfo.fxHole.transform.DOKill();
                    holeInfo.fxHole.end();
                }

                if (holeInfo.fxHint != null)
                {
                    holeInfo.fxHint.end();
                }
            }
            _holeList.Clear();
        }
        /// <summary>
        /// A buffed role loses the buff; otherwise a role is unfrozen only if this skill is its
        /// force affector.
        /// </summary>
        private void clearTargetList()
        {
            foreach (var holeInfo in _holeList)
            {
                if (holeInfo.targetList.Count == 0) continue;

                foreach (var target in holeInfo.targetList)
                {
                    // 强行益处target
                    if (target != null && _buff.loaded != null && target.hasBuff(_buff.loaded.name))
                    {
                        target.delBuff(_buff.loaded.name);
                    }
                    else if (target != null && target.rForceAffector == this)
                    {
                        target.freeze(this, eRoleFreezeType.forceEx, false, this);
                    }
                }
                holeInfo.targetList.Clear();
            }
        }

        private bool isTargetInRange(Vector3 pos, Vector3 targetPos, float dis)
        {
            var d1 = pos - targetPos;
            d1.y = 0;
            return d1.sqrMagnitude < dis * dis;
        }

        /// <summary>
        /// The filter both applies the catch effect and decides acceptance, so already buffed or
        /// forceEx-frozen roles are skipped and each role is caught once.
        /// </summary>
        private void forceTarget(KnightHoleInfo holeInfo)
        {
            var filterCb = new System.Func<Game_Role, bool>((hitOne) =>
            {
                if (hitOne == null || !hitOne.rIsAlive) return false;
                if (_buff.loaded)
                {
                    if (hitOne.hasBuff(_buff.loaded.name)) return false;
                }
                else if (hitOne.rFreezeStatus == eRoleFreezeType.forceEx) return false;

                if (hitOne.rwStealth) return false;

                if (!_buff.loaded)
                {
                    hitOne.freeze(this, eRoleFreezeType.forceEx, true, this);
                }
                else
                {
                    hitOne.addBuff(_buff.loaded, _role, this);
                }

                // With no buff, a role counts only if the freeze took effect with this skill as
                // its affector.
                if (_buff.loaded == null && hitOne.rForceAffector != this) return false;

                if (hitOne == _player)
                {
                    // Recording the hole stops the hole loop at its next condition check.
                    _holeCatchPlayer = holeInfo;
                }

                return true;
            });

            // Accepted roles play their hit-fly animation and join this hole's target list.
            var hitCb = new System.Action<Game_Role, Game_Role[]>((hitOne, hitList) =>
                    {
                        hitOne.changeAni(hitOne.getBaseAni(eAniTypeBase.hitFly));
                        holeInfo.targetList.Add(hitOne);
                    });
            checkArea(_role, holeInfo.radius * _logicRadiusRate, holeInfo.position, filterCb, hitCb, true);
        }
        /// <summary>
        /// The landing spot is 3 units from the hole along the horizontal camera-to-hole direction
        /// rotated by 90 or -90 degrees, so it lies sideways on screen. A random side is tried
        /// first, then the other side. If neither spot is valid, the result is the reachable point
        /// on the line toward the second spot.
        /// </summary>
        private Vector3 getJumpPos(Vector3 holePos)
        {
            var dirFromCam = holePos - CommonCode.Glb<Game_CamMgr>.Inst.rTrans.position;
            dirFromCam.y = 0;
            var sign = UnityEngine.Random.Range(0, 1f) > 0.5 ? -90 : 90;
            var randDir = CommonCode.Ex.rotateY(dirFromCam.normalized, sign);
            var checkPos = holePos + randDir * 3;
            if (Game_ExFunc.checkStandPosValid(checkPos))
            {
                return checkPos;
            }

            randDir = CommonCode.Ex.rotateY(dirFromCam.normalized, -sign);
            checkPos = holePos + randDir * 3;
            if (Game_ExFunc.checkStandPosValid(checkPos))
            {
                return checkPos;
            }

            return Game_ExFunc.findLineBlockedPos(holePos, checkPos);
        }

        /// <summary>
        /// Picks the hole with the most caught targets, taking the earliest one on a tie; if every
        /// list is empty, it picks the last hole created.
        /// </summary>
        private KnightHoleInfo getRandomHole()
        {
            var count = 0;
            KnightHoleInfo hitInfo = null;
            foreach (var holeInfo in _holeList)
            {
                if (holeInfo.targetList.Count > count)
                {
                    count = holeInfo.targetList.Count;
                    hitInfo = holeInfo;
                }
            }
            return hitInfo ?? _holeList[_holeList.Count - 1];
        }

        /// <summary>
        /// True makes the role stealthed, disables its collider and stops role checks; false
        /// restores all three.
        /// </summary>
        private void isCannotAttack(bool open)
        {
            _role.rwStealth = open;
            _role.rMisc._col.enabled = !open;
            _role.rMisc._isCheckRole = !open;
        }
    }
}
