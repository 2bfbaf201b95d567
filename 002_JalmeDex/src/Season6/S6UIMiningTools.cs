/*
 * Three tool buttons behave as a radio group. curSelect remembers the highlighted state, and each
 * select handler dims it, highlights the new one and passes the tool type to S6MapGridCanvas.
 * Awake starts with the hole tool. Update shows each tool's count as "current/max" every frame,
 * with the current value capped at the configured maximum.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    public class S6UIMiningTools : MonoBehaviour
    {
        [SerializeField]
        private CustomUiState uiStateHole;
        [SerializeField]

        private CustomUiState uiStateDrillBit;
        [SerializeField]

        private CustomUiState uiStateBomb;

        [SerializeField]
        private Text textHoleNum;

        [SerializeField]
        private Text textBombNum;

        [SerializeField]
        private Text textDrillBitNum;

        /// <summary>
        /// Always one of the three states after Awake, so the select handlers can dim it without a
        /// null check.
        /// </summary>
        private CustomUiState curSelect;

        /// <summary>
        /// Selection is set in Awake, so the hole tool is active before any button can be pressed.
        /// </summary>
        private void Awake()
        {
            uiStateHole.Change("select");
            uiStateDrillBit.Change("notSelect");
            uiStateBomb.Change("notSelect");
            S6MapGridCanvas.instance.SetToolsType(eS6MiningToolsType.hole);
            curSelect = uiStateHole;

        }

        public void BtnSelectBomb()
        {
            // Dimming before highlighting means pressing the already-selected button ends with it
            // selected again.
            curSelect.Change("notSelect");
            uiStateBomb.Change("select");
            curSelect = uiStateBomb;
            S6MapGridCanvas.instance.SetToolsType(eS6MiningToolsType.bomb);
        }

        public void BtnSelectDrillBit()
        {
            curSelect.Change("notSelect");
            uiStateDrillBit.Change("select");
            curSelect = uiStateDrillBit;
            S6MapGridCanvas.instance.SetToolsType(eS6MiningToolsType.drillBit);
        }

        public void BtnSelectHole()
        {
            curSelect.Change("notSelect");
            uiStateHole.Change("select");
            curSelect = uiStateHole;
            S6MapGridCanvas.instance.SetToolsType(eS6MiningToolsType.hole);

        }

        private void Update()
        {
            // Example: rwHole 12 with maxHole 10 shows "10/10", and 3 shows "3/10". Counts beyond
            // the maximum are held in data but not displayed.
            textHoleNum.textSet($"{CommonCode.Ex.min(S6Data.Data.rwHole, SingletonConfig<S6Config>.instance.data.maxHole)}/{SingletonConfig<S6Config>.instance.data.maxHole}");
            textHoleNum.MyBestFit();

            textBombNum.textSet($"{CommonCode.Ex.min(S6Data.Data.rwBomb, SingletonConfig<S6Config>.instance.data.maxBomb)}/{SingletonConfig<S6Config>.instance.data.maxBomb}");
            textBombNum.MyBestFit();

            textDrillBitNum.textSet($"{CommonCode.Ex.min(S6Data.Data.rwDrillBit, SingletonConfig<S6Config>.instance.data.maxDrillBit)}/{SingletonConfig<S6Config>.instance.data.maxDrillBit}");
            textDrillBitNum.MyBestFit();
        }
    }
}
