/*
 * Runs the capsule toy activity panel, showing the activity time, the counts of both ticket kinds,
 * the prize groups and which ticket kind is selected. BtnOpen checks the selected ticket count and
 * guards against repeat clicks. It then hides the ticket widgets, sets the Spine skin and plays a
 * coin animation, whose end callback draws results. Inside a login check callback it deducts
 * tickets, grants items, records consumed stock, saves, opens the award view and sends analytics.
 * Closing the award view runs RefreshGroupItems so stock counts reflect the draw.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
using FENNERA;
using Spine;
using Spine.Unity;
using DataNet;
using static JalmeDex.Game_ActivityCapsuleToys;

namespace JalmeDex
{
    public class Ui_CapsuleToysActivity : MonoBehaviour
    {
        [SerializeField]
        Text _textTime;
        [SerializeField]
        Text _textTicketNum;
        [SerializeField]
        Text _textHighTicketNum;
        [SerializeField]
        CustomUiState _ticketSeletState;
        [SerializeField]
        CustomUiState _highTicketSeletState;
        [SerializeField]
        Ui_CapsuleToys_ItemGroup[] _itemGroup;
        [SerializeField]
        GameObject _RulesView;
        [SerializeField]
        GameObject _goTicket;
        [SerializeField]
        GameObject _goHighTicket;

        [SerializeField]
        Ui_CapsuleToysActivity_AwardView _awardView;
        [SerializeField]
        SkeletonGraphic _spine;

        /// <summary>
        /// False means normal tickets. This flag picks which count BtnOpen checks and deducts, and
        /// which skin the machine uses.
        /// </summary>
        bool _selectHighTicket = false;

        private void OnDisable()
        {
            Game_ExFunc.closeAllDesc();
        }

        /// <summary>
        /// Every enable rebuilds all displays and closes the award and rules views, so the panel
        /// reopens on its main view.
        /// </summary>
        private void OnEnable()
        {
            Refresh();
            _awardView.gameObject.SetActive(false);
            _RulesView.gameObject.SetActive(false);
        }

        public void Refresh()
        {
            RefreshTime();
            RefreshTicketNum();
            RefreshGroupItems();
            RefreshSelectTicketState();
            _spine.PlayAnimation("idle", true);
        }

        void RefreshTime()
        {
            _textTime.textSet(GActivity_CapsuleToysConfig.rInfo.GetStrActivityTime());
            _textTime.MyBestFit();
        }

        void RefreshTicketNum()
        {
            _textTicketNum.textSet("x" + GActivity_CapsuleToysConfig.rInfo.rwTicket.ToString());
            _textTicketNum.MyBestFit();
            _textHighTicketNum.textSet("x" + GActivity_CapsuleToysConfig.rInfo.rwHighTicket.ToString());
            _textHighTicketNum.MyBestFit();
        }

        void RefreshGroupItems()
        {
            foreach (var config in _itemGroup)
            {
                config.Refresh();
            }
        }

        public void RefreshSelectTicketState()
        {
            // Exactly one of the two ticket states shows "select" at any time.
            _ticketSeletState.Change(!_selectHighTicket ? "select" : "unSelect");
            _highTicketSeletState.Change(_selectHighTicket ? "select" : "unSelect");
        }

        public void BtnSelectTicket(bool isHigh)
        {
            _selectHighTicket = isHigh;
            RefreshSelectTicketState();
        }

        public void BtnShowDesc(bool isShow)
        {
            _RulesView.gameObject.SetActive(isShow);
        }

        /// <summary>
        /// count is both the number of tickets spent and the number of draws requested. A count of
        /// 1 plays "coin_1", and any other count plays "coin_2".
        /// </summary>
        public void BtnOpen(int count)
        {
            if (_selectHighTicket)
            {
                // For example, with 3 high tickets and count 10, the tip shows and the method
                // returns before any state, widget or animation changes.
                if(GActivity_CapsuleToysConfig.rInfo.rwHighTicket < count)
                {
                    Ex.showTip(CommonCode.Ex.local("hint_capsuleToys_highNotOpen"), Color.red);
                    return;
                }
            }
            else
            {
                if (GActivity_CapsuleToysConfig.rInfo.rwTicket < count)
                {
                    Ex.showTip(CommonCode.Ex.local("hint_capsuleToys_notOpen"), Color.red);
                    return;
                }
            }

            // When this key reports locked, the click ends here, after the ticket checks but
            // before widgets are hidden.
            if (CommonCode.Ex.isLocked("CapsuleToysActivityOpen",0.5f)) return;
            _goTicket.SetActive(false);
            _goHighTicket.SetActive(false);

            System.Action ac = () =>
            {
                // The selection is copied when the animation ends, so the deferred login callback
                // deducts the same kind the draw used, even if the player switches before it runs.
                bool isHigh = _selectHighTicket;

                List<ResultData> resultDataList = GActivity_CapsuleToysConfig.rInfo.GetResultData(count, _selectHighTicket);
                // An empty result list spends no tickets and grants nothing. Only the idle
                // animation and ticket widgets are restored.
                if (resultDataList.Count > 0)
                {
                    Ex_DataNetOp.checkIsLogin(new System.Action(()=> 
                    {
                        if (isHigh)
                        {
                            // Tickets are taken only inside the login check callback, after the
                            // draw has already produced results.
                            GActivity_CapsuleToysConfig.rInfo.rwHighTicket -= count;
                        }
                        else
                        {
                            GActivity_CapsuleToysConfig.rInfo.rwTicket -= count;
                        }
                        RefreshTicketNum();

                        foreach (var data in resultDataList)
                        {
                            // Each drawn entry's id is recorded so that
                            // Ui_CapsuleToys_ItemGroup.SetItem subtracts it from that prize's
                            // remaining stock.
                            GActivity_CapsuleToysConfig.rInfo.AddConsumptionStock(data.data._luckyDrawId);
                            Game_CompositeItem.AddItem(data.data._item);
                        }

                        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.gashaponMachine, 0, -1, count);
                        // Saving follows the deduction and the grants, so both are stored
                        // together.
                        Game_SaveLoad.save();
                        // RefreshGroupItems is handed over as the award view's onEnd and runs when
                        // the player closes that view.
                        _awardView.Show(resultDataList, RefreshGroupItems);

                        List<FireBaseEventData> events = new List<FireBaseEventData>();
                        string GachaReward = string.Empty;
                        // Each entry is built as type, then optional itemID, then num, joined by
                        // "+", with commas between entries. For example, type "t" with no id and
                        // num 100, then type "u" with id "A" and num 1, gives "t+100,u+A+1".
                        for (int i = 0; i < resultDataList.Count; i++)
                        {
                            string curGashaReward = resultDataList[i].data._item.typeStr;
                            if (CommonCode.Ex.isNotNull(resultDataList[i].data._item.itemID))
                            {
                                curGashaReward = string.Format("{0}+{1}", curGashaReward, resultDataList[i].data._item.itemID);
                            }
                            curGashaReward = string.Format("{0}+{1}", curGashaReward, resultDataList[i].data._item.num.ToString());
                            if (i < resultDataList.Count - 1)
                            {
                                curGashaReward += ",";
                            }
                            GachaReward += curGashaReward;
                        }
                        events.Add(new FireBaseEventData() { name = "GachaTpye", value = count });
                        events.Add(new FireBaseEventData() { name = "GachaReward", value = GachaReward });
                        events.Add(new FireBaseEventData() { name = "GachaCoinID", value = isHigh});
                        // The balance is read after the deduction above, so it is what remains
                        // after this draw.
                        events.Add(new FireBaseEventData() { name = "BalanceGachaCoinNum", value = isHigh ? GActivity_CapsuleToysConfig.rInfo.rwHighTicket : GActivity_CapsuleToysConfig.rInfo.rwTicket });
                        SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.ActivityGacha, events.ToArray());
                        // The VIP field is rwVipLv integer-divided by 10, so 25 gives "2", and 0
                        // or less gives "-1". The label is server_roleId_roleLv.
                        Game_ExFunc.sendGa("game", "ActivityGacha", (Game_SaveLoad.rwVipLv > 0  ? ((int)(Game_SaveLoad.rwVipLv / 10)).ToString() : "-1"), string.Format("{0}_{1}_{2}", Ex_DataNetOp.getServerName(), Game_SaveLoad.rwRoleId, Game_SaveLoad.rwRoleLv), count.ToString());
                        Ex_DataNetOp.SendGameLog(LogTag.Resource, "扭蛋抽奖", count.ToString());
                        Ex_DataNetOp.SendGameLog(LogTag.Resource, "扭蛋奖励", GachaReward);
                    }));
                }

                // This runs right after checkIsLogin is called and also on the empty-result path,
                // so the ticket widgets always come back.
                _spine.PlayAnimation("idle", true);
                _goTicket.SetActive(true);
                _goHighTicket.SetActive(true);
            };

            // The skin is set before the coin animation starts: red for high tickets, blue for
            // normal.
            _spine.Skeleton.SetSkin(_selectHighTicket ? "red" : "blue");
            if (count == 1)
            {
                _spine.PlayAnimation("coin_1",false, ac);
            }
            else
            {
                _spine.PlayAnimation("coin_2", false, ac);
            }
        }

        /// <summary>
        /// Closes the activity UI if present and hides the battle UI. It then opens the shop, sends
        /// it "changeTab" with 4 (with no error if nothing receives it) and sets the time scale to
        /// 0.000001.
        /// </summary>
        public void SkipShop()
        {
            if (Glb<Ui_GameActivity>.hasInst)
            {
                Glb<Ui_GameActivity>.Inst.ui_destroy();
            }
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
            }
            var inst = Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded);
            inst.SendMessage("changeTab", 4, SendMessageOptions.DontRequireReceiver);
            Game_ExFunc.timeScaleSet(0.000001f);
        }
    }
}
