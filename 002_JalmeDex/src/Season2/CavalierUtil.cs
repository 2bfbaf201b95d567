/*
 * Builds CavalierEntity records, either at random or from configured special designs, and produces
 * the language keys for their names and descriptions. CreateRandomOne picks a level and sends
 * level 6 to the special path and levels 1 to 5 to CreateCommon. Every create path ends in
 * SetOther, which stamps a creation time, rolls the spy flag and clears leak. CreateCommon draws a
 * point total from the level's range and a weighted number of property types, then splits the
 * points among those types. The highest-valued property then chooses the name prefix, suffix,
 * description and icon indices. All randomness comes from UnityEngine.Random and the config
 * singletons.
 */
using UnityEngine;
using System;

namespace Season2
{
    public class CavalierUtil
    {
        /// <summary>
        /// 获取智囊名字的key
        /// </summary>
        public static string GetCavalierNameLangeuageKey(string name)
        {
            // For example, name "abc" gives "s2_ghost_name_abc".
            return "s2_ghost_name_" + name;
        }

        /// <summary>
        /// 获取智囊描述的key
        /// </summary>
        public static string GetCavalierDesLangeuageKey(string name)
        {
            return "s2_ghost_des_" + name;
        }

        /// <summary>
        /// Final step shared by every create method. It overwrites createTime, spy and leak, so
        /// these three fields always come from here, whatever was set before.
        /// </summary>
        private static void SetOther(CavalierEntity entity, bool includeSpy)
        {
            #region 设置创建时间

            DateTime serverTime;
            // Uses the synced server time when sync has succeeded, otherwise the local
            // DateTime.Now. The result is stored as the string from DateUtil.FormateDateTime.
            if (JalmeDex.Game_SaveLoad.rIsSyncServerTimeOk)
            {
                serverTime = JalmeDex.Game_SaveLoad.rDateNow;
            }
            else
            {
                serverTime = DateTime.Now;
            }

            var str = DateUtil.FormateDateTime(serverTime);

            entity.createTime = str;

            #endregion

            #region 设置间谍

            // spyPercent is read as a percentage. With 15, a roll below 15 out of [0,100) marks
            // the entity as a spy, about a 15% chance. Passing includeSpy false always leaves spy
            // false.
            if (includeSpy && UnityEngine.Random.Range(0.0f, 100.0f) < SingletonConfig<Season2Config>.instance.data.cavalierSet.spyPercent)
            {
                entity.spy = true;
            }
            else
            {
                entity.spy = false;
            }

            #endregion
             
            entity.leak = false;
        }

        /// <summary>
        /// 创建一个指定的能力系数
        /// </summary>
        public static CavalierEntity CreateSpecail(SpecialCavalierDesign info, bool includeSpy = true)
        {
            CavalierEntity ret = new CavalierEntity();

            // Special entities are fixed at level 6, the value CreateRandomOne maps to this path.
            ret.lv = 6;

            var specialInfo = info;

            ret.nameSet.name = specialInfo.name;

            // Each configured property and value pair is written directly. Properties not listed
            // are not touched here.
            foreach (var s in specialInfo.propertyValues)
            {
                ret.property.SetValue(s.p, s.value);
            }

            SetOther(ret, includeSpy);

            return ret;
        }

        /// <summary>
        /// 创建一个特殊的能力系数
        /// </summary>
        /// <returns></returns>
        public static CavalierEntity CreateSpecail(bool includeSpy = true)
        {
            CavalierEntity ret = new CavalierEntity();

            ret.lv = 6;

            // Picks a uniformly random entry from the configured special list. Int Random.Range
            // excludes the upper bound, so every index it returns is valid when the list is
            // non-empty.
            int index = UnityEngine.Random.Range(0, SingletonConfig<Season2Config>.instance.specialCavaliers.Count);

            var specialInfo = SingletonConfig<Season2Config>.instance.specialCavaliers[index];

            ret.nameSet.name = specialInfo.name;

            foreach (var s in specialInfo.propertyValues)
            {
                ret.property.SetValue(s.p, s.value);
            }

            SetOther(ret, includeSpy);

            return ret;
        }


