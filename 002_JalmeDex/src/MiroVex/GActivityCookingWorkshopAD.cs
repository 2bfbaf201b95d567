/*
 * Shows the cooking workshop activity advertisement when that activity is running and its show
 * flag is set. coShow nearly stops game time, clears and saves the flag, spawns the panel prefab,
 * and yields until that panel and any Ui_GameActivity are gone. The instance property loads this
 * component from "ui/GActivityCookingWorkshopAD" on first use, and coShow reads _ui through
 * _instance. BtnSkipGameActivity restores the battle UI, opens the activity screen on the cooking
 * workshop entry and destroys this panel.
 */
using System.Collections;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace MiroVex {
    public class GActivityCookingWorkshopAD : Ui_Generic_ex {
        [SerializeField] Text _textTime;

        [SerializeField] RefGameObject _ui;

        static GActivityCookingWorkshopAD _instance;

        public static GActivityCookingWorkshopAD instance {
            get {
                if (_instance == null) {
                    _instance = ResLoader.Load<GActivityCookingWorkshopAD>(
                        $"ui/GActivityCookingWorkshopAD");
                }

                return _instance;
            }
        }

        void OnEnable() {
            Ex.textSet(_textTime, JalmeDex.GActivity_CookingWorkshop.rInfo.GetStrActivityTime());
            _textTime.MyBestFit();
        }

        public IEnumerator coShow() {
            if (JalmeDex.GActivity_CookingWorkshop.rInfo.rIsStartingActivity &&
                JalmeDex.GActivity_CookingWorkshop.rInfo.rwIsShowAD) {
                // A tiny scale is used rather than zero; nothing in this class restores it.
                JalmeDex.Game_ExFunc.timeScaleSet(0.00001f);
                // Clearing and saving the flag first means the advertisement shows once per flag.
                JalmeDex.GActivity_CookingWorkshop.rInfo.rwIsShowAD = false;
                JalmeDex.Game_SaveLoad.save(false);
                GameObject uiGO = Glb.glbInst(_instance._ui.loaded);

                // A destroyed uiGO compares equal to null through Unity's overloaded ==. The wait
                // ends only when both the panel and any Ui_GameActivity are gone.
                while (uiGO != null || Glb<JalmeDex.Ui_GameActivity>.hasInst) {
                    yield return null;
                }
            }
        }

        public void BtnSkipGameActivity() {
            Glb<JalmeDex.Ui_Battle>.Inst.gameObject.SetActive(true);
            Glb.glbInst(Vals.Inst._ui_refs._uiGameActivity.loaded);
            Glb<JalmeDex.Ui_GameActivity>.Inst.ui_btnCookingWorkshop();
            ui_destroy();
        }
    }
}
