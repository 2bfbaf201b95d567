/*
 * Defines the first season's shared delegate types and the enums for its items, pages, plants,
 * pots and refining steps. These types hold no logic. Each enum is numbered from zero in the order
 * it is declared, so a stored or cast integer maps to the member at that position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season1
{
    public delegate void BeginDragItemEvent(Sprite sprIcon, PointerEventData evtData);
    /// <summary>
    /// Callers that invoke through this delegate type may leave out the last two arguments, which
    /// then default to true.
    /// </summary>
    public delegate void ModifyItemCntEvent(string strID, int nCount, bool isNew = true, bool needSave = true);

    public enum eCountType
    {
        One,
        Half,
        All,
    }

    public enum eFireType
    {
        Soft,
        Medium,
        Hard,
    }

    public enum eItemType_S1
    {
        Mat,
        Translate,
        Develop,
        Reality,
        Youthen,
        Grow,
        Show,
        Antidote,
        Buff,
        Solid,
        Normal,
        /// <summary>
        /// Null is a real member with value 11, not the enum's default: default(eItemType_S1) is
        /// Mat.
        /// </summary>
        Null,
    }

    public enum ePageDir
    {
        None,
        Left,
        Right,
        Stop,
    }

    public enum ePageSide
    {
        Front,
        Back,
    }

    public enum ePageType
    {
        Unknow,
        Preface,
        Catalog,
        Writing,
        NormPlant,
        SpecPlant,
        Animal,
        Pharmacy,
        Pot,
        Captivity,
        Last,
        Over,
    }

    public enum ePlantStatus
    {
        Gray,
        Young,
        Adult,
        Old,
    }

    public enum ePotStatus
    {
        Gray,
        Reality,
        Added,
        Refining,
        Finish,
        None,
    }

    public enum eRefineType
    {
        Other,
        Time,
        Stir,
        Fire,
    }

    public enum eStirType
    {
        No,
        CW,
        CCW,
    }

    public enum eTimeType
    {
        Half,
        One,
        Four,
        Eight,
        oneMin,
    }
}
