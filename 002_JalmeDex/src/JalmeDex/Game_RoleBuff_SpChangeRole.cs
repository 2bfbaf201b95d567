/*
 * Disguises a role as a monster chosen at random from a configured pack. The role's own Spine art
 * is hidden and shrunk, and a spawned monster body follows its position, facing and animation each
 * frame. Hits go both ways through event handlers: the role's attacks are replayed as hits from
 * the body, and hits on the role are replayed onto the body. The body's HP ratio drives the role's
 * current HP, and the body's death is reported as the role's death. OnDestroy unhooks the
 * handlers, restores visibility, scale and base skill, and deletes the body.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SpChangeRole : Game_RoleBuff_Sp
    {
        [SerializeField] private Data_Level_MonPack _roleCfgList;
        [SerializeField] private RefGameObject _changeFxPfb;

        private Game_Role _role;
        private Game_Role _bodyMon;
        private string _currentAni;
        private Vector3 _orgScale;
        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            _role = baseBuff.rRole;
            if (_changeFxPfb.loaded)
            {
                Game_ExFunc.instFx(_changeFxPfb.loaded, _role.rTrans.position);
            }
            _role.actionStop();
            _role.rAniComp.SetSpineAlpha(0f);
            _orgScale = _role.rTrans.localScale;
            // The original scale is saved first so OnDestroy can put it back; the role stays in
            // the scene at a near-zero size.
            _role.rTrans.localScale = Vector3.one*0.01f;
            
            _role.rEvtManager._onAtk += onAtk;
            _role.rEvtManager._byAtk += byAtk;
            
            // The temporary base skill comes from the first runtime skill, set with true here and
            // false in OnDestroy, so the role needs at least one runtime skill.
            _role.setTempBaseSkill(_role.rRtSkills[0].gameObject,true);

            Data_Level_MonCfg cfg = _roleCfgList.randChoose();
            
            var pfb = cfg._monRef.loaded;
            // The body spawns at Const._objInitPos and is moved onto the role's position a few
            // lines below.
            var monGo = GameObject.Instantiate(pfb, Const._objInitPos, Quaternion.identity);
            monGo.name = pfb.name;
            monGo.layer = _role.gameObject.layer;
            _bodyMon = monGo.GetComponent<Game_Role>();
            _bodyMon.setLv(cfg._lv,cfg._quality,cfg._exPower,cfg._equipPower);
            _bodyMon.initSkills(true);
            _bodyMon.rwDropTpye = eRoleDropType.normal;
            _bodyMon.rTrans.position = _role.rTrans.position;
            _bodyMon.changeAni(_bodyMon.getBaseAni(eAniTypeBase.stand));
            _bodyMon.rwStealth = true;
            _bodyMon.rwIgnoreDamage = true;
            _bodyMon.setVisibleForStatus(false);

            var ai = _bodyMon.GetComponent<IGame_RoleAi>();
            ai.clearState();
            // Its AI state is cleared and the AI component destroyed, so the body does not act on
            // its own; Update supplies its position, facing and animation instead.
            GameObject.Destroy(ai);
            _bodyMon.rEvtManager._onDead += onDead;
            
            // The body's current HP starts at its max HP times the role's HP rate, so a role at
            // 40% health yields a body at 40% of its own max.
            Ex.setProp(_bodyMon.getFData(),eRolePropType.rtHp,Ex.getProp(_bodyMon.getFData(),eRolePropType.hp,_bodyMon)*_role._HpRate);
        }

        private void onDead(Game_Role caster, Game_RoleSkill casterSkill)
        {
            // The body's death is passed on as the role being killed by the same caster and skill.
            Game_Event.processDead(caster,_role,casterSkill,eDamageType.anyType);
        }

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive) { }

        void Update()
        {
            if (_bodyMon && _bodyMon.rIsAlive && _role)
            {
                // The role's current HP is set to its max HP times the body's HP rate, so a body
                // at 25% leaves the role at 25% of its own max.
                Ex.setProp(_role.getFData(),eRolePropType.rtHp,Ex.getProp(_role.getFData(),eRolePropType.hp,_role)*_bodyMon._HpRate);
                _bodyMon.rTrans.position = _role.rTrans.position;
                _bodyMon.rwDir = _role.rwDir;
                // Names are compared by the part before the first underscore, e.g. "run_fast"
                // becomes "run". The body switches when the role's prefix changed or the body is
                // playing something else, and only if the body has that animation.
                if ((_currentAni != _role.rCurAniName.Split('_')[0] || _bodyMon.rCurAniName != _currentAni))
                {
                    _currentAni = _role.rCurAniName.Split('_')[0];
                    if (_bodyMon.hasAni(_currentAni))
                        _bodyMon.changeAni(_currentAni);
                }
            }
        }

        private void OnDestroy()
        {
            if (_role)
            {
                _role.rEvtManager._onAtk -= onAtk;
                _role.rEvtManager._byAtk -= byAtk;
                _role.rAniComp.SetSpineAlpha(1f);
                // Scale is restored to the role's scale before the change.
                _role.rTrans.localScale = _orgScale;
                _role.setTempBaseSkill(_role.rRtSkills[0].gameObject, false);
            }
            if (_changeFxPfb.loaded)
            {
                Game_ExFunc.instFx(_changeFxPfb.loaded, _role.rTrans.position);
            }
            if (_bodyMon)
            {
                _bodyMon.del();
            }
        }

        private void onAtk(Game_Role target, Game_RoleSkill skill)
        {
            if (_bodyMon && _bodyMon.rIsAlive)
            {
                // Each attack by the role is replayed as a hit from the body on the same target,
                // using the body's base skill.
                Game_RoleSkill.onHit(_bodyMon,target,_bodyMon.rBaseSkill,0f,default,null,null,null);
            }
        }

        private void byAtk(Game_Role caster, Game_RoleSkill skill)
        {
            if (_bodyMon && _bodyMon.rIsAlive)
            {
                // Each hit on the role is replayed on the body with the original caster and skill.
                Game_RoleSkill.onHit(caster,_bodyMon,skill,0,default,null,null,null);
            }
        }
    }
}
