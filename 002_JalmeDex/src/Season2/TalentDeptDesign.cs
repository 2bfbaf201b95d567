/*
 * Menu-creatable Talent asset that differs from ADeptDesign only in reporting IsSingle as true.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Talent", menuName = "Season/DeptDesign/Talent")]
    public class TalentDeptDesign : ADeptDesign
    {
        public override bool IsSingle
        {
            get { return true; }
        }
    }
}
