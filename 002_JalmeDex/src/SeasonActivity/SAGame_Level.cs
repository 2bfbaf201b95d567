/*
 * Abstract level base for season-activity modes; its Exit hook does nothing unless a subclass
 * overrides it.
 */
using System;
using UnityEngine;
using JalmeDex;
using Season2;
using CommonCode;

namespace SeasonActivity
{
    public abstract class SAGame_Level : Game_Level
    {
        /// <summary>
        /// 退出关卡
        /// </summary>
        /// <param name="onEnd">退出后的回调</param>
        public virtual void Exit(Action onEnd = null) { }
    }
}
