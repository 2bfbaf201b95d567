/*
 * A confirmation dialog with two content variants: ShowDisband and ShowRevoke both store the
 * callback through the private Show, then each makes a different content root visible. Ok runs the
 * stored callback and closes; Hide closes without running it.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
	[Path("Canvas_S2/SureRevokeGroupLeaderCanvas", true, true)]
	public class SureRevokeGroupLeaderCanvas : AComCanvas<SureRevokeGroupLeaderCanvas>
	{
		public GameObject disbandRoot;
		public GameObject revokeRoot;
		public Text costTxt;

		private Action _onOkCB;

		public void ShowDisband(int groupIndex, Action onOkCB)
		{
			Show(groupIndex, onOkCB);
			disbandRoot.SetActive(true);
			revokeRoot.SetActive(false);
		}

		public void ShowRevoke(int groupIndex, Action onOkCB)
		{
			Show(groupIndex, onOkCB);
			disbandRoot.SetActive(false);
			revokeRoot.SetActive(true);
		}

		private void Show(int groupIndex, Action onOkCB)
		{
			// The groupIndex argument is received but not used here; only the callback and the
			// visibility change take effect.
			_onOkCB = onOkCB;
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void Ok()
		{
			_onOkCB?.Invoke();
			// The dialog hides only after the callback returns, so the callback can still read the
			// open dialog's state.
			Hide();
		}
	}
}
