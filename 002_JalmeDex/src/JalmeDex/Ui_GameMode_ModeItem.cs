/*
 * Holds the background, texts and new badge that one mode-card view shows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex {

	public class Ui_GameMode_ModeItem : MonoBehaviour {
		public Image _bg;
		public Text _textName;
		public Text _textDesc;
		public Image _new;
		public Text _textDescEx;
	}
}
