/*
 * A slot used by Ui_SkinChange that passes every click, drag and drop event, together with itself,
 * to the Ui_SkinChange held in _ui. The slot keeps image references and its own data (_userData,
 * the item skin and its save record), and ClearData resets that data. shake switches the shake
 * animation and the placement hint as a pair.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace JalmeDex
{
	public class Ui_SkinChange_Slot : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IDropHandler
	{
		public eSkinEquipType _equipTpye = eSkinEquipType.misc;
		public Ui_SkinChange _ui;

		public Image _icon;
		public Image _iconShadow;
		public Image _quality;
		public Image _spHint;
		public GameObject _enchant;
		public GameObject _placeHint;
		public GameObject _slotImg;
		public GameObject _slotName;

		public CommonCode.Tween _placeTween;

		public object _userData;
		public Game_ItemSkin mGameSkin;
		public Game_ItemSkin_Save mSkinSvae;

		[SerializeField]
		private Animation _shakeAnim;

		void Awake()
		{
			// With preserveAspect on, sprites of different proportions are not stretched to fill
			// the fixed icon rect.
			_icon.preserveAspect = true;
			_iconShadow.preserveAspect = true;
		}

		public void ClearData()
		{
			_userData = null;
			mGameSkin = null;
			mSkinSvae = null;
		}

		public RectTransform rRect
		{
			get { return transform as RectTransform; }
		}

		public void shake(bool isShake)
		{
			// Both the animation and the placement hint get the same isShake value. Play runs only
			// when shaking is turned on, so turning it off just switches them off.
			CommonCode.Ex_GameObject.to(_shakeAnim, isShake);
			CommonCode.Ex_GameObject.to(_placeHint, isShake);

			if (isShake)
			{
				_shakeAnim.Play();
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			_ui.OnPointerClick(eventData, this);
		}

		public void OnDrop(PointerEventData eventData)
		{
			_ui.OnDrop(eventData, this);
		}

		public void OnDrag(PointerEventData eventData)
		{
			_ui.OnDrag(eventData, this);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			_ui.OnBeginDrag(eventData, this);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			_ui.OnEndDrag(eventData, this);
		}
	}
}
