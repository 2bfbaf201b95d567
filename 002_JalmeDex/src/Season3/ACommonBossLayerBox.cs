/*
 * Box variant that shows its boss's state either through a special boss UI or through a sprite
 * renderer. The sprite is swapped between lock, unlock and select sprites. The lock state comes
 * from IsLocked and is reapplied on Init and whenever the box is deselected.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season3
{
    public abstract class ACommonBossLayerBox : ABossLayerBox
    {
        public SpriteRenderer iconImg;

        public Sprite lockIcon;
        public Sprite unLockIcon;
        public Sprite selectIcon;

        public SpriteRenderer arrowImg;

        public override void Init(ABossLayer layer, string bossName)
        {
            base.Init(layer, bossName);
            // The plain icon is shown only when no special boss UI is present.
            if (_specialBossUI != null)
            {
                if (iconImg != null)
                {
                    iconImg.gameObject.SetActive(false);
                }
            }
            else
            {
                if (iconImg != null)
                {
                    iconImg.gameObject.SetActive(true);
                }
            }
            RefreshUnSelectIcon();
        }

        void RefreshUnSelectIcon()
        {
            // Read once per refresh, since IsLocked queries config and save data on every call.
            bool isLock = IsLocked;
            if (_specialBossUI != null)
            {
                if (isLock)
                {
                    _specialBossUI.Refresh(S3BoxBossState.Lock);
                }
                else
                {
                    _specialBossUI.Refresh(S3BoxBossState.UnLock);
                }
            }
            else
            {
                if (iconImg != null)
                {
                    if (isLock)
                    {
                        iconImg.sprite = lockIcon;
                    }
                    else
                    {
                        iconImg.sprite = unLockIcon;
                    }
                }
            }
        }

        public override void Select(bool value)
        {
            base.Select(value);
            // While selected, the special UI gets the Lock state or the icon gets the select
            // sprite. Deselecting restores the lock or unlock look.
            if (value)
            {
                if (_specialBossUI != null)
                {
                    _specialBossUI.Refresh(S3BoxBossState.Lock);
                }
                else
                {
                    iconImg.sprite = selectIcon;
                }
            }
            else
            {
                RefreshUnSelectIcon();
            }
        }
    }
}
