/*
 * Puts a UI state into m_startStateId on Awake and switches it to m_stateId once the buff's
 * remaining time drops below m_time. Checking rCurId first avoids calling Change again on every
 * later frame.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    public class Game_RoleBuff_BuffTimeSetState : MonoBehaviour
    {
        [SerializeField]
        CustomUiState m_state;
        [SerializeField]
        float m_time;
        [SerializeField]
        string m_stateId;
        [SerializeField]
        string m_startStateId;
        protected Game_RoleBuff _buff;

        void Awake()
        {
            _buff = GetComponent<Game_RoleBuff>();
            m_state.Change(m_startStateId);
        }

        private void Update()
        {
            if (_buff.rTimeLeft < m_time && m_state.rCurId != m_stateId)
            {
                m_state.Change(m_stateId);
            }
        }
    }
}
