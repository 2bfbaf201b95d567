/*
 * Picks a `SpriteRenderer` sprite by language, matching pairs the same way as `LangPack_Img`. It
 * does not register with `LangPack`, so it only re-resolves at `Start` and on each `OnEnable`, not
 * while active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode {
	/// <summary>
	///	支持多语言的精灵图
	/// </summary>
	public class LangPack_Sprite : MonoBehaviour {
		#region 变量，参数

		[SerializeField]
		protected LangImgPair[] _imgPairs;
		protected SpriteRenderer _target;
		protected Sprite _curSprite;

		#endregion Variable

		#region Init

		private void Awake() {
			_target = GetComponent<SpriteRenderer>();
			// 赋初值
			_curSprite = _target.sprite != null ? _target.sprite : (_imgPairs.Length > 0 ? _imgPairs[0]._img : null);
		}

		private void OnDestroy() {
		}

		private void Start() {
			onLangPackChanged();
		}

		private void OnEnable() {
			// 当前选择的有
			if (Ex.find( _imgPairs, ( val ) => val._langType.ToString() == LangPack.rwCurLang ) != null) {
				foreach ( var val in _imgPairs ) {
					if (val._langType.ToString() == LangPack.rwCurLang && _curSprite != val._img) {
						_curSprite = val._img;
						break;
					}
				}
			}
			// 默认选择英语
			else {
				_curSprite = Ex.find( _imgPairs, ( val ) => val._langType.ToString() == SystemLanguage.English.ToString() )._img;
			}
			localize();
		}

		#endregion Init

		#region Logic Handler

		protected virtual void localize() {
			if (_curSprite != null) {
				_target.sprite = _curSprite;
			}
		}

		#endregion Logic Handler

		#region Handler

		public virtual void onLangPackChanged() {
			// Only a matching pair changes `_curSprite`; otherwise the previous sprite stays.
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
			_curSprite = spr;
			localize();
		}

		#endregion Handler
	}
}
