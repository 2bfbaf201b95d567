/*
 * Lists one entry per suit pair in Vals.Inst._suitCfgs.spSuitPropCfg through the AComPropertyPanel
 * base. ShowDeptDesign must come first, because it stores the design whose colour each item reads.
 */
using System;
using JalmeDex;
using UnityEngine;

namespace Season2
{
    public class SuitItemPanel : AComPropertyPanel<SuitItemBar>
    {
        private ASkillsDeptDesign _design;

        protected override int GetTotalCount()
        {
            return Vals.Inst._suitCfgs.spSuitPropCfg.Length;
        }

        public void ShowDeptDesign(ASkillsDeptDesign design)
        {
            _design = design;
            Init(false);
        }

        protected override void GetItemInfoByIndex(int index, out string id, out string labelStr, out string desStr, out Color selectBgColor)
        {
            Data_SpSuitPropPair suitPair = Vals.Inst._suitCfgs.spSuitPropCfg[index];
            id = suitPair._spName;
            labelStr = CommonCode.Ex.local(suitPair._spName);

            Data_SpSuitProp firstProp = suitPair._data_SpSuitProps[0];
            // The description comes from the pair's first prop with the <N> marker removed, so
            // each pair needs at least one prop.
            desStr = CommonCode.Ex.local(firstProp._desc).Replace("<N>", "");
            selectBgColor = _design.GetPanelTopBgColor();
        }
    }
}
