/*
 * Declares the seventh season's enums for chat message kinds, affix flags, record stars, rewards
 * and round results, plus a canvas contract to show and hide.
 */
using System;

namespace Season7
{
    public enum ChatMsgType
    {
        Normal,
        Phiz,
        EnemyPoint,
        FriendPoint,
        FinishBattle,
        AtMsg,
        ShareBD,
    }

    public interface IS7Canvas
    {
        void Show();
        void Hide();
    }

    /// <summary>
    /// VsRole and Player are separate bits, so both set together give 3.
    /// </summary>
    [Flags]
    public enum S7AffixBuffType
    {
        None = 0,
        VsRole = 1,
        Player = 2,
    }

    public enum S7RecordStarType
    {
        Kill,
        Valid,
        InValid,
    }

    public enum S7RewardType
    {
        Gold,
        Gem,
        Coin,
        Item,
        Score,
    }

    public enum S7RoundResultType
    {
        Win,
        Fail,
        Tie,
    }
}
