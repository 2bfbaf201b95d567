/*
 * A message popup whose title and body text come from exInit's first two arguments. An optional
 * Color as the third argument tints the title image. The mask and the close button both close it
 * through the UI manager, and exInit registers Hide with Game_SaveLoad until ui_destroy removes
 * it.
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
public class Ui_MsgView : Ui_Generic
{

    private Image Imagetitle;
    private Button Buttonmask;
    private Button Buttonbtn_close;
    private Text Texttext_rulesDesc;
    private Text Texttext_title;

    public override void InitView()
    {
        Glb<Ui_MsgView>.Inst = this;
        Imagetitle = UIPrefab.GetCustomComponent<Image>(0);
        Buttonmask = UIPrefab.GetAutoComponent<Button>(0);
        Buttonbtn_close = UIPrefab.GetAutoComponent<Button>(1);
        Texttext_rulesDesc = UIPrefab.GetAutoComponent<Text>(2);
        Texttext_title = UIPrefab.GetAutoComponent<Text>(3);
        TouchHelper.OnClick(Buttonmask, onClick_mask);
        TouchHelper.OnClick(Buttonbtn_close, onClick_btn_close);
    }
    public override void exInit(params object[] val)
    {
        base.exInit(val);
        JalmeDex.Game_SaveLoad.addUIItem(gameObject,Hide);
        
        // Both arguments are required, since fewer than two elements throws. They are read as
        // strings, so a non-string value becomes null.
        string title = val[0] as string;
        string des = val[1] as string;
        Color desColor = Color.white;
        Ex.textSetLocal(Texttext_title,title);
        // Best fit runs after the title text is set, so it sizes for the new text.
        TextBestFitExtention.MyBestFit(Texttext_title);
        Ex.textSetLocal(Texttext_rulesDesc,des);

        // Without a third argument the image color is left as it was; the white default in
        // desColor is never applied.
        if (val.Length >= 3 && val[2] != null)
        {
            try
            {
                // Unboxing a value that is not a Color throws, and the catch then keeps the
                // current color.
                desColor = (Color)val[2];
                Imagetitle.color = desColor;
            }
            catch
            {
                // ignored
            }
        }
    }
    public override void ui_close()
    {
        base.ui_close();
    }
    public override void ui_destroy()
    {
        Glb<Ui_MsgView>.Inst = null;
        JalmeDex.Game_SaveLoad.removeUIItem(gameObject);
    }
    
    public bool onClick_mask(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        Hide();
        return false;
    }

    public bool onClick_btn_close(GameObject obj, UnityEngine.EventSystems.PointerEventData eventdata, System.Object userdata)
    {
        Hide();
        return false;
    }
    private void Hide()
    {
        Shimmer.Singleton<Shimmer.UIManager>.I.Close<Ui_MsgView>();
    }
}
