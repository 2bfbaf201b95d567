/*
 * Input declarations: a runnable product interface, two named string constants, and the actions a
 * player can trigger, each with a fixed number.
 */
using Rewired;
using UnityEngine;
using JalmeDex;

public interface IProductCustom : CommonCode.IProduct
{
    void run();
}

public static class InputConst
{
    public const string Default = "Default";
    public const string Menu = "Menu";
}

public enum EInputAction
{
    /// <summary>
    /// None is -1 so it never collides with a real action. Values 24 to 72 and 76 have no member,
    /// and the last block is listed out of numeric order, with 75 before 73.
    /// </summary>
    None = -1,
    Menu = 0,                  // htb
    Pack = 1,                  // btr
    Perk = 2,                  // BookWitch
    Forge = 3,                 // anvil
    Warehouse = 4,             // warehouse
    Potion = 5,                // medicine
    Ghost = 6,                 // mon
    Guild = 7,                 // guild
    Season = 8,                // S3_year_2023
    Journal = 9,              // mission_journal
    Handbook = 10,             // fkd
    Task = 11,                 // SC_Task
    Event = 12,                // maze
    KnightProof = 13,          // FamousBook
    Shop = 14,                 // shop
    Help = 15,                 // help

    //SetSkill
    Skill_1 = 16,
    Skill_2 = 17,
    Skill_3 = 18,
    Skill_4 = 19,
    Skill_5 = 20,
    Skill_6 = 21,
    SummonSkill_1 = 22,
    SummonSkill_2 = 23,

    //Panel内部
    LegendPropForge = 75,
    BDRecommendation = 77,
    Skin = 78,
    SpecialSkill = 79,

    ExitMenu = 73,
    Exit = 74,
}
