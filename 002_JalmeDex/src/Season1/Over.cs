/*
 * Button handler that asks MagicBookUI to flip to page 1.
 */
using UnityEngine;

namespace Season1
{
	public class Over : MonoBehaviour
	{
		public void BackFirstPage()
		{
			SingletonUnity<MagicBookUI>.Instance.StartFlipTargetPage(1);
		}
	}
}
