/*
 * Menu-creatable Arena asset whose effect values show as percentages and whose info panel is the
 * ArenaDeptInfoCanvas instance.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Arena", menuName = "Season/DeptDesign/Arena")]
    public class ArenaDeptDesign : ADeptDesign
    {
        public override bool IsPercentEffect
        {
            get { return true; }
        }
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<ArenaDeptInfoCanvas>.instance;
            return c;
        }
    }
}
