/*
 * Runs the account-transfer flow, in which the player moves their account to an email-and-password
 * login. ShowHomePage shows a message page and starts a countdown that keeps its next button
 * locked; BtnHomePageOk then opens the form through ShowAccountView. CheckAccount and
 * CheckPassword add or remove localization keys in _hintState through GetHintMsg, and the hint
 * label shows the newest failing key. BtnOk reruns every check, saves first when _isSave is set,
 * and then calls AccountTransfer. AccountTransfer sends the migrate request and shows a message
 * box chosen by the server's result code.
 */
using CommonCode;
using DataNet;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using FENNERA;

namespace JalmeDex
{
    public class Ui_AccountTransfer : Ui_Generic_ex
    {
        /// <summary>
        /// Seconds the home-page button stays locked; the label shows the value truncated to whole
        /// seconds.
        /// </summary>
        [SerializeField]
        private float _countDownTime = 10f;
        /// <summary>
        /// Extra height added to the message text's preferred height when the parent panel is
        /// sized.
        /// </summary>
        [SerializeField]
        private float _heightOff = 44f;

        [SerializeField]
        private GameObject _homePage;
        [SerializeField]
        private GameObject _accountView; // login or registered view

        [SerializeField]
        private Text _homePageMsg;
        [SerializeField]
        private Text _homePageBtnText;
        [SerializeField]
        private CustomUiState _btnState;

        [SerializeField]
        private InputField _inputAccount;
        [SerializeField]
        private InputField _inputPassword;
        [SerializeField]
        private InputField _inputPassword_cfm; // confirm password
        [SerializeField]
        private Text _hintText; // tips

        /// <summary>
        /// Localization keys of the checks that are failing now, in the order they were added;
        /// GetHintMsg never adds a key twice, and RefreshHintState shows the last entry.
        /// </summary>
        private List<string> _hintState = new List<string>();
        private const string _keyAccount = "account";
        private const string _keyPassword = "password";
        /// <summary>
        /// When true, BtnOk saves the game before it starts the migration.
        /// </summary>
        protected bool _isSave;

        protected override void onInit()
        {
            base.onInit();
            _homePage.gameObject.SetActive(false);
            _accountView.gameObject.SetActive(false);
            // Sets DOTween's global speed multiplier back to 1 so that tweens started here, such
            // as the hint shake, play at normal speed.
            DOTween.timeScale = 1f;
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            // Stops any running shake on the hint text so it does not keep animating after the UI
            // is destroyed.
            _hintText.DOKill();
        }

