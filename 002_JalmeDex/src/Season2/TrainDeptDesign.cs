/*
 * Menu-creatable Train asset built on ATimeDeptDesign that keeps plain, non-percent effect values
 * and uses the TrainDeptInfoCanvas instance as its info panel.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Train", menuName = "Season/DeptDesign/Train")]
    public class TrainDeptDesign : ATimeDeptDesign
    {
        public override bool IsPercentEffect
        {
            get { return false; }
        }

        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<TrainDeptInfoCanvas>.instance;
            return c;
        }
        
    }
}
