/*
 * Clickable box: each click spawns the open-box effect as a child and then invokes OnGetAward if
 * one is assigned, so repeated clicks repeat both.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season1 {
    public class BoxTrigger : MonoBehaviour, IPointerClickHandler {
        [SerializeField] private GameObject m_goFXOpenBox;
        private Action m_onGetAward;
        public Action OnGetAward {
            get {
                return m_onGetAward;
            }
            set {
                m_onGetAward = value;
            }
        }
        public void OnPointerClick(PointerEventData evtData)
        {
            Instantiate(m_goFXOpenBox, transform);
            m_onGetAward?.Invoke();
        }
    }
}
