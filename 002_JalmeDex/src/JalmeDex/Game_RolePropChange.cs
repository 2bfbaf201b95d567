/*
 * Holds one inspector-set link from a property of a chosen source role to a property of a chosen
 * target role. It stores the read and apply rates, a cap rate, a multiply flag and whether the
 * source value is kept, and contains no logic.
 */
using UnityEngine;
using CommonCode;
using System;

namespace JalmeDex
{

/// <summary>
/// 数据控制
/// 是什么控制谁
/// </summary>
/// <remarks>
/// 这是一种双向的关系
/// 一种是A控制B，受到影响后A也能反过来改B的数据（spirit）
/// 一种是A控制B，受到影响后A不会对B造成影响的（buff级）
/// 因此对buff来说，_to不读取来控制_from
/// 对于spirit来说应该读取from和to
/// </remarks>
[Serializable]
public class Game_RolePropChange
{
    public eRolePropType _from = eRolePropType.hp;
    public eRolePropType _to = eRolePropType.hp;
    public eChooseTarget _fromRole;
    public eChooseTarget _toRole;
    public eGame_RolePropChange_FromType _fromType;
    public float _fromRate = 1f;
    public float _toRate = 1f;
    public bool _keepFromVal = true;
    public float _maxRate;
    public bool _isMul;
}
}
