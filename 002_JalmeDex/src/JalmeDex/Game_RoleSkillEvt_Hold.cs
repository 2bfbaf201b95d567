/*
 * While a hold is active, scans the caster's surroundings every half second. Enemies that were
 * inside the area at the previous scan but are no longer counted now receive a buff that lasts the
 * skill's hold time. The start key runs the scanning coroutine; the end key, or destroying this
 * component, stops it and strips the buff from the units of the last scan. The two target sets
 * carry state from one scan to the next.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.Serialization;


namespace JalmeDex
{
    public class Game_RoleSkillEvt_Hold : Game_RoleSkillEvt
    {
        [SerializeField] string _keyOnStart;
        [SerializeField] string _keyOnEnd;
        [SerializeField] RefGameObject _buff;

        IEnumerator _coHold;
        float _checkInv = 0.5f;
        float _holdTime;
        HashSet<Game_Role> _lastScanTargetSet = new HashSet<Game_Role>();
        HashSet<Game_Role> _currentTargetSet = new HashSet<Game_Role>();

        void Awake()
        {
            // Appends the start and end keys to _onKey, separated by spaces.
            _onKey += " " + _keyOnStart + " " + _keyOnEnd;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            _holdTime = Ex.getProp(skill.rRunData, eRoleSkillPropType.hold);
            // A hold time below 0.01 ignores both the start key and the end key.
            if (_holdTime < 0.01f) return;
            if (key == _keyOnStart)
            {
                StartCoroutine(_coHold = coHold(role, skill));
            }
            else if (key == _keyOnEnd)
            {
                end();
            }
        }

        void end()
        {
            if (_coHold != null)
            {
                StopCoroutine(_coHold);
                _coHold = null;
            }

            foreach (var oneTarget in _lastScanTargetSet)
            {
                if (oneTarget == null || !oneTarget.rIsAlive) continue;
                // Only units from the last scan lose the buff.
                if (oneTarget.hasBuff(_buff.loaded.name))
                {
                    oneTarget.delBuff(_buff.loaded.name);
                }
            }
            _lastScanTargetSet.Clear();
        }

        void OnDestroy()
        {
            end();
        }

        IEnumerator coHold(Game_Role caster, Game_RoleSkill skill)
        {
            // Waits one frame; because timeStamp starts at -1, the first scan runs on the next
            // frame and then every _checkInv seconds of game time. The loop ends when the caster's
            // transform is gone.
            yield return null;
            float timeStamp = -1;
            var trans = caster.rTrans;
            var checkLayer = caster.getOppositeLayerE();
            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);
            while (trans != null)
            {
                if (timeStamp < 0)
                {
                    timeStamp = _checkInv;
                    var hitList = skill.getTargetListByArea(checkLayer, radius, trans.position);
                    checkTarget(hitList, caster, skill);
                }

                timeStamp -= Glb.rGameDTime;
                yield return null;
            }
        }

        void checkTarget(Game_Role[] hitList, Game_Role caster, Game_RoleSkill skill)
        {
            _currentTargetSet.Clear();
            foreach (var oneTarget in hitList)
            {
                if (oneTarget == null || !oneTarget.rIsAlive) continue;
                // Units already carrying the buff are not counted as present.
                if(oneTarget.hasBuff(_buff.loaded.name)) continue;
                _currentTargetSet.Add(oneTarget);
            }
            
            foreach (var oneTarget in _lastScanTargetSet)
            {
                // A unit present at the last scan and missing now gets the buff: a unit inside at
                // one scan and outside half a second later is buffed at that second scan.
                if (!_currentTargetSet.Contains(oneTarget))
                {
                   oneTarget.addBuff(_buff.loaded, caster, skill, 0, _holdTime);
                }
            }
            _lastScanTargetSet.Clear();
            foreach (var oneTarget in _currentTargetSet)
            {
                _lastScanTargetSet.Add(oneTarget);
            }
        }
    }
}
