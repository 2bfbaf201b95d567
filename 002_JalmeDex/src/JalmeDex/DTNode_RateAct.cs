/*
 * Branches at random: with probability rate it goes left, otherwise right. Each outcome is held
 * for the interval of the branch it picked, so the node does not re-roll on every tree tick.
 */
using UnityEngine;
namespace JalmeDex
{
    public class DTNode_RateAct : DTNode
    {
        public float leftCheckInterval = 1;
        public float rightCheckInterval = 1;
        public float rate = 0.3f;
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

            // The roll is uniform on 0 to 1. With rate 0.3, a roll of 0.25 goes left and is kept
            // for leftCheckInterval seconds.
            if (UnityEngine.Random.Range(0f, 1f) < this.rate)
            {
                //触发，就跳转
                this._isLeft = true;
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
