/*
 * Holds one quality option's CustomUiState, its eItemQuality and a soft-lock flag; it has no
 * behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_Desc_ItemEquip_Smelt_SelectQualityItem : MonoBehaviour
    {
        public CustomUiState _uiState;
        public eItemQuality _quality;
        /// <summary>
        /// 是否是软锁
        /// </summary>
        public bool _isLock;
    }
}
