/*
 * A drop-down for picking a SimulateAIType. Show rebuilds one S7AITypeDropListItem per enum value
 * and stacks them vertically inside contentRt. The list opens and closes through ShowDropList. A
 * click on an unselected item comes back through OnItemClick, which stores the new type, updates
 * the header text and raises onChangeValueEvent. The description popup is shared: ShowTypeDesPanel
 * places it at this control's tipIcon, and each item places it at its own icon through
 * ShowTypeDesPanelAt.
 */
using System;
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Season7 {
public class S7AITypeDropList : MonoBehaviour {
	public Action<SimulateAIType> onChangeValueEvent;
	
	public Text nowSelTypeTxt;
	public GameObject arrow;
	public GameObject typeDesRoot;
	public GameObject tipIcon;
	public Text typeDesTxt;
	
	public RectTransform dropRoot;
	public RectTransform contentRt;
	public float itemH = 100;
	public float topAdd = 0;
	public float bottomAdd = 0;
	public S7AITypeDropListItem itemPre;
	
	private List<S7AITypeDropListItem> _items = new List<S7AITypeDropListItem>();

	/// <summary>
	/// When false, ShowDropList does nothing and the arrow is hidden, so the current type is shown
	/// read-only.
	/// </summary>
	private bool _canChangeValue = true;

	private SimulateAIType _nowType;
	public bool canChangeValue {
		get => _canChangeValue;
		set {
			_canChangeValue = value;
			arrow.SetActive(value);
		}
	}

	public SimulateAIType nowType => _nowType;

	private void Start() {
		itemPre.gameObject.SetActive(false);
	}

	private void OnEnable() {
		typeDesRoot.SetActive(false);
	}

	/// <summary>
	/// Items are spaced itemH apart, starting topAdd below the top of contentRt. With topAdd 0,
	/// itemH 100 and three types, they sit at y 0, -100 and -200, and the content height becomes
	/// 300 + bottomAdd.
	/// </summary>
	public void Show(SimulateAIType nowType) {
		arrow.SetActive(_canChangeValue);
		_nowType = nowType;
		gameObject.SetActive(true);
		// Items from an earlier Show are destroyed first, so calling Show again does not stack
		// duplicates.
		foreach (var item in _items) {
			Destroy(item.gameObject);
		}
		_items.Clear();
		var posY = topAdd;
		var types = Enum.GetNames(typeof(SimulateAIType));
		// Items follow the order that Enum.GetNames returns; each name is parsed back to its enum
		// value.
		for (int i = 0; i < types.Length; i++) {
			var type = (SimulateAIType)Enum.Parse(typeof(SimulateAIType),types[i]);
			var item = Instantiate(itemPre, contentRt);
			item.dropList = this;
			item.Show(type);
			item.Select(type == nowType);
			item.onClickEvent = OnItemClick;
			(item.transform as RectTransform).anchoredPosition = new Vector2(0, -posY);
			posY += itemH;
			_items.Add(item);
		}
		posY += bottomAdd;
		var oss = contentRt.sizeDelta;
		oss.y = posY;
		contentRt.sizeDelta = oss;
		// The list always starts closed after Show, even if it was open before.
		dropRoot.gameObject.SetActive(false);
		nowSelTypeTxt.text = nowType.Local();
	}

	private void OnItemClick(S7AITypeDropListItem item) {
		dropRoot.gameObject.SetActive(false);
		_nowType = item.aiType;
		nowSelTypeTxt.text = _nowType.Local();
		onChangeValueEvent?.Invoke(_nowType);
	}

	/// <summary>
	/// Works as a toggle. Selection marks are refreshed on each opening, so the item highlighted is
	/// the one in _nowType.
	/// </summary>
	public void ShowDropList() {
		if (!canChangeValue) {
			return;
		}
		if (dropRoot.gameObject.activeInHierarchy) {
			dropRoot.gameObject.SetActive(false);
		}
		else {
			dropRoot.gameObject.SetActive(true);
			foreach (var item in _items) {
				item.Select(_nowType == item.aiType);
			}
		}
	}

	public void ShowTypeDesPanel(bool value) {
		if (value) {
			typeDesRoot.SetActive(true);
			typeDesTxt.text = _nowType.LocalDes();
		}
		else {
			typeDesRoot.SetActive(false);
		}
		// Text and visibility are set again by ShowTypeDesPanelAt, which also moves the popup onto
		// tipIcon's world position.
		ShowTypeDesPanelAt(_nowType,value,tipIcon.transform.position);
	}

	public void ShowTypeDesPanelAt(SimulateAIType aiType,bool value,Vector3 pos) {
		typeDesRoot.transform.position = pos;
		if (value) {
			typeDesRoot.SetActive(true);
			typeDesTxt.text = aiType.LocalDes();
		}
		else {
			typeDesRoot.SetActive(false);
		}
	}
}
}
