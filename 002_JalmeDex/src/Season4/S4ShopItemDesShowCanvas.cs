/*
 * Shows a description popup for a DungeonShard or S3Boss shop entry, with the backgrounds and the
 * name tinted by item quality. Shard entries take their icon and texts from the shard group in the
 * shop config. Boss entries use their own icon and keys built from the item name. The static
 * HideIfNotNull destroys an open popup without running its close callback. Hide runs the callback
 * once and then destroys the popup.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using Season2;
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    [Path("Canvas_S4/S4ShopItemDesShowCanvas", true, true)]
    public class S4ShopItemDesShowCanvas : AComCanvas<S4ShopItemDesShowCanvas>
    {
        public Image iconImg;
        public Image[] bgs;
        public Text desTxt;
        public Text nameTxt;

        public Vector2 maxSize = new Vector2(80, 80);
        private Action _onClose;

        /// <summary>
        /// Used when another popup replaces this one: the close callback is not run, and clearing
        /// _instance drops the reference to the destroyed object.
        /// </summary>
        public static void HideIfNotNull()
        {
            if (_instance != null)
            {
                _instance.CloseDirect();
                _instance = null;
            }
        }

        public void Show(S4ShopItemSetting item, Action onClose)
        {
            _onClose = onClose;

            gameObject.SetActive(true);

            // Quality is the index into the colour tables, and default(Color) is passed as the
            // fallback value to getVal.
            var bgColor = Vals.Inst._itemQuaColorDark.getVal((int)item.quality, default(Color));

            foreach (var l in bgs)
            {
                l.color = bgColor;
            }

            nameTxt.color = Vals.Inst._itemQuaColorBright.getVal((int)item.quality, default(Color));

            // Only DungeonShard and S3Boss fill in the icon and texts; any other type keeps what
            // the prefab already shows.
            if (item.type == S4ShopItemType.DungeonShard)
            {
                var group = SingletonConfig<S4ShopConfig>.instance.GetDunShardGroup(item.itemName);

                iconImg.sprite = group.icon;
                iconImg.SetNativeSize(maxSize);

                nameTxt.text = group.nameKey.local();
                desTxt.text = group.desKey.local();
            }
            else if (item.type == S4ShopItemType.S3Boss)
            {
                var icon = item.GetS3BossIcon();
                iconImg.sprite = icon;
                iconImg.SetNativeSize(maxSize);

                nameTxt.text = item.itemName.local();
                // The description key is the item name plus "_desc", e.g. "boss_a" gives
                // "boss_a_desc".
                desTxt.text = (item.itemName + "_desc").local();
            }
        }

        public void CloseDirect()
        {
            Destroy(gameObject);
        }

        public void Hide()
        {
            // The callback is cleared after its one call, so a later Hide cannot run it again.
            _onClose?.Invoke();
            _onClose = null;

            Destroy(gameObject);
        }
    } 
}
