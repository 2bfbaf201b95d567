/*
 * Game enums for items, properties, layers, equipment, checks, animation, AI, damage, events and
 * map state. Most of them count up from 0 by default, so their order is their stored value. eLayer
 * and eItemEquipType pin their values. eLayerBit and eCheckLayer turn layer indices into bit masks
 * that combine with bitwise or.
 */
namespace JalmeDex
{
    /// <summary>
    /// 手法分类
    /// </summary>
    public enum eItemType
    {
        /// <summary>
        /// Only the first member is numbered; the rest follow as 1 to 8, so skin is 7 and other is
        /// 8.
        /// </summary>
        goods = 0,    //道具
        equip,      //装备
        rune,       //符文
        book,        //技能书
        enchant,//附魔
        smelt,//熔炼
        medicine,//活力药剂
        skin,       // 皮肤
        other,
    }

    /// <summary>
    /// 属性类型
    /// </summary>
    public enum GetPropType
    {
        none = 0,    //无
        limit,       //“当前rate”不超过上限值
        noLimit      //无上限（客户端用这个）
    }

    /// <summary>
    /// 存储-手法背包界面分类
    /// </summary>
    public enum eBackPack_PageType
    {
        all = 0,
        equip,
        rune,
    }

    /// <summary>
    /// Values lie in 0 to 31, the range a 32-bit mask can hold, which eLayerBit relies on; 6, 7 and
    /// 13 to 27 have no member.
    /// </summary>
    public enum eLayer
    {
        scene = 0,
        fx = 1,
        ray = 2,
        none = 3,
        water = 4,
        ui = 5,
        team_0 = 8,
        team_1 = 9,
        check_0 = 10,
        check_1 = 11,
        check_all = 12,
        uiSelect = 28,
        scene_air = 29,
        dark = 30,
        voidness = 31
    }

    /// <summary>
    /// Each member is one bit, 1 shifted by its eLayer index, so team_0 is 1 &lt;&lt; 8 = 256 and
    /// masks combine with |. The none layer is called empty here. voidness is 1 &lt;&lt; 31, which
    /// sets the sign bit of the int and so is negative.
    /// </summary>
    [System.FlagsAttribute]
    public enum eLayerBit
    {
        scene = 1 << eLayer.scene,
        fx = 1 << eLayer.fx,
        ray = 1 << eLayer.ray,
        empty = 1 << eLayer.none,
        water = 1 << eLayer.water,
        ui = 1 << eLayer.ui,
        team_0 = 1 << eLayer.team_0,
        team_1 = 1 << eLayer.team_1,
        check_0 = 1 << eLayer.check_0,
        check_1 = 1 << eLayer.check_1,
        check_all = 1 << eLayer.check_all,
        scene_air = 1 << eLayer.scene_air,
        dark = 1 << eLayer.dark,
        voidness = 1 << eLayer.voidness,
    }

    /// <summary>
    /// Only none is numbered; the rest count up to oneAndTwo = 4.
    /// </summary>
    public enum eEquipWpStatus
    {
        none = 0,   //无装备武器
        one_hand,  //单手武器
        other_hand,//双手武器其中一手
        two_hand,   //双手武器
        oneAndTwo,    //手中武器同时拥有单手装备栏的和双手装备栏的效果
    }

    /// <summary>
    /// Reuses the team bits of eLayerBit, so team_0 is 256, team_1 is 512, and both together give
    /// 768.
    /// </summary>
    [System.FlagsAttribute]
    //逻辑层
    public enum eCheckLayer
    {
        team_0 = eLayerBit.team_0,
        team_1 = eLayerBit.team_1,
    }

    public enum eCheckPosBase
    {
        caster = 0,     //施法者身位
        target,         //目标者身位
        exPos,          //指定世界坐标
        allTeam         //全队
    }

    // 枚举 - 动画类型
    [UnityEngine.SerializeField]
    public enum eAniType
    {
        stand = 0,
        move,
        dead,
        attack,
    }

    public enum eAniTypeBase
    {
        stand = 0,
        move,
        attack,
        hitFly,
        rise,
    }

    public enum eFatalState
    {
        whatever = 0,   //无所谓致命危险
        have,       //有致命危险
        no,         //无致命危险
    }

    /// <summary>
    /// 技能获取方式
    /// </summary>
    [System.Serializable]
    public enum eAwardType
    {
        /// <summary>
        /// Numbering starts at 1, so a default 0 value matches no member.
        /// </summary>
        confirm = 1,    //确定
        optional,       //可选
    }

    public enum eBossEnterType
    {
        rise = 0,
        fall,
        jump,
        fly,
        move,
    }

