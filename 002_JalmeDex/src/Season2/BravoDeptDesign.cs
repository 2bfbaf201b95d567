/*
 * Menu-creatable Bravo asset built on APlayerSkillsDeptDesign that uses the shared
 * ComSkillDeptInfoCanvas as its info panel.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Bravo", menuName = "Season/DeptDesign/Bravo")]
    public class BravoDeptDesign : APlayerSkillsDeptDesign
    {
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<ComSkillDeptInfoCanvas>.instance;
            return c;
        }
    }
}
