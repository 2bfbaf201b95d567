/*
 * Moves a role along a timed hop in its facing direction. The skill's actionMove value sets the
 * distance, and the distance can be capped at the target's distance. The landing point is pulled
 * back at obstacles, and if the result is too short a new landing point is searched for. fire
 * starts the hop on any key except the end key, and the end key stops a running hop. The coroutine
 * reference lives in _coMove, so that a later end key can find and stop it.
 */
using CommonCode;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Jump : Game_RoleSkillEvt
    {
        [SerializeField]
        private bool _affectByRoleSpd = true;
        [SerializeField]
        private ValMinMax _heightOffset;
        [SerializeField, Tooltip("是否考虑目标距离，默认不考虑则跳固定距离")]
        private bool _toTarget;
        [SerializeField, Tooltip("当朝跳跃被阻挡后跳跃距离小于此值时用AI路径方向重新寻找跳跃点")]
        private float _checkJumpLen = 3f;

        /// <summary>
        /// Holds the running hop so the end key can stop it; it is cleared when the hop finishes
        /// normally.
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
            if ( role == null )
                return;
            // Each non-end key starts a new coroutine; an earlier one that is still running is not
            // stopped here.
            StartCoroutine( _coMove = coJump( role, target, skill, exData ) );
        }

        private IEnumerator coJump( Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData ) {
            // Duration example: a 1.5 s animation at ani scale 1 with a fraction of 0.4 gives a
            // 0.6 s hop; without a value in exData the fraction is 0.2.
            float ratio = role.rCurAniTrack.Animation.Duration / skill.getAniScale();
            float actionTime = ratio * exData.getVal( 1, 0.2f );
            bool cannotMove = false;
            // A role with zero move speed still hops vertically, but it lands back on its start
            // position.
            if ( _affectByRoleSpd && role.getMoveSpd( true ) < 0.001f ) {
                cannotMove = true;
            }
            Vector3 startPos = role.rTrans.position;
            Vector3 roleWDir = role.rwDir;
            roleWDir.y = 0;
            // Capped distance: with actionMove 6 and a target 4 units away on the flat plane, the
            // hop covers 4 units.
            float disVal = skill.rRunData.getProp( eRoleSkillPropType.actionMove );
            if ( _toTarget && target != null ) {
                Vector3 targetDir = target.rTrans.position - startPos;
                targetDir.y = 0;
                float distance = targetDir.magnitude;
                if ( distance < disVal ) {
                    disVal = distance;
                }
            }
            Vector3 endPos = startPos + roleWDir.normalized * disVal;
            // If the landing point can't be stood on or its map tile isn't open, the end is moved
            // back to where the straight line from the start is blocked.
            if ( !endPos.fitOnTerrain().checkStandPosValid() || !Game_TileMap.getCloseMap( endPos ).rwIsOpen ) {
                endPos = Game_ExFunc.findLineBlockedPos( startPos, endPos, 1 ).fitOnTerrain();
            }
            var dis2 = ( endPos - startPos ).sqrMagnitude;
            // Squared lengths are compared, so the default 3 means any landing closer than 9
            // squared units (3 units) triggers a search toward the target, or toward the level's
            // rGogogoPos when there is no target.
            if ( dis2 < _checkJumpLen * _checkJumpLen ) {
                Vector3 pos2 = startPos;
                if ( target != null ) {
                    pos2 = target.rTrans.position;
                } else {
                    pos2 = Game_Level.rwInst.rGogogoPos;
                }
                endPos = Game_ExFunc.findNextJumpPos( role, startPos, endPos, pos2, disVal ).fitOnTerrain();
            }
            // This peak height is relative to the start, and the loop below adds startPos.y to it,
            // so the ground height counts once at the top of the arc.
            float jumpHeight = _heightOffset.RandVal;
            Vector3 disVec = endPos - startPos;
            AnimationCurve jumpCurve = Vals.Inst._curves._defCurve;
            var timeStamp = 0f;
            var divVal = 1 / actionTime;
            // Horizontal position moves linearly from start to end, and only the height follows
            // the curve; freezing or death ends the hop where it stands, with no final placement
            // and no notify.
            while ( timeStamp < actionTime ) {
                if ( role == null || role.rFreezeStatus != eRoleFreezeType.none || !role.rIsAlive )
                    yield break;
                float rateVal = timeStamp * divVal;
                Vector3 tempPos = startPos + disVec * rateVal;
                if ( cannotMove ) {
                    tempPos = startPos;
                }
                tempPos.y = startPos.y + jumpHeight * jumpCurve.Evaluate( rateVal );
                role.rTrans.position = tempPos;
                role.updateGrid();
                timeStamp += Time.smoothDeltaTime;
                yield return null;
            }
            // The final placement sets the real landing height, because inside the loop y stays
            // relative to the start.
            if ( cannotMove ) {
                role.rTrans.position = startPos;
            } else {
                role.rTrans.position = endPos;
            }
            // Listeners get msg_on_teleportEnd only after a hop that completes.
            role.notify( "msg_on_teleportEnd", role, null, skill );
            _coMove = null;
        }
    }
}
