/*
 * A skin pack slot that shows an item's icon, shadow, cover, frame and selection markers, and
 * passes pointer events to the Ui_SkinChange in _ui. Every pointer handler returns at once while
 * _userData is null, so empty slots ignore input. _userData is also read as a string key into
 * Game_SaveLoad's item hints, so the "new" marker is checked again on enable and cleared on
 * disable or after a click. Clicks share a 0.1 s lock named "onSlotClick" with drags, which use
 * that same key on every drag frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CommonCode;


namespace JalmeDex
{
	public class Ui_Skinpack_Slot : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IDropHandler
	{
		public Ui_SkinChange _ui;
		public Image _frame;
		public Image _icon;
		public Image _iconShadow;
		public GameObject _hintNew;
		public GameObject _hintEquiped;
		public Image _hintChoosed;
		public Image _spHint;
		public Image _iconCover;
		public object _userData;
		public Color _qualityColor;
		public int _qualityId;
		public GameObject _lockIcon;
		public eSkinEquipType _equipTpye;
		public Text _textName;
		public GameObject _hintSuitChoosed;

		RectTransform _rectTrans;

		void Awake()
		{
			_rectTrans = transform as RectTransform;

			// The equipped and chosen markers start hidden. Only SetSelect turns the chosen marker
			// back on in this class.
			_hintEquiped.gameObject.to(false);
			_hintChoosed.gameObject.to(false);
		}

		void OnDisable()
		{
			// A slot that is disabled while its new marker shows clears that item's hint in the
			// save, so leaving the view counts as having seen the item.
			if (_hintNew.gameObject.activeSelf && _userData != null)
			{
				Game_SaveLoad.clearItemHint(_userData as string);
			}
		}

		void OnEnable()
		{
			// Only a marker that is already active is checked again. A hidden marker stays hidden
			// here even if the save still holds a hint.
			if (_hintNew.gameObject.activeSelf && _userData != null)
			{
				_hintNew.gameObject.SetActive(Game_SaveLoad.isItemHint(_userData as string));
			}
		}

		public RectTransform rRectTrans
		{
			get { return _rectTrans; }
		}

		public void ShowFrame(bool value)
		{
			_frame.gameObject.SetActive(value);
		}

		public void SetSelect(bool value)
		{
			if (value)
			{
				// The sound plays only on selecting; deselecting is silent.
				Ex.fmod_play("", "event:/UI/popup_show");
			}
			_hintChoosed.gameObject.SetActive(value);
		}

		public void ShowIcon(Sprite sprite)
		{
			_icon.sprite = sprite;
			_icon.gameObject.SetActive(true);

			_iconShadow.sprite = sprite;
			_iconShadow.gameObject.SetActive(true);
		}

		public void HideIcon()
		{
			_icon.gameObject.SetActive(false);
			_iconShadow.gameObject.SetActive(false);
		}

		public void ShowIconCover(Sprite sprite)
		{
			_iconCover.sprite = sprite;
			_iconCover.gameObject.SetActive(true);
		}

		public void HideIconCover()
		{
			_iconCover.gameObject.SetActive(false);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (_userData == null)
			{
				return;
			}
			// A second click on any slot within 0.1 s of the last one is dropped.
			if (Ex.isLocked("onSlotClick", 0.1f)) {
				return;
			}
			_ui.OnPointerClick(eventData, this);

			// After the click has been passed on, the hint is cleared and the marker is set again
			// from the save, so it shows the stored state and not a guess.
			if (_hintNew.gameObject.activeSelf && _userData != null)
			{
				Game_SaveLoad.clearItemHint(_userData as string);
				_hintNew.gameObject.SetActive(Game_SaveLoad.isItemHint(_userData as string));
			}
		}

		public void OnDrop(PointerEventData eventData)
		{
			if (_userData == null)
			{
				return;
			}
			_ui.OnDrop(eventData, this);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (_userData == null)
			{
				return;
			}

			// Each drag frame calls the click lock with an extra true argument, tying drag
			// activity to the same "onSlotClick" key.
			Ex.isLocked("onSlotClick", 0.1f, true);

			_ui.OnDrag(eventData, this);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (_userData == null)
			{
				return;
			}
			_ui.OnBeginDrag(eventData, this);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (_userData == null)
			{
				return;
			}
			_ui.OnEndDrag(eventData, this);
		}
	}
}
