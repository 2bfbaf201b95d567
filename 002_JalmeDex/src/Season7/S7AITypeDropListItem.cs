/*
 * One row of the AI-type drop-down. It holds its SimulateAIType, shows the type's Local() text in
 * every label, and switches between its normal and selected visuals. Clicks and description
 * requests are forwarded to the owning S7AITypeDropList.
 */
using System;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season7 {
public class S7AITypeDropListItem : MonoBehaviour {
	[NonSerialized]
	public S7AITypeDropList dropList;
	
	public Action<S7AITypeDropListItem> onClickEvent;

	public Text[] labelTxts;
	public Transform tipIcon;
	public GameObject normalRoot;
	public GameObject selectRoot;

	private bool _isSelect;

	private SimulateAIType _aiType;
	public SimulateAIType aiType => _aiType;
	public bool isSelect => _isSelect;

	public void Show(SimulateAIType type) {
		gameObject.SetActive(true);
		_aiType = type;
		var str = type.Local();
		foreach (var text in labelTxts) {
			text.text = str;
		}
	}

	public void Select(bool value) {
		_isSelect = value;
		normalRoot.SetActive(!value);
		selectRoot.SetActive(value);
	}

	/// <summary>
	/// Clicking the row that is already selected raises nothing, so choosing the current type again
	/// does not fire a change.
	/// </summary>
	public void OnPointerClick() {
		if (!_isSelect) {
			onClickEvent?.Invoke(this);
		}
	}

	/// <summary>
	/// dropList is set by S7AITypeDropList.Show after instantiation, so this only works on items
	/// created there.
	/// </summary>
	public void ShowDesPanel(bool value) {
		dropList.ShowTypeDesPanelAt(_aiType,value,tipIcon.position);
	}
}
}
