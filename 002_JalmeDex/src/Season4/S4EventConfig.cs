/*
 * Config asset holding the potion pool and the per-area event definitions, with lookups that pick
 * an area's list and wrap indices into it.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Season4
{
    [ConfigPath("Config_S4/S4EventConfig")]
    [CreateAssetMenu(fileName = "S4EventConfig", menuName = "Season/S4EventConfig")]
    public class S4EventConfig : SingletonConfig<S4EventConfig>
    {
        public List<string> potions = new List<string>();
        public S4EventSetting eventSet = new S4EventSetting();
        /// <summary>
        /// Draws up to count distinct potions from a copy of the pool, removing each pick so none
        /// repeats. The generator is seeded with eventIndex, so the same event index gives the same
        /// potions for the same pool. Fewer than count come back when the pool runs out.
        /// </summary>
        public List<string> GetRewardPotions(int eventIndex, int count)
        {
            List<string> list = new List<string>();
            List<string> tmp = new List<string>();
            tmp.AddRange(this.potions);
            MyRandom r = new MyRandom(eventIndex);
            for (int i = 0; i < count; i++)
            {
                if (tmp.Count == 0)
                    break;
                var index = r.Rand(0, tmp.Count);
                list.Add(tmp[index]);
                tmp.RemoveAt(index);
            }
            return list;
        }

        /// <summary>
        /// An areaIndex of 0 or 1 maps to its own list; any other value gets area2.
        /// </summary>
        public List<S4EventDomain> GetAreaEvents(int areaIndex)
        {
            if (areaIndex == 0)
                return eventSet.area0;
            if (areaIndex == 1)
                return eventSet.area1;
            return eventSet.area2;
        }
        /// <summary>
        /// Wraps eventIndex by the list size, so index 5 over 3 events returns events[2]. An empty
        /// list gives null.
        /// </summary>
        public S4EventDomain GetEvent(int areaIndex, int eventIndex)
        {
            var events = GetAreaEvents(areaIndex);
            if (events.Count > 0)
            {
                var pIndex = eventIndex % events.Count;
                return events[pIndex];
            }
            return null;
        }
    }
}
