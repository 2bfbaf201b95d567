/*
 * Fills one row of the build list. The title reads "LV" plus the level plus one and a name,
 * followed by a bracketed department name in deptNameColor at deptNameFontSize. The description
 * text goes below it. The three Show methods cover a skill, an equipment slot and a random
 * property, and each ends with CalHeight so the row fits its text. Random property descriptions
 * come from GetRandPropDes, which expands placeholders in the localized text into value ranges.
 */
using CommonCode;
using DG.Tweening;
using FMODUnity;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Arena_GhostPanelItem : MonoBehaviour
    {
        public Color deptNameColor;
        public int deptNameFontSize = 30;
        public float hAdd = 30f;
        public Text skillNameTxt;
        public Text desTxt;

        /// <summary>
        /// Builds a random property description. An optional "(a b)" segment is removed from the
        /// localized text; a becomes an additive offset and b a multiplier, defaulting to 0 and 1
        /// when the segment is absent. Each {...} placeholder is then replaced by one "(min-max)"
        /// pair per value range, formatted with that placeholder. Example: "Atk {0:F0}%(5 2)" with
        /// a range of 1 to 3 gives offset 5 and multiplier 2, so the text becomes "Atk (7-11)%".
        /// </summary>
        string GetRandPropDes(string id)
        {
            Data_ItemRandProp randProp = Vals.Inst.getItemRandProp(id);
            string perkDesc = CommonCode.Ex.local(randProp._desc);
            float subStractAdd = 0;
            float addMulAdd = 1;
            int indexOf = perkDesc.IndexOf("(");
            if (indexOf >= 0)
            {
                int endOf = perkDesc.IndexOf(")");
                string flag = perkDesc.Substring(indexOf, endOf - indexOf + 1);
                perkDesc = perkDesc.Replace(flag, "");
                flag = flag.Substring(1, flag.Length - 2);
                var vStrs = flag.Split(' ');
                subStractAdd = vStrs.getVal(0, 0f);
                // If the segment has only one number, the multiplier takes the fallback argument
                // 0.
                addMulAdd = vStrs.getVal(1, 0f);
            }

            while (true)
            {
                int layerIndex = perkDesc.IndexOf("{");
                if (layerIndex < 0)
                    break;
                int layerEndIndex = perkDesc.IndexOf("}");
                string repaceStr = perkDesc.Substring(layerIndex, layerEndIndex - layerIndex + 1);
                StringBuilder sb = new StringBuilder();
                // Plus and minus signs are stripped from the placeholder before it is used as a
                // format string.
                string valStr = repaceStr.Replace("+", "");
                valStr = valStr.Replace("-", "");
                for (int i = 0; i < randProp._valRange.Length; i++)
                {
                    var pv = randProp._valRange[i];
                    sb.Append("(");
                    sb.Append(string.Format(valStr, subStractAdd + pv._min * addMulAdd));
                    sb.Append("-");
                    sb.Append(string.Format(valStr, subStractAdd + pv._max * addMulAdd));
                    sb.Append(")");
                }
                var layerStr = sb.ToString();
                // Replace swaps every copy of this placeholder, and the loop ends once no "{"
                // remains.
                perkDesc = perkDesc.Replace(repaceStr, layerStr);
            }
            return perkDesc;
        }

        public void ShowRandPDept(int lv, Season2.EquipType equipType, string pId)
        {
            string v = "s2_btt_equip_" + equipType.ToString();
            string deptName = CommonCode.Ex.local(v);
            // The bracketed department name always comes from the equipment department design,
            // whatever equipType is; the localized slot name comes from the type.
            var deptData = Season2.Season2Config.instance.GetDeptDesign<Season2.EquipStudyDeptDesign>();
            var colorHtml = ColorUtility.ToHtmlStringRGBA(deptNameColor);
            var itemLangName = Season2.Season2Util.GetDeptNameLangeuage(deptData.name);
            var titleStr = $"LV{lv+1}:{deptName}<color=#{colorHtml}>";
            titleStr += $"<size={deptNameFontSize}>[{itemLangName}]</size></color>";
            skillNameTxt.text = titleStr;
            var str = GetRandPropDes(pId);
            desTxt.text = str;
            CalHeight();
        }

        public void ShowEquipDept(int lv,Season2.EquipType equipType)
        {
            string v = "s2_btt_equip_" + equipType.ToString();
            string deptName = CommonCode.Ex.local(v);
            var deptData = Season2.Season2Config.instance.GetDeptDesign<Season2.EquipStudyDeptDesign>();
            var colorHtml = ColorUtility.ToHtmlStringRGBA(deptNameColor);
            var itemLangName = Season2.Season2Util.GetDeptNameLangeuage(deptData.name);
            var titleStr = $"LV{lv+1}:{deptName}<color=#{colorHtml}>";
            titleStr += $"<size={deptNameFontSize}>[{itemLangName}]</size></color>";
            skillNameTxt.text = titleStr;
            // Equipment rows have no description, so CalHeight shrinks the row to the padding plus
            // an empty text height.
            desTxt.text = "";
            CalHeight();
        }

        public void ShowSkillDept(int lv, string deptName,int index)
        {
            var deptData = Season2.Season2Config.instance.GetDeptDesignByName(deptName) as Season2.ASkillsDeptDesign;
            // Picks the skill at position index within the department's level lv.
            var roleSkill = deptData.skillLvs[lv].skills[index].loaded.GetComponent<Game_RoleSkill>();
            if(roleSkill == null)
            {
                Debug.LogError($"{deptData.name}配置技能有问题");
            }
            string skillName = CommonCode.Ex.local(roleSkill.rGameName);
            var colorHtml = ColorUtility.ToHtmlStringRGBA(deptNameColor);
            var itemLangName = Season2.Season2Util.GetDeptNameLangeuage(deptData.name);
            var titleStr = $"LV{lv+1}:{skillName}<color=#{colorHtml}>";
            titleStr += $"<size={deptNameFontSize}>[{itemLangName}]</size></color>";
            skillNameTxt.text = titleStr;
            var desc = CommonCode.Ex.local(roleSkill.rDesc);
            desTxt.text = desc;
            CalHeight();
        }

        /// <summary>
        /// Sets the description's height to its preferred height, then the row's height to that
        /// plus hAdd. It must run after the text is set.
        /// </summary>
        void CalHeight()
        {
            var rt1 = desTxt.rectTransform;
            var sizeDeta = rt1.sizeDelta;
            sizeDeta.y = desTxt.preferredHeight;
            rt1.sizeDelta = sizeDeta;

            var rt = transform as RectTransform;
            var sizeDelta2 = rt.sizeDelta;
            sizeDelta2.y = sizeDeta.y + hAdd;
            rt.sizeDelta = sizeDelta2;
        }
    }
}
