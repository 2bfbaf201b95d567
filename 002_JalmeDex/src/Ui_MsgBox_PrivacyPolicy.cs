/*
 * Privacy-policy dialog. Its buttons open the user agreement or the privacy policy URL behind a
 * temporary screen lock, quit the application on refusal, or save acceptance to PlayerPrefs and
 * destroy the dialog.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = JalmeDex.Ex;

public class Ui_MsgBox_PrivacyPolicy : MonoBehaviour
{
    [SerializeField] string _urlUserAgreement;
    [SerializeField] string _urlPrivacyPolicy;
    public void openUrl(bool isUserAgreement)
    {
        Game_GlbFunc.screenLock(Ex.local("ui_loading"), true, eScreenLock.msgNotBlink);
        Game_SaveLoad.isUrlLinkLock = true;
        Ex.delayCallAbsLite(2f, () =>
        {
            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
        });
        Ex.delayCallAbsLite(0.1f, () =>
        {
            Application.OpenURL(isUserAgreement ? _urlUserAgreement : _urlPrivacyPolicy);
        });
    }
    public void uiBtnOk(bool isOk)
    {
        if (!isOk)
        {
            Application.Quit();
            return;
        }
        // Acceptance is stored under the key privacyPolicy with the value 0 and written out
        // immediately.
        PlayerPrefs.SetInt("privacyPolicy", 0);
        PlayerPrefs.Save();
        Ex_GameObject.safeDestory(gameObject);
    }
}
