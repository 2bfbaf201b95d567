/*
 * Switches a role between an idle look and an active look by toggling two groups of objects. Start
 * shows the idle group, hides the active one and listens for the role's death. For a living role,
 * toActive swaps in the active stand clip and shows the active group instead. Death hides both
 * groups and unsubscribes.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class S6RoleStateController : MonoBehaviour
    {
        [SerializeField] string _activeStandClip;
        [SerializeField] GameObject[] _idleObj;
        [SerializeField] GameObject[] _activeObj;

        Game_Role _role;

        void Start()
        {
            _role = GetComponent<Game_Role>();
            foreach (var it in _activeObj)
            {
                it.to(false);
            }
            foreach (var it in _idleObj)
            {
                it.to(true);
            }
            _role.onDead += onDead;
        }
        private void onDead()
        {
            foreach (var it in _activeObj)
            {
                it.to(false);
            }
            foreach (var it in _idleObj)
            {
                it.to(false);
            }
            _role.onDead -= onDead;
        }
        public void toActive()
        {
            if (null == _role || !_role.rIsAlive)
            {
                return;
            }
            if (_activeStandClip.isNotNull())
            {
                // The clip replaces entry 0 of the role's stand list before it is played; this
                // step is skipped when isNotNull fails.
                _role.rAniComp._stand[0] = _activeStandClip;
                _role.changeAni(_activeStandClip, true, true);
            }
            foreach (var it in _idleObj)
            {
                it.to(false);
            }
            foreach (var it in _activeObj)
            {
                it.to(true);
            }
        }
    }
}
