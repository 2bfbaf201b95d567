/*
 * Runs the email bind form in one of two modes, held in _curType. In register mode it binds the
 * typed address and password to the current account on the server; in login mode it hands the
 * entry back as a sign-in attempt. InitUI stores the result callback and resets the form to
 * register mode with empty inputs. The main menu mask is shown while the panel is enabled, and
 * closing only deactivates the object after reporting Fail. Password retrieval shows the same tips
 * for the same result codes as the mail change form.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Settings_Mail_Login : Ui_Generic_ex
	{
		private void OnEnable()
		{
			Glb<Ui_Menu>.Inst.ShowMask(true);
		}

		private void OnDisable()
		{
			Glb<Ui_Menu>.Inst.ShowMask(false);
		}

		public void InitUI(Action<AccountBindState, string[]> OnClose = null)
		{
			this._OnClose = OnClose;
			this.refreshUi(mailUiType.register);
		}

		/// <summary>
		/// Switching mode always empties every input, so no text carries over from the previous
		/// mode.
		/// </summary>
		private void refreshUi(mailUiType type)
		{
			this._curType = type;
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
			string email = this._input_texts[0].text;
			string psw = this._input_texts[1].text;
			Ex.log("confirm: mail =" + email, default(Color), "");
			if (this.CheckEMailValidly(email))
			{
				// Passwords shorter than four characters are refused before anything else: "abc"
				// is rejected, "abcd" goes on.
				if (psw.Length < 4)
				{
					Ex.showTip(Ex.local("tip_error_psw_short"), default(Color), false, false, default(Color));
				}
				else
				{
					// Only register mode reads the third input, the repeated password, and it must
					// match exactly.
					if (this._curType == mailUiType.register && psw != this._input_texts[2].text)
					{
						Ex.showTip(Ex.local("tip_error_psw_disaccord"), default(Color), false, false, default(Color));
					}
					else
					{
						if (this._curType == mailUiType.login)
						{
							this._OnClose(AccountBindState.TrySignIn, new string[]
							{
								email,
								psw
							});
							Ex_GameObject.to(base.gameObject, false);
						}
						else
						{
							// The screen stays locked for the whole bind request and is unlocked
							// first in the callback, before the result is handled.
							Game_GlbFunc.screenLock(Ex.local("ui_screenMsg_connectingDontStop"), true, eScreenLock.msgBlink, "", null);
							Ex_DataNetOp.BindToSystemAccount(email, psw, delegate(int result)
							{
								Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
								switch (result)
								{
								case 0:
									this._OnClose(AccountBindState.Success, new string[]
									{
										email,
										psw
									});
									BRIVERA.FENNERA_Login.refreshAccountList(null);
									Ex_GameObject.to(base.gameObject, false);
									break;
								// A timeout offers a retry that runs OnBtn_Confirm again, so the
								// current input text is read and checked afresh. Declining shows
								// the bind-failure tip.
								case 2:
									Game_ExFunc.popMsgBox("tip_net_timeOut", "error_msgBox_msg_timeout", "retry", true, delegate()
									{
										this.OnBtn_Confirm();
									}, delegate()
									{
										Ex.showTip(Ex.local("tip_bind_fail"), default(Color), false, false, default(Color));
									}, 0, TextAnchor.UpperLeft, 1, null, false);
									break;
								// Result 3 shows the failure tip and then starts a fresh login in
								// the background. That login's outcome is only logged, so the user
								// must confirm again to bind.
								case 3:
									Ex.showTip(Ex.local("tip_bind_fail"), default(Color), false, false, default(Color));
									Ex_DataNetOp.login(delegate
									{
										Ex.log("绑定时未登录重新登录成功！", Color.red, "");
									}, delegate(int res)
									{
										Ex.log("绑定时未登录重新登录失败！错误代码：" + res.ToString(), Color.red, "");
									});
									break;
								// Results 4 and 6 both show the account-exists tip; any other
								// unlisted code shows the generic failure tip.
								default:
									if (result != 4)
									{
										if (result != 6)
										{
											Ex.showTip(Ex.local("tip_bind_fail"), default(Color), false, false, default(Color));
										}
										else
										{
											Ex.showTip(Ex.local("tip_bind_fail_accountExist"), default(Color), false, false, default(Color));
										}
									}
									else
									{
										Ex.showTip(Ex.local("tip_bind_fail_accountExist"), default(Color), false, false, default(Color));
									}
									break;
								}
							});
						}
					}
				}
			}
			else
			{
				Ex.showTip(Ex.local("tip_error_mail_format"), default(Color), false, false, default(Color));
			}
		}

		/// <summary>
		/// Empty text returns false without running the pattern. Otherwise the pattern is anchored
		/// at both ends, so the whole entry must fit: a local part of word characters, hyphens and
		/// dots, then an @. After that comes either a bracketed run of three dot-ended numbers or
		/// one or more dot-ended labels, then two to four letters or one to three digits, and an
		/// optional closing bracket.
		/// </summary>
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

		/// <summary>
		/// The panel is hidden instead of destroyed, so the same instance can be shown again; the
		/// Fail report tells the caller that no result was produced.
		/// </summary>
		public override void ui_destroy()
		{
			Action<AccountBindState, string[]> onClose = this._OnClose;
			if (onClose != null)
			{
				onClose(AccountBindState.Fail, null);
			}
			Ex_GameObject.to(base.gameObject, false);
		}

		[SerializeField]
		private InputField[] _input_texts;

		private Action<AccountBindState, string[]> _OnClose;

		private mailUiType _curType;
	}
}
