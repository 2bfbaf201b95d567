/*
 * Battle-screen panel with one clickable slot per box index, showing how many of each box the
 * player holds and a fine-reward drop-rate line based on the total box count. Clicking a slot
 * opens SBoxDesCanvas. When that dialog returns true, the box breaks, one is removed through
 * SBoxDao and box buffs are recomputed. The slots are refreshed whichever way the dialog closes.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SBox
{
    [Path("Canvas_SBox/SBoxBattleUI")]
    public class SBoxBattleUI : AComCanvas<SBoxBattleUI>
    {
        public GameObject root;
        public GameObject fineRateRoot;
        public Text fineRateTxt;
        public List<SBoxBattleUIBox> boxes = new List<SBoxBattleUIBox>();
        public SBoxGuideMeet guideMeet;
        public SBoxGuideGet guideGet;

        /// <summary>
        /// Each slot's index is its position in the boxes list, so the order of that list decides
        /// which box index a slot represents.
        /// </summary>
        private void Start()
        {
            for (int i = 0; i < boxes.Count; i++)
            {
                boxes[i].Init(i);
                boxes[i].onClickEvent = OnBoxClick;
            }
        }

        private void OnEnable()
        {
            RefreshBoxes();
        }

        /// <summary>
        /// Reparents the canvas under the battle UI, zeroes the left and right inset and size, then
        /// stretches the anchors over 0..1, so its width follows the parent's.
        /// </summary>
        protected override void onInit()
        {
            transform.SetParent(Ui_Battle.Inst.transform);
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            var rectT = transform as RectTransform;
            rectT.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0, 0);
            rectT.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            rectT.anchorMin = Vector2.zero;
            rectT.anchorMax = Vector2.one;
        }

        public static void HideIfNotNull()
        {
            // Acts only when a shared instance already exists; otherwise nothing happens.
            if (_instance != null)
            {
                _instance.Hide();    
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void RefreshBoxes()
        {
            for (int i = 0; i < boxes.Count; i++)
            {
                var count = SBoxData.Data.GetBoxCount(i);
                boxes[i].ShowCount(count);
                // A slot whose count is 0 is hidden, so only boxes the player holds are shown.
                boxes[i].gameObject.SetActive(count > 0);
            }
            
            // 刷新精品掉率
            var totalCount = SBoxData.Data.GetBoxTotalCount();
            // The rate is a fraction and is multiplied by 100 for the text, e.g. 0.15 is written
            // into the localized format as 15.
            var rate = SingletonConfig<SBoxConfig>.instance.data.GetRewardFineRate(totalCount);
            var content = "sbox_fineRateDes".local();
            content = string.Format(content, rate * 100);
            fineRateTxt.text = content;
            // The text is updated even when no boxes are held, but the whole line is hidden in
            // that case.
            if (totalCount == 0)
            {
                fineRateRoot.SetActive(false);
            }
            else
            {
                fineRateRoot.SetActive(true);
            }
        }

        //宝箱被点击了，出面板给用户。
        private void OnBoxClick(SBoxBattleUIBox box)
        {
            // The dialog passes true only from its delete button; any other close passes false,
            // which just refreshes the slots.
            SBoxDesCanvas.instance.Show(box, (bool result) =>
            {
                if (result)
                {
                    // The effect is placed before the count drops, while the slot is still active;
                    // RefreshBoxes after AddBox(-1) hides the slot once its count reaches 0.
                    PlayBreakEffect(box.index);
                    //玩家销毁一个宝箱
                    SBoxDao.AddBox(box.index, -1);
                    SBoxMapGenLisenter.instance.RefreshBoxBuffs();
                }
                RefreshBoxes();
            });
        }

        public void PlayCollectEffect(int boxIndex)
        {
            //已经销毁
            if (this == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            // Counts are refreshed first, so a slot that just went from 0 to 1 is active before
            // the effect is parented to it.
            RefreshBoxes();
            var effect = SBoxCollectEffect.CreateEffect();
            effect.transform.SetParent(boxes[boxIndex].transform);
            effect.transform.localScale = Vector3.one;
            effect.transform.localPosition = Vector3.zero;
            effect.gameObject.SetActive(true);
            effect.Show(boxIndex);
            guideGet.GuidEnter();
        }

        public void PlayBreakEffect(int boxIndex)
        {
            //已经销毁
            if (this == null || !gameObject.activeInHierarchy || boxIndex >= boxes.Count)
            {
                return;
            }
            var effect = SBoxUIBreakEffect.CreateEffect();
            effect.transform.SetParent(transform);
            effect.transform.localScale = Vector3.one;
            // The effect is parented to the panel rather than the slot and is placed at the slot's
            // world position, so hiding the slot afterwards does not deactivate it.
            effect.transform.position = boxes[boxIndex].transform.position;
            effect.gameObject.SetActive(true);
            effect.Show(boxIndex);
        }

        public void ShowMeetGuide()
        {
            guideMeet.GuidEnter();
        }
    }
}
