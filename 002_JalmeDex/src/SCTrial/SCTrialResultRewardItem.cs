/*
 * Holds one reward of the trial and animates its card into a grid of rewards.
 * SCTrialRewardShowDomain carries the data for one reward, with fields that apply per type.
 * SCTrialResultRewardItem.Show flies the card from a point below its row into a five-column slot.
 * Depending on the reward it shows an equipment slot, an item icon with an optional rune level, or
 * a gold count. It calls the finish callback when the rotation tween ends. Clicks from the card or
 * its equipment slot are forwarded through onClick with the card itself.
 */
using System;
using CommonCode;
using DG.Tweening;
using SBox;
using FENNERA;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace SCTrial
{
    /// <summary>
    /// Reward data for the card: item and runeLv are read for Item rewards, goldCount for Gold, and
    /// itemStr with isSuper when the item is equipment.
    /// </summary>
    public class SCTrialRewardShowDomain
    {
        public SCTrialRewardType type;

        #region item
        public Game_Item item;
        public int runeLv;
        #endregion

        #region gold
        public int goldCount;
        #endregion

        #region equip
        public string itemStr;
        public bool isSuper;
        #endregion
    }
    public class SCTrialResultRewardItem : MonoBehaviour
    {
        /// <summary>
        /// Raised with this card when it or its equipment slot is clicked.
        /// </summary>
        public Action<SCTrialResultRewardItem> onClick;
        Action _onFinish;

        public SCTrialRewardShowDomain showData { get; private set; }
        public int index { get; private set; }
        public SBoxRewardEquipSlot equipSlot;
        public GameObject equipRoot;
        public GameObject otherItemRoot;
        public GameObject goldIcon;
        public Image itemIcon;
        public Text countTxt;

        void Start()
        {

        }

        public bool isEquip { get; private set; }
        public bool isSuper { get; private set; }
        public void Show(SCTrialRewardShowDomain showData, int index,Action onFinish)
        {
            _onFinish = onFinish;
            this.index = index;
            this.showData = showData;

            // Everything starts hidden, and the switch below turns on only the parts the reward
            // type needs.
            equipRoot.SetActive(false);
            otherItemRoot.SetActive(true);
            goldIcon.SetActive(false);
            itemIcon.gameObject.SetActive(false);
            countTxt.gameObject.SetActive(false);

            var trans = transform as RectTransform;

            Vector2 endPos = Vector2.zero;
            float time = 0.2f;
            
            // Columns are index mod 5 times 300 minus 600, so x runs from -600 to 600, minus a
            // random jitter from rand(20). Rows drop 330 each from -300; for example, index 7
            // lands at column 2 and row 1, giving x = 0 minus jitter and y = -630.
            int indexX = index % 10;
            float yTop = -300;
            endPos.x = indexX % 5 * 300 - 600 + -CommonCode.Ex.rand(20);
            endPos.y = yTop - index / 5 * 330;

            float startPosY = -512f;
            int lineNum = index / 5;
            // Cards from the third row on start further down by 330 per extra row, e.g. index 12
            // starts at y = -842.
            if (lineNum > 1)
                startPosY -= (lineNum - 1) * 330;
            Vector2 startPos = new Vector2(0, startPosY);

            // Sets DOTween's global time scale to 1, and SetUpdate(true) runs the tweens on
            // unscaled time so they still play while the game time scale is near zero.
            DOTween.timeScale = 1;
            trans.anchoredPosition = startPos;
            trans.DOAnchorPos(endPos, time).SetEase(Ease.OutQuad).SetUpdate(true);
            JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onOpenTen_show"]);

            isEquip = false;
            switch (showData.type)
            {
                case SCTrialRewardType.Item:
                    {
                        //显示道具
                        var item = showData.item;

                        // Equipment goes to the equipment slot, which also receives _onFinish and
                        // the click handler.
                        if (item is Game_ItemEquip)
                        {
                            countTxt.gameObject.SetActive(false);
                            ShowEquip(showData.itemStr, showData.isSuper);
                        }
                        else
                        {
                            //非装备
                            if (item is Game_ItemRune)
                            {
                                countTxt.gameObject.SetActive(true);
                                // Rune items show their level from runeLv; other non-equipment
                                // items show only their icon.
                                countTxt.text = "Lv." + showData.runeLv;
                            }
                            else
                            {
                                countTxt.gameObject.SetActive(false);
                            }
                            itemIcon.gameObject.SetActive(true);
                            itemIcon.sprite = item.rIcon;
                            itemIcon.SetNativeSize();

                        }
                    }
                    break;
                case SCTrialRewardType.Gold:
                    {
                        goldIcon.SetActive(true);
                        var goldAmount = showData.goldCount;
                        countTxt.text = CommonCode.Ex.toKMBStr(goldAmount);
                        countTxt.gameObject.SetActive(true);
                    }
                    break;
                default:
                    break;
            }

            //如果装备使用装备格子

            var rotate = trans.DOLocalRotate(new Vector3(0, 0, -CommonCode.Ex.rand(20)), time).SetEase(Ease.OutQuad).SetUpdate(true);
            // The rotation has the same duration as the move, so onFinish fires once the card has
            // landed.
            rotate.OnComplete(() => { onFinish?.Invoke(); });
        }
        void ShowEquip(string equipStr, bool isSuper)
        {
            isEquip = true;
            otherItemRoot.SetActive(false);
            equipRoot.SetActive(true);
            equipSlot.InitSlot(equipStr, index, isSuper,_onFinish,OnClickEquip);
            this.isSuper = isSuper;
        }
        void OnClickEquip(string str)
        {
            UI_OnClick();
        }
        public void UI_OnClick()
        {
            //展示详情
            onClick?.Invoke(this);
        }

        /// <summary>
        /// Kills any move or rotation tween still running on this card when it is disabled.
        /// </summary>
        void OnDisable()
        {
            (transform as RectTransform).DOKill();
        }
    }
}
