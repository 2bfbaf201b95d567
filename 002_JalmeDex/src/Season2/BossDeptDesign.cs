/*
 * Menu-creatable Boss asset built on ASkillsDeptDesign that uses the shared ComSkillDeptInfoCanvas
 * as its info panel.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Boss", menuName = "Season/DeptDesign/Boss")]
    public class BossDeptDesign : ASkillsDeptDesign
    {
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<ComSkillDeptInfoCanvas>.instance;
            return c;
        }
    }
}
