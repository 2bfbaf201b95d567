/*
 * Holds one boss skill button's frame, background, icons, cooldown text and lock marker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_BossStatus_SkillBtn : MonoBehaviour
    {
        public Image _frame;
        public Image _bg;
        public Image _iconDark;
        public Image _icon;
        public Text _cd;
        public GameObject _lock;
    }
}
