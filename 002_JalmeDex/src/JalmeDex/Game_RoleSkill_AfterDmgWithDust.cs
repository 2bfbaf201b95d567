/*
 * Runs a toggled channel that, while active, hooks exGetTargetList onto the role's other skills
 * that match _glbAffectType, so their target searches return only spellDust roles. Each frame it
 * drains mana; every _checkInv seconds, scaled by animation speed, it makes an AOE hit at each
 * live entry in _dustDict, and between those ticks it counts entry lifetimes down. The run ends
 * when the role dies, mana runs short, or the key toggles it. stopAction then removes the cell and
 * every hook.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_AfterDmgWithDust : Game_RoleSkill
    {
        [SerializeField] float _duration = 3;
        [SerializeField] float _checkInv = 1;
        [SerializeField] CommonCode.RefGameObject _aoeFxPfb;
        [SerializeField] CommonCode.RefGameObject _hifFxPfb;
        [SerializeField] [FMODUnity.EventRef] string _sndHit;

        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }

            // Mana is only required to start a run, so a running skill stays usable and can be
            // toggled off.
            if (_coProcess == null && !isManaOk()) return false;
            if (!isCdOK()) return false;
            return true;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        System.Collections.IEnumerator _coProcess;

        public override bool isActived()
        {
            return _coProcess != null;
        }

        /// <summary>
        /// Maps each tracked role to its remaining time; entries are removed when the time reaches
        /// zero or the role object is destroyed.
        /// </summary>
        private Dictionary<Game_Role, float> _dustDict = new Dictionary<Game_Role, float>();

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this)) return false;
            }
            else
            {
                if (!isKeyDown) return false;
                if (_coProcess != null)
                {
                    stopAction();
                }
                else
                {
                    fireEvts("ready", _role, null, this);
                    StartCoroutine(_coProcess = coProcess());
                }
            }

            return true;
        }

        /// <summary>
        /// Skills that have had exGetTargetList added; stopAction removes it from each and clears
        /// the list.
        /// </summary>
        List<Game_RoleSkill> _changeSkillList = new List<Game_RoleSkill>();

        System.Collections.IEnumerator coProcess()
        {
            fireEvts("run", _role, null, this);
            // addCell here pairs with removeCell in stopAction.
            _role.addCell(this);
            float timeStamp = -1;
            while (true)
            {
                yield return null;
                // The scan runs every frame, so skills gained during the run get hooked too. The
                // list prevents adding the handler twice.
                foreach (var skill in _role.rRtSkills)
                {
                    if (skill == null || skill == this) continue;
                    // Skills whose rRuneTypeAllowed fails the Ex.containWords check against
                    // _glbAffectType, using a space separator, are left alone.
                    if (!Ex.containWords(skill.rRuneTypeAllowed, _glbAffectType, ' ')) continue;
                    if (_changeSkillList.Contains(skill)) continue;
                    _changeSkillList.Add(skill);
                    skill._exGetTargetList += exGetTargetList;
                }
                
                if (!_role.rIsAlive || (!isManaOk(Glb.rGameDTime)))
                {
                    break;
                }
                costMana(Glb.rGameDTime);
                // Lifetimes count down only on frames between hits; a hit frame reloads the timer
                // instead.
                if (timeStamp > 0) 
                {
                    // ToArray copies the pairs, so entries can be changed or removed while
                    // iterating.
                    foreach (var dust  in _dustDict.ToArray())
                    {
                        if (dust.Key)
                        {
                            _dustDict[dust.Key] -= Glb.rGameDTime;
                            if (_dustDict[dust.Key] <= 0)
                            {
                                _dustDict.Remove(dust.Key);
                            }
                        }
                        else
                        {
                            _dustDict.Remove(dust.Key);
                        }
                    }
                    timeStamp -= Glb.rGameDTime;
                }
                else
                {
                    calculateSkillSpd();
                    // For example, _checkInv 1 with an animation scale of 2 makes hits every 0.5
                    // s.
                    timeStamp = _checkInv / getAniScale();
                    foreach (var dust  in _dustDict.ToArray())
                    {
                        if (dust.Key)
                        {
                            makeHit(dust.Key.rTrans.position);
                        }
                    }
                }
            }

            stopAction();
        }

        void makeHit(Vector3 checkPos)
        {
            // The role's animation component may replace the hit sound before it plays.
            string sndName = _role.rAniComp.GetAudioReplace(_sndHit);
            Ex.fmod_play("", sndName);
            float aoeRadius = Ex.getProp(rRunData, eRoleSkillPropType.radius);

            if (_aoeFxPfb.loaded)
            {
                Game_ExFunc.instFxAOE(getRepFx(_aoeFxPfb).loaded, aoeRadius, checkPos, null);
            }
            
            // Each role hit takes damage scaled by getOverlapDamage for the total hit count, with
            // a hit direction from the dust position toward it.
            checkArea(_role, aoeRadius, checkPos, null, (hitOne, hitList) =>
            {
                float overlapDamege = getOverlapDamage(hitList.Length);
                Vector3 _hitDir = hitOne.rTrans.position - checkPos;
                onHit(_role, hitOne, this, overlapDamege, _hitDir, _hifFxPfb);
            });
        }


        /// <summary>
        /// Can be called whether or not a run is active; null skills are skipped when the hooks are
        /// removed.
        /// </summary>
        public override void stopAction(bool isCancel = false)
        {
            fireEvts("end", _role, null, this);
            if (_coProcess != null)
            {
                StopCoroutine(_coProcess);
            }

            _coProcess = null;
            _role.removeCell(this);
            foreach (Game_RoleSkill skill in _changeSkillList)
            {
                if (skill == null) continue;
                skill._exGetTargetList -= exGetTargetList;
            }

            _changeSkillList.Clear();
        }

        /// <summary>
        /// With more than three arguments they are read as position, radius, forward and angle for
        /// a forward cone search. Otherwise they are read as angle and position for CheckAreaDirY
        /// with 4. A null search result passes through; any other result is filtered down to
        /// spellDust roles.
        /// </summary>
        Game_Role[] exGetTargetList(params object[] rawData)
        {
            eLayer layerE = Game_ExFunc.getSelfLayerE(_role);

            Game_Role[] cachedTargetList = null;
            if (rawData.Length > 3)
            {
                Vector3 pos = Ex.getVal(rawData, 0, _role.rAtkPos);
                float radius = Ex.getVal(rawData, 1, 0f);
                Vector3 forward = Ex.getVal(rawData, 2, _role.rwDir);
                float angle = Ex.getVal(rawData, 3, 0f);
                cachedTargetList = Game_ExFunc.CheckAreaForward(pos, radius, forward, angle,
                    layerE, true, false);
            }
            else
            {
                float angle = Ex.getVal(rawData, 0, 0f);
                Vector3 pos = Ex.getVal(rawData, 1, _role.rAtkPos);
                cachedTargetList = Game_ExFunc.CheckAreaDirY(pos, angle, 4, layerE, true);
            }

            if (cachedTargetList == null) return null;

            List<Game_Role> _cachedTargetList = new List<Game_Role>();
            foreach (Game_Role role in cachedTargetList)
            {
                if (role.rMisc._roleType == eRoleType.spellDust)
                {
                    _cachedTargetList.Add(role);
                }
            }

            return _cachedTargetList.ToArray();
        }
    }
}
