/*
 * Holds one inspector-editable float: the ore percentage to deduct.
 */
using UnityEngine;

namespace Season6
{
	public class S6Goblin : MonoBehaviour
	{
		[Header("扣X%的矿石")]
		public float minusOrePercent = 0;
	}
}
