using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CommonCode;
using FMODUnity;

namespace JalmeDex
{
    /// <summary>
    /// Ball that flies along the ground in arcs, hitting enemies on its path with a per-target
    /// cooldown, and may bounce again with a random chance before fading out.
    /// </summary>
    public class Game_CastObj_BounceBall : Game_CastObj
    {
        //re: ball speed base value
        [SerializeField]
        private float _speed = 10;
        //re: the falling rate
        [SerializeField]
        private float _attenuationRate = 0.7f;
        //re: the rebound rate
        [SerializeField]
        private float _bounceRate = 0.6f;
        //re: Rebound rate for each additional power
        [SerializeField]
        private float _bounceRatePerPower = 0.1f;
        //re:the rebound falling rate
        [SerializeField]
        private float _bouncePerAttenuationRate = 0.1f;
        //re: 小球大小
        [SerializeField]
        private float _checkSize = 1;
        //re: check time interval
        [SerializeField]
        private float _checkTime = 1;
        //re: 小球过曲线变化
        [SerializeField]
        private AnimationCurve _moveCurve;
        //re: scale gradually decrease time
        [SerializeField]
        private float _scaleFadeTime = 0.3f;

        /// <summary>
        /// FMOD event played on each bounce landing.
        /// </summary>
        [SerializeField]
        [FMODUnity.EventRef]
        private string _sndBounce;

        //re: save hit object list
        private Dictionary<int, float> _hitList =
            new Dictionary<int, float>(8);
        //re: the highest vertical distance
        private float _flyHeight;
        //re: the dynamic fly distance
        private float _flyDis;
        //re: current rebound rate
        private float _curBounceRate = 0;
        //re: number of rebounds
        private int _bounceCount = 0;
        //re: time in motion
        private float _moveTime;

        /// <summary>
        /// The optional extras are direction, a role to skip, a suggested bounce rate and a bounce
        /// count; any missing slot falls back to the default given here.
        /// </summary>
        public override void onInit()
        {
            rTrans.right = _exData.getVal<Vector3>(0, _skill.rRole.rTrans.right);
            Game_Role skipRole = _exData.getVal<Game_Role>(1, null);

            float power = _skill.rRunData.getProp(eRoleSkillPropType.power);
            float suggestBounceRate = _exData.getVal<float>(2, _bounceRate);
            // With rate 0.6, 0.1 per power and power 2, the bounce chance is 0.8.
            _curBounceRate = suggestBounceRate + _bounceRatePerPower * power;

            _bounceCount = _exData.getVal<int>(3, 1);

            float _speed_x = _skill.rRunData.getProp(eRoleSkillPropType.speed_x);
            float speedFactor = (1 + _speed_x) * _speed;

            // A divided ball is one spawned from another: the skill has divide and a skipRole was
            // passed. It gets a smaller hit box and scale and cannot pierce.
            bool isDivided = false;
            //re: used for divide the skill result
            if (_skill.rRunData.getPropInt(eRoleSkillPropType.divide) > 0 &&
                skipRole != null)
            {
                isDivided = true;
            }

            float size = _skill.rRunData.getProp(eRoleSkillPropType.size);
            float checkSize = _checkSize * (1 + size);
            if (isDivided)
            {
                checkSize = checkSize * Vals.Inst._exVals._divideCheckSize;
            }

            float setScale = 1 + size;
            if (isDivided)
            {
                setScale *= Vals.Inst._exVals._divideScale;
            }

            _trans.localScale *= setScale;

            //re: the current pierce value
            rwCurPierce = _skill.rRunData.getPropInt(eRoleSkillPropType.pierce);
            if (isDivided)
            {
                rwCurPierce = 0;
            }

            eLayer layer = _caster.getOppositeLayerE();

            System.Collections.IEnumerator tempBounceMove = null;
            //re: the attack logic function
            Action<float, Vector3, float> atk = (flyLen, dir, moveTime) =>
            {//re: the flyLen is the distance from last time
                //re: find one of the targets
                Game_Role[] targets = _skill.getTargetListByForward(layer, _trans.position,
                    checkSize, dir, flyLen);
                if (targets.Length == 0)
                    return;
                // inspect is hit or not
                for (int i = 0; i < targets.Length; i++)
                {
                    Game_Role role = targets[i];
                    if (role == null || !role.rIsAlive)
                        continue;
                    if (role == skipRole)
                        continue;
                    //re：取得实例ID
                    int roleID = role.GetInstanceID();
                    // -1 means never hit; an entry only blocks a role while less than _checkTime
                    // of move time has passed since its last hit.
                    float lastTime = _hitList.getVal(roleID, -1);
                    if (lastTime > 0)
                    {
                        if ((moveTime - lastTime) < _checkTime)
                        {//re: When the time is less than the invincible time,
                         //re: maintain the currently hit object to return.
                            continue;
                        }
                    }

                    #region 命中记录与穿透计数
                    _hitList[roleID] = moveTime;
                    onHit(this, rTrans.position, role);
                    // Pierce drops at most once per frame, so several roles hit in the same frame
                    // cost a single pierce.
                    if (rIsNewHitFrame)
                    {
                        --rwCurPierce;
                        lastHitFrame = Time.frameCount;
                    }
                    // At a pierce of 0 the first counted hit makes it -1 and ends the ball. Any
                    // roles left in this call are skipped.
                    if (rwCurPierce < 0)
                    {// end the attack
                        if (tempBounceMove != null)
                        {
                            StopCoroutine(tempBounceMove);
                        }

                        onEnd(this, _trans.position);
                        gameObject.safeDestory();
                        return;
                    }
                    #endregion

                }
            };

            //re: the get the ball center
            rTrans.position += new Vector3(0, _checkSize, 0);
            // The starting height is the peak that the move curve scales in every later bounce.
            _flyHeight = _trans.position.y;

            _flyDis = _skill.rRunData.getProp(eRoleSkillPropType.atkDis);
            System.Collections.IEnumerator ieEnu;
            // The handle is kept so that atk can stop the running bounce once pierce runs out.
            tempBounceMove = ieEnu = coBounce(atk, speedFactor, true);
            StartCoroutine(ieEnu);
        }

