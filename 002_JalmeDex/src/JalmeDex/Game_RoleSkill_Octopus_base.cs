/*
 * Runs a timed area attack in which each hand taken from the role's UnityAnimation_Octopus
 * component independently picks the nearest live role inside its own angular sector and strikes
 * toward it. Start sets up per-hand cooldowns in _handTimeDic and one hint effect per hand in
 * _hintFxDic, parked at _outScreen when unused. coAction polls every hand each frame for a
 * randomly chosen time, then waits until all hands are idle before calling stopAction. Damage,
 * sound and the ground effect are triggered by the attack clip's "da" key.
 */
using UnityEngine;
using System.Collections;
using CommonCode;
using System;
using System.Collections.Generic;

namespace JalmeDex
{
    public class Game_RoleSkill_Octopus_base : Game_RoleSkill
    {
        [SerializeField]
        private float _atkDis = 15;
        [SerializeField]
        private float _atkWidth = 3;
        [SerializeField]
        private float _checkInv = 0.5f;

        /// <summary>
        /// Parking position for hint effects that are not showing, 1000 units above the origin.
        /// </summary>
        private static readonly Vector3 _outScreen = new Vector3(0, 1000, 0);

        private float _angle;
        private Octopus_hand[] _hands;
        /// <summary>
        /// Seconds left before a hand may search again; zero or below, including the -1 used for
        /// reset, means the hand is ready.
        /// </summary>
        private Dictionary<Octopus_hand, float> _handTimeDic = new Dictionary<Octopus_hand, float>();
        private Dictionary<Octopus_hand, GameObject> _hintFxDic = new Dictionary<Octopus_hand, GameObject>();

        [SerializeField]
        private string _clipAtk;
        [SerializeField]
        private ValMinMax _timeSkill;
        [SerializeField]
        private RefGameObject _pfbFxHitGround;

        [SerializeField]
        private RefGameObject _pfbFxHint;
        [SerializeField]
        private Game_RoleAudio _sndHit;

        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// A form type bypasses every check. Otherwise disableActionSkill above 0.5 blocks the
        /// skill with no base-skill exemption, and both cooldown and mana must pass.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none) return true;

            if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }
            if (!isCdOK())
            {
                return false;
            }
            if (!isManaOk())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// isKeyDown and msgData are ignored, and the action starts with no target.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (!_role.action(this))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Start needs _role already set, because the hands are read from its GameObject. _angle
        /// splits the full circle evenly: 8 hands give 45 degrees each, so a hand accepts targets
        /// within 22.5 degrees of its original direction.
        /// </summary>
        void Start()
        {
            UnityAnimation_Octopus uaniOct = _role.gameObject.GetComponent<UnityAnimation_Octopus>();
            _hands = uaniOct.getHandsList();
            foreach (var hand in _hands)
            {
                _handTimeDic.Add(hand, -1);
                _hintFxDic.Add(hand, GameObject.Instantiate(_pfbFxHint.loaded, _outScreen, Quaternion.identity));
            }
            _angle = 360f / _hands.Length;
        }

        /// <summary>
        /// Hands are reset to idle and ready, then updated every frame for a duration drawn from
        /// _timeSkill. Attacks that start near the end still finish, because the second loop waits
        /// until every hand reports idle.
        /// </summary>
        public override IEnumerator coAction(Game_Role target)
        {
            foreach (var hand in _hands)
            {
                hand.playClipIdle();
                _handTimeDic[hand] = -1;
            }

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            float timeSkillStamp = _timeSkill.RandVal;
            while (timeSkillStamp > 0)
            {
                updateHandInfo();
                timeSkillStamp -= Glb.rGameDTime;
                yield return null;
            }
            while (!CompleteAllAni())
            {
                yield return null;
            }


            foreach (var hand in _hands)
            {
                _handTimeDic[hand] = -1;
            }
            stopAction(false);

            yield break;
        }

