/*
 * Resizes the first character of a Text by wrapping it in a rich-text size tag set to fontSize
 * times m_fScale. If the text is longer than 15 characters and already starts with such a tag,
 * that tag is removed first.
 */
using CommonCode;
using Season;
using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    public class ScaleSizeFont : MonoBehaviour
    {
        [Range(0.1f, 3f)]
        [SerializeField]
        float m_fScale = 0.5f;


        Text m_txtSelf;
        string m_strText = string.Empty;
        public void Scale()
        {
            m_txtSelf = transform.GetComponent<Text>();

            m_strText = m_txtSelf.text;

            string str = string.Empty;
            if(m_strText.Length > 15)
            {
                if(m_strText.Substring(0, 6).Equals("<size="))
                {
                    str = m_strText.Substring(6);
                    str = str.Substring(str.IndexOf('>') + 1);

                    // After the opening tag is cut, str looks like "X</size>rest". Taking the
                    // first character and skipping 8 (X plus the 7 of "</size>") gives "Xrest".
                    m_strText = str.Substring(0, 1) + str.Substring(8, str.Length - 8);
                }
            }

            // For example, fontSize 40 with scale 0.5 gives "<size=20>X</size>rest".
            m_strText = string.Format("<size={0}>{1}</size>{2}", (int)(m_txtSelf.fontSize * m_fScale), m_strText.Substring(0, 1), m_strText.Substring(1, m_strText.Length - 1));

            m_txtSelf.textSet(m_strText);
        }
    }
}
