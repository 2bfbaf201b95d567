/*
 * Makes a role leap over a target and land behind it. The arc is aimed at the target's hit point
 * raised by a random offset. The landing point lies past the target along the start-to-target
 * line, pulled back at obstacles and fitted near the terrain. fire needs both role and target, and
 * the end key stops a running leap.
 */
using CommonCode;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_JumpOver : Game_RoleSkillEvt
    {
        [SerializeField]
        private ValMinMax _targetOffsetY;
        [SerializeField]
        private ValMinMax _targetOffsetDis;
        [SerializeField]
        private bool _affectByRoleSpd;

        /// <summary>
        /// Holds the running leap so the end key can stop it.
        /// </summary>
        private IEnumerator _coMove;

        public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData ) {
            if ( key == _key_end ) {
                if ( _coMove != null ) {
                    StopCoroutine( _coMove );
                    _coMove = null;
                }
                return;
            }
            if ( role == null || target == null )
                return;
            StartCoroutine( _coMove = coJump( role, target, skill, exData ) );
        }

        private IEnumerator coJump( Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData ) {
            float ratio = role.rCurAniTrack.Animation.Duration / skill.getAniScale();
            float actionTime = ratio * exData.getVal( 1, 0.2f );
            // Unlike the plain jump, a role below this move speed does not leap at all.
            if ( _affectByRoleSpd && role.getMoveSpd( true ) < 0.01f ) {
                yield break;
            }
            Vector3 startPos = role.rTrans.position;
            Vector3 targetPos = target.rHitPos;
            targetPos.y += _targetOffsetY.RandVal;
            // The curve is scaled by the rise from the start to the raised target point, so the
            // arc's height depends on that point rather than on a fixed value.
            float jumpHeight = (targetPos.y - startPos.y);
            Vector3 disVec = targetPos - startPos;
            // Overshoot example: if the target is 5 units from the start and the distance factor
            // rolls 0.6, the landing point is 3 units beyond the target along the same 3D line.
            Vector3 endPos = targetPos + disVec * _targetOffsetDis.RandVal;
            // The obstacle test runs from the target to the landing point, so blocking between the
            // start and the target is not checked.
            endPos = Game_ExFunc.findLineBlockedPos( targetPos, endPos, 1 );
            endPos = endPos.fitOnTerrainNear();
            // The vector is recomputed so the interpolation heads for the adjusted landing point
            // and not the raw one.
            disVec = endPos - startPos;
            AnimationCurve jumpCurve = Vals.Inst._curves._defCurve;
            var timeStamp = 0f;
            var divVal = 1 / actionTime;
            while ( timeStamp < actionTime ) {
                if ( role == null || role.rFreezeStatus != eRoleFreezeType.none || !role.rIsAlive )
                    yield break;
                float rateVal = timeStamp * divVal;
                Vector3 tempPos = startPos + disVec * rateVal;
                tempPos.y = startPos.y + jumpHeight * jumpCurve.Evaluate( rateVal );
                role.rTrans.position = tempPos;
                role.updateGrid();
                timeStamp += Time.smoothDeltaTime;
                yield return null;
            }
            // Snaps to the landing point only after a leap that completes; if the role is frozen
            // or dies, it is left mid-path.
            role.rTrans.position = endPos;
            _coMove = null;
        }

    }
}
