/*
 * Declares the second season's data types: enums for properties, department colours, equipment
 * slots and log kinds, and serializable structs. The structs pair a property with a weight or a
 * value, or locate a member by group, department and member index. It also declares small
 * interfaces for pooled objects and canvases. The structs are plain public fields, so Unity can
 * serialize them.
 */
using System;

namespace Season2
{
    public enum CavalierPropertyType
    {
        Lead = 0,
        Craft = 1,
        Study = 2,
        Strength = 3,
        Agility = 4,
        Iq = 5,
        /// <summary>
        /// All sits far outside the 0 to 5 range of the six single properties, which leaves room
        /// for values added after Iq.
        /// </summary>
        All = 999999,
    }

    [Serializable]
    public struct CavalierPropertyTypeWeight
    {
        public CavalierPropertyType property;
        public float weight;
    }

    [Serializable]
    public struct CavalierPropertyValuePair
    {
        public CavalierPropertyType p;
        public int value;
    }

    public enum DeptColorType
    {
        System,
        Class,
        Gear,
        Mon,
    }

    public enum EquipType
    {
        Head,
        Cloak,
        Cloth,
        Shoe,
        Weapon,
        Empty,
    }

    public interface IDeptInfoCanvas
    {
        void SetOnDeleteEvent(Action<int, int> onDelete);
        void Show(AUITreeDept dept);
        void SetOnHideEvent(Action<AUITreeDept> onHide);
    }

    public interface IPoolObj
    {
        void SetReleaseFun(Action<IPoolObj> releaseFun);
        void Release();
    }

    public interface IRightFloatCanvas
    {
        void Show();
        void Hide();
    }

    public enum LogType
    {
        ActiveDept,
        NewGhost,
        DelGhost,
        NewDept,
        DelDept,
        FullGhost,
        HighDispute,
        LowDispute,
        HighMoney,
        LowMoney,
    }

    [Serializable]
    public struct SpyFindData
    {
        public int groupIndex;
        public int deptIndex;
        public int memberIndex;
        public bool leader;
        public bool inTraining;
    }
}
