/*
 * Activates only the flag at index mapIndex; other values hide all flags.
 */
using UnityEngine;

namespace Season6
{
	public class S6MapFlag : MonoBehaviour
	{
		public GameObject[] flags;

		public void Show(int mapIndex)
		{
			for (int i = 0; i < flags.Length; i++)
			{
				flags[i].SetActive(mapIndex == i);
			}
		}
	}
}
