/*
 * Shows one privilege package's level tiers as locked or unlocked. A locked tier opens a prompt to
 * buy it, and holding an unlocked tier shows its description. OnEnable re-reads the owned level
 * each time the panel appears. Level numbers from buttons are 1-based.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using static JalmeDex.PrivilegePackageIapConfig;
using CommonCode;

namespace JalmeDex {
    public class Ui_PrivilegePackage : MonoBehaviour {
        public ePrivilegePackageType _type;
        public CustomUiState[] _lvState;
        public RectTransform _popDesc;
        public Text _popDescText;
        private void OnEnable() {
            for (int i = 0; i < _lvState.Length; i++) {
                // Tier i (0-based) unlocks when the owned level is at least i+1, so level 2
                // unlocks the first two tiers.
                _lvState[i].Change(PrivilegePackageIapConfig.instance.GetPrivilegeLv(_type) >= i + 1 ? "unlock" : "lock");
            }
            _popDesc.gameObject.SetActive(false);

        }
        public void OnBtnClick(int lv) {
            // A click on an unlocked tier does nothing.
            if (_lvState[lv - 1].rCurId == "lock") {
                // On confirm, the callback closes any open mode screens and hides the battle UI.
                // It then opens the shop on its gift tab, logs the jump, and sets time scale to
                // nearly zero.
                Game_ExFunc.popMsgBox("ui_privilegePackage_unlock", "ui_privilegePackage_msgBox_unlockMsg", "ui_goToBuy", false, () => {
                    if (Glb<Ui_EndlessChallenge>.hasInst) {
                        Glb<Ui_EndlessChallenge>.Inst.ui_destroy();
                    }
                    if (Glb<Ui_Dungeon>.hasInst) {
                        Glb<Ui_Dungeon>.Inst.ui_destroy();
                    }
                    if (Glb<Ui_GameMode>.hasInst) {
                        Glb<Ui_GameMode>.Inst.ui_destroy();
                    }
                    if (Glb<Ui_Battle>.hasInst) {
                        Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
                    }
                    Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded).SendMessage("changeTab", (int)StoreManager.sTabID.gift, SendMessageOptions.DontRequireReceiver);
                    Game_ExFunc.sendGa("gameActivity", "LimitIap", "Jump");
                    Game_ExFunc.timeScaleSet(1e-06f);
                });
            }
        }
        public void OnbtnDown(RectTransform trans) {
            // The pressed tier is found by its transform. After the unlock check, the index is
            // made 1-based for the package data lookup, and locked tiers show no popup.
            int index = Ex.findIndex(_lvState, val => val.transform == trans.transform);
            if (_lvState[index].rCurId == "unlock") {
                index += 1;
                string str = PrivilegePackageIapConfig.instance.GetPackageData(_type, index)._langDesc;
                Ex.textSetLocal(_popDescText, str);
                _popDescText.MyBestFit();
                _popDesc.gameObject.SetActive(true);
                // The popup is placed at the pressed tier's anchored position.
                _popDesc.anchoredPosition = trans.anchoredPosition;
            }
        }
        public void OnbtnUp() {
            _popDesc.gameObject.SetActive(false);
        }
    }
}
