/*
 * Menu-creatable Smelt asset whose effect text adds a percent sign to its values.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Smelt", menuName = "Season/DeptDesign/Smelt")]
    public class SmeltDeptDesign : ADeptDesign
    {
        public override bool IsPercentEffect
        {
            get { return true; }
        }
    }
}
