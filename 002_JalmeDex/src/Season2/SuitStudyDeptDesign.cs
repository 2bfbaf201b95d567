/*
 * Menu-creatable SuitStudy asset whose effect values show as percentages and whose info panel is
 * the SuitStudyDeptInfoCanvas instance.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "SuitStudy", menuName = "Season/DeptDesign/SuitStudy")]
    public class SuitStudyDeptDesign : ADeptDesign
    {
        public override bool IsPercentEffect
        {
            get { return true; }
        }
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<SuitStudyDeptInfoCanvas>.instance;
            return c;
        }
    }
}
