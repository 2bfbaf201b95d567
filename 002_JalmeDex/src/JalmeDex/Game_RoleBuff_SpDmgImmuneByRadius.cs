/*
 * Keeps a circle around the buff's caster: each frame, living enemies whose distance exceeds the
 * circle's radius plus their own collision size go onto the caster's immune-role list, and enemies
 * inside are taken off it. The first onAffect call reads the radius from the casting skill's
 * radius plus the caster's collision size and spawns a looping effect scaled by that radius.
 * Enemies near the edge get an entry effect, kept per enemy and respawned if destroyed. OnDestroy
 * takes every recorded enemy off the immune list and ends the loop effect.
 */
using System.Collections.Generic;
using CommonCode;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SpDmgImmuneByRadius : Game_RoleBuff_Sp
    {
        [SerializeField]
        private RefGameObject _loopFxPfb;
        [SerializeField]
        private RefGameObject _goinFxPfb;
        private float _radius;
        
        Game_RoleBuff _baseBuff;
        Game_Role _role;
        Game_RoleSkill _casterSkill;
        Game_Fx _loopFx;
        Dictionary<Game_Role,Game_Fx> _targetGoinFxDict = new Dictionary<Game_Role, Game_Fx>();
        HashSet<Game_Role> _immuneRoles = new HashSet<Game_Role>();
        
        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            if (_baseBuff == null)
            {
                _baseBuff = baseBuff;
                _role = _baseBuff.rCaster;
                _casterSkill = _baseBuff.rCastSkill;
                // Worked: a skill radius of 5 and a caster collision size of 1 give a _radius of
                // 6, and the loop effect's scale is multiplied by 6.
                _radius = Ex.getProp(_casterSkill.rRunData, eRoleSkillPropType.radius);
                _radius += _role.rMisc._colSize;
                _loopFx = addFx(_loopFxPfb, _role.rTrans.position).GetComponent<Game_Fx>();
                _loopFx.transform.localScale *= _radius;

            }
        }

        public Game_Fx addFx(RefGameObject fxPfb, Vector3 pos)
        {
            var fx = GameObject.Instantiate(fxPfb.loaded, pos, Quaternion.identity);
            // Instantiate is called without a parent, so setting localPosition here gives the same
            // world position.
            fx.transform.localPosition = pos;
            return fx.GetComponent<Game_Fx>();
        }

        void affect()
        {
            foreach (var item in Game_ExFunc.getOppositeTeam(_role))
            {
                if (item == null || !item.rIsAlive)
                {
                    // Dead or null enemies are skipped and the pass goes on with the rest.
                    continue;
                }
                // Worked: with _radius 6 and enemy collision size 0.5, an enemy at distance 7 is
                // outside (over 6.5) and added; one at 6.2 is removed from immunity and, being
                // over 5.5, falls in the edge band.
                if (Vector3.Distance(item.rTrans.position,_role.rTrans.position) > _radius + item.rMisc._colSize)
                {
                    _role.addImmuneRole(item);
                    _immuneRoles.Add(item);
                }
                else
                {
                    _role.removeImmuneRole(item);
                    if (Vector3.Distance(item.rTrans.position,_role.rTrans.position) > _radius - item.rMisc._colSize)
                    {
                        Vector3 cross = item.rCenterPos - _role.rTrans.position;
                        // The entry effect sits along the line from the caster to the enemy's
                        // center, at 90% of radius plus enemy collision size, e.g. 0.9 × 6.5 =
                        // 5.85 units out.
                        Vector3 pos = cross.normalized * (_radius + item.rMisc._colSize ) * 0.9f + _role.rTrans.position;
                        // Only one entry effect exists per enemy, and its position is not updated
                        // after creation; a destroyed Unity object compares equal to null, so the
                        // check below replaces it.
                        if (!_targetGoinFxDict.ContainsKey(item))
                        {
                            _targetGoinFxDict.Add(item,addFx(_goinFxPfb,pos));
                        }
                        if (_targetGoinFxDict.TryGetValue(item,out var go))
                        {
                            if (go == null)
                            {
                                _targetGoinFxDict.Remove(item);
                                _targetGoinFxDict.Add(item,addFx(_goinFxPfb,pos));
                            }
                        }
                    }
                }
            }

        }
        void Update()
        {
            affect();
            if (_loopFx)
            {
                _loopFx.transform.position = _role.rTrans.position;
            }

            if (_role != null && !_role.rIsAlive)
            {
                if (_loopFx)
                {
                    _loopFx.selfEnd();
                }
            }
        }

        private void OnDestroy()
        {
            foreach (var VARIABLE in _targetGoinFxDict)
            {
                // Enemies that got an entry effect have immunity removed here.
                _role.removeImmuneRole(VARIABLE.Key);
            }
            _targetGoinFxDict.Clear();
            // This set also holds enemies that never got an entry effect, so both collections are
            // walked.
            foreach (var immuneRole in _immuneRoles)
            {
                _role.removeImmuneRole(immuneRole);
            }
            _immuneRoles.Clear();

            if (_loopFx)
            {
                _loopFx.selfEnd();
            }
        }
    }
}
