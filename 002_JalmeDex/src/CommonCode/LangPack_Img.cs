/*
 * Shows an Image sprite chosen by language. Each `LangImgPair` ties a `langCode` to a sprite,
 * matched by comparing the enum name with `LangPack.rwCurLang`. The component registers with
 * `LangPack`: `onLangPackChanged` picks the matching sprite and sets `isLangChanged`. The next
 * `OnEnable` then re-resolves, using the English entry when no pair matches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode {
	#region 结构体，枚举

	[System.Serializable]
	public class LangImgPair {
		public langCode _langType;
		public Sprite _img;
	}

	#endregion 结构体，枚举

	/// <summary>
	///	支持多语言的图片
	/// </summary>
	[RequireComponent( typeof(Image) )]
	public class LangPack_Img : MonoBehaviour {
		#region 变量，参数

		[SerializeField]
		protected bool _nativeSize = false;
		[SerializeField]
		protected LangImgPair[] _imgPairs;
		protected Image _target;
		protected Sprite _curSprite;
		protected bool isLangChanged;

		#endregion Variable

		#region Init

		private void Awake() {
			_target = GetComponent<Image>();

			// 赋初值
			_curSprite = _target.sprite != null ? _target.sprite : (_imgPairs.Length > 0 ? _imgPairs[0]._img : null);
			LangPack.addImg( this );
		}

		private void OnDestroy() {
			LangPack.removeImg( this );
		}

		private void Start() {
			onLangPackChanged();
		}

		private void OnEnable() {
			// Re-resolves only when the language changed since the last enable.
			if (isLangChanged) { // 切换语言后开始使用才切换,语言节约资源
				isLangChanged = false;
				// 当前选择的有
				if (Ex.find( _imgPairs, ( val ) => val._langType.ToString() == LangPack.rwCurLang ) != null) {
					foreach ( var val in _imgPairs ) {
						if (val._langType.ToString() == LangPack.rwCurLang) {
							_curSprite = val._img;
							break;
						}
					}
				}
				// 默认选择英语
				else {
					_curSprite = Ex.find( _imgPairs, ( val ) => val._langType.ToString() == SystemLanguage.English.ToString() )._img;
				}
			}
			localize();
		}

		#endregion Init

		#region Logic Handler

		protected virtual void localize() {
			// A null choice leaves the current sprite on screen.
			if (_curSprite != null) {
				_target.sprite = _curSprite;
			}
			if (_nativeSize) {
				_target.SetNativeSize();
			}
		}

		#endregion Logic Handler

		#region Handler

		public virtual void onLangPackChanged() {
			// With no matching pair `_curSprite` keeps its old value here; the English fallback
			// happens only at the next `OnEnable`.
			isLangChanged = true;
			foreach ( var val in _imgPairs ) {
				if (val._langType.ToString() == LangPack.rwCurLang) {
					_curSprite = val._img;
					break;
				}
			}
			localize();
		}



		/// <summary>
		/// 重置当前显示的sprite
		/// </summary>
		/// <param name="spr"></param>
		public void forceSetSprite(Sprite spr) {
			// Kept until a later language change finds a matching pair.
			_curSprite = spr;
			localize();
		}

		#endregion Handler
	}
}
