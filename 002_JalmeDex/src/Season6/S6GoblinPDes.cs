/*
 * Shows a goblin's hp, defense and attack at its saved level. Show creates a temporary instance of
 * the goblin's role prefab and sets its level, quality and extra power from that level's data. It
 * then reads the computed properties and destroys the instance before filling the three localized
 * labels.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using JalmeDex;
using Ex = CommonCode.Ex;

namespace Season6
{
    public class S6GoblinPDes : MonoBehaviour
    {
        public Text hpTxt;
        public Text defenseTxt;
        public Text attackTxt;


        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show(int goblinIndex)
        {
            gameObject.SetActive(true);


            int lv = S6Data.Data.GetGoblinDataLv(goblinIndex);
            S6GoblinConfig gCfg = SingletonConfig<S6Config>.instance.GetGoblin(goblinIndex);
            GameObject monPre = gCfg.roleRef.loaded;
            // The instance exists only so that Game_Role can compute the properties; it is
            // destroyed right after getFData.
            GameObject monInstance = GameObject.Instantiate(monPre);
            Game_Role monInstRole = monInstance.GetComponent<Game_Role>();
            S6GoblinLvData monLv = gCfg.GetLvData(lv);
            monInstRole.setLv((int)monLv.monLv, (int)monLv.quality, monLv.exPower);
            Game_Role_Property[] monProperties = monInstRole.getFData(false);
            GameObject.Destroy(monInstance);

            string hp = Ex.local("s6_label_hp");
            string defense = Ex.local("s6_label_defense");
            string attack = Ex.local("s6_label_attack");
            // Each label is its localized prefix followed by the property value.
            hpTxt.text = hp + monProperties.getProp(JalmeDex.eRolePropType.hp);
            defenseTxt.text = defense + monProperties.getProp(JalmeDex.eRolePropType.defP);
            attackTxt.text = attack + monProperties.getProp(JalmeDex.eRolePropType.atkP);
        }
    }
}
