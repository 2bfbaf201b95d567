/*
 * Shows one collected item on the first page as a black silhouette until it is activated, then in
 * full color.
 */
using DG.Tweening;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 学徒房 第一季首页集合对象
/// </summary>
namespace Season1
{
    public class CollectItem : MonoBehaviour
    {
        private Transform m_trfSelf;
        [SerializeField]
        private string m_strID = string.Empty;
        public string ID { get { return m_strID; } }
        private Image m_imgIcon;
        private Text m_txtName;

        private bool m_bActived;

        public void Init()
        {
            m_trfSelf = transform;
            m_imgIcon = m_trfSelf.GetComponent<Image>();
            m_txtName = m_trfSelf.Find("Name").GetComponent<Text>();
            m_txtName.gameObject.to(false);
            // NewActive only sets the flag, so it can run before Init; Init then applies the white
            // color.
            if(m_bActived) { Active(); }
        }

        public void SetItemData(string strID, Sprite sprIcon, string strName)
        {
            m_strID = strID;
            m_imgIcon.sprite = sprIcon;
            // Resizes the image to the new sprite's own pixel size.
            m_imgIcon.SetNativeSize();
        }

        public void Reset()
        {
            m_bActived = false;
            // A black tint hides the sprite's colors and leaves only its shape.
            m_imgIcon.color = Color.black;
        }

        public void Active()
        {
            m_bActived = true;
            m_imgIcon.color = Color.white;
        }

        public void NewActive()
        { 
            m_bActived = true;
        }
    }
}
