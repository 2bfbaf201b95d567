/*
 * Shows the all-server racing activity, where the player switches between modes to see first-kill
 * records. On enable it locks the screen, hides the panels and shows the activity time, then
 * fetches the records. GetInfo groups the records by mode by matching each record's tagId to the
 * config entries' _tag, then calls ShowBtn. ShowBtn builds one button per mode config and selects
 * _curModel through ui_btnModeBtn, which opens the boss or progress panel and releases the screen
 * lock. If the fetch fails, a message box offers a retry or unlocks the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CommonCode;
using DataNet;

namespace JalmeDex
{
    /// <summary>
    /// 全服竞速活动
    /// </summary>
    public class Ui_AllServerRacingActivity : MonoBehaviour
    {
        [SerializeField]
        private Ui_BossFireshPanel _bossPanel;  // boss刷新进度
        [SerializeField]
        private Ui_AllServerRacing_ProgressPanle _progressPanle;    // 进度排行榜
        [SerializeField]
        private GameObject _rulesView;   // 文本说明
        [SerializeField]
        private UnityEngine.UI.Button _modelBtn;    // 克隆按钮
        [SerializeField]
        private GameObject _curSelBtn;  // 当前选中按钮
        [SerializeField]
        private GameObject _btns;   // 全部按钮
        [SerializeField]
        private UnityEngine.UI.Text _timeText;  // 活动时间显示

        /// <summary>
        /// Records per mode; a mode gets a key only when at least one record matched one of its
        /// config entries.
        /// </summary>
        private Dictionary<Game_ActivityAllServerRacing.eAllServerRacingModel, List<FirstKillEntity>> _info = new Dictionary<Game_ActivityAllServerRacing.eAllServerRacingModel, List<FirstKillEntity>>();  // 数据

        /// <summary>
        /// Cloned buttons, kept in the same order as the _cfg array; ui_btnModeBtn relies on this
        /// to find the button for a mode.
        /// </summary>
        private List<UnityEngine.UI.Button> _btnList = new List<UnityEngine.UI.Button>();   // 按钮队列

        /// <summary>
        /// The enum's default value on first show; it is kept between enables, so reopening
        /// restores the last mode.
        /// </summary>
        private Game_ActivityAllServerRacing.eAllServerRacingModel _curModel;   // 当前模式

        private void Start()
        {
            // The template stays hidden; only its clones are shown.
            _modelBtn.gameObject.SetActive(false);
        }

        private void OnEnable()
        {

            // The lock is released in ui_btnModeBtn, or through the failure box's second action.
            Game_GlbFunc.screenLock(Ex.local("ui_loading"), true, eScreenLock.msgBlink);
            InitUi();
            GetInfo();
        }

        /// <summary>
        /// 初始化Ui
        /// </summary>
        public void InitUi()
        {
            var cfg = Vals_GameActivity.Inst.rAllServerRacing;
            _bossPanel.gameObject.SetActive(false);
            _progressPanle.gameObject.SetActive(false);
            _btns.gameObject.SetActive(false);
            _curSelBtn.gameObject.SetActive(false);
            Ex.textSet(_timeText, cfg.GetStrActivityTime());
        }

        /// <summary>
        /// 显示按钮
        /// </summary>
        public void ShowBtn()
        {
            _btns.gameObject.SetActive(true);
            var actCfgs = Vals_GameActivity.Inst.rAllServerRacing._cfg;
            // Set when this call cloned new buttons; with no new clones the mode is selected at
            // once.
            bool buBoll = false;
            // 按钮显示
            for (int i = 0; i < actCfgs.Length; i++)
            {
                if (_btnList.Count <= i)
                {
                    var btns = GameObject.Instantiate(_modelBtn, _modelBtn.transform.parent);
                    _btnList.Add(btns);
                    buBoll = true;
                }
                var model = actCfgs[i].rModel;
                _btnList[i].gameObject.SetActive(true);
                Ex.textSetLocal(Ex.uiText(_btnList[i], "title"), "ui_" + model.ToString());
                // 绑定按钮事件
                _btnList[i].onClick.RemoveAllListeners();
                _btnList[i].onClick.AddListener(delegate () { ui_btnModeBtn(model); });
            }

            if (!buBoll)
                ui_btnModeBtn(_curModel);
            else
            {
                // 这个地方等显示按钮列表显示出来之后再刷新UI，否则会和_curSelBtn重叠，故加0.2秒延迟
                Ex.delayCallAbs(0.2f, delegate ()
                {
                    ui_btnModeBtn(_curModel);
                });
            }
        }

        // 获取数据
        public void GetInfo()
        {
            var allServerCfg = Vals_GameActivity.Inst.rAllServerRacing;
            Vals_GameActivity.Inst.rAllServerRacing.GetAllServerData(
                 (List<FirstKillEntity> list) =>
                 {
                     var cfg = allServerCfg._cfg;
                     // A null or empty list skips grouping, but the buttons are still shown.
                     if (list != null && list.Count > 0)
                     {
                         for (int i = 0; i < cfg.Length; i++)
                         {
                             for (int j = 0; j < cfg[i]._data.Length; j++)
                             {
                                 var data = cfg[i]._data[j];
                                 // Takes the first record whose tagId equals this config entry's
                                 // tag.
                                 FirstKillEntity entity = list.Find((val) =>
                                 {
                                     return val.tagId == data._tag;
                                 });
                                 if (entity != null)
                                 {
                                     if (!_info.ContainsKey(cfg[i].rModel))
                                         _info.Add(cfg[i].rModel, new List<FirstKillEntity>());
                                     if (!_info[cfg[i].rModel].Contains(entity))
                                         _info[cfg[i].rModel].Add(entity);
                                 }
                             }
                         }
                     }
                     ShowBtn();
                 },
                 (int code) =>
                 {
                     // Retry calls GetInfo again and keeps the screen locked; the other action
                     // only unlocks the screen.
                     Game_ExFunc.popMsgBox("error", "tip_net_failed", "retry", false,
                    delegate ()
                    {
                        GetInfo();
                    },
                    delegate ()
                    {
                        Game_GlbFunc.screenLock(Ex.local(""), false, eScreenLock.msgBlink);
                    });
                 }, false);
        }

        // 按钮打开回调函数
        public void ui_btnModeBtn(Game_ActivityAllServerRacing.eAllServerRacingModel model)
        {
            _curModel = model;
            // The mode's position in _cfg is used as the button index, and the selection marker
            // moves onto that button.
            var index = Ex.findIndex(Vals_GameActivity.Inst.rAllServerRacing._cfg, (val) => { return val.rModel == model; });
            var data = _btnList[index];
            _curSelBtn.transform.position = data.transform.position;
            Ex.textSetLocal(Ex.uiText(_curSelBtn, "title"), "ui_" + model.ToString());
            _curSelBtn.gameObject.SetActive(true);

            // Null when no records matched this mode, and the panels receive that null.
            var fkEntity = _info.ContainsKey(model) ? _info[model].ToArray() : null;

            // BossFirst opens the boss panel, DungeonsStar and MineDepth open the progress panel,
            // and any other mode leaves both panels as they were.
            if (model == Game_ActivityAllServerRacing.eAllServerRacingModel.BossFirst)
            {
                _progressPanle.gameObject.SetActive(false);
                _bossPanel.gameObject.SetActive(true);
                _bossPanel.Init(fkEntity);
            }
            else if (model == Game_ActivityAllServerRacing.eAllServerRacingModel.DungeonsStar || model == Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth)
            {
                _curModel = model;
                _progressPanle.gameObject.SetActive(true);
                _bossPanel.gameObject.SetActive(false);                
                _progressPanle.Show(model, fkEntity);
            }
            // Releases the lock taken in OnEnable, now that a mode is displayed.
            Game_GlbFunc.screenLock(Ex.local(""), false, eScreenLock.msgBlink);
        }


        // 规则说明开关
        public void OpenRulesView(bool isOpen)
        {
            _rulesView.gameObject.SetActive(isOpen);
        }

    }
}
