/*
 * Holds the endless-event mode settings: a base refresh cost, a cap on the number of modes and a
 * list of per-mode entries. The constructor fills in defaults with four entries. LoadJsonData
 * replaces all of these with values copied from a Vals_EndlessEventModeSettingJson. Lookups by
 * EndlessEventMod scan the list in order and use the first entry whose mode matches. When no entry
 * matches, GetMode returns null and the rate, base-rate and level getters return 0.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

namespace JalmeDex
{
    /// <summary>
    /// 无尽活动配置
    /// json结构
    /// </summary>
	[System.Serializable]
    public class Vals_EndlessEventModeSetting
    {
        public ObscuredInt baseCost; //刷新花费基数
        public ObscuredInt maxModeCount; //词条最大数量
        public List<Vals_EndlessEventMode> modes; //词条组

        /// <summary>
        /// Overwrites the settings in place from the parsed JSON. The two scalars are copied first.
        /// Each JSON mode then becomes a new Vals_EndlessEventMode with the same six fields,
        /// appended in JSON order. Duplicate modes are all kept, but lookups only ever reach the
        /// first of them.
        /// </summary>
        public void LoadJsonData(Vals_EndlessEventModeSettingJson json)
        {
            baseCost = json.baseCost;
            maxModeCount = json.maxModeCount;
            // Clearing first drops the constructor's default entries, so after loading the list
            // holds exactly the JSON modes. An empty JSON list leaves it empty, and every lookup
            // then misses.
            modes.Clear();

            for (int i = 0; i < json.modes.Count; i++)
            {
                var _json = json.modes[i];
                var mode = new Vals_EndlessEventMode();
                mode.mode = _json.mode;
                mode.gold = _json.gold;
                mode.gem = _json.gem;
                mode.rate = _json.rate;
                mode.baseRate = _json.baseRate;
                mode.minLevel = _json.minLevel;
                modes.Add(mode);
            }
        }

        /// <summary>
        /// 获取模式
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Vals_EndlessEventMode GetMode(EndlessEventMod mode)
        {
            foreach (var item in modes)
            {
                if (item.mode == mode)
                {
                    return item;
                }
            }

            return null;
        }


        /// <summary>
        /// 设置默认
        /// </summary>
        public Vals_EndlessEventModeSetting()
        {
            // The default entries set only mode, rate, minLevel and gold. baseRate and gem keep
            // whatever Vals_EndlessEventMode gives them by default until LoadJsonData replaces the
            // list.
            baseCost = 500;
            maxModeCount = 5;
            modes = new List<Vals_EndlessEventMode>()
            {
                new Vals_EndlessEventMode()
                {
                    mode = EndlessEventMod.Bless,
                    rate = 0.05f,
                    minLevel = 200,
                    gold = 500,
                },
                new Vals_EndlessEventMode()
                {
                    mode = EndlessEventMod.Cage,
                    rate = 0.05f,
                    minLevel = 200,
                    gold = 500,
                },
                new Vals_EndlessEventMode()
                {
                    mode = EndlessEventMod.SpaceRoom,
                    rate = 0.05f,
                    minLevel = 200,
                    gold = 500,
                },
                new Vals_EndlessEventMode()
                {
                    mode = EndlessEventMod.SpecialGhost,
                    rate = 0.05f,
                    minLevel = 400,
                    gold = 500,
                },
            };
        }

        /// <summary>
        /// 获取概率
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public float GetRate(EndlessEventMod mode)
        {
            foreach (var item in modes)
            {
                if (item.mode == mode)
                {
                    return item.rate;
                }
            }
            
            // A mode with no entry reads as rate 0, which looks the same as an entry configured
            // with rate 0.
            return 0;
        }

        /// <summary>
        /// 获取概率
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public float GetBaseRate(EndlessEventMod mode)
        {
            foreach (var item in modes)
            {
                if (item.mode == mode)
                {
                    return item.baseRate;
                }
            }
            
            return 0;
        }

        /// <summary>
        /// 获取最小等级
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public int GetMinLv(EndlessEventMod mode)
        {
            foreach (var item in modes)
            {
                if (item.mode == mode)
                {
                    return item.minLevel;
                }
            }
            
            return 0;
        }
    }
}
