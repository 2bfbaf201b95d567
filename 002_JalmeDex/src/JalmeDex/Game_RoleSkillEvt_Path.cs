/*
 * Leaves a trail of hit objects behind a moving role while a skill runs. A start key launches a
 * per-frame coroutine, and the end key or the inherited end key stops it. Each time the role has
 * moved at least _inv units from the last drop point, the coroutine spawns the prefab at that
 * earlier point and wires its events to a skill hit with no extra damage. Only one trail runs at a
 * time, held in _coPath.
 */
using System.Collections;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    /// <summary>
    /// 技能事件，当角色播放导致Path能力
    /// </summary>
    public class Game_RoleSkillEvt_Path : Game_RoleSkillEvt
    {
        [SerializeField] string _keyOnStart;
        [SerializeField] string _keyOnEnd;
        /// <summary> 多长时间进行一次路径停留</summary>
        [SerializeField] float _inv = 1;
        /// <summary> 制造的路径点为什么预制体</summary>
        [SerializeField] RefGameObject _pfb;
    
        System.Collections.IEnumerator _coPath;
    
        void Awake()
        {
            // Space-separated keys this event reacts to: both configured keys, the inherited end
            // key and msg_setSkillData.
            _onKey = string.Format("{0} {1} {2} {3}", _keyOnStart, _keyOnEnd, _key_end, "msg_setSkillData");
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Any key that arrives for a missing or dead role halts the trail, so no more objects
            // spawn after death.
            if (role == null || !role.rIsAlive)
            {
                if(_coPath != null)
                {
                    StopCoroutine(_coPath);
                    _coPath = null;
                }
                return;
            }
        
            if (key == _keyOnStart)
            {
                if (_coPath != null)
                {
                    StopCoroutine(_coPath);
                }
                // Stopping first makes a repeated start key restart the trail instead of running
                // two of them.
                StartCoroutine(_coPath = coPath(role, skill));
            }

            else if (key == _keyOnEnd || key == _key_end)
            {
                if (_coPath != null)
                {
                    StopCoroutine(_coPath);
                }
                _coPath = null;
            }
        }

        System.Collections.IEnumerator coPath(Game_Role role, Game_RoleSkill skill)
        {
            // The same handler serves both hit and end events. The Unity null check skips the hit
            // once this component is destroyed.
            System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc = (fly, hitPos, hitOne, stackPfb, exDamage_x) =>
            {
                if(this != null)
                    Game_RoleSkill.onHit(role, hitOne, skill, 0, fly.rTrans.right);
            };
        
            Vector3 lastPosition = role.transform.position;
            while (true)
            {
                if (role == null || !role.rIsAlive)
                    yield break;
                
                // Squared distances avoid a square root: with _inv 1, a move of 1.2 units gives
                // 1.44 >= 1, so a point is dropped.
                if ((lastPosition - role.transform.position).sqrMagnitude >= _inv* _inv)
                {
                    // The point goes at the previous position, so the trail lags one step behind
                    // the role.
                    var pos = Game_ExFunc.fitOnTerrain(lastPosition);
                    var grid = Game_TileMap.getStandGrid(pos);
                    if (grid != null && !grid.isBlocked())
                    {
                        RefGameObject refPfb = skill.getRepFx(_pfb);
                        if (refPfb.loaded != null)
                        {
                            Game_CastObj tryCast = GameObject.Instantiate(refPfb.loaded, pos, Quaternion.identity).GetComponent<Game_CastObj>();
                            tryCast._evtHit += hitFunc;
                            tryCast.init(role, null, skill, Vector3.zero);
                            tryCast._evtEnd += hitFunc;
                        }
                    }
                    // The drop point moves on even when the grid was blocked, so that stretch of
                    // path stays empty.
                    lastPosition = role.transform.position;
                }
                yield return null;
            }
        }
    }
}
