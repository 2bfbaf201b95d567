/*
 * Menu-creatable EquipStudy asset whose effect values show as percentages and whose info panel is
 * the EquipDeptInfoCanvas instance.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "EquipStudy", menuName = "Season/DeptDesign/EquipStudy")]
    public class EquipStudyDeptDesign : ADeptDesign
    {
        public override bool IsPercentEffect
        {
            get { return true; }
        }
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<EquipDeptInfoCanvas>.instance;
            return c;
        }
    }
}
