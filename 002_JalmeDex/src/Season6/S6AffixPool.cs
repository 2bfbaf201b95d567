/*
 * Resolves and samples season affixes. S6AffixesSetting maps an integer onto a list of prefab
 * references and returns the AS6Affix component of the loaded prefab. ParseJson fills S6AffixPool
 * from "name,weight" entries, loading each affix by name. The pool then hands out affixes by
 * wrapped index, or picks distinct indexes by weight through SelectByWeight.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;

namespace Season6
{
    [System.Serializable]
    public class S6AffixesSetting
    {
        public List<RefGameObject> list = new List<RefGameObject>();

        /// <summary>
        /// Returns null on an empty list or when the chosen reference has nothing loaded. A
        /// negative index is made positive before wrapping: with three entries, -4 becomes 4 and
        /// then slot 1.
        /// </summary>
        public AS6Affix GetAffix(int index)
        {
            if (list.Count == 0)
            {
                return null;
            }

            if (index < 0)
            {
                index = Mathf.Abs(index);
            }
            index = index % list.Count;

            var affix = list[index].loaded;
            if (affix != null)
            {
                return affix.GetComponent<AS6Affix>();
            }

            return null;
        }
    }

    [System.Serializable]
    public class S6AffixPool
    {
        public List<S6AffixWeightDomain> list = new List<S6AffixWeightDomain>();

        public void ParseJson(S6JsonAffixPool json)
        {
            list.Clear();
            for (int i = 0; i < json.pool.Count; ++i)
            {
                var strs = json.pool[i].Split(',');
                var domain =  new S6AffixWeightDomain();
                // An affix that cannot be found is logged and skipped, so pool indexes can differ
                // from the positions of the JSON entries.
                var affix = ResLoader.Load<AS6Affix>("Affixes_S6/"+strs[0]);
                if (affix==null)
                {
                    Debug.LogError("未找到s6词缀:" + strs[0]);
                    continue;
                }
                domain.affix = affix;
                domain.weight = float.Parse(strs[1]);
                list.Add(domain);
            }
        }

        /// <summary>
        /// Wraps the index with the remainder operator, so with four entries an index of 9 returns
        /// slot 1.
        /// </summary>
        public AS6Affix GetAffix(int index)
        {
            if (list.Count == 0)
            {
                return null;
            }

            index = index % list.Count;
            return list[index].affix;
        }

        /// <summary>
        /// Weighted draw without replacement. Indexes already in nowList are excluded, each pick
        /// leaves the candidates and takes its weight out of the total, and the loop stops once
        /// candidates run out, so the result can be shorter than count. With weights 1 and 3, a
        /// roll of 0.5 picks index 0, and the next roll spans only the remaining 3.
        /// </summary>
        public List<int> SelectByWeight(int count, List<int> nowList = null)
        {
            List<int> result = new List<int>();
            List<int> canUsedIndexs = new List<int>();
            float totalWeight;
            if (nowList == null)
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    canUsedIndexs.Add(i);
                }
            }
            else
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    if (!nowList.Contains(i))
                    {
                        canUsedIndexs.Add(i);
                    }
                }
            }

            totalWeight = 0;
            for (int i = 0; i < canUsedIndexs.Count; ++i)
            {
                totalWeight += list[canUsedIndexs[i]].weight;
            }

            for (int c = 0; c < count; ++c)
            {
                if(canUsedIndexs.Count==0)
                {
                    break;
                }
                float n = UnityEngine.Random.Range(0, totalWeight);
                float weight = 0;
                for (int i = 0; i < canUsedIndexs.Count; ++i)
                {
                    var index = canUsedIndexs[i];
                    var d = list[index];
                    weight += d.weight;
                    if (n < weight)
                    {
                        result.Add(index);
                        canUsedIndexs.RemoveAt(i);
                        totalWeight -= d.weight;
                        break;
                    }
                }
            }

            return result;
        }
    }

    [System.Serializable]
    public class S6AffixWeightDomain
    {
        public AS6Affix affix;
        public float weight = 1f;
    }
}
