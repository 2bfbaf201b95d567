/*
 * Exposes an array of equipment slot views and has no behaviour of its own.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Ui_Arena_EquipPanel : MonoBehaviour
    {
        public Ui_Arena_PanelRole_EquipSlot[] _equipSlots;
    }
}