        /// <summary>
        /// 等级1~5
        /// </summary>
        public static CavalierEntity CreateCommon(int lv = -1, bool includeSpy = true)
        {  
            CavalierEntity ret = new CavalierEntity();

            //异常则随机
            if (lv < 1)
            {
                // Int Range excludes the max, so this yields a level from 1 to 5.
                lv = UnityEngine.Random.Range(1, 6);
            }

            ret.lv = lv;

            // lvSets is indexed by level minus one, so entry 0 configures level 1.
            var lvSetting = SingletonConfig<Season2Config>.instance.data.cavalierSet.lvSets[lv - 1];

            //属性点分配
            int max = UnityEngine.Random.Range(lvSetting.propertyPointRange.x, lvSetting.propertyPointRange.y + 1);

            //属性点类型数
            float allWeights = 0;
            // Sums the count weights so that one roll in [0, allWeights] can be mapped to a single
            // entry.
            for (int i = 0; i < lvSetting.countWeights.Count; i++)
            {
                allWeights += lvSetting.countWeights[i].weight;
            }

            int countNum = 1;
            // Cumulative pick. With weights 2, 3 and 5 (total 10) and a roll of 4, the running sum
            // reaches 5 at the second entry, so that entry's count is used. countNum stays 1 if no
            // entry matches.
            float f = UnityEngine.Random.Range(0, allWeights);

            float chooseW = 0;
            for (int i = 0; i < lvSetting.countWeights.Count; i++)
            {
                chooseW += lvSetting.countWeights[i].weight;
                if (chooseW >= f)
                {
                    countNum = lvSetting.countWeights[i].count;
                    break;
                }
            }
             
            //属性点类型列表
            var myTypeList = new System.Collections.Generic.List<CavalierPropertyType>();

            // Copies the level's type list so picks can be removed without changing config. Each
            // type is drawn at most once, and fewer than countNum types are taken if the list runs
            // out.
            var leftTypes = new System.Collections.Generic.List<CavalierPropertyType>(lvSetting.proertyTypeList);

            for (int i = 0; i < countNum; i++)
            {
                if (leftTypes.Count == 0)
                {
                    break;
                }

                int indexX = UnityEngine.Random.Range(0, leftTypes.Count);
                myTypeList.Add(leftTypes[indexX]);
                leftTypes.RemoveAt(indexX);
            }

            //分配属性
            float maxP = 0f;
            CavalierPropertyType mainP = CavalierPropertyType.Lead;
            // Every type but the last gets a random share from 1 up to the points left, minus one
            // point reserved for each remaining type. Example: max 10 with 3 types. The first gets
            // 1 to 8, say 5, leaving 5. The second gets 1 to 4, say 2, leaving 3 for the last.
            for (int i = 0; i < myTypeList.Count - 1; i++)
            {
                int left = max - (myTypeList.Count - i - 1) ;
                int value = UnityEngine.Random.Range(1, (left + 1));
                ret.property.SetValue(myTypeList[i], value);
                max -= value;

                // Tracks the largest share as the main property. Because the test is >=, a later
                // equal value takes over.
                if (value >= maxP)
                {
                    maxP = value;
                    mainP = myTypeList[i];
                }
            }

            // The last type receives whatever remains, so the shares add up to the drawn total.
            ret.property.SetValue(myTypeList[myTypeList.Count - 1], max);

            if (max >= maxP)
            {
                mainP = myTypeList[myTypeList.Count - 1];
            }

            //设置名字  
            ret.nameSet.mainP = mainP;

            // The main property selects the prefix pool, the description set and the icon list.
            // Only indices into them are stored on the entity.
            var preList = LangSingletonConfig<Season2GhostNameConfig>.instance.nameSetting.GetPrefixListByProperty(mainP);

            int prefixIndex = UnityEngine.Random.Range(0, preList.Count);

            ret.nameSet.namePre = prefixIndex;

            var sufLis = LangSingletonConfig<Season2GhostNameConfig>.instance.nameSetting.suffixs;

            int sufIndex = UnityEngine.Random.Range(0, sufLis.Count);

            ret.nameSet.nameSuffix = sufIndex;
             
            //随机描述
            var des = LangSingletonConfig<Season2GhostNameConfig>.instance.desSetting.GetDesSettingByProperty(mainP);

            ret.nameSet.des1 = UnityEngine.Random.Range(0, des.list1.Count);
            ret.nameSet.des2 = UnityEngine.Random.Range(0, des.list2.Count);
            ret.nameSet.des3 = UnityEngine.Random.Range(0, des.list3.Count);
            ret.nameSet.des4 = UnityEngine.Random.Range(0, des.list4.Count);
             
            //随机头像
            var icons = SingletonConfig<Season2Config>.instance.personIcons.GetIconList(mainP);
            ret.iconIndex = UnityEngine.Random.Range(0, icons.Count);

            //设置其他
            SetOther(ret, includeSpy);

            return ret;
        }


        /// <summary>
        /// 创建一个随机的（大于5级则是特殊的）
        /// </summary>
        /// <param name="lv"></param>
        /// <param name="includeSpy"></param>
        /// <returns></returns>
        public static CavalierEntity CreateRandomOne(int lv = -1, bool includeSpy = true)
        {
            //异常则随机
            if (lv < 1)
            {
                // Range(1, 7) gives 1 to 6, so about one in six random calls produces a special
                // entity.
                lv = UnityEngine.Random.Range(1, 7);
            }

            // Only exactly 6 takes the special path; every other level goes to CreateCommon.
            if (lv == 6)
            {
                return CreateSpecail(includeSpy);
            }

            return CreateCommon(lv, includeSpy);
        }
    }
}
