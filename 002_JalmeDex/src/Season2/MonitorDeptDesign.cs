/*
 * Menu-creatable Monitor asset that keeps every ADeptDesign default unchanged.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Monitor", menuName = "Season/DeptDesign/Monitor")]
    public class MonitorDeptDesign : ADeptDesign
    {
        
    }
}
