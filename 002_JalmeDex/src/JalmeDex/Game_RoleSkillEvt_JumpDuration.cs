/*
 * Splits a jump into a rise and a fall that separate keys start. The start key plays the first
 * half of the shared curve while the role moves forward by actionMove. The half key plays the
 * second half from wherever the role is then, moves it another actionMove and lands it on the
 * terrain. The end key stops both phases. If both phases run to the end, the role covers twice
 * actionMove horizontally, for example 8 units when actionMove is 4.
 */
using CommonCode;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_JumpDuration : Game_RoleSkillEvt
    {
        [SerializeField]
        private string _keyOnStart;
        [SerializeField]
        private string _keyOnHalf;
        [SerializeField]
        private string _keyOnEnd;
        [SerializeField]
        private float _jumpTime;
        [SerializeField]
        private float _fallTime;
        [SerializeField]
        private ValMinMax _heightOffset;

        /// <summary>
        /// The two coroutines are tracked on their own so that the end key can stop either or both.
        /// </summary>
        private IEnumerator _coJump;
        private IEnumerator _coFall;

        private void Awake() {
            // The three configured keys are compared inside fire, so _onKey is set to the
            // catch-all key here.
            _onKey = _key_all;
        }

        public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData ) {
            if ( key == _keyOnStart ) {
                StartCoroutine( _coJump = coJump( role, skill, exData ) );
            } else if ( key == _keyOnHalf ) {
                StartCoroutine( _coFall = coFall( role, skill, exData ) );
            } else if ( key == _keyOnEnd ) {
                if ( _coJump != null ) {
                    StopCoroutine( _coJump );
                    _coJump = null;
                }
                if ( _coFall != null ) {
                    StopCoroutine( _coFall );
                    _coFall = null;
                }
            }
        }

        /// <summary>
        /// Rise phase: the curve is sampled from 0 up to just under 0.5, and the sampled height is
        /// added to the start height. There is no final snap, so the role stays wherever the last
        /// frame put it.
        /// </summary>
        private IEnumerator coJump( Game_Role role, Game_RoleSkill skill, object[] exData ) {
            float jumpTime = _jumpTime;
            Vector3 startPos = role.rTrans.position;
            Vector3 roleWDir = role.rwDir;
            roleWDir.y = 0;
            float disVal = skill.rRunData.getProp( eRoleSkillPropType.actionMove );
            // roleWDir has zero y, so endPos is level with the start and only the curve changes
            // height during the rise.
            Vector3 endPos = startPos + roleWDir.normalized * disVal;
            float jumpHeight = _heightOffset.RandVal;
            Vector3 disVec = endPos - startPos;
            AnimationCurve jumpCurve = Vals.Inst._curves._defCurve;
            var timeStamp = 0f;
            var divVal = 1 / jumpTime;
            while ( timeStamp < jumpTime ) {
                if ( role == null || role.rFreezeStatus != eRoleFreezeType.none || !role.rIsAlive )
                    yield break;
                float rateVal = timeStamp * divVal;
                Vector3 tempPos = startPos + disVec * rateVal;
                tempPos.y += jumpHeight * jumpCurve.Evaluate( rateVal / 2 ); ;
                role.rTrans.position = tempPos;
                role.updateGrid();
                timeStamp += Time.smoothDeltaTime;
                yield return null;
            }
            _coJump = null;
        }

        /// <summary>
        /// Fall phase: it starts from the role's current position, which can be in mid air, and
        /// ends exactly on the terrain point actionMove ahead.
        /// </summary>
        private IEnumerator coFall( Game_Role role, Game_RoleSkill skill, object[] exData ) {
            float fallTime = _fallTime;
            Vector3 startPos = role.rTrans.position;
            Vector3 roleWDir = role.rwDir;
            roleWDir.y = 0;
            float disVal = skill.rRunData.getProp( eRoleSkillPropType.actionMove );
            Vector3 endPos = startPos + roleWDir.normalized * disVal;
            endPos = endPos.fitOnTerrain();

            // The height is drawn again here, separately from the value used by the rise.
            float jumpHeight = _heightOffset.RandVal;
            Vector3 disVec = endPos - startPos;
            AnimationCurve jumpCurve = Vals.Inst._curves._defCurve;
            var timeStamp = 0f;
            var divVal = 1 / fallTime;
            // The ground height below the start is the base, not the mid-air start y. At rateVal 0
            // the height is that ground height plus the height times the curve at 0.5, where the
            // rise phase left off.
            float groundStartY = startPos.fitOnTerrain().y;
            while ( timeStamp < fallTime ) {
                if ( role == null || role.rFreezeStatus != eRoleFreezeType.none || !role.rIsAlive )
                    yield break;
                float rateVal = timeStamp * divVal;
                Vector3 tempPos = startPos + disVec * rateVal;
                tempPos.y = Mathf.Lerp( groundStartY, endPos.y, rateVal ) + jumpHeight * jumpCurve.Evaluate( 0.5f + rateVal / 2 ); ;
                role.rTrans.position = tempPos;
                role.updateGrid();
                timeStamp += Time.smoothDeltaTime;
                yield return null;
            }
            // Snaps onto the fitted landing point, so the role ends on the ground after a fall
            // that completes.
            role.rTrans.position = endPos;
            _coFall = null;
        }
    }
}
