/*
 * Loading screen that survives scene loads and registers itself as the shared Glb<Ui_Loading>
 * instance, first playing the previous instance's out tween. Progress arrives through onMsg as a
 * target fill amount. The progressGo coroutine moves the bar toward that target each frame; once
 * the bar reaches 0.99 it runs the end callback, waits 0.2 real seconds, plays the out tween and
 * calls the screen mask. The panel also shows an age icon for the Simplified Chinese build, a
 * hyperlinked notice when the version enables warnings, and a role ID label built in Update.
 */
using CommonCode;
using JsonFx.Json;
using FENNERA;
using JalmeDex;
using Shimmer.Manager;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;


public class Ui_Loading : Ui_Generic
{
    public Text _textLoading;
    public Image _imgLoadingBar;
    [SerializeField] GameObject _warning;
    public Image _age;
    public Text idTxt;
    public HyperlinkText msgText;
    public GameObject _logo;
    [SerializeField] Sprite[] _spAge;
    float _curFillAmount;
    float _toFillAmount;
    float _step = 0.3f;
    float _maxAdd = 0.1f;
    System.Action _endFun;

    static readonly string msgProgress = "msgProgress";

    /// <summary>
    /// Hides the base Awake. Clearing _isSetCamera before base.Awake stops the base from assigning
    /// Camera.main to the Canvas. The panel is also moved to x = 10000.
    /// </summary>
    protected new void Awake()
    {
        transform.position = new Vector3(10000, 0, 0);
        _isSetCamera = false;
        base.Awake();
    }

    /// <summary>
    /// Locks the screen with a localized message and sets isUrlLinkLock. It then passes the unlock
    /// and the URL open to Ex.delayCallAbsLite as callbacks, with 2f and 0.1f respectively.
    /// </summary>
    void openUrl(string url)
    {
        Game_GlbFunc.screenLock(Ex.local("ui_loading"), true, eScreenLock.msgNotBlink);
        Game_SaveLoad.isUrlLinkLock = true;
        Ex.delayCallAbsLite(2f, () =>
        {
            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
        });
        Ex.delayCallAbsLite(0.1f, () =>
        {
            Application.OpenURL(url);
        });
    }

    void Start()
    {
        if (Glb<Ui_Loading>.hasInst)
        {
            Glb<Ui_Loading>.Inst.tweenInOut(false);
        }
        Glb<Ui_Loading>.Inst = this;
        _imgLoadingBar.fillAmount = _curFillAmount;

        _isShowText(Vals.Inst._versionType.rIsWarningShow);
        StartCoroutine(progressGo());

        DontDestroyOnLoad(gameObject);

        // The age icon appears only for a CN version type in Simplified Chinese. The FC version
        // uses sprite 0 and any other uses sprite 1, so _spAge needs two entries.
        if (Vals.Inst._versionType.IsCNVersionType() && LangPack.rwCurLang == "ChineseSimplified")
        {
            _age.gameObject.SetActive(true);
            if (Vals.Inst._versionType._curVersion == versionType.FC)
            {
                _age.sprite = _spAge[0];
            }
            else
            {
                _age.sprite = _spAge[1];
            }
        }
        else
        {
            _age.gameObject.SetActive(false);
        }

        idTxt.gameObject.SetActive(true);
        idTxt.text = "";
        Ex.textSet(msgText, "");
        if (Vals.Inst._versionType.rIsWarningShow)
        {
            Ex.textSet(msgText, "<href=https://beian.miit.gov.cn/>APP备案号：ICP备0000000000号</href> 批准文号： 国新出审[0000]000号  出版物号：ISBN 000-0-000-00000-0  软著登记号：0000SR0000000", LangPack.rFontS);
            msgText.Rebuild(UnityEngine.UI.CanvasUpdate.PreRender);
            // Clicking a link in the notice passes its target to openUrl.
            msgText.onHyperlinkClick = (msg, title) =>
            {
                openUrl(msg);
            };
        }
    }
    void OnDestroy()
    {
        Glb<Ui_Loading>.Inst = null;
    }
    public override object onMsg(params object[] rawData)
    {
        // Only a message whose first item equals msgProgress changes the target; the second item
        // is the new fill amount, or 0 if absent.
        if (rawData.getVal(0, "") == msgProgress) _toFillAmount = rawData.getVal(1, 0f);
        return null;
    }
    IEnumerator progressGo()
    {
        while (_curFillAmount < 0.99f)
        {
            // The bar waits only while it is strictly ahead of the target, so an equal value still
            // advances once. For example, at 0.5 with target 0.5, fixedDeltaTime 0.02 and _step
            // 0.3, the next frame offers 0.006 to Ex.min alongside _maxAdd, and the bar then holds
            // at that higher value.
            if (_curFillAmount > _toFillAmount)
            {
                yield return null;
                continue;
            }
            // Below a time scale of 0.02 the unscaled fixed delta is used, so the bar keeps moving
            // while the game is paused.
            _curFillAmount += Ex.min((Time.timeScale < 0.02f ? Time.fixedUnscaledDeltaTime : Time.fixedDeltaTime) * _step, _maxAdd);
            _imgLoadingBar.fillAmount = _curFillAmount;
            yield return null;
        }
        _endFun?.Invoke();
        yield return new WaitForSecondsRealtime(0.2f);
        tweenInOut(false);
        Game_GlbFunc.screenMask(1, 999);
    }

    void _isShowText(bool isShow)
    {
        // After SetAlternateGameYb has run, the warning and loading text are no longer toggled
        // here.
        if (!isSetAlternateGame)
        {
            _warning.to(isShow);
            _textLoading.gameObject.SetActive(isShow);
        }
    }
    bool isSetAlternateGame;

    void Update()
    {
        // Runs only once a real role ID is set.
        if (Game_SaveLoad.rwRoleId_real != 0)
        {
            var idStr = Ex_DataNetOp.getServerName();
            // Subtracting 32 maps an ASCII lowercase letter to uppercase, so 's' (115) becomes 'S'
            // (83). idStr must have at least one character here. A result of 'y' or 'Y' is shown
            // as 'S'.
            char ch = (char)(idStr[0] - 32);
            if (ch == 'y' || ch == 'Y')
            {
                ch = 'S';
            }
            if (Ex.isNotNull(Game_SaveLoad.rwRoleId))
            {
                // The label is "ID:" followed by that letter, the server name's last character and
                // the numeric role ID. Without a role ID, the third-party ID is shown instead.
                Ex.textSet(idTxt, $"ID:{ch}{idStr[idStr.Length - 1]}{Game_SaveLoad.rwRoleId_real}");
            }
            else if (Ex.isNotNull(Game_SaveLoad.rwThirdId))
            {
                Ex.textSet(idTxt, Game_SaveLoad.rwThirdId);
            }
        }
    }

    public void ui_btnRrightAge()
    {
        // The age panel is created only when getGlbInst returns null for its prefab.
        if (Glb.getGlbInst(Vals.Inst._ui_refs._uiRrightAge.loaded) == null)
        {
            Glb.glbInst(Vals.Inst._ui_refs._uiRrightAge.loaded);
        }
    }

    public void SetAlternateGameYb()
    {
        _textLoading.gameObject.SetActive(false);
        _logo.gameObject.SetActive(false);
        isSetAlternateGame = true;
    }
}
