/*
 * Runs the activity hub screen: a column of activity buttons, a single visible activity panel, and
 * a highlight object that marks the chosen button. onInit registers the shared instance, slows
 * game time almost to a stop, hides the battle UI, turns each button on or off from activity
 * state, hides every panel, and starts InitSelBtn. After one frame, InitSelBtn freezes the button
 * layout and opens a default panel by a fixed priority. Each click handler hides all panels, moves
 * the highlight with SetCurSelBtn and shows one panel, recording it in _nowShowObj so HideAllPanel
 * can also hide panels outside the serialized list. ui_destroy clears the shared instance,
 * restores time and the battle UI when this is the last UI, and refreshes activity event state.
 */
using CommonCode;
using Season2;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_GameActivity : Ui_Generic_ex
    {
        /// <summary>
        /// Reads the shared Glb slot that onInit fills with this instance and ui_destroy sets to
        /// null, so after a destroy it stays null until another instance runs onInit.
        /// </summary>
        public static Ui_GameActivity Inst { get { return Glb<Ui_GameActivity>.Inst; } }
        /// <summary>
        /// Activity panels, one per button. Each is switched on by its own handler or by an
        /// InitSelBtn branch, and HideAllPanel switches all of them off.
        /// </summary>
        [SerializeField] private GameObject _uiNewYear;
        [SerializeField] private GameObject _uiRebelGift;
        [SerializeField] private GameObject _uiNewPower;
        [SerializeField] private GameObject _uiChristmas;
        [SerializeField] private GameObject _uiAccumulatedPay;
        [SerializeField] private GameObject _uiWelfareActivity;
        [SerializeField] private GameObject _uiExchangeActivity;
        [SerializeField] private GameObject _uiActivityLimitIap;
        [SerializeField] private GameObject _uiS6OreRate;
        [SerializeField] private GameObject _uiActivityTask;
        [SerializeField] private GameObject _uiActivityTask2;
        [SerializeField] private GameObject _uiActivityAllServerRacing;
        [SerializeField] private GameObject _uiSignIn;
        [SerializeField] private GameObject _uiRechargeDraw;
        [SerializeField] private GameObject _uiCapsuleToys;
        /// <summary>
        /// Typed as Ui_SeasonActivity rather than GameObject because one panel serves all three
        /// season modes, and ui_btnSeasonActivity passes it the mode through Show.
        /// </summary>
        [SerializeField] private Ui_SeasonActivity _uiSeasonActivity;
        [SerializeField] private GameObject _uiCookingWorkshop;
        [SerializeField] private GameObject _importSteam;


        /// <summary>
        /// Activity buttons. _btnRebelGift, _btnTask2Activity and _btnRechargeDraw are
        /// CustomUiState so that the Check methods can switch them between the "redDot" and "none"
        /// states.
        /// </summary>
        [SerializeField, LabelText("Steam导入")] private Button _btnSteam;
        [SerializeField, LabelText("新年")] private Button _btnNewYear;
        [SerializeField, LabelText("叛逆礼包")] private CustomUiState _btnRebelGift;
        [SerializeField, LabelText("主宰之力")] private Button _btnNewPower;
        [SerializeField, LabelText("圣诞节")] private Button _btnChristmas;
        [SerializeField, LabelText("兑换")] private Button _btnExchangeActivity;
        [SerializeField, LabelText("限时累充礼")] private Button _btnActivityLimitIap;
        [SerializeField, LabelText("福利活动")] private Button _btnWelfareActivity;
        [SerializeField, LabelText("累积礼包")] private Button _btnAccumulatedPay;
        [SerializeField, LabelText("S6资源打折日")] private Button _btnS6OreRate;
        [SerializeField, LabelText("任务挑战")] private Button _btnTaskActivity;
        [SerializeField, LabelText("任务挑战2")] private CustomUiState _btnTask2Activity;
        [SerializeField, LabelText("全服比拼活动")] private Button _btnAllServerRacingActivity;
        [SerializeField, LabelText("登录礼包")] private Button _btnSignIn;
        [SerializeField, LabelText("奇幻材料盲盒屋")] private Button _btnCapsuleToys;
        [SerializeField, LabelText("幻想盲盒屋")] private CustomUiState _btnRechargeDraw;
        [SerializeField, LabelText("赛季活动-相扑")] private Button _btnSASumo;
        [SerializeField, LabelText("赛季活动-神枪手")] private Button _btnSAMarksman;
        [SerializeField, LabelText("赛季活动-元素飞弹")] private Button _btnSAElemCharges;
        [SerializeField, LabelText("烹饪工坊")] private Button _btnCookingWorkshop;

        [SerializeField, LabelText("跑盘瓶对战活动")] private Button _btnWheelDiscContest;
        /// <summary>
        /// Holds the red-dot state for the wheel disc contest, kept separate from
        /// _btnWheelDiscContest, which stays a plain Button used for selection and positioning.
        /// </summary>
        [SerializeField,LabelText("跑盘瓶对战活动状态")] private CustomUiState _btnWheelDiscContestState;



        /// <summary>
        /// Highlight drawn over the selected button. SetCurSelBtn moves it to that button's
        /// localPosition and copies the button's label into it.
        /// </summary>
        [SerializeField, LabelText("选中的按钮显示")] private GameObject _curSelBtn;
        /// <summary>
        /// Enabled in onInit so the list lays out again after button visibility changes, and
        /// disabled one frame later in InitSelBtn. SetCurSelBtn copies button positions, so those
        /// positions need the layout pass to have run first.
        /// </summary>
        [SerializeField, LabelText("按钮列表")] private VerticalLayoutGroup _btnsGroup;
        [SerializeField,LabelText("按钮列表")] private ContentSizeFitter _btnsFitter;
        /// <summary>
        /// Last button passed to SetCurSelBtn. onInit does not reset it, so if onInit runs again on
        /// the same instance after a selection, InitSelBtn restores this button instead of choosing
        /// by priority.
        /// </summary>
        private GameObject _nowSelBtnObj;
        /// <summary>
        /// Panel opened by the last click handler. It can be an object outside the serialized list,
        /// such as the wheel disc contest instance, which is why HideAllPanel hides it separately.
        /// </summary>
        private GameObject _nowShowObj;
        /// <summary>
        /// Time scale and the battle UI are restored only when Game_SaveLoad reports this object as
        /// the last UI. The activity event-state refresh runs in every case.
        /// </summary>
        public override void ui_destroy()
        {
            base.ui_destroy();
            Glb<Ui_GameActivity>.Inst = null;
            Game_ExFunc.closeAllDesc();
            if (Game_SaveLoad.IsLastUI(gameObject))
            {
                Game_ExFunc.timeScaleSet(1);
                if (Glb<Ui_Battle>.hasInst)
                {
                    Glb<Ui_Battle>.Inst.gameObject.SetActive(true);
                    // The battle UI is reactivated and then given a slowUpdate, so it is current
                    // again after being hidden while this screen was open.
                    Glb<Ui_Battle>.Inst.slowUpdate();
                }
            }
            Vals_GameActivity.Inst.RefreshGameAcitivtyEventState();
        }

        protected override void onInit()
        {
            base.onInit();
            Glb<Ui_GameActivity>.Inst = this;
            // Game time runs at 0.00001 while the screen is open. Only ui_destroy sets it back to
            // 1, and only when this is the last UI.
            Game_ExFunc.timeScaleSet(0.00001f);
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.to(false);
            }
            _btnNewYear.gameObject.SetActive(Vals_GameActivity.Inst.newYearCfg.IsOpen());
            _btnRebelGift.gameObject.SetActive(Vals_GameActivity.Inst.rIsOpenRebelGift);
            // The new-power button shows only when the activity is open and the role level is
            // below all three thresholds. For example, with thresholds 30, 40 and 25, level 24
            // shows the button and level 25 hides it. InitSelBtn repeats this condition, so both
            // places must change together.
            _btnNewPower.gameObject.SetActive(Vals_GameActivity.Inst.rIsOpenNewPower && Game_SaveLoad.rwRoleLv < Vals.Inst._exVals._newPowerSkillLv && Game_SaveLoad.rwRoleLv < Vals.Inst._exVals._newPowerOffLineLv && Game_SaveLoad.rwRoleLv < Vals.Inst._exVals._perkResetFreeLevels);
            _btnChristmas.gameObject.SetActive(Vals_GameActivity.Inst.rDamageActivitiesCfg.rIsStartingActivity);
            _btnExchangeActivity.gameObject.SetActive(Vals_GameActivity.Inst.rExchangeActivityCfg.rIsOpenExchangeActivity);
            _btnActivityLimitIap.gameObject.SetActive(Vals_GameActivity.Inst.rLimitIapCfg.rIsStartingActivity);
            _btnWelfareActivity.gameObject.SetActive(Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity);
            _btnAccumulatedPay.gameObject.SetActive(Vals_GameActivity.Inst.rAccumulatedPayCfg.rIsStartingActivity);
            _btnS6OreRate.gameObject.SetActive(Vals_GameActivity.Inst.rS6OreRateCfg.rIsStartingActivity);
            _btnTaskActivity.gameObject.SetActive(Vals_GameActivity.Inst.rTaskActivitiesCfg.rIsStartingActivity);
            _btnTask2Activity.gameObject.SetActive(Vals_GameActivity.Inst.rTask2ActivitiesCfg.rIsStartingActivity);
            _btnAllServerRacingActivity.gameObject.SetActive(Vals_GameActivity.Inst.rAllServerRacing.rIsShowActivity);
            _btnSignIn.gameObject.SetActive(Vals_GameActivity.Inst.rSignInCfg.rIsStartingActivity);
            _btnRechargeDraw.gameObject.SetActive(GActivity_RechargeDrawConfig.rInfo.rIsStartingActivity);
            // In the GB_TapTap version the Steam button is not touched here and keeps whatever
            // active state it already had. InitSelBtn applies the same version check before it
            // opens the Steam panel.
            if (Vals_Version.Inst._versionType._curVersion != versionType.GB_TapTap)
            {
                _btnSteam.gameObject.SetActive(GActivity_ImportSteam.rInfo.rIsStartingActivity);
            }
            _btnCapsuleToys.gameObject.SetActive(GActivity_CapsuleToysConfig.rInfo.rIsStartingActivity);
            _btnCookingWorkshop.gameObject.SetActive(GActivity_CookingWorkshop.rInfo.rIsStartingActivity);
            _btnWheelDiscContest.gameObject.SetActive(GActivity_WheelDiscContest.rInfo.rIsStartingActivity);

            // When the season activity is running, only buttons for the listed modes are switched
            // on. Buttons for unlisted modes are not switched off in this branch and keep their
            // previous state.
            if (GActivity_SeasonActivity.rInfo.rIsStartingActivity)
            {
                foreach (var item in GActivity_SeasonActivity.rInfo._gameMode)
                {
                    if (item == SeasonActivity.eSAGameMode.Sumo)
                    {
                        _btnSASumo.gameObject.SetActive(true);
                    }
                    else if(item==SeasonActivity.eSAGameMode.Marksman)
                    {
                        _btnSAMarksman.gameObject.SetActive(true);
                    }
                    else if (item == SeasonActivity.eSAGameMode.ElemCharges)
                    {
                        _btnSAElemCharges.gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                _btnSASumo.gameObject.SetActive(false);
                _btnSAMarksman.gameObject.SetActive(false);
                _btnSAElemCharges.gameObject.SetActive(false);
            }
            // Turned on so the visibility changes above are laid out before InitSelBtn reads
            // button positions on the next frame.
            _btnsGroup.enabled = true;
            _btnsFitter.enabled = true;

            _curSelBtn.gameObject.SetActive(false);
             // HideAllPanel runs before _nowShowObj is cleared, so a panel left open from an
             // earlier use, even one outside the field list, gets hidden.
             HideAllPanel();
            _nowShowObj = null;
            // The coroutine does its work one frame later, while CheckBtnEventState below runs at
            // once. Red dots are therefore set before any default panel opens.
            StartCoroutine(InitSelBtn());

            CheckBtnEventState();
        }

        /// <summary>
        /// Refreshes the red dots on the four buttons that have one. It is public, so other code
        /// can call it when the underlying activity state changes.
        /// </summary>
        public void CheckBtnEventState()
        {
            CheckBtnRebelGiftEventState();
            CheckBtnRechargeDrawEventState();
            CheckBtnWheelDiscContestEventState();
            CheckBtnTask2EventState();
        }

        public void CheckBtnRebelGiftEventState()
        {
            // A red dot appears only when at least one rebel gift is pending. A count of zero or
            // less shows no dot.
            _btnRebelGift.Change(Game_SaveLoad.rRebelGiftCount > 0 ? "redDot" : "none");
        }

        public void CheckBtnRechargeDrawEventState()
        {
            // A red dot needs both a running activity and an available lottery. If the activity is
            // not running, no dot is shown whatever the lottery state.
            _btnRechargeDraw.Change(GActivity_RechargeDrawConfig.rInfo.rIsStartingActivity&&GActivity_RechargeDrawConfig.rInfo.rIsCanLottery ? "redDot" : "none");
        }

        //跑步对战活动
        public void CheckBtnWheelDiscContestEventState()
        {
            // The started check comes first, so CheckRedDot is not evaluated when the contest is
            // not running.
            _btnWheelDiscContestState.Change(GActivity_WheelDiscContest.rInfo.rIsStartingActivity&& GActivity_WheelDiscContest.rInfo.CheckRedDot() ? "redDot" : "none");
        }
        //任务挑战2
        public void CheckBtnTask2EventState()
        {
            // Same shape as the wheel disc check: CheckRedDot on the task-2 config is consulted
            // only while that activity is running.
            _btnTask2Activity.Change(Vals_GameActivity.Inst.rTask2ActivitiesCfg.rIsStartingActivity&& Vals_GameActivity.Inst.rTask2ActivitiesCfg.CheckRedDot() ? "redDot" : "none");
        }
        /// <summary>
        /// Picks the opening panel. It waits one frame for the layout, freezes the layout, and then
        /// takes the first match in this order: previous selection, wheel disc, Steam, recharge
        /// draw, capsule toys, cooking, season, new year, sign-in, task, task 2, all-server racing,
        /// S6 ore, welfare, exchange, limit IAP, accumulated pay, new power, rebel gift, Christmas.
        /// If nothing matches, the highlight is hidden.
        /// </summary>
        IEnumerator InitSelBtn()
        {
            yield return null;
            _btnsGroup.enabled = false;
            _btnsFitter.enabled = false;
            // A previous selection only gets its highlight restored here. No panel is opened in
            // this branch.
            if (_nowSelBtnObj != null)
            {
                SetCurSelBtn(_nowSelBtnObj);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (GActivity_WheelDiscContest.rInfo.rIsStartingActivity)
            {
                Ui_GActivity_WheelDiscContest.instance.Show();
                SetCurSelBtn(_btnWheelDiscContest.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                // Only the wheel disc branch records _nowShowObj. The other branches open panels
                // from the field list, which HideAllPanel reaches anyway.
                _nowShowObj = Ui_GActivity_WheelDiscContest.instance.gameObject;
                yield break;
            }
            if (GActivity_ImportSteam.rInfo.rIsStartingActivity && Vals_Version.Inst._versionType._curVersion != versionType.GB_TapTap)
            {
                _importSteam.gameObject.SetActive(true);
                SetCurSelBtn(_btnSteam.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (GActivity_RechargeDrawConfig.rInfo.rIsStartingActivity)
            {
                _uiRechargeDraw.gameObject.SetActive(true);
                SetCurSelBtn(_btnRechargeDraw.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (GActivity_CapsuleToysConfig.rInfo.rIsStartingActivity)
            {
                _uiCapsuleToys.gameObject.SetActive(true);
                SetCurSelBtn(_btnCapsuleToys.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (GActivity_CookingWorkshop.rInfo.rIsStartingActivity)
            {
                _uiCookingWorkshop.gameObject.SetActive(true);
                SetCurSelBtn(_btnCookingWorkshop.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }


            // Calls the season handler for every listed mode whose value is not zero. Each call
            // hides the panels and reselects, so the last such mode wins; for example, with modes
            // Sumo then Marksman, Marksman ends shown and highlighted. The coroutine stops here
            // even if no mode was handled.
            if (GActivity_SeasonActivity.rInfo.rIsStartingActivity)
            {
                foreach (var item in GActivity_SeasonActivity.rInfo._gameMode)
                {
                    if (item != 0)
                    {
                        ui_btnSeasonActivity(item.ToString());
                    }
                }

                yield break;
            }
            if (Vals_GameActivity.Inst.newYearCfg.IsOpen())
            {

                _uiNewYear.gameObject.SetActive(true);
                SetCurSelBtn(_btnNewYear.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rSignInCfg.rIsStartingActivity)
            {
                _uiSignIn.gameObject.SetActive(true);
                SetCurSelBtn(_btnSignIn.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rTaskActivitiesCfg.rIsStartingActivity)
            {
                _uiActivityTask.gameObject.SetActive(true);
                SetCurSelBtn(_btnTaskActivity.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rTask2ActivitiesCfg.rIsStartingActivity)
            {
                _uiActivityTask2.gameObject.SetActive(true);
                SetCurSelBtn(_btnTask2Activity.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rAllServerRacing.rIsShowActivity)
            {
                _uiActivityAllServerRacing.gameObject.SetActive(true);
                SetCurSelBtn(_btnAllServerRacingActivity.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rS6OreRateCfg.rIsStartingActivity)
            {
                _uiS6OreRate.gameObject.SetActive(true);
                SetCurSelBtn(_btnS6OreRate.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity)
            {
                _uiWelfareActivity.gameObject.SetActive(true);
                SetCurSelBtn(_btnWelfareActivity.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rExchangeActivityCfg.rIsOpenExchangeActivity)
            {
                _uiExchangeActivity.gameObject.SetActive(true);
                SetCurSelBtn(_btnExchangeActivity.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rLimitIapCfg.rIsStartingActivity)
            {
                _uiActivityLimitIap.gameObject.SetActive(true);
                SetCurSelBtn(_btnActivityLimitIap.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rAccumulatedPayCfg.rIsStartingActivity)
            {
                _uiAccumulatedPay.gameObject.SetActive(true);
                SetCurSelBtn(_btnAccumulatedPay.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rIsOpenNewPower && Game_SaveLoad.rwRoleLv < Vals.Inst._exVals._newPowerSkillLv && Game_SaveLoad.rwRoleLv < Vals.Inst._exVals._newPowerOffLineLv && Game_SaveLoad.rwRoleLv < Vals.Inst._exVals._perkResetFreeLevels)
            {
                _uiNewPower.gameObject.SetActive(true);
                SetCurSelBtn(_btnNewPower.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rIsOpenRebelGift)
            {
                _uiRebelGift.gameObject.SetActive(true);
                SetCurSelBtn(_btnRebelGift.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            if (Vals_GameActivity.Inst.rDamageActivitiesCfg.rIsStartingActivity)
            {
                _uiChristmas.gameObject.SetActive(true);
                SetCurSelBtn(_btnChristmas.gameObject);
                _curSelBtn.gameObject.SetActive(true);
                yield break;
            }
            _curSelBtn.gameObject.SetActive(false);

        }

        /// <summary>
        /// Records btn as the selection and copies its label into the highlight. If the button's
        /// Text child has a LangPack_Comp, its custom text is localized through local(); otherwise
        /// the Text's current string is copied as is. The highlight is then moved and made active.
        /// </summary>
        private void SetCurSelBtn(GameObject btn)
        {
            _nowSelBtnObj = btn;
            Text txt = btn.uiText("Text");
            CommonCode.LangPack_Comp comp = txt.GetComponent<CommonCode.LangPack_Comp>();
            Text curTxt = _curSelBtn.uiText("Text");
            if (comp != null)
            {
                curTxt.textSet(comp.rCustomText.local());
            }
            else
            {
                curTxt.textSet(txt.text);
            }
            // Only the local position is copied, so the highlight follows the button's place in
            // the list as laid out before the layout was frozen.
            _curSelBtn.transform.localPosition = btn.transform.localPosition;
            _curSelBtn.gameObject.SetActive(true);
        }

        /// <summary>
        /// Deactivates every serialized panel, including the season panel and the Steam import
        /// panel, and then the panel recorded in _nowShowObj.
        /// </summary>
        private void HideAllPanel()
        {

            _uiNewYear.gameObject.SetActive(false);
            _uiRebelGift.gameObject.SetActive(false);
            _uiNewPower.gameObject.SetActive(false);
            _uiChristmas.gameObject.SetActive(false);
            _uiActivityLimitIap.gameObject.SetActive(false);
            _uiAccumulatedPay.gameObject.SetActive(false);
            _uiWelfareActivity.gameObject.SetActive(false);
            _uiExchangeActivity.gameObject.SetActive(false);
            _uiS6OreRate.gameObject.SetActive(false);
            _uiActivityTask.gameObject.SetActive(false);
            _uiActivityTask2.gameObject.SetActive(false);
            _uiActivityAllServerRacing.gameObject.SetActive(false);
            _uiSignIn.gameObject.SetActive(false);
            _uiRechargeDraw.gameObject.SetActive(false);
            _uiCapsuleToys.gameObject.SetActive(false);
            _uiSeasonActivity.gameObject.SetActive(false);
            _uiCookingWorkshop.gameObject.SetActive(false);
            _importSteam.gameObject.SetActive(false);

            // This covers panels that are not fields, such as the wheel disc contest instance
            // opened through its own singleton.
            if (_nowShowObj != null)
            {
                _nowShowObj.SetActive(false);
            }
            
        }
        /// <summary>
        /// Every click handler follows the same order: hide all, select the button, show the panel,
        /// record it. Calling HideAllPanel after showing would hide the panel just opened, because
        /// each one is in HideAllPanel's list.
        /// </summary>
        public void ui_btnNewYear()
        {
            HideAllPanel();
            SetCurSelBtn(_btnNewYear.gameObject);
            _uiNewYear.gameObject.SetActive(true);

            _nowShowObj = _uiNewYear.gameObject;
        }
        public void ui_btnRebelGift()
        {
            HideAllPanel();
            SetCurSelBtn(_btnRebelGift.gameObject);
            _uiRebelGift.gameObject.SetActive(true);
            _nowShowObj = _uiRebelGift.gameObject;
        }
        public void ui_btnNewPower()
        {
            HideAllPanel();
            SetCurSelBtn(_btnNewPower.gameObject);
            _uiNewPower.gameObject.SetActive(true);
            _nowShowObj = _uiNewPower.gameObject;
        }
        public void ui_btnChristmas()
        {
            HideAllPanel();
            SetCurSelBtn(_btnChristmas.gameObject);
            _uiChristmas.gameObject.SetActive(true);
            _nowShowObj = _uiChristmas.gameObject;
        }
        public void ui_btnExchange()
        {
            HideAllPanel();
            SetCurSelBtn(_btnExchangeActivity.gameObject);
            _uiExchangeActivity.gameObject.SetActive(true);
            _nowShowObj = _uiExchangeActivity.gameObject;

        }
        public void ui_btnActivityLimitIap()
        {
            HideAllPanel();
            SetCurSelBtn(_btnActivityLimitIap.gameObject);
            _uiActivityLimitIap.gameObject.SetActive(true);
            _nowShowObj = _uiActivityLimitIap.gameObject;
        }
        public void ui_btnWelfareActivity()
        {
            HideAllPanel();
            SetCurSelBtn(_btnWelfareActivity.gameObject);
            _uiWelfareActivity.gameObject.SetActive(true);
            _nowShowObj = _uiWelfareActivity.gameObject;
        }
        public void ui_btnS6OreRate()
        {
            HideAllPanel();
            SetCurSelBtn(_btnS6OreRate.gameObject);
            _uiS6OreRate.gameObject.SetActive(true);
            _nowShowObj = _uiS6OreRate.gameObject;
        }
        public void ui_btnTask()
        {
            HideAllPanel();
            SetCurSelBtn(_btnTaskActivity.gameObject);
            _uiActivityTask.gameObject.SetActive(true);
            _nowShowObj = _uiActivityTask.gameObject;
        }
        public void ui_btnTask2()
        {
            HideAllPanel();
            SetCurSelBtn(_btnTask2Activity.gameObject);
            _uiActivityTask2.gameObject.SetActive(true);
            _nowShowObj = _uiActivityTask2.gameObject;
        }
        public void ui_btnAccumulatedPay()
        {
            HideAllPanel();
            SetCurSelBtn(_btnAccumulatedPay.gameObject);
            _uiAccumulatedPay.gameObject.SetActive(true);
            _nowShowObj = _uiAccumulatedPay.gameObject;
        }
        public void ui_btnAllServerRacing()
        {
            HideAllPanel();
            SetCurSelBtn(_btnAllServerRacingActivity.gameObject);
            _uiActivityAllServerRacing.gameObject.SetActive(true);
            _nowShowObj = _uiActivityAllServerRacing.gameObject;
        }
        public void ui_btnSignIn()
        {
            HideAllPanel();
            SetCurSelBtn(_btnSignIn.gameObject);
            _uiSignIn.gameObject.SetActive(true);
            _nowShowObj = _uiSignIn.gameObject;
        }
        public void ui_btnRechargeDraw()
        {
            HideAllPanel();
            SetCurSelBtn(_btnRechargeDraw.gameObject);
            _uiRechargeDraw.gameObject.SetActive(true);
            _nowShowObj = _uiRechargeDraw.gameObject;
        }
        public void ui_btnCapsuleToys()
        {
            HideAllPanel();
            SetCurSelBtn(_btnCapsuleToys.gameObject);
            _uiCapsuleToys.gameObject.SetActive(true);
            _nowShowObj = _uiCapsuleToys.gameObject;
        }

        /// <summary>
        /// Maps the mode name to one of the three season buttons, then shows the shared season
        /// panel with the name parsed back into eSAGameMode. InitSelBtn calls this with
        /// item.ToString(), so names must match the enum member names.
        /// </summary>
        public void ui_btnSeasonActivity(string mode)
        {
            Button btn = null;
            if (SeasonActivity.eSAGameMode.Sumo.ToString() == mode)
            {
                btn = _btnSASumo;
            }
            else if (SeasonActivity.eSAGameMode.Marksman.ToString() == mode)
            {
                btn = _btnSAMarksman;
            }
            else if (SeasonActivity.eSAGameMode.ElemCharges.ToString() == mode)
            {
                btn = _btnSAElemCharges;
            }
            HideAllPanel();
            SetCurSelBtn(btn.gameObject);
            // The shared panel receives the mode, so one object serves Sumo, Marksman and
            // ElemCharges, and _nowShowObj records that same object for all three.
            _uiSeasonActivity.Show(mode.toEnum<SeasonActivity.eSAGameMode>(""));
            _nowShowObj = _uiSeasonActivity.gameObject;
        }
        public void ui_btnCookingWorkshop()
        {
            HideAllPanel();
            SetCurSelBtn(_btnCookingWorkshop.gameObject);
            _uiCookingWorkshop.gameObject.SetActive(true);
            _nowShowObj = _uiCookingWorkshop.gameObject;
        }

        /// <summary>
        /// The contest panel is reached through Ui_GActivity_WheelDiscContest.instance rather than
        /// a field. Recording its object in _nowShowObj is the only way the next HideAllPanel hides
        /// it.
        /// </summary>
        public void ui_btnWheelDiscContest()
        {
            HideAllPanel();
            SetCurSelBtn(_btnWheelDiscContest.gameObject);
            Ui_GActivity_WheelDiscContest.instance.Show();
            _nowShowObj = Ui_GActivity_WheelDiscContest.instance.gameObject;
        }

        /// <summary>
        /// Unlike onInit and InitSelBtn, this handler does not check the version type. It opens the
        /// Steam import panel whenever the button is clicked.
        /// </summary>
        public void ui_btnSteam()
        {
            HideAllPanel();
            SetCurSelBtn(_btnSteam.gameObject);
            _importSteam.gameObject.SetActive(true);
            _nowShowObj = _importSteam.gameObject;
        }
    }
}
