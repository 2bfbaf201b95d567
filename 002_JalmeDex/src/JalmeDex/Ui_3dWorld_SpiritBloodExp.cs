/*
 * Plain holder for a fill Image and an effect GameObject, assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_3dWorld_SpiritBloodExp : MonoBehaviour
    {
        public Image fillAmount;
        public GameObject _fx;
    }
}
