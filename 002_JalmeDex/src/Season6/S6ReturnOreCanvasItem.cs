/*
 * Displays one ore type's refund. The icon is picked from S6ResConfig.oreIcons by the enum's
 * integer value and resized to its native size, beside the count.
 */
using Season2;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season6
{
    public class S6ReturnOreCanvasItem : MonoBehaviour
    {
        public Image iconImg;
        public Text countTxt;

        public void Show(S6OreType oreType, int count)
        {
            var oreIndex = (int) oreType;
            iconImg.sprite = SingletonConfig<S6ResConfig>.instance.oreIcons[oreIndex];
            iconImg.SetNativeSize();
            countTxt.text = count.ToString();
        }
    }
}
