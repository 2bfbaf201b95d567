/*
 * Shows one reward: the item prefab found by name gives the localized name and the icon, sized
 * with a 128x128 argument, and the count appears as "x" plus the number, e.g. "x5".
 */
using CommonCode;
using DG.Tweening;
using Rewired;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_NYearRewardItem : MonoBehaviour
    {
        public Text itemNameTxt;
        public Image iconImg;
        public Text countTxt;

        public void Show(string itemName, int count)
        {
            gameObject.SetActive(true);
            Game_Item item = Game_Item.getPfb(itemName);
            itemNameTxt.text = item.rGameName.local();
            iconImg.sprite = item.rIcon;
            iconImg.SetNativeSize(new Vector2(128, 128));
            countTxt.text = "x" + count;
        }
    }
}
