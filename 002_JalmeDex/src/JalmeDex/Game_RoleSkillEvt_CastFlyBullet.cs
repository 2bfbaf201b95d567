/*
 * Fires homing bullets spread across nearby enemies. `canUse` must run before `fire`: it fills a
 * shared dictionary (role to times chosen) and a list sorted nearest first with non-stealth roles
 * within attack distance. It fails with a hint when there are none. `fire` starts a coroutine that
 * spawns one bullet per frame. Every bullet receives the same dictionary, list and this event, and
 * `lockTarget` hands out the nearest untargeted role, then the least-targeted one. A "divide" key
 * spawns two bullets from a passed position and keeps them off the previous target.
 */
using System;
using System.Collections;
using UnityEngine;
using CommonCode;
using System.Collections.Generic;

namespace JalmeDex {
    /// <summary>
    /// 飞弹术
    /// </summary>
    public class Game_RoleSkillEvt_CastFlyBullet : Game_RoleSkillEvt_Cast, IGame_RoleSkill_UseCondition {

        /// <summary>
        /// Counts how often `lockTarget` has chosen each candidate; 0 means not yet aimed at.
        /// Bullets share this instance through `wTargetDict`.
        /// </summary>
        private Dictionary<Game_Role, int> _targetDict = new Dictionary<Game_Role, int>(3);
        private List<Game_Role> _sortList = new List<Game_Role>(3);
        /// <summary>
        /// Set by `sortTargets` just before sorting, because `compareDis` reads the reference point
        /// from this field.
        /// </summary>
        private Vector3 _checkPos = Vector3.zero;
        /// <summary>
        /// Reset on every fire and set only for "divide"; `coCast` copies both into locals when it
        /// starts.
        /// </summary>
        private Game_Role _skipRole = null;
        private Game_Role _firstTarget = null;

        [SerializeField]
        private bool _noShowHint = false;

        void Awake() {
            _onKey += " totem";
        }
        /// <summary>
        /// 使用前释放条件
        /// </summary>
        public bool canUse(params object[] rawData) {
            clearTargetList();
            var atkDis = _skill.getAtkDis();
            bool hasTarget = false;
            // Stealth roles are left out of the candidate list and do not count toward having a
            // target.
            _skill.checkArea(_role, atkDis, _role.rTrans.position, null, (hitOne, hitList) => {
                if (hitOne.rwStealth)
                    return;
                addTargetInList(hitOne);
                hasTarget = true;
            });
            sortTargets(_role.rTrans.position);
            if (!hasTarget) {
                if (!_noShowHint) {
                    Game_ExFunc.popHintMsg("hint_noTarget", _role.rHitPos, role: _role);
                }
                return false;
            }
            return true;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            // With no role, the start position comes from exData[0]; with a role, the first of
            // `_castBone` the role has overrides its attack position.
            var castPos = role != null ? role.rAtkPos : exData.getVal(0, Vector3.zero);
            if (role != null) {
                for (int i = 0; i < _castBone.Length; i++) {
                    if (role.hasBone(_castBone[i])) {
                        castPos = role.getBonePos(_castBone[i]);
                        break;
                    }
                }
            }
            _skipRole = null;
            _firstTarget = null;
            if (key.Equals("divide")) {
                // A split bullet starts from exData[0] (default `Vector3.one`). It first tries the
                // counted list without the previous target, then falls back to a fresh area search
                // around that point.
                castPos = exData.getVal(0, Vector3.one);
                var old = target;
                target = lockTarget(old);
                if (target == null) {
                    target = getTargetInNewRange(castPos, old);
                }
                _skipRole = old;
                _firstTarget = target;
            }
            System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> gameMakeHit =
                (fly, hitPos, hitOne, stackPfb, exDamage_x) => {
                    // `castPos` is captured after any "divide" override, so hits report the
                    // position the bullets actually started from.
                    makeHit(key, fly, hitPos, hitOne, stackPfb, exDamage_x, castPos, _role.rwDir);
                };
            System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> gameFlyEnd =
                (fly, hitPos, hitOne, stackPfb, exDamage_x) => {
                    // When a bullet ends, the hit prefab (possibly replaced by the skill) is
                    // spawned at the bullet's current position.
                    var refFx = skill.getRepFx(_pfbHitObj);
                    if (refFx.loaded) {
                        GameObject.Instantiate(refFx.loaded, fly.rTrans.position, Quaternion.identity);
                    }
                };
            _sndCast.fmod_play(role);
            _sndShout.fmod_play(role);
            // A split always fires 2 bullets; otherwise exData[0] gives the count, defaulting to
            // 1.
            var num = key.Equals("divide") ? 2 : exData.getVal(0, 1);
            // Unity's overloaded null check is false for a destroyed component, so no coroutine is
            // started on one.
            if (this != null)
                StartCoroutine(coCast(num, castPos, gameMakeHit, gameFlyEnd, exData));
        }

