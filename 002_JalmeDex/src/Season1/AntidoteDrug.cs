/*
 * Drug of the Antidote item type that carries a serialized index and two int callbacks, one for a
 * right outcome and one for a wrong one.
 */
using System;
using UnityEngine;
using JalmeDex;
using Season;

namespace Season1 {
    public class AntidoteDrug : Drug {
        [SerializeField] private int m_nIndex;
        private Action<int> m_onRight;
        private Action<int> m_onWrong;
        public int Index {
            get {
                return m_nIndex;
            }
        }
        public Action<int> OnRight {
            get {
                return m_onRight;
            }
            set {
                m_onRight = value;
            }
        }
        public Action<int> OnWrong {
            get {
                return m_onWrong;
            }
            set {
                m_onWrong = value;
            }
        }
        protected override void Awake() {
            // Base setup runs first, so the lock type assigned next is the value that stands.
            base.Awake();
            _lockType = eItemType_S1.Antidote;
        }
    }
}
