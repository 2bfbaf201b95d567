/*
 * Menu-creatable Metallurgy asset that inherits all its behaviour from ATimeDeptDesign.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Metallurgy", menuName = "Season/DeptDesign/Metallurgy")]
    public class MetallurgyDeptDesign : ATimeDeptDesign
    {
        
    }
}
