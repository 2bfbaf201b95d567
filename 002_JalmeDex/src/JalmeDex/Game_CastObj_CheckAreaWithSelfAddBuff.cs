/*
 * Manages a capped set of zones that toggle role states. onInit removes and destroys the oldest
 * instance once _maxNum are registered in the shared static list, then places the zone and reads
 * its radius, power and buff time. Every check interval, it measures the caster and each
 * opposite-team role against the radius horizontally. It adds the configured buff to those whose
 * inside/outside result equals _checkInArea, and passes each result to SetRoleState. The static
 * _dicRoleList tracks which zones hold each role, so a role's state key is turned off only when
 * its last zone lets go. OnDestroy releases the caster and that team.
 */
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex
{
    public class Game_CastObj_CheckAreaWithSelfAddBuff : Game_CastObj_CheckArea
    {
        /// <summary>
        /// The cap on live instances, counted across all casters together.
        /// </summary>
        [SerializeField] int _maxNum = 1;
        /// <summary>
        /// Shared by every instance in creation order. The first node is the oldest and is the one
        /// removed when the cap is reached.
        /// </summary>
        static LinkedList<Game_CastObj_CheckAreaWithSelfAddBuff> _thisList = new LinkedList<Game_CastObj_CheckAreaWithSelfAddBuff>();
        //检查是否在区域内
        [SerializeField] bool _checkInArea = false;
        //指定范围
        [SerializeField] float _areaRadius = 0;
        //施法者buff
        [SerializeField, Tooltip("施法者")] RefGameObject _buffOnCaster;
        //目标buff
        [SerializeField, Tooltip("目标")] RefGameObject _buffOnTarget;
        [SerializeField] string _changeCasterStateKey = "";
        [SerializeField] string _changeTargetStateKey = "";
        [SerializeField] bool _forceEnd;

        float _radius;
        int _exPower;
        float _exTime;

        /// <summary>
        /// Maps each role to the zones that currently count it as inside. It is shared so
        /// overlapping zones don't clear each other's state.
        /// </summary>
        static Dictionary<Game_Role, List<Game_CastObj_CheckAreaWithSelfAddBuff>> _dicRoleList = new Dictionary<Game_Role, List<Game_CastObj_CheckAreaWithSelfAddBuff>>();

        public override void onInit()
        {
            if (_caster == null) { return; }
            //限制他的数量
            if (_thisList.First != null && _thisList.Count >= _maxNum)
            {
                // The oldest zone leaves the list before its object is destroyed. With _maxNum 1,
                // each new zone replaces the previous one.
                Game_CastObj_CheckAreaWithSelfAddBuff cast = _thisList.First.Value;
                _thisList.RemoveFirst();
                if (cast != null)
                {
                    cast.gameObject.safeDestory();
                }
            }

            _thisList.AddLast(this);

            if (_warpToTarget && _target != null)
            {
                _trans.position = _target.rTrans.position;
            }
            if (_fitTerrain)
            {
                var newPos = _trans.position;
                newPos.y = 0f;
                _trans.position = newPos;
            }
            // An _areaRadius above 0 overrides the skill radius.
            if (_areaRadius <= 0)
                _radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
            else
                _radius = _areaRadius;

            _exPower = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.power);
            _exTime = Ex.getProp(_skill.rRunData, eRoleSkillPropType.buff_time);

            if (_isAOEFx)
            {
                _trans.localScale = Vector3.one * _radius;
            }
        }

        public void Start()
        {
            if (_time > 0.001f)
            {
                _realTime = _time;
            }
            else if (_time < 0f)
            {
                _eternity = true;
            }
            else
            {
                _realTime = _randomTime.RandVal;
            }
        }

        public override void ResetCast()
        {
            // Zeroing both timers restarts the lifetime and forces a check on the next Update.
            base.ResetCast();
            _timeStamp = 0f;
            _checkTimeStamp = 0f;
        }

        void Update()
        {
            if (isEnd) { return; }

            if ((_bindCaster && (_caster == null || !_caster.rIsAlive)) || (_bindSkill && _skill == null))
            {
                var fx = gameObject.GetComponent<Game_Fx>();
                if (fx != null) { fx.end(); }
                else { gameObject.safeDestory(); }
                isEnd = true;
                return;
            }

            if ((_timeStamp < _realTime) || _eternity)
            {
                _timeStamp += Glb.rGameDTime;
                if (_checkTimeStamp > 0f)
                {
                    _checkTimeStamp -= Glb.rGameDTime;
                    return;
                }
                _checkTimeStamp = Ex.max(_checkInv, 0.1f);
                //检查buff
                CheckChangeState();
            }
            else
            {
                if (_trans != null)
                {
                    // With _forceEnd, teardown is left to selfEnd and onEnd is skipped.
                    if (_forceEnd)
                    {
                        selfEnd();
                        return;
                    }

                    //onhit包含播放fx  在move前先播放fx | 没有命中  也播放 结束fx
                    onEnd(this, _trans.position);
                    gameObject.safeDestory();
                }
            }
        }
        #region 改buff状态的
        /// <summary>
        /// 检测进入的范围内
        /// </summary>
        void CheckChangeState()
        {
            //检查施法者状态切换
            CheckCasterState();
            //检查目标状态切换
            CheckTargetState();
        }

        /// <summary>
        /// 检查施法者的状态是否切换
        /// </summary>
        void CheckCasterState()
        {
            if (_caster == null || !_caster.rIsAlive) return;
            Vector3 checkDir = _caster.rTrans.position - _trans.position;
            checkDir.y = 0f;

            // The test uses strict less-than, so a role exactly at the radius counts as outside.
            bool isIn = checkDir.sqrMagnitude < _radius * _radius;
            SetRoleState(_caster, isIn);
            //buff监测
            if (isIn == _checkInArea && _buffOnCaster.loaded != null)
            {
                _caster.addBuff(_buffOnCaster.loaded, _caster, _skill, _exPower, _exTime);
            }
        }

        /// <summary>
        /// 检查目标的状态是否切换
        /// </summary>
        void CheckTargetState()
        {
            // Skips the team scan when there is no target buff and Ex.isNull holds for the target
            // state key.
            if (_buffOnTarget.loaded == null && Ex.isNull(_changeTargetStateKey)) return;
            // Takes the team set on the caster's opposite layer. The loop runs over a copy, so it
            // stays valid even if addBuff or SetRoleState changes that set.
            HashSet<Game_Role> roles = Game_ExFunc.getOppositeLayerE(_caster) == eLayer.team_0 ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;
            foreach (var role in new List<Game_Role>(roles))
            {
                if (role == null || !role.rIsAlive) continue;
                Vector3 checkDir = role.rTrans.position - _trans.position;
                checkDir.y = 0f;
                bool isIn = checkDir.sqrMagnitude < _radius * _radius;
                //buff查找
                if (isIn == _checkInArea && _buffOnTarget.loaded != null)
                {
                    role.addBuff(_buffOnTarget.loaded, _caster, _skill, _exPower, _exTime);
                }

                SetRoleState(role, isIn);
            }
        }

        /// <summary>
        /// Entering adds this zone to the role's list and turns the state on if the zone was not
        /// already listed. Leaving removes the zone, and turns the state off only when no zone
        /// remains. Example with overlapping zones A and B: entering A turns the state on, entering
        /// B repeats the on call, leaving A makes no call, and leaving B turns the state off.
        /// </summary>
        public void SetRoleState(Game_Role role, bool isInArea)
        {
            // The caster uses _changeCasterStateKey; every other role uses _changeTargetStateKey.
            string stateKey = role == _caster ? _changeCasterStateKey : _changeTargetStateKey;
            if (_dicRoleList.ContainsKey(role))
            {
                if (!isInArea)
                {
                    _dicRoleList[role].Remove(this);
                    if (_dicRoleList[role].Count <= 0)
                    {
                        role.SetRoleState(stateKey, isInArea);
                    }
                }
                else
                {
                    if (!_dicRoleList[role].Contains(this))
                    {
                        _dicRoleList[role].Add(this);
                        role.SetRoleState(stateKey, isInArea);
                    }
                }
            }
            else if (isInArea)
            {
                _dicRoleList[role] = new List<Game_CastObj_CheckAreaWithSelfAddBuff>() { this };
                role.SetRoleState(stateKey, isInArea);
            }
        }

        /// <summary>
        /// Reports the caster and every role of the opposite team as outside, so this zone drops
        /// out of _dicRoleList and clears any state it was the last holder of.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            SetRoleState(_caster, false);
            if ((bool)_caster)
            {
                HashSet<Game_Role> roles = Game_ExFunc.getOppositeLayerE(_caster) == eLayer.team_0 ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;
                foreach (var role in new List<Game_Role>(roles))
                {
                    SetRoleState(role, false);
                }
            }
        }
        #endregion
    }

}
