/*
 * Jumps a role to a target over a time taken from exData or from _defJumpTime. By default the role
 * lands _disToTarget short of the target on the line from itself. It lands on the target's own
 * position when that stand grid is missing, has no tile or holds a non-role object. With _symmetry
 * the role instead jumps to the mirror point beyond the target. Both paths advance with
 * Glb.rGameDTime and snap to the landing point once the time has run out.
 */
using CommonCode;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSKillEvt_JumpTarget : Game_RoleSkillEvt
    {
        [SerializeField]
        private float _defJumpTime = 0.2f;
        [SerializeField]
        private ValMinMax _jumpHeight;
        [SerializeField]
        private float _disToTarget = 1.5f;
        [SerializeField]
        private bool _symmetry;

        /// <summary>
        /// Holds the running jump so the end key can stop it.
        /// </summary>
        private IEnumerator _coJump;

        public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData ) {
            if ( key == _key_end ) {
                if ( _coJump != null ) {
                    StopCoroutine( _coJump );
                    _coJump = null;
                }
                return;
            }
            if ( role == null || target == null )
                return;
            StartCoroutine( _coJump = coJump( role, target, skill, exData ) );
        }

        private IEnumerator coJump( Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData ) {
            float jumpTime = exData.getVal( 1, _defJumpTime );
            float jumpHeight = _jumpHeight.RandVal;
            Vector3 selfPos = role.rTrans.position;
            Vector3 targetPos = target.rTrans.position;
            Vector3 disVec = targetPos - selfPos;
            // Example: with the role 4 units from the target and _disToTarget 1.5, the landing
            // point is 2.5 units from the role.
            Vector3 jumpPos = targetPos + -disVec.normalized * _disToTarget;
            if ( _symmetry ) {
                // Mirror example: a role at (0,0,0) and a target at (4,0,0) give (8,0,0), as far
                // beyond the target as the role is before it.
                jumpPos = targetPos + disVec;
                jumpPos = jumpPos.fitOnTerrainNear();
                // disVec is taken before the obstacle test, so the path still aims at the fitted
                // mirror point while jumpPos may be the nearer blocked point.
                disVec = jumpPos - selfPos;
                jumpPos = Game_ExFunc.findLineBlockedPos( selfPos, jumpPos, 1 ).fitOnTerrainNear();

                var timeStamp = 0f;
                var divVal = 1 / jumpTime;
                while ( timeStamp < jumpTime ) {
                    if ( role == null || role.rFreezeStatus != eRoleFreezeType.none || !role.rIsAlive )
                        yield break;
                    float rateVal = timeStamp * divVal;
                    Vector3 tempPos = selfPos + disVec * rateVal;
                    // A position on the path that can't be stood on is replaced horizontally by
                    // the landing point.
                    if ( !tempPos.checkStandPosValid() ) {
                        tempPos = jumpPos;
                    }
                    // In this branch the height is the target's y plus the rolled height, times
                    // the curve, and it is not added to the role's start height.
                    tempPos.y = (targetPos.y + jumpHeight) * Vals.Inst._curves._defCurve.Evaluate( rateVal );
                    role.rTrans.position = tempPos;
                    role.updateGrid();
                    timeStamp += Glb.rGameDTime;
                    yield return null;
                }
                role.rTrans.position = jumpPos;
            } else {
                jumpPos = jumpPos.fitOnTerrainNear();
                var grid = Game_TileMap.getStandGrid( jumpPos );
                if ( grid == null || grid.rwTile == null ||
                    ( grid.rwObj != null && !( grid.rwObj is Game_Role ) ) ) {
                    jumpPos = targetPos;
                }
                disVec = jumpPos - selfPos;
                float curTime = 0;
                // Despite its name, this holds the inverse of the jump time and turns the elapsed
                // time into a 0 to 1 rate.
                var timeStamp = 1 / jumpTime;
                while ( curTime < jumpTime ) {
                    if ( role == null || role.rFreezeStatus != eRoleFreezeType.none || !role.rIsAlive )
                        yield break;
                    float rateVal = curTime * timeStamp;
                    Vector3 tempPos = selfPos + disVec * rateVal;
                    // Here the curve height is added to the linearly interpolated y, so the arc
                    // rides on the slope from start to landing.
                    tempPos.y += jumpHeight * Vals.Inst._curves._defCurve.Evaluate( rateVal );
                    role.rTrans.position = tempPos;
                    role.updateGrid();
                    curTime += Glb.rGameDTime;
                    yield return null;
                }
                role.rTrans.position = jumpPos;
            }
        }
    }
}
