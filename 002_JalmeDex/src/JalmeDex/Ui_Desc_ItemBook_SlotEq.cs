/*
 * Holds an equipment slot's quality image, icon, selection marker, index and current item string.
 */
using UnityEngine;
using UnityEngine.UI;


namespace JalmeDex
{
    public class Ui_Desc_ItemBook_SlotEq : MonoBehaviour
    {
        public Image _quality;
        public Image _icon;
        public GameObject _select;
        public int index;
        [HideInInspector] public string _itemStrInSlot;
    }
}
