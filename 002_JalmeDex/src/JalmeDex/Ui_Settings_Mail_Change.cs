/*
 * Shows a form for signing in with an email address and password, and reports the outcome through
 * the callback passed to InitUI. InitUI must run first: it stores the callback and clears every
 * input. Confirm checks the address format and a minimum password length, then reports MultBind
 * when the entry matches the account already signed in by email, or TrySignIn otherwise. The
 * retrieve-password button sends a reset request for the typed address after a confirming message
 * box, and shows a tip chosen by the result code.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Settings_Mail_Change : Ui_Generic_ex
	{
		public void InitUI(Action<AccountBindState, string[]> OnClose = null)
		{
			this._OnClose = OnClose;
			for (int i = 0; i < this._input_texts.Length; i++)
			{
				this._input_texts[i].text = "";
			}
		}

		public void OnBtn_RetPassword()
		{
			string email = this._input_texts[0].text;
			if (this.CheckEMailValidly(email))
			{
				// The request only goes out from the message box's confirm delegate. The wait
				// panel is created on first use if no instance exists, and it is hidden again as
				// soon as the result arrives.
				Game_ExFunc.popMsgBox(Ex.local("ui_btn_retrievePassWord"), string.Format(Ex.local("ui_retrievePassMsgBox_Msg"), email), new Color(0.058f, 0.329f, 0.596f), "ok", false, delegate()
				{
					SystemLanguage systemLanguage = Ex.toEnum<SystemLanguage>(LangPack.rwLang, "");
					if (!Glb<Ui_waitEvent>.hasInst)
					{
						Glb.glbInst(Vals.Inst._ui_refs._uiWaitEvent.loaded);
					}
					Glb<Ui_waitEvent>.Inst.Show("ui_loading", "ui_purchaserIos_waitEventBtnMsg", true, true, 30f, null, null);
					DataNet.GlobalAccountDao.FindPassword(email, systemLanguage, delegate(int result)
					{
						Glb<Ui_waitEvent>.Inst.Hide(null);
						switch (result)
						{
						case 0:
							Ex.showTip(Ex.local("tip_retrievePassWord_Success"), default(Color), false, false, default(Color));
							break;
						case 1:
							Ex.showTip(Ex.local("tip_retrievePassWord_Failed"), default(Color), false, false, default(Color));
							break;
						case 2:
							Ex.showTip(Ex.local("tip_retrievePassWord_TimeOut"), default(Color), false, false, default(Color));
							break;
						// Results 3 and 4, like unknown codes other than 701, close the wait panel
						// with no tip.
						case 3:
						case 4:
							break;
						case 5:
							Ex.showTip(Ex.local("tip_retrievePassWord_accountNotExist"), default(Color), false, false, default(Color));
							break;
						default:
							if (result == 701)
							{
								Ex.showTip(Ex.local("tip_retrievePassWord_Max"), default(Color), false, false, default(Color));
							}
							break;
						}
					});
				}, null, 0, TextAnchor.UpperLeft, 1, false);
			}
			else
			{
				Ex.showTip(Ex.local("tip_error_mail_format"), default(Color), false, false, default(Color));
			}
		}

		public void OnBtn_Confirm()
		{
			string eMail = this._input_texts[0].text;
			string psw = this._input_texts[1].text;
			Ex.log("confirm: mail =" + eMail, default(Color), "");
			if (this.CheckEMailValidly(eMail))
			{
				if (psw.Length < 4)
				{
					Ex.showTip(Ex.local("tip_error_psw_short"), default(Color), false, false, default(Color));
				}
				else
				{
					bool isSameAccount = Ex_DataNetOp._rIsEmailLogin && Ex_DataNetOp._rwSystemAccount[0].ToLower() == eMail.ToLower() && Ex_DataNetOp._rwSystemAccount[1] == psw;
					if (isSameAccount)
					{
						this._OnClose(AccountBindState.MultBind, new string[]
						{
							eMail,
							psw
						});
					}
					else
					{
						this._OnClose(AccountBindState.TrySignIn, new string[]
						{
							eMail,
							psw
						});
					}
					// This calls the base teardown rather than the override, so the Fail report in
					// ui_destroy does not follow the result already sent.
					base.ui_destroy();
				}
			}
			else
			{
				Ex.showTip(Ex.local("tip_error_mail_format"), default(Color), false, false, default(Color));
			}
		}

		private bool CheckEMailValidly(string eMail)
		{
			bool result;
			if (eMail == "")
			{
				result = false;
			}
			else
			{
				string pattern = "^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
				result = System.Text.RegularExpressions.Regex.IsMatch(eMail, pattern);
			}
			return result;
		}

		public override void ui_destroy()
		{
			Action<AccountBindState, string[]> onClose = this._OnClose;
			if (onClose != null)
			{
				onClose(AccountBindState.Fail, null);
			}
			base.ui_destroy();
		}

		[SerializeField]
		private InputField[] _input_texts;

		private Action<AccountBindState, string[]> _OnClose;
	}
}
