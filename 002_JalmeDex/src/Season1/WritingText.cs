/*
 * Adds three things to the placeholder-glyph builder: a single index glyph under "UnknowIndex", a
 * numeric label on "TruthIndex", and a hidden-note prefab chosen by the page type.
 */
using CommonCode;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Season1
{

    public class WritingText : UnkonwText
    {    
        /// <summary>
        /// Shown as text by SetIndex; the index glyph does not depend on it.
        /// </summary>
        [SerializeField, HideInInspector] int m_nIndex = 1;
        [SerializeField, HideInInspector] float m_fIndexScale = 1.0f;
        [SerializeField, HideInInspector] Color m_colorIndex = Color.white;

        protected List<GameObject> m_listUnknowIndex;

        public int Index
        {
            get
            {
                return m_nIndex;
            }
            set
            {
                m_nIndex = value;
            }
        }

        public List<GameObject> UnknowIndexList
        {
            get
            {
                if (m_listUnknowIndex == null)
                {
                    m_listUnknowIndex = new List<GameObject>();
                }
                return m_listUnknowIndex;
            }
        }

        public void SetIndex()
        {
            transform.Find("TruthIndex").GetComponent<Text>().textSet(m_nIndex.ToString());
        }

        public void CreateIndex()
        {
            // Clearing first leaves at most one index glyph. It is picked from the same 20 prefabs
            // as the title and text glyphs and named the same way.
            ClearIndex();
            int nRandom =UnityEngine.Random.Range(0, 20) + 1;
            string strType = "UnknowIndex";
            GameObject goLoad = Instantiate(ResLoader.Load<GameObject>($"Prefabs/UnknowChar/UnknowChar{nRandom:00}"), transform.Find(strType));
            goLoad.name = goLoad.name.Remove(12);
            goLoad.GetComponent<Image>().color = m_colorIndex;
            goLoad.GetComponent<RectTransform>().sizeDelta *= m_fIndexScale;
            UnknowIndexList.Add(goLoad);
        }

        public void AddHideText()
        {
            // The Page component is read three parents up. A SpecPlant page loads the special
            // hide-note prefab, and any other page loads the normal one.
            GameObject goHideText = Instantiate(ResLoader.Load<GameObject>(transform.parent.parent.parent.GetComponent<Page>().PageType == ePageType.SpecPlant ? 
                "Prefabs/SpecHideNote" : "Prefabs/NormHideNote")
                , transform);
            string strName = goHideText.gameObject.name;
            // Removes the last 7 characters, the "(Clone)" suffix Unity adds to instantiated
            // copies.
            goHideText.gameObject.name = strName.Substring(0, strName.Length - 7);
            // Moving it to first sibling makes it draw behind the other children.
            goHideText.transform.SetAsFirstSibling();
        }
        public void ClearIndex()
        {
            Transform transIndex = transform.Find("UnknowIndex");
            int nCount = transIndex.childCount;
            for (int i = nCount - 1; i >= 0; --i)
            {
                DestroyImmediate(transIndex.GetChild(i).gameObject);
            }
            UnknowIndexList.Clear();
        }
    }

}
