/*
 * Branches on the role's combined health plus shield ratio. At or above hpFactor it goes left;
 * below it goes right. The result is held for a cooldown whose length depends on which branch was
 * last taken.
 */
using UnityEngine;
namespace JalmeDex
{
    public class DTNode_CheckHP : DTNode
    {
        public float hpFactor = 0.3f;
        public float leftCheckInterval = 1;
        public float rightCheckInterval = 1;

        /// <summary>
        /// Starts at 0, so the first real check happens once Time.time passes the right interval.
        /// Until then the default _isLeft of false sends calls right.
        /// </summary>
        private float _lastCheckTime = 0;//上次检查时间
        private bool _isLeft = false;

        public override eAIActionType exce(Game_RoleAi_SimulatePlayer agent)
        {
            var checkInterval = rightCheckInterval;
            if (this._isLeft)
                checkInterval = leftCheckInterval;
            // Inside the interval, the previous branch is repeated without reading any properties.
            if (_lastCheckTime + checkInterval > Time.time)
            {
                if (this._isLeft)
                    return exceLeft(agent);
                return exceRight(agent);
            }
            _lastCheckTime = Time.time;

            var role = agent.getRole();
            var fdata = role.getFData();
            // Shield is counted in both the maximum and the current value. For example, hp 100
            // plus shield 50 gives a max of 150; a current 30 plus 0 gives 0.2, which is below
            // 0.3, so the node goes right.
            var maxHp = fdata.getProp(eRolePropType.hp, role) + fdata.getProp(eRolePropType.shield, role);
            var hp = fdata.getProp(eRolePropType.rtHp, role) + fdata.getProp(eRolePropType.rtShield, role);
            if (hp / maxHp < this.hpFactor)
            {
                this._isLeft = false;
                return exceRight(agent);
            }
            else
            {
                this._isLeft = true;
                //体力有
                return exceLeft(agent);
            }
        }
    }
}
