/*
 * One selectable affix card in the floor affix picker. Show reads the player's current level of
 * the affix on this floor and loads the prefab for the next level. It takes the name and
 * description from the first matching component (affix, role skill or role buff), then sets the
 * level or max-level tip, the extra tip for indexes of 10000 and up, and a random background.
 * Clicking raises onSelectEvent and restarts the select effect. OnHide disables the button for the
 * closing animation.
 */
using System;
using CommonCode;
using SCompet;
using FENNERA;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SCTrial
{
    public class UISCTAffixItem : MonoBehaviour
    {
        public Action<UISCTAffixItem> onSelectEvent;
        public Button selfBtn;
        public Image iconImg;
        public Image bgImg;
        public Text nameTxt;
        public Text lvTxt;
        public GameObject maxLvTip;
        public GameObject newTip;
        public GameObject extraTip;
        public Sprite[] bgSprites;
        public GameObject selectEffect;
        public GameObject bgEffect;
        public Text desTxt;
        /// <summary>
        /// The affix index passed to Show, which the picker reports back once this card is chosen.
        /// </summary>
        public int affixIndex { get; private set; }

        public void Show(int affixIndex, int floor)
        {
            this.affixIndex = affixIndex;
            int nowAffixLv = SCData.Data.trialData.GetAffixCount(affixIndex, floor);
            SCTrialAffixDomain afxsss = SCTrialConfig.instance.affixSet.GetFloorAffix(affixIndex);
            // Loads the prefab for the next level, one above the current count, since choosing the
            // card raises the level by one.
            GameObject afx2 = afxsss.GetAffixRef(nowAffixLv + 1).loaded;
            iconImg.sprite = afxsss.icon;
            iconImg.SetNativeSize();
            selfBtn.interactable = true;

            // Components are tried in order: affix, then role skill, then role buff. If none is
            // present, the name and description show "None".
            ASCTAffix affix = afx2.GetComponent<ASCTAffix>();
            if (affix != null)
            {
                nameTxt.text = CommonCode.Ex.local(affix.rGameName);
                desTxt.text = CommonCode.Ex.local(affix.rDesc);
                //描述信息
            }
            else
            {
                Game_RoleSkill skill = afx2.GetComponent<Game_RoleSkill>();
                if (skill != null)
                {
                    nameTxt.text = CommonCode.Ex.local(skill.rGameName);
                    desTxt.text = CommonCode.Ex.local(skill.rDesc);
                }
                else
                {
                    Game_RoleBuff buff = afx2.GetComponent<Game_RoleBuff>();
                    if (buff != null)
                    {
                        nameTxt.text = CommonCode.Ex.local(buff.rGameName);
                        desTxt.text = CommonCode.Ex.local(buff.rDesc);
                    }
                    else
                    {
                        nameTxt.text = "None";
                        desTxt.text = "None";
                    }
                }
            }

            // Indexes below 10000 are levelled affixes. Once the affix list holds no more entries
            // than the next level, the max-level tip is shown; for example, 3 entries and a
            // current level of 2 give next level 3, so the tip shows instead of "Lv3".
            if (affixIndex < 10000)
            {
                extraTip.SetActive(false);
                if (afxsss.affixes.Count <= nowAffixLv + 1)
                {
                    maxLvTip.SetActive(true);
                    lvTxt.gameObject.SetActive(false);
                }
                else
                {
                    maxLvTip.SetActive(false);
                    lvTxt.gameObject.SetActive(true);
                    lvTxt.text = "Lv" + (nowAffixLv + 1);
                }
            }
            else
            {
                maxLvTip.SetActive(false);
                lvTxt.gameObject.SetActive(false);
                extraTip.SetActive(true);
            }



            // The new tip is shown only when the player has no level of this affix yet.
            newTip.SetActive(nowAffixLv == 0);

            bgImg.sprite = bgSprites[UnityEngine.Random.Range(0, bgSprites.Length)];

            bgEffect.SetActive(true);
            selectEffect.SetActive(false);
        }
        public void UI_OnOkBttClick()
        {
            onSelectEvent?.Invoke(this);
            // Turned off and on again so the effect restarts on every click.
            selectEffect.SetActive(false);
            selectEffect.SetActive(true);
        }

        public void OnHide()
        {
            bgEffect.SetActive(false);
            selfBtn.interactable = false;
        }
    }
}
