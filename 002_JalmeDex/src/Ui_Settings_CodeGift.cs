/*
 * Runs the redeem-code panel. Input is forced to upper case, and a send checks the length and then
 * starts coGiftCodeSend. That coroutine has the server pre-check the code and then redeems it. It
 * unpacks the rewards, logs them and saves before passing the reward list back to show a gift box.
 * While enabled, the panel shows the menu mask and can be reached through
 * Glb<Ui_Settings_CodeGift>.Inst.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using DG.Tweening;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 兑换码界面
/// </summary>
public class Ui_Settings_CodeGift : MonoBehaviour
{
    [SerializeField] RectTransform _codeFrame;
    [SerializeField] InputField _codeInput;
    [SerializeField] Color _colorInput;
    [SerializeField] Color _colorError;
    [SerializeField] AnimationCurve _shakeFadeCurve;

    Vector3 _codeFrameInitPos;

    void Start()
    {
        Glb<Ui_Settings_CodeGift>.Inst = this;
        _codeFrameInitPos = _codeFrame.anchoredPosition3D;
    }
    private void OnDestroy()
    {
        Glb<Ui_Settings_CodeGift>.Inst = null;
        // Kills DOTween tweens that target the frame, so none keep running on a destroyed object.
        _codeFrame.DOKill();
    }
    private void OnEnable()
    {
        Glb<Ui_Menu>.Inst.ShowMask(true);
    }

    private void OnDisable()
    {
        Glb<Ui_Menu>.Inst.ShowMask(false);
    }

    /// <summary>
    /// 兑换码修改回调（只能以大写模式输入）
    /// </summary>
    public void ui_onGiftCodeChange()
    {
        // Editing the code also clears the error colour left by a failed send.
        _codeInput.text = _codeInput.text.ToUpper();
        _codeInput.textComponent.font = LangPack.rFontL;
        _codeInput.textComponent.color = _colorInput;
    }

    /// <summary>
    /// 兑换码提交按钮回调
    /// </summary>
    public void ui_onGiftCodeSend()
    {
        // Returns early while CommonCode.Ex.isLocked reports this key as locked for the 0.2 s
        // window.
        if (CommonCode.Ex.isLocked("ui_onGiftCodeSend", 0.2f))
        {
            return;
        }
        string code = _codeInput.text;
        // With a limit set, the field cannot hold more characters, so only a code of exactly that
        // length passes. With limit 12, "ABC" shows a tip, turns red and shakes. In Unity a limit
        // of 0 means no limit, and then even an empty code passes.
        if (code.Length < _codeInput.characterLimit)
        {
            JalmeDex.Ex.showTip(CommonCode.Ex.local("tip_giftCodeLenError"), Color.yellow, true);
            _codeInput.textComponent.color = _colorError;
            CommonCode.Ex.shakeAbs(_codeFrame, 0.6f, Vector2.one, 8, 30, _shakeFadeCurve);
            return;
        }
        Glb.startCo(coGiftCodeSend(code, (resList) =>
        {
            foreach (string[] aaa in resList)
            {
                foreach (string str in aaa)
                {
                    // A result string equal to "SignatureCode" replaces the gift box with two
                    // chained message boxes showing values from SpriteRectCheck and CheckFileUtil.
                    if (str == "SignatureCode")
                    {
                        Game_ExFunc.popMsgBox("Signature:", "Code1 = " + SpriteRectCheck.GetValue(), null, true, () =>
                        {
                            Game_ExFunc.popMsgBox("Signature:", "Code2 = " + FENNERA.CheckFileUtil.Readil2cpp(), null, true);
                        });

                        return;
                    }
                }
            }

            Game_ExFunc.popGiftBox("ui_msgBox_title_codeGift", CommonCode.Ex.local("collect"), resList, () =>
            {
                // Collecting the gifts closes the whole menu.
                Glb<Ui_Menu>.Inst.ui_destroy();
            }, true);
        }));
    }

    IEnumerator coGiftCodeSend(string finalCode, System.Action<List<string[]>> onEnd)
    {
        // Auto-save stays off from the check until the manual save finishes, and is turned back on
        // when the redeem fails or after the save.
        SaveLoad._allowAutoSave = false;
        Game_GlbFunc.screenLock(CommonCode.Ex.local("ui_screenMsg_connectingDontStop"));
        // A value of -1 means the request is pending; success sets 0 and failure sets the server's
        // code.
        int waitCode=-1;
        //预检
        Ex_DataNetOp.codeGift(true, Game_SaveLoad.rwNetSaveSlot, finalCode, (string resStr) =>
        {
            waitCode = 0;
        }, (int resCode) =>
        {
            waitCode = resCode;
        });
        while (waitCode == -1)
        {
            yield return null;
        }
        // A failed pre-check stops before the real redeem, unlocks the screen, shakes the frame
        // and turns auto-save back on.
        if (waitCode != 0)
        {
            Game_GlbFunc.errorCodeTip(waitCode);
            Game_GlbFunc.screenLock("", false);
            CommonCode.Ex.shakeAbs(_codeFrame, 0.6f, Vector2.one, 8, 30, _shakeFadeCurve);
            SaveLoad._allowAutoSave = true;
            yield break;
        }
        //正式兑换
        string giftStr = "";
        waitCode = -1;
        // The same call with false performs the actual redeem and returns the gift string.
        Ex_DataNetOp.codeGift(false, Game_SaveLoad.rwNetSaveSlot, finalCode, (string resStr) =>
        {
            giftStr = resStr;
            waitCode = 0;
        }, (int resCode) =>
        {
            waitCode = resCode;
        });
        while (waitCode == -1)
        {
            yield return null;
        }
        if (waitCode != 0)
        {
            Game_GlbFunc.errorCodeTip(waitCode);
            Game_GlbFunc.screenLock("", false);
            CommonCode.Ex.shakeAbs(_codeFrame, 0.6f, Vector2.one, 8, 30, _shakeFadeCurve);
            SaveLoad._allowAutoSave = true;
            yield break;
        }
        List<string[]> resList = Game_GlbFunc.unpackGift(giftStr,',', false, GA_itemType.redeemCode, finalCode);

        try
        {
            // The logged text drops "+" and "," and is cut to 64 characters, so "a+1,b+2" becomes
            // "a1b2". The try/catch keeps a logging error from stopping the save below.
            string giftMsg = giftStr.Replace("+", "").Replace(",", "");
            Game_ExFunc.sendGa("data", new string[] { "ReedomCode",
                $"{Ex_DataNetOp.getServerName()}_{Game_SaveLoad.rwRoleId}", giftMsg.Substring(0, CommonCode.Ex.min(giftMsg.Length, 64)) });
            Ex_DataNetOp.SendGameLog(LogTag.Action, "兑换码", giftMsg, LogScene.None, LogSourceType.None);
        }
        catch { }

        //兑换成功，手动存档
        waitCode = -1;
        // Save success sets 0 and failure sets 1, but both continue the same way, and the rewards
        // are still shown.
        Game_SaveLoad.save(true, () =>
        {
            waitCode = 0;
        }, () =>
        {
            waitCode = 1;
        });
        while (waitCode == -1)
        {
            yield return null;
        }
        yield return CommonCode.Ex.waitAbs(0.5f);
        SaveLoad._allowAutoSave = true;
        Game_GlbFunc.screenLock("", false);
        onEnd(resList);
    }
}
