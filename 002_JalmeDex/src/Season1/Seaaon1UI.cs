/*
 * Runs the season-one screen that hosts the magic book. onInit creates the book from its reference
 * and wires the previous and next buttons to page turning. Each button fades out on the first or
 * last page. onInit also registers the screen as the global instance and sets DOTween's time scale
 * to 1. ui_destroy hides the book, destroys the screen, clears the global instance, closes open
 * descriptions and runs the close action.
 */
using CommonCode;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    // 赛季1界面
    public class Seaaon1UI : Ui_Generic
    {
        private Transform m_trfSelf;
        private GameObject m_goSelf;

        private Button m_btnPre;
        private Button m_btnNext;


        [SerializeField]
        private RefGameObject m_rgoMagicBook;
        private MagicBookUI m_magicBook;

        private Action m_onClose;


        private bool isHidePre;
        private bool isHideNext;

        protected override void onInit()
        {
            m_trfSelf = transform;
            m_goSelf = gameObject;

            m_btnPre = m_trfSelf.Find("BtnFlipPre").GetComponent<Button>();
            m_btnNext = m_trfSelf.Find("BtnFlipNext").GetComponent<Button>();

            var go = Glb.glbInst(m_rgoMagicBook.loaded);
            go.to(true);
            m_magicBook = go.GetComponent<MagicBookUI>();
            m_magicBook.OnPageChange += (isFirst, isEnd) =>
            {
                // A button fades only when its state changes, so repeated page events don't
                // restart its tween.
                if(isHidePre != isFirst && m_btnPre != null)
                {
                    hideBtn(m_btnPre.gameObject, isFirst);
                    isHidePre = isFirst;
                }
                if(isHideNext != isEnd && m_btnNext != null)
                {
                    hideBtn(m_btnNext.gameObject, isEnd);
                    isHideNext = isEnd;
                }
            };
            m_btnPre.onClick.AddListener(m_magicBook.PrePage);
            m_btnNext.onClick.AddListener(m_magicBook.NextPage);

            DOTween.timeScale = 1;
            Glb<Seaaon1UI>.Inst = this;
        }

        void hideBtn(GameObject btn, bool isHide)
        {
            CanvasGroup cg = btn.GetComponent<CanvasGroup>();
            if (cg == null)
                cg = btn.AddComponent<CanvasGroup>();
            // Killing running tweens first lets a new fade replace one that is half done.
            // SetUpdate(true) makes the 0.3 s fade ignore the time scale.
            cg.DOKill();
            cg.DOFade((isHide ? 0 : 1), 0.3f).SetUpdate(true);
        }


        public override void ui_destroy()
        {
            // The book is only deactivated here, not destroyed along with this screen.
            if (Glb<MagicBookUI>.hasInst)
                Glb<MagicBookUI>.Inst.gameObject.to(false);
            Ex_GameObject.safeDestory(m_goSelf);
            Glb<Seaaon1UI>.Inst = null;

            JalmeDex.Game_ExFunc.closeAllDesc();

            m_onClose?.Invoke();
        }
    }
}
