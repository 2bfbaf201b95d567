/*
 * Floor plate that runs an endless cycle. It shows a ready effect and waits for a team_0 role to
 * stand inside its radius. It fires once the role has stayed for _downTime. Update recomputes the
 * _keepDown flag every frame, and coRun reads that flag to advance. Firing invokes _active, then
 * for _duration seconds adds the configured buffs to living team_0 roles in range and removes them
 * from roles outside. A cooldown effect then shows for _cd seconds. byAtk listens to the player's
 * _byAtk event. When the event reports the _canBreakSkill skill while the player is in range and
 * holds every buff, byAtk stops the cycle.
 */
using UnityEngine;
using System.Collections;
using CommonCode;
using System;

namespace JalmeDex
{
    public class Game_ContentObj_Floor : MonoBehaviour
    {
        [SerializeField] string _gameName;
        [SerializeField, Multiline] string _desc;
        [SerializeField] float _downTime = 1;
        [SerializeField] float _cd = 3;
        [SerializeField] float _duration = 5;
        [SerializeField] float _checkInv = 1;
        [SerializeField] float _affectRadius = 2;
        [SerializeField] bool _onlyCheckPlayer = false;
        [SerializeField] RefGameObject[] _addBuffs;
        [SerializeField] RefGameObject _canTrgFxPfb;
        [SerializeField] RefGameObject _cantTrgFxPfb;
        [SerializeField] RefGameObject _trigFxPfb;
        [SerializeField] RefGameObject _canBreakSkill;
        [SerializeField] Vector2 _endTimeCtrl;
        [SerializeField] AnimationCurve _endTimeCurve;

        [Header("---audio---")]
        [FMODUnity.EventRef]
        public string _sndTrig;
        [FMODUnity.EventRef]
        public string _sndActive;
        [FMODUnity.EventRef]
        public string _sndEnd;
        public Action _active;

        /// <summary>
        /// Written by Update every frame and read by coRun; it is true only while a qualifying role
        /// is within range.
        /// </summary>
        bool _keepDown = false;
        private Game_Fx _canTrigFx;
        private Game_Fx _cantTrigFx;
        private Game_Fx _trigFx;
        /// <summary>
        /// The player whose _byAtk event is subscribed in Start; OnDisable clears it after
        /// unsubscribing.
        /// </summary>
        private Game_Role _player; 

        void Awake()
        {
            Glb.gcReg(gameObject);
        }
        private void OnDestroy()
        {
            Glb.gcRemove(gameObject);

            // The effect instances belong to this plate's cycle and are destroyed here along with
            // it.
            if(_trigFx)
                _trigFx.gameObject.safeDestory();

            if (_canTrigFx)
                _canTrigFx.gameObject.safeDestory();

            if (_cantTrigFx)
                _cantTrigFx.gameObject.safeDestory();
        }

        private void Start()
        {
            if (Game_Level.rwInst && Game_Level.rwInst.rPlayer)
            {
                _player = Game_Level.rwInst.rPlayer;
                // OnDisable removes the handler again; without that, the player's event would
                // still call byAtk on a disabled plate.
                _player.rEvtManager._byAtk += byAtk;
            }
            StartCoroutine(coRun());
        }

        void OnDisable()
        {
            if (_player != null)
            {
                _player.rEvtManager._byAtk -= byAtk;
                _player = null;
            }

            StopAllCoroutines();
        }

