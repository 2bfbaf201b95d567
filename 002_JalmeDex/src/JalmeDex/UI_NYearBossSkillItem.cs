/*
 * Fills one row of a boss's skill list from a skill or buff prefab. The name and description come
 * from the prefab's Game_RoleSkill when present, otherwise from its Game_RoleBuff, which must then
 * exist. A strength row replaces the name with a localized label for the given strength number and
 * keeps the description.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_NYearBossSkillItem : MonoBehaviour
    {
        public Text skillNameTxt;
        public Text desTxt;
        public void Show(GameObject skillObj, bool isStrength, int strenthNum = 1)
        {
            gameObject.SetActive(true);
            string name;
            string des;
            var skill = skillObj.GetComponent<Game_RoleSkill>();
            if (skill == null)
            {
                var buff = skillObj.GetComponent<Game_RoleBuff>();
                name = CommonCode.Ex.local(buff.rGameName);
                des = CommonCode.Ex.local(buff.rDesc);
            }
            else
            {
                name = CommonCode.Ex.local(skill.rGameName);
                des = CommonCode.Ex.local(skill.rDesc);
            }
            if (isStrength)
            {
                name = CommonCode.Ex.local("ui_newYearBossSkill_strength_" + strenthNum);
            }
            skillNameTxt.text = name;
            desTxt.text = des;
        }
    }
}
