/*
 * Difficulty, affix, floor reward and mode enums for SCompet.
 */
namespace SCompet 
{
    public enum SCDifficultyMode
    {
        Normal,  //默认难度
        Hard,    //困难
    }

    /// <summary>
    /// Each affix target is one bit, so targets combine with |: Mon | Boss is 1 + 8 = 9, and None
    /// is 0.
    /// </summary>
    [System.FlagsAttribute]
    public enum SCAffixBuffType 
    {
        None = 0,
        Mon = 1 << 0,
        Player = 1 << 1,
        Friend = 1 << 2,
        Boss = 1 << 3
    }

    public enum SCEFloorRewardType
    {
        Gold,
        Gem,
        Coin,
        Ore1,
        Ore2,
        Ore3,
        Ore4,
        Item,
    }

    public enum SCEndlessAffixType 
    {
        Low,
        Mid,
        High,
    }

    public enum SCGameMode
    {
        RogueLike,              //搜打撤
        Trial,                  //兵棋推演
    }
}
