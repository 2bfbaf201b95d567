/*
 * Button that shows the affix of the current map area. ShowAffix swaps the icon when the area
 * changes, and pressing the button shows the affix description until release. Area data comes from
 * the global Season4Data map, and the affix comes from config. It is a lazily found singleton, and
 * ShowAsNormalPos moves it between two anchored positions.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using Spine;
using FENNERA;
namespace Season4
{
    public class S4AreaAffixBtt : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        static S4AreaAffixBtt _instance;

        public static S4AreaAffixBtt instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<S4AreaAffixBtt>();
                }

                return _instance;
            }
        }

        public Vector2 normalPos;
        public Vector2 infoPanelPos;
        public Image iconImg;
        public GameObject desRoot;
        public PointAffixShow affixShow;

        void Start()
        {
            ShowAsNormalPos(true);
        }

        public void ShowAsNormalPos(bool value)
        {
            RectTransform rt = (RectTransform)transform;
            if (value)
            {
                rt.anchoredPosition = normalPos;
            }
            else
            {
                rt.anchoredPosition = infoPanelPos;
            }
        }

        void OnEnable()
        {
            // The description starts hidden each time the object is enabled.
            desRoot.SetActive(false);
        }

        /// <summary>
        /// -1 means no area has been shown yet; presses are ignored until ShowAffix runs.
        /// </summary>
        int _areaIndex = -1;
        public void ShowAffix(int areaIndex)
        {
            // Repeat calls for the same area return early, so the icon is not reloaded.
            if (_areaIndex == areaIndex)
            {
                return;
            }

            _areaIndex = areaIndex;
            desRoot.SetActive(false);
            MapAreaData data = Season4Data.Data.@global.mapData.areas[areaIndex];
            AS4NodeAffix affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(data.affix);
            // If no affix is found, the previous icon stays.
            if (affix != null)
            {
                iconImg.sprite = affix.icon;
                iconImg.SetNativeSize();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if(_areaIndex < 0)
                return;
            // The description stays visible only while the pointer is held down.
            this.desRoot.SetActive(true);
            MapAreaData data = Season4Data.Data.@global.mapData.areas[_areaIndex];
            AS4NodeAffix affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(data.affix);
            affixShow.Show(affix);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            desRoot.SetActive(false);
        }
    }
}
