/*
 * Declares serializable data shapes with no behaviour. Curves is a pool of AnimationCurves for
 * floating text, motion and UI timing. Json_MonExPower carries a type name, a level list and hp,
 * damage, def and attack multipliers. MonExPowerCfg groups MonExPowerGroup entries, and each entry
 * pairs a Vector2Int level range with the same four multipliers.
 */
using CommonCode;
using JalmeDex;
using System;
using UnityEngine;

/// <summary>
/// 曲线池
/// </summary>
[Serializable]
public class Curves
{
    public AnimationCurve _hitMsgCurve;          // 伤害飘字
    public AnimationCurve _hitMsgTimeCurve ;     // 伤害飘字时间(延长条件)

    public AnimationCurve _riseMsgCurve;         // 升星飘字大小
    public AnimationCurve _riseMsgXCurve;        // 升星飘字位置

    public AnimationCurve _fatalMsgCurve;        //重击飘字

    public AnimationCurve _missMsgCurve;         // miss飘字
    public AnimationCurve _missMsgEndCurve;      // miss结束飘字

    public AnimationCurve _defCurve;             // 默认
    public AnimationCurve _pushPosCurve;         // 弹幕位置
    public AnimationCurve _flyPosCurve;          // 飞弹位置
    public AnimationCurve _slipPosCurve;         // 滑动位置

    public AnimationCurve _roleRotCurve;         // 角色旋转(hit攻击)
    public AnimationCurve _roleHitCurve;         // 角色受击角度
    public AnimationCurve _killBossTimeCurve;    // 杀boss时资源拉取曲线
    public AnimationCurve _buffIconStartCurve;   // buff图标出现曲线
    public AnimationCurve _buffIconEndCurve;     // buff图标结束曲线
    public AnimationCurve _dropGoldRotCurve;
    public AnimationCurve _bossJumpCurve;
    public AnimationCurve _scrollStopCurve;
}

/// <summary>
/// 关卡怪物额外强化配置 
/// </summary>
public class Json_MonExPower
{
    public string _type;
    public int[] _levels;
    /// <summary>
    /// The initializers set the hp, damage and def multipliers to 0.45, 0.3 and 0.15; the attack
    /// multiplier starts at 0.
    /// </summary>
    public float _ex_hp_x = 0.45f;
    public float _ex_damage_x = 0.3f;
    public float _ex_def_x = 0.15f;
    public float _ex_atk_x;
}

/// <summary>
/// 关卡怪物额外强化c#结构
/// </summary>
[Serializable]
public class MonExPowerGroup
{
    /// <summary>
    /// Hidden in the Unity inspector, so this is filled from code or serialized data rather than
    /// edited by hand.
    /// </summary>
    [HideInInspector]
    public string _id;
    public Vector2Int _rangeLevel;
    public float _ex_hp_x;
    public float _ex_damage_x;
    public float _ex_def_x;
    public float _ex_atk_x;
}

/// <summary>
/// 怪物强化组
/// </summary>
[Serializable]
public class MonExPowerCfg
{
    [HideInInspector]
    public String _name;
    [HideInInspector]
    public exPowerType _type;
    public MonExPowerGroup[] _exPowers;
}
