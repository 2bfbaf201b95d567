/*
 * Spawns mulPower projectiles spread evenly around a full circle, or at the positions in
 * _castPosList when _useCastPosList is set. Each one is taken from the effect pool or
 * instantiated, wired to the given hit and end callbacks, initialised with its direction and
 * announced to the role through a msg_on_castObj notification.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_CastWithNum : Game_RoleSkillEvt_Cast
    {
        [Header("---CastWithNum---")]
        [SerializeField]
        protected bool _useCastPosList; 	//是否使用释放列表，替代castPos
        [SerializeField]
        private int _beforeNum;			//自己身前攻击数量
        [SerializeField]
        private int _moreOneCast;		//比对方数量大1是的额外攻击
        [SerializeField]
        private int _lessOneCast;		//比对方数量少1时的额外攻击
        /// <summary>
        /// Starts empty; with _useCastPosList set, every shot is skipped until entries are added.
        /// </summary>
        protected List<GameObject> _castPosList = new List<GameObject>();       //攻击位置列表

        protected override void spreadCast(Game_Role target, int mulPower, Vector3 castPos, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> endFunc)
        {
            int num = mulPower;
            // At least one projectile is spread; with 4 the unit angle is 90 degrees.
            num = num.max(1);
            float unitAngle = 360f / num;//单位角度
            Vector3 castDir = _castDir;
            for (int i = 0; i < num; i++)
            {
                if (i != 0)
                {
                    // The direction turns before the skip check, so a skipped point still advances
                    // the circle.
                    castDir = CommonCode.Ex.rotateY(castDir, -unitAngle);
                }
                if (_useCastPosList)
                {
                    //增加一层额外判定,如果找不到攻击地点则不进行攻击
                    if (_castPosList.Count < 1 || _castPosList[i % _castPosList.Count] == null || !_castPosList[i % _castPosList.Count].activeSelf)
                    {
                        continue;
                    }
                }
                // List positions are reused round-robin: five shots over three points use indexes
                // 0, 1, 2, 0, 1.
                Vector3 pos = _useCastPosList ? _castPosList[i % _castPosList.Count].transform.position : castPos + (castDir * _role.rMisc._colSize);
                var fx = SingletonUnity<fx_tool_pool>.Instance.getFx(_castObjReplace, pos);
                // A pooled effect is used when the pool returns one; otherwise a fresh copy is
                // instantiated.
                Game_CastObj newFlyObj = (fx != null ? fx : GameObject.Instantiate(_castObjReplace.loaded, pos, Quaternion.identity)).GetComponent<Game_CastObj>();
                if (_useCastPosList)
                {
                    // Flattening y only affects the aim from the role to the point; the projectile
                    // was already spawned at the full position.
                    pos.y = 0;
                    castDir = (pos - _role.rTrans.position).normalized;
                }
                // The hit callback is attached before init.
                newFlyObj._evtHit += hitFunc;
                newFlyObj.init(_role, target, _skill, castDir);
                // The given end callback is attached as the end callback.
                newFlyObj._evtEnd += endFunc;
                _role.notify(new object[] { "msg_on_castObj", _role, target, _skill, newFlyObj });
            }
        }
    }
}
