/*
 * Shows the tower effect of a map point: points with no tower hide the panel, Buff towers use the
 * buff reference and any other tower type uses the debuff reference from Season4Config. The loaded
 * object supplies the name, description and icon from the first of three component types it
 * carries. The panel then sizes itself to the description.
 */
using CommonCode;
using JalmeDex;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class PointBuffShow : MonoBehaviour
    {
        public Image buffIcon;
        public Text buffDesTxt;
        public Text buffNameTXt;
        public float heightAdd;

        public float GetHeight()
        {
            return (transform as RectTransform).sizeDelta.y;
        }

        public void Show(int gpIndex)
        {
            MapPointData gd = Season4Data.Data.global.mapData.GetPos(gpIndex);
            if(gd.towerType == TowerType.None)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);

            // The icon is only made visible for Buff towers, though a sprite is still assigned in
            // either case.
            RefGameObject rgo = null;
            if (gd.towerType == TowerType.Buff)
            {
                buffIcon.gameObject.SetActive(true);
                rgo = SingletonConfig<Season4Config>.instance.GetTowerBuffRef(gpIndex);
            }
            else
            {
                buffIcon.gameObject.SetActive(false);
                rgo = SingletonConfig<Season4Config>.instance.GetTowerDeBuffRef(gpIndex);
            }
            GameObject target = rgo.loaded;
            // Lookup order is AS4SpecialBuff, then Game_RoleBuff, then Game_RoleSkill; each uses
            // its own field names for icon, description and name.
            AS4SpecialBuff buff = target.GetComponent<AS4SpecialBuff>();
            if (buff != null)
            {
                string str = CommonCode.Ex.local(buff.desc);
                buffDesTxt.text = str;
                buffNameTXt.text = CommonCode.Ex.local(buff.gameName);
                buffIcon.sprite = buff.icon;
                buffIcon.SetNativeSize();
            }
            else
            {
                var roleBuff = target.GetComponent<Game_RoleBuff>();
                if(roleBuff != null)
                {
                    buffIcon.sprite = roleBuff.uiIcon;
                    buffIcon.SetNativeSize();
                    string sstr = CommonCode.Ex.local(roleBuff.rDesc);
                    buffDesTxt.text = sstr;
                    buffNameTXt.text = CommonCode.Ex.local(roleBuff.rGameName);
                }
                else
                {
                    var roleSk = target.GetComponent<Game_RoleSkill>();
                    buffIcon.sprite = roleSk.rtIcon;
                    buffIcon.SetNativeSize();
                    string sstr1 = CommonCode.Ex.local(roleSk.rDesc);
                    buffDesTxt.text = sstr1;
                    buffNameTXt.text = CommonCode.Ex.local(roleSk.rGameName);
                }
            }
            CalHeight();
        }

        [ContextMenu("CalHeight")]
        private void CalHeight()
        {
            RectTransform rt = transform as RectTransform;
            Vector2 ds = rt.sizeDelta;

            // Height follows the text: a preferredHeight of 80 with heightAdd 30 gives 110, which
            // GetHeight then returns.
            ds.y = buffDesTxt.preferredHeight + heightAdd;

            rt.sizeDelta = ds;
        }
    }
}
