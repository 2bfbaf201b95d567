/*
 * A confirmation dialog: Show stores the action and opens the dialog, Ok invokes it and then
 * hides, and Hide alone cancels.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
	[Path("Canvas_S2/SureDisbandGhostCanvas", true, true)]
	public class SureDisbandGhostCanvas : AComCanvas<SureDisbandGhostCanvas>
	{
		private Action _onOkCB;

		public void Show(Action onOkCB)
		{
			// A new Show replaces any callback still pending from an earlier one.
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
			Hide();
		}
	}
}
