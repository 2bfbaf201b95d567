/*
 * Level-info panel that lists a level's monsters and its rule text, and pops up one monster's
 * properties. Show hands the list to SALvInfoMonRoot, which builds one SALvInfoMonItem row per
 * entry. Pressing a row's info button calls ShowMonType through the static instance, and releasing
 * it calls HideMonType. Opening sets the time scale near zero and ui_destroy restores it. The
 * panel registers with Game_SaveLoad on init so it can be torn down through ui_destroy, and
 * ui_close removes that entry.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SeasonActivity
{
    [Season2.Path("ui/SALvInfoCanvas",true,true)]
    public class SALvInfoCanvas : Season2.AComCanvas<SALvInfoCanvas>
    {
        [SerializeField] private Text _textRuleMsg;
        [SerializeField] private SALvInfoMonRoot _monRoot;
        [SerializeField] private CustomUiState _uiState;
        [SerializeField] private Ui_MonType _monType;

        private List<SALvInfoMonData> _roles;

        protected override void onInit()
        {
            base.onInit();
            Game_SaveLoad.addUIItem(gameObject, ui_destroy);
        }
        
        public override void ui_close()
        {
            base.ui_close();
            Game_SaveLoad.removeUIItem(gameObject);
        }

        public void Show(List<SALvInfoMonData> roles,string ruleMsg)
        {
            // A null or empty list returns before anything is set or activated, so the panel stays
            // as it was.
            if (roles==null || roles.Count <= 0)
            {
                return;
            }

            _roles = roles;
            
            Ex.textSetLocal(_textRuleMsg,ruleMsg,LangPack.rFontS);
            _textRuleMsg.MyBestFit();
            InitMonInfo();
            // Each Show starts on the monster list, whatever view was open before.
            ShowMonInfo();
            gameObject.SetActive(true);
            Game_ExFunc.timeScaleSet(0.00001f);
        }

        private void InitMonInfo()
        {
            _monRoot.InitMonInfo(_roles);
        }

        public void ShowMonInfo()
        {
            _uiState.Change("showMon");
        }

        public void ShowRuleInfo()
        {
            _uiState.Change("showRule");
        }
        
        /// <summary>
        /// 显示怪物属性详情
        /// </summary>
        /// <param name="roleData">属性</param>
        /// <param name="name">名字</param>
        /// <param name="endP">显示位置</param>
        /// <param name="posId">显示信息朝向</param>
        public void ShowMonType(Game_Role_Property[] roleData,string name,Vector3 endP,int posId)
        {
            // Sets the popup's data and position before making it visible.
            _monType.SetPropertiesShow(roleData,name,endP,posId);
            _monType.Show();
        }
        
        /// <summary>
        /// 隐藏怪物详情
        /// </summary>
        public void HideMonType()
        {
            _monType.Hide();
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            Game_ExFunc.timeScaleSet(1f);
        }
    }

    /// <summary>
    /// One monster row; name and desc are language keys that SALvInfoMonItem passes through
    /// Ex.local.
    /// </summary>
    public class SALvInfoMonData
    {
        public Game_Role_Property[] roleData;
        public string name;
        public string desc;
    }
}
