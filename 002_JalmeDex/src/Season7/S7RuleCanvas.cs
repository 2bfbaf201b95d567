/*
 * Rules canvas with a rules tab and a rewards tab. Start hides the row template, gives the tabs
 * indices 0 and 1 and routes both clicks to OnSelectTab; the public Show always opens on the rules
 * tab. The private Show overload sets the localized title and replaces every row with one clone of
 * rulePre per localization key from S7Config's ruleKeys or rewardKeys.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace Season7
{
    /// <summary>
    /// 规则界面
    /// </summary>
    [Season2.Path("Canvas_S7/S7RuleCanvas", true, true)]
    public class S7RuleCanvas : AS7ComCanvas<S7RuleCanvas>
    {
        public Text titleTxt;
        public S7RuleCanvasItem rulePre;
        public S7UITabBtt ruleTab;
        public S7UITabBtt rewardTab;
        private List<S7RuleCanvasItem> _nowList = new List<S7RuleCanvasItem>();
        protected override void Start()
        {
            base.Start();
            rulePre.gameObject.SetActive(false);
            ruleTab.index = 0;
            rewardTab.index = 1;
            ruleTab.onClickEvent = OnSelectTab;
            rewardTab.onClickEvent = OnSelectTab;
        }

        private void OnSelectTab(S7UITabBtt tab)
        {
            // Index 0 selects rules; any other index selects rewards.
            if (tab.index == 0)
            {
                ruleTab.Select(true);
                rewardTab.Select(false);
                ShowRulePanel();
            }
            else
            {
                ruleTab.Select(false);
                rewardTab.Select(true);
                ShowRewardPanel();
            }
        }

        public override void Show()
        {
            base.Show();
            ShowRulePanel();
            ruleTab.Select(true);
            rewardTab.Select(false);
        }

        private void Show(string titleKey, List<string> desList)
        {
            titleTxt.text = CommonCode.Ex.local(titleKey);
            // Old rows are destroyed before new ones are built, so switching tabs never stacks
            // lists.
            foreach (var item in _nowList)
            {
                Object.Destroy(item.gameObject);
            }
            _nowList.Clear();

            for (int i = 0; i < desList.Count; i++)
            {
                var item = Object.Instantiate(this.rulePre, this.rulePre.transform.parent);
                item.Show(CommonCode.Ex.local(desList[i]));
                item.gameObject.SetActive(true);
                _nowList.Add(item);

            }
        }

        private void ShowRulePanel()
        {
            Show("s7_rule_title", SingletonConfig<S7Config>.instance.ruleKeys);
        }

        private void ShowRewardPanel()
        {
            Show("s7_reward_title", SingletonConfig<S7Config>.instance.rewardKeys);
        }


    }
}