        // show home page
        public void ShowHomePage()
        {
            // Stops any earlier countdown so that repeated calls never run two coroutines writing
            // to the same label.
            StopAllCoroutines();
            StartCoroutine(coCountdown());

            // set msg
            Ex.textSetLocal(_homePageMsg, "ui_accountTransfer_msg");
            // The text is first sized to its preferred height for the localized message, and the
            // parent gets that height plus _heightOff; for example, a preferred height of 120 with
            // the default 44 gives a parent height of 164.
            var trans = _homePageMsg.transform as RectTransform;
            trans.sizeDelta = new Vector2(trans.sizeDelta.x, _homePageMsg.preferredHeight);
            float height = _homePageMsg.preferredHeight + _heightOff;
            var parent = _homePageMsg.transform.parent.transform as RectTransform;
            parent.sizeDelta = new Vector2(parent.sizeDelta.x, height);

            _homePage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Waits in real time, so game time scale has no effect on it; with the default of 10 the
        /// label reads 10, 9 … 0 at one-second steps, and then the button unlocks and shows the
        /// next-step text.
        /// </summary>
        protected IEnumerator coCountdown()
        {
            _btnState.Change("lock");

            float time = _countDownTime;
            Ex.textSet(_homePageBtnText, ((int)time).ToString() + Ex.local("ui_second"));
            _homePageBtnText.MyBestFit();

            float subTime = 1f;
            while (time > 0)
            {
                yield return new WaitForSecondsRealtime(subTime);
                time -= subTime;
                Ex.textSet(_homePageBtnText, ((int)time).ToString() + Ex.local("ui_second"));
                _homePageBtnText.MyBestFit();
            }

            _btnState.Change("unlock");
            Ex.textSetLocal(_homePageBtnText, "ui_nextStep");
            _homePageBtnText.MyBestFit();
        }

        public void BtnHomePageOk()
        {
            // Taps are ignored while the countdown still holds the "lock" state.
            if (_btnState.rCurId == "lock")
                return;

            ShowAccountView();
        }

        // show account View
        public void ShowAccountView()
        {
            // Clears every field and the hint list so the reopened form starts with no errors
            // shown.
            _inputAccount.text = "";
            _inputPassword.text = "";
            _inputPassword_cfm.text = "";
            Ex.textSet(_hintText, "");
            _hintState.Clear();

            _homePage.gameObject.SetActive(false);
            _accountView.gameObject.SetActive(true);
        }

        // check account
        public void CheckAccount()
        {
            // A non-empty return means the address failed and the format key is now registered in
            // _hintState.
            var hintMsg = GetHintMsg("tip_error_mail_format", !CheckEMailValidly(_inputAccount.text));
            if (Ex.isNotNull(hintMsg))
            {
                // The hint shakes only when the shown message changes, so the same error repeated
                // does not shake again.
                if (Ex.local(hintMsg) != _hintText.text)
                    ShakeHint();
                Ex.textSetLocal(_hintText, hintMsg);
                return;
            }

            // This check passed, so the label falls back to the newest hint still left by other
            // checks, or clears.
            RefreshHintState();
        }

        // check password
        public void CheckPassword(InputField input)
        {
            // The mismatch test only runs when the length check passes, and only when both
            // password fields are non-empty; "abc" gives the short hint, and the mismatch key is
            // left as it was.
            var hintMsg = GetHintMsg("tip_error_psw_short", input.text.Length < 4);
            if (Ex.isNull(hintMsg))
                hintMsg = GetHintMsg("tip_error_psw_disaccord", Ex.isNotNull(_inputPassword.text) && Ex.isNotNull(_inputPassword_cfm.text) && _inputPassword.text != _inputPassword_cfm.text);

            if (Ex.isNotNull(hintMsg))
            {
                if (Ex.local(hintMsg) != _hintText.text)
                    ShakeHint();
                Ex.textSetLocal(_hintText, hintMsg);
                return;
            }

            RefreshHintState();
        }

        private bool CheckEMailValidly(string eMail)
        {
            // An empty address is rejected before the regex runs.
            if (eMail == "")
                return false;

            string pattern = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";

            var regex = new Regex(pattern);

            if (!regex.IsMatch(eMail))
                return false;
            return true;
        }

        /// <summary>
        /// Registers the key when isHas is true and returns it; otherwise removes the key and
        /// returns an empty string, which callers treat as "passed".
        /// </summary>
        public string GetHintMsg(string hintMsg, bool isHas)
        {
            if (isHas)
            {
                if (!_hintState.Contains(hintMsg))
                    _hintState.Add(hintMsg);
                return hintMsg;
            }
            else
            {
                if (_hintState.Contains(hintMsg))
                    _hintState.Remove(hintMsg);
                return "";
            }
        }

        protected void ShakeHint()
        {
            // Shakes for 0.5 s with strength 10, vibrato 100, randomness 90, no snapping and
            // fade-out; SetUpdate(true) runs the shake on unscaled time, so it still plays when
            // game time is slowed.
            _hintText.transform.DOShakePosition(0.5f, 10, 100, 90, false, true)
                .SetUpdate(true);
        }

        protected void RefreshHintState()
        {
            // With no failing checks the label clears; otherwise it shows the most recently added
            // key.
            if (_hintState.Count == 0)
                Ex.textSet(_hintText, "");
            else
                Ex.textSetLocal(_hintText, _hintState[_hintState.Count - 1]);
        }

        // btn OK
        public void BtnOk()
        {
            // All three checks run without stopping early, so _hintState ends up holding every
            // failing key before it is tested.
            CheckPassword(_inputPassword);
            CheckPassword(_inputPassword_cfm);
            CheckAccount();

            // Any remaining hint blocks submission and shakes the label.
            if (_hintState.Count > 0)
            {
                ShakeHint();
                return;
            }

            if (_isSave)
            {
                // The screen stays locked during the save. On success the lock is released only
                // when there is no global account, because AccountTransfer returns at once in that
                // case; otherwise AccountTransfer keeps the lock until the server replies.
                Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
                Game_SaveLoad.save(true, delegate ()
                {
                    if (Ex.isNull(DataNetManager.globalAccount))
                        Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                    AccountTransfer();
                    _isSave = true;
                }, delegate ()
                {
                    // When the save fails, a network error is shown and the screen is unlocked.
                    Game_ExFunc.popMsgBox("error", "tip_net_failed");
                    Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                });
            }
            else
                AccountTransfer();
        }

        protected void AccountTransfer()
        {
            // Without a logged-in global account no request is sent and the screen lock is left as
            // the caller set it.
            if (Ex.isNull(DataNetManager.globalAccount))
                return; // no login successfully
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
            // Sends the session token and the entered email and password; the callback receives an
            // integer result code.
            GlobalAccountDao.AccountMigrate(DataNetManager.rToken, _inputAccount.text, _inputPassword.text, delegate (int code)
            {
                string msg = "";
                string confirmBtnMsg = "ok";
                Action callOK = null;
                // Code 0 means success: the box's button opens the download link from
                // Vals_AccountTransfer and quits the game.
                if (code == 0)
                {
                    string title = "ui_accountTransfer_succeed";
                    Game_ExFunc.popMsgBox(title, "ui_accountTransfer_succeedMsg", "ui_accountTransfer_navigateTapTap", true, delegate ()
                    {
                        Application.OpenURL(Vals_AccountTransfer.Inst.rData._downloadLink);
                        FENNERACommon.QuitGame();
                    });
                }
                else // fail
                {
                    string title = "ui_accountTransfer_fail";
                    // Codes 2 and 3 map to fixed messages; code 4 means the transfer is already
                    // finished and offers the same download-and-quit button; any other code is
                    // formatted into the generic failure message.
                    if (code == 2)
                        msg = "ui_accountTransfer_emailRepetition";
                    else if (code == 3)
                        msg = "tip_error_mail_format";
                    else if (code == 4)
                    {
                        msg = "ui_accountTransfer_finished";
                        confirmBtnMsg = "ui_accountTransfer_navigateTapTap";
                        callOK = delegate ()
                        {
                            Application.OpenURL(Vals_AccountTransfer.Inst.rData._downloadLink);
                            FENNERACommon.QuitGame();
                        };
                    }
                    else
                    {
                        msg = string.Format(Ex.local("ui_accountTransfer_failMsg"), code);
                    }

                    Game_ExFunc.popMsgBox(title, msg, confirmBtnMsg, true, callOK);
                }

                // Runs after either branch, releasing the lock taken before the request.
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
            });
        }
    }
}
