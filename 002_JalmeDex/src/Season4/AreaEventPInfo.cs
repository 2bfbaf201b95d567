/*
 * Fills one area's event-point panel for a global point index by reading that point's map data and
 * setting the name, type label and description. While the point's nearFound flag is set, the name
 * shows "???" and the description is hidden. Otherwise the description is hidden once the player
 * has triggered the point. Language lookups run in a try block, so a failed lookup is logged and
 * the rest of the panel stays as set.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using JalmeDex;
using CommonCode;

namespace Season4
{
    public class AreaEventPInfo : MonoBehaviour
    {
        public Text nameTxt;
        public Text typeTxt;
        public PointDesShow desShow;

        public void Show(int gpIndex)
        {
            int ei, pi;
            // The second out value is used as the area index and the first as the point index
            // within that area.
            MapData.ChangeGlobalToLocal(gpIndex, out ei, out pi);

            gameObject.SetActive(true);
            MapPointData pd = Season4Data.Data.global.mapData.areas[pi].points[ei];
            if (pd.nearFound == true)
            {
                nameTxt.text = "???";
                desShow.gameObject.SetActive(false);
            }
            else
            {
                if (Season4Data.Data.self.HasTriggerEventPoint(gpIndex))
                {
                    desShow.gameObject.SetActive(false);
                }
                else
                {
                    desShow.gameObject.SetActive(true);
                }
                string name = SingletonConfig<Season4Config>.instance.nodeNames.GetName(gpIndex, pd.type);
                nameTxt.text = CommonCode.Ex.local(name);
            }

            try
            {
                typeTxt.text = "(" + S4LanguageUtil.GetEventPointTypeLocal() + ")";
                S4EventLangInfoDomain infoDomain = LangSingletonConfig<S4EventLangConfig>.instance.GetEvent(pi, pd.eventIndex);
                desShow.Show(infoDomain.des);
            }
            catch (System.Exception err)
            {
                Debug.LogException(err);
            }
        }
    }
}
