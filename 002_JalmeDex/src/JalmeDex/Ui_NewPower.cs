/*
 * Fills three labels once at start with level values from Vals.Inst._exVals, each prefixed with
 * "Lv<".
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_NewPower : MonoBehaviour
    {
        [SerializeField]
        private Text _skillLv;

        [SerializeField]
        private Text _offLineLv;

        [SerializeField]
        private Text _perkLv;

        private void Start()
        {
            // Values are read only in Start, so labels do not follow later config changes.
            _skillLv.textSet("Lv<" + Vals.Inst._exVals._newPowerSkillLv.ToString());
            _offLineLv.textSet("Lv<" + Vals.Inst._exVals._newPowerOffLineLv.ToString());
            _perkLv.textSet("Lv<" + Vals.Inst._exVals._perkResetFreeLevels.ToString());
        }
    }
}