        IEnumerator coRun()
        {
            while (true)
            {
                //配置‘可触发’
                if (_canTrigFx == null)
                {
                    // Each effect is created once from its prefab and afterwards only toggled with
                    // to(), so every cycle reuses the same instances.
                    if (_canTrgFxPfb.loaded)
                        _canTrigFx = _canTrgFxPfb.loaded.instFx(transform.position).GetComponent<Game_Fx>();
                }
                else _canTrigFx.gameObject.to(true);
                //等待触发
                while (!_keepDown)
                    yield return null;
                //开始引爆
                Ex.fmod_play("", _sndTrig);
                if (_trigFx == null)
                {
                    if (_trigFxPfb.loaded)
                        _trigFx = _trigFxPfb.loaded.instFxAOE(_affectRadius, transform.position);
                }
                else _trigFx.gameObject.to(true);
                float timeLeft = 0;
                bool released = false;
                // The role must stay for _downTime of game time. Stepping off sooner hides the
                // trigger effect and restarts the outer loop from the ready state.
                while (timeLeft < _downTime)
                {
                    timeLeft += Glb.rGameDTime;
                    if (_keepDown)
                        yield return null;
                    else
                    {
                        if (_trigFx != null)
                            _trigFx.gameObject.to(false);
                        released = true;
                        break;
                    }
                };
                if (released)
                    continue;
                //‘可触发’结束，引爆关键节点
                Ex.fmod_play("", _sndActive);
                _active?.Invoke();

                if (_canTrigFx != null)
                    _canTrigFx.gameObject.to(false);
                //效果配置
                timeLeft = 0;
                while (timeLeft < _duration)
                {
                    // The buff pass covers all living team_0 roles, not only the one that stood on
                    // the plate. Distance is measured from the role's position fitted to the
                    // terrain.
                    var colls = GameRolesManager.rTeam_0;
                    foreach (var role in colls)
                    {
                        if (role != null && role.rIsAlive)
                            foreach (var pfb in _addBuffs)
                            {
                                // Distance is checked again on every pass, so a role that walks
                                // off loses the buff by its resource name and a role that walks on
                                // gains it.
                                if (Vector3.Distance(role.rTrans.position.fitOnTerrain(), transform.position) <= _affectRadius)
                                    role.addBuff(pfb.loaded, role);
                                else role.delBuff(pfb.rResName);
                            }
                    }
                    timeLeft += _checkInv;
                    // Duration is counted in steps of _checkInv; with the defaults of 5 and 1, the
                    // buff pass runs five times.
                    yield return new WaitForSeconds(_checkInv);
                }
                if (_trigFx != null)
                    _trigFx.gameObject.to(false);

                Ex.fmod_play("", _sndEnd);
                //引爆结束，配置‘不可触发’时长
                if (_cantTrigFx == null)
                {
                    if (_cantTrgFxPfb.loaded)
                        _cantTrigFx = _cantTrgFxPfb.loaded.instFx(transform.position).GetComponent<Game_Fx>();
                }
                else _cantTrigFx.gameObject.to(true);

                yield return new WaitForSeconds(_cd);

                if (_cantTrigFx != null)
                    _cantTrigFx.gameObject.to(false);
            }
        }

        private void Update()
        {
            // The flag is reset every frame and set when any living team_0 role is in range; with
            // _onlyCheckPlayer, only the current player counts.
            _keepDown = false;
            var units = Game_ExFunc.CheckAreaDirY(this.transform.position, _affectRadius, 4, eLayer.team_0, true);
            foreach (var item in units)
            {
                if (item != null && item.rIsAlive)
                {
                    if (!_onlyCheckPlayer || item == Game_Level.rwInst.rPlayer)
                        _keepDown = true;
                }
            }
        }

        public void byAtk(Game_Role caster, Game_RoleSkill skill)
        {
            // The skill's name is compared against the resource name of _canBreakSkill.
            if (skill.name.Equals(_canBreakSkill.rResName))
            {
                if (_player == null || !_player.rIsAlive)
                    return;
                if (Vector3.Distance(transform.position, _player.rTrans.position.fitOnTerrain()) > _affectRadius)
                    return;
                // Returns unless the player holds every configured buff.
                foreach (var pfb in _addBuffs)
                {
                    if (!_player.hasBuff(pfb.rResName))
                        return;
                }
                // Stopping coRun ends the cycle for good; the effects are told to end, and
                // timeCtrl is called with both values of _endTimeCtrl and with _endTimeCurve.
                StopAllCoroutines();

                if(_trigFx)
                    _trigFx.selfEnd();
                if(_canTrigFx)
                    _canTrigFx.selfEnd();
                if(_cantTrigFx)
                    _cantTrigFx.selfEnd();
                Game_ExFunc.timeCtrl(_endTimeCtrl.x, _endTimeCtrl.y, _endTimeCurve);
            }
        }
    }
}
