/*
 * Branches on whether the target is within a fraction of the main skill's reach, going left when
 * inside and right when outside. As in the HP node, the chosen branch is reused until the interval
 * for that branch has elapsed.
 */
using UnityEngine;
namespace JalmeDex
{
    /*检查主动释放技能是否在范围内
     */
    public class DTNode_CheckInRange : DTNode
    {
        public float leftCheckInterval = 1;
        public float rightCheckInterval = 1;
        public float disFactor = 0.5f;//判断距离的因子
        private float _lastCheckTime = 0;//上次检查时间
        private bool _isLeft = false;

        public override eAIActionType exce(Game_RoleAi_SimulatePlayer agent)
        {
            var checkInterval = rightCheckInterval;
            if (this._isLeft)
                checkInterval = leftCheckInterval;
            if (_lastCheckTime + checkInterval > Time.time)
            {
                if (this._isLeft)
                    return exceLeft(agent);
                return exceRight(agent);
            }
            _lastCheckTime = Time.time;

            var role = agent.getRole();
            var target = agent.rwTarget;
            var skill = role.rMainAttckSkill;
            // The reach from GetSkillAtkDis is scaled by disFactor. Unlike CompareDistanc, no
            // minimum of 1 is applied. With reach 4 and factor 0.5, the limit is 2.
            var atkDis = GetSkillAtkDis(skill, role, target) * this.disFactor;
            var dis = target.rTrans.position - role.rTrans.position;
            dis.y = 0;
            var rad = dis.sqrMagnitude;

            // Squared xz comparison. A target 1.5 away gives 2.25, which is below 4, so the node
            // goes left.
            if (rad < atkDis * atkDis)
            {
                this._isLeft = true;
                //在技能攻击范围内
                return exceLeft(agent);
            }
            else
            {
                this._isLeft = false;
                return exceRight(agent);
            }
        }
    }
}
