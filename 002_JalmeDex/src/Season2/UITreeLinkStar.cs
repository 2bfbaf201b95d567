/*
 * A connection point of the tree that switches to a fixed ban tint when money is zero or below. It
 * samples money as an int in OnEnable, and Update re-runs Check only when that value changes, so
 * the tint is not reapplied every frame. Points attached to an ATreeTimeBarDept always show
 * unbanned.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Season2
{
    /// <summary>
    /// 智囊连接点
    /// </summary>
    public class UITreeLinkStar : MonoBehaviour
    {
        public Color normalBgColor = Color.white;

        public SpriteRenderer bg;

        public GameObject icon;

        [System.NonSerialized]
        public AUITreeDept treeDept = null;

        SpriteRenderer _iconSr;
        /// <summary>
        /// Cached on first use from icon, so icon needs a SpriteRenderer component.
        /// </summary>
        SpriteRenderer iconSr
        {
            get
            {
                if (_iconSr == null)
                {
                    _iconSr = icon.GetComponent<SpriteRenderer>();
                }
                return _iconSr;
            }
        }

        private int _nowMoney = 0;

        void OnEnable()
        {
            _nowMoney = (int)Season2Data.Data.money;
            Check();
        }

        public void Check()
        {
            if (treeDept != null && treeDept is ATreeTimeBarDept)//时间田永远是激活状态
            {
                Ban(false);
                return;
            }

            Ban((int)Season2Data.Data.money <= 0);
        }

        public void Show(bool value)
        {
            this.gameObject.SetActive(value);
        }

        public void ShowIcon(bool value)
        {
            icon.SetActive(value);
        }

        public void Ban(bool value)
        {
            if (value)
            {
                iconSr.color = new Color32(213,16,53,255);//D51035

                bg.color = new Color32(213, 16, 53, 255);//D51035
            }
            else
            {
                iconSr.color = Color.white;
                bg.color = normalBgColor;
            }
        }


        void Update()
        {
            // Money is compared as truncated ints, so a change that doesn't cross a whole number
            // doesn't trigger Check.
            if (Application.isPlaying && _nowMoney != (int)Season2Data.Data.money)
            {
                _nowMoney = (int)Season2Data.Data.money; 
                Check();
            }
        }
    }
}
