/*
 * Keeps a ring effect around the role and, each time it fires, sorts the opposing team by
 * distance. Enemies beyond the ring are added to the role's immune list. Enemies inside are
 * removed from it and get one entry effect placed on the ring's edge toward them, recreated if it
 * has been destroyed. The ring effect follows the role every frame and is ended when the role dies
 * or this component is destroyed. On destruction, every opposing role is also taken off the immune
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 受创光环
    /// </summary>
    public class Game_RoleSkillEvt_DamageParclose : Game_RoleSkillEvt
    {
        [SerializeField] CommonCode.RefGameObject _loopFxPfb;
        [SerializeField] CommonCode.RefGameObject _goinFxPfb;
        [SerializeField] CommonCode.RefGameObject _byHitFxPfb;

        Game_Role _role;
        Game_RoleSkill _skill;
        GameObject _loopFx;

        private Dictionary<Game_Role, GameObject> _targetGoinFxDict = new Dictionary<Game_Role, GameObject>();

        private float _radius;

        // Start is called before the first frame update
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;


            _radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius); //技能有效范围
            // The ring radius scales with the role's collision size: a radius prop of 2 and a size
            // of 1.5 give 3.
            _radius *= _role.rMisc._colSize;

            _loopFx = addFx(_loopFxPfb, _role.rTrans.position);
            _loopFx.transform.localScale *= _radius;
        }

        private void Update()
        {
            // A destroyed GameObject converts to false, so this skips an effect that has already
            // gone.
            if (_loopFx)
            {
                _loopFx.transform.position = _role.rTrans.position;
            }

            if(_role != null)
            {
                // selfEnd is called on every frame that the role is dead while the effect still
                // exists.
                if(!_role.rIsAlive)
                {
                    if (_loopFx)
                    {
                        _loopFx.GetComponent<Game_Fx>().selfEnd();
                    }
                }
            }

        }

        private void OnDestroy()
        {
            _targetGoinFxDict.Clear();
            if (_role != null)
            {
                foreach (var enemy in Game_ExFunc.getOppositeTeam(_role))
                {
                    if (enemy != null)
                    {
                        _role.removeImmuneRole(enemy);
                    }
                }
            }
            if (_loopFx)
            {
                _loopFx.GetComponent<Game_Fx>().selfEnd();
            }
        }

        /// <summary>
        /// 添加fx
        /// </summary>
        public GameObject addFx(CommonCode.RefGameObject fxPfb, Vector3 pos)
        {
            var fx = Object.Instantiate(fxPfb.loaded, pos, Quaternion.identity);
            // With no parent, localPosition equals world position, so this repeats the position
            // given to Instantiate.
            fx.transform.localPosition = pos;
            return fx;
        }

        public override void fire(string key, Game_Role caster, Game_Role target,
            Game_RoleSkill skill, params object[] exData)
        {
            var enemys = Game_ExFunc.getOppositeTeam(_role);

            foreach (var target2 in enemys)
            {
                if (target2 == null || !target2.rIsAlive)
                {
                    // A null or dead enemy is skipped; the pass continues with the rest of the
                    // list.
                    continue;
                }
                // The range check adds the enemy's own collision size: at radius 3, an enemy of
                // size 0.5 counts as outside beyond 3.5.
                if((target2.rTrans.position - _role.rTrans.position).magnitude > _radius + target2.rMisc._colSize)
                {
                    _role.addImmuneRole(target2);
                    continue;
                }
                else
                {
                    _role.removeImmuneRole(target2);
                }
                Vector3 heroPoint = target2.rCenterPos - _role.rTrans.position;
                // The entry effect sits at 90% of the radius from the role, on the line toward the
                // enemy's center.
                Vector3 Dir = heroPoint.normalized * _radius * 0.9f + _role.rTrans.position;

                // Only one entry effect exists per enemy; its position is set when it is created
                // and is not moved by this code.
                if (!_targetGoinFxDict.ContainsKey(target2)) //判断是否已被击中
                {
                    _targetGoinFxDict.Add(target2, addFx(_goinFxPfb, Dir));
                }

                if (_targetGoinFxDict.TryGetValue(target2, out var fx))
                {
                    // A destroyed effect compares equal to null in Unity, so a finished effect is
                    // replaced by a new one at the current edge point.
                    if (fx == null)
                    {
                        _targetGoinFxDict.Remove(target2);
                        _targetGoinFxDict.Add(target2, addFx(_goinFxPfb, Dir));
                    }
                }
            }
        }
    }
}
