/*
 * Menu-creatable Hunter asset built on APlayerSkillsDeptDesign that uses the shared
 * ComSkillDeptInfoCanvas as its info panel.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Hunter", menuName = "Season/DeptDesign/Hunter")]
    public class HunterDeptDesign : APlayerSkillsDeptDesign
    {
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<ComSkillDeptInfoCanvas>.instance;
            return c;
        }
    }
}
