/*
 * Keeps an ordered list of Switch components and makes them act as one choice through
 * NotifySwitchOn, which turns the given switch on and all others off. Switches join through
 * RegisterSwitch, and their position depends on m_SortType: natural name order, sibling order
 * under a parent, or insertion at the front. On Start, if m_SetOnlyOn is set, the first or last
 * interactable switch is turned on according to m_FirstOn. NaturalCompare, CommonSubString and
 * ConvertToInt order names such as Item2 before Item10 by the number after their shared prefix.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Switch Group", 34), DisallowMultipleComponent]
    public class SwitchGroup : UIBehaviour
    {
        /// <summary>
        /// InstanceID is handled by the default branch of RegisterSwitch, which inserts at the
        /// front without comparing instance IDs.
        /// </summary>
        public enum eSortType
        {
            InstanceID,
            Name,
            Hierarchy
        }
        [Tooltip("Is allow all Switches off?")]
        [SerializeField]
        private bool m_AllowSwitchOff;
        [Tooltip("Is allow the only one Switch on when initialize?")]
        [SerializeField]
        private bool m_SetOnlyOn;
        [Tooltip("Is the first or last Switch on if the SetOnlyOn is on?")]
        [SerializeField]
        private bool m_FirstOn = true;
        [Tooltip("Set the sort type of the switch group.")]
        [SerializeField]
        private SwitchGroup.eSortType m_SortType;
        /// <summary>
        /// Created lazily by SwitchesList, so that property never returns null.
        /// </summary>
        private List<Switch> m_listSwitches;
        /// <summary>
        /// Parent whose child order drives Hierarchy sorting; it is taken from the first switch
        /// registered in that mode and then kept.
        /// </summary>
        private Transform m_trParent;
        public bool AllowSwitchOff
        {
            get
            {
                return this.m_AllowSwitchOff;
            }
            set
            {
                this.m_AllowSwitchOff = value;
            }
        }
        public bool SetOnlyOne
        {
            get
            {
                return this.m_SetOnlyOn;
            }
            set
            {
                this.m_SetOnlyOn = value;
            }
        }
        public bool FirstOn
        {
            get
            {
                return this.m_FirstOn;
            }
            set
            {
                this.m_FirstOn = value;
            }
        }
        public SwitchGroup.eSortType SortType
        {
            get
            {
                return this.m_SortType;
            }
            set
            {
                this.m_SortType = value;
            }
        }
        public List<Switch> SwitchesList
        {
            get
            {
                if (this.m_listSwitches == null)
                {
                    this.m_listSwitches = new List<Switch>();
                }
                return this.m_listSwitches;
            }
        }
        protected SwitchGroup()
        {
        }
        protected override void Start()
        {
            base.Start();
            // Nothing happens unless switches are registered and m_SetOnlyOn is set.
            if (this.SwitchesList.Count == 0)
            {
                return;
            }
            if (!this.m_SetOnlyOn)
            {
                return;
            }
            if (this.m_FirstOn)
            {
                // Find returns null when no switch is interactable, and then the on states are
                // left as they are.
                Switch first = this.SwitchesList.Find((Switch x) => x.interactable);
                if (first != null)
                {
                    this.NotifySwitchOn(first);
                }
            }
            else
            {
                Switch last = this.SwitchesList.FindLast((Switch x) => x.interactable);
                if (last != null)
                {
                    this.NotifySwitchOn(last);
                }
            }
        }
        private void ValidateSwitchIsInGroup(Switch swh)
        {
            if (!swh.IsActive())
            {
                return;
            }
            if (swh == null || !this.SwitchesList.Contains(swh))
            {
                throw new ArgumentException(string.Concat(new object[]
                {
                    "Switch ",
                    swh,
                    " is not part of SwitchGroup ",
                    this
                }));
            }
        }
        public void NotifySwitchOn(Switch swh)
        {
            this.ValidateSwitchIsInGroup(swh);
            // The target's On is set only if it is not already on, while every other switch has On
            // set to false even if it is already off.
            for (int i = 0; i < this.SwitchesList.Count; i++)
            {
                if (this.SwitchesList[i] == swh)
                {
                    if (!this.SwitchesList[i].On)
                    {
                        this.SwitchesList[i].On = true;
                    }
                }
                else
                {
                    this.SwitchesList[i].On = false;
                }
            }
        }
        public void RegisterSwitch(Switch swh)
        {
            switch (this.m_SortType)
            {
                case SwitchGroup.eSortType.Name:
                    // A new switch goes before the first listed switch whose name compares greater
                    // under NaturalCompare, or is appended after the last one. Example: with Tab1
                    // and Tab3 listed, adding Tab2 compares -1 against Tab1 and 1 against Tab3, so
                    // Tab2 is inserted at index 1.
                    if (this.SwitchesList.Count == 0)
                    {
                        this.SwitchesList.Add(swh);
                    }
                    else if (!this.SwitchesList.Contains(swh))
                    {
                        for (int i = 0; i < this.SwitchesList.Count; i++)
                        {
                            if (SwitchGroup.NaturalCompare(this.SwitchesList[i].name, swh.name, true) > 0)
                            {
                                this.SwitchesList.Insert(this.SwitchesList.IndexOf(this.SwitchesList[i]), swh);
                                break;
                            }
                            if (this.SwitchesList[this.SwitchesList.Count - 1] == this.SwitchesList[i])
                            {
                                this.SwitchesList.Add(swh);
                                break;
                            }
                        }
                    }
                    break;
                case SwitchGroup.eSortType.Hierarchy:
                    if (this.m_trParent == null)
                    {
                        this.m_trParent = swh.transform.parent;
                    }
                    if (this.SwitchesList.Count == 0)
                    {
                        this.SwitchesList.Add(swh);
                    }
                    else if (!this.SwitchesList.Contains(swh))
                    {
                        // Finds the sibling index j of swh, then inserts swh before the first
                        // later sibling that is already listed. It is appended when it is the last
                        // child or no later sibling is listed. If swh is not a child of
                        // m_trParent, it is not added.
                        for (int j = 0; j < this.m_trParent.childCount; j++)
                        {
                            if (this.m_trParent.GetChild(j) == swh.transform)
                            {
                                if (j == this.m_trParent.childCount - 1)
                                {
                                    this.SwitchesList.Add(swh);
                                    break;
                                }
                                for (int k = j + 1; k < this.m_trParent.childCount; k++)
                                {
                                    if (this.SwitchesList.Find((Switch x) => x.transform == this.m_trParent.GetChild(k)) == null)
                                    {
                                        if (k == this.m_trParent.childCount - 1)
                                        {
                                            this.SwitchesList.Add(swh);
                                            break;
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        this.SwitchesList.Insert(this.SwitchesList.FindIndex((Switch x) => x.transform == this.m_trParent.GetChild(k)), swh);
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    break;
                default:
                    // Each new switch goes to index 0, so the list ends up in reverse registration
                    // order; a switch already listed is ignored.
                    if (!this.SwitchesList.Contains(swh))
                    {
                        this.SwitchesList.Insert(0, swh);
                    }
                    break;
            }
        }
        public void UnregisterSwitch(Switch swh)
        {
            if (this.SwitchesList.Contains(swh))
            {
                this.SwitchesList.Remove(swh);
            }
        }
        public bool AnySwitchesOn()
        {
            return this.SwitchesList.Find((Switch x) => x.On) != null;
        }
        public List<Switch> ActiveSwitches()
        {
            // Returns null for an empty group, but an empty list when no switch is active,
            // interactable and on.
            if (this.SwitchesList == null || this.SwitchesList.Count == 0)
            {
                return null;
            }
            List<Switch> list = new List<Switch>();
            for (int i = 0; i < this.SwitchesList.Count; i++)
            {
                if (this.SwitchesList[i].IsActive() && this.SwitchesList[i].interactable && this.SwitchesList[i].On)
                {
                    list.Add(this.SwitchesList[i]);
                }
            }
            return list;
        }
        public void SetAllSwitchesOff()
        {
            // AllowSwitchOff is forced to true while the switches are turned off and restored
            // afterwards, so anything that reads it during the loop sees true.
            bool allowSwitchOff = this.m_AllowSwitchOff;
            this.m_AllowSwitchOff = true;
            for (int i = 0; i < this.SwitchesList.Count; i++)
            {
                this.SwitchesList[i].On = false;
            }
            this.m_AllowSwitchOff = allowSwitchOff;
        }
        /// <summary>
        /// Compares characters at the same index, walking from the end of the shorter string back
        /// to 0, and clears the result on each mismatch. What remains is the run of equal
        /// characters from index 0 up to the first mismatch. With bNoInteger, equal digits also
        /// clear the result until a non-digit matches. Example: Item10 vs Item12 gives Item rather
        /// than Item1.
        /// </summary>
        public static string CommonSubString(string strA, string strB, bool bNoInteger = false)
        {
            string commonSub = "";
            for (int i = Mathf.Min(strA.Length, strB.Length) - 1; i >= 0; i--)
            {
                if (strA[i] == strB[i])
                {
                    // 48 and 57 are the character codes of '0' and '9'.
                    if (!bNoInteger || Convert.ToInt32(strA[i]) < 48 || Convert.ToInt32(strA[i]) > 57)
                    {
                        commonSub = strA[i] + commonSub;
                        if (bNoInteger && (Convert.ToInt32(strA[i]) < 48 || Convert.ToInt32(strA[i]) > 57))
                        {
                            bNoInteger = false;
                        }
                        continue;
                    }
                }
                commonSub = "";
            }
            return commonSub;
        }
        /// <summary>
        /// Strips the common prefix, then compares the two remainders as integers; when either is
        /// not an integer, string.Compare decides. With bParentheses, a trailing ')' is dropped
        /// from both strings when each has more than one character past the prefix. Example: Tab(2)
        /// vs Tab(10) share the prefix Tab(, leave 2 and 10, and give -1.
        /// </summary>
        public static int NaturalCompare(string strA, string strB, bool bParentheses = false)
        {
            string commonSub = SwitchGroup.CommonSubString(strA, strB, true);
            if (string.IsNullOrEmpty(commonSub) && (commonSub.Equals(strA) || commonSub.Equals(strB)))
            {
                return string.Compare(strA, strB);
            }
            int length = commonSub.Length;
            if (bParentheses && strA.Length - length > 1 && strB.Length - length > 1 && strA.Substring(strA.Length - 1).Equals(")") && strB.Substring(strB.Length - 1).Equals(")"))
            {
                strA = strA.Substring(0, strA.Length - 1);
                strB = strB.Substring(0, strB.Length - 1);
            }
            int numA = SwitchGroup.ConvertToInt(strA.Substring(length));
            int numB = SwitchGroup.ConvertToInt(strB.Substring(length));
            if (numA == -1 || numB == -1)
            {
                return string.Compare(strA, strB);
            }
            if (numA > numB)
            {
                return 1;
            }
            return -1;
        }
        /// <summary>
        /// Returns -1 for null, empty or non-integer text, and NaturalCompare treats -1 as not a
        /// number.
        /// </summary>
        public static int ConvertToInt(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return -1;
            }
            int result;
            if (int.TryParse(str, out result))
            {
                return result;
            }
            return -1;
        }
    }
}
