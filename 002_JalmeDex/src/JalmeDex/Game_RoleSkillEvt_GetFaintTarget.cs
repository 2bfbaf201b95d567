/*
 * Pulls the living enemies found in an area around the target toward an end point, then applies
 * the skill's hit to each one. fire looks up opposite-layer roles within the skill radius, stops
 * each role's action and AI, and starts one coroutine per role. Each coroutine moves its role from
 * its start point to the end point along _curve over _forceTime seconds, keeps it on the terrain
 * and steers an optional pull effect. If the role survives, it is snapped to the end point, its AI
 * resumes and Game_RoleSkill.onHit runs.
 */
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    //获取击退
    public class Game_RoleSkillEvt_GetFaintTarget : Game_RoleSkillEvt
    {
        [SerializeField]
        private CommonCode.RefGameObject _pullPfb;
        [SerializeField]
        private float _distance;
        [SerializeField]
        private AnimationCurve _curve;
        [SerializeField]
        private float _forceTime;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            float forceTime = _forceTime;
            float radius = skill.rRunData.getProp(eRoleSkillPropType.radius, true);
            Vector3 checkCenterPos = target.rTrans.position.fitOnTerrain();
            // The check centre is raised four radii above the terrain point under the target; for
            // example, radius 2 lifts it by 8 units.
            checkCenterPos.y += radius * 4;
            eLayer layer = role.getOppositeLayerE();
            Game_Role[] rs = skill.getTargetListByArea(layer, radius, checkCenterPos);
            // endPos starts at the target's position and is replaced for each pulled role by the
            // result of findLineBlockedPos, so every role's end point depends on the roles handled
            // before it.
            Vector3 endPos = target.rTrans.position;
            if (rs.Length != 0)
            {
                foreach (var hitOne in rs)
                {
                    if (hitOne == null || !hitOne.rIsAlive)
                    {
                        continue;
                    }
                    // The target itself is not pulled.
                    if (hitOne == target)
                    {
                        continue;
                    }
                    endPos = hitOne.rTrans.position.findLineBlockedPos(endPos).fitOnTerrain();

                    //击飞中间怪物
                    hitOne.actionStop();
                    if (hitOne.rAi != null)
                    {
                        hitOne.rAi.to(false);
                    }

                    // Runs only when the pull completes: it restores the AI and applies the hit
                    // with the original caster and skill.
                    System.Action<Game_Role> action = (one) =>
                    {
                        //恢复行动权
                        if (one.rAi != null)
                        {
                            one.rAi.to(true);
                        }
                        Game_RoleSkill.onHit(role, one, skill);
                    };
                    StartCoroutine(coPull(hitOne, endPos, forceTime, action));
                }
            }
        }

        private IEnumerator coPull(Game_Role hitOne, Vector3 endPos, float time, System.Action<Game_Role> action)
        {
            Game_Fx fx = null;
            if (_pullPfb.loaded != null)
            {
                fx = Game_ExFunc.instFx(_pullPfb.loaded, hitOne.rCenterPos, 1).GetComponent<Game_Fx>();
            }

            bool success = true;
            Vector3 startPos = hitOne.rTrans.position.fitOnTerrain();
            // timeStamp grows by Time.smoothDeltaTime, so the curve is sampled from 0 up to just
            // under 1. At 60 fps with _forceTime 0.5, the samples are about 0, 0.033, 0.067 and so
            // on. With _forceTime 0, the loop is skipped and the role snaps straight to endPos.
            float timeStamp = 0;
            while (timeStamp < time)
            {
                if (hitOne == null || !hitOne.rIsAlive)
                {
                    success = false;
                    break;
                }
                Vector3 temp = startPos + (endPos - startPos) * _curve.Evaluate(timeStamp / time);
                temp = temp.fitOnTerrain();

                hitOne.rTrans.position = temp;
                Vector3 difLen = temp - endPos;
                // _distance is compared against a squared distance, so a value of 4 ends the
                // effect once the role is within 2 units of the end point.
                if (difLen.sqrMagnitude < _distance)
                {
                    if (fx != null)
                    {
                        fx.end();
                        fx = null;
                    }
                }
                if (fx != null)
                {
                    fx.transform.position = hitOne.rCenterPos;
                    fx.setDir((temp - endPos).normalized);
                }
                timeStamp += Time.smoothDeltaTime;
                yield return null;
            }
            if (fx != null)
            {
                fx.end();
            }
            
            // A role that dies or is destroyed during the pull stays where it is and gets neither
            // the AI restore nor the hit.
            if (success && hitOne != null)
            {
                hitOne.rTrans.position = endPos;
                action(hitOne);
            }
        }
    }
}
