/*
 * Runs a decision tree of DTNode components for one simulated-player AI agent. init must be called
 * before startDT: it stores the agent and its role and resets the shared BlackBoard singleton. The
 * coroutine then evaluates the root node once every 0.2 seconds while the role exists, is alive
 * and can act. While the blackboard's refresh timer is still above zero, the coroutine instead
 * counts that timer down by the game delta each frame. BlackBoard is one lazily created static
 * instance shared by every tree.
 */
using System.Collections;
using UnityEngine;
namespace JalmeDex
{
    public class DT : MonoBehaviour
    {
        [SerializeField]
        private DTNode _root;
        //部分node需要参考实际的对象，这里面记录下来
        private Game_Role _role;
        private Game_RoleAi_SimulatePlayer _agent;

        public void init(Game_RoleAi_SimulatePlayer agent)
        {
            this._agent = agent;
            this._role = this._agent.getRole();
            BlackBoard.inst().clearData();
        }
        /// <summary>
        /// Evaluates the whole tree once, right away, and returns the action chosen at the reached
        /// leaf.
        /// </summary>
        public eAIActionType exce()
        {
            return this._root.exce(this._agent);
        }

        public void startDT()
        {
            StartCoroutine(coStartDT());
        }
        private IEnumerator coStartDT()
        {
            while (true)
            {
                var timeStamp = BlackBoard.inst().rwfreshTime;
                // A refresh timer above 0.0001 counts as a pending delay, so the tree is skipped
                // until the timer has counted down past that threshold.
                if (_role == null || !this._role.rIsAlive || !this._role.canAction() || timeStamp > 0.0001f)
                {
                    if (timeStamp > 0.0001f)
                        BlackBoard.inst().rwfreshTime -= CommonCode.Glb.rGameDTime;
                    yield return null;
                    continue;
                }
                // The returned action is discarded here, so nodes act through their own side
                // effects, such as using a skill or setting the target.
                this._root.exce(this._agent);
                // Waits 0.2 seconds between evaluations, so a node runs at most about five times a
                // second on this path.
                yield return new WaitForSeconds(0.2f);
            }
        }
    }

    //还是加一个状态，存储一些数据吧
    public class BlackBoard
    {
        static BlackBoard _singleton;
        public float rwfreshTime;
        public bool rwCanUseMain; //现在是否可以释放主动技能
        //记录执行当前状态所停留的步骤，下次进如要检测，如果还在当前状态，则直接继续执行
        public IEnumerator _currentState = null; //当前执行的状态

        /// <summary>
        /// Creates the instance on first access; afterwards every caller gets the same object and
        /// the same fields.
        /// </summary>
        public static BlackBoard inst()
        {
            if (_singleton == null)
                _singleton = new BlackBoard();
            return _singleton;
        }

        /// <summary>
        /// Resets the timer and the stored state but leaves rwCanUseMain as it was.
        /// </summary>
        public void clearData()
        {
            rwfreshTime = 0;
            _currentState = null;
        }
    }
}
