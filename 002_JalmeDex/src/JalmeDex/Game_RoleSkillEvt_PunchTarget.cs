/*
 * Dashes the acting role to a target's hit point along _actionCurve. Unless the role is grounded
 * under a buff freeze, it then retreats a random distance along _backCurve. fire starts coJump on
 * any key other than the end key and keeps it in _coMove, and stops it on the end key. Both phases
 * stop when the role dies, when it is frozen while airborne, or when it is frozen by anything
 * other than a buff. Phase lengths scale with the role's current animation duration.
 */
using System.Collections;

using CommonCode;

using DG.Tweening;

using UnityEngine;


namespace JalmeDex
{
    /// <summary>
    /// 攻击目标事件
    /// </summary>
    public class Game_RoleSkillEvt_PunchTarget : Game_RoleSkillEvt
    {
        [SerializeField]
        private float _punchTime = 0.2f;
        [SerializeField]
        private ValMinMax _targetOffset;
        [SerializeField]
        private ValMinMax _backDis;
        [SerializeField]
        private AnimationCurve _actionCurve;
        [SerializeField]
        private AnimationCurve _backCurve;
        [SerializeField]
        private ValMinMax _fullSpd;

        private IEnumerator _coMove = null;
        


        private new void Awake()
        {
            // Adds an end key to _onKey; fire compares keys against _key_end to stop the movement.
            _onKey += " end";
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key == _key_end)
            {
                if (_coMove != null)
                {
                    StopCoroutine(_coMove);
                    _coMove = null;
                }

                return;
            }

            // Any key other than the end key starts a jump when both roles are present.
            if (role == null || target == null)
                return;

            StartCoroutine(_coMove = coJump(role, target, skill, exData));
        }



        private IEnumerator coJump(Game_Role role, Game_Role target, Game_RoleSkill skill, object[] exData)
        {
            //前进设置
            float roleFullTime = role.rCurAnim.Duration / skill.getAniScale();
            // exData entries 1 and 2 are read as fractions of the scaled animation length, with
            // _punchTime as the default argument. Example: a 1.0 s clip at animation scale 2 gives
            // 0.5 s, and a fraction of 0.2 gives a 0.1 s dash.
            float actionTime = roleFullTime * exData.getVal(1, _punchTime);
            float backTime = roleFullTime * exData.getVal(2, _punchTime);
            Vector3 startPos = role.rTrans.position;

            Vector3 targetPos = target.rHitPos;
            // Adds a random vertical offset from _targetOffset to the aim point.
            targetPos.y += _targetOffset.RandVal;

            Vector3 disVec = targetPos - startPos;
            float timeStamp = 0;
            // divVal maps elapsed time to the 0 to 1 input of the curve.
            float divVal = 1.0f / actionTime;
            while (timeStamp < actionTime)
            {
                if (role == null || !role.rIsAlive)
                    yield break;

                //受外部控制器影响
                if (role.rFreezeStatus != eRoleFreezeType.none)
                {
                    //逻辑浮空需要使用外部检查
                    if (role.rMisc._flyHeight.x > 0.01f)
                        yield break;

                    //buff影响允许继续
                    if (role.rFreezeStatus != eRoleFreezeType.buff)
                        yield break;
                }

                float curVal = timeStamp * divVal;
                // The curve value scales the whole offset: 0 keeps the start position, 1 reaches
                // the target, and larger values overshoot.
                Vector3 diffCur = disVec * _actionCurve.Evaluate(curVal);
                Vector3 posCur = startPos + diffCur;
                role.rTrans.position = posCur;
                // The role's grid entry is refreshed after every position write.
                role.updateGrid();

                // Time advances by Time.smoothDeltaTime rather than the game delta used elsewhere.
                timeStamp += Time.smoothDeltaTime;
                yield return null;
            }


            //固定修正
            role.rTrans.position = targetPos;


            //是否取消后退
            //判定是否作用在逻辑浮空上
            if ((role.rMisc._flyHeight.x < 0.1f) && (role.rFreezeStatus == eRoleFreezeType.buff))
            {
                // A grounded role under a buff freeze skips the retreat. It is snapped to nearby
                // terrain and, if it is above the ground, tweened down. Example: 2 units above the
                // ground at a speed of 4 takes 0.5 s.
                targetPos = Game_ExFunc.fitOnTerrainNear(targetPos);

                //落地同步
                float diffY = (role.rTrans.position.y - targetPos.y).max(0);
                if (diffY > 0.001f)
                {
                    role.rTrans.DOMoveY(targetPos.y, diffY / _fullSpd.RandVal);
                }
                yield break;
            }


            //后退设置
            Vector3 backVec = -disVec;
            // The retreat is horizontal, opposite the dash direction, with a random length from
            // _backDis.
            backVec.y = 0;
            backVec.Normalize();
            backVec *= _backDis.RandVal;
            Vector3 backPos = targetPos + backVec;

            //目标位置校正
            Game_TileMap_Grid backGrid = Game_TileMap.getStandGrid(backPos);
            // If the retreat point has no grid cell or a blocked one, the role falls back to its
            // starting position.
            if (backGrid == null || Ex.isBlocked(backGrid))
            {
                backPos = startPos;
            }

            if (role.rMisc._flyHeight.x < 0.1f)
            {
                // Grounded roles stop at the first blocked point on the line back, then are fitted
                // to the terrain.
                backPos = Game_ExFunc.findLineBlockedPos(targetPos, backPos);

                //通过地表高度对齐
                backPos = Game_ExFunc.fitOnTerrainNear(backPos);
            }


            // The retreat offset is measured from the aim point, where the dash ended.
            disVec = backPos - targetPos;
            timeStamp = 0;
            divVal = 1.0f / backTime;
            while (timeStamp < backTime)
            {
                if (role == null || !role.rIsAlive)
                    yield break;

                //受外部控制器影响
                if (role.rFreezeStatus != eRoleFreezeType.none)
                {
                    //逻辑浮空需要使用外部检查
                    if (role.rMisc._flyHeight.x > 0.01f)
                        yield break;

                    //buff影响允许继续
                    if (role.rFreezeStatus != eRoleFreezeType.buff)
                        yield break;
                }

                float curVal = timeStamp * divVal;
                Vector3 diffCur = disVec * _backCurve.Evaluate(curVal);
                Vector3 posCur = targetPos + diffCur;
                role.rTrans.position = posCur;
                role.updateGrid();

                timeStamp += Time.smoothDeltaTime;
                yield return null;
            }

            //固定修正
            role.rTrans.position = backPos;

            // _coMove is cleared here, when the retreat ends normally.
            _coMove = null;
        }
    }
}
