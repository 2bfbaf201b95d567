/*
 * A popup that shows an account code inside a localized message and lets the player copy or
 * dismiss it. InitView binds widgets by AutoElements index. exInit takes the code from its first
 * argument and registers Hide with Game_SaveLoad, and ui_destroy removes that registration.
 * Copying goes through a static method of an Android plugin class, which receives the code and the
 * current activity.
 */
using System;
using System.Security.Cryptography;
using CommonCode;
using DG.Tweening;
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Networking;
using Shimmer;
using UnityEngine.UI;
using Shimmer.UI;
using Unity.Mathematics;
using JalmeDex;
using DataNet;

[UI("")]
public class Ui_GetAccountCode : Ui_Generic
{

    private Button Buttonshadow;
    private Text TexttextAccountCode;
    private Button ButtonbtnCop;
    private Button Buttonbtn_cancel;
    private Text Texttitle;
    private string _accountCode;

    public override void InitView()
    {
        Glb<Ui_GetAccountCode>.Inst = this;
        // Indices 0 to 4 must match the order of the prefab's AutoElements list; an entry of the
        // wrong type yields null here.
        Buttonshadow = UIPrefab.GetAutoComponent<Button>(0);
        TexttextAccountCode = UIPrefab.GetAutoComponent<Text>(1);
        ButtonbtnCop = UIPrefab.GetAutoComponent<Button>(2);
        Buttonbtn_cancel = UIPrefab.GetAutoComponent<Button>(3);
        Texttitle = UIPrefab.GetAutoComponent<Text>(4);
        TouchHelper.OnClick(Buttonshadow, onClick_shadow);
        TouchHelper.OnClick(ButtonbtnCop, onClick_btnCop);
        TouchHelper.OnClick(Buttonbtn_cancel, onClick_btn_cancel);

    }
    public override void exInit(params object[] val)
    {
        base.exInit(val);
        // Paired with removeUIItem in ui_destroy, so Game_SaveLoad holds this close callback only
        // while the view exists.
        Game_SaveLoad.addUIItem(gameObject, Hide);

        // A non-string first argument leaves _accountCode null instead of throwing.
        _accountCode = val[0] as string;
        
        CommonCode.Ex.textSet(TexttextAccountCode, string.Format(CommonCode.Ex.local("ui_getAccountCode_msg"), CommonCode.Ex.rich(_accountCode,"0B1317FF")));
        
    }
    public override void ui_close()
    {
        base.ui_close();
    }
    public override void ui_destroy()
    {
        Glb<Ui_GetAccountCode>.Inst = null;
        Game_SaveLoad.removeUIItem(gameObject);
    }
    
    public bool onClick_shadow(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        Hide();
        return false;
    }

    public bool onClick_btn_cancel(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        Hide();
        return false;  
    }

    public bool onClick_btnCop(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        // 获取 Android 类
        AndroidJavaClass androidClass = new AndroidJavaClass("com.callalor.sg_sdklibary.JoinQQGroup");

        //获取当前Activity
        AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject CurrentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
        
        if (CurrentActivity != null)
        {
            //复制到剪切板
            androidClass.CallStatic("CopText", _accountCode, CurrentActivity);
        }
    
        JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_copySuccessful"),Color.green);

        return false;
    }
    
    /// <summary>
    /// Both the shadow and cancel buttons route here, closing the view through the UI manager
    /// rather than deactivating the object.
    /// </summary>
    private void Hide()
    {
        Shimmer.Singleton<Shimmer.UIManager>.I.Close<Ui_GetAccountCode>();
    }
}
