/*
 * Shows a modal box listing the rewards set up for one season honor level and, on confirmation,
 * claims them against the server account. Show pauses time, builds the reward tiles and makes the
 * box visible. The OK button starts GetReward, which checks the login, fetches the account info
 * and passes it to CheckReward. CheckReward validates the claim, marks the badge as taken, grants
 * heads and uploads. It then grants items and hands off to StartSyncSave, which retries saving
 * until a save succeeds and then closes the box. Every path that destroys the box sets the time
 * scale back to 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_HonorRewardBox : Ui_Generic
    {
        /// <summary>
        /// Prefabs cloned under _rootItem, one for each reward kind: gem, season coin, skin voucher
        /// and head.
        /// </summary>
        public GameObject mProtoGem;
        public GameObject mSeasonCoin;
        public GameObject mVoucherskin;
        public GameObject mHead_s4;

        [SerializeField] private GameObject _rootItem;
        [SerializeField] private GameObject _btnCancel;
        [SerializeField] private GameObject _btn2;
        /// <summary>
        /// Callbacks stored by Show; each close path invokes one of them: success runs _onOK,
        /// cancel runs _onCancel and the second button runs _onChange.
        /// </summary>
        private Action _onChange;
        private Action _onOK;
        private Action _onCancel;
        /// <summary>
        /// Season whose badge data CheckReward reads and writes; Show sets it.
        /// </summary>
        private int mSeasonID;
        private int mReawrdLevel;
        
        /// <summary>
        /// Reward name that selects the skin voucher prefab in Show and the skin reward key grant
        /// in CheckReward.
        /// </summary>
        private const string _voucherSkinprefabName = "voucher_skin_normal";
        private void OnDestroy()
        {

        }
        public void Show(int _seasonnumber,int _reawrdLevel, Action onOk = null, Action onCancel = null , Action onChange = null)
        {
            // Pauses the game while the box is open.
            Game_ExFunc.timeScaleSet(0.0f);
            this._onOK = onOk;
            this._onCancel = onCancel;
            this._onChange = onChange;
            mSeasonID = _seasonnumber;
            // Picks the entry in the season's award data whose level matches the requested level.
            Vals_HonorAward.honorAwardDataCfg _Data = Vals_HonorAward.Inst.GetData(mSeasonID)._data.find(result => result._level == _reawrdLevel);
            if (_Data == null)
            {
                // With no matching entry the box closes through the cancel path, so onCancel runs
                // and the time scale is restored.
                CommonCode.Ex.logError($"S{_seasonnumber}奖章奖励配置为空{_reawrdLevel}");
                ui_btnCancel();
                return;
            }
            // Builds one tile per reward; an item whose name matches none of the three known names
            // gets no tile, and other reward types are skipped.
            for (int i = 0; i < _Data._reward.Length; ++i)
            {
                Vals_HonorAward.honorAwardSingle _RewardData = _Data._reward[i];
                if(_RewardData._rewardType == "head")
                {
                    GameObject _obj = Instantiate(mHead_s4, _rootItem.transform);
                    SetGridInfo(_obj,0);
                    continue;
                }
                else if(_RewardData._rewardType == "item")
                {
                    if (_RewardData._rewardname == "gem")
                    {
                        GameObject _obj = Instantiate(mProtoGem, _rootItem.transform);
                        SetGridInfo(_obj, (int)_RewardData._rewardnumber);
                    }
                    else if (_RewardData._rewardname == _voucherSkinprefabName)
                    {
                        GameObject _obj = Instantiate(mVoucherskin, _rootItem.transform);
                        SetGridInfo(_obj, (int)_RewardData._rewardnumber);
                    }
                    else if (_RewardData._rewardname == "seasonCoin")
                    {
                        GameObject _obj = Instantiate(mSeasonCoin, _rootItem.transform);
                        SetGridInfo(_obj, (int)_RewardData._rewardnumber);
                    }
                    continue;
                }
     
            }
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Writes "x" plus the count into a child named number, so 50 gives x50; a tile without
        /// that Text is left as it is.
        /// </summary>
        void SetGridInfo(GameObject _obj, int _numer)
        {
            var _text = _obj.transform.getChildComp<Text>("number");
            if(_text != null)
            {
                _text.text = "x" + _numer.ToString();
            }
        }
        /// <summary>
        /// Shared failure handler: removes the screen lock set by GetReward, logs the internal
        /// message and shows the localized tip in red.
        /// </summary>
        void getFaild(string _error,string _tips)
        {
            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
            CommonCode.Ex.logError(_error);
            Ex.showTip(CommonCode.Ex.local(_tips), Color.red, false, true, Color.black);
        }    
        /// <summary>
        /// Validates the claim against the fetched account data, so the level granted comes from
        /// the server badge record, not from the level Show displayed.
        /// </summary>
        void CheckReward(Hashtable _data)
        {
            SeasonBadgeDatas _badgeData = Game_AccountSaveLoad.GetSansionBadgeDatas(_data, mSeasonID);
            if(_badgeData == null)
            {
                getFaild("奖励领取失败,获取不到数据", CommonCode.Ex.local("ui_honor_getawardfaild"));
                return;
            }
            else if(_badgeData._isTake != 0)
            {
                getFaild("奖励领取失败，奖励已经领取", CommonCode.Ex.local("ui_honor_awardgotandfaild"));
                return;
            }
            var _data1 = Vals_HonorAward.Inst.GetData(_badgeData._season);
            Vals_HonorAward.honorAwardDataCfg _dataCfg = _data1._data.find(result => result._level == _badgeData._getlevel);
            if (_dataCfg == null)
            {
                getFaild("奖励领取失败,数据出问题", CommonCode.Ex.local("ui_honor_getawardfaild"));
                return;
            }
            // Copies of the badge and head-portrait saves are taken before they change so that the
            // failure callback can restore them.
            var _badgeData1 = Game_AccountSaveLoad.GetSeasonBadgeLevel(mSeasonID);
            var _backBgData = _badgeData1.Copy();
            // Marks the reward as taken and adds head rewards before the upload, so both are part
            // of the data sent to the server.
            _badgeData1._isTake = 1;
            Game_AccountSaveLoad.SetSeasonBadgeLevel(mSeasonID, _badgeData1);
            HeadPortraitSave _headPortraitSaveData = Game_AccountSaveLoad.GetHeadPortraitSave();
            HeadPortraitSave _backheadData = _headPortraitSaveData.Copy();
            for (int i = 0; i < _dataCfg._reward.Length; i++)
            {
                Vals_HonorAward.honorAwardSingle _RewardData = _dataCfg._reward[i];
                if (_RewardData._rewardType == "head")
                {
                    _headPortraitSaveData.AddHead(_RewardData._rewardname);
                }
            }
            Game_AccountSaveLoad.SetHeadPortraitSave(_headPortraitSaveData);
            // Gem, skin-key and season-coin rewards are granted only in the success callback,
            // after the server accepted the claim, so a failed upload never grants them.
            Game_AccountSaveLoad.saveToServer(() => {
                for (int i = 0; i < _dataCfg._reward.Length; i++)
                {
                    Vals_HonorAward.honorAwardSingle _RewardData = _dataCfg._reward[i];
                    if (_RewardData._rewardType == "item")
                    {
                        if (_RewardData._rewardname == "gem")
                        {
                            Game_SaveLoad.rwGem += (int)_RewardData._rewardnumber;
                        }
                        else if (_RewardData._rewardname == _voucherSkinprefabName)
                        {
                            Game_SaveLoad.AddSkinRewardKeys((int)_RewardData._rewardnumber, true);
                        }
                        else if (_RewardData._rewardname == "seasonCoin")
                        {
                            Game_SaveLoad.rwSeasonCoin += (int)_RewardData._rewardnumber;
                        }
                    }
                }
                StartCoroutine(StartSyncSave(_dataCfg));
            }, () => {
                // On upload failure the pre-claim badge and head data are restored and saved
                // locally, which leaves the reward claimable again.
                Game_AccountSaveLoad.SetSeasonBadgeLevel(mSeasonID, _backBgData);
                Game_AccountSaveLoad.SetHeadPortraitSave(_backheadData);
                Game_AccountSaveLoad.save();
                getFaild("奖励领取失败,上传数据失败.", CommonCode.Ex.local("ui_honor_getawardfaild"));
            });

        }
        /// <summary>
        /// Keeps saving until a save succeeds. _waitLock is 0 when a save must be started, 1 while
        /// a save is pending and 2 after success. A failure resets it to 0, so the next frame
        /// issues a new save.
        /// </summary>
        IEnumerator StartSyncSave(Vals_HonorAward.honorAwardDataCfg _dataCfg)
        {
            int _waitLock = 0;
            while (true)
            {
                if (_waitLock == 0)
                {
                    _waitLock = 1;

                    // On success this unlocks the screen, runs onOk, restores the time scale,
                    // destroys the box and sends an analytics event tagged with role, season and
                    // level.
                    Game_AccountSaveLoad.save(true, () => {
                        Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                        _onOK?.Invoke();
                        Game_ExFunc.timeScaleSet(1.0f);
                        this.gameObject.safeDestory();
                        Game_ExFunc.sendGa("game", "TaskReward", "HonorReward", Ex_DataNetOp.getServerName(), $"{Game_SaveLoad.rwRoleId}_s{mSeasonID}_lv:{_dataCfg._level}");
                        _waitLock = 2;
                    }, () => {
                        Debug.LogError("荣耀奖励上传存档失败，继续存档.");
                        _waitLock = 0;
                    });
                }
                if (_waitLock == 2)
                {
                    break;
                }
                yield return null;
            }
        }
        /// <summary>
        /// Runs when OK is pressed. The screen stays locked from here until a failure path or the
        /// final save success removes the lock.
        /// </summary>
        IEnumerator GetReward()
        {
            int _waitLock = 0;
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
            // _waitLock becomes 1 once the login check answers and 2 if it failed; any nonzero
            // result counts as failure and shows a no-network message.
            LoginNetDao.IsLogin(result =>{
                _waitLock = 1;
                if (result != 0)
                {
                    Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                    Game_ExFunc.popMsgBox("error", "ui_error_updateItem_noNet", "ok", true, null, null, 0, TextAnchor.UpperLeft, 1, null, false);
                    _waitLock = 2;
                }
            });
            while(_waitLock == 0)
            {
                yield return null;
            }
            if(_waitLock == 2)
            {
                yield break;
            }
            // Reset before the account request. After the request is issued the coroutine ends,
            // and the callback carries the claim forward.
            _waitLock = 0;

            UserNetDao.GetAccountInfo(( result, msg) => {
                if (result == 0)
                {
                    _waitLock = 1;
                    // The response is converted to a Hashtable because CheckReward reads the badge
                    // data in that form.
                    Hashtable _data = Game_AccountSaveLoad.DictionaryDataToHashtable(msg);
                    CheckReward(_data);
                }
                else
                {
                    Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                    Game_ExFunc.popMsgBox("error", "ui_error_updateItem_noNet", "ok", true, null, null, 0, TextAnchor.UpperLeft, 1, null, false);
                    _waitLock = 2;
                }
            });

        }
        public void ui_btnOK()
        {
            StartCoroutine(GetReward());
        }
        public void ui_btnCancel()
        {

            _onCancel?.Invoke();
            Game_ExFunc.timeScaleSet(1.0f);
            gameObject.safeDestory();
        }

        /// <summary>
        /// Second button: closes the box like cancel but runs the onChange callback instead.
        /// </summary>
        public void ui_btn2()
        {
            _onChange?.Invoke();
            Game_ExFunc.timeScaleSet(1.0f);
            gameObject.safeDestory();
        }
    }
}
