/*
 * Holds box resources in a scriptable asset loaded on first access and picks icons and buffs from
 * one of two sets by floor. SBoxDao is a thin way to change the saved box counts. Floors up to and
 * including 200 use the small sets; higher floors use the big ones.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace SBox
{
    [System.Serializable]
    public class SBoxBuffSetDomain
    {
        public RefGameObject buffRef;
        public SBoxBuffType type;
    }

    [CreateAssetMenu(fileName = "SBoxResConfig", menuName = "Season/SBox/SBoxResConfig")]
    public class SBoxResConfig : ScriptableObject
    {
        private static SBoxResConfig _instance;

        public static SBoxResConfig instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ResLoader.Load<SBoxResConfig>("Config_SBox/SBoxResConfig");
                }
                return _instance;
            }
        }

        public SBoxTower boxTower;

        [Header("200层以前的宝箱buff")]
        public SBoxBuffSetDomain[] smallBuffs;

        [Header("200层以后的宝箱buff")]
        public SBoxBuffSetDomain[] bigBuffs;

        public Sprite[] smallIcons;
        public Sprite[] bigIcons;

        public Sprite GetIcon(int floor, int boxIndex)
        {
            if (floor <= 200)
            {
                // Example: floor 200 with box 2 returns smallIcons[2]; floor 201 returns
                // bigIcons[2].
                return smallIcons[boxIndex];
            }
            else
            {
                return bigIcons[boxIndex];
            }
        }

        public SBoxBuffSetDomain GetBuffRef(int floor, int boxIndex)
        {
            if (floor <= 200)
            {
                // An index past the end returns null rather than throwing, so a box without a buff
                // entry yields null.
                if (boxIndex < smallBuffs.Length)
                {
                    return smallBuffs[boxIndex];
                }
                else
                {
                    return null;
                }

            }
            else
            {
                if (boxIndex < bigBuffs.Length)
                {
                    return bigBuffs[boxIndex];
                }
                else
                {
                    return null;
                }
            }
        }

    }

    public class SBoxDao
    {
        public static void AddBox(int boxIndex, int count)
        {
            // Writes straight into the live entity behind SBoxData.Data; it is stored on the next
            // save.
            SBoxData.Data.boxCounts[boxIndex] += count;
        }

        public static void ClearBox()
        {
            SBoxData.Data.Clear();
        }

    }
}
