/*
 * Defines the season's tasks in three areas, each task with a type, a target count and rewards.
 * OnInit replaces the serialized task set with one parsed from a hot-fix JSON file, where
 * S4TaskJson turns a compact reward string into reward records. Lookups either search by id across
 * all areas or return one area's list.
 */
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    [ConfigPath("Config_S4/S4TaskConfig")]
    [CreateAssetMenu(fileName = "S4TaskConfig", menuName = "Season/S4TaskConfig")]
    public class S4TaskConfig : SingletonConfig<S4TaskConfig>
    {
        public S4TaskSetting task = new S4TaskSetting();


        protected override void OnInit()
        {
            // If the file is missing or empty, the serialized task set is kept.
            var str = SG_HotFix.Instance.SynRead("s4_task.txt");
            if (!string.IsNullOrEmpty(str))
            {
                S4TaskSettingJson json = CommonCode.JsonRW.loadStr<S4TaskSettingJson>(str);
                task = json.ToTask();
            }
        }
        /// <summary>
        /// Searches area0, then area1, then area2, and returns the first task with this id, so a
        /// duplicate id in a later area is never returned. Returns null when no area has the id.
        /// </summary>
        public S4TaskDomain GetTaskById(string id)
        {
            foreach (var item in task.area0)
            {
                if (item.id == id)
                {
                    return item;
                }
            }
            foreach (var item in task.area1)
            {
                if (item.id == id)
                {
                    return item;
                }
            }
            foreach (var item in task.area2)
            {
                if (item.id == id)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Any index other than 0 or 1, including negative ones, returns area2.
        /// </summary>
        public List<S4TaskDomain> GetAreaTasks(int areaIndex)
        {
            if (areaIndex == 0)
            {
                return task.area0;
            }
            else if (areaIndex == 1)
            {
                return task.area1;
            }
            else
            {
                return task.area2;
            }
        }
    }

    [Serializable]
    public class S4TaskSetting
    {
        public List<S4TaskDomain> area0 = new List<S4TaskDomain>();
        public List<S4TaskDomain> area1 = new List<S4TaskDomain>();
        public List<S4TaskDomain> area2 = new List<S4TaskDomain>();
    }
    [Serializable]
    public class S4TaskRewardDomain
    {
        public S4TaskRewardType type;
        /// <summary>
        /// Starts as an empty reference. Gold rewards keep it, and item rewards replace it.
        /// </summary>
        public CommonCode.RefGameObject item = new RefGameObject();
        public DInt amount;
    }
    [Serializable]
    public class S4TaskDomain
    {

        public string id;
        public S4TaskType type;
        public DInt count;
        public S4TaskRewardDomain[] rewards = new S4TaskRewardDomain[0];
    }
    [Serializable]
    public class S4TaskSettingJson
    {
        public List<S4TaskJson> area0 = new List<S4TaskJson>();
        public List<S4TaskJson> area1 = new List<S4TaskJson>();
        public List<S4TaskJson> area2 = new List<S4TaskJson>();
        public S4TaskSetting ToTask()
        {
            return new S4TaskSetting()
            {
                area0 = ParseList(area0),
                area1 = ParseList(area1),
                area2 = ParseList(area2),
            };
        }
        static List<S4TaskDomain> ParseList(List<S4TaskJson> list)
        {
            List<S4TaskDomain> res = new List<S4TaskDomain>();
            for (int i = 0; i < list.Count; i++)
            {
                res.Add(list[i].ToTask());
            }
            return res;
        }
    }
    [Serializable]
    public class S4TaskJson
    {
        public string id;
        public string type;
        public int count;
        public string rewards;
        public S4TaskDomain ToTask()
        {
            S4TaskDomain t = new S4TaskDomain();
            t.id = id;
            // Enum.Parse throws on a type name that S4TaskType does not define.
            t.type = (S4TaskType)Enum.Parse(typeof(S4TaskType), type);
            t.count = count;
            // rewards holds entries separated by ';', each written as name,amount. Example:
            // "gold,100;abc,2" gives a Gold reward of 100 and an Item reward of 2 with prefab path
            // pfb/item/abc. An empty string or an entry without a comma makes r[1] throw, and a
            // null string throws at Split.
            string[] rs = rewards.Split(';');
            S4TaskRewardDomain[] ds = new S4TaskRewardDomain[rs.Length];
            for (int i = 0; i < rs.Length; i++)
            {
                S4TaskRewardDomain d = new S4TaskRewardDomain();
                string[] r = rs[i].Split(',');
                string name = r[0];
                // Only the exact name "gold" is treated as currency; every other name is read as
                // an item prefab name.
                if (name == S4ShopConfig.GOLD)
                {
                    d.type = S4TaskRewardType.Gold;
                }
                else
                {
                    d.type = S4TaskRewardType.Item;
                    var path = string.Format("pfb/item/{0}", name);
                    var gameObject = new RefGameObject();
                    gameObject.rwAssetPath = path;
                    d.item = gameObject;
                }
                d.amount = int.Parse(r[1]);
                ds[i] = d;
            }
            t.rewards = ds;
            return t;
        }
    }
}
