/*
 * Checks the role's HP each frame. The first time current over max HP falls below
 * _changeOnHpRateBelow, it spawns the loop effect, swaps the advanced AI's commands, optionally
 * starts a change sequence, and destroys itself. The sequence runs through Glb.startCo rather than
 * on this component. It freezes the player, their summons and the role, hides battle UI and pauses
 * mana cost and damage while the change clip plays, blends camera, light and fog over the clip's
 * length, then restores them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Spine;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 角色几种基础状态替换的选项
    /// </summary>
    [RequireComponent(typeof(Game_Role))]
    [RequireComponent(typeof(Game_RoleAi_MonAdv))]
    public class Game_RoleState : MonoBehaviour, IGame_RoleState
    {
        [SerializeField] 
        private float _changeOnHpRateBelow;               // 变形的血量Rate
        [SerializeField]
        [CustomAtbData(0.8f, 0.2f)]
        private KeyValI[] _changeAiCmd = null;

        /// <summary>
        /// 在Change之前的被封印的Skill
        /// </summary>
        [Header("------")]
        [SerializeField]
        private RefGameObject[] _skillLockedBefore = null;
        [SerializeField] 
        private RefGameObject[] _skillHideBefore = null;

        [SerializeField]
        private RefGameObject _loopFxPfb = null;

        private Game_Role _role;
        private Game_RoleAi_MonAdv _advAi;

        [Header("模式切换过程")]
        [SerializeField] 
        private bool _playChange;
        [SerializeField]
        private string _changeAni;
        [SerializeField] 
        private string _targetCamState;
        [SerializeField] 
        private string _targetLightState;
        [SerializeField] 
        private string _targetFogState;
        [SerializeField]
        private Game_RoleSkillEvt_CamShakeCfg _enterShake;

        private Game_Role _player;

        /// <summary>
        /// Static, so handlers are shared by all instances and stay subscribed until removed.
        /// </summary>
        public static Action beforePlayChangeStateEvent;
        public static Action afterPlayChangeStateEvent;
        private IEnumerator _coPlayChangeState;

        private void Start()
        {
            _role = GetComponent<Game_Role>();
            _advAi = GetComponent<Game_RoleAi_MonAdv>();
        }

        private void Update()
        {
            if (!_role.rIsAlive) {
                return;
            }

            Game_Role_Property[] roleProps = _role.getFData();
            float hpRt = roleProps.getProp(eRolePropType.rtHp, _role);
            float hpMax = roleProps.getProp(eRolePropType.hp, _role);

            // Example: 400 of 1000 HP gives 0.4, which passes a threshold of 0.5.
            if (hpRt / hpMax < _changeOnHpRateBelow)
            {
                if (_loopFxPfb.loaded) {
                    Game_ExFunc.instFx(_loopFxPfb.loaded, Vector3.zero, 1.0f, this.transform);
                }
                
                changeRole();
                if (_playChange) {
                    if (_coPlayChangeState != null) {
                        Glb.endCo(_coPlayChangeState);
                    }
                    Glb.startCo(_coPlayChangeState = coPlayChangeState());
                }
                // Removing the component ends the check, so the change happens once.
                Destroy(this);
            }
        }

        private void changeRole()
        {
            _advAi.changeAiCmd(_changeAiCmd);
        }

        private IEnumerator coPlayChangeState() {
            beforePlayChangeStateEvent?.Invoke();
            _player = Game_Level.rwInst.rPlayer;
            float aniTime = 0.0f;
            // With no change clip, aniTime stays 0. Camera, light and fog then switch with no
            // blend time, and the freeze and restore steps are skipped.
            if (_changeAni.isNotNull()) {
                Glb<Game_CamMgr>.Inst.rwLookTrans = _role.rTrans;
                Game_GlbRtData._gStopManaCost = true;
                Game_GlbRtData._gStopCalDamage = true;
                Glb<Ui_Battle>.Inst.wCanTouch = false;
                if (Glb<Ui_Battle>.hasInst) {
                    Glb<Ui_Battle>.Inst.gameObject.to(false);    
                }
                if (Glb<Ui_BossStatus>.hasInst) {
                    Glb<Ui_BossStatus>.Inst.gameObject.to(false);    
                }
                Ui_CgMode.showCgMask(true);
                _role.actionStop();
                _role.rwStealth = true;
                _role.rwIgnoreDamage = true;
                if (_role.rAi != null) {
                    _role.rAi.to(false);
                }
                setPlayerTeamState(false);
                // aniTime is the clip's full length and serves as both the wait and the blend time
                // below.
                aniTime = playAnimation(_role, _changeAni, null, () => 
                {
                   Glb<Game_CamMgr>.Inst.hitShake(_enterShake._time, _enterShake._power, _enterShake._shakeRate, null, true);
                });
            }
            if (_targetCamState.isNotNull()) {
                Glb<Game_CamMgr>.Inst.changeCamState(_targetCamState, aniTime);
            }
            if (_targetLightState.isNotNull()) {
                Glb<Game_LightMgr>.Inst.changeLightState(_targetLightState, true, aniTime);
            }
            if (_targetFogState.isNotNull()) {
                Glb<Game_LightMgr>.Inst.changeFog(_targetFogState, aniTime);
            }
            yield return new WaitForSeconds(aniTime);
            // Undone only when the clip was played, matching the freeze above.
            if (_changeAni.isNotNull()) {
                Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_BossStatus>.Inst.gameObject.to(true);
                Ui_CgMode.showCgMask(false);
                Game_GlbRtData._gStopManaCost = false;
                Game_GlbRtData._gStopCalDamage = false;
                Glb<Ui_Battle>.Inst.wCanTouch = true;
                _role.rwStealth = false;
                _role.rwIgnoreDamage = false;
                if (_role.rAi != null) {
                    _role.rAi.to(true);
                }
                
                setPlayerTeamState(true);
            }
            afterPlayChangeStateEvent?.Invoke();
        }
        
        /// <summary>
        /// Plays the clip once on the role and subscribes to its Spine events. An event whose name
        /// before the first '#' equals key invokes evt. Returns the clip length in seconds.
        /// </summary>
        private float playAnimation(Game_Role role, string clipName, string key = "", Action evt = null)
        {
            TrackEntry track = role.changeAni(clipName, false, true);
            track.Event += (trackEntry, e) => {
                string[] eventKeys = e.Data.Name.Split('#');
                if (key.isNotNull() && eventKeys[0] == key) {
                    evt();
                }
            };
            return track.Animation.Duration;
        }

        /// <summary>
        /// 切换玩家队伍状态
        /// </summary>
        /// <param name="open"></param>
        private void setPlayerTeamState(bool open) {
            // The player is switched first; summons owned by the player in team 0 are gathered,
            // then rechecked for life and ownership before each is switched.
            setRoleState(_player, open);
            List<Game_Role> summons = new List<Game_Role>();
            foreach (var item in GameRolesManager.rTeam_0) {
                if (item != null && item.rIsAlive && _player.mySummon(item, eRoleType.summon)) {
                    summons.Add(item);
                }
            }
            for (int i = summons.Count - 1; i >= 0; i--) {
                Game_Role item = summons[i];
                if (item != null && item.rIsAlive && _player.mySummon(item, eRoleType.summon)) {
                    setRoleState(item, open);
                }
            }
        }

        /// <summary>
        /// 设置角色的AI与动作状态
        /// </summary>
        private void setRoleState(Game_Role role, bool open) {
            // Closing stops the action, disables AI and clears the animation; opening only
            // re-enables AI.
            if (open) {
                if (role.rAi != null) {
                    role.rAi.to(true);
                }
            }
            else
            {
                role.actionStop();
                if (role.rAi != null)
                {
                    role.rAi.to(false);
                }
                role.changeAni("", true, true);
            }
        }
        
        /// <summary>
        /// Returns the serialized array itself, so callers share it.
        /// </summary>
        public RefGameObject[] GetSkillLocked()
        {
            return _skillLockedBefore;
        }

        public RefGameObject[] GetSkillHide()
        {
            return _skillHideBefore;
        }

    }
}
