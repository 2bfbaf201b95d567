/*
 * Kinds of reward that JsonS7RankReward.Parse assigns to each rank reward.
 */
using UnityEngine;

namespace Season7
{
    public enum S7RewardType
    {
        Gold,
        Gem,
        Coin,
        Item,
        Score,
    }
}
