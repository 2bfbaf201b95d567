/*
 * Serializable weight bonus for an equipment type and level; Equal matches on type and value and
 * ignores lv.
 */
using System;

namespace Season2
{
    [Serializable]
    public class S2EquipDeptWeightAddMulData
    {
        public EquipType type;

        public int lv;

        public float value;

        public bool Equal(S2EquipDeptWeightAddMulData other)
        {
            return type == other.type && value == other.value;
        }
    }
}
