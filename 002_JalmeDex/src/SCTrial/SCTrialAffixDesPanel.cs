/*
 * Fills a pop-up with the localized name and description of one affix at its current level on a
 * floor. Show reads how many times the affix was taken on that floor, uses that count to pick the
 * affix reference from the config, and takes text from the first of three component kinds found on
 * the loaded object, falling back to "None".
 */
using CommonCode;
using SCompet;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCTrial
{
    public class SCTrialAffixDesPanel : MonoBehaviour
    {
        public Text nameTxt;
        public Text desTxt;
        public void Show(int affixIndex, int floor)
        {
            gameObject.SetActive(true);
            // This count serves as the level index passed to GetAffixRef below.
            int affixCount = SCData.Data.trialData.GetAffixCount(affixIndex, floor);
            
            GameObject loaded = SingletonConfig<SCTrialConfig>.instance.affixSet.GetFloorAffix(affixIndex).GetAffixRef(affixCount).loaded;

            // Components are checked in the order tower affix, role skill, role buff, and the
            // first match fills both texts and returns.
            ASCTAffix towerAffix = loaded.GetComponent<ASCTAffix>();
            if (towerAffix != null)
            {
                nameTxt.text = Ex.local(towerAffix.rGameName);
                desTxt.text = Ex.local(towerAffix.rDesc);
                return;
            }
                    
            Game_RoleSkill roleSkill = loaded.GetComponent<Game_RoleSkill>();
            if (roleSkill != null)
            {
                nameTxt.text = Ex.local(roleSkill.rGameName);
                desTxt.text = Ex.local(roleSkill.rDesc);
                return;
            }
                    
            Game_RoleBuff roleBuff = loaded.GetComponent<Game_RoleBuff>();
            if (roleBuff != null)
            {
                nameTxt.text = Ex.local(roleBuff.rGameName);
                desTxt.text = Ex.local(roleBuff.rDesc);
                return;
            }

            // Reached only when the loaded object carries none of the three components.
            nameTxt.text = "None";
            desTxt.text = "None";
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
