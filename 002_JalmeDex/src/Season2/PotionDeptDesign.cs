/*
 * Menu-creatable Potion asset whose effect values show as percentages and whose info panel is the
 * PotionDeptInfoCanvas instance.
 */
using CommonCode;
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Potion", menuName = "Season/DeptDesign/Potion")]
    public class PotionDeptDesign : ADeptDesign
    {
        public override bool IsPercentEffect
        {
            get { return true; }
        }

        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<PotionDeptInfoCanvas>.instance;
            return c;
        }
    }
}
