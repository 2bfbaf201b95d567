/*
 * Runs a timed merge summon for a skill. A kill of another role either creates a single summon or
 * feeds the living one, adding to its buff power and its remaining time. The fly-end key turns
 * that power into the summon's buff stack level, and the end key deletes the summon. Each frame,
 * Update counts the remaining time down, drives a world-space progress bar over the summon and
 * keeps a buff effect on it. When the time reaches zero, the summon is killed and the counters are
 * reset.
 */
using CommonCode;
using DG.Tweening;
using FMODUnity;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Summon_Merge : Game_RoleSkillEvt_Summon
    {
        [SerializeField] private string _keyByKill;
        [SerializeField] private string _keyFireFlyFx;
        [SerializeField] private string _keyFlyEnd;
        [SerializeField] private string _keyEnd = "end";

        [SerializeField] private RefGameObject _buff;
        [SerializeField] private RefGameObject _pfbUI;
        [SerializeField] private float _summonExistTime = 10;
        [SerializeField] private float _summonAddTime = .5f;
        [SerializeField] private int _buffPowerMax = 50;
        [SerializeField] private RefGameObject _fxBuff;
        [SerializeField, EventRef] protected string _sndFx;

        protected Game_Role _onlySummon;
        protected int _buffPower = 0;
        protected float _summonTime;
        protected Ui_3dWorld_ProgressBar _ui;
        protected CustomUiState _stateFxBuff = null;

        void Awake()
        {
            // Appends the kill, fly-end and end keys to _onKey, each preceded by a space,
            // alongside whatever keys the base class already holds.
            _onKey = _onKey + " " + _keyByKill;
            _onKey = _onKey + " " + _keyFlyEnd;
            _onKey = _onKey + " " + _keyEnd;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // A kill of the summon itself only resets the counters. Any other kill spawns a summon
            // if none is alive or reviving, and feeds the existing one otherwise.
            if (key == _keyByKill)
            {
                if (_onlySummon != null && target == _onlySummon)
                {
                    SummonDie();
                    return;
                }

                if ((_onlySummon == null) || !_onlySummon.rIsAliveOrRevive)
                {
                    // Passes the _role field as the summoner, not the role argument.
                    Summon(key, _role, target, skill);
                }
                else
                {
                    SummonRefreshBuffPower(target);
                }
            }
            else if (key == _keyFlyEnd)
            {
                SummonRefreshBuff();
            }
            else if (key == _keyEnd)
            {
                End();
            }
        }
        protected void Summon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            // Stops any earlier summon coroutine so that two placements never run at once.
            StopAllCoroutines();
            StartCoroutine(coSummon(key, role, target, skill));
        }

        IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            // The counters are reset before the placement checks, so an aborted placement still
            // leaves power and time at zero.
            this._buffPower = 0;
            this._summonTime = 0f;
            Game_Role summoner = role;
            if (summoner == null || !summoner.rIsAlive)
            {
                yield break;
            }

            Vector3 targetPos = target != null ? target.rTrans.position : role.rTrans.position;
            // A _pick of 0 anchors on the caster; any other value anchors on the target, or on the
            // caster when there is no target.
            Vector3 rolePos = _pick == 0 ? role.rTrans.position : targetPos;
            Vector3 dir = summoner.rwDir;
            float summonDisToCaster = _summonDisToCaster;
            reListSummons();
            Vector3 position = rolePos + dir * summonDisToCaster;
            if (!_summonIsFly)
            {
                position = Game_ExFunc.findLineBlockedPos(rolePos, position);
                position = Game_ExFunc.fitOnTerrain(position);
                if (Ex.isBlocked(Game_TileMap.getStandGrid(position)))
                {
                    position = Game_ExFunc.findMovePos(rolePos, position);
                    position = Game_ExFunc.fitOnTerrain(position);
                    // If both the line-clamped spot and the fallback move position stand on
                    // blocked grids, no summon is made.
                    if (Ex.isBlocked(Game_TileMap.getStandGrid(position)))
                    {
                        yield break;
                    }
                }
            }

            this._onlySummon = createNewSummon(position, summoner, this._skill);
            //Merge训练 分身存在时间（不算减伤词条）
            this._summonTime = this._summonExistTime;
            // The progress bar is instantiated once and reused by later summons; it is only shown
            // or hidden afterwards.
            if (this._ui == null)
            {
                this._ui = GameObject.Instantiate(_pfbUI.loaded).GetComponent<Ui_3dWorld_ProgressBar>();
            }

            this._ui.rwImageFill = 1.0f;
            this._ui.rwBaseTrans = this._onlySummon.rTrans;
            this._ui.gameObject.SetActive(true);
        }
        protected void SummonRefreshBuffPower(Game_Role target)
        {
            // Each absorbed kill adds one power and _summonAddTime seconds. With the defaults, a
            // summon at 6 s rises to 6.5 s before the min call against _summonExistTime.
            this._buffPower++;
            //Merge训练 分身吸收灵魂后增加存在时间
            this._summonTime += this._summonAddTime;
            this._summonTime = _summonTime.min(this._summonExistTime);
            // The first absorption creates the buff effect once, shows it in its "common" state
            // and plays the sound.
            if (1 == this._buffPower)
            {
                if (this._stateFxBuff == null)
                {
                    this._stateFxBuff = GameObject.Instantiate(this._fxBuff.loaded).GetComponent<CustomUiState>();
                }

                if (this._stateFxBuff != null)
                {
                    this._stateFxBuff.gameObject.SetActive(true);
                    this._stateFxBuff.Change("common");
                    Ex.fmod_play("", _sndFx);
                }
            }

            if (this._buffPower >= _buffPowerMax && this._stateFxBuff != null)
            {
                // The rCurId check makes the switch to "max" and its sound happen only once, even
                // though power keeps rising past _buffPowerMax.
                if (this._stateFxBuff.rCurId != "max")
                {
                    this._stateFxBuff.Change("max");
                    Ex.fmod_play("", _sndFx);
                }
            }

            // Fires the fly-effect events from the killed target to the summon.
            this._skill.fireEvts(_keyFireFlyFx, target, this._onlySummon, this._skill);
        }

        protected void SummonRefreshBuff()
        {
            if (this._onlySummon == null)
            {
                return;
            }

            Game_RoleBuff findBuff = this._onlySummon.hasBuff(this._buff.rResName);
            if (findBuff == null)
            {
                // The buff is added with _summonExistTime as its duration; when it is already
                // present, refreshTime is used instead.
                findBuff = this._onlySummon.addBuff(this._buff.loaded, this._role, this._skill, 0, this._summonExistTime);
            }
            else
            {
                findBuff.refreshTime();
            }

            // The stack level always equals the number of kills absorbed since the summon
            // appeared.
            findBuff.wOverlapLv = this._buffPower;
        }

        protected void SummonDie()
        {
            // Only the counters are reset here; Update hides the bar and the effect once the
            // summon is no longer alive.
            this._buffPower = 0;
            this._summonTime = 0f;
        }
        void Update()
        {
            RefreshTime();
            if (this._onlySummon == null || !this._onlySummon.rIsAlive)
            {
                if (this._ui != null && this._ui.gameObject.activeSelf)
                {
                    this._ui.gameObject.SetActive(false);
                }
            }

            if (this._stateFxBuff != null && this._stateFxBuff.gameObject.activeSelf)
            {
                if (this._onlySummon == null || !this._onlySummon.rIsAlive)
                {
                    this._stateFxBuff.gameObject.SetActive(false);
                }
                else
                {
                    // The effect is moved to the summon's position every frame while the summon
                    // lives.
                    this._stateFxBuff.transform.position = this._onlySummon.transform.position;
                }
            }
        }

        protected void RefreshTime()
        {
            
            // The countdown stays frozen while damage calculation is globally stopped or the
            // player is dead.
            if (Game_GlbRtData._gStopCalDamage)
            {
                return;
            }
            if (!Game_Level.isPlayerAlive())
            {
                return;
            }
            if (_summonTime <= 0f)
            {
                if ((this._onlySummon != null) && this._onlySummon.rIsAliveOrRevive)
                {
                    // On expiry, the summon is killed and reported as killed by itself, then the
                    // counters are reset so that this branch runs only once.
                    this._onlySummon.kill(Vector3.up, eKillType.normal);
                    Game_Event.onRoleKilled(this._onlySummon, this._onlySummon, 0f, eDamageType.anyType);
                    SummonDie();
                }
            }
            else
            {
                _summonTime -= Glb.rGameDTime;
                // The fill is the fraction of time left; 5 s remaining of 10 gives 0.5.
                _ui.rwImageFill = _summonTime / _summonExistTime;
            }
        }

        public void End()
        {
            if (this._onlySummon != null)
            {
                // Deletes the summon without resetting the counters; RefreshTime or the next
                // summon clears them.
                this._onlySummon.del();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (this._ui != null)
            {
                // Destroys the bar, the summon and the effect along with this component, because
                // they are separate objects.
                Ex_GameObject.safeDestory(this._ui.gameObject);
            }

            if (this._onlySummon != null)
            {
                this._onlySummon.del();
            }

            if (this._stateFxBuff != null)
            {
                Ex_GameObject.safeDestory(this._stateFxBuff.gameObject);
            }
        }
    }
}
