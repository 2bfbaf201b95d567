/*
 * Keeps the player's box counts and completed guide keys in one SBoxEntity and connects it to the
 * save system. Init subscribes once to the save, load and clear events. Saving writes the entity
 * as JSON under one key, loading parses it back or starts fresh on missing or bad data, and
 * clearing replaces it. Data reads the persistent component's entity while it exists and the
 * static field after it is destroyed; Awake, load and clear point both at the same entity.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = JalmeDex.Ex;

namespace SBox
{
    [Serializable]
    public class SBoxEntity
    {
        /// <summary>
        /// Indexed by box index 0 to 2; GetBoxCount replaces the array if a loaded save gave it
        /// another length.
        /// </summary>
        public DInt[] boxCounts = new DInt[3];
        //引导记录
        public List<string> guides = new List<string>();
        /// <summary>
        /// In skip-guide test mode every key counts as done and is also recorded, so it stays done
        /// after the mode is turned off.
        /// </summary>
        public bool isGuideComplete(string key)
        {
            //如果是测试模式,并且设置跳过引导,那么全部跳过
            if (JalmeDex.Game_SaveLoad.isSkipGuide)
            {
                setGuideComplete(key);
                return true;
            }
            return guides.Contains(key);
        }

        public void setGuideComplete(string key)
        {
            if (!guides.Contains(key))
            {
                guides.Add(key);
            }
        }

        public int GetBoxCount(int boxIndex)
        {
            // Replacing the array drops whatever counts were stored before the index is read.
            if (boxCounts.Length != 3)
            {
                boxCounts = new DInt[3];
            }
            return boxCounts[boxIndex];
        }

        public int GetBoxTotalCount()
        {
            int ret = 0;
            // Sums every entry, e.g. counts 2, 0 and 1 give 3.
            for (int i = 0; i < boxCounts.Length; i++)
            {
                ret += boxCounts[i];
            }
            return ret;

        }

        public void Clear()
        {
            boxCounts = new DInt[3];
        }

    }
    public class SBoxData : MonoBehaviour
    {

        [SerializeField]
        private SBoxEntity _data = new SBoxEntity();

        const string SAVE_KEY = "SBox";

        private static bool _inited = false;

        public static void Init()
        {
            // Guard so repeated calls don't subscribe the handlers twice, which would run each
            // save step more than once.
            if(_inited)
            {
                return;
            }
            _inited = true;
            CommonCode.SaveLoad.beforeSaveEvent += BeforeSave;
            CommonCode.SaveLoad.afterLoadEvent += AfterLoad;
            CommonCode.SaveLoad.onClearEvent += OnClear;
        }
        private static SBoxData _instance;

        private static void BeforeSave(CommonCode.SaveLoad sData)
        {
            // Goes through Data so the live entity is saved whether or not the component still
            // exists.
            string jsonData = JsonUtility.ToJson(SBoxData.Data);
            sData.setData(SAVE_KEY, jsonData);
        }

        private static void AfterLoad(CommonCode.SaveLoad sData)
        {
            string jsonData = sData.getData<string>(SAVE_KEY, null);
            SBoxEntity data;
            if (jsonData == null)
            {
                data = CreateNewData();
            }
            else
            {
                try
                {
                    // Guide keys are de-duplicated after parsing, keeping first-seen order, e.g.
                    // get, meet, get becomes get, meet.
                    data = JsonUtility.FromJson<SBoxEntity>(jsonData);
                    List<string> tmpList = new List<string>();
                    for (int i = 0; i < data.guides.Count; i++)
                    {
                        if (!tmpList.Contains(data.guides[i]))
                        {
                            tmpList.Add(data.guides[i]);
                        }
                    }
                    data.guides = tmpList;
                }
                catch
                {
                    // Any parse failure discards the saved state and starts from an empty entity
                    // rather than throwing.
                    data = CreateNewData();
                }
            }
            staticData = data;

            // Checked first because reading instance after the component is destroyed would create
            // a new object.
            if (!hasDestroy)
            {
                instance._data = staticData;
            }
        }

        private static void OnClear(CommonCode.SaveLoad sData)
        {
            staticData = CreateNewData();
            if (!hasDestroy)
            {
                instance._data = staticData;
            }
        }

        public static SBoxData instance
        {
            get
            {
                // Created on demand; Awake runs inside AddComponent and links the new component to
                // the static entity.
                if (_instance == null)
                {
                    var go = new GameObject("SBoxData");
                    _instance = go.AddComponent<SBoxData>();
                }
                return _instance;
            }
        }

        public static bool isInSeasonCompet { get; set; }

        private static SBoxEntity staticData;
        private static bool hasDestroy = false;

        //保底
        void Awake()
        {
            // Falls back to a new entity when nothing has been loaded yet, so Data doesn't return
            // null before the first load.
            if (staticData == null)
            {
                staticData = CreateNewData();
            }
            this._data = staticData;
            hasDestroy = false;
            // Kept across scene loads so the shared entity stays reachable through the component.
            DontDestroyOnLoad(this.gameObject);
        }

        void OnDestroy()
        {
            // From here on Data reads the static field instead of creating a new component.
            hasDestroy = true;
        }

        public static SBoxEntity Data
        {
            get
            {
                if (hasDestroy)
                {
                    return staticData;
                }
                return instance._data;
            }
        }

        private static SBoxEntity CreateNewData()
        {
            return new SBoxEntity();
        }

        /// <summary>
        /// Debug helper: shows the reward canvas when any box is held, using the current level id
        /// as the floor, or 1 when it doesn't parse.
        /// </summary>
        private void TestReward()
        {
            if (SBoxData.Data.GetBoxTotalCount() > 0)
            {
                Debug.Log("展示宝箱");

                int testFloor = 1;
                try
                {
                    testFloor = int.Parse(Game_Level.rwInst.rData._id);
                }
                catch
                {
                    testFloor = 1;
                }

                Season2.AComCanvas<SBoxRewardCanvas>.instance.Show(testFloor, null);
            }
            else
            {
                Ex.showTip("宝箱数为空");
            }
        }
    }

}
