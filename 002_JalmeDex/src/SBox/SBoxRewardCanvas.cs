/*
 * The end-of-run reward screen. Show destroys any earlier box views and writes the total count and
 * fine rate. It then orders box indices 0..2 by held count and makes one view per index from the
 * hidden template. The OK button, handled once, plays the sound and every box's close animation.
 * After 1.2 seconds it shows the reward list, hides the button and text, and spawns the open
 * effect. The list then calls Hide, which clears all boxes through SBoxDao.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SBox
{
    [Path("Canvas_SBox/SBoxRewardCanvas")]
    public class SBoxRewardCanvas : AComCanvas<SBoxRewardCanvas>
    {
        public SBoxRewardListShow listShow;
        public SBoxRewardCanvasBox boxPre;
        public Text desTxt;
        public GameObject okBtt;

        public GameObject bgEffect;

        public RefGameObject openEffectRef;
        private Action _onClose;
        
        private List<SBoxRewardCanvasBox> _nowBoxes = new List<SBoxRewardCanvasBox>();
        private int _floor;
        private bool _hasClick;

        private void Start()
        {
            boxPre.gameObject.SetActive(false);
        }

        public void Show(int floor, Action onClose)
        {
            _hasClick = false;
            _floor = floor;
            _onClose = onClose;
            gameObject.SetActive(true);
            listShow.gameObject.SetActive(false);
            foreach (var box in _nowBoxes)
            {
                if (box != null)
                {
                    Destroy(box.gameObject);    
                }
            }
            _nowBoxes.Clear();
            var totalCount = SBoxData.Data.GetBoxTotalCount();
            var rate = SingletonConfig<SBoxConfig>.instance.data.GetRewardFineRate(totalCount);
            var content = "sbox_reward_des".local();
            content = string.Format(content, totalCount, rate * 100);
            desTxt.text = content;
            //排序：多的在前（添加到结果列表）
            var boxResult = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                var thatOne = SBoxData.Data.GetBoxCount(i);
                bool inserted = false;
                for (int j = 0; j < boxResult.Count; j++)
                {
                    var indexJ = boxResult[j];
                    var thatCount = SBoxData.Data.GetBoxCount(indexJ);
                    if (thatOne >= thatCount)
                    {
                        boxResult.Insert(j, i);
                        inserted = true;
                        break;
                    }
                }

                if (!inserted)
                {
                    boxResult.Add(i);
                }
            }
            //排序结束，生成UI
            for (int i = 0; i < boxResult.Count; i++)
            {
                // Copies are created under the template's parent, so they share its layout.
                var boxUi = Instantiate(boxPre, boxPre.transform.parent);
                boxUi.gameObject.SetActive(true);
                boxUi.Show(floor, boxResult[i]);
                _nowBoxes.Add(boxUi);
            }
        }

        public void Hide()
        {
            SBoxDao.ClearBox();//结束之后清掉宝箱
            Destroy(gameObject);
            _onClose?.Invoke();
        }

        public void UI_OKBttClick()
        {
            // _hasClick is reset only in Show, and it blocks repeated presses while the opening
            // sequence runs.
            if (_hasClick) return;
            _hasClick = true;
            "".fmod_play(Vals_Audio.Inst["onShopChestOpen"]);
            // 遍历所有的宝箱，执行开箱动画
            foreach (var box in _nowBoxes)
            {
                box.Hide();
            }
            StartCoroutine(DoOpen());
        }

        private IEnumerator DoOpen()
        {
            // The wait uses scaled time and runs while the box close animations play.
            yield return new WaitForSeconds(1.2f);
            listShow.Show(_floor, Hide);
            uiMoveOut();
            Instantiate(openEffectRef.loaded, transform);
        }

        private void uiMoveOut()
        {
            okBtt.SetActive(false);
            desTxt.gameObject.SetActive(false);
            if (bgEffect != null)
            {
                bgEffect.safeDestory();
            }
        }
    }
}
