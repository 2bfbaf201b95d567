/*
 * Serializable weight bonus keyed by equipment type, pId and level; Equal matches type, pId and
 * value but ignores lv.
 */
using System;

namespace Season2
{
    [Serializable]
    public class S2RPDeptWeightAddMulData
    {
        public EquipType type;

        public int lv;

        public string pId;

        public float value;

        public bool Equal(S2RPDeptWeightAddMulData other)
        {
            return type == other.type && pId == other.pId && value == other.value;
        }
    }
}
