/*
 * Shows a single reward entry in the season achievement panel. Init stores the reward data, shows
 * an "X{n}" count only when more than one is granted, and calls RefreshIcon. RefreshIcon picks one
 * of four icon images by reward type and sizes it. Coin-like rewards share one image with
 * type-specific scales, portraits use a fixed 166×166 box, and plain items are shrunk to fit 128
 * pixels. ShowDesc opens the item or non-item description popup for the stored reward.
 */
using UnityEngine;
using UnityEngine.UI;
using Season;
using CommonCode;

namespace JalmeDex
{
    public class Ui_SeasonAchv_AwardItem : MonoBehaviour {

        
        [SerializeField]
        private Image _itemIcon;
        [SerializeField]
        private Image _coinIcon;
        [SerializeField]
        private Image _headIcon;
        [SerializeField]
        private Image _honorIcon;
        [SerializeField]
        private Text _textCount;
        /// <summary>
        /// The image chosen by the last RefreshIcon; a type with no case keeps the previous choice.
        /// </summary>
        private Image _curImage;


        private CompositeItemData _data;
        public void Init(CompositeItemData data)
        {
            _data = data;
            RefreshIcon();
            if (data.num > 1)
            {
                _textCount.textSet(string.Format("X{0}", data.num));
                _textCount.MyBestFit();
            }
            else
            {
                // A single reward shows no count text at all.
                _textCount.text = "";
            }
        }

        public void RefreshIcon()
        {
            // All four images are hidden first, so exactly one ends up visible per refresh, or
            // none when portrait data is missing.
            _itemIcon.gameObject.SetActive(false);
            _coinIcon.gameObject.SetActive(false);
            _headIcon.gameObject.SetActive(false);
            _honorIcon.gameObject.SetActive(false);
            switch (_data.rwType)
            {
                case Game_CompositeItem.eCompositeItem.item:
                    _curImage = _itemIcon;
                    break;
                case Game_CompositeItem.eCompositeItem.gold:
                    // Gold, gem and coin share _coinIcon and differ only by scale (0.5, 0.8, 0.5).
                    // The scale stays on the image until another type sets it again.
                    _curImage = _coinIcon;
                    _curImage.transform.localScale = new Vector3(0.5f,0.5f);
                    break;
                case Game_CompositeItem.eCompositeItem.gem:
                    _curImage = _coinIcon;
                    _curImage.transform.localScale = new Vector3(0.8f,0.8f);
                    break;
                case Game_CompositeItem.eCompositeItem.coin:
                    _curImage = _coinIcon;
                    _curImage.transform.localScale = new Vector3(0.5f,0.5f);
                    break;
                case Game_CompositeItem.eCompositeItem.headPortrait:
                    _curImage = _headIcon;
                    // Portraits take their sprite from the portrait table rather than GetIcon, and
                    // return early, which skips SetNativeSize and the 128 clamp below. A missing
                    // entry deactivates this item's own GameObject before any icon is shown.
                    var headData = Vals_HeadPortrait.Inst.GetData(_data.itemID);
                    if (headData == null)
                    {
                        gameObject.SetActive(false);
                        return;
                    }
                    _curImage.rectTransform.sizeDelta = new Vector2(166, 166);
                    _curImage.sprite = headData._spriteIcon;
                    _curImage.gameObject.SetActive(true);
                    return;
                case Game_CompositeItem.eCompositeItem.seasonHonor:
                    _curImage = _honorIcon;
                    break;
            }

            _curImage.sprite = _data.GetIcon();
            _curImage.gameObject.SetActive(true);
            // SetNativeSize first, so the clamp below works from the sprite's real pixel size.
            _curImage.SetNativeSize();
            

            //规范大小
            if (Game_CompositeItem.eCompositeItem.item == _data.rwType)
            {
                if (_curImage.rectTransform.sizeDelta.y > 128 || _curImage.rectTransform.sizeDelta.x > 128)
                {
                    // Scales by 128 over the longer side. For example, a 256×192 sprite gets t =
                    // 0.5 and shows as 128×96. Smaller sprites are reset to scale 1 so a reused
                    // entry drops any earlier shrink.
                    var t = 128 / CommonCode.Ex.max( _curImage.rectTransform.sizeDelta.y, _curImage.rectTransform.sizeDelta.x);
                    _curImage.transform.localScale = new Vector2(t,t);
                }
                else
                {
                    _curImage.transform.localScale = Vector3.one;
                }
                
            }
        }

        public void ShowDesc()
        {
            if (Game_CompositeItem.eCompositeItem.item == _data.rwType)
            {
                _data.ShowItemDesc("shop", null, true, 0, false, null);
            }
            else
            {
                _data.ShowNotItemDesc(null, 1);
            }
        }
        
    }
}
