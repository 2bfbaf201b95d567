/*
 * Stealth buff that fades a role's Spine rendering. init captures the material's cutoff, blend
 * mode, shader name and skeleton alpha, and picks the target alpha. onAffect sets the stealth
 * flags and turns off shadows. While active, Update and LateUpdate reapply the shader or blend
 * mode and fade the alpha. Update can also remove the buff when another skill is used, and
 * OnDestroy restores the captured rendering state.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Rendering;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleBuff_SpStealth : Game_RoleBuff_Sp
    {
        [SerializeField] protected bool _changeShader = true;
       
        [SerializeField] private bool _canntInterrupt = false;
        [SerializeField] private bool _hitInterrupt = false;
        [SerializeField] private RefGameObject[] _canntInterruptSkills; // 不消失的技能

        [SerializeField] private bool _alphaLock = false;
        [SerializeField] private float _alpha; // 设为0则消失
        [SerializeField] private float _alphaChangeTime = 0.0f;

        [SerializeField] private RefGameObject _appearFxPfb;
        [SerializeField] private string _attachBone;
        [SerializeField] private bool _ignoreDamage = false;
        [SerializeField] private bool _invisibleStatus = false; // 只能怪物使用
        [FMODUnity.EventRef, SerializeField] private string _sndInvisible;
        
        [SerializeField] protected bool    _isLossLock     = false;

        private Game_RoleBuff _baseBuff;
        private Game_Role _role;
        private Material _baseMat;
        private bool     _bActive;

        private float _baseAlpha;
        private float _curAlpha;
        private float _resAlpha;

        private SkeletonAnimation _skAni;
        private Game_RoleComp_Spine _skAniComp;

        
        private eBlendMode _baseBlendMode;
        private Game_Fx _appearFx;

        private Shader _baseShader;
        private Shader _newShader;

        private const string _playerShader = "Custom/Spine Vertex Lit";
        private const string _otherShader = "Custom/Spine Vertex Lit Fog";
        private string _baseShaderStr;

        private float _baseCutoff = 0.9f;

        /// <summary>
        /// Must run before onAffect, Update and LateUpdate, which all use the role and render
        /// component captured here. The cutoff, blend mode and shader name (chosen by player versus
        /// other role type) are kept so OnDestroy can restore them.
        /// </summary>
        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
            _baseBuff = baseBuff;
            _role = baseBuff.rRole;
            if (_hitInterrupt) _role.addCell(this);

            _skAni = _role.rAni;
            _skAniComp = _role.rAniComp;

            _baseMat = _skAniComp._render.material;
            _baseCutoff = _baseMat.GetFloat("_Cutoff");
            _baseBlendMode = Game_ExFunc.GetRoleMaterialBlendMode(_baseMat);
            _baseShaderStr = _role.rMisc._roleType == eRoleType.player ? _playerShader : _otherShader;
            _baseShader = Shader.Find(_baseShaderStr);
            _newShader = Shader.Find("Spine/Skeleton");
            
            _baseAlpha = _skAni.Skeleton.A;
            _curAlpha = _baseAlpha;
            if (_alphaLock)
            {
                _resAlpha = _alpha;
            }
            else // 隐身曾经只用到己方，目前range不管己方敌方都用,测试比较玩法的时候混队也能看到敌人，所以改了
            {
                // Without _alphaLock, only roles on the team_0 layer fade to _alpha; every other
                // role fades to 0.
                _resAlpha = Game_ExFunc.getSelfLayerE(_role) == eLayer.team_0 ? _alpha : 0;
            }

            if (_appearFxPfb.loaded)
            {
                _appearFx = Game_ExFunc.instFx(_appearFxPfb.loaded, _role.getBonePos(_attachBone, -0.1f), 1f, null).GetComponent<Game_Fx>();
            }
            Ex.fmod_play("", _sndInvisible, Vector3.zero, null);
        }

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            _bActive = bActive;
            if (bActive)
            {
                _role.rwStealth = true;
                if (_ignoreDamage) _role.rwIgnoreDamage = true;
                if (_invisibleStatus) _role.setVisibleForStatus(false);

                _skAniComp._render.shadowCastingMode = ShadowCastingMode.Off;
            }
        }
        
        void OnDestroy()
        {
            if (_hitInterrupt) _role.removeCell(this);
            // Restoring to rInitStealth and rInitIgnoreDamage rather than false keeps roles that
            // start stealthed or damage-immune that way.
            _role.rwStealth = _role.rInitStealth;
            if (_ignoreDamage) _role.rwIgnoreDamage = _role.rInitIgnoreDamage;
            if (_invisibleStatus) _role.setVisibleForStatus(true);

            _skAniComp._render.shadowCastingMode = ShadowCastingMode.On;
            if (_changeShader)
            {
                _skAniComp.setShader(_baseShaderStr, false);
            }
            else
            {
                Game_ExFunc.SetRoleMaterialBlendMode(_skAniComp._render.material, _baseBlendMode);
            }
            
            _skAniComp._mpb.SetFloat("_Cutoff", _baseCutoff);
            _skAniComp._render.SetPropertyBlock(_skAniComp._mpb);
            // Alpha returns to 1, not to the skeleton alpha captured in init.
            _skAniComp.SetSpineAlpha(1);
            if (_appearFx)_appearFx.selfEnd();
        }

        /// <summary>
        /// Fades only downward. While above the target, each call lowers alpha by frame time
        /// divided by _alphaChangeTime; otherwise it snaps to the target, so a zero change time or
        /// a higher target switches at once. Alpha 1, target 0, change time 0.5 and frame time 0.1
        /// give 0.8 after one call.
        /// </summary>
        private void updateAlpha()
        {
            if (_curAlpha > _resAlpha && _alphaChangeTime > 0)
            {
                _curAlpha -= Glb.rGameDTime / _alphaChangeTime;
            }
            else
            {
                _curAlpha = _resAlpha;
            }
            //fix bug: 选角界面预览会切换角色, 种族神盾回来时很透明,原因: _cutoff受上次事件影响.
            _skAniComp._mpb.SetFloat("_Cutoff", (_curAlpha <= 0.01f ? _curAlpha : 1) * _baseCutoff);
            // The cutoff stays at its base value until alpha is 0.01 or less, then scales with it:
            // base 0.9 with alpha 0.005 gives 0.0045. The property block must be reapplied for the
            // change to take effect.
            _skAniComp._render.SetPropertyBlock(_skAniComp._mpb);
            _skAniComp.SetSpineAlpha(_curAlpha);
            if (_appearFx) _appearFx.rTrans.position = _role.getBonePos(_attachBone, -0.1f);
        }


        /// <summary>
        /// While active with _changeShader, this switches to the Spine/Skeleton shader and steps
        /// the fade, and LateUpdate steps it again. Unless _canntInterrupt is set, the buff deletes
        /// itself by name once the role's action skill interrupts it.
        /// </summary>
        void Update()
        {
            if (_bActive)
            {
                if (_role == null) return;
                if (_changeShader)
                {
                    _skAniComp.setShader("Spine/Skeleton",true);
                    updateAlpha();
                }
            }
            if (_canntInterrupt) return;
            if (checkCanntInterruptSkills(_role.rActionSkill)) // 由于突进类型的技能传过来的也是原版技能，所以 普攻 基础技能都可以触发,除掉
            {
                _role.delBuff(name);
            }
        }

        private static IEnumerable _boneList = Const._boneList;
        /// <summary>
        /// Returns true, meaning interrupt, only when the role has an action skill that is not the
        /// buff's cast skill and whose name matches no _canntInterruptSkills entry. With an empty
        /// list, any other action skill interrupts.
        /// </summary>
        private bool checkCanntInterruptSkills(Game_RoleSkill skill)
        {
            if (_role.rActionSkill == null) return false;
            if (_role.rActionSkill == _baseBuff.rCastSkill) return false;
            foreach (var skillName in _canntInterruptSkills)
            {
                if (skill.name == skillName.rResName)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// LateUpdate runs after every Update, so the Multiply blend mode or Spine/Skeleton shader
        /// set here is what the material holds for this frame.
        /// </summary>
        void LateUpdate()
        {

            if (_bActive)
            {
                if (_role == null) return;
                
                if(!_changeShader)
                {
                    Game_ExFunc.SetRoleMaterialBlendMode(_skAniComp._render.material, eBlendMode.Multiply);
                    updateAlpha();
                }
                else
                {
                    _skAniComp._render.material.shader = _newShader;
                    updateAlpha();
                }
            }
        }
    }
}
