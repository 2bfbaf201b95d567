/*
 * On enable, shows or hides its own GameObject by comparing the player's privilege level for type
 * with lv. isShow true shows it once the level is reached; false shows it only below that level.
 * For example, with lv 2 and level 3, it stays active only if isShow is true. BtnSkipShop closes
 * the challenge and dungeon UIs, hides the battle UI, sends changeTab 4 to the shop UI, logs an
 * analytics event and resets the time scale.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_FreePrivilegePackageSwitch : MonoBehaviour
    {
        public PrivilegePackageIapConfig.ePrivilegePackageType type;
        public int lv;

        public bool isShow = true;

        void OnEnable()
        {
            gameObject.SetActive(isShow == (PrivilegePackageIapConfig.instance.GetPrivilegeLv(type) >= lv));
        }

        public void BtnSkipShop()
        {
            if (Glb<Ui_EndlessChallenge>.hasInst)
            {
                Glb<Ui_EndlessChallenge>.Inst.ui_destroy();
            }
            
            if (Glb<Ui_Dungeon>.hasInst)
            {
                Glb<Ui_Dungeon>.Inst.ui_destroy();
            }

            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
            }

            Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded).SendMessage("changeTab", 4, SendMessageOptions.DontRequireReceiver);
            Game_ExFunc.sendGa("gameActivity", "LimitIap", "Jump");  
            Game_ExFunc.timeScaleSet();
        }
    }
}
