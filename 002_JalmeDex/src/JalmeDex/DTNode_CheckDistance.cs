/*
 * Branches on how far the current target is on the ground plane. A target within _disCheck,
 * boundary included, goes left. A farther target, or no target at all, goes right.
 */
using UnityEngine;
namespace JalmeDex
{
    /// <summary>
    /// 逻辑：这个节点只判斷距離，和跟遠程武器沒關系
    /// </summary>
    public class DTNode_CheckDistance : DTNode
    {
        //距離判斷
        [SerializeField]
        private float _disCheck = 6;

        public override eAIActionType exce(Game_RoleAi_SimulatePlayer agent)
        {
            var role = agent.getRole();
            var target = agent.rwTarget;
            if (target == null)
                return exceRight(agent);
            var targetPos = target.transform.position;
            var selfPos = role.transform.position;
            var dis2 = new Vector2(targetPos.x - selfPos.x, targetPos.z - selfPos.z); //得到水平距离就可以了，所以只要xz
            // Squared values are compared to avoid a square root. With _disCheck 6 the limit is
            // 36, so an offset of (3, 4) gives 25 and goes left.
            var dis = dis2.SqrMagnitude();
            //距离在里面
            if (dis <= this._disCheck * this._disCheck)
            {
                return exceLeft(agent);
            }
            //距离在外面
            else
            {
                return exceRight(agent);
            }
        }
    }
}
