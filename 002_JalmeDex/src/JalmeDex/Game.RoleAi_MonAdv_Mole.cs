/*
 * Drives a burrowing monster's AI: it idles until a target is found, then keeps drawing weighted
 * command groups and running their commands in order. A command is either a wait written as
 * "stay-<seconds>" or a skill name, with "baseAtk" standing for the role's base skill. When the
 * target is beyond the chosen skill's reach, the role plays its disappear clip, hides its hole and
 * slides along the terrain toward the target. Once in reach it resurfaces with the appear clip and
 * shows the hole again before casting. onInit or changeAiCmd must build the command groups before
 * coAction draws from them.
 */
using CommonCode;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex {
    public class Game_RoleAi_MonAdv_Mole : IGame_RoleAi {
        [SerializeField]
        bool _cantMove = false;
        [SerializeField]
        float _cmdTimeOut = 5;
        /// <summary>
        /// Each entry's key is a comma-separated list of commands and its value is that group's
        /// draw weight.
        /// </summary>
        [SerializeField, CustomAtbData(0.8f, 0.2f)]
        KeyValI[] _aiCmd = null;
        [SerializeField]
        string _clipAppear;
        [SerializeField]
        string _clipDisappear;
        [SerializeField]
        GameObject _holePfb = null;
        /// <summary>
        /// Built from _aiCmd by initCmdGrps; each group carries the running total of weights up to
        /// and including itself, which randCmdGrp searches.
        /// </summary>
        AiCmdGrp[] _cmdGrps;
        /// <summary>
        /// Sum of all group weights, each counted as at least 1, so a weight of 0 or less still
        /// gives its group one chance.
        /// </summary>
        int _totalRandVal;
        /// <summary>
        /// Set once the disappear clip has played; coAction reads it to decide whether the appear
        /// clip must play before a cast.
        /// </summary>
        bool _underGround;
        /// <summary>
        /// Created only in onInit, so setHoleState needs onInit to have run with a non-null skill
        /// list.
        /// </summary>
        GameObject _hole;

        /// <summary>
        /// Factory taking the root GameObject from msg[0]; yields null when it is absent, otherwise
        /// adds this AI to that object.
        /// </summary>
        static IProduct create(object[] msg) {
            var root = CommonCode.Ex.getVal<GameObject>(msg, 0, null);

            if(root == null) { return null; }

            return root.AddComponent<Game_RoleAi_MonAdv_Mole>();
        }

        public bool getUnderGround() {
            return _underGround;
        }

        public void setUnderGround(bool b) {
            _underGround = b;
        }
        public void setHoleState(bool b) {
            _hole.SetActive(b);
        }

        protected override void onInit() {
            base.onInit();

            // Without runtime skills nothing below runs, so no command groups, idle loop or hole
            // are set up.
            if(_role.rRtSkills == null) { return; }

            initCmdGrps();

            changeAi(coIdle());

            // The hole is placed on the terrain under the role and made a child of this object.
            _hole = GameObject.Instantiate(_holePfb, _role.rTrans.position.fitOnTerrain(float.MinValue), Quaternion.identity);
            _hole.transform.parent = transform;
            _hole.transform.position = _role.rTrans.position.fitOnTerrain(float.MinValue);
        }

        /// <summary>
        /// Halts any skill being cast unless it is a dead-trigger skill, then swaps in the new
        /// commands. The groups are rebuilt before idling restarts because coAction draws from them
        /// as soon as a target is found.
        /// </summary>
        public void changeAiCmd(KeyValI[] aiCmd) {
            // stop cast skill
            if(_role.rActionSkill != null && !_role.rActionSkill.isDeadTriggerSkill()) {
                _role.actionStop();
            }

            _aiCmd = aiCmd;

            initCmdGrps();

            changeAi(coIdle());
        }

        /// <summary>
        /// Example: keys "bite, stay-1" weight 3 and "baseAtk" weight 0 give groups
        /// ["bite","stay-1"] with rate 3 and ["baseAtk"] with rate 4, total 4. Spaces around commas
        /// are trimmed. With an empty _aiCmd the total is 0 and randCmdGrp throws.
        /// </summary>
        void initCmdGrps() {
            _totalRandVal = 0;
            _cmdGrps = new AiCmdGrp[_aiCmd.Length];
            for(int i = 0; i < _aiCmd.Length; i++) {
                var grp = new AiCmdGrp();

                var key = _aiCmd[i]._key.Split(',');
                var list = new List<string>(key.Length);
                for(int k = 0; k < key.Length; ++k) {
                    var str = key[k].Trim();
                    list.Add(str);
                }
                grp._cmdList = list.ToArray();
                grp._weight = _aiCmd[i]._val;
                _totalRandVal += Mathf.Max(grp._weight, 1);
                grp._rate = _totalRandVal;

                _cmdGrps[i] = grp;
            }
        } // initCmdGrps

        /// <summary>
        /// Enables or disables this component; on activation the idle loop restarts, otherwise null
        /// is passed to changeAi.
        /// </summary>
        public override void to(bool bActive) {
            base.enabled = bActive;
            if(bActive) {
                changeAi(coIdle());
            } else {
                changeAi(null);
            }
        }

        /// <summary>
        /// Compares squared horizontal distance with the skill's reach plus both roles' collision
        /// sizes, floored at 1. Example: reach 2 and sizes 0.5 each give 3, so the target is out
        /// when the squared distance exceeds 9. A null target counts as in range.
        /// </summary>
        bool isTargetOutAtkRange(Game_RoleSkill skill, Game_Role target) {
            if(target == null) {
                return false;
            }

            var dir = target.rTrans.position - _role.rTrans.position;
            dir.y = 0;
            float sqrMag = dir.sqrMagnitude;
            float dis = skill.getAtkDis();
            dis += _role.rMisc._colSize;
            dis += target.rMisc._colSize;
            dis = Mathf.Max(1.0f, dis);

            if(sqrMag > dis * dis) {
                return true;
            } else {
                return false;
            }
        } // isTargetOutAtkRange

        /// <summary>
        /// Allies are alerted only when a first target is acquired; a failed search keeps the
        /// current target.
        /// </summary>
        void searchTarget_closest() {
            var searched = glbSearchTarget(true);
            if(_target == null && searched != null) {
                notityAlly(searched);
            }
            if(searched != null) {
                _target = searched;
            }
        } // searchTarget_closest

        /// <summary>
        /// Draws an integer in [0, total) and returns the first group whose running total exceeds
        /// it. With rates 3 and 4, draws 0 to 2 pick the first group and 3 picks the second.
        /// </summary>
        AiCmdGrp randCmdGrp() {
            var rand = Random.Range(0, _totalRandVal);
            foreach(var grp in _cmdGrps) {
                if(rand < grp._rate) {
                    return grp;
                }
            }

            throw new UnityException("no cmd grp!");
        } // randCmdGrp

        /// <summary>
        /// Sweeps a sphere downward from radius*2 above the role over radius*4, hitting only the
        /// role's own layer; with radius 9 it starts 18 above and travels 36. Self, dead roles and
        /// roles without an AI are skipped.
        /// </summary>
        void notityAlly(Game_Role target, float radius = 9.0f) {
            var pos = _role.rTrans.position;
            pos.y += radius * 2.0f;
            var mask = 1 << _role.gameObject.layer;
            var hits = Physics.SphereCastAll(pos, radius, Vector3.down, radius * 4.0f, mask);
            if(hits.Length > 0) {
                foreach(var hit in hits) {
                    var other = hit.collider.GetComponent<Game_Role>();
                    if(other == _role || other == null) { continue; }
                    if(!other.rIsAlive) { continue; }
                    if(other.rAi == null) { continue; }

                    other.rAi.onNotify(target, _role);
                }
            }
        } // notityAlly

        /// <summary>
        /// A role that already has a target ignores the alert, which ends the chain of allies
        /// re-notifying each other.
        /// </summary>
        public override void onNotify(Game_Role target, Game_Role sender) {
            if(_target != null) { return; }

            _target = target;
            if(_target == null) { return; }

            notityAlly(target);
        } // onNotify

        /// <summary>
        /// Replaces the target and restarts the action loop so a fresh command group is drawn.
        /// </summary>
        protected override void onLockTarget(Game_Role target) {
            _target = target;

            // force re-action
            changeAi(coAction());
        } // onLockTarget

        /// <summary>
        /// The random start delay keeps several idling roles from searching on the same frame;
        /// afterwards the search repeats every 0.25 seconds.
        /// </summary>
        IEnumerator coIdle() {
            var delay = Random.Range(0.0f, 0.25f);
            yield return new WaitForSeconds(delay);

            while(true) {
                if(!_role.canAction()) {
                    yield return null;
                    continue;
                }

                searchTarget_closest();

                if(_target != null) {
                    changeAi(coAction());
                    yield break;
                } else {
                    yield return new WaitForSeconds(0.25f);
                }
            }
        } // coIdle

        /// <summary>
        /// With faceTarget, turns toward the target for the given game time, stopping early once
        /// the target is lost or dead; otherwise it is a plain wait.
        /// </summary>
        IEnumerator coStay(float time, bool faceTarget = true) {
            if(faceTarget) {
                while(time > 0.0f) {
                    if(_target == null || !_target.rIsAlive) {
                        break;
                    }
                    var dir = _target.rTrans.position - _role.rTrans.position;
                    dir.y = 0;
                    _role.rwDir = dir.normalized;
                    time -= Glb.rGameDTime;
                    yield return null;
                }
            } else {
                yield return new WaitForSeconds(time);
            }
        } // coStay

        IEnumerator coAction() {
            _role.rRunData.setProp(eRolePropType.aiDis, 1000.0f);
            Game_RoleSkill castSkill = null;
            var cmdGrp = randCmdGrp();
            int cmdIndex = 0;
            // Height drawn once per action run; movement eases the role's y toward it.
            float flyHeight = CommonCode.Ex.rand(_role.rMisc._flyHeight.x, _role.rMisc._flyHeight.y);

            while(true) {
                if(!_role.canAction()) {
                    yield return null;
                    continue;
                }

                // A lost or dead target ends the action run and returns the role to idling.
                if(_target == null || !_target.rIsAlive) {
                    _role.changeAni("", true, true);
                    changeAi(coIdle());
                    yield break;
                }

                // Once every command in the group has been consumed, a new weighted group is drawn
                // before this pass and started from its first command, so the cast after the last one
                // does not use it up.
                if(cmdIndex >= cmdGrp._cmdList.Length) {
                    cmdIndex = 0;
                    cmdGrp = randCmdGrp();
                }

                // A "stay" wait consumes its command and ends the pass. A usable skill ends the
                // pass without advancing the index, so the index moves on only after the skill is
                // actually used below. An unusable skill is skipped.
                for(int i = cmdIndex; i < cmdGrp._cmdList.Length; i++) {
                    var cmdData = cmdGrp._cmdList[i].Split('-');

                    if(cmdData[0].Equals("stay")) {
                        _role.changeAni("", true, true);
                        yield return new WaitForSeconds(CommonCode.Ex.getVal<float>(cmdData, 1, 0.5f));

                        cmdIndex++;
                        break;
                    }

                    if(cmdData[0].Equals("baseAtk")) {
                        castSkill = _role.rBaseSkill;
                    } else {
                        castSkill = _role.rRtSkills.Find(val => {
                            return val.name.Equals(cmdData[0]);
                        });
                        // A skill name matching no runtime skill leaves castSkill null here.
                        CommonCode.Ex.assert(castSkill, "no cast skill : " + cmdData[0]);
                    }

                    if(castSkill.canUse()) {
                        castSkill.onMsg(cmdData);
                        break;
                    }

                    castSkill = null;
                    cmdIndex += 1;
                } // for i

                // When no command yielded a usable skill, the base skill drives the range check
                // and the cast, and using it still consumes a command.
                if(castSkill == null) {
                    castSkill = _role.rBaseSkill;
                }

                // target is in skill attack range
                if(!isTargetOutAtkRange(castSkill, _target)) {
                    if(castSkill.canUse()) {

                        // Resurfacing comes before the cast: the role is snapped onto the terrain,
                        // the hole is shown and the cast waits for the appear clip.
                        if(_underGround) {
                            var decorPos = _role.transform.position.fitOnTerrain(float.MinValue);
                            _role.disappear(false);
                            _hole.SetActive(true);
                            _role.transform.position = decorPos;
                            var track = _role.changeAni(_clipAppear);
                            _underGround = false;
                            yield return new WaitForSeconds(track.Animation.Duration);
                        }

                        // A failed use keeps the index, so the same command is retried after 0.3
                        // seconds.
                        if(castSkill.use()) {
                            castSkill = null;
                            cmdIndex += 1;
                            yield return null;
                        } else {
                            _role.changeAni("", true, true);
                            yield return new WaitForSeconds(0.3f);
                        }
                    } else {
                        _role.changeAni("", true, true);
                        yield return new WaitForSeconds(0.3f);
                    }
                } else {
                    // Burrowing happens once per trip; the hole is hidden only after the disappear
                    // clip has finished.
                    if(!_underGround) {
                        var track = _role.changeAni(_clipDisappear);
                        _underGround = true;
                        yield return new WaitForSeconds(track.Animation.Duration);
                        _hole.SetActive(false);
                    }
                    _role.disappear(true);
                    var tPos = _target.rTrans.position;
                    var mPos = _role.rTrans.position;
                    // Distance allowed this frame, from move speed and game delta time.
                    float spd = _role.getMoveSpd() * Glb.rGameDTime;

                    var dir = (tPos - mPos);
                    dir.y = 0;
                    _role.rwDir = dir.normalized;

                    // target is out skill attack range
                    if(dir.sqrMagnitude > spd * spd) {
                        var xzpos = _role.rTrans.position + _role.rwDir * spd;

                        xzpos = xzpos.fitOnTerrain(float.MinValue);
                        // The y from the terrain fit is replaced: y moves a smoothDeltaTime
                        // fraction of the way to flyHeight, e.g. y 0, height 2 and 0.02 give 0.04.
                        xzpos.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * Time.smoothDeltaTime;

                        _role.rTrans.position = xzpos;
                        // move towards to target

                        _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);
                    } else {
                        // move to target's position
                        var xzpos = tPos.fitOnTerrain(float.MinValue);
                        // Within one step the role snaps to the target's x and z, with y eased the
                        // same way.
                        xzpos.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * Time.smoothDeltaTime;

                        _role.rTrans.position = xzpos;
                    }

                    yield return null;
                }
            } // while
        } // coAction
    }
}
