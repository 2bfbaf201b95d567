/*
 * Lays out one chat bubble for a message. Show fills in the name, head sprite and content
 * according to the message type and then sizes the bubble, and UI_DetailBttClick later acts on the
 * same stored message. Text messages go through CalHeight, which measures the text on one line to
 * pick a width no larger than maxWidth, then measures the wrapped height at that width and adds
 * padding to the outer rect. Emote messages use the fixed phizSize instead. Callers read the final
 * bubble height through GetHeight, so that value only means something after Show.
 */
namespace Season7
{
    using CommonCode;
    using Season2;
    using DataNet;
    using UnityEngine;
    using UnityEngine.UI;

    public class S7ChatMsg : MonoBehaviour
    {
        public Image headImg;
        public Text nameTxt;
        public Text msgTxt;
        public Image phizImg;
        public Color normalColor;
        public Color friendPColor;
        public Color enemyPColor;
        public Color shareBDColor = Color.green;
        public Color atColor = Color.green;
        public Color finishBattleColor = Color.green;

        /// <summary>
        /// Fixed bubble size for emote messages; CalHeight is not run for them, so this size alone
        /// sets the bubble.
        /// </summary>
        public Vector2 phizSize = new Vector2(300, 200);

        /// <summary>
        /// These bound the text width in CalHeight: text wider than maxWidth wraps at maxWidth, and
        /// a bubble narrower than minWidth is widened to minWidth.
        /// </summary>
        public float minWidth = 200;
        public float maxWidth = 500;
        //排除字的左右空隙
        public float widthAdd = 20;
        /// <summary>
        /// Extra bubble height added under the text; detailHAdd is added on top of it when the
        /// detail button is visible.
        /// </summary>
        public float addHeight;
        public float detailHAdd = 60;
        public GameObject sendErrorTip;
        public GameObject detailBtn;
        /// <summary>
        /// The message last passed to Show, kept so that the detail button knows what to open.
        /// </summary>
        private ChatMsgContent _msgContent;

        /// <summary>
        /// Returns the outer rect height, which Show set earlier either through CalHeight or from
        /// phizSize.
        /// </summary>
        public float GetHeight()
        {
            RectTransform rt = this.transform as RectTransform;
            return rt.sizeDelta.y;
        }

        public void ShowSendError(bool value)
        {
            if (this.sendErrorTip != null)
            {
                this.sendErrorTip.SetActive(value);
            }
        }
        
