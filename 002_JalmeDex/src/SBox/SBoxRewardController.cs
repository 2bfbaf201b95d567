/*
 * Buff targets and reward kinds for SBox, both numbered from 0 in declaration order.
 */
namespace SBox 
{
    public enum SBoxBuffType
    {
        Player,
        Mon,
    }

    [System.Serializable]
    public enum SBoxRewardType
    {
        Gold,
        Gem,
        Coin,
        Ore1,
        Ore2,
        Ore3,
        Ore4,
        Item,
        RandRune,
        RandEquip,
        RandMat,
    }
}
