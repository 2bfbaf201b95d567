/*
 * Draws one boss row of the all-server racing activity and handles claiming its first-kill reward.
 * Show picks the killed or not-killed look from the server record and the icon entry with the
 * matching tag, fills in the killer's details, and decides whether this player may claim.
 * ui_btnAward checks the claim state with the server again, saves the claim, and only after the
 * server confirms grants the items locally and refreshes the parent panel. On a network failure
 * the button is shown again and a retry dialog calls ui_btnAward once more.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    public class Ui_BossFireshPanel_item : MonoBehaviour
    {
        [SerializeField]
        private Ui_AllServerRacingActivity _root;
        
        [SerializeField]
        private RectTransform _tap;
        
        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Text _nameText;

        [SerializeField]
        private Image _kill;
        
        [SerializeField]
        private GameObject _awardItem;

        [SerializeField]
        private Text _notKillText;

        [SerializeField]
        private Text _killPlayerNameText;
        [SerializeField]
        private Text _killPlayerIDText;

        [SerializeField]
        private GameObject _awardBtn;
        
        [SerializeField]
        private Image _awardBg;
        
        [SerializeField]
        private Color[] _awardBgColor;

        [SerializeField] 
        private BossFireshPanleIconInfo[] _iconInfo;
        
        private List<GameObject> _awardItemList = new List<GameObject>();
        
        private FirstKillEntity _data;
        
        private Game_ActivityAllServerRacing.AllServerRacingData _cfg;

        void Start()
        {
            _awardItem.gameObject.SetActive(false);
        }
    
        public void Show(FirstKillEntity data, Game_ActivityAllServerRacing.AllServerRacingData cfg)
        {
            _data = data;
            _cfg = cfg;
            // A boss counts as killed only when a record exists and its firstValue has reached
            // maxValue; a missing record means not killed.
            var isKill = data != null && data.firstValue == data.maxValue;
            var iconInfo = _iconInfo.find(val => val._tag == cfg._tag);

            if (iconInfo == null)
            {
                Debug.LogError("配置异常！");
                gameObject.SetActive(false);
                return;
            }
            
            _icon.sprite = isKill ? iconInfo._killIcon : iconInfo._notKillIcon;
            // Each Show tilts the tag and the name by a random angle between -4 and 4 degrees, so
            // the tilt changes on every refresh.
            var angle = Random.Range(-4f, 4f);
            _tap.localEulerAngles = new Vector3(0, 0, angle);
            var angleName = Random.Range(-4f, 4f);
            _nameText.transform.localEulerAngles = new Vector3(0, 0, angleName);
            Ex.textSetLocal(_nameText, iconInfo._bossName);
            _kill.gameObject.SetActive(isKill);
            _notKillText.gameObject.SetActive(!isKill);
            _killPlayerNameText.gameObject.SetActive(isKill);
            _killPlayerIDText.gameObject.SetActive(isKill);
            // Defaults that are set before the kill branch; the award button starts hidden and
            // only the kill branch can show it.
            _awardBg.color = _awardBgColor[0];
            _awardBtn.gameObject.SetActive(false);
            if (isKill)
            {
                var serverId = data.serverName;
                // Subtracting 32 turns an ASCII lowercase letter into its uppercase form, for
                // example 's' (115) becomes 'S' (83). The ID is that letter, the last character of
                // the server name, and the user id.
                var headName = (char)(serverId[0] - 32);
                if (headName == 'y' || headName == 'Y')
                {
                    headName = 'S';
                }
                Ex.textSet(_killPlayerIDText, $"ID:{headName}{serverId[serverId.Length-1]}{data.userId}",LangPack.rFontS);
                var info = CommonCode.JsonRW.loadStr<Game_ActivityAllServerRacing.AllServerRacingInfo>(data.killInfo);
                Ex.textSet(_killPlayerNameText, info.playerName);

                int userId = 0;
                // A user id that does not parse leaves userId at 0.
                int.TryParse(data.userId, out userId);
                bool hasAward = false;
                // A claim is offered only when the server has not marked the reward as claimed and
                // the killer is the local role. The local award status must also still be unset.
                if (isKill && data.isAward == false && userId == Game_SaveLoad.rwRoleId_real)
                {
                    hasAward = true;
                }

                // Inside this branch isKill is true, so killed rows always use colour [1];
                // _awardBgColor therefore needs at least two entries.
                _awardBg.color = isKill ? _awardBgColor[1] : _awardBgColor[0];
                _awardBtn.SetActive(hasAward && !Vals_GameActivity.Inst.rAllServerRacing.GetAwardStatus(cfg._tag));
            }
            InitAwardItem(cfg);
        }

        /// <summary>
        /// Reuses pooled reward cells and clones new ones as needed; each cell needs children named
        /// "icon" and "num", and the count is shown as "x" plus the shortened number.
        /// </summary>
        public void InitAwardItem(Game_ActivityAllServerRacing.AllServerRacingData cfg)
        {
            foreach (var item in _awardItemList)
            {
                item.gameObject.SetActive(false);
            }

            for (int i = 0; i < cfg._items.Length; i++)
            {
                if (_awardItemList.Count <= i)
                {
                    var info = Instantiate(_awardItem, _awardItem.transform.parent);
                    _awardItemList.Add(info);
                }

                var icon = Ex.uiImage(_awardItemList[i], "icon");
                var num = Ex.uiText(_awardItemList[i], "num");
                icon.sprite = cfg._items[i].GetIcon();
                Ex.textSet(num, "x" + Ex.toKMBStr(cfg._items[i].num));
                _awardItemList[i].gameObject.SetActive(true);
            }
        }

        public void ui_btnAward()
        {
            // Returns early while Ex.isLocked reports this key, and the button is hidden at once,
            // which guards against repeated taps during the request.
            if (Ex.isLocked("AllServerRacing_btnAward"))
                return;
            _awardBtn.gameObject.SetActive(false);
            // _data is non-null here because the button is only activated in Show inside the
            // killed branch.
            if (_data.isAward)
            {
                Ex.showTip(Ex.local("tip_allServerRacingCantAward"), Color.red);
                return;
            }

            Game_GlbFunc.screenLock(CommonCode.Ex.local("ui_loading"));
            var tagList = new List<string>();
            tagList.Add(_cfg._tag);
            // The claim state is fetched again from the server, because the local record may be
            // stale.
            FirstKillDao.getNewFirstKill(tagList, Vals_GameActivity.Inst.rAllServerRacing._code,
                (code, list) =>
                {
                    // Codes 0 and 2101 both continue to the claim; any other code takes the retry
                    // path below.
                    if (code == 0 || code == 2101)
                    {
                        if (list != null && list.total > 0 && list.rows[0].isAward)
                        {
                            Game_GlbFunc.screenLock(CommonCode.Ex.local(""), false);
                            Ex.showTip(Ex.local("tip_allServerRacingCantAward"), Color.red);
                            return;
                        }
                        
                        Ex_DataNetOp.SendGameLog(LogTag.Action, "全服竞速活动",$"{_cfg._tag}调起保存领奖状态");
                        // Items are granted only inside the success callback, after the server has
                        // stored the claim. The local status is then set and the parent panel
                        // reloads its data.
                        Vals_GameActivity.Inst.rAllServerRacing.SaveAwardToServer(_cfg._tag, () =>
                        {
                            Game_GlbFunc.screenLock(CommonCode.Ex.local(""), false);
                            for (int i = 0; i < _cfg._items.Length; i++)
                            {
                                Game_CompositeItem.AddItem(_cfg._items[i]);
                            }
                            Vals_GameActivity.Inst.rAllServerRacing.SetAwardStatus(_cfg._tag);
                            Vals_GameActivity.Inst.rAllServerRacing.ResetLastTime();
                            _root.GetInfo();
                            Ex.showTip(Ex.local("ui_IssueToBackpack"), Color.green);
                            Ex_DataNetOp.SendGameLog(LogTag.Action, "全服竞速活动",$"{_cfg._tag}完成发奖");
                        }, () =>
                        {
                            Game_GlbFunc.screenLock(CommonCode.Ex.local(""), false);
                            _awardBtn.gameObject.SetActive(true);
                            Game_ExFunc.popMsgBox("error", "tip_net_failed", "retry", false, () =>
                            {
                                ui_btnAward();
                            }, () =>
                            {
                                Game_GlbFunc.screenLock(CommonCode.Ex.local(""), false);
                            });
                        });
                    }
                    else
                    {
                        Game_GlbFunc.screenLock(CommonCode.Ex.local(""), false);
                        _awardBtn.gameObject.SetActive(true);
                        Game_ExFunc.popMsgBox("error", "tip_net_failed", "retry", false, () =>
                        {
                            ui_btnAward();
                        }, () =>
                        {
                            Game_GlbFunc.screenLock(CommonCode.Ex.local(""), false);
                        });
                    }
                });
        }
        
        /// <summary>
        /// Inspector-set entry that maps a boss tag to its display name and to its killed and
        /// not-killed icons; Show hides any row whose tag has no entry.
        /// </summary>
        [Serializable]
        public class BossFireshPanleIconInfo
        {
            public string _tag;
            public Sprite _notKillIcon;
            public Sprite _killIcon;
            public string _bossName;
        }
    }
}
