/*
 * Freezes a role's current animation track and switches its AI off while the buff is active, then
 * restores the time scale captured at init and switches the AI back on at destroy.
 */
using UnityEngine;
using Spine.Unity;

namespace JalmeDex
{
    public class Game_RoleBuff_SpCtrlAniTimeScale : Game_RoleBuff_Sp
    {
        Game_Role _role;
        IGame_RoleAi _roleAi;
        float _baseAniTimeScale;
        bool _bActive;
        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            _role = baseBuff.rRole;
            // Captured in init, before Update zeroes it, so the value restored later is the speed
            // from before the buff.
            _baseAniTimeScale = _role.rCurAniTrack.TimeScale;
        }

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            _bActive = bActive;
            if (bActive && _roleAi == null)
            {
                _roleAi = _role.rAi;
                _roleAi.to(false);
            }
        }

        private void OnDestroy()
        {
            if (_role)
            {
                _role.rCurAniTrack.TimeScale = _baseAniTimeScale;
                _roleAi.to(true);
            }
        }

        void Update()
        {
            if (_role && _bActive)
            {
                // Reapplied every frame while active, so a track that becomes current later is
                // held at zero as well; when inactive the scale is left alone.
                _role.rCurAniTrack.TimeScale = 0f;
            }
        }
    }
}
