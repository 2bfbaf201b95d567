/*
 * Fills one department info panel from the department's design: name, required-properties
 * description, experience text and bar, level-based effect text and header colours. Show stores
 * the translated name and the design, then OnMoneyChange builds the name text. The name gets a
 * no-money line when the design is not an ATimeDeptDesign and money is 0 or less. It gets a
 * not-active line when the department has no members or level 0. Update polls the money each frame
 * and redraws the name only when the whole-number amount changes.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using Shimmer;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
    public class ComDeptInfoPanel : MonoBehaviour
    {
        public Image topBg;
        public Text deptNameTxt;
        public Text desTxt;
        public Text expTxt;
        public DeptLvExpBar expBar;
        public Text effectDesTxt;
        public Text LvText;
        
        
        public Image[] _infoTitle;

        private string _deptNameStr;
        private ADeptDesign _deptDesign;

        private bool _isActive;
        
        public void Show(int groupIndex, int deptIndex, bool isActive)
        {
            UnityEngine.UI.MyText myText = this.deptNameTxt.GetComponent<UnityEngine.UI.MyText>();
            // Fitting the name to its rect is turned on only for the three Chinese language
            // settings.
            if (CommonCode.LangPack.rwLang == SystemLanguage.Chinese.ToString() || CommonCode.LangPack.rwLang == SystemLanguage.ChineseSimplified.ToString() ||
                CommonCode.LangPack.rwLang == SystemLanguage.ChineseTraditional.ToString())
            {
                myText.fitByRect = true;
            }
            else
            {
                myText.fitByRect = false;
            }
            
            gameObject.SetActive(true);
            DeptEntity deptData = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            
            _deptNameStr = Season2Util.GetDeptNameLangeuage(deptData.deptName);
            
            ADeptDesign cfg = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptData.deptName);
            _deptDesign = cfg;
            
            CommonCode.Ex.textSet(desTxt, cfg.GetRequiredPropertiesDesNew(cfg.GetPanelTopBgColor()), CommonCode.LangPack.rFontS);

            topBg.color = cfg.GetPanelTopBgColor();
            // The title images take the design colour only on the active panel; on the inactive
            // panel they keep their current colour.
            if (isActive)
            {
                foreach (var image in _infoTitle)
                {
                    image.color = cfg.GetPanelTopBgColor();
                }
            }

            cfg.CalExpLv(deptData, out var lv, out var currExp, out _);
            // The level is truncated to int here, so a level of 2.6 uses the requirement of level
            // 2.
            var lvUpValue = cfg.GetLvUpValue((int) lv);

            if (expTxt != null)
            {
                expTxt.text = currExp + "/" + lvUpValue;
            }

            if (expBar != null)
            {
                expBar.deptDesign = cfg;
                expBar.Init(cfg.lvLength);
                expBar.ShowProgress(lv);
            }

            int leveInt = (int) lv;
            
            CommonCode.Ex.textSet(effectDesTxt, cfg.GetEffectDesNew(leveInt, cfg.GetPanelTopBgColor()), CommonCode.LangPack.rFontS);

            if (expTxt != null)
            {
                expTxt.gameObject.to(lv > 0);
            }

            if (expBar != null)
            {
                expBar.gameObject.to(lv > 0);
            }

            if (LvText != null)
            {
                LvText.gameObject.to(lv > 0);
            }

            // The flag is true when the department has no members or level 0, and it adds the
            // not-active line to the name.
            if (deptData.members.Count == 0 || lv == 0)
            {
                _isActive = true;
            }
            else
            {
                _isActive = false;
            }
         
            // Runs last because it overwrites topBg's colour, using the ban colour when money has
            // run out.
            OnMoneyChange();
        }
        
        private int _nowMoney;

        protected virtual void OnEnable()
        {
            // Taking a snapshot of the money here keeps Update from redrawing on the first frame
            // after enabling.
            this._nowMoney = (int) Season2Data.Data.money;
            OnMoneyChange();
        }

        protected virtual void OnDisable()
        {
        }

        void OnMoneyChange()
        {
            // Nothing is drawn before the first Show has set a design.
            if (_deptDesign == null)
            {
                return;
            }

            string deptNameStr = "";
            if (!(_deptDesign is ATimeDeptDesign) && (int) Season2Data.Data.money <= 0)
            {
                string bec = "s2_ui_noMoney".local();
                deptNameStr = $"{this._deptNameStr}\n<size=30>{bec}</size>";
                topBg.color = SingletonConfig<Season2Config>.instance.deptColorSet.banInfoPanelTopBgColor;
            }
            else
            {
                deptNameStr = this._deptNameStr;
                topBg.color = _deptDesign.GetPanelTopBgColor();
            }

            if (_isActive)
            {
                deptNameStr = deptNameStr + "\n" + CommonCode.Ex.rich("s2_ui_deptNoActive".local(), 30);
            }

            CommonCode.Ex.textSet(deptNameTxt, deptNameStr, null);
        }

        public void BtnHelp()
        {
            // Passes the title and message keys with the design colour; it needs a prior Show,
            // since _deptDesign is read directly.
            Shimmer.Singleton<Shimmer.UIManager>.I.Open<Ui_MsgView>(new object[]
            {
                "s2_ui_propDesView_title", "s2_ui_propDesView_msg", _deptDesign.GetPanelTopBgColor()
            });
        }

        protected virtual void Update()
        {
            if (this._nowMoney != (int) Season2Data.Data.money)
            {
                this._nowMoney = (int) Season2Data.Data.money;
                OnMoneyChange();
            }
        }
    }
}
