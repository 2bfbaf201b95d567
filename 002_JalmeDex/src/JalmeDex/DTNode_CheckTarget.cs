/*
 * Picks the agent's target and branches on whether it has one. A failed search blocks further
 * searches for _lockTime seconds.
 */
using UnityEngine;
namespace JalmeDex
{
    /// <summary>
    /// 检查目标，逻辑：检查玩家是否存活
    /// </summary>
    public class DTNode_CheckTarget : DTNode
    {
        [SerializeField]
        private bool _playerFirst;

        private float _lockTimeStamp;//不能检测的时间戳

        private float _lockTime = 0.2f; //每次检测最大间隔时间时间，这样可以做到，每次检查目标必会搜索到目标，不使用的情况下，搜完后会阻止搜索时间
        /// <summary>
        /// Counts the lock down by the game's frame delta. It can dip slightly below zero, which
        /// exce treats as unlocked.
        /// </summary>
        void Update()
        {
            if (this._lockTimeStamp > 0.0001f)
            {
                this._lockTimeStamp -= CommonCode.Glb.rGameDTime;
            }
        }
        public override eAIActionType exce(Game_RoleAi_SimulatePlayer agent)
        {
            // While locked, neither branch runs and the node returns none directly.
            if (_lockTimeStamp > 0.0001f)
                return eAIActionType.none;
            // When _playerFirst is set, a living player who is not stealthed becomes the target
            // without searching. This path leaves the lock unchanged.
            if (this._playerFirst)
            {
                var player = Game_Level.rwInst.rPlayer;
                if (player != null && player.rIsAlive && !player.rwStealth)
                {
                    agent.rwTarget = player;
                    return exceLeft(agent);
                }
            }

            // The search writes its result into agent.rwTarget, which is read back here.
            agent.searchTarget_closest();
            if (agent.rwTarget == null || !agent.rwTarget.rIsAlive)
            {
                // No living target was found, so searching pauses for 0.2 seconds by default.
                this._lockTimeStamp = this._lockTime;
                return exceRight(agent);
            }
            this._lockTimeStamp = 0;
            return exceLeft(agent);
        }
    }
}
