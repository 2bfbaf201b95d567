/*
 * Shows the wheel disc contest activity advertisement when that activity is running and its show
 * flag is set. On enable it also switches the panel's visual state to the contest's configured
 * skin. coShow nearly stops game time, clears and saves the flag, spawns the panel prefab, and
 * yields until that panel and any Ui_GameActivity are gone. The instance property loads this
 * component from "ui/GActivityWheelDiscContestAD" on first use, and coShow reads _ui through
 * _instance. BtnSkipGameActivity restores the battle UI, opens the activity screen on the wheel
 * disc contest entry and destroys this panel.
 */
using System.Collections;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace MiroVex {
    public class GActivityWheelDiscContestAD : Ui_Generic_ex {
        [SerializeField] Text _textTime;

        [SerializeField] RefGameObject _ui;

        static GActivityWheelDiscContestAD _instance;

        public static GActivityWheelDiscContestAD instance {
            get {
                if (_instance == null) {
                    _instance = ResLoader.Load<GActivityWheelDiscContestAD>(
                        $"ui/GActivityWheelDiscContestAD");
                }

                return _instance;
            }
        }

        [SerializeField] private CustomUiState _uiState;

        void OnEnable() {
            Ex.textSet(_textTime, JalmeDex.GActivity_WheelDiscContest.rInfo.GetStrActivityTime());
            _textTime.MyBestFit();
            // The skin value's ToString text is used as the state name, so each skin needs a
            // matching state in _uiState.
            var skin = JalmeDex.GActivity_WheelDiscContest.rInfo._cfg._uiSkin;
            _uiState.Change(skin.ToString());
        }

        public IEnumerator coShow() {
            if (JalmeDex.GActivity_WheelDiscContest.rInfo.rIsStartingActivity &&
                JalmeDex.GActivity_WheelDiscContest.rInfo.rwIsShowAD) {
                // A tiny scale is used rather than zero; nothing in this class restores it.
                JalmeDex.Game_ExFunc.timeScaleSet(0.00001f);
                JalmeDex.GActivity_WheelDiscContest.rInfo.rwIsShowAD = false;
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
            Glb<JalmeDex.Ui_GameActivity>.Inst.ui_btnWheelDiscContest();
            ui_destroy();
        }
    }
}
