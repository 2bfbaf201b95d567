/*
 * A Drug locked to the Show item type that animates its two top liquid layers and records a
 * one-time hidden-page unlock. Awake sets the lock type before base.Awake and then finds the
 * sibling Frame object. Clear and ResetStatus both kill the liquid sequence before deferring to
 * the base class.
 */
using CommonCode;
using DG.Tweening;
using Season;
using UnityEngine;

namespace Season1
{
    public class ShowDrug : Drug
    {
        public Color DropLiquidColor { get => m_colorDropLiquid; set => m_colorDropLiquid = value; }
        private Color m_colorDropLiquid = Color.white;

        /// <summary>
        /// Ignores both index arguments and always uses the last two liquids, so it needs at least
        /// two. The second-to-last is tinted to DropLiquidColor while the last fades out, both over
        /// 0.5 and started together. The global DOTween time scale is reset to 1 and the sequence
        /// runs unscaled.
        /// </summary>
        protected override void ExHandler(int index1 = -1, int index2 = -1)
        {
            DOTween.timeScale = 1;
            m_seqLiquid = DOTween.Sequence();
            m_seqLiquid.Append(LiquidList[m_listLiquid.Count - 2].DOColor(m_colorDropLiquid, 0.5f));
            m_seqLiquid.Join(LiquidList[m_listLiquid.Count - 1].DOFade(0.0f, 0.5f));
            m_seqLiquid.SetEase(Ease.InSine).SetUpdate(true);
        }

        DG.Tweening.Sequence m_seqLiquid;
        protected override void Awake()
        {
            _lockType = eItemType_S1.Show;
            base.Awake();

            _checkGo = transform.parent.Find("Frame").gameObject;
        }

        /// <summary>
        /// Achievement progress and the unlock sound happen only while saveKey is not yet marked by
        /// isReal. The following setReal makes every later Clear skip them.
        /// </summary>
        public override void Clear()
        {
            m_seqLiquid.Kill(false);
            base.Clear();

            if (!SeasonDataOp.isReal(saveKey))
            {
                JalmeDex.Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.S1UnlockHidePage, 1);
                JalmeDex.Ex.fmod_play("", JalmeDex.Vals_Audio.Inst["unlock_page"]);
            }
            SeasonDataOp.setReal(saveKey);
        }

        public override void ResetStatus()
        {
            m_seqLiquid.Kill(false);
            base.ResetStatus();
        }
    }
}
