/*
 * Keeps the inherited firing flow and changes only projectile setup, passing _bounceRate and
 * _bounceCount into each Game_CastObj's init along with the usual role, target, skill, direction
 * and skip target.
 */
using System;
using FMODUnity;
using Shimmer;
using UnityEngine;
using CommonCode;
using Object = UnityEngine.Object;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_CastBounceBall : Game_RoleSkillEvt_Cast
    {
        [Header("-exData-")]
        [SerializeField] private float _bounceRate = 0.6f; //逐级的伤害递减系数
        [SerializeField] private int _bounceCount = 1; //弹跳次数
        
        
        protected override void castObjInit(Game_CastObj cast, Game_Role target, Vector3 dir, Game_Role skipOne = null) {
            cast.init(_role, target, _skill, dir, skipOne, _bounceRate, _bounceCount);
        }
    }
}
