/*
 * Keeps one scene-persistent store of forged props: for each prop id, a count and the highest
 * value seen, plus two id lists that flag new props and refreshed counts for the UI. The whole
 * entity is stored as a JSON string in Game_SaveLoad.rwLegendPropForge. The instance getter
 * creates the GameObject; Awake runs during AddComponent and loads the data, and Save is then
 * hooked to Game_SaveLoad.onSave. Recycle unhooks and destroys it. AddPropData raises
 * onRefreshPropState on every call, and ClearPropState clears both flag lists once they have been
 * shown.
 */
using System.Collections.Generic;
using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{

    public class LegendPropForgeSave : MonoBehaviour
    {
        /// <summary>
        /// Only instance assigns this field and only Recycle clears it.
        /// </summary>
        private static LegendPropForgeSave _instance;

        /// <summary>
        /// Null until Load runs; Load always leaves it non-null, so the accessor methods
        /// dereference it without checks.
        /// </summary>
        [SerializeField]
        protected LegendPropForgeSaveEntity _data;

        /// <summary>
        /// 属性数据状态刷新
        /// </summary>
        public Action onRefreshPropState; 

        /// <summary>
        /// 存档实例
        /// </summary>
        public static LegendPropForgeSave instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed component as null, so a destroyed
                // store is recreated here.
                if (_instance == null)
                {
                    GameObject game = new GameObject("LegendPropForgeSave");
                    _instance = game.AddComponent<LegendPropForgeSave>();

                    // By this point Awake has already loaded _data, so the first onSave writes
                    // loaded data rather than nothing.
                    Game_SaveLoad.onSave += _instance.Save;
                }
                return _instance;
            }
        }

        public static bool rHasInstance
        {
            // This reads the backing field, so checking it never creates the store.
            get { return _instance != null; }
        }

        private void Awake()
        {
            // Without this, a scene load would destroy the store while the static field still
            // pointed at it.
            GameObject.DontDestroyOnLoad(this.gameObject);
            ReLoad();
        }

        /// <summary>
        /// 从数据重载
        /// </summary>
        public void ReLoad()
        {
            Load();
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            if(_data == null)
            {
                return;
            }
            // The full entity, including both flag lists, is written back as one string.
            Game_SaveLoad.rwLegendPropForge = JsonRW.saveStr(_data, false, -1);
        }

        private void Load()
        {
            // If loading yields null, a new empty entity is used instead.
            LegendPropForgeSaveEntity data = JsonRW.loadStr<LegendPropForgeSaveEntity>(Game_SaveLoad.rwLegendPropForge, false);
            if(data == null)
            {
                data = new LegendPropForgeSaveEntity();
            }
            _data = data;
        }


        /// <summary>
        /// 销毁
        /// </summary>
        public static void Recycle()
        {
            if (_instance != null)
            {
                // Unhooked before destruction so later onSave events do not call Save on a
                // destroyed object.
                Game_SaveLoad.onSave -= _instance.Save;
                Ex_GameObject.safeDestory(_instance.gameObject);
                _instance = null;
            }
        }

        /// <summary>
        /// 是否拥有该属性
        /// </summary>
        /// <param name="propId"></param>
        /// <returns></returns>
        public bool hasProp(string propId)
        {
            return _data._propData.ContainsKey(propId);
        }

        /// <summary>
        /// 获取该属性数据
        /// </summary>
        /// <param name="propId"></param>
        /// <returns></returns>
        public LegendPropForgeSaveData GetPropData(string propId)
        {
            // Unknown ids return null, which SubPropNum uses to ignore them.
            if (_data._propData.ContainsKey(propId))
            {
                return _data._propData[propId];
            }
            return null;
        }

        /// <summary>
        /// 添加一个属性数据(或刷新属性数据)
        /// </summary>
        /// <param name="propId"></param>
        /// <returns> 是否获取新属性 </returns>
        public bool AddPropData(string propId , float val , int num = 1)
        {
            LegendPropForgeSaveData data = null;
            // A first-time id gets a record with _num 0 and _maxVal 0 and is flagged as new.
            if (!_data._propData.ContainsKey(propId))
            {
                data = new LegendPropForgeSaveData();

                _data._newPropState.Add(propId);
                _data._propData.Add(propId,data);
            }

            data = _data._propData[propId];
            // The count always grows, whether or not the value is a new best.
            data._num += num;
            // The comparison is strict: adding value 5 to a new id returns true and stores 5;
            // adding 5 again returns false and flags a count refresh. A new id added with value 0
            // or less is flagged both new and refreshed and returns false.
            if (data._maxVal < val)
            {
                data._maxVal = val;
                if (!_data._newPropState.Contains(propId))
                {
                    _data._newPropState.Add(propId);
                }

                onRefreshPropState?.Invoke();
                return true;
            }
            else
            {
                // No Contains check here, so the same id can appear in this list several times.
                _data._refreshPropNumState.Add(propId);
                onRefreshPropState?.Invoke();
                return false;
            }
        }

        /// <summary>
        /// 消耗对应属性数量
        /// </summary>
        /// <param name="propId"></param>
        /// <param name="num"></param>
        public void SubPropNum(string propId , int num = 1)
        {
            LegendPropForgeSaveData data = GetPropData(propId);
            if(data == null)
            {
                return; 
            }

            // A request larger than the stored count is ignored: with _num 2 and num 3, nothing
            // changes, and no flag or event is set.
            if(data._num < num)
            {
                return;
            }

            data._num -= num;
        }

        /// <summary>
        /// 得到属性个数
        /// </summary>
        /// <param name="propId"></param>
        /// <returns></returns>
        public int GetPropNum(string propId)
        {
            // Unknown ids report 0, the same as a known prop whose count has dropped to 0.
            if (_data._propData.ContainsKey(propId))
            {
                return _data._propData[propId]._num;
            }
            return 0;
        }

        /// <summary>
        /// 得到属性数值
        /// </summary>
        /// <param name="propId"></param>
        /// <returns></returns>
        public float GetPropVal(string propId)
        {
            if (_data._propData.ContainsKey(propId))
            {
                return _data._propData[propId]._maxVal;
            }
            return 0;
        }

        /// <summary>
        /// 所有属性状态
        /// 
        /// 1、新属性
        /// 2、属性数量刷新
        /// </summary>
        /// <returns> true: 有属性状态 , false: 没有任何属性状态 </returns>
        public bool HasAllPropState()
        {
            // True if either flag list holds any id, so one badge covers both new props and count
            // changes.
            if(_data._newPropState.Count > 0)
            {
                return true;
            }

            if(_data._refreshPropNumState.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 是否有新属性
        /// </summary>
        /// <param name="propId"></param>
        /// <returns></returns>
        public bool HasNewPropState(string propId)
        {
            return _data._newPropState.Contains(propId);
        }

        /// <summary>
        /// 是否有属性数量刷新
        /// </summary>
        /// <param name="propId"></param>
        /// <returns></returns>
        public bool HasRefreshPropNumState(string propId)
        {
            return _data._refreshPropNumState.Contains(propId);
        }

        /// <summary>
        /// 清空属性状态
        /// </summary>
        public void ClearPropState()
        {
            // Only the flags are cleared; counts and best values stay.
            _data._newPropState.Clear();
            _data._refreshPropNumState.Clear();
        }
    }

    /// <summary>
    /// 存档实体
    /// </summary>
    [Serializable]
    public class LegendPropForgeSaveEntity
    {
        /// <summary>
        /// 属性数据
        /// </summary>
        public Dictionary<string, LegendPropForgeSaveData> _propData = new Dictionary<string, LegendPropForgeSaveData>();

        /// <summary>
        /// 新属性状态
        /// </summary>
        public List<string> _newPropState = new List<string>();

        /// <summary>
        /// 属性数量刷新状态
        /// </summary>
        public List<string> _refreshPropNumState = new List<string>();
    }

    /// <summary>
    /// 属性数据
    /// </summary>
    [Serializable]
    public class LegendPropForgeSaveData
    {
        /// <summary>
        /// 数量
        /// </summary>
        public int _num;

        /// <summary>
        /// 最大值
        /// </summary>
        public float _maxVal;
    }
}
