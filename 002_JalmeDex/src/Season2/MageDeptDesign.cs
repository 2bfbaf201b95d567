/*
 * Menu-creatable Mage asset built on APlayerSkillsDeptDesign that uses the shared
 * ComSkillDeptInfoCanvas as its info panel.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Mage", menuName = "Season/DeptDesign/Mage")]
    public class MageDeptDesign : APlayerSkillsDeptDesign
    {
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<ComSkillDeptInfoCanvas>.instance;
            return c;
        }
    }
}
