/*
 * Runs an action skill that carries the role back to its summoner and then holds it there briefly.
 * canUse and use gate the skill on form type, the action-skill lock, cooldown, mana and an AI
 * target, then hand it to _role.action, which runs coAction. coAction moves the role straight at
 * the summoner's Transform each frame, easing its height toward a random fly height, until the
 * squared distance falls inside _checkDis. It then plays the around clip (or the base stand clip),
 * waits, and ends through stopAction. The two randPosition overloads pick wall-limited spots
 * around the role from the eight directions in _dirList.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalmeDex
{
    //-------------------------------------------------------------------------------------
    //时空
    public class Game_RoleSkill_Around : Game_RoleSkill
    {
        //-------------------------------
        [Header("------")]
        [SerializeField] private string _runClip = null;
        [SerializeField] private float _runSpdMul;
        [SerializeField] private string _aroundClip = null;
        [SerializeField] private float _aroundSpdMul;
        [SerializeField] private float _checkDis;
        [SerializeField] private ValMinMax _offset;
        [SerializeField] private ValMinMax _stopTime;
        /// <summary>
        /// Eight horizontal unit directions: the four axes and the four diagonals, normalized so
        /// that every probe in randPosition has the same length.
        /// </summary>
        Vector3[] _dirList = { Vector3.forward, Vector3.back, Vector3.right, Vector3.left, new Vector3(1, 0, 1).normalized, new Vector3(1, 0, -1).normalized, new Vector3(-1, 0, -1).normalized, new Vector3(-1, 0, 1).normalized };
        /// <summary>
        /// Scratch list that randPosition() clears and refills on each call.
        /// </summary>
        List<Vector3> _tempDirList = new List<Vector3>(3);

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit = null;
        [SerializeField] private ValMinMax _sndShout;

        private Transform _summoner;
        private Transform _self; 

        //-------------------------------
        protected void Update()
        {
            updateCd();
        }

        //--------------------------------------
        public override bool isActionSkill()
        {
            return true;
        }

        //此技能能否使用
        public override bool canUse()
        {
            // Any form type other than none skips every check below, so in that case the skill can
            // always be used.
            if(getFormType()!=eRoleSkill_FormType.none)
                return true;

            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;


            if (!isCdOK())
                return false;

            //扣除药剂
            if (!isManaOk(-1))
                return false;

            return true;
        }

        //使用此技能
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null, false))
                    return false;

                return true;
            }

            if (!isKeyDown)
                return false;

            // Without an AI target the skill does not start. The target is passed to coAction, but
            // the movement there follows only the summoner.
            var target = _role.rAi != null ? _role.rAi.rwTarget : null;
            if (target == null)
                return false;

            return _role.action(this, target, false);

        }

        //执行
        public override IEnumerator coAction(Game_Role target)
        {
            // Cooldown and mana are spent before the summoner check, so an early exit with no
            // living summoner still uses them up.
            cdReset(true);
            costMana();

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "run");

            //
            _role.changeAni(_runClip.isNotNull()?_runClip:_role.getBaseAni(eAniTypeBase.move), true,true);

            //检查召唤师状态
            if (_role.rwSummoner == null || !_role.rwSummoner.rIsAlive)
            {
                stopAction(false);
                yield break;
            }

            _summoner = _role.rwSummoner.rTrans;
            _self = _role.rTrans;

            // Squared distances are used both here and in the loop test, which avoids a square
            // root.
            var dis = (_summoner.position - _self.position).sqrMagnitude;

            getDir();

            // The hover height is chosen once per action, at random between _flyHeight.x and
            // _flyHeight.y.
            var flyHeight = CommonCode.Ex.rand(_role.rMisc._flyHeight.x,_role.rMisc._flyHeight.y);

            // Compares squared values: with _checkDis 3, the role keeps moving while the squared
            // distance is above 9, that is, while it is farther than 3 units away.
            while (dis> (_checkDis*_checkDis))
            {

                // Unity's == treats a destroyed Transform as null, so the loop also stops if the
                // summoner object is destroyed mid-flight.
                if (_summoner == null)
                {
                    break;
                }

                //取方向，说实话这个不用实时取的
                _role.rwDir = (_summoner.position - _self.position).normalized;

                //角色速度
                float delta = _role.getMoveSpd(true) * _runSpdMul;
                // Negative speeds clamp to 0, so the role never backs away from the summoner. The
                // per-second speed is then scaled by the game frame time.
                delta = Mathf.Max(0,delta) * Glb.rGameDTime;
                var vec = _self.position+_role.rwDir * delta;

                // The terrain fit only affects x and z here, because y is overwritten on the next
                // line.
                vec = Game_ExFunc.fitOnTerrain(vec);

                //平滑杠铃高度
                vec.y = _self.position.y + (flyHeight - _self.position.y) * Time.smoothDeltaTime;
                _role.rTrans.position = vec;

                //距离检测
                dis = (_summoner.position - _self.position).sqrMagnitude;
                yield return null;
            }

            _role.changeAni(_aroundClip.isNotNull() ? _aroundClip : _role.getBaseAni(eAniTypeBase.stand), true, true);
            // The wait after arrival is _stopTime.RandVal seconds, while the around or stand clip
            // loops.
            yield return new WaitForSeconds(_stopTime.RandVal);

            // Only fires the end events. The cooldown was already reset when the action started.
            stopAction(false);
        }

        /// <summary>
        /// Takes the direction from the summoner to the role, rotates it by _offset.RandVal degrees
        /// about each axis (x, y and z), and returns it normalized.
        /// </summary>
        private Vector3 getDir()
        {
            var dir = _self.position - _summoner.position;
            
            dir = Quaternion.Euler(_offset.RandVal, _offset.RandVal, _offset.RandVal) * dir;
            
            return dir.normalized;
        }

        //停止行为
        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, null, this, isCancel);
            _role.notify(new object[] { "msg_on_skillEvt", _role, null, this, "end" });
        }

        /// <summary>
        /// Casts a 100-unit probe from the role along each of the eight directions, stopping where
        /// the line is blocked. Hits within 5 units of the role horizontally (squared 25) are
        /// skipped. Of the rest, it keeps the hit horizontally farthest from targetPos, and it must
        /// be more than 5 units away from it. If no direction qualifies, the result is Vector3.one.
        /// </summary>
        private Vector3 randPosition(Vector3 targetPos)
        {

            var position = _role.rTrans.position;
            var max = 25f;
            var v3Pos = Vector3.one;
            foreach (var item in _dirList)
            {
                var pos = Game_ExFunc.findLineBlockedPos(position, item * 100 + position, 1f);

                //检查与自己的距离
                var d = pos - position;
                d.y = 0;
                if (d.sqrMagnitude < max)
                    continue;


                d = pos - targetPos;
                d.y = 0;
                var d2 = d.sqrMagnitude;
                if (d2 > max)
                {
                    max = d2;
                    v3Pos = pos;

                }
            }

            return v3Pos;
        }

        /// <summary>
        /// Uses the same 100-unit probes and the same 5-unit minimum from the role, but returns a
        /// random qualifying hit instead of the farthest one.
        /// </summary>
        private Vector3 randPosition()
        {
            _tempDirList.Clear();
            var position = _role.rTrans.position;
            var max = 25f;
            foreach (var item in _dirList)
            {
                var pos = Game_ExFunc.findLineBlockedPos(position, item * 100 + position, 1f);

                //检查与自己的距离
                var d = pos - position;
                d.y = 0;
                if (d.sqrMagnitude < max)
                    continue;

                _tempDirList.Add(pos);
            }

            // When every direction is blocked within 5 units, it falls back to the blocked point
            // along one random direction, so the list is never empty when randGet runs.
            if (_tempDirList.Count == 0)
            {
                var position2 = Game_ExFunc.findLineBlockedPos(position, _dirList.randGet() * 100 + position, 1f);
                _tempDirList.Add(position2);
            }

            return _tempDirList.randGet();
        }
    }



}