    public enum eCheckType
    {
        gold = 0,   //金币
        gem,        //钻
        coin,       //点券
        Item,
        shard,      //碎片(boss)
        rebelGift,
    }

    /// <summary>
    /// NoInit is first, so a field left at its default value reads as NoInit.
    /// </summary>
    public enum AI_State_Type
    {
        NoInit,
        Idle,
        Move,
        Action,
        Stun,
        Freeze,
        Block,
        Taunt,
    }

    /// <summary>
    /// With no access modifier this enum is internal to its assembly, as are eConditionCode and
    /// eFlashMoveType.
    /// </summary>
    enum AniBoxName
    {
        ani_lowFree,
        ani_lowPay,
        ani_highPay,
        ani_highFree,
    }

    public enum EndlessEventMod
    {
        Bless,
        Cage,
        SpaceRoom,
        SpecialGhost,
        BossCard,
        Exp,
        FloorChest,
    }

    public enum MonType
    {
        Normal,
        Strengthen,
        Elite,
    }

    public enum eAIActionType
    {
        none = 0,
        attackBase,
        attackSkill,
        defense,
        assist,
        go,
        escape,
        follow,
        backTerrain,
    }

    public enum eCastObjExtraAction
    {
        hit,
        end,
        init,
    }

    /// <summary>
    /// These are the compare operators referenced by the check and compare structs in
    /// Game_Types.cs.
    /// </summary>
    public enum eCheckOp
    {
        equal,
        not_equal,
        over,
        over_equal,
        below,
        below_equal,
    }

    public enum eChooseTarget
    {
        pick_caster,
        pick_target,
        last_cast_pos,
    }

    public enum eChoseArea
    {
        area,
        all,
    }

    public enum eChoseOne
    {
        none,
        radom,
        closest,
        farthest,
    }

    public enum eChoseType
    {
        ally,
        enemy,
        both,
    }

    enum eConditionCode
    {
        isMoving,
        isOutBattle,
        isBattle,
        isOutMove,
    }

    public enum eDamageType
    {
        anyType,
        phy,
        mana,
        fire,
        ice,
        thunder,
        poison,
    }

    public enum eElemPropSufDesc
    {
        minCharges,
        maxCharges,
        chargeDuration,
        chargeModProp,
    }

    /// <summary>
    /// Lists the same four elements as eDamageType but in another order and from 0, so fire is 0
    /// here and 3 there, and thunder and poison swap places; map between them by name.
    /// </summary>
    public enum eElemType
    {
        fire,
        ice,
        poison,
        thunder,
    }

    public enum eEventType
    {
        onAtk,
        byAtk,
        onMiss,
        byMiss,
        onHit,
        byHit,
        onKill,
        onDead,
        onUpdate,
    }

    public enum eExShowUIStatus
    {
        ghost_mon,
        ghost_boss,
    }

    enum eFlashMoveType
    {
        to_target,
        to_targetBack,
        to_front,
        to_back,
        to_rand,
        to_targetPos,
    }

    public enum eFlyFallType
    {
        dir,
        toTarget,
        randFall,
        self,
        gravity,
    }

    public enum eFxType
    {
        normal,
        aoe,
        hit,
        buff,
        other,
    }

    public enum eGameMode
    {
        Dungeon,
        Arena,
        S6,
        S4,
        S3,
        SeasonRace,
    }

    public enum eGame_Level_Change
    {
        jumpFall,
        baseLoading,
        teleport,
        blackScreen,
        blackScreenArena,
        Direct,
    }

    public enum eGame_RolePropChange_FromType
    {
        curVal,
        curRate,
        changeVal,
        changeRate,
    }

    public enum eGhostType
    {
        move,
        merge,
        hitWeb,
        atkdef,
        atkspd,
    }

    public enum eGridDir
    {
        up,
        right,
        down,
        left,
    }

    public enum eItemEquipType
    {
        // No equipment slot: the loot filter's "two-handed or untyped" pick.
        null_dontHave = -1,
        /// <summary>
        /// With null_dontHave at -1, hand_one starts at 0 and hand_two ends at 6.
        /// </summary>
        hand_one,
        hand_other,
        body,
        head,
        feet,
        misc,
        hand_two,
    }

    /// <summary>
    /// Default numbering runs from normal 0 to unique 5, so comparing values orders qualities by
    /// this declaration order.
    /// </summary>
    public enum eItemQuality
    {
        normal,
        masterwork,
        perfect,
        epic,
        legend,
        unique,
    }

    public enum eKillType
    {
        normal,
        blunt,
        pierce,
        chop,
        slash,
        fire,
        ice,
        thunder,
        poison,
        dark,
        timeOut,
        sumoSA,
    }

    public enum eMapNodeState
    {
        normal,
        select,
        complete,
    }
}
