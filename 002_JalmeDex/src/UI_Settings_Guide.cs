/*
 * Drives a tabbed settings and guide screen with a row of tab buttons, each paired with a
 * selected-state twin and a content view, plus a horizontally scrolled help catalogue, community
 * link buttons chosen by language and build version, an about panel, and a two-step tutorial.
 * OnEnable resets every tab and opens tab 0 or tab 2 depending on the build version through
 * ui_btnList. ui_btnList restores the previous tab's buttons and refreshes the help or link
 * content for the new tab. Update turns the scroll position into a fractional item index,
 * refreshes the help entry when the rounded index changes, and onDragEnd snaps to the nearest
 * item. Link buttons go through openUrl, which locks the screen briefly around
 * Application.OpenURL.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

public class UI_Settings_Guide : MonoBehaviour
{
    /// <summary>
    /// viewList, btnList and selBtnList are indexed by the same tab number in ui_btnList, so entry
    /// i of each array belongs to tab i.
    /// </summary>
    [SerializeField] RectTransform[] viewList;
    [SerializeField] RectTransform[] btnList;
    [SerializeField] RectTransform[] selBtnList;
    /// <summary>
    /// Index of the visible view; it starts at 0, so the first ui_btnList call hides view 0 before
    /// showing the chosen one.
    /// </summary>
    int curViewIndex;

    [Header("---Help---")]
    [SerializeField] Ui_Settings_Help _help;
    [SerializeField] RectTransform _contents;
    [SerializeField] ScrollRect _scrollRect;
    /// <summary>
    /// Label keys for the entries of _activeTypss, matched by position.
    /// </summary>
    [SerializeField] string[] typeName;

    [SerializeField] List<Ui_Settings_Type> _activeTypss = new List<Ui_Settings_Type>();

    [Header("---Forum---")]
    [SerializeField] RectTransform[] forumBtns;

    public string englishFaceBookUrl = "https://www.facebook.com/examplegame-en/";
    public string bilibiliUrl = "https://space.bilibili.com/000000000";
    public string youtubeUrl = "https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID";
    public string weiBoUrl = "https://weibo.com/u/0000000000";
    public string bahamuteUrl = "https://forum.gamer.com.tw/B.php?bsn=00000";
    public string naverUrl = "https://game.naver.com/lounge/Example_Game/home";
    public string redditUrl = "https://www.reddit.com/r/examplegameofficial/";
    public string discordUrl = "https://discord.gg/EXAMPLE";
    public string chineseTraditionalFBUrl = "https://www.facebook.com/examplegame-zh/";
    public string koreanFBUrl = "https://www.facebook.com/examplegame-kr/";
    public string japaneseFBUrl = "https://www.facebook.com/examplegame-jp/";
    bool isDungeonLevel;
    /// <summary>
    /// Fractional item index derived from the scroll offset, at 175 units per item.
    /// </summary>
    float _standId;
    /// <summary>
    /// Upper bound used when clamping the scroll index.
    /// </summary>
    int _lastStandId = 12;
    /// <summary>
    /// Help entry shown last; Update refreshes the help only when the rounded index differs from
    /// it.
    /// </summary>
    int curTypeID;

    [Header("---AboutUs---")]
    [SerializeField] GameObject _panelAboutUs;

    [Header("新手引导")]
    [SerializeField] RectTransform _btnHelp;
    [SerializeField] RectTransform _guideHelpLevels;
    [SerializeField] RectTransform _guideHelpLevelsEndPos;

    void OnEnable()
    {
        Init();
    }


    private void Init()
    {
        //显隐界面
        for (int i = 0;i < btnList.Length; i++)
        {
            Ex_GameObject.to(btnList[i].gameObject, true);
        }
        for (int i = 0; i < selBtnList.Length; i++)
        {
            Ex_GameObject.to(selBtnList[i].gameObject, false);
        }
        for (int i = 0;i < viewList.Length;i++)
        {
            Ex_GameObject.to(viewList[i].gameObject, false);
        }
        for (int i = 0; i < _activeTypss.Count; i++)
        {
            // Each type entry's label uses the key at the same position in typeName, so typeName
            // needs at least as many keys as _activeTypss has entries.
            Ex.textSetLocal(_activeTypss[i]._typelName, typeName[i], LangPack.rFontL);
        }
        // BradevexVersion hides the third tab and opens on tab 0; other versions open on the forum
        // tab.
        if(Vals.Inst._versionType._curVersion == versionType.BradevexVersion)
        {
            YBIsShowTopBtn();
            ui_btnList(0);
        }
        else
        {
            ui_btnList(2);
        }
    }

    /// <summary>
    /// Holds the normal and selected button of the open tab so the next ui_btnList call can restore
    /// them; both are null until the first call.
    /// </summary>
    RectTransform[] curbtn = new RectTransform[2];
    public void ui_btnList(int index)
    {
        // Unity's bool check on objects treats an unassigned or destroyed button as false, so the
        // first call skips the restore.
        if (curbtn[0])
        {
            Ex_GameObject.to(curbtn[0].gameObject, true);
        }
        if (curbtn[1])
        {
            Ex_GameObject.to(curbtn[1].gameObject, false);
        }

        // Hides the previous view first; if index equals curViewIndex, the same view is shown
        // again a few lines later.
        Ex_GameObject.to(viewList[curViewIndex].gameObject, false);

        Ex_GameObject.to(btnList[index].gameObject, false);
        Ex_GameObject.to(selBtnList[index].gameObject, true);

        Ex_GameObject.to(viewList[index].gameObject, true);
        curbtn[0] = btnList[index];
        curbtn[1] = selBtnList[index];
        curViewIndex = index;

        // Only tabs 1 and 2 need fresh content: tab 1 reloads the help entry currently under the
        // scroll, and tab 2 rebuilds the link buttons.
        switch (index)
        {
            case 1://刷新图鉴
                refreshTypeInfo(curTypeID);
                break;
            case 2://刷新论坛
                RefreshForum();
                break;
        }
    }

    public void ui_btnAreaGuide(int area)
    {
        // When getGlbInst returns an object it is used directly, otherwise glbInst is called;
        // either way the Ui_AreaGuide on the result shows the requested area.
        if (Glb.getGlbInst(Vals.Inst._ui_refs._uiAreaGuide.loaded) != null)
        {
            Glb.getGlbInst(Vals.Inst._ui_refs._uiAreaGuide.loaded).GetComponent<Ui_AreaGuide>().Show(area);
        }
        else
        {
            Glb.glbInst(Vals.Inst._ui_refs._uiAreaGuide.loaded).GetComponent<Ui_AreaGuide>().Show(area);
        }
    }

    public void ui_btnSeasonReturnBox()
    {
        Glb.glbInst(Vals.Inst._ui_refs._uiSeasonReturnBox.loaded);
    }

    public void onDragStart()
    {
        // Kills DOTween tweens targeting _contents when a drag begins.
        _contents.DOKill();
    }

    public void onDragEnd()
    {
        // Stops scroll inertia so the snap below starts from the current position.
        _scrollRect.StopMovement();
        // Rounds to the nearest item and clamps to 0 through _lastStandId - 1. With _lastStandId
        // 12, a _standId of 11.6 rounds to 12, is clamped to 11, and gives a target x of -1925.
        int id = Ex.max(Ex.min(Mathf.RoundToInt(_standId), _lastStandId - 1), 0);
        Ex.fromTo(_contents.anchoredPosition.x, -id * 175, (float val) =>
        {
            // Checked on every step, so the callback does nothing once the scroll rect or its
            // content is gone; y is forced to 0.
            if (_scrollRect == null || _scrollRect.content == null)
            {
                return;
            }
            _scrollRect.content.anchoredPosition = new Vector2(val, 0);
        }, 0.2f, Vals.Inst._curves._scrollStopCurve);
    }

    void refreshTypeInfo(int id)
    {
        _help.Refresh(id);
    }

    void RefreshForum()
    {

        // All link slots are hidden first, then only the slots for the current language and
        // version are enabled; a language not listed below leaves every slot hidden.
        for (int i = 0;i < forumBtns.Length;i++)
        {
            forumBtns[i].gameObject.SetActive(false);
        }
        if(LangPack.rwCurLang == SystemLanguage.ChineseSimplified.ToString())
        {
            if(Vals.Inst._versionType._curVersion == versionType.BradevexVersion)
            {
                forumBtns[8].gameObject.SetActive(true);
                // Runs right after slot 8 is shown and hides slots 4 and 7, which this branch
                // never enabled, so only slot 8 stays visible.
                IsShowYBAboutUsBtn();
            }
            else if (Vals.Inst._versionType._curVersion == versionType.MiroLin)
            {
                forumBtns[7].gameObject.SetActive(true);
            }
            else
            {
                if (Vals.Inst._versionType._curVersion == versionType.VelroNex)
                {
                    forumBtns[1].gameObject.SetActive(true);
                }
                // Every version except VelroNex2 shows slot 4 here.
                if (Vals.Inst._versionType._curVersion != versionType.VelroNex2)
                {
                    forumBtns[4].gameObject.SetActive(true);
                }
                forumBtns[7].gameObject.SetActive(true);
                forumBtns[8].gameObject.SetActive(true);
            }
        }
        else if(LangPack.rwCurLang == SystemLanguage.ChineseTraditional.ToString())
        {
            forumBtns[9].gameObject.SetActive(true);
            forumBtns[2].gameObject.SetActive(true);

        }
        else if (LangPack.rwCurLang == SystemLanguage.Korean.ToString())
        {
            forumBtns[10].gameObject.SetActive(true);
            forumBtns[2].gameObject.SetActive(true);
        }
        else if (LangPack.rwCurLang == SystemLanguage.Japanese.ToString())
        {
            forumBtns[2].gameObject.SetActive(true);
        }
        else if (LangPack.rwCurLang == SystemLanguage.English.ToString() || LangPack.rwCurLang == SystemLanguage.Unknown.ToString())
        {
            // English and Unknown share this branch, so a language reported as Unknown gets slots
            // 11, 12 and 2.
            forumBtns[11].gameObject.SetActive(true);
            forumBtns[12].gameObject.SetActive(true);
            forumBtns[2].gameObject.SetActive(true);
        }
    }


    public void IsShowYBAboutUsBtn()
    {
        forumBtns[4].gameObject.SetActive(false);
        forumBtns[7].gameObject.SetActive(false);
    }

    private void Update()
    {
        if(isDungeonLevel == true)
        {
            return;
        }
        // Converts the content's x offset into an item index: x = -350 gives 2.0, and x = -437.5
        // gives 2.5.
        _standId = -_contents.anchoredPosition.x / 175;
        // Clamps the rounded index to 0 through _lastStandId, which is 12 by default.
        if(curTypeID != Ex.max(Ex.min(Mathf.RoundToInt(_standId), _lastStandId), 0))
        {
            curTypeID = Ex.max(Ex.min(Mathf.RoundToInt(_standId), _lastStandId), 0);
            refreshTypeInfo(curTypeID);

            // A click sound plays each time the centred entry changes.
            JalmeDex.Ex.fmod_play("",Vals_Audio.Inst["onUiDungeonGear"]);
        }
        foreach (Ui_Settings_Type type in _activeTypss)
        {
            // Every type item receives the fractional index on every frame, even when the centred
            // entry has not changed.
            type.refresh(_standId);
        }
    }

    /// <summary>
    /// Shows a loading lock and sets Game_SaveLoad.isUrlLinkLock, opens the URL after 0.1 s, and
    /// releases the lock after 2 s. The two delays are scheduled independently, so the lock release
    /// does not wait on the URL call.
    /// </summary>
    void openUrl(string url)
    {

        //打开网址要黑屏 自己写个黑屏的
        Game_GlbFunc.screenLock(
            Ex.local("ui_loading"),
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
            Application.OpenURL(url); ;
        });
    }

    /// <summary>
    /// Uses the same lock-and-open sequence as openUrl, with the address read from Vals_Version.
    /// </summary>
    public void ui_btnForum()
    {
        Game_GlbFunc.screenLock(
            Ex.local("ui_loading"),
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
            Application.OpenURL(Vals_Version.Inst._ForumURL);
        });
    }

    public void openTapTap()
    {
        // Opens only when a FENNERA_TapTap instance exists; otherwise the button does nothing.
        if(Glb<FENNERA_TapTap>.hasInst)
        {
            FENNERA_TapTap.Instance.OpenMoment();
        }      
    }

    public void openFB()
    {
        // Traditional Chinese, Korean and Japanese each get their own page; every other language,
        // including Simplified Chinese, falls back to englishFaceBookUrl.
        if (LangPack.rwCurLang == SystemLanguage.ChineseTraditional.ToString())
        {
            openUrl(chineseTraditionalFBUrl);
        }
        else if (LangPack.rwCurLang == SystemLanguage.Korean.ToString())
        {
            openUrl(koreanFBUrl);
        }
        else if (LangPack.rwCurLang == SystemLanguage.Japanese.ToString())
        {
            openUrl(japaneseFBUrl);
        }
        else
        {
            openUrl(englishFaceBookUrl);
        }
    }

    public void openBL()
    {
        openUrl(bilibiliUrl);
    }


    public void openWeiBo()
    {
        openUrl(weiBoUrl);
    }

    public void openYTB()
    {
        openUrl(youtubeUrl);
    }

    public void openYB()
    {
        // Instead of opening a link, shows the about panel and fills its child named Text with the
        // localised version string formatted with Application.version.
        _panelAboutUs.gameObject.SetActive(true);
        Ex.textSet(_panelAboutUs.transform.Find("Text").GetComponent<Text>(), string.Format(Ex.local("ui_curVersions"), Application.version), null);
    }

    public void openBaHaMuTe()
    {
        openUrl(bahamuteUrl);
    }

    public void openNaver()
    {
        openUrl(naverUrl);
    }

    public void openReddit()
    {
        openUrl(redditUrl);
    }

    public void openDiscord()
    {
        openUrl(discordUrl);
    }


    public void ui_btnWxOfficialAccounts()
    {
        // Calls into an Android Java plugin through Unity's AndroidJavaClass bridge, passing the
        // current activity.
        var pluginClass = new AndroidJavaClass("com.callalor.sg_sdklibary.JoinQQGroup");
        var curActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        //添加判空处理
        if (curActivity != null)
        {
            pluginClass.CallStatic("WxOfficialAccounts", curActivity);

        }
        // The message box is shown whether or not the activity was found.
        Game_ExFunc.popMsgBox("ui_settings_guide_wechatOfficialAccounts", "ui_settings_guide_WxOfficialAccountsOK", "OK", true);
    }

    public void ui_btnJoinQQGroup()
    {
        var pluginClass = new AndroidJavaClass("com.callalor.sg_sdklibary.JoinQQGroup");
        string jumpKey = Vals.Inst._exVals._qqGroupKey;
        // A false return from the plugin shows a red localised tip; the log line runs in both
        // cases.
        var joinsuccess = pluginClass.CallStatic<bool>("joinQQGroup", jumpKey);
        if (joinsuccess == false)
        {
            JalmeDex.Ex.showTip(Ex.local("ui_unfoundQQ"), Color.red);
        }
        Debug.Log("正在拉起QQ群");
    }

    public void ui_btnCloseAboutUs()
    {
        _panelAboutUs.gameObject.SetActive(false);
    }

    public void YBIsShowTopBtn()
    {
        btnList[2].gameObject.SetActive(false);
        selBtnList[2].gameObject.SetActive(false);

        // Also hides the parent of tab 2's button, which hides everything else under that parent
        // as well.
        btnList[2].transform.parent.gameObject.SetActive(false);
    }

    public void OpenGuideForum()
    {
        StartCoroutine(coGuideForum());
    }

    public IEnumerator coGuideForum()
    {
        // Waits in unscaled time, so the step still runs while the game's time scale is zero.
        yield return new WaitForSecondsRealtime(0.8f);

        bool isWait = true;

        var pos = _btnHelp.position;
        var guideInfo = new GuideInfos("ui_guide_msg_settingsForum_3");
        guideInfo.posType = GuidePos.LeftCenter_Down;
        guideInfo.opArea = new Vector3[] { pos, new Vector3(150, 50) };
        guideInfo.hintPos = new Vector3[] { pos };
        // Tapping the highlighted help button switches to tab 1 and releases the wait loop below.
        guideInfo.onOpSucc = (eventData) =>
        {
            JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
            ui_btnList(1);
            isWait = false;
        };
        Ui_Guide.showGuide(guideInfo);
        // Polls once per frame until the first guide step is completed; if it never is, the
        // coroutine stays here.
        while (isWait)
        {
            yield return null;
        }

        yield return new WaitForSecondsRealtime(0.8f);

        isWait = true;

        pos = _guideHelpLevels.position;
        guideInfo = new GuideInfos("ui_guide_msg_settingsForum_4");
        guideInfo.opType = GuideOpType.AllArea;
        guideInfo.posType = GuidePos.RightDown;
        guideInfo.opArea = new Vector3[] { pos, new Vector3(340, 50) };
        guideInfo.hintPos = new Vector3[] { pos, _guideHelpLevelsEndPos.position };
        // Completing the second step records the guide as done under _guide_settingsForum, so
        // finishing only the first step does not mark it complete.
        guideInfo.onOpSucc = (eventData) =>
        {
            Game_SaveLoad.setGuideComplete("_guide_settingsForum");
        };
        Ui_Guide.showGuide(guideInfo);
    }
}
