/*
 * Fills a popup with a localized title and message, using the large and small fonts, and a tinted
 * title image.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_PopInfo : Ui_Generic
    {
        [SerializeField]
        Text _title;

        [SerializeField]
        Text _msg;

        [SerializeField]
        private Image _img_title;
        public void init(string title, string msg,Transform trans, Color colorTitle)
        {
            // The popup is reparented, then its local position, rotation and scale are reset so it
            // sits exactly at the given transform.
            transform.SetParent(trans);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            _img_title.color = colorTitle;
            Ex.textSetLocal(_title, title,LangPack.rFontL);
            Ex.textSetLocal(_msg, msg,LangPack.rFontS);
            _msg.MyBestFit();
        }

    }
}
