/*
 * Gives a sprite a selected look and an unselected look, and keeps at most one item selected at a
 * time through a static field. HighLight swaps the sprite's color and shared material, tweens the
 * root scale over 0.3 seconds, and attaches or releases a pooled selection effect. It also
 * switches the optional ghostSpeek animation. Select goes through the static current item,
 * unselecting the previous one before highlighting this one. CancelNowSelected clears whatever
 * item is current.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Season2
{
    /// <summary>
    /// A material and a vertex color that HighLight applies together to iconImg.
    /// </summary>
    [System.Serializable]
    public class HighLightColorSet
    {
        public Material material;

        public Color vert = Color.white;
    }

    /// <summary>
    /// 高亮效果
    /// </summary>
    public class UIHighLightEffect : MonoBehaviour
    {
        /// <summary>
        /// Shared across all instances. Holds the item that Select(true) last chose, or null.
        /// </summary>
        private static UIHighLightEffect _nowSelectedItem;

        public static UIHighLightEffect nowSelectdItem
        {
            get { return _nowSelectedItem; }
        }

        public HighLightColorSet selectColor = new HighLightColorSet();

        public HighLightColorSet defaultColor = new HighLightColorSet();

        public Transform root;

        public SpriteRenderer iconImg;

        public float selectdScale = 1;

        public float defaultScale = 0.8f;

        [NonSerialized]
        public GhostSpeekHandler ghostSpeek = null;

        private CommonPoolObj _effect;
         
        private bool _isHighLighted = false;

        public bool isHighLighted
        {
            get { return _isHighLighted; }
        }

        void Start()
        {
            // Applies the state stored in _isHighLighted once the component starts. That is the
            // unhighlighted look unless HighLight ran earlier.
            HighLight(_isHighLighted);
        }

        public static void CancelNowSelected()
        {
            if (_nowSelectedItem != null)
            {
                _nowSelectedItem.HighLight(false);
                _nowSelectedItem = null;
            }
        }

        public void HighLight(bool value)
        {
            if (ghostSpeek != null)
            {
                if (value)
                {
                    ghostSpeek.PlaySelectAni();
                }
                else
                {
                    ghostSpeek.PlayIdleAni();
                }
            }

            // The flag and the animation update even when iconImg is missing; only the visual
            // change is skipped.
            _isHighLighted = value;

            if (iconImg == null)
            {
                return;
            }

            if (value)
            {
                iconImg.color = selectColor.vert;
                iconImg.sharedMaterial = selectColor.material;

                // Kills the running scale tween so quick toggling doesn't leave two tweens
                // fighting over root's scale.
                root.DOKill();

                root.DOScale(selectdScale, 0.3f).UseCustomTimeScale();

                // The effect is attached only when root is active in the hierarchy. The same
                // instance is reused for as long as _effect stays set.
                if (root.gameObject.activeInHierarchy)
                {
                    if (_effect == null)
                    {
                        _effect = GhostSelectedEffectPool.instance.GetFromPool();
                    }

                    _effect.transform.SetParent(root);

                    _effect.transform.localScale = Vector3.one;

                    _effect.transform.localPosition = Vector3.zero;

                    _effect.gameObject.SetActive(true);
                }
            }
            else
            {
                if (_effect != null)
                {
                    // Returns the effect to its pool and drops the reference, so the next
                    // highlight fetches a new one.
                    _effect.Release();
                    _effect = null;
                }

                iconImg.color = defaultColor.vert;
                iconImg.sharedMaterial = defaultColor.material;

                root.DOKill();

                root.DOScale(defaultScale, 0.3f).UseCustomTimeScale();
            }
        }

        public void Select(bool value)
        {
            if (value)
            {
                if (_nowSelectedItem != this)
                {
                    // Unselects the previous item first. Its Select(false) clears the static field
                    // because it was the current item, and then this item takes over.
                    _nowSelectedItem?.Select(false);
                }

                _nowSelectedItem = this;

                HighLight(true);
            }
            else
            {
                // Clears the static field only if this item holds it, so unselecting a stale item
                // never drops another item's selection.
                if (_nowSelectedItem == this)
                {
                    _nowSelectedItem = null;
                }

                HighLight(false);
            }
        }

        void OnDestroy()
        {
            // Stops root's tweens so none keep running on a destroyed object.
            root.DOKill();
        }
    }
}
