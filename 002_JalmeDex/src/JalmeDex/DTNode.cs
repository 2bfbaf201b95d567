/*
 * Serves as the base of every decision node, each a binary branch. A subclass's exce tests a
 * condition and calls exceLeft or exceRight. Each of those recurses into the child node if one is
 * assigned; otherwise it returns that side's configured leaf action. The two static helpers give
 * subclasses a skill reach and a horizontal range test.
 */
using UnityEngine;
namespace JalmeDex
{
    public abstract class DTNode : MonoBehaviour
    {
        [SerializeField]
        protected DTNode _leftNode;
        [SerializeField]
        protected eAIActionType _leftAction;
        [SerializeField]
        protected DTNode _rightNode;
        [SerializeField]
        protected eAIActionType _rightAction;

        //执行所在分支
        public abstract eAIActionType exce(Game_RoleAi_SimulatePlayer agent);

        /// <summary>
        /// A child node takes priority over _leftAction, which is only returned when no child is
        /// set.
        /// </summary>
        public eAIActionType exceLeft(Game_RoleAi_SimulatePlayer agent)
        {
            if (this._leftNode != null)
                return this._leftNode.exce(agent);
            return _leftAction;
        }
        public eAIActionType exceRight(Game_RoleAi_SimulatePlayer agent)
        {
            if (this._rightNode != null)
                return this._rightNode.exce(agent);
            return _rightAction;
        }
        /// <summary>
        /// For skills whose allowed rune types contain "aoe", the reach is the skill's radius
        /// property. Otherwise the reach is the attack distance plus both collision sizes, so
        /// attack distance 2 with sizes 0.5 and 0.5 gives 3.
        /// </summary>
        protected static float GetSkillAtkDis(Game_RoleSkill skill, Game_Role role, Game_Role target)
        {
            if (skill.rRuneTypeAllowed.Contains("aoe"))
            {
                return skill.rRunData.getProp(eRoleSkillPropType.radius, true);
            }
            else
            {
                return skill.getAtkDis() + role.rMisc._colSize + target.rMisc._colSize;
            }
        }
        /// <summary>
        /// Compares the squared xz distance with the squared reach, ignoring height. The reach is
        /// clamped to at least 1, so a reach of 0.4 becomes 1, and a target 0.8 away (0.64 &lt; 1)
        /// counts as in range. The test is strict, so a target exactly at the reach fails.
        /// </summary>
        protected static bool CompareDistanc(Game_Role role, Game_Role target, float atkDis)
        {
            var dis = target.rTrans.position - role.rTrans.position;
            dis.y = 0;
            var rad = dis.sqrMagnitude;

            atkDis = Mathf.Max(1, atkDis);
            if (rad < atkDis * atkDis)
            {
                return true;
            }
            return false;
        }
    }
}
