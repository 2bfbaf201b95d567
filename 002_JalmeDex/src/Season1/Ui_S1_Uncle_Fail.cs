/*
 * Shows the failed-save screen for the uncle room. Start plays the Spine intro "rc2", queues the
 * looping "xh2", fades the mask in and reveals the tip once "rc2" completes. A click throttled by
 * a 0.5-second lock plays the exit "tc2", hides the tip and mask, and flips the magic book to page
 * 1 after half a second. The window is destroyed when "tc2" completes.
 */
using CommonCode;
using DG.Tweening;
using SeasonActivity;
using JalmeDex;
using Spine.Unity;
using System;
using UnityEngine;

namespace Season1
{
    /// <summary>
    /// 叔叔房间翻盖本的界面切换
    /// </summary>
    public class Ui_S1_Uncle_Fail : Ui_Generic
    {
        [SerializeField] UnityEngine.UI.Image m_mask;
        [SerializeField] SkeletonGraphic m_skgSaveFailed;
        [SerializeField] UnityEngine.UI.Text m_Tip;
        void Start()
        {
            GetComponent<Canvas>().planeDistance = 5;
            m_skgSaveFailed.AnimationState.SetAnimation(0, "rc2", false);
            m_skgSaveFailed.AnimationState.AddAnimation(0, "xh2", true, 0);
            // From() runs the fade from alpha 0 up to the mask's current alpha, and
            // SetUpdate(true) keeps it running while the time scale is zero.
            m_mask.DOFade(0f, 0.5f).From().SetUpdate(true);
            // Complete fires for every finished entry on the skeleton, including each pass of the
            // looping "xh2", so only the intro's name reveals the tip.
            m_skgSaveFailed.AnimationState.Complete += (entryFailed) =>
            {
                if (entryFailed.Animation.Name.Equals("rc2"))
                {
                    m_Tip.gameObject.to(true);
                    m_Tip.DOFade(0f, 0.3f).From().SetUpdate(true);
                }
            };
        }
        public void OnClick()
        {
            if (CommonCode.Ex.isLocked("btnClick",0.5f)) return;
            m_skgSaveFailed.AnimationState.SetAnimation(0, "tc2", false).Complete += Ui_S1_Uncle_Fail_Complete;
            m_Tip.gameObject.to(false);
            m_mask.DOFade(0f, 0.1f).SetUpdate(true);
            CommonCode.Ex.delayCallAbsLite(0.5f, () =>
            {
                SingletonUnity<MagicBookUI>.Instance.StartFlipTargetPage(1);
            });
        }
        void Ui_S1_Uncle_Fail_Complete(Spine.TrackEntry trackEntry)
        {
            ui_destroy();
        }
    }
}
