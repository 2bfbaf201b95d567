/*
 * A server-zone picker that reports the player's choice through an Action<eServerZoneType> passed
 * as exInit's first argument. exInit marks the zone returned by GetLastSeverZone as "current" and
 * the other two as "selectable". It also wires a hint control that shows a pop-up only while it is
 * pressed. Choosing a different zone closes the view and passes that zone to the callback. The
 * shadow and cancel buttons go through Hide and pass None instead.
 */
using System;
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
using Shimmer.UI;


[UI("")]
public class Ui_RegionSelector : Ui_Generic
{

    private CustomUiState CustomUiStatebtnInil;
    private CustomUiState CustomUiStatebtnCN1;
    private CustomUiState CustomUiStatebtnCN2;
    private RectTransform RectTransformbtnHint;
    private RectTransform RectTransformpopWindows;
    private Button Buttonshadow;
    private Button ButtonbtnInil;
    private Button ButtonbtnCN1;
    private Button ButtonbtnCN2;
    private Button Buttonbtn_cancel;
    private Text Texttitle;
    private Action<eServerZoneType> onOk;
    private eServerZoneType _curServerZoneType;

    public override void InitView()
    {
        Glb<Ui_RegionSelector>.Inst = this;
        // Custom indices 0 to 4 and auto indices 0 to 5 must follow the order of the prefab's
        // element lists.
        CustomUiStatebtnInil = UIPrefab.GetCustomComponent<CustomUiState>(0);
        CustomUiStatebtnCN1 = UIPrefab.GetCustomComponent<CustomUiState>(1);
        CustomUiStatebtnCN2 = UIPrefab.GetCustomComponent<CustomUiState>(2);
        RectTransformbtnHint = UIPrefab.GetCustomComponent<RectTransform>(3);
        RectTransformpopWindows = UIPrefab.GetCustomComponent<RectTransform>(4);
        Buttonshadow = UIPrefab.GetAutoComponent<Button>(0);
        ButtonbtnInil = UIPrefab.GetAutoComponent<Button>(1);
        ButtonbtnCN1 = UIPrefab.GetAutoComponent<Button>(2);
        ButtonbtnCN2 = UIPrefab.GetAutoComponent<Button>(3);
        Buttonbtn_cancel = UIPrefab.GetAutoComponent<Button>(4);
        Texttitle = UIPrefab.GetAutoComponent<Text>(5);
        TouchHelper.OnClick(Buttonshadow, onClick_shadow);
        TouchHelper.OnClick(ButtonbtnInil, onClick_btnInil);
        TouchHelper.OnClick(ButtonbtnCN1, onClick_btnCN1);
        TouchHelper.OnClick(ButtonbtnCN2, onClick_btnCN2);
        TouchHelper.OnClick(Buttonbtn_cancel, onClick_btn_cancel);
    }
    public override void exInit(params object[] val)
    {
        base.exInit(val);
        JalmeDex.Game_SaveLoad.addUIItem(gameObject,Hide);

        // onOk is invoked without a null check on every path that sends a result, so callers must
        // pass a non-null delegate of this exact type.
        onOk = val[0] as Action<eServerZoneType>;
        
        // Hidden at the start, so the pop-up appears only between the pointer-down and pointer-up
        // handlers below.
        RectTransformpopWindows.gameObject.SetActive(false);
        
        TouchHelper.OnDown(RectTransformbtnHint.gameObject,(_, eventData, userData) =>
        {
            RectTransformpopWindows.gameObject.SetActive(true);
            return false;
        });
        
        TouchHelper.OnUp(RectTransformbtnHint.gameObject,(_,eventdata,userdata) =>
        {
            RectTransformpopWindows.gameObject.SetActive(false);
            return false;
        });
        
        _curServerZoneType = JalmeDex.Game_SaveLoad.GetLastSeverZone();
        // Each button gets exactly one of the two states. For example, a saved CN1 zone gives
        // btnCN1 "current" and the other two "selectable".
        CustomUiStatebtnInil.Change(_curServerZoneType == eServerZoneType.Intl ? "current" : "selectable");
        CustomUiStatebtnCN1.Change(_curServerZoneType == eServerZoneType.CN1 ? "current" : "selectable");
        CustomUiStatebtnCN2.Change(_curServerZoneType == eServerZoneType.CN2 ? "current" : "selectable");
    }
    public override void ui_close()
    {
        base.ui_close();
    }
    public override void ui_destroy()
    {
        Glb<Ui_RegionSelector>.Inst = null;
        JalmeDex.Game_SaveLoad.removeUIItem(gameObject);
    }
    
    public bool onClick_shadow(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        Hide();
        return false;
    }

    public bool onClick_btnInil(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        // Picking the zone already in use does nothing: the view stays open and the callback is
        // not called.
        if (_curServerZoneType == eServerZoneType.Intl)
            return false;
        // Close is called directly rather than through Hide, so this click sends only the chosen
        // zone and no None.
        Shimmer.Singleton<Shimmer.UIManager>.I.Close<Ui_RegionSelector>();
        onOk.Invoke(eServerZoneType.Intl);
        return false;
    }

    public bool onClick_btnCN1(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        if (_curServerZoneType == eServerZoneType.CN1)
            return false;
        Shimmer.Singleton<Shimmer.UIManager>.I.Close<Ui_RegionSelector>();
        onOk.Invoke(eServerZoneType.CN1);
        return false;
    }

    public bool onClick_btnCN2(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        if (_curServerZoneType == eServerZoneType.CN2)
            return false;
        Shimmer.Singleton<Shimmer.UIManager>.I.Close<Ui_RegionSelector>();
        onOk.Invoke(eServerZoneType.CN2);
        return false; 
    }

    public bool onClick_btn_cancel(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        Hide();
        return false;  
    }
    
    private void Hide()
    {
        // Callers can treat None as the dismiss result, since the shadow and cancel buttons both
        // end here.
        Shimmer.Singleton<Shimmer.UIManager>.I.Close<Ui_RegionSelector>();
        onOk.Invoke(eServerZoneType.None);
    }
}
