/*
 * Builds and checks the affix code lists of a season-six node at depth pos.y. Candidates come from
 * the common space pool and, when the node code carries a pit area, from that area's pool, and
 * each code records which pool it came from. An affix is eligible when its requiredDepth is at
 * most pos.y + 1, and a list may hold no more than one S6TowerAffix. RandAffixs and SelectOneAffix
 * draw by weight through two static scratch collections, cleared on entry and exit, so one call
 * must finish before another starts.
 */
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;
namespace Season6
{
    public class S6AffixUtil
    {
        /// <summary>
        /// Candidate codes, common entries before pit entries; this order sets the weight intervals
        /// of a draw.
        /// </summary>
        private static List<int> _tempList = new List<int>();
        /// <summary>
        /// Maps each candidate code to its pool entry, for weight and affix lookup.
        /// </summary>
        private static Dictionary<int, S6AffixWeightDomain> _tempDic = new Dictionary<int, S6AffixWeightDomain>();
        /// <summary>
        /// True only when the count fits the depth level's range, every code points inside its pool
        /// and no two codes are towers; null returns false.
        /// </summary>
        public static bool IsValidRandAffixs(Vector2Int pos, int nodeCode, List<int> affixList)
        {
            if (affixList == null)
                return false;
            var affixCount = SingletonConfig<S6Config>.instance.GetDateLevel(pos.y)._affixCount;
            // Both bounds are inclusive, so (2, 4) accepts 2 to 4 codes, and an empty list passes
            // only when the minimum is zero or less.
            if (affixList.Count < affixCount.x || affixList.Count > affixCount.y)
                return false;

            bool hasTower = false;
            // Only the pit area part is used; a positive value is one more than the index
            // GetPitArea takes.
            S6NodeCode.ParseNodeCode(nodeCode, out var pitAreaCode, out var t);
            if (pitAreaCode > 0)
            {
                var area = SingletonConfig<S6ResConfig>.instance.GetPitArea(pitAreaCode - 1);
                for (int i = 0; i < affixList.Count; i++)
                {
                    // 否则，去坑区词条池
                    if (area != null && !S6NodeCode.IsComAffix(affixList[i]))
                    {
                        var realPoolIndex = S6NodeCode.GetRealAffixIndex(affixList[i]);
                        // Any index past the end of its pool fails the whole list.
                        if (realPoolIndex >= area.affixPool.list.Count)
                            return false;
                        var affix = area.affixPool.list[realPoolIndex].affix;
                        // At pos.y 2, an affix with requiredDepth 3 passes and one needing 4
                        // fails.
                        if (affix == null || affix.requiredDepth > pos.y + 1)
                            return false;
                        // hasTower is shared by both pools, so a second tower from either one
                        // fails.
                        if (affix is S6TowerAffix)
                        {
                            if (hasTower)
                            {
                                return false;
                            }
                            hasTower = true;
                        }

                        continue;
                    }
                    else
                    {
                        var realPoolIndex = S6NodeCode.GetRealAffixIndex(affixList[i]);
                        if (realPoolIndex >= SingletonConfig<S6ResConfig>.instance.spaceAffixPool.list.Count)
                            return false;
                        // A common code is read from the common pool at its real index.
                        var affix = SingletonConfig<S6ResConfig>.instance.spaceAffixPool.list[realPoolIndex].affix;
                        if (affix == null || affix.requiredDepth > pos.y + 1)
                            return false;
                        if (affix is S6TowerAffix)
                        {
                            if (hasTower)
                            {
                                return false;
                            }
                            hasTower = true;
                        }

                        continue;
                    }
                }
            }
            else
            {
                // Without a pit area, any pit code fails the list.
                for (int i = 0; i < affixList.Count; i++)
                {
                    // 验证是否是公共词条
                    if (!S6NodeCode.IsComAffix(affixList[i]))
                    {
                        return false;
                    }
                    else
                    {
                        var realPoolIndex = S6NodeCode.GetRealAffixIndex(affixList[i]);
                        if (realPoolIndex >= SingletonConfig<S6ResConfig>.instance.spaceAffixPool.list.Count)
                            return false;
                        // This branch checks the index range and the tower count but not
                        // requiredDepth.
                        var affix = SingletonConfig<S6ResConfig>.instance.spaceAffixPool.list[realPoolIndex];
                        if (affix.affix is S6TowerAffix)
                        {
                            if (hasTower)
                            {
                                return false;
                            }
                            hasTower = true;
                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Rolls a new list in three steps: gathers eligible candidates from both pools, picks a
        /// count within the depth level's range, then draws that many times by weight without
        /// repeats.
        /// </summary>
        public static List<int> RandAffixs(Vector2Int pos, int nodeCode)
        {
            _tempList.Clear();
            _tempDic.Clear();
            List<int> retAffixs = new List<int>();

            S6NodeCode.ParseNodeCode(nodeCode, out var pitAreaCode, out var t);
            float sumWeight = 0f;

            for (int i = 0; i < SingletonConfig<S6ResConfig>.instance.spaceAffixPool.list.Count; i++)
            {
                var affix = SingletonConfig<S6ResConfig>.instance.spaceAffixPool.list[i];
                if (affix.affix.requiredDepth <= pos.y + 1)
                {
                    sumWeight += affix.weight;
                    // The flag marks the common pool; IsComAffix and GetRealAffixIndex later read
                    // it back from the code.
                    var archAffixCode = S6NodeCode.GetArchiveAffixCode(i, true);
                    _tempList.Add(archAffixCode);
                    _tempDic[archAffixCode] = affix;
                }
            }

            if (pitAreaCode > 0)
            {
                var area = SingletonConfig<S6ResConfig>.instance.GetPitArea(pitAreaCode - 1);
                for (int i = 0; i < area.affixPool.list.Count; i++)
                {
                    var affix = area.affixPool.list[i];
                    if (affix.affix.requiredDepth <= pos.y + 1)
                    {
                        sumWeight += affix.weight;
                        var archAffixCode = S6NodeCode.GetArchiveAffixCode(i, false);
                        _tempList.Add(archAffixCode);
                        _tempDic[archAffixCode] = affix;
                    }
                }
            }

            var affixCountRange = SingletonConfig<S6Config>.instance.GetDateLevel(pos.y)._affixCount;

            // The integer Random.Range excludes its maximum, hence the + 1, so (1, 3) rolls 1, 2
            // or 3.
            var releadCount = UnityEngine.Random.Range(affixCountRange.x, affixCountRange.y + 1);

            var addedTower = false;
            for (int i = 0; i < releadCount; i++)
            {
                // Roulette pick: the running weights split 0 to sumWeight into one interval per
                // candidate, so weights 2, 3, 5 with rd 4.1 land on the second.
                float rd = Random.Range(0, sumWeight);
                float areaWeight = 0;
                for (int j = 0; j < _tempList.Count; j++)
                {
                    var affixKey = _tempList[j];
                    var affix = _tempDic[affixKey];
                    areaWeight += affix.weight;
                    if (rd < areaWeight)
                    {
                        // Once a tower is held, landing on another tower moves the pick to the
                        // next non-tower that follows, because the running sum stays above rd. If
                        // only towers follow, this round adds nothing and the list comes out
                        // shorter.
                        if (addedTower)
                        {
                            if (affix.affix is S6TowerAffix)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (affix.affix is S6TowerAffix)
                            {
                                addedTower = true;
                            }
                        }

                        retAffixs.Add(affixKey);
                        // Removing the pick and its weight keeps sumWeight equal to the total of
                        // what remains, so no code repeats.
                        _tempList.RemoveAt(j);
                        _tempDic.Remove(affixKey);
                        sumWeight -= affix.weight;
                        break;
                    }
                }
            }

            _tempList.Clear();
            _tempDic.Clear();
            return retAffixs;
        }

        // 返回-1为查找失败
        public static int SelectOneAffix(Vector2Int pos, int nodeCode, List<int> nowList)
        {
            // Picks one extra code for nowList under the same depth, weight and single-tower
            // rules, and returns that code or -1.
            _tempList.Clear();
            _tempDic.Clear();
            S6NodeCode.ParseNodeCode(nodeCode, out var pitAreaCode, out var t);
            float sumWeight = 0f;

            for (int i = 0; i < SingletonConfig<S6ResConfig>.instance.spaceAffixPool.list.Count; i++)
            {
                var archAffixCode = S6NodeCode.GetArchiveAffixCode(i, true);
                // Codes already in nowList are left out of both the candidates and sumWeight.
                if (nowList.Contains(archAffixCode))
                    continue;
                
                var affix = SingletonConfig<S6ResConfig>.instance.spaceAffixPool.list[i];
                if (affix.affix.requiredDepth <= pos.y + 1)
                {
                    sumWeight += affix.weight;
                    _tempList.Add(archAffixCode);
                    _tempDic[archAffixCode] = affix;
                }
            }
            // area stays null without a pit area, so the null-conditional below yields no affix
            // for a pit code.
            var area = (S6PitArea)null;
            if (pitAreaCode > 0)
            {
                area = SingletonConfig<S6ResConfig>.instance.GetPitArea(pitAreaCode - 1);
                for (int i = 0; i < area.affixPool.list.Count; i++)
                {
                    var archAffixCode = S6NodeCode.GetArchiveAffixCode(i, false);
                    if (nowList.Contains(archAffixCode))
                        continue;
                    
                    var affix = area.affixPool.list[i];
                    if (affix.affix.requiredDepth <= pos.y + 1)
                    {
                        sumWeight += affix.weight;
                        _tempList.Add(archAffixCode);
                        _tempDic[archAffixCode] = affix;
                    }
                }
            }

            // A tower already in nowList, from either pool, bars towers from this draw.
            var hasTowerInList = false;
            for (int i = 0; i < nowList.Count; i++)
            {
                var affixCode = nowList[i];
                var realPoolIndex = S6NodeCode.GetRealAffixIndex(affixCode);
                if (S6NodeCode.IsComAffix(affixCode))
                {
                    var affix = SingletonConfig<S6ResConfig>.instance.spaceAffixPool.GetAffix(realPoolIndex);
                    if (affix is S6TowerAffix)
                    {
                        hasTowerInList = true;
                        break;
                    }
                }
                else
                {
                    var affix = area?.affixPool.GetAffix(realPoolIndex);
                    if (affix is S6TowerAffix)
                    {
                        hasTowerInList = true;
                        break;
                    }
                }
            }


            var selectedIndex = -1;
            // An empty candidate set gives sumWeight 0 and no loop turns, so the result is -1.
            float rd = Random.Range(0, sumWeight);
            float addWeight = 0;
            for (int j = 0; j < _tempList.Count; j++)
            {
                var affixKey = _tempList[j];
                var affix = _tempDic[affixKey];
                addWeight += affix.weight;

                if (rd < addWeight)
                {
                    // A barred tower passes the pick to the next non-tower that follows; if only
                    // towers follow, the result stays -1.
                    if (!hasTowerInList || !(affix.affix is S6TowerAffix))
                    {
                        // selectedIndex holds an archive affix code, not a pool index.
                        selectedIndex = affixKey;
                        break;
                    }
                }
            }

            _tempList.Clear();
            _tempDic.Clear();
            return selectedIndex;
        }
    }
}
