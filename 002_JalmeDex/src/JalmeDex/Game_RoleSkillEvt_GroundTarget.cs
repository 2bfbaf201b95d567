/*
 * Drops the acting role onto the terrain below its current position during a skill animation,
 * moving it along _actionCurve. The _key_end key stops the movement.
 */
using System.Collections;
using UnityEngine;
namespace JalmeDex
{
    public class Game_RoleSkillEvt_GroundTarget : Game_RoleSkillEvt
    {
        [SerializeField] AnimationCurve _actionCurve;
        IEnumerator _coFall;
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key == _key_end)
            {
                Ex.log("stop");
                if (_coFall != null)
                {
                    StopCoroutine(_coFall);
                    _coFall = null;
                }
                return;
            }
            if (role == null)
            {
                return;
            }
            StartCoroutine(_coFall = coFall(role, skill, exData));
        }

        IEnumerator coFall(Game_Role role, Game_RoleSkill skill, object[] exData)
        {
            // Move duration is a share of the current clip's real length. A 1.5 s clip at ani
            // scale 1.5 lasts 1 s, and times exData[1] (default 0.2) that gives 0.2 s.
            var trackDuration = role.rCurAniTrack.Animation.Duration / skill.getAniScale();
            float actionTime = trackDuration * Ex.getVal(exData, 1, 0.2f);
            var startPos = role.rTrans.position;

            var targetPos = role.rTrans.position;
            targetPos = Game_ExFunc.fitOnTerrain(targetPos);

            var disVec = targetPos - startPos;

            float timeStamp = 0;
            float divVal = 1 / actionTime;
            while (timeStamp < actionTime)
            {
                // Stops where it is if the role is gone, frozen or dead. Only a full run snaps the
                // role to the terrain point at the end.
                if (role == null || role.rFreezeStatus != 0 || !role.rIsAlive)
                {
                    yield break;
                }
                float per = timeStamp * divVal;
                float curve = _actionCurve.Evaluate(per);

                var pos = startPos + disVec * curve;
                role.rTrans.position = pos;
                role.updateGrid();
                timeStamp += Time.smoothDeltaTime;
                yield return null;
            }
            role.rTrans.position = targetPos;
            _coFall = null;
        }
    }
}
