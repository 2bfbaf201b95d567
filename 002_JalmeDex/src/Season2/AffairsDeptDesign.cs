/*
 * Menu-creatable Affairs asset that inherits all its behaviour from ATimeDeptDesign.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Affairs", menuName = "Season/DeptDesign/Affairs")]
    public class AffairsDeptDesign : ATimeDeptDesign
    {
        
    }
}
