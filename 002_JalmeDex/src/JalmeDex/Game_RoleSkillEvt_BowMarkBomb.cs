/*
 * Detonates marked roles. When a hit lands on a role carrying the _checkBuff mark, the mark is
 * removed, and after _delayTime an explosion effect plays at a bone and every role found by
 * checkArea within the radius is hit. Direct hits from this skill detonate any mark. Hits from a
 * skill whose mother skill is this one detonate only a mark at maximum stacks. At most _bombNum
 * roles are detonated per frame.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JsonFx.Json;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 引爆类事件
    /// </summary>
    public class Game_RoleSkillEvt_BowMarkBomb : Game_RoleSkillEvt
    {
        [SerializeField]
        RefGameObject _checkBuff;

        [SerializeField]
        RefGameObject _castFxPfbs;

        [SerializeField]
        float _delayTime = 0.1f;
        [SerializeField]
        int _bombNum = 10;

        [SerializeField]
        RefGameObject _hitFxPfb;

        [SerializeField]
        string _castFxBomb;

        float _radius;
        Game_Role _role;
        Game_RoleSkill _skill;

        List<Game_Role> _bombList ;

        int _lastUpdateFrame = -1;


        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _bombList = new List<Game_Role>();

            // The radius is read once in Start, so later changes to the skill's radius do not
            // affect detonations.
            _radius = _skill.rRunData.getProp(eRoleSkillPropType.radius);
        }

        /// <summary>
        /// Each marked role that a hit qualifies is detonated once after _delayTime; the mark is
        /// used up. The list of detonated roles starts anew every frame.
        /// </summary>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_lastUpdateFrame != Time.frameCount)
            {
                _lastUpdateFrame = Time.frameCount;
                _bombList.Clear();
            }
            if (target == null || !target.rIsAlive || skill == null)
            {
                return;
            }
            if (_bombList.Contains(target) || !condition(target, skill))
            {
                return;
            }
            _bombList.Add(target);
            target.delBuff(_checkBuff.rResName);
            // This component's own skill is preferred for the detonation, so a hit from a child
            // skill still explodes with this skill's effects and damage.
            StartCoroutine(coDetonateWithPos(_delayTime, role, target, _skill != null ? _skill : skill));
        }

        bool condition( Game_Role target, Game_RoleSkill castSkill)
        {
            // If the mark prefab is not loaded, nothing detonates.
            if (null == _checkBuff.loaded)
            {
                return false;
            }

            if (_bombList.Count >= _bombNum)
            {
                return false;
            }

            var _targetBuff = target.hasBuff(_checkBuff.rResName);
            if (castSkill == _skill)
            {
                return null != _targetBuff;
            }
            else if (castSkill.rwMotherSkill && castSkill.rwMotherSkill == _skill)
            {
                return _targetBuff && _targetBuff.rIsOverlapMax;
            }
            
            return false;
        }

        IEnumerator coDetonateWithPos(float waitTime, Game_Role role,Game_Role target, Game_RoleSkill skill)
        {
            yield return new WaitForSeconds(waitTime);

            GameObject _pfb = skill.getRepFx(_castFxPfbs).loaded;
            if (null != _pfb)
            {
                _pfb.instFxAOE(_radius, target.getBonePos(_castFxBomb));
            }
            // 范围伤害
            skill.checkArea(role, _radius, target.rTrans.position, null, (hitTarget, hitList) =>
            {
                // Each area hit passes 0 as damage and a zero direction vector, along with the hit
                // effect.
                Game_RoleSkill.onHit(role, hitTarget,skill, 0, default(Vector3), _hitFxPfb);
            });
        }
    }
}
