/*
 * Header or footer view for SGTableView, pooled and dequeued by the reuse id it stores.
 */
namespace FENNERA.Kit
{
	using UnityEngine.Scripting;
	[Preserve]
	public class SGTableHeaderFooterView : SGView
	{

		public readonly string ReuseId;

        protected override bool HadLayoutSolver => true;

		[Preserve]
		public SGTableHeaderFooterView(string reuseId) : base()
		{
			ReuseId = reuseId;
		}



    }
}
