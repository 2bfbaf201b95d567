using UnityEngine;
using UnityEngine.EventSystems;

namespace Season1
{
    /// <summary>
    /// Bookmark tab of the magic book. _page is the 1-based spread it opens; clicking flips the
    /// book to that spread unless a page is still turning.
    /// </summary>
    public class Ui_MagicBook_TagBtn : MonoBehaviour, IPointerClickHandler
    {
        public int _page = 1;
        [SerializeField] GameObject m_goNormal = null;
        [SerializeField] GameObject m_goSelect = null;

        public void SetShow(bool isSelect)
        {
            if (m_goNormal != null)
            {
                m_goNormal.SetActive(!isSelect);
            }
            if (m_goSelect != null)
            {
                m_goSelect.SetActive(isSelect);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            var book = GetComponentInParent<MagicBookUI>();
            if (book == null || book.isPageFliping())
            {
                return;
            }
            book.StartFlipTargetPage(_page);
        }
    }
}