        public void Show(string nameStr, string headId, ChatMsgContent msgContent)
        {
            // A null headId leaves the current head sprite as it is; an unknown id falls back to
            // the base portrait.
            if (headId != null)
            {
                var temp = Vals_HeadPortrait.Inst.GetData(headId);
                if (temp == null)
                {
                    temp = Vals_HeadPortrait.Inst.mBaseProtrait;
                }

                headImg.sprite = temp._spriteIcon;
            }
            
            this.gameObject.SetActive(true);
            this.nameTxt.text = nameStr;

            if (msgContent.type == ChatMsgType.Normal)
            {
                //前置脱敏 以免服务器那边的char range查找失败或者estimateText不一致
                msgContent.msg = Lang_Sensitive.getSafeStr(msgContent.msg);
            }
            
            this._msgContent = msgContent;
            switch (this._msgContent.type)
            {
                case ChatMsgType.Normal:
                    this.detailBtn.SetActive(false);
                    this.phizImg.gameObject.SetActive(false);
                    this.msgTxt.gameObject.SetActive(true);
                    this.msgTxt.text = msgContent.msg;
                    this.msgTxt.color = normalColor;
                    CalHeight();
                    break;
                
                case ChatMsgType.AtMsg:
                    this.detailBtn.SetActive(false);
                    this.phizImg.gameObject.SetActive(false);
                    this.msgTxt.gameObject.SetActive(true);
                    // The mention target is looked up by userGID; if no member matches, the
                    // message is shown without the "@name" prefix.
                    DataNet.GangMemberEntity target = S7Data.Data.GetFriendMemberInfoByUserGId(_msgContent.userGID);

                    if (target != null)
                    {
                        string vStr = ColorUtility.ToHtmlStringRGBA(atColor);
                        // With the default green atColor, ToHtmlStringRGBA returns "00FF00FF", so
                        // the text becomes "<color=#00FF00FF>@Name</color>" followed by the
                        // message.
                        this.msgTxt.text = "<color=#" + vStr + ">@" + target.gameUserName + "</color>" + msgContent.msg;
                        this.msgTxt.color = normalColor;

                    }
                    else
                    {
                        this.msgTxt.text = msgContent.msg;
                        this.msgTxt.color = normalColor;
                    }
                    CalHeight();

                    break;
                
                case ChatMsgType.Phiz:
                    this.detailBtn.SetActive(false);
                    this.phizImg.sprite = S7PhizConfig.instance.GetPhizIcon(_msgContent.index);
                    // SetNativeSize sizes the emote image from its sprite, while the bubble itself
                    // gets phizSize.
                    this.phizImg.SetNativeSize();
                    this.phizImg.gameObject.SetActive(true);
                    this.msgTxt.gameObject.SetActive(false);

                    RectTransform rt = this.transform as RectTransform;
                    rt.sizeDelta = phizSize;
                    break;
                
                case ChatMsgType.FriendPoint:
                    this.detailBtn.SetActive(true);
                    this.phizImg.gameObject.SetActive(false);
                    this.msgTxt.gameObject.SetActive(true);
                    string str = CommonCode.Ex.local("s7_battlePoint");
                    // The displayed point number is index + 1, so index 0 appears as point 1; this
                    // label fills the {0} slot of the localized share template.
                    str += (_msgContent.index + 1);
                    string shareMsg = CommonCode.Ex.local("s7_chatMsg_sharePoint");
                    shareMsg = string.Format(shareMsg, str);
                    this.msgTxt.text = shareMsg;
                    this.msgTxt.color = friendPColor;
                    
                    CalHeight();
                    break;
                
                // Enemy point shares use the same text as friend point shares; they differ only in
                // color and in which data the detail button checks.
                case ChatMsgType.EnemyPoint:
                    this.detailBtn.SetActive(true);
                    this.phizImg.gameObject.SetActive(false);
                    this.msgTxt.gameObject.SetActive(true);
                    str = CommonCode.Ex.local("s7_battlePoint");
                    str += (_msgContent.index + 1);
                    shareMsg = CommonCode.Ex.local("s7_chatMsg_sharePoint");
                    shareMsg = string.Format(shareMsg, str);
                    this.msgTxt.text = shareMsg;
                    this.msgTxt.color = enemyPColor;
                    
                    CalHeight();
                    break;
                
                case ChatMsgType.ShareBD:
                    this.detailBtn.SetActive(true);
                    this.phizImg.gameObject.SetActive(false);
                    this.msgTxt.gameObject.SetActive(true);
                    str = CommonCode.Ex.local("s7_chatMsg_shareBD");
                    // The localized shared-profile template is filled with the stored userName.
                    str = string.Format(str, _msgContent.userName);
                    this.msgTxt.text = str;
                    this.msgTxt.color = shareBDColor;
                    
                    CalHeight();
                    break;
                
                case ChatMsgType.FinishBattle:
                    break; //这个目前没有用到 直接break;
            }
        }

