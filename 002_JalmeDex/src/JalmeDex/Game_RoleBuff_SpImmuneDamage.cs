/*
 * Registers itself as a cell on the buffed role in init and unregisters from the same role in
 * OnDestroy, which relies on init having stored the buff.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleBuff_SpImmuneDamage : Game_RoleBuff_Sp
    {
        [SerializeField]
        int _immuneNum;

        [SerializeField]
        RefGameObject _fxPfb;

        [SerializeField]
        Game_RoleAudio _snd;
        
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive) { }

        Game_RoleBuff _baseBuff;
        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            baseBuff.rRole.addCell(this);
            _baseBuff = baseBuff;
        }

        private void OnDestroy()
        {
            _baseBuff.rRole.removeCell(this);
        }
    }
}
