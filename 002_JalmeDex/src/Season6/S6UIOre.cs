/*
 * Ore panel: Start assigns each icon its sprite from S6ResConfig at native size once. Update
 * writes each ore count every frame in the short K/M/B form from CommonCode.Ex.toKMBStr.
 */
using CommonCode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    public class S6UIOre : MonoBehaviour
    {
        public Image[] oreIcons = new Image[4];

        public Text[] oreTxts = new Text[4];

        void Start()
        {
            // The config's oreIcons is indexed with the same i, so it needs at least as many
            // sprites as this array has entries.
            for (int i = 0; i < oreIcons.Length; i++)
            {
                oreIcons[i].sprite = SingletonConfig<S6ResConfig>.instance.oreIcons[i];
                oreIcons[i].SetNativeSize();
            }
        }
        void Update()
        {
            for (int i = 0; i < oreTxts.Length; i++)
            {
                // The text index doubles as the ore index, so oreTxts must be ordered by ore type.
                var ore = S6Data.Data.GetOreCount(i);
                oreTxts[i].text = CommonCode.Ex.toKMBStr(ore);
            }

        }
    }
}
