/*
 * Menu-creatable Knight asset built on APlayerSkillsDeptDesign that uses the shared
 * ComSkillDeptInfoCanvas as its info panel.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Knight", menuName = "Season/DeptDesign/Knight")]
    public class KnightDeptDesign : APlayerSkillsDeptDesign
    {
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<ComSkillDeptInfoCanvas>.instance;
            return c;
        }
    }
}
