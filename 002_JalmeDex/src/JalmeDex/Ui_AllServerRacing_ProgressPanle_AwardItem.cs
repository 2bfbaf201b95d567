/*
 * Shows one target's reward on the progress track: the target value, the reward items and, once
 * someone has reached the target, who did. Show caches the entry, config and model it is given.
 * ui_btnAward, wired to the claim button, uses that cache to ask the server whether the reward was
 * already claimed, then saves the claim. Only after the save succeeds does it add the items and
 * refresh the parent panel through _root. Reward slots are pooled clones of _item that are hidden
 * and reused on each Show.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_AllServerRacing_ProgressPanle_AwardItem : MonoBehaviour
    {
        [SerializeField]
        Ui_AllServerRacingActivity _root;
        [SerializeField]
        Text _levelText;

        [SerializeField]
        Text _reachedText;
        [SerializeField]
        Text _playerNameText;
        [SerializeField]
        Text _userIdText;
        [SerializeField]
        GameObject _item;
        [SerializeField]
        Color[] _levelColor;
        [SerializeField]
        Color[] _playerNameColor;
        [SerializeField]
        Color[] _userIdColor;
        [SerializeField]
        Color[] _playerNameOutLineColor;
        [SerializeField]
        Color[] _userIdOutLineColor;
        [SerializeField]
        GameObject _awardBtn;
        /// <summary>
        /// Set by Show and read later by ui_btnAward, so Show must run before any claim.
        /// </summary>
        Game_ActivityAllServerRacing.AllServerRacingData _cfg;
        DataNet.FirstKillEntity _data;
        Game_ActivityAllServerRacing.eAllServerRacingModel _model;

        List<GameObject> _items = new List<GameObject>();

        private void Start()
        {
            _item.gameObject.SetActive(false);
        }
        public void Show(DataNet.FirstKillEntity data, Game_ActivityAllServerRacing.AllServerRacingData cfg,Game_ActivityAllServerRacing.eAllServerRacingModel model)
        {
            _cfg = cfg;
            _data = data;
            _model = model;
            // The claim button starts hidden on every Show. It can be turned on only in the
            // reached branch below.
            _awardBtn.gameObject.SetActive(false);
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }
            var levelStr = model == Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth ? "ui_shop_card_ceng".local() : "ui_stars".local();
            _levelText.textSet(string.Format(levelStr, cfg._target));
            _levelText.color = model == Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth ? _levelColor[0] : _levelColor[1];
            for (int i = 0; i < cfg._items.Length; i++)
            {
                if (_items.Count <= i)
                {
                    var obj = GameObject.Instantiate(_item, _item.transform.parent);
                    _items.Add(obj);
                }
                _items[i].gameObject.SetActive(true);
                Image image = _items[i].uiImage("icon");
                var text = _items[i].uiText("num");
                image.sprite = cfg._items[i].GetIcon();
                // The amount is shown as "x" followed by Ex.toKMBStr of the item's num.
                text.textSet("x" + Ex.toKMBStr(cfg._items[i].num));
            }
            // Reached means firstValue is at or above maxValue. With no entry, the name, ID and
            // reached label stay hidden.
            if (data != null && data.firstValue >= data.maxValue)
            {
                var val = CommonCode.JsonRW.loadStr<Game_ActivityAllServerRacing.AllServerRacingInfo>(data.killInfo);
                _playerNameText.textSet(val.playerName);
                var userID = data.userId;
                // Uses the same ID format as the track markers. An ASCII lowercase first letter is
                // raised by subtracting 32, 'y' or 'Y' becomes 'S', and then the server's last
                // character and the user ID follow.
                char serverPreFix = (char)(data.serverName[0] - 32);
                if(serverPreFix == 'y')
                {
                    serverPreFix = 'S';
                }
                else if(serverPreFix == 'Y')
                {
                    serverPreFix = 'S';
                }
                _userIdText.textSet(string.Format("ID:{0}{1}{2}", serverPreFix, data.serverName[data.serverName.Length - 1], userID),CommonCode.LangPack.rFontS);

                _reachedText.gameObject.SetActive(true);
                _playerNameText.gameObject.SetActive(true);
                _userIdText.gameObject.SetActive(true);
                _playerNameText.color = model == Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth ? _playerNameColor[0] : _playerNameColor[1];
                _userIdText.color = model == Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth ? _userIdColor[0] : _userIdColor[1];
                    _userIdText.MyBestFit();
                // If userId does not parse, id stays 0 and cannot match the role id check below
                // unless that id is also 0.
                int id = 0;
                int.TryParse(data.userId, out id);
                bool isCantAward = false;
                // Only the owning role can claim, and only while the server entry is unclaimed and
                // firstValue equals maxValue exactly. The button also needs GetAwardStatus for
                // this tag to be false locally.
                if (data != null && !data.isAward && data.firstValue == data.maxValue && id == Game_SaveLoad.rwRoleId_real)
                {
                    isCantAward = true;
                }
                _awardBtn.SetActive(isCantAward && !Vals_GameActivity.Inst.rAllServerRacing.GetAwardStatus(cfg._tag));

            }
            else
            {
                _reachedText.gameObject.SetActive(false);
                _playerNameText.gameObject.SetActive(false);
                _userIdText.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// The button is only reachable after Show's reached branch, so _data is non-null here.
        /// </summary>
        public void ui_btnAward()
        {
            // Returns early while Ex.isLocked reports this key as locked.
            if (Ex.isLocked("AllServerRacing_btnAward"))
                return;
            // Hidden at once so it cannot be pressed again mid-request. Every failure path below
            // turns it back on.
            _awardBtn.gameObject.SetActive(false);
            if (_data.isAward)
            {
                Ex.showTip("tip_allServerRacingCantAward".local(), Color.red, false);
                return;
            }
            Game_GlbFunc.screenLock("ui_loading".local(), true, eScreenLock.msgBlink);
            List<string> _tagList = new List<string>();
            _tagList.Add(_cfg._tag);
            // Re-reads this tag's entry from the server before claiming, so a claim recorded since
            // Show is caught here.
            DataNet.FirstKillDao.getNewFirstKill(_tagList, Vals_GameActivity.Inst.rAllServerRacing._code, (code, list) =>
            {
                // Codes 0 and 2101 are both handled as a successful lookup. Any other code falls
                // through to the retry box at the end.
                if (code == 0 || code == 2101)
                {
                    if (list != null && list.total > 0)
                    {
                        if (list.rows[0].isAward == true)
                        {
                            Game_GlbFunc.screenLock("".local(), false, eScreenLock.msgBlink);
                            Ex.showTip("tip_allServerRacingCantAward".local(), Color.red, false);
                            return;
                        }
                    }
                    Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "全服竞速活动", _cfg._tag + "调起保存领奖状态");
                    // Items are added and the tag is marked locally only inside the success
                    // callback. A failed save therefore grants nothing, and its retry box runs
                    // ui_btnAward again from the start.
                    Vals_GameActivity.Inst.rAllServerRacing.SaveAwardToServer(_cfg._tag, () =>
                    {
                        Game_GlbFunc.screenLock("".local(), false, eScreenLock.msgBlink);
                        for (int i = 0; i < _cfg._items.Length; i++)
                        {
                            Game_CompositeItem.AddItem(_cfg._items[i]);
                        }
                        Vals_GameActivity.Inst.rAllServerRacing.SetAwardStatus(_cfg._tag);
                        Vals_GameActivity.Inst.rAllServerRacing.ResetLastTime();
                        // Refreshes the parent activity through _root after the local award state
                        // has changed.
                        _root.GetInfo();
                        Ex.showTip("ui_IssueToBackpack".local(), Color.green, false);
                        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "全服竞速活动", _cfg._tag + "完成发奖");
                    }, () =>
                    {
                        Game_GlbFunc.screenLock("".local(), false, eScreenLock.msgBlink);
                        _awardBtn.gameObject.SetActive(true);
                        Game_ExFunc.popMsgBox("error", "tip_net_failed", "retry", false, ui_btnAward, () => { Game_GlbFunc.screenLock("".local(), false, eScreenLock.msgBlink); });
                    });
                    return;
                }  
                Game_GlbFunc.screenLock("".local(), false, eScreenLock.msgBlink);
                _awardBtn.gameObject.SetActive(true);
                Game_ExFunc.popMsgBox("error", "tip_net_failed", "retry", false, ui_btnAward);
            });
        }
    }
}
