/*
 * Attaches a cast object to the role while a skill runs. The start key spawns it at the role's
 * terrain-fitted position, parents it to the role, and starts it for _duration. Its handler deals
 * skill damage unless _noHit is set, and adds each listed buff to whatever it touches. The end
 * key, the inherited end key, or destruction of this component removes the most recently spawned
 * object.
 */
using System;
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 玩家动作触发
    /// </summary>
    public class Game_RoleSkillEvt_PlayerAssist : Game_RoleSkillEvt
    {
        [SerializeField] string _keyOnStart;
        [SerializeField] string _keyOnEnd;
        [SerializeField] RefGameObject _pfb;//带有碰撞器的预制体
        [SerializeField] RefGameObject[] _pfbBuffs;//指向的目标会受到伤害
        [SerializeField] bool _noHit;
        [SerializeField] float _duration;//持续时间
        
        /// <summary>
        /// Holds only the most recently spawned object; a new start replaces the reference.
        /// </summary>
        GameObject _fx;

        void Awake()
        {
            _onKey = string.Format("{0} {1} {2} {3}", _keyOnStart, _keyOnEnd, _key_end, "msg_setSkillData");
        }

        void OnDestroy()
        {
            if(_fx)
                _fx.safeDestory();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // For a dead or missing role no key has any effect here, including the end keys.
            if (role == null || !role.rIsAlive)
                return;
            if (key == _keyOnStart)
            {
                RefGameObject refPfb = skill.getRepFx(_pfb);
                if (refPfb.loaded != null)
                {
                    // One handler serves both hit and end events; exDamage from the cast object is
                    // passed on to the hit.
                    Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> _passAction = (fly, hitPos, hitOne, stackPfb, exDamage) =>
                    {
                        if (!_noHit)
                        {
                            Game_RoleSkill.onHit(role, hitOne, skill, exDamage, fly.rTrans.right);
                        }
                        if (_pfbBuffs!= null && _pfbBuffs.Length > 0)
                        {
                            foreach (var pfbBuff in _pfbBuffs)
                            {
                                if (pfbBuff.loaded != null && hitOne != null)
                                {
                                    hitOne.addBuff(pfbBuff.loaded, role, skill);
                                }
                            }
                        }
                    };

                    Vector3 position = role.rTrans.position;
                    Vector3 fixPos = position.fitOnTerrain();
                    
                    GameObject summonObj = GameObject.Instantiate(refPfb.loaded, fixPos, Quaternion.identity);
                    _fx = summonObj;
                    // Parenting makes the object follow the role as it moves.
                    summonObj.transform.parent = role.rTrans;
                    Game_CastObj tryCast = summonObj.GetComponent<Game_CastObj>();

                    tryCast._evtHit += _passAction;
                    tryCast.init(role, null, skill, Vector3.zero, _duration);
                    tryCast._evtEnd += _passAction;
                    
                    // Tells the role about the new cast object, with this event as the source.
                    role.notify("msg_on_castObj", role, null, this, tryCast);
                }
            }
            else if (key == _keyOnEnd || key == _key_end)
            {
                if(_fx)
                    _fx.safeDestory();
            }
        }
    }
}
