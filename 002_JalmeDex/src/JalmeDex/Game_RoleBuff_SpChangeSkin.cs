/*
 * Swaps a role's Spine skin while the buff lives and can turn on damage ignoring and stealth, then
 * restores the earlier skin and the role's initial flag values on destroy. The skin to go back to
 * is recorded only when none is stored yet, so a second init keeps the first recorded name.
 */
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SpChangeSkin : Game_RoleBuff_Sp
    {
        [SerializeField] private string _skinChange;
        [SerializeField] private bool _ignoreDamage;
        [SerializeField] private bool _stealth;
        
        private Game_Role _role;
        private string _skinLast;
        
        public override void init(Game_RoleBuff baseBuff, params object[] exData) 
        {
            _role = baseBuff.rRole;
            if (_role == null)
            {
                return;
            }

            var skeleton = _role.rAni.Skeleton;
            if (_skinLast.isNull())
            {
                // A skeleton with no skin is recorded as "default", so OnDestroy still has a name
                // to set back.
                _skinLast = skeleton.Skin != null ? skeleton.Skin.Name : "default";
            }

            if (_skinChange.isNotNull())
            {
                // An empty _skinChange leaves the current skin in place; the flags below still
                // apply.
                skeleton.SetSkin(_skinChange);
            }

            if (_ignoreDamage)
            {
                _role.rwIgnoreDamage = true;
            }

            if (_stealth)
            {
                _role.rwStealth = true;
            }
        }

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
        }

        private void OnDestroy()
        {
            if (_role)
            {
                if (_skinLast.isNotNull())
                {
                    _role.rAni.Skeleton.SetSkin(_skinLast);
                    
                }

                if (_ignoreDamage)
                {
                    // The flags go back to the role's initial values rather than to false, so a
                    // role that began stealthed or ignoring damage keeps that state.
                    _role.rwIgnoreDamage = _role.rInitIgnoreDamage;
                }

                if (_stealth)
                {
                    _role.rwStealth = _role.rInitStealth;
                }
            }
        }
    }
}
