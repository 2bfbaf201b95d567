/*
 * Item identifier strings for season six: a hoe, four ore grades and three battle items. The ore
 * IDs are numbered 1 to 4, while the ore keys in S6LanguageUtil take a zero-based index and add
 * one.
 */
namespace Season6
{
    public class S6ItemNameConst
    { 
        // 锄头，用来探索挖矿的
        public const string HOE = "s6_hoe";
    
        // 矿
        public const string ORE1 = "s6_ore1";
        public const string ORE2 = "s6_ore2";
        public const string ORE3 = "s6_ore3";
        public const string ORE4 = "s6_ore4";

        // 战斗道具
        public const string DRILLBIT = "s6_drillBit";              // 钻头
        public const string BOMB = "s6_bomb";                      // 炸弹
        public const string SWEEPCARD = "s6_sweepCard";            // 探测卡
    }
}
