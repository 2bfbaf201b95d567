/*
 * Drives an octopus attack in which each tentacle hand works on its own. A hand watches a slice of
 * the circle around the caster, and when a live role is inside _atkDis in that slice, it turns
 * toward the nearest one, plays _clipAtk and deals damage in a rectangle ahead of the hand at the
 * animation's "da" key. _handTimeDic holds each hand's countdown until it may scan again, and
 * _hintFxDic holds one reusable warning effect per hand, parked far above the scene when not
 * shown. coAction lets the hands scan for a fixed window scaled by animation speed, then waits for
 * every hand to return to idle before calling stopAction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_TentacleAtk : Game_RoleSkill
    {
        /// <summary>
        /// Seconds until a hand may look for a target again; any value at or below zero means it
        /// scans on the next update.
        /// </summary>
        Dictionary<Octopus_hand, float> _handTimeDic = new Dictionary<Octopus_hand, float>();
        Dictionary<Octopus_hand, GameObject> _hintFxDic = new Dictionary<Octopus_hand, GameObject>();
        /// <summary>
        /// Width of each hand's slice in degrees, set in Start as 360 divided by the hand count.
        /// </summary>
        float _angle;

        [SerializeField]
        float _checkInv = 0.5f;

        [SerializeField]
        string _clipAtk;

        [SerializeField, Range(0f, 1f)]
        float _widthLengthRatio;

        [SerializeField]
        RefGameObject _pfbFxHitGround;

        /// <summary>
        /// Hint effects are moved to this point instead of being destroyed, so each hand reuses the
        /// same instance.
        /// </summary>
        static readonly Vector3 _outScreen = new Vector3(0, 1000, 0);

        [SerializeField]
        RefGameObject _pfbFxHint;

        [SerializeField]
        Game_RoleAudio _sndHit;

        Octopus_hand[] _hands;

        float _atkDis;
        float _atkWidth;

        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;
            if (!isCdOK())
                return false;
            if (!isManaOk())
                return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (!_role.action(this))
                return false;

            return true;
        }

        void Start()
        {
            // The role must carry UnityAnimation_Octopus; the hand list taken here fixes the keys
            // of both dictionaries.
            var cha = _role.gameObject.GetComponent<UnityAnimation_Octopus>();
            _hands = cha.getHandsList();

            foreach (var v in _hands)
            {
                _handTimeDic.Add(v, -1);
                _hintFxDic.Add(v, GameObject.Instantiate(_pfbFxHint.loaded, _outScreen, Quaternion.identity));
            }

            // Example: eight hands give 45-degree slices, so checkDir accepts targets up to 22.5
            // degrees off a hand's original direction.
            _angle = 360.0f / _hands.Length;
        }

        void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipAtk);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            cdReset();

            costMana();

            setSkillSpd();

            foreach (var v in _hands)
            {
                v.playClipIdle();
                // Resetting to -1 lets every hand scan on the first frame of the cast, even if an
                // earlier cast left time on its countdown.
                _handTimeDic[v] = -1;
            }

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            _atkDis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            // Example: atkDis 6 with _widthLengthRatio 0.5 gives a 3-unit-wide strike zone.
            _atkWidth = _atkDis * _widthLengthRatio;

            // Hands only start new attacks inside this window; at animation scale 2 it lasts 0.75
            // s. Attacks started near its end still finish in the loop below.
            float timeSkillStamp = 1.5f / getAniScale();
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


            stopAction();
        }

        public override void stopAction(bool isCancel = false)
        {
            // Runs on both a normal end and a cancel: all hands go idle and every hint is parked
            // off screen.
            foreach (var v in _hands)
            {
                v.playClipIdle();
                closeHint(v);
            }
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        void OnDestroy()
        {
            // _hands is null when Start never ran, and then there are no hints to destroy.
            if (_hands != null)
            {
                foreach (var v in _hands)
                {
                    Ex_GameObject.safeDestory(_hintFxDic[v]);
                }
            }

            _hintFxDic.Clear();
            _handTimeDic.Clear();
        }

        void updateHandInfo()
        {
            foreach (var v in _hands)
            {
                var time = _handTimeDic[v];
                if (time > 0)
                {
                    _handTimeDic[v] = time - Glb.rGameDTime;
                }
                else
                {
                    // Each hand scans around its original direction, not the direction it was last
                    // turned to.
                    var target = findTarget(v.getOriDir());
                    if (target == null)
                    {
                        // When no target is found, this hand waits _checkInv before scanning again
                        // instead of searching every frame.
                        _handTimeDic[v] = _checkInv;
                        continue;
                    }

                    atkTarget(v, target);
                }
            }
        }

        Game_Role findTarget(Vector3 dir)
        {
            Game_Role target = null;
            // disMin holds a squared distance, so the nearest role wins without taking square
            // roots; this distance includes height.
            var disMin = 1e8f;

            var centerPos = _role.rTrans.position;
            System.Func<Game_Role, bool> pred = hitOne =>
            {
                if (hitOne == null || !hitOne.rIsAlive)
                    return false;

                if (!checkDir(hitOne, dir))
                    return false;

                return true;
            };
            System.Action<Game_Role, Game_Role[]> eachDo = (hitOne, hitList) =>
            {
                var dis = (hitOne.rTrans.position - centerPos);
                if (dis.sqrMagnitude < disMin)
                {
                    disMin = dis.sqrMagnitude;
                    target = hitOne;
                }
            };

            // Searches a circle of radius _atkDis around the caster; pred narrows it to this
            // hand's slice and eachDo keeps the closest role.
            checkArea(_role, _atkDis, centerPos, pred, eachDo);

            return target;
        }

        bool checkDir(Game_Role target, Vector3 dir)
        {
            var posCaster = _role.rTrans.position;
            var posTarget = target.rTrans.position;

            var vec = posTarget - posCaster;
            // Height is dropped so the slice test is made on the ground plane; Vector3.Angle gives
            // 0 to 180 degrees whichever side the target is on.
            vec.y = 0;
            vec.Normalize();

            var tempAngle = Vector3.Angle(vec, dir);
            if (tempAngle > _angle / 2f)
                return false;
            return true;
        }

        void atkTarget(Octopus_hand hand, Game_Role target)
        {
            // The hand stays busy for the clip length plus _checkInv: a 1.2 s clip and a 0.5 s
            // interval make 1.7 s before it scans again.
            _handTimeDic[hand] = hand.getAniTime(_clipAtk) + _checkInv;

            var dir = target.rTrans.position - hand.transform.position;
            dir.y = 0;
            dir.Normalize();
            // Hands aim along their local right axis, so right is turned toward the target on the
            // horizontal plane.
            hand.transform.right = dir;

            makeHint(hand);

            hand.playAni(_clipAtk, false, (key) =>
            {
                if (key.Equals("da"))
                {
                    Ex.fmod_play(_sndHit, _role);
                    // Damage uses the hand's position at the "da" key but the direction captured
                    // when the attack started.
                    atkEvt(hand.transform.position, dir);
                    makeFxHit(hand.transform.position, dir);
                    closeHint(hand);
                }
            }, getAniScale());

            hand.endIdle();
        }

        void makeHint(Octopus_hand hand)
        {
            var fx = _hintFxDic[hand];
            fx.transform.position = hand.transform.position;
            // The hint is scaled on its local X by half the strike length and on Z by half the
            // width, then turned with the hand.
            fx.transform.localScale = new Vector3(_atkDis / 2f, 1, _atkWidth / 2f);
            fx.transform.right = hand.transform.right;
        }

        void makeFxHit(Vector3 pos, Vector3 dir)
        {
            if (_pfbFxHitGround.loaded == null)
                return;

            var go = Game_ExFunc.instFxAOE(_pfbFxHitGround.loaded, _atkDis, pos);
            go.transform.right = dir;
        }

        void closeHint(Octopus_hand hand)
        {
            var fx = _hintFxDic[hand];
            fx.transform.position = _outScreen;
        }

        void atkEvt(Vector3 pos, Vector3 dir)
        {
            // The zone runs atkDis forward from the hand along dir, with half of _atkWidth passed
            // as the width argument.
            var list = getTargetListByForward(Game_ExFunc.getOppositeLayerE(_role), pos, _atkWidth / 2f, dir, _atkDis);
            if (list.Length > 0)
            {
                foreach (var v in list)
                {
                    if (v == null || !v.rIsAlive)
                        continue;

                    var delta = v.rTrans.position - pos;
                    // A role standing exactly at the hand's position gets dir as its hit
                    // direction, so onHit never receives a zero vector.
                    if (delta == Vector3.zero)
                        delta = dir;

                    onHit(_role, v, this, 0f, delta, null, null, null);
                }
            }
        }

        bool CompleteAllAni()
        {
            // Returns true only when every hand reports idle; with no hands it returns true at
            // once.
            foreach (var v in _hands)
            {
                if (v.isPlayingIdle() == false)
                    return false;
            }

            return true;
        }
    }
}
