/*
 * Menu-creatable Monster asset built on ASkillsDeptDesign that uses the shared
 * ComSkillDeptInfoCanvas as its info panel.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Monster", menuName = "Season/DeptDesign/Monster")]
    public class MonsterDeptDesign : ASkillsDeptDesign
    {
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<ComSkillDeptInfoCanvas>.instance;
            return c;
        }
    }
}
