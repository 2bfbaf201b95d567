/*
 * Shows the end-of-run reward chest and opens it on request. Show resets the shield progress,
 * saves, and picks a blue, purple or orange chest by comparing the reached floor with the config
 * thresholds, then plays the chest's entry animation followed by a loop. The OK button works only
 * once: it plays the open sound and animation, clears the floor, and after a delay passes the
 * floor to the reward list. It also hides its own button and text and spawns the open effect. The
 * reward list later calls Hide, which destroys the canvas and runs the close callback.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using SCompet;
using Season2;
using FENNERA;
using JalmeDex;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Event = Spine.Event;
using Random = UnityEngine.Random;

namespace SCTrial
{
    [Path("Canvas_SCTrial/SCTrialResultCanvas", true, true)]
    public class SCTrialResultCanvas : AComCanvas<SCTrialResultCanvas>
    {
        public SCTrialResultRewardListShow listShow;

        public SkeletonGraphic boxAniBlue;
        public SkeletonGraphic boxAniOrange;
        public SkeletonGraphic boxAniPurple;
        public Text desTxt;
        public GameObject okBtt;
        public GameObject bgEffectBlue;
        public GameObject bgEffectOrange;
        public GameObject bgEffectPurple;
        public RefGameObject openEffectRef;

        Action _onClose;
        int _floor;

        void Start()
        {

        }
        /// <summary>
        /// Blocks repeat clicks, so the floor is cleared and the opening runs only once per Show.
        /// </summary>
        bool _hasClick = false;
        SkeletonGraphic _nowBox;
        GameObject _nowBgEffect;
        public void Show(int floor, Action onClose)
        {
            SCData.Data.trialData.shieldProgress = 0f;
            Game_SaveLoad.save();
            _hasClick = false;
            _floor = floor;
            _onClose = onClose;
            gameObject.SetActive(true);

            listShow.gameObject.SetActive(false);

            string desTxtStr = CommonCode.Ex.local("scTrial_result_rewardDes");
            desTxtStr = string.Format(desTxtStr, floor);
            desTxt.text = desTxtStr;

            var boxs = SCTrialConfig.instance.rewardSet.boxs;
            // Thresholds are checked from the highest down. With boxs[1].x = 10 and boxs[2].x =
            // 20, floor 15 gets the purple chest and floor 25 the orange one.
            if (floor >= boxs[2].x)
            {
                //显示橙色箱子
                _nowBox = boxAniOrange;
                _nowBgEffect = bgEffectOrange;
            }
            else if (floor >= boxs[1].x)
            {
                //显示紫色箱子
                _nowBox = boxAniPurple;
                _nowBgEffect = bgEffectPurple;
            }
            else 
            {
                //显示蓝色箱子
                _nowBox = boxAniBlue;
                _nowBgEffect = bgEffectBlue;
            }
            // Only the chosen chest stays active; "RC" plays once and its completion callback
            // switches to the looping "XH".
            boxAniOrange.gameObject.SetActive(boxAniOrange == _nowBox);
            boxAniPurple.gameObject.SetActive(boxAniPurple == _nowBox);
            boxAniBlue.gameObject.SetActive(boxAniBlue == _nowBox);
            _nowBox.PlayAnimation("RC", false,
                () => { _nowBox.PlayAnimation("XH", true); });
        }
        public void Hide()
        {
            Destroy(gameObject);
            _onClose?.Invoke();
        }

        public void UI_OKBttClick()
        {
            if (_hasClick)
            {
                return;
            }

            _hasClick = true;

            JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onShopChestOpen"]);
            _nowBox.PlayAnimation("TC", false,
                () => { _nowBox.gameObject.SetActive(false); });
            // The floor is cleared before DoOpen runs; DoOpen still uses the floor stored in
            // _floor.
            SCData.Data.trialData.ClearFloor();
            StartCoroutine(DoOpen());
        }
        IEnumerator DoOpen()
        {
            // Waits in scaled time so the "TC" open animation can play first; Hide is handed over
            // as the reward list's finish callback.
            yield return new WaitForSeconds(1.2f);
            listShow.Show(_floor, Hide);

            uiMoveOut();
            Instantiate(openEffectRef.loaded, transform);

        }
        void uiMoveOut()
        {
            okBtt.SetActive(false);
            desTxt.gameObject.SetActive(false);
            if(_nowBgEffect != null) { Destroy(_nowBgEffect.gameObject);}
        }
    }
}