        /// <summary>
        /// Sizes the text rect and then the bubble in two passes over the same layout text
        /// generator.
        /// </summary>
        private void CalHeight()
        {
            string estimateText = msgTxt.text;

            RectTransform tRect = this.msgTxt.rectTransform;
            
            Vector2 setSize = tRect.rect.size;
            // First pass: horizontal overflow with best-fit turned off makes GetPreferredWidth
            // return the single-line width, and dividing by pixelsPerUnit converts generator
            // pixels back into rect units.
            var setting = msgTxt.GetGenerationSettings(setSize);
            setting.resizeTextForBestFit = false;
            setting.horizontalOverflow = HorizontalWrapMode.Overflow;
            TextGenerator gen = msgTxt.cachedTextGeneratorForLayout;
            float ppu = msgTxt.pixelsPerUnit;
            float preferredWidth = gen.GetPreferredWidth(estimateText, setting) / ppu;
            if (preferredWidth > maxWidth)
            {
                setSize.x = maxWidth;
            }
            else
            {
                setSize.x = preferredWidth;
            }
            setting = msgTxt.GetGenerationSettings(setSize);
            setting.resizeTextForBestFit = false;
            // Second pass: wrapping at the chosen width makes the preferred height count every
            // wrapped line.
            setting.horizontalOverflow = HorizontalWrapMode.Wrap;
            float preferredHeight = gen.GetPreferredHeight(estimateText, setting) / ppu;
            setSize.y = preferredHeight;
            tRect.sizeDelta = setSize; //刷新一次 确保height下一步正常计算
            
            RectTransform rt = this.transform as RectTransform;
            Vector2 sizeDelta = setSize;
            if (sizeDelta.x < minWidth) //有可能宽度很窄 但是很高
            {
                // minWidth widens only the bubble; the text rect keeps the width it was measured
                // at.
                sizeDelta.x = minWidth;
            }
            sizeDelta.y += this.addHeight;
            // Show turns the detail button on or off before calling CalHeight, so share messages
            // get the extra height here.
            if (detailBtn.activeSelf)
            {
                sizeDelta.y += detailHAdd;
            }
            
            sizeDelta.x += widthAdd; //左右间隔
            // For example, text 320 wide and 60 tall with addHeight 20, the detail button shown
            // with detailHAdd 60, and widthAdd 20 gives a bubble of 340 x 140; text 150 wide would
            // first be raised to minWidth 200, giving a width of 220.
            rt.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Opens what a share message points to; only the point types and the shared-profile type
        /// do anything, and every other type is ignored.
        /// </summary>
        public void UI_DetailBttClick()
        {
            switch (_msgContent.type)
            {
                case ChatMsgType.FriendPoint:
                {
                    // If the shared point has no data, only the invalid-share tip is shown and
                    // nothing opens.
                    if (S7Data.Data.GetFriendBPData(_msgContent.index) == null)
                    {
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_chatShare_invalid"));
                    }
                    else
                    {
                        // Before the point config opens, the main season canvas is moved to its
                        // battle view. From the floating chat, the chat is hidden and the main
                        // canvas is shown. Otherwise the battle panel is opened if the main canvas
                        // exists and is not already showing it.
                        if (AComCanvas<S7OutFloatChatCanvas>.IsShowing())
                        {
                            AComCanvas<S7OutFloatChatCanvas>.instance.Hide();
                            S7Canvas.instance.Show(-1);
                        }
                        else if (!S7Canvas.IsNullInstance() && !S7Canvas.instance.IsShowingBattlePanel())
                        {
                            S7Canvas.instance.ShowBattlePanel();
                        }

                        // The point config opens inside the ready-day or battle-day canvas if one
                        // is showing; otherwise it opens in the separate friend config canvas.
                        if (AComCanvas<S7ReadyDayCanvas>.IsShowing())
                        {
                            AComCanvas<S7ReadyDayCanvas>.instance.ShowPointConfig(_msgContent.index);
                        }
                        else if (AComCanvas<S7BattleDayCanvas>.IsShowing())
                        {
                            AComCanvas<S7BattleDayCanvas>.instance.ShowPointConfig(_msgContent.index, true);
                        }
                        else
                        {
                            AComCanvas<S7FriendReadyDayConfigCanvas>.instance.Show(_msgContent.index, null, null, null, true);
                        }
                    }


                    break;
                }

                case ChatMsgType.EnemyPoint:
                {
                    if (S7Data.Data.GetEnemyBPData(_msgContent.index) == null)
                    {
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_chatShare_invalid"));
                    }
                    else
                    {
                        
                        if (AComCanvas<S7OutFloatChatCanvas>.IsShowing())
                        {
                            AComCanvas<S7OutFloatChatCanvas>.instance.Hide();
                            S7Canvas.instance.Show(-1);
                        }
                        else if (!S7Canvas.IsNullInstance() && !S7Canvas.instance.IsShowingBattlePanel())
                        {
                            S7Canvas.instance.ShowBattlePanel();
                        }

                        // An enemy point opens only through the battle-day canvas, with false for
                        // the flag that friend points pass as true, or else through the enemy
                        // config canvas; there is no ready-day route.
                        if (AComCanvas<S7BattleDayCanvas>.IsShowing())
                        {
                            AComCanvas<S7BattleDayCanvas>.instance.ShowPointConfig(_msgContent.index, false);
                        }
                        else
                        {
                            AComCanvas<S7EnemyBattleDayConfigCanvas>.instance.Show(_msgContent.index,
                                null,
                                null, true);
                        }
                    }


                    break;
                }

                case ChatMsgType.ShareBD:
                    //兼容之前 V11版本的发言 userGID是空的 靠存储的bdId去匹配
                    if (!string.IsNullOrEmpty(_msgContent.userGID))
                    {
                        AComCanvas<S7MemberInfoCanvas>.instance.Show(_msgContent.userGID, true, true);
                    }
                    else
                    {
                        // In this fallback the message text itself is passed to ShowByBD as the
                        // lookup key.
                        AComCanvas<S7MemberInfoCanvas>.instance.ShowByBD(_msgContent.msg, true);
                    }
                    break;
                
            }
        }
    }
}
