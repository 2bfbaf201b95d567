/*
 * Runs the per-floor pick of one affix out of three while gameplay is nearly paused. Show turns
 * the raycasters on, stores the floor and callback, slows the time scale to almost zero and fills
 * each UISCTAffixItem slot through RefreshAffixes. Picking a slot hides the panel, restores normal
 * time, spawns the get effect and reports the chosen affix index to the caller. The refresh button
 * charges gems for a new seed and redraws. If gems are short, it opens the shop tab instead and
 * restores this panel when the shop closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using SCompet;
using Season2;
using FENNERA;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SCTrial
{
    [Path("Canvas_SCTrial/SCTFloorAffixSelCanvas", true, true)]
    public class SCTFloorAffixSelCanvas : AComCanvas<SCTFloorAffixSelCanvas>
    {
        /// <summary>
        /// Slots filled in order from the list Select3Affixes returns; a slot's position here also
        /// picks the hide animation and the get-effect index.
        /// </summary>
        public List<UISCTAffixItem> uiAffixes = new List<UISCTAffixItem>();
        public Animator ani;
        private Action<int> _onFinish;
        /// <summary>
        /// Set once a pick starts, so further clicks on slots or on refresh are ignored while the
        /// hide animation plays.
        /// </summary>
        private bool _hiding;
        int _floor;
        public SCTrialChoiceGuide guide;//新手引导

        GraphicRaycaster[] listGR;
        public void Show(int floor, Action<int> onFinish)
        {
            // Raycasters are gathered once, including inactive children, and reused by later
            // calls.
            if (listGR == null || listGR.Length == 0)
                listGR = GetComponentsInChildren<GraphicRaycaster>(true);
            foreach (var cs in listGR)
            {
                if (cs)
                    cs.enabled = true;//开
            }

            _floor = floor;
            _hiding = false;
            _onFinish = onFinish;
            gameObject.SetActive(true);
            ani.Play("show");

            // A near-zero scale stops scaled-time gameplay behind the panel; OnAffixSelect sets it
            // back to 1, and the shop close path sets it to near zero again.
            Time.timeScale = 0.0001f;

            RefreshAffixes();

            guide.GuidEnter();
        }

        void RefreshAffixes()
        {
            List<int> affixList = SCTrialConfig.instance.affixSet.Select3Affixes(_floor);
            for (int i = 0; i < uiAffixes.Count; i++)
            {
                var item = uiAffixes[i];

                // A slot with no matching entry in the returned list falls back to affix index 0.
                int affixIndex = 0;
                if (i < affixList.Count)
                {
                    affixIndex = affixList[i];
                }
                // Plain assignment rather than +=, so repeated refreshes never stack duplicate
                // handlers.
                item.onSelectEvent = OnAffixSelect;
                item.Show(affixIndex, _floor);
            }
        }

        void OnAffixSelect(UISCTAffixItem affixItem)
        {
            if (_hiding)
            {
                return;
            }

            // The slot's position picks the animation, e.g. the first slot (index 0) plays
            // "hide1".
            Hide(this.uiAffixes.IndexOf(affixItem));

            Time.timeScale = 1;
            SCTrialGetAffixEffect.Create(uiAffixes.IndexOf(affixItem));
            _onFinish?.Invoke(affixItem.affixIndex);
            // Analytics event carrying the shown affix name and a server-name_role-id label.
            Game_ExFunc.sendGa("game", "SCTrial_SkillCard", affixItem.nameTxt.text, Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId);
        }

        void Hide(int index)
        {
            foreach (var cs in listGR)
            {
                if (cs)
                    cs.enabled = true;//开
            }

            _hiding = true;
            foreach (var item in uiAffixes)
            {
                item.OnHide();
            }

            ani.Play("hide"+(index+1));
            // The object is deactivated one second later, after the hide animation has had time to
            // run.
            this.delayCall(1f, () =>
            {
                gameObject.SetActive(false);
            });
        }

        public void UI_OnRefreshBttClick()
        {
            if (_hiding)
            {
                return;
            }

            int cost = SCTrialConfig.instance.affixSet.refreshCost;

            const string key = "scTrial_refreshAffixSure";
            string desc = CommonCode.Ex.local(key);
            desc = string.Format(desc, cost);
            Game_ExFunc.popMsgBox("scTrail_refreshAffixTitle", desc, "ok", false,
            delegate ()
            {
                if (cost <= Game_SaveLoad.rwGem)
                {
                    Game_SaveLoad.rwGem = Game_SaveLoad.rwGem - cost;
                    int oldSeed = SCData.Data.trialData.seed;
                    // The new seed is drawn and stored before RefreshAffixes asks for a fresh set
                    // of three. If the draw equals 0 or the old seed it is bumped by one, e.g. old
                    // seed 5 and draw 5 give 6.
                    int seed = UnityEngine.Random.Range(-100000000, 100000000);
                    if (seed == 0 || seed == oldSeed) { seed = seed + 1; }
                    SCData.Data.trialData.seed = seed;
                    RefreshAffixes();
                    Game_SaveLoad.save();
                }
                else
                {
                    //打开宝石界面
                    gameObject.SetActive(false);
                    Ui_Shop shop = Vals.Inst._ui_refs._uiShop.loaded.glbInst().GetComponent<Ui_Shop>();
                    Glb<Ui_Shop>.Inst = shop;
                    shop.gameObject.SendMessage("changeTab", 1, SendMessageOptions.DontRequireReceiver);
                    if (Glb<Ui_Battle>.hasInst)
                    {
                        Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
                    }

                    shop.onCloseEvent = delegate
                {
                    gameObject.SetActive(true);
                    Time.timeScale = 0.0001f;
                    Glb<Ui_Battle>.Inst.gameObject.SetActive(true);
                };
                }

            },
            delegate ()
            {
                return;
            },
            0, TextAnchor.UpperLeft);
            return;
        }
    }
}
