/*
 * Forwards the CF callback to the linked Pharmacy's OnRefineEffectEnd.
 */
using UnityEngine;

namespace Season1
{
    /// <summary>
    /// 药水制作特效结束回调
    /// </summary>
    public class FXPharmacyEnd : MonoBehaviour
    {
        [SerializeField] Pharmacy m_pharmacy;

        public void CF()
        {
            m_pharmacy.OnRefineEffectEnd();
        }
    }
}
