/*
 * A single join-request row. It shows the applicant's name and level in every bound label, keeps
 * its GangOptMsgEntity, and switches between its normal and selected visuals. Pointer clicks are
 * passed to onClickEvent.
 */
using System;
using CommonCode;
using DataNet;
using Season2;
using Season4;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Season7 {
public class S7JoinRequestItem : MonoBehaviour, IPointerClickHandler {
	public Action<S7JoinRequestItem> onClickEvent;
	public bool isSelect { get; private set; }

	public Text[] lvTxts;
	public Text[] nameTxts;

	public GameObject normalRoot;
	public GameObject selectRoot;
	
	public GangOptMsgEntity joinRequest { get; private set; }

	public void Show(GangOptMsgEntity joinRequest) {
		this.joinRequest = joinRequest;
		foreach (var text in nameTxts) {
			text.text = joinRequest.gameUserName;
		}
		var lv = joinRequest.playerLv;
		foreach (var text in lvTxts) {
			// A playerLv of 12 shows as "Lv12".
			text.text = "Lv" + lv;
		}
	}

	public void Select(bool value) {
		isSelect = value;
		normalRoot.SetActive(!value);
		selectRoot.SetActive(value);
	}

	/// <summary>
	/// Unlike the AI-type item, this raises onClickEvent even when the row is already selected.
	/// </summary>
	void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
		onClickEvent?.Invoke(this);
	}
}
}
