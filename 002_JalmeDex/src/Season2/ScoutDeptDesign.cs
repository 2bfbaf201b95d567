/*
 * Menu-creatable Scout asset that differs from ADeptDesign only in reporting IsSingle as true.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Scout", menuName = "Season/DeptDesign/Scout")]
    public class ScoutDeptDesign : ADeptDesign
    {
        public override bool IsSingle
        {
            get { return true; }
        }
    }
}
