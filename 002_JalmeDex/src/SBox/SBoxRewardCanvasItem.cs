/*
 * One entry on the reward list. Show hides every icon and writes the abbreviated total count. It
 * then flies the entry into a grid cell chosen by its index and shows the icon for the reward
 * type. Plain rewards end with a small random tilt whose completion calls onFinish. Equipment
 * instead passes the equip string, super flag, finish callback and click handler to the equip
 * slot, skipping the tilt. Clicks from the entry or the equip slot reach onClick with this entry.
 */
using System;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SBox
{
    public class SBoxRewardCanvasItem : MonoBehaviour
    {
        public Action<SBoxRewardCanvasItem> onClick;
        private Action _onFinish;
        public SBoxRewardEquipSlot equipSlot;
        public GameObject equipRoot;
        public GameObject otherItemRoot;
        public GameObject goldIcon;
        public GameObject gemIcon;
        public GameObject coinIcon;
        public GameObject ore1Icon;
        public GameObject ore2Icon;
        public GameObject ore3Icon;
        public GameObject ore4Icon;
        public Image itemIcon;
        public Image matIcon;
        public Text countTxt;

        

        public SBoxRewardShowSetting showData
        {
            get;
            private set;
        }

        public int index
        {
            get;
            private set;
        }

        public bool isEquip
        {
            get;
            private set;
        }
        
        public bool isSuper
        {
            get;
            private set;
        }

        public void Show(SBoxRewardShowSetting showData, int index, Action onFinish)
        {
            _onFinish = onFinish;
            this.index = index;
            this.showData = showData;
            equipRoot.SetActive(false);
            otherItemRoot.SetActive(true);
            goldIcon.SetActive(false);
            gemIcon.SetActive(false);
            coinIcon.SetActive(false);
            ore1Icon.SetActive(false);
            ore2Icon.SetActive(false);
            ore3Icon.SetActive(false);
            ore4Icon.SetActive(false);
            matIcon.gameObject.SetActive(false);
            itemIcon.gameObject.SetActive(false);
            countTxt.text = showData.totalCount.toKMBStr();
            countTxt.gameObject.SetActive(true);
            //飞行动画
            var rectT = transform as RectTransform;
            // The grid has 5 columns, 300 apart and centred on x 0. For index 7, the column is
            // 7%10%5 = 2, so x = 600 - 600 = 0 minus the rand(20f) jitter. The row is 7/5 = 1, so
            // y = -300 - 330 = -630.
            Vector2 endPos = Vector2.zero;
            var moveTime = 0.2f;
            var topY = -300;            
            var stepX = 300;
            var stepY = 330;
            //每行展示5个，每10个一轮
            var countLn = 5;
            var indexX = index % (countLn * 2) % countLn;
            endPos.x = stepX * indexX - stepX * 2 - CommonCode.Ex.rand(20f);
            
            endPos.y = topY - (index / countLn) * stepY;
            // Rows 0 and 1 start at y -512. Each row after that starts one row step lower, e.g.
            // index 12 (row 2) starts at -512 - 330 = -842.
            var startY = -512;
            var topIndex = index / countLn;
            if (topIndex > 1)
            {
                startY -= (topIndex - 1) * stepY;
            }
            Vector2 startPos = new Vector2(0, startY);
            // DOTween.timeScale is global, so this resets it for every tween. SetUpdate(true) also
            // makes the fly-in ignore the game's time scale.
            DOTween.timeScale = 1;
            rectT.anchoredPosition = startPos;
            rectT.DOAnchorPos(endPos, moveTime).SetEase(Ease.OutQuad).SetUpdate(true);
            "".fmod_play(Vals_Audio.Inst["onOpenTen_show"]);
            // Only ShowEquip sets this back to true.
            isEquip = false;
            switch (showData.reward.type)
            {
                case SBoxRewardType.Gold:
                    goldIcon.SetActive(true);
                    break;
                case SBoxRewardType.Gem:
                    gemIcon.SetActive(true);
                    break;
                case SBoxRewardType.Coin:
                    coinIcon.SetActive(true);
                    break;
                case SBoxRewardType.Ore1:
                    ore1Icon.SetActive(true);
                    break;
                case SBoxRewardType.Ore2:
                    ore2Icon.SetActive(true);
                    break;
                case SBoxRewardType.Ore3:
                    ore3Icon.SetActive(true);
                    break;
                case SBoxRewardType.Ore4:
                    ore4Icon.SetActive(true);
                    break;
                case SBoxRewardType.Item:
                    // Equipment items go to ShowEquip with isSuper false and return before the
                    // tilt. Runes hide the count but still show their icon.
                    var item = showData.reward.itemRef.loaded.GetComponent<Game_Item>();
                    if (item is Game_ItemEquip)
                    {
                        countTxt.gameObject.SetActive(false);
                        ShowEquip(showData.extraStr, false);
                        return;
                    }
                    else if (item is Game_ItemRune)
                    {
                        countTxt.gameObject.SetActive(false);
                    }
                    itemIcon.gameObject.SetActive(true);
                    itemIcon.sprite = item.rIcon;
                    itemIcon.SetNativeSize();
                    break;
                // The icon comes from season item data keyed by extraStr, falling back to the item
                // prefab under pfb/item/. The count text always reads 1.
                case SBoxRewardType.RandMat:
                    //玄变遗石
                    matIcon.gameObject.SetActive(true);
                    var mat = Vals_Season.Inst.getS1ItemData(showData.extraStr);
                    if (mat != null)
                    {
                        matIcon.sprite = mat.Icon;
                    }
                    else
                    {
                        var matSprite = ResLoader.Load<Game_Item>("pfb/item/"+showData.extraStr);
                        matIcon.sprite = matSprite.rIcon;
                    }
                    
                    matIcon.SetNativeSize();
                    countTxt.text = 1 + "";
                    break;
                
                case SBoxRewardType.RandRune:
                    //随机符文
                    itemIcon.gameObject.SetActive(true);
                    var itemRand = ResLoader.Load<Game_Item>("pfb/item/" + showData.extraStr);
                    itemIcon.sprite = itemRand.rIcon;
                    itemIcon.SetNativeSize();
                    countTxt.gameObject.SetActive(false);
                    break;
                
                // Any other reward type is shown as equipment, using showData.isSuper.
                default:
                    countTxt.gameObject.SetActive(false);
                    //装备显示
                    ShowEquip(showData.extraStr, showData.isSuper);
                    
                    return;
            }

            // Only types that break out of the switch reach this tilt, and its completion is their
            // finish signal.
            rectT.DOLocalRotate(
                new Vector3(0, 0, -CommonCode.Ex.rand(20f)), moveTime, RotateMode.Fast).SetEase(Ease.OutQuad)
                .SetUpdate(true).OnComplete(() =>
                {
                    onFinish?.Invoke();
                });

        }

        /// <summary>
        /// The equip slot receives the _onFinish stored by Show. It also gets OnClickEquip, which
        /// ignores its string and goes through UI_OnClick.
        /// </summary>
        private void ShowEquip(string equipStr, bool isSuper)
        {
            isEquip = true;
            otherItemRoot.SetActive(false);
            equipRoot.SetActive(true);
            equipSlot.InitSlot(equipStr, index, isSuper, _onFinish, OnClickEquip);
            this.isSuper = isSuper;
        }

        private void OnClickEquip(string str)
        {
            UI_OnClick();
        }

        public void UI_OnClick()
        {
            onClick?.Invoke(this);
        }

        /// <summary>
        /// Kills the move and tilt tweens without completing them, so a disabled entry fires no
        /// OnComplete and its finish callback is not called.
        /// </summary>
        private void OnDisable()
        {
            (transform as RectTransform).DOKill(false);
        }
    }
}
