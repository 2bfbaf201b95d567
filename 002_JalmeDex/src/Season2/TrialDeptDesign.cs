/*
 * Menu-creatable Trial asset that inherits all its behaviour from ATimeDeptDesign.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Trial", menuName = "Season/DeptDesign/Trial")]
    public class TrialDeptDesign : ATimeDeptDesign
    {
        
    }
}
