/*
 * Screen for inviting club members into the player's gang. Show builds the list right away from
 * cached Season4Data club members, leaving out anyone who is already a gang member. It then
 * reloads: fresh club members first, then the invited list, and rebuilds the rows again. An invite
 * button sends the invite request and marks the row as invited when it succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using DataNet;
using Season4;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;
namespace Season7 {
[Season2.Path("Canvas_S7/S7InviteCanvas", true, true)]
public class S7InviteCanvas : AS7ComCanvas<S7InviteCanvas> {
	
	public S7InviteMemberItem memberPre;

	protected override void Start() {
		base.Start();
		memberPre.gameObject.SetActive(false);
	}

	public override void Show() {
		base.Show();
		Refresh();
		Reload();
	}

	private List<S7InviteMemberItem> _nowList = new List<S7InviteMemberItem>();

	/// <summary>
	/// Destroys every row and clears the list, so Refresh can be called repeatedly.
	/// </summary>
	void ClearAll() {
		foreach (var item in _nowList) {
			Destroy(item.gameObject);
		}
		_nowList.Clear();
	}
	
	private void Refresh() {
		ClearAll();
		for (int i = 0; i < Season4Data.Data.clubMembers.Count; i++) {
			var user = Season4Data.Data.clubMembers[i];
			if (S7Data.Data.IsGangMember(user.userGId)) {
				continue;
			}
			var item = Instantiate(memberPre, memberPre.transform.parent);
			// The row shows an invited tag instead of a button when S7Data already has this user
			// in its invite state.
			var invited = S7Data.Data.HasInviteUser(user.userGId);
			item.gameObject.SetActive(true);
			item.Show(user, invited);
			item.onClickEvent = OnInviteBttClick;
			_nowList.Add(item);
		}
	}

	private void Reload() {
		StartCoroutine(DoReload());
	}

	private IEnumerator DoReload() {
		// Waits one frame before doing any work. Without a club it stops here, and the list
		// already built from the cached data stays on screen.
		yield return null;
		if (!Season4Data.Data.HasClub()) {
			yield break;
		}
		Game_GlbFunc.screenLock("",true,eScreenLock.msgBlink,"",null);
		var wait = true;
		// The lock above stays on across both requests and is released only in the invited-list
		// callback. A failed member fetch still moves on with the cached members.
		ClubNetDao.GetClubMembers(Season4Data.Data.clubInfo.id,(result, domain) =>
		{
			if (result == 0) {
				Season4Data.Data.LoadMemers(domain.list);
			}
			wait = false;
		} );
		while (wait) {
			yield return null;
		}
		S7Dao.LoadInvitedList(false,code =>
		{
			Game_GlbFunc.screenLock("",false,eScreenLock.msgBlink,"",null);
			Refresh();
		});
	}

	private void OnInviteBttClick(S7InviteMemberItem item) {
		Game_GlbFunc.screenLock("",true,eScreenLock.msgBlink,"",null);
		// The screen is locked for the request and unlocked in the callback, whatever the result.
		GangNetDao.invitEnterGang(item.s4user.userGId,item.s4user.userName,item.s4user.serverName, code =>
		{
			Game_GlbFunc.screenLock("",false,eScreenLock.msgBlink,"",null);
			if (code == 0) {
				item.Show(item.s4user,true);
				// On success the invite is also recorded locally in invitedList, with optType 2,
				// so the new state is kept without another server fetch.
				GangOptMsgEntity msg = new GangOptMsgEntity();
				msg.globlId = item.s4user.userGId;
				msg.gameUserName = item.s4user.userName;
				msg.optType = 2;
				S7Data.Data.invitedList.Add(msg);
			}
			else if(code == 10002){
				Ex.showTip(CommonCode.Ex.local("s7_tip_hasJoinGang"));
			}
			else {
				Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
			}
		} );
	}
}
}
