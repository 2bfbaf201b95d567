/*
 * Plain serializable containers: uncleGift pairs an item ID with a count, reward names a set of
 * gifts with sprite and text, jsonReward keeps icons and descriptions as separate string arrays.
 */
using UnityEngine;

namespace Season1
{
    [System.Serializable]
    public class uncleGift
    {
        public string _itemId;
        public int _count;
    }

    [System.Serializable]
    public class reward
    {
        public string _name;
        public gift[] _gifts;
    }

    [System.Serializable]
    public class gift
    {
        public Sprite _icon;
        public string _desc;
    }

    [System.Serializable]
    public class jsonReward
    {
        public string name;
        public string[] icon;
        public string[] desc;
    }
}
