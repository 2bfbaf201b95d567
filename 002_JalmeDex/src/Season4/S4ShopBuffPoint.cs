/*
 * Displays one shop buff slot. Show takes the slot index and builds the localized name from
 * "s4_shop_buff" + index. It picks an icon from the prefab referenced by Season4Config and
 * switches between the unlocked and locked roots. isUnLock exposes the unlock state cached during
 * the last Show.
 */
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;

namespace Season4
{
    public class S4ShopBuffPoint : MonoBehaviour
    {
        public Text pointNameTxt;
        public GameObject unlockRoot;
        public GameObject lockedRoot;
        public Image[] icons;

        private int _index;
        private bool _isUnLock = false;
        public bool isUnLock
        {
            get
            {
                return _isUnLock;
            }
        }
        public void Show(int index)
        {
            _index = index;
            var key = "s4_shop_buff" + index;
            pointNameTxt.text = CommonCode.Ex.local(key);

            // Stays null when the referenced prefab isn't loaded, which leaves every icon image
            // without a sprite.
            Sprite sprite = null;
            var objRef = SingletonConfig<Season4Config>.instance.GetShopBuffRef(index);
            var loaded = objRef.loaded;
            if (loaded != null)
            {
                var aS4SpecialBuff = loaded.GetComponent<AS4SpecialBuff>();
                if (aS4SpecialBuff != null)
                {
                    sprite = aS4SpecialBuff.icon;
                }
                else
                {
                    var gameRoleBuff = loaded.GetComponent<Game_RoleBuff>();
                    if(gameRoleBuff != null)
                    {
                        sprite = gameRoleBuff.uiIcon;
                    }
                    else 
                    {
                        // The last branch reads Game_RoleSkill directly, so a loaded prefab must
                        // carry one of the three components.
                        sprite = loaded.GetComponent<Game_RoleSkill>().rtIcon;
                    }
                }
            }

            foreach (var ico in icons)
            {
                ico.sprite = sprite;
                // Resizes each image to the sprite's pixel size, so all icon slots share the same
                // dimensions.
                ico.SetNativeSize();
            }
            
            // Cached so callers can read isUnLock without asking Season4Data again.
            _isUnLock = Season4Data.Data.IsShopBuffUnlock(index);
            if (_isUnLock)
            {
                unlockRoot.SetActive(true);
                lockedRoot.SetActive(false);
            }
            else
            {
                unlockRoot.SetActive(false);
                lockedRoot.SetActive(true);
            }
        }
    }
}
