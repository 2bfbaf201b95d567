/*
 * Menu-creatable RandP asset whose effect values show as percentages and whose info panel is the
 * RandPDeptInfoCanvas instance.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "RandP", menuName = "Season/DeptDesign/RandP")]
    public class RandPDeptDesign : ADeptDesign
    {
        public override bool IsPercentEffect
        {
            get { return true; }
        }
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<RandPDeptInfoCanvas>.instance;
            return c;
        }
    }
}
