/*
 * Holds a page number string, empty by default, together with the Page object currently paired
 * with it.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace Season1
{
    public class CatalogData
    {
        public string PageNum { get => m_strPageNum; set => m_strPageNum = value; }
        private string m_strPageNum = string.Empty;

        private Page m_page;
        public Page CurPage { get => m_page; set => m_page = value; }
    }
}
