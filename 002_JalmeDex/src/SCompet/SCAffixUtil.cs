/*
 * Picks random affixes for the endless season mode and converts between tier-local and global
 * affix indices. Each picker reads the normal or hard affix set from SCEndlessConfig according to
 * the difficulty mode, plus the per-mode endless data that records the affixes and tags already on
 * the floor. High and mid picks skip entries whose tag or global index is already used. Low picks
 * are seeded from the run seed and the floor and capped by a maximum multiplier. Every picker
 * strips banned entries before choosing, and all of them share one static scratch list, so calls
 * must not overlap.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace SCompet
{
    // 赛季赛词条工具类
    public class SCAffixUtil
    {
        /// <summary>
        /// Scratch list of candidate local indices; each picker clears it before filling it, so its
        /// contents are only meaningful until the next picker call.
        /// </summary>
        private static List<int> _tempIndexList = new List<int>();

        // 判断是否是Boss层
        public static bool IsBossFloor(int floor)
        {
            // Floors ending in 3, 6 or 0 count as boss floors; for example, 13 gives 3 and is a
            // boss floor, while 15 gives 5 and is not.
            int last = floor % 10;
            return last == 3 || last == 6 || last == 0;
        }

        // 获取词条在全局的索引
        public static int GetGlobalIndex(SCEndlessAffixType affixType, int localIndex)
        {
            // A negative local index means no affix and maps to -1 whatever the type.
            if (localIndex < 0) { return -1; }
            // Mid adds 10000 and High adds 20000, so local index 7 of the Mid pool becomes 10007;
            // types not matched by the switch keep the local index unchanged.
            int index = localIndex;
            switch (affixType)
            {
                case SCEndlessAffixType.Mid:
                    index += 10000;
                    break;
                case SCEndlessAffixType.High:
                    index += 20000;
                    break;
            }

            return index;
        }

        // 解析词条在全局的索引
        public static void ParseGlobalIndex(int globalIndex, out SCEndlessAffixType affixType, out int localIndex)
        {
            affixType = SCEndlessAffixType.Low;
            if (globalIndex < 0)
            {
                localIndex = -1;
                return;
            }

            // Inverse of GetGlobalIndex: 20015 gives local 15 and area 2, which is High. Any area
            // other than 1 or 2 leaves the type Low, so this relies on local indices staying below
            // 10000.
            localIndex = globalIndex % (10000);
            int area = globalIndex / 10000;
            if (area == 1) { affixType = SCEndlessAffixType.Mid; return; }
            if (area == 2) { affixType = SCEndlessAffixType.High; return; }
        }

        // 无尽随机一个词条
        public static void EndlessRandOneAffix(int floor, SCDifficultyMode difMode,
            out SCEndlessAffixType affixType, out int index)
        {
            // This overload returns a tier-local index together with the chosen type, and the
            // index stays -1 if the Low fallback also finds nothing.
            affixType = SCEndlessAffixType.Low;
            index = -1;
            var affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.normal;
            if (difMode == SCDifficultyMode.Hard)
            {
                affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.hard;
            }

            // Every tenth floor forces a High affix. Other boss floors, those ending in 3 or 6,
            // draw the type from the boss weights, and all remaining floors use the normal
            // weights; each weight table receives the floor number.
            if (floor % 10 == 0)
            {
                affixType = SCEndlessAffixType.High;
            }
            else if (IsBossFloor(floor))
            {
                affixType = affixSet.bossLvWeight.RandomAffixType(floor);
            }
            else
            {
                affixType = affixSet.normalLvWeight.RandomAffixType(floor);
            }

            switch (affixType)
            {
                case SCEndlessAffixType.Low:
                    index = EndlessRandOneLowAffix(difMode, floor);
                    break;
                case SCEndlessAffixType.Mid:
                    index = EndlessRandOneMidAffix(difMode);
                    // An exhausted Mid or High pool falls back to a Low pick, and the reported
                    // type is switched to match it.
                    if (index < 0)
                    {
                        index = EndlessRandOneLowAffix(difMode, floor);
                        affixType = SCEndlessAffixType.Low;
                    }

                    break;
                default:
                    index = EndlessRandOneHighAffix(difMode);
                    if (index < 0)
                    {
                        index = EndlessRandOneLowAffix(difMode, floor);
                        affixType = SCEndlessAffixType.Low;
                    }

                    break;
            }

            var endlessData = SCData.Data.endlessData.GetDifModeData(difMode);
            var localAffix = affixSet.FindAffixByIndex(affixType, index);
            // Records the chosen affix's tag for this difficulty mode, so later High and Mid picks
            // skip affixes with the same tag; a tag already present is not added again.
            if (localAffix != null && localAffix.tag.isNotNull() && !endlessData.floorAffixTags.Contains(localAffix.tag))
            {
                endlessData.floorAffixTags.Add(localAffix.tag);
            }
        }

        // 无尽随机指定类型的词条，返回全局索引
        public static void EndlessRandOneAffix(int floor, SCDifficultyMode difMode,
            SCEndlessAffixType affixType, out int index, int addDifMode = -1)
        {
            // Unlike the overload above, this one returns a global index, and -1 when every
            // attempt fails.
            index = -1;
            var affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.normal;
            if (difMode == SCDifficultyMode.Hard)
            {
                affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.hard;
            }

            // Retries until a pick succeeds. After each failure the type's numeric value is
            // shifted by addDifMode, and the loop exits once the next value would leave the range
            // 0 to 2.
            while (index == -1)
            {
                switch (affixType)
                {
                    case SCEndlessAffixType.Low:
                        index = EndlessRandOneLowAffix(difMode, floor);
                        break;
                    case SCEndlessAffixType.Mid:
                        index = EndlessRandOneMidAffix(difMode);
                        break;
                    default:
                        index = EndlessRandOneHighAffix(difMode);
                        break;
                }

                if (index < 0)
                {
                    int nextType = addDifMode + (int)affixType;
                    if (nextType >= 0 && nextType <= 2)
                    {
                        affixType = (SCEndlessAffixType)nextType;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            var endlessData = SCData.Data.endlessData.GetDifModeData(difMode);
            var localAffix = affixSet.FindAffixByIndex(affixType, index);
            if (localAffix != null && localAffix.tag.isNotNull() && !endlessData.floorAffixTags.Contains(localAffix.tag))
            {
                endlessData.floorAffixTags.Add(localAffix.tag);
            }

            // Converted last, so a failed search still ends as -1.
            index = SCAffixUtil.GetGlobalIndex(affixType, index);
        }

        // 随机一个高分词条
        static int EndlessRandOneHighAffix(SCDifficultyMode difMode)
        {
            var affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.normal;
            if (difMode == SCDifficultyMode.Hard)
            {
                affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.hard;
            }

            // A pool entry is a candidate only if its tag is not yet used on this floor and its
            // global index is not already in floorAffixes. Banned entries are then removed and one
            // of the rest is picked uniformly, or -1 is returned when none remain.
            var endlessData = SCData.Data.endlessData.GetDifModeData(difMode);
            var affixPool = affixSet.highAffixPool;
            _tempIndexList.Clear();
            for (int i = 0; i < affixPool.Count; i++)
            {
                if (affixPool[i].tag.isNotNull() && endlessData.floorAffixTags.Contains(affixPool[i].tag))
                {
                    continue;
                }

                int globalIndex = SCAffixUtil.GetGlobalIndex(SCEndlessAffixType.High, i);
                if (endlessData.floorAffixes.Contains(globalIndex)) { continue; }
                _tempIndexList.Add(i);
            }

            SingletonConfig<SCEndlessConfig>.instance.affixBan.RemoveLocalList(
                _tempIndexList, difMode, SCEndlessAffixType.High);

            if (_tempIndexList.Count > 0)
            {
                // The integer Random.Range excludes its upper bound, so randIndex is always a
                // valid position in the list.
                int randIndex = Random.Range(0, _tempIndexList.Count);
                return _tempIndexList[randIndex];
            }

            return -1;
        }

        // 随机一个中分词条
        static int EndlessRandOneMidAffix(SCDifficultyMode difMode)
        {
            var affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.normal;
            if (difMode == SCDifficultyMode.Hard)
            {
                affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.hard;
            }

            // Same filtering as the High picker, applied to the mid pool with Mid-tier global
            // indices.
            var endlessData = SCData.Data.endlessData.GetDifModeData(difMode);
            var affixPool = affixSet.midAffixPool;
            _tempIndexList.Clear();
            for (int i = 0; i < affixPool.Count; i++)
            {
                if (affixPool[i].tag.isNotNull() && endlessData.floorAffixTags.Contains(affixPool[i].tag))
                {
                    continue;
                }

                int globalIndex = SCAffixUtil.GetGlobalIndex(SCEndlessAffixType.Mid, i);
                if (endlessData.floorAffixes.Contains(globalIndex)) { continue; }
                _tempIndexList.Add(i);
            }

            SingletonConfig<SCEndlessConfig>.instance.affixBan.RemoveLocalList(
                _tempIndexList, difMode, SCEndlessAffixType.Mid);

            if (_tempIndexList.Count > 0)
            {
                int randIndex = Random.Range(0, _tempIndexList.Count);
                return _tempIndexList[randIndex];
            }

            return -1;
        }

        // 随机一个低分词条
        static int EndlessRandOneLowAffix(SCDifficultyMode difMode, int floor)
        {
            var affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.normal;
            if (difMode == SCDifficultyMode.Hard)
            {
                affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.hard;
            }

            var affixPool = affixSet.lowAffixPool;
            // An empty low pool returns -1 before the random state is touched.
            if (affixPool.Count == 0)
            {
                return -1;
            }

            var endlessData = SCData.Data.endlessData.GetDifModeData(difMode);
            // The global random state is saved here and restored below, so the seeded draws stay
            // repeatable without disturbing other code's random sequence.
            UnityEngine.Random.State randState = UnityEngine.Random.state;
            // The first draw is seeded by the seed minus floor/10, so every floor from 20 to 29,
            // where integer division gives 2, picks the same source tag.
            Random.InitState(endlessData.seed - floor / 10);
            int randIndex = Random.Range(0, affixPool.Count);
            var srcTag = affixPool[randIndex].tag;

            _tempIndexList.Clear();
            for (int i = 0; i < affixPool.Count; i++)
            {
                // Candidates are the low affixes sharing that tag whose multiplier for the next
                // floor is still under their cap.
                if (affixPool[i].tag != srcTag) { continue; }
                if (!IsLessThanMaxMultiply(difMode, i)) { continue; }
                _tempIndexList.Add(i);
            }

            SingletonConfig<SCEndlessConfig>.instance.affixBan.RemoveLocalList(
                _tempIndexList, difMode, SCEndlessAffixType.Low);

            int localIndex = -1;
            if (_tempIndexList.Count > 0)
            {
                // The second draw is seeded by the seed minus the floor itself, so the pick within
                // the tag group changes from floor to floor but repeats for the same seed and
                // floor.
                Random.InitState(endlessData.seed - floor);
                int randIndex2 = Random.Range(0, _tempIndexList.Count);
                localIndex = _tempIndexList[randIndex2];
            }

            UnityEngine.Random.state = randState;

            // If no same-tag candidate survives, falls back to an unseeded search across the whole
            // low pool.
            if (localIndex >= 0) { return localIndex; }
            return RandLowAffixNoCheckTag(difMode);
        }

        /// <summary>
        /// Compares the multiplier the low affix would have on the next floor (floor + 1), looked
        /// up by its global index, against its maxMultiply; an empty pool counts as under the cap.
        /// </summary>
        static bool IsLessThanMaxMultiply(SCDifficultyMode difMode, int affixIndex)
        {
            var affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.normal;
            if (difMode == SCDifficultyMode.Hard)
            {
                affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.hard;
            }

            var affixPool = affixSet.lowAffixPool;
            if (affixPool.Count == 0)
            {
                return true;
            }

            var endlessData = SCData.Data.endlessData.GetDifModeData(difMode);
            var affix = affixPool[affixIndex];
            int globalIndex = SCAffixUtil.GetGlobalIndex(SCEndlessAffixType.Low, affixIndex);
            float mul = endlessData.GetAffixMul(globalIndex, endlessData.floor + 1);
            if (mul < affix.maxMultiply)
            {
                return true;
            }

            return false;
        }

        static int RandLowAffixNoCheckTag(SCDifficultyMode difMode)
        {
            var affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.normal;
            if (difMode == SCDifficultyMode.Hard)
            {
                affixSet = SingletonConfig<SCEndlessConfig>.instance.affixSet.hard;
            }

            var affixPool = affixSet.lowAffixPool;
            if (affixPool.Count == 0)
            {
                return -1;
            }

            _tempIndexList.Clear();
            for (int i = 0; i < affixPool.Count; i++)
            {
                _tempIndexList.Add(i);
            }

            SingletonConfig<SCEndlessConfig>.instance.affixBan.RemoveLocalList(
                _tempIndexList, difMode, SCEndlessAffixType.Low);

            var endlessData = SCData.Data.endlessData.GetDifModeData(difMode);
            // Walks the unbanned indices cyclically from a random start and returns the first one
            // under its cap. With 4 candidates and start 2 the order is 2, 3, 0, 1; an empty list
            // skips the loop and returns -1.
            int start = Random.Range(0, _tempIndexList.Count);
            for (int i = 0; i < _tempIndexList.Count; i++)
            {
                int checkIndex = (start + i) % _tempIndexList.Count;
                int localIndex = _tempIndexList[checkIndex];
                var affix = affixPool[localIndex];
                int globalIndex = SCAffixUtil.GetGlobalIndex(SCEndlessAffixType.Low, localIndex);
                float mul = endlessData.GetAffixMul(globalIndex, endlessData.floor + 1);
                if (mul < affix.maxMultiply)
                {
                    return localIndex;
                }
            }

            return -1;
        }
    }
}
