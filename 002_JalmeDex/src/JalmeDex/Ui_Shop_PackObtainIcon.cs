/*
 * Copies the original icon's sprite into the display image at native size and tints its material
 * with the background color; getIconTrans hands out the display image's transform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_PackObtainIcon : MonoBehaviour
    {
        [SerializeField] private Image _iconShow;
        [SerializeField] private Image _colorBg;
        [SerializeField] private Image _iconOrig;

        public void refreshIcon()
        {
            _iconShow.sprite = _iconOrig.sprite;
            _iconShow.SetNativeSize();
            _iconShow.material.SetColor("_TintColor", _colorBg.color);
        }

        public Transform getIconTrans()
        {
            return _iconShow.transform;
        }
    }
}
