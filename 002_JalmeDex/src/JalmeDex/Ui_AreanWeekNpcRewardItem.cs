/*
 * Fills one weekend arena reward entry: gives it a random tilt, then shows the reward count and
 * the icon and localized name taken from the item prefab's Game_Item.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_AreanWeekNpcRewardItem : MonoBehaviour
    {
        public Text nameTxt;
        public Image itemIcon;
        public Text countTxt;

        /// <summary>
        /// Limits in degrees for the random Z tilt; the float range includes both ends.
        /// </summary>
        public Vector2 rRange = new Vector2(-5, 5);

        public void Show(ArenaWeekEndRewardItem domain)
        {
            float rotate = Random.Range(rRange.x, rRange.y);

            transform.localEulerAngles = new Vector3(0, 0, rotate);

            countTxt.text = domain._count.ToString();

            Game_Item item = domain._item.loaded.GetComponent<Game_Item>();

            itemIcon.sprite = item.rIcon;
            itemIcon.SetNativeSize();

            nameTxt.text = Ex.local(item.rGameName);
        }
    }
}
