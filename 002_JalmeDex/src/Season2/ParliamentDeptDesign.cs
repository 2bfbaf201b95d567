/*
 * Menu-creatable Parliament asset that inherits all its behaviour from ATimeDeptDesign.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Parliament", menuName = "Season/DeptDesign/Parliament")]
    public class ParliamentDeptDesign : ATimeDeptDesign
    {
        
    }
}
