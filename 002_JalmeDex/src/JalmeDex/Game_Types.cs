/*
 * Shared game types: role and skill interfaces, static lists for one summon skill, serializable
 * property structs filled from Unity data, and enums for buffs, hits, loot, guides and progress.
 * The property structs pair a type enum with a value or a min and max range. The check structs
 * name a property, an operator from eCheckOp, and a base property with a rate. The interfaces
 * declare callbacks for cast objects, conditions, environment, weather, perks and message checks
 * without implementations.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 邪灵桌子获取图腾Skill
/// </summary>
public interface IRoleSkill_SoulTotem
{
    void onSumTrap(JalmeDex.Game_Role totem);
    string GetTotemPath();
}

namespace JalmeDex
{
    ///<summary>
    ///角色状态接口
    /// </summary>
    public interface IGame_RoleState
    {
        CommonCode.RefGameObject[] GetSkillLocked();
        CommonCode.RefGameObject[] GetSkillHide();
    }

    public enum ServerState
    {
        waitCheck,
        Ready,
        Error,
        Maintain,
        CheckGate,
    }

    /// <summary>
    /// The state lives in static fields, so it is shared by every caller for the life of the
    /// program; the lists start empty and the flag starts false.
    /// </summary>
    public static class Game_RoleSkill_S4_SumEnemy
    {
        public static List<Game_Role> rwGhostList = new List<Game_Role>();

        public static List<Game_Role> rwEliteList = new List<Game_Role>();

        public static bool rwTempleActive = false;
    }

    /// <summary>
    /// 技能属性
    /// </summary>
    [System.Serializable]
    public struct Game_RoleSkill_Property
    {
        public eRoleSkillPropType _type;
        [SerializeField]
        public float _val;
    }

    /// <summary>
    /// 属性极限值
    /// </summary>
    [System.Serializable]
    public struct Game_RoleSkill_Property_Limit
    {
        public eRoleSkillPropType _type;
        [SerializeField]
        public float _minVal;
        [SerializeField]
        public float _maxVal;
    }

    // 前置检查右侧属性配置
    [System.Serializable]
    public struct Game_RoleSkillCheckProp
    {
        public eRoleSkillPropType _rtPropType;
        public eCheckOp _checkOp;
        public eRoleSkillPropType _basePropType;
        public float _baseRate;
    }

    // 前置检查AOE目标数量
    [System.Serializable]
    public struct Game_RoleSkillCheckAoeNum
    {
        public eCheckOp _checkOp;
        public int _num;
    }
    /// <summary>
    /// Values are explicit from 0 to 5, with Enchant at 5 after Other, so existing stored numbers
    /// keep their meaning.
    /// </summary>
    [System.Serializable]
    public enum ItemGroup
    {
        None = 0,
        Equip = 1,
        Rune = 2,
        Smelt = 3,
        Other = 4,
        Enchant = 5
    }

    // 前置检查属性
    [System.Serializable]
    public struct Game_RoleCheckProp
    {
        public eRolePropType _rtPropType;
        public eCheckOp _checkOp;
        public eRolePropType _basePropType;
        public float _baseRate;
    }

    // 人物属性比较 比较值的时候的权重
    [System.Serializable]
    public struct Game_RoleCmpProp
    {
        public eRolePropType _casterPropType;
        public float _casterRate;

        public eCheckOp _checkOp;

        public eRolePropType _targetPropType;
        public float _targetRate;
    }

    /// <summary>
    /// 人物属性
    /// </summary>
    [System.Serializable]
    public struct Game_Role_Property
    {
        public eRolePropType _type;
        [SerializeField]
        public float _val;

        /// <summary>
        /// Sets both fields at once; the parameterless default instead leaves _type at its zero
        /// value and _val at 0.
        /// </summary>
        public Game_Role_Property(eRolePropType type, float val)
        {
            _type = type;
            _val = val;
        }
    }

    /// <summary>
    /// 特殊状态: the value of one special status; of two settings of a type the higher _sortOrder
    /// wins.
    /// </summary>
    [System.Serializable]
    public struct Game_Role_SpStatusProperty
    {
        public eRoleSpStatusPropType _type;
        public string _val;
        public int _sortOrder;
    }

    // 技能属性转角色属性: _from of the caster's skill times _fromRate, applied with _op to _to of
    // the caster (pick_caster) or of the target
    [System.Serializable]
    public struct Game_SkillPropToRole
    {
        public eChooseTarget _toRole;
        public eRoleSkillPropType _from;
        public float _fromRate;
        public eOp _op;
        public eRolePropType _to;
    }

    /// <summary>
    /// Holds a range for one property; the struct itself does not check that _min is not above
    /// _max.
    /// </summary>
    [System.Serializable]
    public struct Game_Role_PropertyRand
    {
        public eRolePropType _type;
        public float _min;
        public float _max;
    }

    [System.Serializable]
    public struct Game_Role_Property_Limit
    {
        public eRolePropType _type;
        public float _minVal;
        public float _maxVal;
    }

    /// <summary>
    /// none is 0 and the elements follow as 1 to 4, so an element's value here differs from
    /// eElemType (fire 0) and eDamageType (fire 3).
    /// </summary>
    public enum eBuffResistType
    {
        none = 0,        //无抗性
        fire,            //火属抗性
        ice,             //冰属抗性
        thunder,         //雷属抗性
        poison,          //毒属抗性
        faint,           //眩晕抗性
    }

    /// <summary>
    /// 英雄Buff 威力与属性间的换算系数
    /// </summary>
    public enum eBuffScaleWithProp
    {
        power = 0,      //威力
        overlap,        //覆盖时机 //可叠加次数
    }

    /// <summary>
    /// notHit is 0, so an unset result reads as not hit.
    /// </summary>
    public enum eHitType
    {
        notHit = 0,          //未命中
        hit,                 //命中
        miss,                //闪避
        kill,                //击杀
    }

    /// <summary>
    /// 挂载类型
    /// </summary>
    public enum eAddBuffFunction
    {
        clearBuff = 0,      //消除挂载
        randomBuff,         //随机挂载
        refreshBuff,        //刷新挂载
        passBuff,           //穿透挂载
    }

    /// <summary>
    /// old is 0 and the rest count up to addGoblinWithRadius = 6.
    /// </summary>
    public enum eAddBuffWithDateType
    {
        //旧版
        old = 0,
        addBuffWithExTargetList,
        addBuffWithBuffTagList,
        addBuffWithTargetStackArrow,
        //召唤
        addBuffWithSummonType,
        //玩家生命降低，敌人buff 伤害上升
        addBuffWithCasterHpRate,
        addGoblinWithRadius,
    }

    public enum ArenaWeekBuffType
    {
        Player,
        VsRole,
        Both,
    }

    /// <summary>
    /// The values are explicit from 0 to 2, so they are fixed against reordering.
    /// </summary>
    public enum SimulateAIType
    {
        Attack = 0,
        Defense = 1,
        Escape = 2,
    }

    /// <summary>
    /// This enum is internal, so only this assembly can use it.
    /// </summary>
    internal enum LevelStart
    {
        passedLevel,        //最远关卡
        currentLevel,       //当前关卡
        lockLevel,          //进度关卡
    }

    /// <summary>
    /// It has the same members in the same order as SCompet.SCGameMode, so both give RogueLike 0
    /// and Trial 1.
    /// </summary>
    public enum SCompetMode
    {
        RogueLike,              //搜打撤
        Trial,                  //兵棋推演
    }

    public enum AccountBindState
    {
        Success,          //绑定成功
        Fail,             //绑定失败
        TrySignIn,        //尝试登录
        MultBind,         //多重绑定
    }

    public enum ShopCardItemType
    {
        equip,
        rune,
        book,
        enchant,
        smelt,
        voucher,
        gold,
        gem,
        coin,
    }

    /// <summary>
    /// Starts at 1, so the default 0 matches no member.
    /// </summary>
    public enum LootExType
    {
        SmeltStone = 1,
        EnchantMat = 2,
        Voucher = 3,
        BossCard = 4,
        DungeonShard = 5,
        Rune = 6,
    }

    /// <summary>
    /// The values run from 1 to 9, so the default 0 matches no member.
    /// </summary>
    public enum LootType
    {
        Main = 1,
        Shop = 2,
        Dungeon = 3,
        Season = 4,
        SeasonRace = 5,
        chest_rune_low = 6,
        chest_rune_high = 7,
        chest_mat_low = 8,
        chest_mat_high = 9,
    }

    public enum GuideOpType
    {
        NoOp,
        AllArea,
        OpArea,
        NonOpArea
    }

    /// <summary>
    /// Each side uses the same layout: left is 0 to 3 and right is 10 to 13, so value % 10 gives
    /// the same spot on either side (LeftCenter_Up 2, RightCenter_Up 12).
    /// </summary>
    public enum GuidePos
    {
        LeftUp = 0,
        LeftDown = 1,
        LeftCenter_Up = 2,
        LeftCenter_Down = 3,
        RightUp = 10,
        RightDown = 11,
        RightCenter_Up = 12,
        RightCenter_Down = 13,
    }

    /// <summary>
    /// Takes an item string and returns a bool plus three out values, an icon and two localization
    /// keys; as out parameters, every implementation must assign all three on every path.
    /// </summary>
    public delegate bool UIBossTreasureItemProxy( string itemStr
        , out UnityEngine.Sprite icon , out string nameLocalKey  , out string desLocalKey );
    /// <summary>
    /// Lock is 0, so a default progress value reads as locked.
    /// </summary>
    public enum ProgressState
    {
        Lock,
        Active,
        Complete,
    }
    /// <summary>
    /// Locked is 0, so a default status is Locked.
    /// </summary>
    public enum UI_NYearBossItemStatus { Locked, UnLock , Finished }
    public interface IUi_topNavBarTab
    {
        void ShowTab();
        void HideTab();
    }
    /// <summary>
    /// With no access modifier this struct is internal to its assembly.
    /// </summary>
    [System.Serializable]
    struct InfoDependOnMonster
    {
        public float _backDistance;
        public float _fallHeight;
    }

    public interface ICastObjExtraAction
    {
        eCastObjExtraAction IType();
        void IExtraAction(Game_CastObj castObj, Game_Role target);
    }

    public interface IGame_ConditionCheck_ExMsg
    {
        bool ICheckExMsgCondition(params object[] rawData);
    }

    public interface IGame_ConditionCheck_Role
    {
        eRoleCheck IChooseRole();
        bool ICheckRoleCondition(Game_Role role, Game_Role otherOne);
    }

    interface IGame_Env
    {
        void destroy();
        void setChase(Transform trans);
        float getBright();
        void setBright(float val);
    }

    public interface IGame_RoleSkill_UseCondition
    {
        bool canUse(params object[] rawData);
    }

    public interface IGame_Weather
    {
        void start();
        void end(Action endFunc);
        void del();
    }

    public interface ILightExTween
    {
        int getLv();
        void kill();
        void setColorType(string key);
    }

    public interface IPerkEvt
    {
        void IaddEvt(Game_Role role, Game_RoleSkill skill);
        void IremoveEvt();
    }

    public interface IReciveMsgCondition
    {
        bool Check(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData);
    }

    public interface IReciveMsgCondition_EndFire
    {
        void OnEndFire();
    }

    public interface IRecoveryArrow
    {
        Vector3 rwDir { get; set; }
        void Run();
    }

    public interface IRoleSkill_RecycleCast
    {
        void RecycleCast(Game_CastObj castObj);
    }
}
