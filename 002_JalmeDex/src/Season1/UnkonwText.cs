/*
 * Builds rows of placeholder glyphs for unreadable text under the child transforms "UnknowTitle"
 * and "UnknowText". Each added glyph is a random one of 20 prefabs, tinted and sized from the
 * serialized settings and recorded in a list. Create methods clear a row and then add the
 * configured count; Delete removes the last child, and Clear destroys them all. The first title
 * glyph can be drawn larger, and m_bAddFirstTitle tracks whether the next title added counts as
 * the first.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    public class UnkonwText : MonoBehaviour
    {
        /// <summary>
        /// Multiplies each text glyph's prefab size.
        /// </summary>
        [SerializeField, HideInInspector] protected float m_fScale = 1.0f;
        [SerializeField, HideInInspector] protected Color m_colorText = Color.white;

        [SerializeField, HideInInspector] protected int m_nCount = 0;
        [SerializeField, HideInInspector] protected bool m_bHasTitle = false;
        [SerializeField, HideInInspector] protected int m_nTitleCount = 0;
        /// <summary>
        /// A title glyph's size is the prefab size times this value. The first title is also
        /// multiplied by (1 + m_fFirstScale), so with the defaults 2.0 and 0.5 it is 3x the prefab
        /// size and later titles are 2x.
        /// </summary>
        [SerializeField, HideInInspector] protected float m_fTitleScale = 2.0f;
        [SerializeField, HideInInspector] protected bool m_bFirstLarger = true;
        [SerializeField, HideInInspector] protected float m_fFirstScale = 0.5f;
        [SerializeField, HideInInspector] protected Color m_colorTitle = Color.white;
        /// <summary>
        /// Not serialized. ClearTitle resets it to true, and so does DeleteTitle when the title row
        /// is already empty.
        /// </summary>
        protected bool m_bAddFirstTitle = true;
        protected List<GameObject> m_listUnknowTitle;
        protected List<GameObject> m_listUnknowText;

        /// <summary>
        /// Created lazily, so callers never get null.
        /// </summary>
        public List<GameObject> UnknowTitleList
        {
            get
            {
                if (m_listUnknowTitle == null)
                {
                    m_listUnknowTitle = new List<GameObject>();
                }
                return m_listUnknowTitle;
            }
        }

        public List<GameObject> UnknowTextList
        {
            get
            {
                if (m_listUnknowText == null)
                {
                    m_listUnknowText = new List<GameObject>();
                }
                return m_listUnknowText;
            }
        }

        public void CreateTitle()
        {
            ClearTitle();
            if (m_bHasTitle)
            {
                for (int i = 0; i < m_nTitleCount; ++i)
                {
                    AddTitle();
                }
            }
        }

        public void CreateText()
        {
            ClearText();
            for (int i = 0; i < m_nCount; ++i)
            {
                AddText();
            }
        }

        public void Add(bool bTitle)
        {
            // Random.Range with ints excludes the upper bound, so this gives 1 to 20. The :00
            // format pads it, so 7 loads "UnknowChar07".
            int nRandom = Random.Range(0, 20) + 1;
            string strType = bTitle ? "UnknowTitle" : "UnknowText";
            GameObject goLoad = Instantiate(ResLoader.Load<GameObject>($"Prefabs/UnknowChar/UnknowChar{nRandom:00}"), transform.Find(strType));
            // Keeps the first 12 characters, so "UnknowChar07(Clone)" becomes "UnknowChar07".
            goLoad.name = goLoad.name.Remove(12);

            if (bTitle)
            {
                goLoad.GetComponent<Image>().color = m_colorTitle;

                // Only the first title added after a clear, or after deleting from an empty row,
                // is enlarged; the flag then turns off.
                if (m_bFirstLarger && m_bAddFirstTitle)
                {
                    m_bAddFirstTitle = false;
                    goLoad.GetComponent<RectTransform>().sizeDelta *= m_fTitleScale * (1f + m_fFirstScale);
                }
                else
                {
                    goLoad.GetComponent<RectTransform>().sizeDelta *= m_fTitleScale;
                }
                UnknowTitleList.Add(goLoad);
            }
            else
            {
                goLoad.GetComponent<Image>().color = m_colorText;
                goLoad.GetComponent<RectTransform>().sizeDelta *= m_fScale;
                UnknowTextList.Add(goLoad);
            }
        }


        public void AddTitle()
        {
            Add(true);
        }

        public void AddText()
        {
            Add(false);
        }

        public void DeleteTitle()
        {
            Transform transInfo = transform.Find("UnknowTitle");
            if (transInfo != null)
            {
                int nChildCount = transInfo.childCount;
                if (nChildCount > 0)
                {
                    // Removes the newest glyph, which is the last child; the list entry is dropped
                    // only if that object is tracked.
                    GameObject goChild = transInfo.GetChild(nChildCount - 1).gameObject;
                    if (UnknowTitleList.Contains(goChild))
                    {
                        UnknowTitleList.Remove(goChild);
                    }
                    DestroyImmediate(goChild);
                }
                else
                {
                    m_bAddFirstTitle = true;
                }
            }        
        }

        public void DeleteText()
        {
            Transform transInfo = transform.Find("UnknowText");
            // The list entry is removed at the child's index, so the text list must match the
            // children in count and order.
            int nChildCount = transInfo.childCount;
            if (nChildCount > 0)
            {
                DestroyImmediate(transInfo.GetChild(nChildCount - 1).gameObject);
                UnknowTextList.RemoveAt(nChildCount - 1);
            }
        }

        public void ClearTitle()
        {
            Transform transTitle = transform.Find("UnknowTitle");
            if (transTitle != null)
            {
                m_bAddFirstTitle = true;
                int nCount = transTitle.childCount;
                // Goes in reverse because DestroyImmediate removes the child at once, and this
                // keeps the remaining indices valid.
                for (int i = nCount - 1; i >= 0; --i)
                {
                    DestroyImmediate(transTitle.GetChild(i).gameObject);
                }
            }        
            // The list is cleared even when the container is missing.
            UnknowTitleList.Clear();
        }

        public void ClearText()
        {
            Transform transContent = transform.Find("UnknowText");
            int nCount = transContent.childCount;
            for (int i = nCount - 1; i >= 0; --i)
            {
                DestroyImmediate(transContent.GetChild(i).gameObject);
            }
            UnknowTextList.Clear();
        }

        /// <summary>
        /// Resets each title image to native size and reapplies only m_fTitleScale, so the
        /// first-title enlargement is not restored here.
        /// </summary>
        public void ResizeTitle()
        {
            Image[] arrayImage = transform.Find("UnknowTitle").GetComponentsInChildren<Image>();
            foreach (Image image in arrayImage)
            {
                image.SetNativeSize();
                image.GetComponent<RectTransform>().sizeDelta *= m_fTitleScale;
            }
        }
    }
}
