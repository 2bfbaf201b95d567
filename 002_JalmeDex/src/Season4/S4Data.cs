/*
 * Declares special buffs as components that share an icon plus two multiline text fields, a name
 * and a description. Each subclass adds either one tuning number or nothing. For the empty
 * subclasses, the component type alone tells which buff is present, so code finds them by type
 * rather than by any value.
 */
using UnityEngine;
using CommonCode;
using Season2;
using JalmeDex;
using TMPro;
namespace Season4
{
    public class AS4SpecialBuff : MonoBehaviour
    {
        public Sprite icon;
        [Multiline]
        [SerializeField]
        public string gameName = "";
        [Multiline]
        [SerializeField]
        public string desc = "";
    }
    public class S4BattleProgressAddBuff : AS4SpecialBuff
    {
        public float percent = 5;
    }
    public class S4BattleProgressDoubleBuff : AS4SpecialBuff
    {
    }
    public class S4BattleRewardDoubleBuff : AS4SpecialBuff
    {
    }


    public class S4BossBattleDropBlessBuff : AS4SpecialBuff
    {
        public float dropAddPercent = 10;
    }
    public class S4BuffRpmAdd : AS4SpecialBuff
    {
        [Header("提升百分比")]
        public float percent = 20;
    }
    public class S4BuffShopDiscount : AS4SpecialBuff
    {
        [Header("折扣，0.95表示95折")]
        public float discount = 0.95f;
    }
    public class S4DownGenEliteBuff : AS4SpecialBuff
    {
    }
    public class S4DownGenGhostRateBuff : AS4SpecialBuff
    {
        public int minusCount = 1;
    }
    public class S4GhostMinusCountBuff : AS4SpecialBuff
    {
        public float addTime = 1;
    }
    public class S4GhostNoCrazyBuff : AS4SpecialBuff
    {
    }
    public class S4HalfPhyBuff : AS4SpecialBuff
    {
    }
    public class S4KillProgressMulBuff : AS4SpecialBuff
    {
    }
    public class S4NoElitBuff : AS4SpecialBuff
    {

    }
    public class S4NoEliteBuff : AS4SpecialBuff
    {

    }
}
