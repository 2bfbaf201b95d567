/*
 * Lists pending gang join requests from S7Data.Data.joinRequest and lets the user approve or
 * refuse the selected one. Selecting a request shows the applicant in infoPanel and reveals the
 * action buttons. Approving checks member capacity and battle day first. After the server answers,
 * the request is removed from the cached rows and total, and gang info is reloaded where
 * membership may have changed.
 */
using System.Collections.Generic;
using CommonCode;
using DataNet;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season7 {
[Season2.Path("Canvas_S7/S7JoinRequestCanvas", true, true)]
public class S7JoinRequestCanvas : AS7ComCanvas<S7JoinRequestCanvas> {
	public S7MemberInfoPanel infoPanel;
	
	public S7JoinRequestItem itemPre;
	
	public GameObject bttRoot;

	private List<S7JoinRequestItem> _items = new List<S7JoinRequestItem>();

	private S7JoinRequestItem _nowSelItem;

	protected override void Start() {
		base.Start();
		itemPre.gameObject.SetActive(false);
	}

	public override void Hide() {
		Debug.Log("xxxxxxxx");
		base.Hide();
		infoPanel.gameObject.SetActive(false);
	}

	public override void Show() {
		base.Show();
		Refresh();
	}

	/// <summary>
	/// Rebuilds every row and clears the selection. A null joinRequest or null rows gives an empty
	/// list. The info panel is deactivated directly rather than through its Hide.
	/// </summary>
	void Refresh() {
		infoPanel.gameObject.SetActive(false);
		foreach (var item in _items) {
			Destroy(item.gameObject);
		}

		_items.Clear();
		if (S7Data.Data.joinRequest != null && S7Data.Data.joinRequest.rows != null) {
			for (int i = 0; i < S7Data.Data.joinRequest.rows.Count; i++) {
				var request = S7Data.Data.joinRequest.rows[i];
				var item = Instantiate(itemPre, itemPre.transform.parent);
				item.gameObject.SetActive(true);
				item.Show(request);
				item.onClickEvent = OnRequestClick;
				_items.Add(item);
				item.Select(false);
			}
		}
		_nowSelItem = null;
		bttRoot.SetActive(false);
	}

	
	/// <summary>
	/// Only one row is selected at a time: the previous one is deselected first.
	/// </summary>
	private void OnRequestClick(S7JoinRequestItem request) {
		if (_nowSelItem != null) {
			_nowSelItem.Select(false);
		}
		_nowSelItem = request;
		_nowSelItem.Select(true);
		var userGId = request.joinRequest.globlId;
		infoPanel.showCloseBtt = true;
		// With onHideEvent set to Hide, closing the info panel also closes this whole canvas.
		infoPanel.onHideEvent = Hide;
		infoPanel.Show(userGId, false,true);
		bttRoot.SetActive(true);
	}

	private void ReloadGangInfo() {
		GangNetDao.GetMyGangInfo((result, entity) =>
		{
			if (result == 0) {
				S7Data.Data.LoadGangInfo(entity);
			}
			else if (result == 10005 || result == 10003) {
				S7Data.Data.LoadGangInfo(null);
				Debug.Log("公会信息为空:"+result);
			}
		});
	}
	
	/// <summary>
	/// The local checks run in order: nothing selected, gang full, then battle day. Each one
	/// returns before any request is sent.
	/// </summary>
	public void UI_AgreeBttClick() {
		if (_nowSelItem == null) {
			return;
		}

		if (S7Data.Data.GangMemberIsFull()) {
			JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_gangMemberFull"));
			return;
		}
		// 战斗阶段 问题
		if (S7Data.Data.IsBattleDay()) {
			JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_cantJoin_inBattle"));
			return;
		}
		Game_GlbFunc.screenLock("",true,eScreenLock.none,"",null);
		// The second argument is 1 here and 0 in UI_RefuseBttClick, which uses the same call to
		// refuse.
		GangNetDao.agreeEnterGang(_nowSelItem.joinRequest.id,1, code =>
		{
			Game_GlbFunc.screenLock("",false,eScreenLock.msgBlink,"",null);
			if (code == 0) {
				// The row is removed in place instead of calling Refresh, so the other rows stay
				// as they are.
				S7Data.Data.joinRequest.rows.Remove(_nowSelItem.joinRequest);
				S7Data.Data.joinRequest.total--;
				_items.Remove(_nowSelItem);
				Destroy(_nowSelItem.gameObject);
				_nowSelItem = null;
				bttRoot.SetActive(false);
				// onHideEvent is cleared while the panel hides, so hiding it does not close this
				// canvas. It is then restored for the next selection.
				infoPanel.onHideEvent = null;
				infoPanel.Hide();
				infoPanel.onHideEvent = Hide;
				// 军团信息会过期 需要重新同步
				ReloadGangInfo();
			} else if (code == 10032) {
				JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_gangMemberFull"));
			} else if(code == 10002){
				//对方加入了其他军团
				JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_target_existGang"));
			} else if (code == 10008) {
				//重复操作
				JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_joinRequestDoneByOther"));
				// Another handler already processed this request, so it is dropped locally and the
				// list is rebuilt.
				S7Data.Data.joinRequest.total--;
				S7Data.Data.joinRequest.rows.Remove(_nowSelItem.joinRequest);
				Refresh();
				ReloadGangInfo();
			} else {
				JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
			}
		} );
	}

	/// <summary>
	/// On a successful refusal gang info is not reloaded. On 10008 it is, because another user may
	/// have approved the request.
	/// </summary>
	public void UI_RefuseBttClick() {
		if (_nowSelItem == null) {
			return;
		}
		Game_GlbFunc.screenLock("",true,eScreenLock.msgBlink,"",null);
		GangNetDao.agreeEnterGang(_nowSelItem.joinRequest.id,0, code =>
		{
			Game_GlbFunc.screenLock("",false,eScreenLock.msgBlink,"",null);
			if (code == 0) {
				S7Data.Data.joinRequest.total--;
				S7Data.Data.joinRequest.rows.Remove(_nowSelItem.joinRequest);
				Refresh();
			}
			else if (code == 10008) {
				//重复操作
				JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_joinRequestDoneByOther"));
				S7Data.Data.joinRequest.total--;
				S7Data.Data.joinRequest.rows.Remove(_nowSelItem.joinRequest);
				Refresh();
				ReloadGangInfo();
			}
			else {
				JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
			}
		} );
	}
}
}
