/*
 * Shows one bubble's text, prefixed with a transparent rich-text run that takes up space before
 * the words.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
	public class GhostSpeekWordShow : MonoBehaviour
	{
		public Text wordTxt;

		public void Show(string word)
		{
			string vEmpty = "<size=30><color=#00000000>11</color></size>";
			wordTxt.text = vEmpty+word;
		}
	}
}