        IEnumerator coCast(int num, Vector3 castPos, Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc,
            Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitEnd, params object[] exData) {
            var castObjReplace = _skill.getRepFx(_pfbCastObj);
            var skip = _skipRole;
            var first = _firstTarget;
            for (int i = 0; i < num; i++) {
                var cast = GameObject.Instantiate(castObjReplace.loaded, castPos, Quaternion.identity)
                    .GetComponent<Game_CastObj_FlyBullet>();
                cast._evtHit += hitFunc;
                cast._evtEnd += hitEnd;
                cast.wTargetDict = _targetDict;
                cast.wSortList = _sortList;
                cast.wCastEvt = this;
                // Only the first bullet of a split uses the preset target. With sorted [A, B] and
                // 3 bullets, `lockTarget` gives A (0→1), then B (0→1), then A again, since ties
                // keep the nearer role.
                var tar = (i == 0 && first != null) ? first : lockTarget(skip);
                cast.init(_role, tar, _skill, exData.getVal(1, Vector3.right));
                _role.notify("msg_on_castObj", _role, tar, _skill, cast);
                // Yielding null spreads the spawns one per frame.
                yield return null;
            }
        }

        void addTargetInList(Game_Role target) {
            // `Dictionary.Add` throws on a repeated key, so each role may be reported only once
            // between clears.
            _targetDict.Add(target, 0);
            _sortList.Add(target);
        }

        void sortTargets(Vector3 standPos) {
            _checkPos = standPos;
            _sortList.Sort(compareDis);
        }
        /// <summary>
        /// Nulls sort last; otherwise the target nearer to the check position sorts first.
        /// </summary>
        int compareDis(Game_Role target1, Game_Role target2) {
            if (target1 == null) return 1;
            if (target2 == null) return -1;
            Vector3 dh = target1.transform.position - _checkPos;
            Vector3 tull = target2.transform.position - _checkPos;

            var disVal1 = dh.magnitude;
            var disVal2 = tull.magnitude;
            return disVal1.CompareTo(disVal2);
        }
        void clearTargetList() {
            _targetDict.Clear();
            _sortList.Clear();
        }
        /// <summary>
        /// Walks the sorted list and returns the first usable role with count 0 at once. If there
        /// is none, it returns the usable role with the lowest count, taking the nearest on ties.
        /// The returned role's count goes up by one; it returns null when no candidate qualifies.
        /// </summary>
        public Game_Role lockTarget(Game_Role skipRole = null) {
            if (_targetDict.Count < 1) {
                return null;
            }
            if (_sortList.Count < 1) {
                return null;
            }
            // Starting ceiling: a role wins only with a count strictly below the best so far, so
            // counts of 999 or more are never picked.
            int num = 999;
            Game_Role target = null;
            foreach (var item in _sortList) {
                if (item == null)
                    continue;
                if (!item.rIsAlive)
                    continue;
                if (item.rwFakeKill)
                    continue;
                if (skipRole != null && item == skipRole)
                    continue;
                if (!_targetDict.ContainsKey(item))
                    continue;
                var count = _targetDict[item];
                if (count == 0) {
                    _targetDict[item]++;
                    return item;
                }
                if (count < num) {
                    num = count;
                    target = item;
                }
            }
            if (target != null) {
                _targetDict[target] += 1;
            }
            return target;
        }
        /// <summary>
        /// Searches the opposing layer within attack distance of `checkPos` and returns the first
        /// living, non-stealth role other than `skipRole`, in the order the search returns them. It
        /// does not touch the target counts.
        /// </summary>
        public Game_Role getTargetInNewRange(Vector3 checkPos, Game_Role skipRole = null) {
            if (_role == null)
                return null;
            var atkDis = _skill.getAtkDis();
            var roles = _skill.getTargetListByArea(_role.getOppositeLayerE(), atkDis, checkPos);
            if (roles.Length == 0)
                return null;
            foreach (var item in roles) {
                if (item == null) continue;
                if (!item.rIsAlive) continue;
                if (item.rwStealth) continue;
                if (skipRole != null && skipRole == item)
                    continue;
                return item;
            }
            return null;
        }
    }
}
