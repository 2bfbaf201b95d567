/*
 * Changes the password of the email account held in Ex_DataNetOp._rwSystemAccount, whose first
 * entry is the address and second the password. The old password is checked against that local
 * copy before any request is sent, and the new one must have at least four characters. On success
 * the local copy is replaced and the panel closes through the same path as a cancel.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Settings_Psw_Change : Ui_Generic_ex
	{
		private void OnEnable()
		{
			Glb<Ui_Menu>.Inst.ShowMask(true);
		}

		private void OnDisable()
		{
			Glb<Ui_Menu>.Inst.ShowMask(false);
		}

		public void InitUI(Action onClose)
		{
			this._onClose = onClose;
			for (int i = 0; i < this._input_texts.Length; i++)
			{
				this._input_texts[i].text = "";
			}
		}

		public void OnBtn_Confirm()
		{
			string oldpsw = this._input_texts[0].text;
			string psw = this._input_texts[1].text;
			if (Ex_DataNetOp._rwSystemAccount[1] != oldpsw)
			{
				Ex.showTip(Ex.local("tip_error_psw"), default(Color), false, false, default(Color));
			}
			else
			{
				if (psw.Length < 4)
				{
					Ex.showTip(Ex.local("tip_error_psw_short"), default(Color), false, false, default(Color));
				}
				else
				{
					Game_GlbFunc.screenLock("ui_screenMsg_changePsw", true, eScreenLock.msgBlink, "", null);
					Ex_DataNetOp.changePsw(Ex_DataNetOp._rwSystemAccount[0], oldpsw, psw, delegate(int result)
					{
						Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
						if (result == 0)
						{
							Ex.showTip(Ex.local("tip_changePsw_success"), default(Color), false, false, default(Color));
							// A new array keeps the address and swaps in the new password;
							// PlayerPrefs.Save then flushes pending preference writes to disk.
							Ex_DataNetOp._rwSystemAccount = new string[]
							{
								Ex_DataNetOp._rwSystemAccount[0],
								psw
							};
							PlayerPrefs.Save();
							this.close();
						}
						else
						{
							Game_GlbFunc.errorCodeTip(result);
						}
					});
				}
			}
		}

		public override void ui_destroy()
		{
			// Routing through close means the callback runs on every way out of the panel.
			this.close();
		}

		private void close()
		{
			Action onClose = this._onClose;
			if (onClose != null)
			{
				onClose();
			}
			Ex_GameObject.to(base.gameObject, false);
		}

		[SerializeField]
		private InputField[] _input_texts;

		private Action _onClose;
	}
}
