/*
 * Implements a horizontal snapping picker built from four serialized enum lists. Awake makes one
 * localized Text per enum value from a prototype child, stores each value's int in m_idList, and
 * records the content x that centres each cell. Dragging stops centring. After the drag ends and a
 * short real-time wait, the nearest slot becomes the target, and Update lerps the content there,
 * recolours the texts near the end and raises OnBackCenterFinish. CurIndex reads and writes enum
 * ids, not positions. resetId jumps straight to the entry for a count type without animating.
 */
using CommonCode;
using JalmeDex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Season1
{
    public class ScrollBtn : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        private eTimeType[] m_timeTypes;
        [SerializeField]
        private eStirType[] m_stirTypes;
        [SerializeField]
        private eFireType[] m_fireTypes;
        [SerializeField]
        private eCountType[] m_countTypes;

        ScrollRect m_scrSelf;
        Transform m_trfContent;
        /// <summary>
        /// This is the content x recorded in Awake, which the CurIndex setter offsets by whole cell
        /// widths.
        /// </summary>
        float m_contentPosX;

        GameObject m_goCurCenter;
        GridLayoutGroup m_gridLayoutGroup;
        Text m_txtChildProto;

        /// <summary>
        /// m_nCurIndex is a position in m_idList, but m_nPreIndex is always set from CurIndex, so
        /// PreIndex returns an enum id.
        /// </summary>
        int m_nPreIndex = 0;
        int m_nCurIndex = 0;
        float m_fTargetPos;
        bool m_centering = true;
        [SerializeField]
        private bool m_bCanBack = true;
        [SerializeField]
        private float m_fBackSpeed = 10f;
        [SerializeField]
        private Color m_colorSelected = Color.white;
        [SerializeField]
        private Color m_colorUnchecked = Color.white;

        [SerializeField]
        private GameObject m_arrow;
        [SerializeField]
        private ScrollRect m_scroll;

        /// <summary>
        /// Stores the ints of every enum value in display order. Values from different enums can
        /// share the same int, and IndexOf finds the first one.
        /// </summary>
        private List<int> m_idList = new List<int>();
        List<float> m_listChildPosX;
        List<Text> m_listChildText;

        BackCenterFinishEvent m_onBackCenterFinish;

        public int PreIndex { get { return m_nPreIndex; } }
        public int CurIndex {
            // A position outside the list returns 0 instead of an id, for example when the list is
            // empty.
            get { return m_nCurIndex >= m_idList.Count ? 0 : m_idList[m_nCurIndex]; }
            set
            {
                // value is an enum id, not a position, and an id not in the list is ignored.
                int index = m_idList.IndexOf(value);
                if(index >= 0)
                {
                    Vector3 trans = m_trfContent.localPosition;
                    // The content first moves by whole cell widths from its starting x, ignoring
                    // spacing. It then snaps to the closest recorded slot, which does include
                    // spacing.
                    trans.x = m_contentPosX - index * m_gridLayoutGroup.cellSize.x;
                    m_trfContent.localPosition = trans;

                    m_centering = true;
                    m_nPreIndex = CurIndex;
                    m_fTargetPos = FindClosestPos(m_trfContent.localPosition.x, out m_nCurIndex);
                    trans.x = m_fTargetPos;
                    m_trfContent.localPosition = trans;
                    if (m_nCurIndex >= ChildPosXList.Count)
                        m_nCurIndex = ChildPosXList.Count - 1;
                    m_goCurCenter = m_trfContent.GetChild(m_nCurIndex).gameObject;
                }
            }
        }
        public bool isShow { get { return m_idList.Count > 0; } }

        private List<float> ChildPosXList
        {
            get
            {
                if (m_listChildPosX == null)
                    m_listChildPosX = new List<float>();
                return m_listChildPosX;
            }
        }

        private List<Text> ChildTextList
        {
            get
            {
                if (m_listChildText == null)
                    m_listChildText = new List<Text>();
                return m_listChildText;
            }
        }

        public BackCenterFinishEvent OnBackCenterFinish
        {
            get { return m_onBackCenterFinish; }
            set { m_onBackCenterFinish = value; }
        }

        private void Awake()
        {
            m_scrSelf = GetComponent<ScrollRect>();
            m_trfContent = m_scrSelf.content;
            m_contentPosX = m_trfContent.localPosition.x;
            m_gridLayoutGroup = m_trfContent.GetComponent<GridLayoutGroup>();
            m_txtChildProto = m_trfContent.Find("TextProto").GetComponent<Text>();

            m_scrSelf.movementType = ScrollRect.MovementType.Unrestricted;
            CreateChildren();
            m_txtChildProto.gameObject.to(false);

            // The first slot puts cell 0 in the middle of the viewport: half the viewport width
            // minus half a cell. Each later slot moves left by one cell plus spacing. For example,
            // width 600, cell 200 and spacing 20 give 200, -20, -240.
            float posX = m_scrSelf.GetComponent<RectTransform>().rect.width * 0.5f - m_gridLayoutGroup.cellSize.x * 0.5f;
            ChildPosXList.Add(posX);
            // childCount still includes the hidden prototype, so the list ends up with childCount
            // - 1 slots, one per created entry.
            for (int i = 1; i < m_gridLayoutGroup.transform.childCount-1; i++)
            {
                posX -= m_gridLayoutGroup.cellSize.x + m_gridLayoutGroup.spacing.x;
                ChildPosXList.Add(posX);
            }

            m_fTargetPos = FindClosestPos(m_trfContent.localPosition.x, out m_nCurIndex);
            m_trfContent.localPosition = new Vector3(m_fTargetPos, m_trfContent.localPosition.y, m_trfContent.localPosition.z);

            // resetId then places the content on the entry for curType, which starts as
            // eCountType's zero value. If that value isn't found, position 0 is used.
            resetId();
        }

        void Update()
        {
            // An empty list hides the picker on every frame.
            if (!isShow)
                this.gameObject.to(false);

            if (m_centering)
            {
                var trans = m_trfContent.localPosition;
                // The lerp factor is back speed times real frame time, capped at 1 so the content
                // never overshoots. For example, speed 10 at 0.02 s covers 20% of the remaining
                // distance per frame. Using unscaled time keeps centring working while timeScale
                // is 0.
                var fSpeedFactor = m_fBackSpeed * Time.unscaledDeltaTime;
                if (fSpeedFactor >= 1.0f)
                    fSpeedFactor = 1.0f;
                trans.x = Mathf.Lerp(m_trfContent.localPosition.x, m_fTargetPos, fSpeedFactor);
                m_trfContent.localPosition = trans;

                // Colours switch once the content is within 5 units, before the final snap at 0.05
                // units.
                if (Mathf.Abs(m_trfContent.localPosition.x - m_fTargetPos) < 5f)
                {
                    ChangeTextColor();
                }
                if (Mathf.Abs(m_trfContent.localPosition.x - m_fTargetPos) < 0.05f)
                {
                    m_centering = false;
                    m_trfContent.localPosition = new Vector3(m_fTargetPos, m_trfContent.localPosition.y, m_trfContent.localPosition.z);
                    // The callback receives the id before and the id after this centring.
                    m_onBackCenterFinish?.Invoke(m_nPreIndex, CurIndex);
                }
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!m_bCanBack)
                return;

            // Dragging stops centring so that Update doesn't pull the content during the drag.
            // When m_bCanBack is false, both this and re-centring are off.
            m_centering = false;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!m_bCanBack)
                return;

            StartCoroutine(GetPos());
        }

        IEnumerator GetPos()
        {
            // It waits 0.3 s of real time plus one frame, so the slot is chosen from where the
            // content has moved by then, not from where the drag ended.
            yield return new WaitForSecondsRealtime(0.3f);
            yield return null;

            m_centering = true;
            m_nPreIndex = CurIndex;
            m_fTargetPos = FindClosestPos(m_trfContent.localPosition.x, out m_nCurIndex);
            // The found position is clamped so it stays below the slot count before it is used as
            // a child index.
            if (m_nCurIndex >= ChildPosXList.Count)
                m_nCurIndex = ChildPosXList.Count - 1;
            m_goCurCenter = m_trfContent.GetChild(m_nCurIndex).gameObject;
        }

        /// <summary>
        /// Searches every slot for the one nearest fCurPos. On a tie the earlier slot wins, because
        /// only a strictly smaller distance replaces the current best. With no slots it returns 0
        /// with index 0.
        /// </summary>
        float FindClosestPos(float fCurPos, out int nIndex)
        {
            nIndex = 0;
            float result = 0f;
            float fDistance = float.PositiveInfinity;

            for (int i = 0;i < ChildPosXList.Count; ++i)
            {
                float fTmpPos = ChildPosXList[i];
                float fTmpDistance = Mathf.Abs(fTmpPos - fCurPos);
                if(fTmpDistance < fDistance)
                {
                    fDistance = fTmpDistance;
                    result = fTmpPos;
                    nIndex = i;
                }
            }

            return result;
        }

        void CreateChildren()
        {
            bool bSel = true;

            // Counts entries across all four lists. With none, the picker hides. With exactly one,
            // the arrow is hidden and horizontal scrolling is turned off.
            int count = m_timeTypes.Length + m_fireTypes.Length + m_stirTypes.Length + m_countTypes.Length;
            if(count < 1)
            {
                gameObject.to(false);
                return;
            }
            if(count < 2)
            {
                m_arrow.gameObject.to(false);
                m_scroll.horizontal = false;
            }
            m_gridLayoutGroup.constraintCount = count;

            m_idList.Clear();
            foreach (var type in m_timeTypes)
            {
                string typeName = typeof(eTimeType).Name;
                // The key is built from the enum type name by dropping the first letter and the
                // last four. For example, eTimeType becomes Time, so a value A gives
                // "ui_s1_time_a" after lower-casing.
                typeName = typeName.Substring(1, typeName.Length - 1);
                typeName = typeName.Remove(typeName.Length - 4);
                string key = string.Format("ui_s1_{0}_{1}", typeName, type.ToString()).ToLower();
                Text txtChild = Instantiate(m_txtChildProto, m_trfContent);
                txtChild.textSet(key.local());
                // bSel is cleared after the first entry, so only the first entry across all four
                // lists starts with the selected colour.
                txtChild.color = bSel ? m_colorSelected : m_colorUnchecked;
                bSel = false;
                ChildTextList.Add(txtChild);

                m_idList.Add((int)type);
            }
            foreach (var type in m_stirTypes)
            {
                string typeName = typeof(eStirType).Name;
                typeName = typeName.Substring(1, typeName.Length - 1);
                typeName = typeName.Remove(typeName.Length - 4);
                string key = string.Format("ui_s1_{0}_{1}", typeName, type.ToString()).ToLower();
                Text txtChild = Instantiate(m_txtChildProto, m_trfContent);
                txtChild.textSet(key.local());
                txtChild.color = bSel ? m_colorSelected : m_colorUnchecked;
                bSel = false;
                ChildTextList.Add(txtChild);

                m_idList.Add((int)type);
            }
            foreach (var type in m_fireTypes)
            {
                string typeName = typeof(eFireType).Name;
                typeName = typeName.Substring(1, typeName.Length - 1);
                typeName = typeName.Remove(typeName.Length - 4);
                string key = string.Format("ui_s1_{0}_{1}", typeName, type.ToString()).ToLower();
                Text txtChild = Instantiate(m_txtChildProto, m_trfContent);
                txtChild.textSet(key.local());
                txtChild.color = bSel ? m_colorSelected : m_colorUnchecked;
                bSel = false;
                ChildTextList.Add(txtChild);

                m_idList.Add((int)type);
            }
            foreach (var type in m_countTypes)
            {
                string typeName = typeof(eCountType).Name;
                typeName = typeName.Substring(1, typeName.Length - 1);
                typeName = typeName.Remove(typeName.Length - 5);
                string key = string.Format("ui_s1_{0}_{1}", typeName, type.ToString()).ToLower();
                Text txtChild = Instantiate(m_txtChildProto, m_trfContent);
                txtChild.textSet(key.local());
                txtChild.color = bSel ? m_colorSelected : m_colorUnchecked;
                bSel = false;
                ChildTextList.Add(txtChild);

                m_idList.Add((int)type);
            }
        }

        /// <summary>
        /// Highlights the text at the current position. ChildTextList and m_idList are filled in
        /// the same order, so a position means the same entry in both.
        /// </summary>
        void ChangeTextColor()
        {
            for(int i = 0;i < ChildTextList.Count; ++i)
            {
                if(i == m_nCurIndex)
                {
                    ChildTextList[i].color = m_colorSelected;
                }
                else
                {
                    ChildTextList[i].color = m_colorUnchecked;
                }
            }
        }

        eCountType curType;
        /// <summary>
        /// setType only stores the type, and the picker moves on the next resetId().
        /// </summary>
        public void setType(eCountType type)
        {
            curType = type;
        }

        public void resetId()
        {
            resetId(curType);
        }

        public void resetId(eCountType type)
        {
            curType = type;

            int index = 0;

            // Finds the first entry whose int equals the count type. Without a match, position 0
            // is used.
            for (int i = 0; i < m_idList.Count; ++i)
            {
                if (m_idList[i] == (int)curType)
                {
                    index = i;
                    break;
                }
            }

            m_nCurIndex = index;
            m_nPreIndex = CurIndex;
            // With centring off, the content jumps at once and OnBackCenterFinish is not raised.
            m_centering = false;
            m_fTargetPos = ChildPosXList[index];
            m_trfContent.localPosition = new Vector3(m_fTargetPos, m_trfContent.localPosition.y, m_trfContent.localPosition.z);

            ChangeTextColor();
        }
    }
}
