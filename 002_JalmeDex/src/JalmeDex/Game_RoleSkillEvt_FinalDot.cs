/*
 * Consumes DoT debuffs on struck roles: every buff whose tag passes containWords("debuff dot")
 * gets finalDotMod(_rate) and is then deleted, and the hit effect appears only when at least one
 * such buff was found. fire plays the shout and hit sounds and notifies the caster with
 * "msg_enchant_cast". It then hits the target alone when _onlyTarget is set or the radius is below
 * 0.01. Otherwise it checks an area around the caster or the target, filtered to living roles and,
 * optionally, to an angle in front of the caster.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex;

public class Game_RoleSkillEvt_FinalDot : Game_RoleSkillEvt
{
    [SerializeField] private KeyRefGameObj[] _hitFx;
    [SerializeField] private float _rate = 1;
    [SerializeField] private eChooseTarget _posBase;
    [SerializeField] private bool _onlyTarget;
    [SerializeField] private float _checkAngle;
    [SerializeField] private bool _addColSize;

    [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndHit;
    [SerializeField] private Game_RoleAudio _sndShout;


    public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill,
        params object[] exData)
    {
        if (caster == null)
        {
            return;
        }

        Ex.fmod_play(_sndShout, caster);
        caster.notify("msg_enchant_cast", caster, target, skill, caster.rwDir);

        var radius = skill.rRunData.getProp(eRoleSkillPropType.radius);
        Ex.fmod_play(_sndHit, caster);
        // A single-target hit needs a target; without one, these checks fall through to the area
        // logic.
        if (_onlyTarget && target != null)
        {
            hitSingle(caster, target, skill);
            return;
        }

        if (radius < 0.01f && target != null)
        {
            hitSingle(caster, target, skill);
            return;
        }

        Game_Role composeTarget = null;
        // 0是自己，1是必中对象
        if (_posBase == eChooseTarget.pick_caster && key != _key_trap)
        {
            composeTarget = caster;
            if (_addColSize && target != null)
                radius += caster.rMisc._colSize + target.rMisc._colSize;
        }
        else
        {
            composeTarget = target;
        }

        if (composeTarget == null)
        {
            return;
        }

        var checkValid = new System.Func<Game_Role, bool>(delegate(Game_Role hitOne)
        {
            if (hitOne == null || !hitOne.rIsAlive)
            {
                return false;
            }

            // The angle filter applies only when _checkAngle exceeds 0.1.
            if (_checkAngle > 0.1f)
            {
                return caster.AngleBetween(hitOne, _checkAngle);
            }

            return true;
        });

        var composeTargetPos = composeTarget.rTrans.position;
        var actionOnHit = new System.Action<Game_Role, Game_Role[]>(delegate(Game_Role hitOne, Game_Role[] hitList)
        {
            hitSingle(caster, hitOne, skill);
        });

        skill.checkArea(caster, radius, composeTargetPos, checkValid, actionOnHit);
    }


    #region old

    /// <summary>
    /// Shared across calls and cleared at the start of each makeFinalDot.
    /// </summary>
    private List<string> _dotBuffRemoveList = new(3);

    private bool makeFinalDot(Game_Role caster, Game_Role target)
    {
        if (_dotBuffRemoveList.Count != 0)
        {
            _dotBuffRemoveList.Clear();
        }

        // getBuffs() yields DictionaryEntry items, so it is a non-generic dictionary; a change in
        // count after finalDotMod means the collection was modified during enumeration.
        var originalCount = target.getBuffs().Count;
        foreach (DictionaryEntry keyValuePair in target.getBuffs())
        {
            var roleBuff = keyValuePair.Value as Game_RoleBuff;
            if (roleBuff.rBuffTag.containWords("debuff dot"))
            {
                roleBuff.finalDotMod(_rate);

                var tagKey = keyValuePair.Key as string;
                _dotBuffRemoveList.Add(tagKey);

                if (originalCount != target.getBuffs().Count)
                {
                    // Leaving the loop here still runs the deletion below for the collected keys.
                    break;
                }
            }

            // If the target dies part-way through, the collected buffs are reported but not
            // deleted.
            if (target == null || !target.rIsAlive)
            {
                return _dotBuffRemoveList.Count > 0;
            }
        }

        {
            // Deletion happens only after enumeration, so the dictionary is not modified while it
            // is being walked.
            var ret = _dotBuffRemoveList.Count > 0;
            foreach (var buffTag in _dotBuffRemoveList)
            {
                target.delBuff(buffTag);
            }

            return ret;
        }
    }


    private void hitSingle(Game_Role caster, Game_Role target, Game_RoleSkill skill)
    {
        // Picks a random configured hit effect, or the skill's replacement hit effect when none is
        // configured.
        var hitFx = _hitFx.Length > 0
            ? _hitFx.randGet()._val
            : skill.getRepHitFx();
        if (makeFinalDot(caster, target))
        {
            if (hitFx.loaded != null)
                Game_ExFunc.instFxHit(skill.getRepFx(hitFx), target, caster);
        }
    }

    #endregion
}
