/*
 * Spawns groups of area objects around a point handed in by the boss-enter message, and can
 * replace them on a configured message. onMsg stores that point and calls use, which calls
 * CreatArea. generateHolePosition builds one position for each area to create, and each AreaData's
 * prefab is instantiated _creatCount times, taking positions in order. ResetArea restarts
 * coResetArea, which fades the current areas out, waits _resetInvTime, destroys them and builds a
 * new set. canUse always returns false; onMsg is the shown route into use.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_CreatArea : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]    AreaData[]                _areaData;
        [SerializeField]    ValMinMax                 _distance;      // 位置参数-距离
        [SerializeField]    ValMinMax                 _angle;         // 位置参数-角度
        [SerializeField]    float                     _initAngle;     // 初始角度
        [SerializeField]    bool                      _isRandomPermutation; // 洗牌模式
        [SerializeField] string _resetAreaKey;            // 刷新区域主动触发的事件
        [SerializeField] float _resetInvTime;             // 重刷区域的间隔

        Vector3 _startPos;
        List<Game_AreaObj> _areaList = new List<Game_AreaObj>();
        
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
            foreach (var item in _areaList)
            {
                if (item)
                    Ex_GameObject.safeDestory(item.gameObject);
            }
            
            _areaList.Clear();
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            CreatArea();
            return true;
        }

        /// <summary>
        /// Positions are taken in _areaData order, then by count. A prefab without Game_AreaObj
        /// still takes a position but is not tracked.
        /// </summary>
        protected void CreatArea()
        {
            var posList = generateHolePosition();
            int posIdx = 0;

            // 实例化全部区域
            foreach (var areaItem in _areaData)
            {
                for (int i = 0; i < areaItem._creatCount; ++i)
                {
                    var pos = posList[posIdx];
                    
                    var objArea = Instantiate(areaItem._areaPfb.loaded, pos, Quaternion.identity).GetComponent<Game_AreaObj>();
                    if (objArea != null)
                    {
                        _areaList.Add(objArea);
                        objArea.Init(_role, this);
                    }
                    
                    ++posIdx;
                }
            }   
        }
        
        /// <summary>
        /// The angle builds up: each position adds one random step to the running angle, which
        /// starts at _initAngle, and rotates +X about Y. Example: with _initAngle 0 and steps of
        /// 90, four positions land at 90, 180, 270 and 360 degrees. Each one then gets its own
        /// random distance, is pulled back by findLineBlockedPos and is snapped to the terrain.
        /// </summary>
        Vector3[] generateHolePosition()
        {
            // 计算总数
            int count = 0;
            foreach (var areaItem in _areaData)
                count += areaItem._creatCount;
            
            Vector3[] holePosArray = new Vector3[count];             
            var tempVector = new Vector3(1, 0, 0);
            float angle = _initAngle;

            for (int i = 0; i < count; ++i)
            {
                angle += _angle.RandVal;
                
                var dir = Quaternion.Euler(new Vector3(0, angle, 0)) * tempVector;
                var pos = _startPos + dir * _distance.RandVal;
                pos = Game_ExFunc.findLineBlockedPos(_startPos, pos);
                holePosArray[i] = Game_ExFunc.fitOnTerrain(pos, float.MinValue);
            }

            // Fisher–Yates shuffle: slot i swaps with a random slot in [i, count), since the
            // integer Random.Range excludes its max. Prefab kinds therefore land on random slots
            // instead of following the angle order.
            if (_isRandomPermutation)
            {
                // 洗牌
                for (int i = 0; i < count; i++)
                {
                    int a = Random.Range(i, count);
                    Vector3 tmp = holePosArray[a];
                    holePosArray[a] = holePosArray[i];
                    holePosArray[i] = tmp;
                }
            }
            
            return holePosArray;
        }

        public void ResetArea()
        {
            // The coroutine is started by name so that StopCoroutine by name can end a reset
            // already in progress before a new one begins.
            StopCoroutine("coResetArea");
            StartCoroutine("coResetArea");
        }
        
        protected IEnumerator coResetArea()
        {
            // 之前的区域淡出
            foreach (var areaObj in _areaList)
            {
                if (areaObj)
                    areaObj.endFx(false);
            }
            
            if (_resetInvTime > 0)
                yield return new WaitForSeconds(_resetInvTime);
            
            // 删掉之前的区域
            foreach (var areaObj in _areaList)
            {
                if (areaObj)
                    Ex_GameObject.safeDestory(areaObj.gameObject);
            }
            
            // 重新生成
            CreatArea();
        }
        
        public override object onMsg(params object[] rawData)
        {
            // Index 0 is the message name; for boss-enter, index 1 holds the centre point, with
            // Vector3.zero as the default.
            string msg = rawData.getVal<string>(0, "");
            if (msg.Equals("msg_on_bossEnter"))
            {
                _startPos = rawData.getVal<Vector3>(1, Vector3.zero);
                use();
            }
            else if (msg.Equals(_resetAreaKey))
            {
                ResetArea();
            }

            return null;
        }

        [System.Serializable]
        public class AreaData
        {
            public RefGameObject _areaPfb;
            public int _creatCount;
        }
    }
}
