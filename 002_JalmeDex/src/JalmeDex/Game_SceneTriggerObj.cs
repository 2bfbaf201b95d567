/*
 * Defines the contract for area triggers and a base MonoBehaviour that holds the radius, the
 * callbacks and the roles currently inside. Each Trigger call scans the area and filters roles
 * through defCheckCondition. It fires enter for newly found roles, trigger for every found role
 * and leave for roles no longer found, then replaces the tracked set. Subclasses start the trigger
 * in Init and decide when Trigger runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using System.Linq;

namespace JalmeDex {
    public interface IGame_SceneTrigger {
        void Init(Action<Game_Role, Game_SceneTriggerBase> onTrigger, Action<Game_Role, Game_SceneTriggerBase> onEnter, Action<Game_Role, Game_SceneTriggerBase> onLeave);

        void Init(float radius, Action<Game_Role, Game_SceneTriggerBase> onTrigger, Action<Game_Role, Game_SceneTriggerBase> onEnter, Action<Game_Role, Game_SceneTriggerBase> onLeave);
    }

    public abstract class Game_SceneTriggerBase : MonoBehaviour, IGame_SceneTrigger {
        public float invTime;
        public bool checkPlayerTeam;
        public bool checkIgnore;
        public List<eRoleType> banRoleTypes;

        protected float _radius;
        protected List<Game_Role> _enterRoles;
        protected Action<Game_Role, Game_SceneTriggerBase> _onEnter;
        protected Action<Game_Role, Game_SceneTriggerBase> _onLeave;
        protected Action<Game_Role, Game_SceneTriggerBase> _onTrigger;

        /// <summary>
        /// Defaults: only team_1 is scanned, roles ignoring damage still count, and traps, portals
        /// and spell dust are never counted.
        /// </summary>
        protected Game_SceneTriggerBase() {
            checkPlayerTeam = true;
            checkIgnore = true;
            var banTypes = new List<eRoleType>();
            banTypes.Add(eRoleType.trap);
            banTypes.Add(eRoleType.portal);
            banTypes.Add(eRoleType.spellDust);
            banRoleTypes = banTypes;

            _enterRoles = new List<Game_Role>();
        }

        public abstract void Init(Action<Game_Role, Game_SceneTriggerBase> onTrigger, Action<Game_Role, Game_SceneTriggerBase> onEnter, Action<Game_Role, Game_SceneTriggerBase> onLeave);

        public abstract void Init(float radius, Action<Game_Role, Game_SceneTriggerBase> onTrigger, Action<Game_Role, Game_SceneTriggerBase> onEnter, Action<Game_Role, Game_SceneTriggerBase> onLeave);

        /// <summary>
        /// Read and written directly; the trap subclass may overwrite this value when its run
        /// starts.
        /// </summary>
        public float rwRadius {
            get { return _radius; }
            set { _radius = value; }
        }


        protected virtual void OnEnter(Game_Role role) {
            _onEnter?.Invoke(role, this);
        }

        protected virtual void OnLeave(Game_Role role) {
            _onLeave?.Invoke(role, this);
        }

        protected virtual void OnTrigger(Game_Role role) {
            _onTrigger?.Invoke(role, this);
        }

        protected virtual void Trigger() {
            var enterList = new List<Game_Role>();
            // With checkPlayerTeam true only team_1 is searched; with it false, team_0 is searched
            // as well.
            var foundRoles = Game_ExFunc.CheckAreaDirY(transform.position, _radius, 4f, checkPlayerTeam ? eLayer.team_1 : eLayer.team_1 | eLayer.team_0, true);

            foreach (var role in foundRoles) {
                if (!defCheckCondition(role)) {
                    continue;
                }

                enterList.Add(role);
                // Removing each found role from the old list leaves in _enterRoles only the roles
                // that were inside last time and are gone now, and these are reported as leaving
                // below. For example, old {A,B} and found {B,C}: C enters, B and C trigger, A
                // leaves, and the set becomes {B,C}.
                if (_enterRoles.Contains(role)) {
                    _enterRoles.Remove(role);
                }
                else {
                    OnEnter(role);
                }

                OnTrigger(role);
            }

            foreach (var inRole in _enterRoles) {
                OnLeave(inRole);
            }

            // The list of roles found this call becomes the tracked set for the next call.
            _enterRoles = enterList;
        }


        /// <summary>
        /// Rejects banned role types. Only when checkIgnore is false does it also reject roles with
        /// rwIgnoreDamage set.
        /// </summary>
        protected virtual bool defCheckCondition(Game_Role checkRole) {
            foreach (var role in banRoleTypes) {
                if (checkRole.rMisc._roleType == role) {
                    return false;
                }
            }
            
            if (!checkIgnore) {
                if (checkRole.rwIgnoreDamage) {
                    return false;
                }
            }
            
            return true;
        }
    }
}
