/*
 * A single club-member row on the invite screen. It keeps the S4ClubUserEntity it shows and
 * displays either an invite button or an invited tag. A button press is passed to onClickEvent.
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
public class S7InviteMemberItem : MonoBehaviour {
	public Action<S7InviteMemberItem> onClickEvent;
	public S4ClubUserEntity s4user { get; set; }
	
	public Text nameTxt;
	public GameObject invitedTip;
	public GameObject inviteBtt;
	
	public void Show(S4ClubUserEntity entity,bool invited) {
		s4user = entity;
		nameTxt.text = entity.userName;
		// Exactly one of the tag and the button is active, depending on invited.
		if (invited) {
			invitedTip.SetActive(true);
			inviteBtt.SetActive(false);
		}
		else {
			invitedTip.SetActive(false);
			inviteBtt.SetActive(true);
		}
	}

	public void UI_InivteBttClick() {
		onClickEvent?.Invoke(this);
	}
}
}
