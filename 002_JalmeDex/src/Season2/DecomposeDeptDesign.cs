/*
 * Menu-creatable Decompose asset whose effect text adds a percent sign to its values.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Decompose", menuName = "Season/DeptDesign/Decompose")]
    public class DecomposeDeptDesign : ADeptDesign
    {
        public override bool IsPercentEffect
        {
            get { return true; }
        }
    }
}
