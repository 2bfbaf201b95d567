/*
 * Extends `LangPack_Img` so the Image's colour also follows the language. Colour pairs are matched
 * the same way as sprite pairs, and the default is the colour the Image had at `Awake`.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode {
	#region 结构体，枚举
	[System.Serializable]
	public class LangImgColorPair {
		public langCode _langType;
		public Color color;
	}
	#endregion 结构体，枚举

	/// <summary>
	///	支持多语言的图片颜色
	/// </summary>
	[RequireComponent( typeof(Image) )]
	public class LangPack_ImgColor : LangPack_Img {
		#region 变量，参数
		[SerializeField]
		private LangImgColorPair[] _colorPairs;
		private Color _defaultColor, _curColor;

		#endregion 变量，参数

		#region Init

		private new void Awake() {
			_target = GetComponent<Image>();

			// 赋初值
			_curSprite = _target.sprite != null ? _target.sprite : (_imgPairs.Length > 0 ? _imgPairs[0]._img : null);
			// Stored as the default so languages without a colour pair go back to the original
			// colour.
			_defaultColor = _target.color;
			_curColor = _defaultColor;
			LangPack.addImg( this );
		}

		private new void OnDestroy() {
			LangPack.removeImg( this );
		}

		private new void Start() {
			onLangPackChanged();
		}
		/// <summary>
		/// Reapplies the current sprite and colour without choosing a new sprite.
		/// </summary>
		private void OnEnable() {
			localize();
		}
		#endregion Init

		#region Logic Handler

		protected override void localize() {
			base.localize();
			_target.color = _curColor;
		}

		#endregion Logic Handler

		#region Handler

		public override void onLangPackChanged() {
			// Reset first, so a language with no pair does not keep the previous language's
			// colour.
			_curColor = _defaultColor;
			foreach ( var col in _colorPairs ) {
				if (col._langType.ToString() == LangPack.rwCurLang) {
					_curColor = col.color;
					break;
				}
			}
			// The base call chooses the sprite and calls `localize`, which here also applies
			// `_curColor`.
			base.onLangPackChanged();
		}

		#endregion Handler
	}
}