        //re: bouncy motion logic======
        /// <param name="startMiddle">start the motion from the middle of the flight curve</param>
        IEnumerator coBounce(Action<float, Vector3, float> attackFun, float speedFactor, bool startMiddle)
        {
            float moveDis = 0;

            //re: direction of motion
            Vector3 dir = _exData.getVal<Vector3>(0, _skill.rRole.rTrans.right);
            dir.y = 0;
            rTrans.right = dir;

            Vector3 startPos = rTrans.position;
            Vector3 curPos = startPos;

            // The first flight starts at the top of the arc, so it covers only half the distance;
            // progress is mapped into the 0.5 to 1 range to match.
            float flyDis = startMiddle ? _flyDis / 2 : _flyDis;
            // Calculate the target position
            Vector3 endPos = (startPos + dir * flyDis).fitOnTerrain(float.MinValue);
            endPos.y += _checkSize;
            while (moveDis < flyDis)
            {
                // This leaves the motion, so the ball stops after onEnd.
                if (_caster == null || !_caster.rIsAlive)
                {//re: if there is no caster availablity,
                 //re:end the skill or delete the automatic object
                    onEnd(this, rTrans.position);
                    gameObject.safeDestory();
                    yield break;
                }

                float fDistance = speedFactor * Glb.rGameDTime;
                _moveTime += Glb.rGameDTime;
                curPos = curPos + dir * fDistance;
                moveDis += fDistance;
                float progress = startMiddle ? moveDis / 2 / flyDis + 0.5f : moveDis / flyDis;
                curPos.y = _moveCurve.Evaluate(progress) * _flyHeight;

                //re: attack ==
                attackFun(fDistance, rTrans.right, _moveTime);

                //re: transform show
                rTrans.position = curPos;
                yield return null;
            }
            rTrans.position = endPos;
            // A non-positive _curBounceRate always passes checkRate, so the bounce count alone
            // limits the bounces.
            if (checkRate() && _bounceCount > 0)
            {
                --_bounceCount;
                Ex.fmod_play("", _sndBounce, endPos, null);
                // Each bounce runs a full arc from the landing point, using the same hit list and
                // the same move time.
                yield return coBounce(attackFun, speedFactor, false);
                yield break;
            }

            _caster.notify("msg_on_flyEnd", _caster, _target, _skill, this);
            if (_scaleFadeTime > 0 && transform != null)
            {
                endPos = rTrans.position + dir * flyDis;
                endPos.y = 0;
                transform.DOMove(endPos, _scaleFadeTime);
                transform.DOScale(0, _scaleFadeTime).OnComplete(
                    () =>
                    {
                        selfEnd();
                    });
            }
            else
            {

                endPos = rTrans.position;
                endPos.y = 0;
                rTrans.position = endPos; ;
                rTrans.right = Vector3.right;
                //re: call the game object functrion to end the skill
                selfEnd();
            }
        }

        //re: check if to rebound
        bool checkRate()
        {
            // Returns true with a chance equal to the rate; rates of 1 or more always bounce.
            if (_curBounceRate > 0 &&
                UnityEngine.Random.Range(0f, 1f) > _curBounceRate)
            {
                return false;
            }
            return true;
        }
    }
}
