/*
 * Runs the system settings page. It registers itself as the global Glb instance, and at Start it
 * decides which entries (language, privacy, record, real-name) are visible for the build version.
 * It also switches between the language, operation and display sub-panels. The language panel is a
 * separately created instance kept in _langObj: opening either other panel destroys it, and
 * disabling the page deletes the global instance. Link buttons use a lock-then-open sequence, and
 * the sound toggles forward to the audio helpers.
 */
using CommonCode;
using IdVerify;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

public class Ui_Settings_System : MonoBehaviour
{
    public GameObject Survey;
    public GameObject BtnRealName;
    public GameObject RealNamed;
    public GameObject Policy;
    public GameObject Privacy;
    public GameObject Record;

    [SerializeField] private RefGameObject _uiLangChange;
    [SerializeField] private GameObject _uiLang;
    [SerializeField] private UI_OperationPanel operationPanel;
    [SerializeField] private UI_DisplaySetPanel displaySetPanel;
    [SerializeField] private Text _textRecord;

    GameObject _langObj;

    private void Start()
    {
        // Glb<Ui_Settings_System>.Inst points at this page from Start until OnDestroy sets it back
        // to null.
        Glb<Ui_Settings_System>.Inst = this;

        // Language entry is hidden for BradevexVersion and MiroLin; real-name buttons are
        // refreshed either way.
        _showSurvey(Vals.Inst._versionType._curVersion == versionType.BradevexVersion|| Vals.Inst._versionType._curVersion == versionType.MiroLin);
        // The survey entry is hidden at Start if assigned, whatever was passed to _showSurvey.
        Survey?.SetActive(false);
        // Privacy and record entries show only for version types that IsCNVersionType accepts.
        Privacy.SetActive(Vals_Version.Inst._versionType.IsCNVersionType());
        Record.SetActive(Vals_Version.Inst._versionType.IsCNVersionType());

        Ex.textSet(_textRecord, "APP备案号\n" + "ICP备0000000000号-0A", null);
    }
    void OnDestroy()
    {
        Glb<Ui_Settings_System>.Inst = null;
    }

    void OnDisable()
    {
        // Deletes the global language panel instance whenever the page is disabled.
        Glb.glbInstDel(_uiLangChange.loaded);
    }

    void _showSurvey(bool b)
    {
        if (b)
        {
            _uiLang.SetActive(false);
        }
        refreshRealName();
    }

    public void onBtnRealName()
    {
        // Once the SDK check completes, the callback runs the group check and redraws the
        // real-name buttons.
        IdVerify.IdVerifySDK.Check(delegate () 
        {
            Ex_CheatCheck.Inst.checkGroupChange();
            this.refreshRealName();
        });
    }

    void refreshRealName()
    {
        // Versions that need no real-name check hide both objects; the others show exactly one,
        // the button before verification and the verified marker after.
        if(Vals.Inst._versionType.rIsNeedReal == false)
        {
            this.BtnRealName.SetActive(false);
            this.RealNamed.SetActive(false);
        }
        else
        {
            this.BtnRealName.SetActive(IdVerify.IdVerifySDK.isVerified == false);
            this.RealNamed.SetActive(IdVerify.IdVerifySDK.isVerified == true);
        }
    }

    public void ui_langChange()
    {
        // The created instance is kept so ui_operationPanel and ui_numDisplayPanel can destroy it.
        _langObj = Glb.glbInst(_uiLangChange.loaded);

        operationPanel.Hide();
        displaySetPanel.Hide();
    }

    public void ui_operationPanel()
    {
        if(_langObj != null)
        {
            // Destroying and clearing _langObj keeps the language panel from staying open
            // alongside the operation or display panel.
            Destroy(_langObj);
            _langObj = null;
        }

        operationPanel.Show();
        displaySetPanel.Hide();
    }

    public void ui_numDisplayPanel()
    {
        if (_langObj != null)
        {
            Destroy(_langObj);
            _langObj = null;
        }

        operationPanel.Hide();
        displaySetPanel.Show();
    }

    /// <summary>
    /// Sets a loading lock and Game_SaveLoad.isUrlLinkLock, opens the URL after 0.1 s, and releases
    /// the lock after 2 s.
    /// </summary>
    void openUrl(string url)
    {

        //打开网址要黑屏 自己写个黑屏的
        Game_GlbFunc.screenLock(
            CommonCode.Ex.local("ui_loading"),
            true,
            eScreenLock.msgNotBlink);

        //防卡bug保险
        Game_SaveLoad.isUrlLinkLock = true;
        Ex.delayCallAbsLite(2, () =>
        {
            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
        });
        Ex.delayCallAbsLite(0.1f, () =>
        {
            Application.OpenURL(url);
        });
    }

    public void ui_SurveyLink()
    {
        openUrl("https://survey.example/s2/0000000/0000");
    }
    public void ui_PolicyLink()
    {
        // Only English, Traditional Chinese, Korean and Japanese have their own terms page; any
        // other language, including Simplified Chinese, opens the last one.
        if (LangPack.rwCurLang == SystemLanguage.English.ToString())
        {
            openUrl("http://www.studio.example/policy");
        }
        else if (LangPack.rwCurLang == SystemLanguage.ChineseTraditional.ToString())
        {
            //server service: 
            openUrl("http://www.game.example/tw-terms-of-service.html");

        }
        else if (LangPack.rwCurLang == SystemLanguage.Korean.ToString())
        {
            //server service: 
            openUrl("http://www.game.example/kr-terms-of-service.html");
        }
        else if (LangPack.rwCurLang == SystemLanguage.Japanese.ToString())
        {
            //server service: 
            openUrl("http://www.game.example/jp-terms-of-service.html");
        }
        else
        {
            openUrl("http://www.game.example/cn-terms-of-service.html");
        }
    }

    public void ui_PrivacyLink()
    {
        openUrl("https://www.game.example/cnpolicy");//隐私政策中心
    }

    public void ui_RecordLink()
    {
        openUrl("https://beian.miit.gov.cn");
    }

    public void ui_switchBgm(bool b)
    {
        JalmeDex.Ex.fmod_bgmSwitch(b, false);
    }

    public void ui_switchSnd(bool b)
    {
        JalmeDex.Ex.fmod_sndSwitch(b);
    }

    public void ui_switchMasterVolume(bool b)
    {
        // The master toggle sets both channels to the same state, passing false as the second
        // fmod_bgmSwitch argument just as ui_switchBgm does.
        JalmeDex.Ex.fmod_sndSwitch(b);
        JalmeDex.Ex.fmod_bgmSwitch(b, false);
    }

}
