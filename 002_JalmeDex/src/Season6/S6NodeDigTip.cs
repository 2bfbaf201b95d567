/*
 * Marker placed on one grid node. ShowTip activates it, shows either the valid or the invalid
 * renderer, and gives both renderers the sprite for the chosen tool. Hide deactivates the whole
 * marker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    public class S6NodeDigTip : MonoBehaviour
    {
        public SpriteRenderer validTip;

        public SpriteRenderer inValidTip;

        public Sprite hole;

        public Sprite bomb;

        public Sprite drillBit;

        public void ShowTip(bool valid, eS6MiningToolsType type = eS6MiningToolsType.hole)
        {
            gameObject.SetActive(true);
            validTip.gameObject.SetActive(valid);
            inValidTip.gameObject.SetActive(!valid);
            // With no default branch, any other tool type leaves both sprites as the last call set
            // them.
            switch (type)
            {
                case eS6MiningToolsType.hole:
                    validTip.sprite = hole;
                    inValidTip.sprite = hole;
                    break;
                case eS6MiningToolsType.bomb:
                    validTip.sprite = bomb;
                    inValidTip.sprite = bomb;
                    break;
                case eS6MiningToolsType.drillBit:
                    validTip.sprite = drillBit;
                    inValidTip.sprite = drillBit;
                    break;
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
