/*
 * A popup for an import activity that shows gem and gold reward amounts and a go-to button. coShow
 * opens it only while the activity is running and its shown flag is unset. It sets and saves that
 * flag first, then yields until the window is gone, so a caller can yield on it. exInit reopens
 * the mask and view, slows time and fills in the amounts. The go-to button hides those panels and
 * leaves closing to a callback handed to BtnGoTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using CommonCode;
using DataNet;
using DG.Tweening;
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Networking;
using Shimmer;
using UnityEngine.UI;
using JalmeDex;
using Shimmer.UI;


[UI("")]
public class Ui_Import_Steam_Windows : Ui_Generic
{

    private RectTransform RectTransformitems;
    private RectTransform RectTransformmask;
    private RectTransform RectTransformview;
    private Button Buttonbtn_goto;
    private Button ButtonbtnClose;
    private Text Textdes;
    private Text TextText;
    private Text Textnum1;
    private Text Textnum2;

    public override void InitView()
    {
        Glb<Ui_Import_Steam_Windows>.Inst = this;
        // Custom indices 0 to 2 and auto indices 0 to 5 must follow the order of the prefab's
        // element lists.
        RectTransformitems = UIPrefab.GetCustomComponent<RectTransform>(0);
        RectTransformmask = UIPrefab.GetCustomComponent<RectTransform>(1);
        RectTransformview = UIPrefab.GetCustomComponent<RectTransform>(2);
        Buttonbtn_goto = UIPrefab.GetAutoComponent<Button>(0);
        ButtonbtnClose = UIPrefab.GetAutoComponent<Button>(1);
        Textdes = UIPrefab.GetAutoComponent<Text>(2);
        TextText = UIPrefab.GetAutoComponent<Text>(3);
        Textnum1 = UIPrefab.GetAutoComponent<Text>(4);
        Textnum2 = UIPrefab.GetAutoComponent<Text>(5);
        TouchHelper.OnClick(Buttonbtn_goto, onClick_btn_goto);
        TouchHelper.OnClick(ButtonbtnClose, onClick_btnClose);
    }

    public static IEnumerator coShow()
    {
        if (Vals_Version.Inst._versionType._curVersion == versionType.FullActivity) yield return null;
        
        if(GActivity_ImportSteam.rInfo.rIsStartingActivity && !GActivity_ImportSteam.rInfo.GetIsShowWindows())
        {
            Game_ExFunc.timeScaleSet(0.00001f); //战斗中代码把时间流速设为0，会导致这个界面显示不出来
            // The flag is set and saved before the window opens, so a reload while the window is
            // up will not show it again.
            GActivity_ImportSteam.rInfo.SetIsShowWindows(true);
            Game_SaveLoad.save();
            Shimmer.Singleton<Shimmer.UIManager>.I.Open<Ui_Import_Steam_Windows>();
            // Polling IsExist each frame lets the coroutine end only after Close has removed the
            // window.
            while (Shimmer.UIManager.IsExist<Ui_Import_Steam_Windows>())
            {
                yield return null;
            }
        }
    }
    public override void exInit(params object[] val)
    {
        base.exInit(val);
        Helper.SetActive(RectTransformmask,true);
        Helper.SetActive(RectTransformview,true);
        Game_ExFunc.timeScaleSet(0.00001f); //战斗中代码把时间流速设为0，会导致这个界面显示不出来
        Refresh();
    }
    public override void ui_close()
    {
        base.ui_close();
    }
    public override void ui_destroy()
    {
        Glb<Ui_Import_Steam_Windows>.Inst = null;
    }

    public bool onClick_btn_goto(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        // The panels are hidden at once, while the window itself stays until BtnGoTo runs the
        // close callback.
        Helper.SetActive(RectTransformmask, false);
        Helper.SetActive(RectTransformview, false);
        GActivity_ImportSteam.rInfo.BtnGoTo(()=>Shimmer.Singleton<Shimmer.UIManager>.I.Close<Ui_Import_Steam_Windows>());
        return false;
    }

    public bool onClick_btnClose(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        // Closing makes the battle view's GameObject active again through its Glb instance.
        Glb<JalmeDex.Ui_Battle>.Inst.gameObject.SetActive(true);
        Shimmer.Singleton<Shimmer.UIManager>.I.Close<Ui_Import_Steam_Windows>();  
        return false;
    }
    private void Refresh()
    {
        Textnum1.text = CommonCode.Ex.toKMBStr(GActivity_ImportSteam.rInfo.GemNum);
        Textnum2.text = CommonCode.Ex.toKMBStr(GActivity_ImportSteam.rInfo.GoldNum);
        bool isGetAward = GActivity_ImportSteam.rInfo.GetIsGetAward();
        // For each child of the items container, its "Image" child is shown when GetIsGetAward
        // returns true and hidden otherwise.
        for (int i = 0; i < RectTransformitems.childCount; i++)
        {                              
            Helper.SetActive(RectTransformitems.GetChild(i).Find("Image"),isGetAward);
        }
    }
}
