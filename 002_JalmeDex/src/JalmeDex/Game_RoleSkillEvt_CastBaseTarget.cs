/*
 * Spawns the inherited projectile patterns from the target instead of the caster. The start point
 * is a target bone, optionally lifted a fixed height above the terrain, while the aim runs from
 * the caster's position to the target's. For one named skill, fire also limits how many casts run
 * per frame as frame time grows. The ring pattern, projectile setup and end handling are
 * overridden to place shots around the target, optionally skip the target and optionally drop
 * end-of-flight handling.
 */
using System;
using CommonCode;
using FMODUnity;
using Shimmer;
using Spine;
using Spine.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_CastBaseTarget : Game_RoleSkillEvt_Cast
    {
        [SerializeField] private bool _skipBaseTarget;
        [SerializeField] private bool _addColSize;
        [SerializeField] private float _exColSize;
        [SerializeField] private bool _endNoHit; //不再结算伤害或者其他逻辑
        [SerializeField] private bool _useExCastPos;
        [SerializeField] private float heightToGround = 1.5F;
        private int curFrame;
        private int fireCount;

        /// <summary>
        /// Appends " totem" to the inherited _onKey string once, when the component loads.
        /// </summary>
        private void Awake() {
            _onKey += " totem";
        }

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            // A target is required, since every position here is taken from it.
            if (target == null)
                return;

            //飞行钢索
            if (skill != null && skill.rGameName.Contains("skill_name_skill_equip_flyHitWind")) {
                // fireCount counts this skill's casts in the current frame and resets when the
                // frame changes.
                if (curFrame != Time.frameCount) {
                    curFrame = Time.frameCount;
                    fireCount = 0;
                }

                // Frames of 0.025 s or faster have no cap. Slower frames allow 12 casts per frame,
                // then 8 above 0.034 s, 4 above 0.05 s and 1 above 0.1 s. Example: a 0.04 s frame
                // allows 8.
                if (Time.unscaledDeltaTime <= 0.025f) {
                    // pass
                }
                else {
                    if (Time.unscaledDeltaTime > 0.025f && fireCount >= 12) {
                        return;
                    }

                    if (Time.unscaledDeltaTime > 0.034f && fireCount >= 8) {
                        return;
                    }

                    if (Time.unscaledDeltaTime > 0.05f && fireCount >= 4) {
                        return;
                    }

                    if (Time.unscaledDeltaTime > 0.1f && fireCount >= 1) {
                        return;
                    }
                }

                fireCount += 1;
            }

            base.fire(key, caster, target, skill, exData);
        }

        protected override (Vector3 castPos, Vector3 disVec) calPosAndDisVec(Game_Role target, object[] exData) {
            Game_Role baseT = target;

            var curCasterPos = baseT.rTrans.position;
            if (baseT != null) {
                if (_boneName.isNotNull() && baseT.hasBone(_boneName)) {
                    curCasterPos = baseT.getBonePos(_boneName, 0f);
                }
                else {
                    for (int i = 0; i < _castBone.Length; i++) {
                        if (baseT.hasBone(_castBone[i])) {
                            curCasterPos = baseT.getBonePos(_castBone[i], 0f);
                            break;
                        }
                    }
                }
            }

            curCasterPos.y += _castPosOffsetY;

            // A positive heightToGround snaps the position to the terrain, then lifts it by that
            // value above the ground.
            if (heightToGround > 0.0001f) {
                curCasterPos = Game_ExFunc.fitOnTerrain(curCasterPos);
                curCasterPos.y += heightToGround;
            }

            // The aim runs between the two roles' transforms, not their bones or offsets.
            var disVec = target.rTrans.position - _role.rTrans.position;

            // When exData[0] is missing, the computed point is kept.
            if (_useExCastPos) {
                curCasterPos = exData.getVal(0, curCasterPos);
            }

            return (curCasterPos, disVec);
        }

        protected override void spreadCast(Game_Role target, int mulPower, Vector3 castPos, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> endFunc) {
           var countFan = mulPower;
            countFan = countFan < 1 ? 1 : countFan;
            var oneAngle = 360f / countFan;
            var calDir = _castDir;
            for (int i = 0; i < countFan; i++) {
                if (i != 0) {
                    calDir = calDir.rotateY(-oneAngle);
                }

                // The ring sits on the cast point unless _addColSize pushes each shot out by the
                // target's _colSize plus _exColSize.
                var newOrigPos = castPos;
                if (_addColSize) {
                    newOrigPos = castPos + calDir * (target.rMisc._colSize + _exColSize);
                }


                // Every ring projectile spawns at newOrigPos, each aimed 90 degrees off its ring
                // direction.
                var cast = fx_tool_pool.Instance.getFxWithDefaultGo(_castObjReplace, newOrigPos).GetComponent<Game_CastObj>();

                cast._evtHit += hitFunc;
                castObjInit(cast, target, calDir.rotateY(-90));
                cast._evtEnd += endFunc;
                _role.notify("msg_on_castObj", _role, target, _skill, cast);
            }
        }

        protected override void castObjInit(Game_CastObj cast, Game_Role target, Vector3 dir, Game_Role skipOne = null) {
            // An explicit skipOne, as passed for clone shots, takes precedence over
            // _skipBaseTarget.
            if (skipOne == null && _skipBaseTarget) {
                skipOne = target;
            }

            cast.init(_role, target, _skill, dir, skipOne);
        }

        protected override void flyEnd(string key, Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamageX, Vector3 castPos, Vector3 disVec) {
            // With _endNoHit the end callback does nothing; contacts raised through the hit
            // callback still reach makeHit.
            if (!_endNoHit) {
                base.flyEnd(key, fly, hitPos, hitOne, stackPfb, exDamageX, castPos, disVec);
            }
        }
    }
}
