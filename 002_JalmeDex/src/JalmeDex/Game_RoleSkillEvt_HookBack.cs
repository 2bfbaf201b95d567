/*
 * Hooks enemies in a cone in front of the role, drags them along with the role, and drops them
 * where a line back to the role's starting point is blocked. The start key shows an area hint, and
 * the "da" key hides it and runs coHook. The "stop" key or the end key ends the drag, and "stop"
 * also buffs each hooked unit. _isControl and _targetList are shared by fire, the coroutine and
 * OnDestroy, which releases any units still held.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 钩拉（小偷）
    /// </summary>
    public class Game_RoleSkillEvt_HookBack : Game_RoleSkillEvt
    {
        [SerializeField] RefGameObject _hintPfb;
        [SerializeField] float _hitAngle;
       
        [SerializeField] RefGameObject _buffPfb;
        private bool _isControl;
        private Game_Role _role;
        private Game_RoleSkill _skill;
        private Game_Fx _hintFx;
        /// <summary>
        /// Units grabbed by the current hook; cleared when the drag ends.
        /// </summary>
        List<Game_Role> _targetList = new List<Game_Role>(3);
        Tweener _tweenLife;

        void OnDestroy()
        {
            showHint(false);
            // If destroyed mid-drag, frees the held units so none stay frozen in hit-fly.
            if (_isControl)
            {
                foreach (var oneTarget in _targetList)
                {
                    if (oneTarget != null)
                    {
                        oneTarget.freeze(_skill, eRoleFreezeType.forceEx, false, _skill);
                        oneTarget.changeAni("");
                    }
                }
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key == _key_start)
            {
                _role = role;
                _skill = skill;
                showHint(true);
            }
            else if(key == "da")
            {
                showHint(false);
                StartCoroutine(coHook());
            }
            else if (key == "stop")
            {
                _isControl = false;
                foreach (var oneTarget in _targetList)
                {
                    oneTarget.addBuff(_buffPfb.loaded, role, skill);
                }
            }
            else if(key == _key_end)
            {
                _isControl = false;
            }
        }
        
        IEnumerator coHook()
        {
            // Role position at hook time; drop points are searched along the line from here.
            var rolePos = _role.rTrans.position;
            _skill.checkArea(_role, Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius), _role.rTrans.position,
                (Game_Role hitOne) =>
                {
                    if (hitOne == null || !hitOne.rIsAlive) return false;
                    if (!_role.AngleBetween(hitOne, _hitAngle)) return false;
                    //正在执行技能的角色强制执行才有效（需要先打击到，才能执行该效果）
                    hitOne.freeze(_skill, eRoleFreezeType.forceEx, true, _skill);
                    // A unit counts only if the freeze took hold, meaning its force affector is
                    // now this skill.
                    if (hitOne.rForceAffector != _skill) return false;
                    return true;
                }, (hitOne, hitList) =>
                {
                    //强制打击飞行
                    hitOne.changeAni(hitOne.getBaseAni(eAniTypeBase.hitFly));
                    _targetList.Add(hitOne);
                });
            if (_targetList.Count == 0)
            {
                yield break;
            }

            _isControl = true;
            // Each frame, snaps every living hooked unit to the role's "atk" bone until a stop or
            // end key clears _isControl.
            while (_isControl)
            {
                foreach (var oneTarget in _targetList)
                {
                    if (oneTarget && oneTarget.rIsAlive)
                    {
                        var tempTarget = _role.getBonePos("atk");
                        oneTarget.rTrans.position = tempTarget;
                    }
                }
                yield return null;
            }

            foreach (var oneTarget in _targetList)
            {
                if (oneTarget == null || !oneTarget.rIsAlive) continue;
                // Drops each unit at the first blocked point between the saved role position and
                // the unit, fitted on terrain, then unfreezes it and resets its animation.
                var blockedPos = Game_ExFunc.findLineBlockedPos(rolePos, oneTarget.rTrans.position);
                oneTarget.rTrans.position = Game_ExFunc.fitOnTerrain(blockedPos);
                oneTarget.freeze(_skill, eRoleFreezeType.forceEx, false, _skill);
                oneTarget.changeAni("");
            }
            _targetList.Clear();
        }
        
        
        void showHint(bool open)
        {
            if (open)
            {
                if (_hintFx == null)
                {
                    var posH = Game_ExFunc.fitOnTerrain(_role.rTrans.position);
                    posH.y += 0.5f;
                    var radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
                    // The hint starts as a thin sliver, scale (0, 0, 0.05), and grows to the full
                    // radius.
                    _hintFx = Game_ExFunc.instFxAOE(_hintPfb.loaded, radius, posH);
                    _hintFx.setDir(_role.rwDir);
                    float dur = 0.6f;
                    var startPos = 0;
                    var startSca = 0.05f;
                    Vector3 changeVec3 = new Vector3(0, 0, 0.05f);
                    _hintFx.transform.localScale = changeVec3;
                    // Tweens a value from 0 to 1 over 0.6 s, linearly. x grows over the whole
                    // tween; z stays 0.05 until halfway, then grows to the radius. With radius 4
                    // at 0.75, x is 3 and z is about 2.03.
                    _tweenLife = DOTween.To(() =>
                    {
                        return 0;
                    }, (float val) =>
                    {
                        // Kills the tween itself if the hint was removed mid-tween.
                        if (_hintFx == null)
                        {
                            _tweenLife.Kill();
                            _tweenLife = null;
                            return;
                        }
                        changeVec3.x = (radius - startPos) * val + startPos;
                        if (val > 0.5f)
                        {
                            changeVec3.z = startSca + (radius - startSca) * (val - 0.5f) / 0.5f; ;
                        }

                        _hintFx.transform.localScale = changeVec3;
                    }, 1, dur);
                    _tweenLife.SetEase(Ease.Linear);
                }
            }
            else
            {
                // Closing the hint stops the tween before ending the effect.
                _tweenLife?.Kill();
                _tweenLife = null;
                if (_hintFx != null)
                {
                    _hintFx.end();
                }
                _hintFx = null;
            }
        }

    }
}
