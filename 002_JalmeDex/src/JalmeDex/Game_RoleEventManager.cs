/*
 * Gives each role one hub of C# events for combat moments such as attacks, misses, hits, kills,
 * death, skill cast and finish, buff end and update, cast-object hits, summons and resist checks.
 * Perk components subscribe with += in their IaddEvt and detach with -= in IremoveEvt, while
 * combat code calls the matching public method to raise the event. An event can only be invoked
 * from inside its own class, so these methods are how outside code fires them. Each method checks
 * for subscribers first and does nothing when there are none.
 */
using System;

namespace JalmeDex
{
    /// <summary>
    /// 角色事件管理器
    /// </summary>
    public class Game_RoleEventManager
    {
        #region 事件

        #region death 永久释放
        // 目标，技能
        public event Action<Game_Role, Game_RoleSkill> _onAtk;
        // 目标，技能
        public event Action<Game_Role, Game_RoleSkill> _onMiss;
        // 释放者，技能
        public event Action<Game_Role, Game_RoleSkill> _byMiss;
        // 释放者，技能
        public event Action<Game_Role, Game_RoleSkill> _byAtk;
        // 目标，技能，命中信息
        public event Action<Game_Role, Game_RoleSkill, stHitExtraInfo> _onHit;
        // 释放者，技能，命中信息
        public event Action<Game_Role, Game_RoleSkill, stHitExtraInfo> _byHit;
        // 目标，技能
        public event Action<Game_Role, Game_RoleSkill> _onKill;
        // 击杀者，技能
        public event Action<Game_Role, Game_RoleSkill> _onDead;
        // 技能
        public event Action<Game_RoleSkill> _onCastSkill;
        // 技能
        public event Action<Game_RoleSkill> _onFinishSkill;
        // buff
        public event Action<Game_RoleBuff> _onbuffEnd;
        // buff
        public event Action<Game_RoleBuff> _onBuffUpdate;
        // 释放物，目标
        public event Action<Game_CastObj, Game_Role> _onCastHit;
        // 释放物，命中状态
        public event Action<Game_CastObj, HitState> _onCastHitState;
        // 召唤变牺牲，原spawn，新spawn
        public event Action<Game_Role, Game_Role> _onSummonSameSacrificial;
        // 召唤释放，召唤物，技能
        public event Action<Game_Role,Game_RoleSkill> _onSummonGenerate;
        // 同时召唤，召唤物，技能，召唤数
        public event Action<Game_Role, Game_RoleSkill, int> _onSummonTogether;
        // 抵抗成功，抵抗类型
        public event Action<eRolePropType> _onResistSuccess;
        // 抵抗失败，抵抗类型
        public event Action<eRolePropType> _onResistFailed;
        /// <summary>
        /// Receives only the role handed to onUpdate.
        /// </summary>
        public event Action<Game_Role> _onUpdate;
        #endregion

        #endregion

        /// <summary>
        /// Every raise method here has the same shape: return when the event has no handlers,
        /// otherwise call each subscribed handler in the order they were added. An exception thrown
        /// by one handler stops the rest from running for that call.
        /// </summary>
        public void onUpdate(Game_Role caster)
        {
            // Invoking an event that has no subscribers would throw NullReferenceException, which
            // is why each method returns early.
            if (_onUpdate == null) return;
            _onUpdate(caster);
        }
        /// <summary>
        /// Game_RolePerkEvt_OnAtk_freezeTarget listens here on its own role and centres its area
        /// hit on the first argument.
        /// </summary>
        public void onAtk(Game_Role target, Game_RoleSkill skill)
        {
            if (_onAtk == null) return;
            _onAtk(target, skill);
        }
        public void byAtk(Game_Role caster, Game_RoleSkill skill)
        {
            if (_byAtk == null) return;
            _byAtk(caster, skill);
        }
        public void onMiss(Game_Role target, Game_RoleSkill skill)
        {
            if (_onMiss == null) return;
            _onMiss(target, skill);
        }
        public void byMiss(Game_Role caster, Game_RoleSkill skill)
        {
            if (_byMiss == null) return;
            _byMiss(caster, skill);
        }
        public void onHit(Game_Role target, Game_RoleSkill skill, stHitExtraInfo extraInfo)
        {
            if (_onHit == null) return;
            _onHit(target, skill, extraInfo);
        }
        public void byHit(Game_Role caster, Game_RoleSkill skill, stHitExtraInfo extraInfo)
        {
            //释放者，技能，命中信息
            if (_byHit == null) return;
            _byHit(caster, skill, extraInfo);
        }
        public void onKill(Game_Role target, Game_RoleSkill skill)
        {
            if (_onKill == null) return;
            _onKill(target, skill);
        }
        /// <summary>
        /// The event comment names this first argument the killer, though the parameter is called
        /// caster; the two death perks in this document ignore both arguments and act on their own
        /// stored role.
        /// </summary>
        public void onDead(Game_Role caster, Game_RoleSkill skill)
        {
            if (_onDead == null) return;
            _onDead(caster, skill);
        }
        public void onCastSkill(Game_RoleSkill skill)
        {
            if (_onCastSkill == null) return;
            _onCastSkill(skill);
        }
        public void onFinishSkill(Game_RoleSkill skill)
        {
            if (_onFinishSkill == null) return;
            _onFinishSkill(skill);
        }
        /// <summary>
        /// Raises _onbuffEnd, whose lower-case b differs from this method and from _onBuffUpdate,
        /// so subscribers must use that exact field name.
        /// </summary>
        public void onBuffEnd(Game_RoleBuff buff)
        {
            if (_onbuffEnd == null) return;
            _onbuffEnd(buff);
        }
        public void onBuffUpdate(Game_RoleBuff buff)
        {
            if (_onBuffUpdate == null) return;
            _onBuffUpdate(buff);
        }
        public void onCastHit(Game_CastObj obj, Game_Role target)
        {
            if (_onCastHit == null) return;
            _onCastHit(obj, target);
        }
        public void onCastHitState(Game_CastObj obj, HitState hitState)
        {
            if (_onCastHitState == null) return;
            _onCastHitState(obj, hitState);
        }
        public void onSummonSameSacrificial(Game_Role oriSummon, Game_Role sacrificialSummon)
        {
            if (_onSummonSameSacrificial == null) return;
            _onSummonSameSacrificial(oriSummon, sacrificialSummon);
        }
        public void onSummonGenerate(Game_Role summon, Game_RoleSkill skill)
        {
            if (_onSummonGenerate == null) return;
            _onSummonGenerate(summon, skill);
        }
        /// <summary>
        /// Game_RolePerkEvt_OnSummonGenerate_together treats summonPerTotal as the number of
        /// summons per repeat and multiplies it by repeat plus one to know how many calls to
        /// expect.
        /// </summary>
        public void onSummonTogether(Game_Role summon, Game_RoleSkill skill, int summonPerTotal)
        {
            if (_onSummonTogether == null) return;
            _onSummonTogether(summon, skill, summonPerTotal);
        }
        /// <summary>
        /// Game_RolePerkEvt_OnResistSuccess_resistUp subscribes here on opposing roles only while
        /// its owner casts, whereas Game_RolePerkEvt_ResistSimilar listens to onResistFailed on its
        /// own role.
        /// </summary>
        public void onResistSuccess(eRolePropType type)
        {
            if (_onResistSuccess == null) return;
            _onResistSuccess(type);
        }
        public void onResistFailed(eRolePropType type)
        {
            if (_onResistFailed == null) return;
            _onResistFailed(type);
        }
    }
}
