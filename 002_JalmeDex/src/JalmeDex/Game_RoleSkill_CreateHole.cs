/*
 * Places a set of hole prefabs, each with an effect, around a start point given by the boss-enter
 * message. Hole 0 sits at the start point unless _firstPosRandom is set; the others use a running
 * random angle and a random distance, pulled back by line blocking and snapped to the terrain.
 * Unless _notContral is set, holes are registered with Game_RoleSkill_MoleBossHole and the first
 * is passed to updateHole with this role; otherwise this skill keeps them in its own list.
 * OnDestroy clears whichever of the two holds them.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_CreateHole : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]    RefGameObject     _holePfb;            // 地洞的预制
        [SerializeField]    RefGameObject     _holeFxPfb;          // 地洞的特效预制
        [SerializeField]    ValMinMax         _distance;           // 位置参数-距离
        [SerializeField]    ValMinMax         _angle;              // 位置参数-角度
        [SerializeField]    float             _initAngle;          // 初始角度
        [SerializeField]    int               _holdNum;            // 地洞数量
        [SerializeField]    bool              _notContral;         // 地洞个体脱离鼬王的控制
        [SerializeField]    bool              _firstPosRandom;     // 第一个位置随机
        
        [Header("-audio-")]
        [SerializeField]    Game_RoleAudio    _sndHit;

        List<GameObject> _holeList = new List<GameObject>();        // 地洞列表
        Vector3 _startHole;                                         // 中心地洞的开始位置

        /// <summary>
        /// Always returns false, so this skill can't be used through canUse.
        /// </summary>
        public override bool canUse()
        {
            return false;
        }
        public override bool isActionSkill()
        {
            return false;
        }

        void OnDestroy()
        {
            if (!_notContral)
            {
                Game_RoleSkill_MoleBossHole.clearHoleList();
            }
            else
            {
                foreach (var item in _holeList)
                {
                    if (item)
                        Ex_GameObject.safeDestory(item);
                }
            
                _holeList.Clear();
            }
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            StartCoroutine(coCreateHole());
            return true;
        }

        /// <summary>
        /// 实例化地洞的协程
        /// </summary>
        IEnumerator coCreateHole()
        {
            // Every hole is created in the same frame; the coroutine yields only once, after the
            // loop.
            Vector3[] holePosArray = generateHolePosition();
            for (int i = 0; i < holePosArray.Length; i++)
            {
                Vector3 holePos = holePosArray[i];
                GameObject obj = Instantiate(_holePfb.loaded, holePos, Quaternion.identity);

                if (!_notContral)
                {
                    Game_RoleSkill_MoleBossHole.addHoleInfo(obj);

                    // Only the first hole is passed to updateHole, which is the start point when
                    // _firstPosRandom is off.
                    if (i == 0)
                        Game_RoleSkill_MoleBossHole.updateHole(_role, obj);
                }
                else
                {
                    _holeList.Add(obj);
                }

                Game_ExFunc.instFx(_holeFxPfb.loaded, holePos);
            }

            yield return null;
        }

        // 生成地洞位置
        Vector3[] generateHolePosition()
        {
            // Example: _holdNum 3, _firstPosRandom off, _initAngle 0 and steps of 120 put hole 0
            // at the start, hole 1 at 120 degrees and hole 2 at 240 degrees. Slot 0 does not
            // advance the angle.
            Vector3[] holePosArray = new Vector3[_holdNum];             
            var tempVector = new Vector3(1, 0, 0);
            float angle = _initAngle;

            for (int i = 0; i < _holdNum; ++i)
            {
                if (i == 0 && !_firstPosRandom)
                {
                    holePosArray[0] = Game_ExFunc.fitOnTerrain(_startHole, float.MinValue);
                }
                else
                {
                    angle += _angle.RandVal;
                    
                    var dir = Quaternion.Euler(new Vector3(0, angle, 0)) * tempVector;
                    var pos = _startHole + dir * _distance.RandVal;
                    pos = Game_ExFunc.findLineBlockedPos(_startHole, pos);
                    holePosArray[i] = Game_ExFunc.fitOnTerrain(pos, float.MinValue);
                }
            }
            
            return holePosArray;
        }

        public override object onMsg(params object[] rawData)
        {
            string msg = rawData.getVal<string>(0, "");
            // Any other message is ignored; only boss-enter sets _startHole and spawns the holes.
            if (!msg.Equals("msg_on_bossEnter"))
                return null;
            _startHole = rawData.getVal<Vector3>(1, Vector3.zero);

            use();
            return null;
        }
    }
}