        public override void stopAction(bool isCancel)
        {
            foreach (var hand in _hands)
            {
                hand.playClipIdle();
                closeHint(hand);
            }

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        /// <summary>
        /// Destroys the hint instance belonging to each hand and empties both lookup tables.
        /// </summary>
        void OnDestroy()
        {
            foreach (var hand in _hands)
            {
                _hintFxDic[hand].safeDestory();
            }
            _hintFxDic.Clear();

            _handTimeDic.Clear();
        }

        /// <summary>
        /// A busy hand counts down its timer; a ready hand looks for a target and, when none is
        /// found, waits _checkInv seconds before searching again.
        /// </summary>
        void updateHandInfo()
        {
            foreach (var hand in _hands)
            {
                float leftTime = _handTimeDic[hand];
                if (leftTime > 0)
                {
                    _handTimeDic[hand] = leftTime - Glb.rGameDTime;
                }
                else
                {
                    var target = findTarget(hand.getOriDir());
                    if (target == null)
                    {
                        _handTimeDic[hand] = _checkInv;
                        continue;
                    }
                    atkTarget(hand, target);
                }
            }
        }

        /// <summary>
        /// Scans roles within _atkDis of the skill owner through checkArea, keeps only live roles
        /// inside this hand's sector, and returns the one with the smallest squared distance. The
        /// starting bound of 1e8 means a role 10000 units away or farther is never chosen.
        /// </summary>
        Game_Role findTarget(Vector3 dir)
        {
            Game_Role target = null;
            float disMin = 100000000;
            var centerPos = _role.rTrans.position;

            Func<Game_Role, bool> checkNeed = delegate (Game_Role hitOne)
            {
                if (hitOne == null || !hitOne.rIsAlive)
                {
                    return false;
                }

                if (!checkDir(hitOne, dir))
                {
                    return false;
                }

                return true;
            };

            Action<Game_Role, Game_Role[]> finish = delegate (Game_Role hitOne, Game_Role[] hitList)
            {
                var subVal = hitOne.rTrans.position - centerPos;

                if (subVal.sqrMagnitude < disMin)
                {
                    disMin = subVal.sqrMagnitude;
                    target = hitOne;
                }
            };

            checkArea(_role, _atkDis, centerPos, checkNeed, finish);

            return target;
        }

        /// <summary>
        /// The angle is measured on the horizontal plane, so height differences do not affect which
        /// sector a role falls in.
        /// </summary>
        bool checkDir(Game_Role target, Vector3 dir)
        {
            Vector3 sub = target.rTrans.position - _role.rTrans.position;
            sub.y = 0;
            sub.Normalize();

            return Vector3.Angle(sub, dir) <= _angle / 2f;
        }

        /// <summary>
        /// The hand stays busy for the attack clip length plus _checkInv, so it cannot pick a new
        /// target in mid-swing. It turns its right axis toward the target on the horizontal plane,
        /// and the direction is fixed at that moment, so a target that moves afterwards is not
        /// followed. On the "da" key it plays the hit sound, damages the strip, spawns the ground
        /// effect and hides the hint.
        /// </summary>
        void atkTarget(Octopus_hand hand, Game_Role target)
        {
            _handTimeDic[hand] = hand.getAniTime(_clipAtk) + _checkInv;
            var dir = target.rTrans.position - hand.transform.position;
            dir.y = 0;
            dir = dir.normalized;
            hand.transform.right = dir;

            makeHint(hand);
            hand.playAni(_clipAtk, false, delegate (string key)
            {
                if (key.Equals("da"))
                {
                    Ex.fmod_play(_sndHit, _role, Vector3.zero);
                    atkEvt(hand.transform.position, dir);
                    makeFxHit(hand.transform.position, dir);
                    closeHint(hand);
                }
            });
            hand.endIdle();
        }

        void makeHint(Octopus_hand hand)
        {
            var fxHint = _hintFxDic[hand];
            fxHint.transform.position = hand.transform.position;
            // The hint lies along the hand's right axis, scaled from half the attack length and
            // half the attack width.
            fxHint.transform.localScale = new Vector3(_atkDis / 2, 1, _atkWidth / 2);
            fxHint.transform.right = hand.transform.right;
        }

        void makeFxHit(Vector3 pos, Vector3 dir)
        {
            // The ground effect is optional: nothing is spawned when its prefab is not loaded, and
            // otherwise it is sized by _atkDis.
            if (_pfbFxHitGround.loaded == null)
            {
                return;
            }
            var fxHit = Game_ExFunc.instFxAOE(_pfbFxHitGround.loaded, _atkDis, pos);
            fxHit.transform.right = dir;
        }

        void closeHint(Octopus_hand hand)
        {
            _hintFxDic[hand].transform.position = _outScreen;
        }

        /// <summary>
        /// Hits live opposing roles found in a strip _atkWidth wide and _atkDis long from pos along
        /// dir. A role standing exactly at pos is pushed along dir, so the hit direction is never a
        /// zero vector.
        /// </summary>
        void atkEvt(Vector3 pos, Vector3 dir)
        {
            Game_Role[] targets = getTargetListByForward(Game_ExFunc.getOppositeLayerE(_role), pos, _atkWidth / 2, dir, _atkDis);
            if (targets.Length == 0)
            {
                return;
            }

            foreach (var target in targets)
            {
                if (target == null)
                {
                    continue;
                }
                if (!target.rIsAlive)
                {
                    continue;
                }
                var dirVec = target.rTrans.position - pos;
                if (dirVec == Vector3.zero)
                {
                    dirVec = dir;
                }
                Game_RoleSkill.onHit(_role, target, this, 0f, dirVec);
            }
        }

        /// <summary>
        /// True only when every hand is playing idle; with no hands it returns true at once.
        /// </summary>
        bool CompleteAllAni()
        {
            foreach (var hand in _hands)
            {
                if (!hand.isPlayingIdle())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
