/*
 * Per-language event text, looked up with the same area selection and modulo wrapping as
 * S4EventConfig.GetEvent. A given area and event index land on matching slots in both configs
 * whenever the two lists for that area have the same length.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    [LangConfigPath("Config_S4/EventLang/")]
    [CreateAssetMenu(fileName = "S4EventLangConfig", menuName = "Season/S4EventLangConfig")]
    public class S4EventLangConfig : LangSingletonConfig<S4EventLangConfig>
    {
        public S4EventLangSetting langSet = new S4EventLangSetting();

        List<S4EventLangInfoDomain> GetAreaEvents(int areaIndex)
        {
            if (areaIndex == 0)
                return langSet.area0;
            if (areaIndex == 1)
                return langSet.area1;
            return langSet.area2;
        }
        public S4EventLangInfoDomain GetEvent(int areaIndex, int eventIndex)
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
