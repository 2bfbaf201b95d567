/*
 * Menu-creatable Transaction asset whose effect values show as percentages and whose info panel is
 * the TransactionDeptInfoCanvas instance.
 */
using UnityEngine;

namespace Season2
{
    [CreateAssetMenu(fileName = "Transaction", menuName = "Season/DeptDesign/Transaction")]
    public class TransactionDeptDesign : ADeptDesign
    {
        public override bool IsPercentEffect
        {
            get { return true; }
        }
        public override IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<TransactionDeptInfoCanvas>.instance;
            return c;
        }
    }
}
