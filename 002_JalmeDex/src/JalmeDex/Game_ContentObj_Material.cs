/*
 * Pickup point that the player selects by standing near it. init stores the effect prefabs, touch
 * time and callback and spawns a background effect. It must run before run, because coRun and
 * startCountDown use the values init stores. run starts the coRun polling coroutine, and stop or
 * OnDestroy cancels it. While the player stays within _checkRadius on the horizontal plane, coRun
 * adds up game time and moves a check effect around the object. Once that time exceeds the touch
 * time, the callback is invoked with this object. Leaving the range resets the progress.
 */
using UnityEngine;
using System.Collections;
using System;
using CommonCode;

namespace JalmeDex
{
    public class Game_ContentObj_Material : MonoBehaviour
    {
        [SerializeField] float _parDisToCenter;
        /// <summary>
        /// The radius is static, so all instances share one value; it is compared in squared form,
        /// so 1.5 means a squared horizontal distance under 2.25.
        /// </summary>
        static float _checkRadius = 1.5f;  
        [SerializeField] float _fxBackYOffset = 0.5f;
        float _parStartAngle = -45;

        RefGameObject _fxCompletePfb;
        RefGameObject _fxCheckPfb;
        Game_Fx _fxCheck;
        Game_Fx _fxBack;
        Transform _rTrans;
        Action<Game_ContentObj_Material> _event;
        float _touchTime;
        System.Collections.IEnumerator _coRun;
        public void init(float time, RefGameObject fxCheck, RefGameObject fxComplete, RefGameObject fxBack, Action<Game_ContentObj_Material> action)
        {
            _rTrans = gameObject.transform;
            _event = action;
            Vector3 pos = transform.position.fitOnTerrain();
            pos.y += _fxBackYOffset;
            var go = Instantiate(fxBack.loaded, pos, Quaternion.identity);
            // Parenting ties the background effect's lifetime to this object.
            go.transform.parent = transform;
            _fxBack = go.GetComponent<Game_Fx>();
            _fxCheckPfb = fxCheck;
            _fxCompletePfb = fxComplete;
            _touchTime = time;
        }
        public void run()
        {
            _coRun = coRun();
            StartCoroutine(_coRun);
        }

        void OnDestroy()
        {
            stop();
        }

        public void stop()
        {
            if (_coRun != null)
                StopCoroutine(_coRun);
            _coRun = null;

            if (_fxCheck != null)
                _fxCheck.end();
            _fxCheck = null;
        }

        IEnumerator coRun()
        {
            bool inRange = false;
            // Time left before the next range check. Leaving range sets a 0.5 s wait and entering
            // sets 0.2 s. While the player stays in range no wait is set, so checks run every
            // frame.
            float checkStamp = 0;
            float checkInv1 = 0.5f;
            float checkInv2 = 0.2f;
            Game_Role player = Game_Level.rwInst.rPlayer;
            // Time spent in range, compared against _touchTime and reset to zero when the player
            // leaves.
            float timeStamp = 0;
            while (true)
            {
                if (inRange)
                {
                    timeStamp += Glb.rGameDTime;
                    // Progress is passed as a fraction: 1 s into a 2 s touch time gives 0.5.
                    startCountDown(timeStamp / _touchTime);
                    if (timeStamp > _touchTime)
                    {
                        finishChoosing();
                        yield break;
                    }
                }

                if (checkStamp > 0)
                {
                    checkStamp -= Glb.rGameDTime;
                }
                else
                {
                    if (isInRange(player))
                    {
                        if (!inRange)
                        {
                            inRange = true;
                            checkStamp = checkInv2;
                        }
                    }
                    else
                    {
                        inRange = false;
                        checkStamp = checkInv1;
                        timeStamp = 0;
                        endCountDown();
                    }
                }

                yield return null;
            }
        }

        bool isInRange(Game_Role player)
        {
            if (player == null || !player.rIsAlive)
                return false;
            var dir = transform.position - player.rTrans.position;
            dir.y = 0;
            // The y difference was dropped above, so only horizontal distance counts.
            return dir.sqrMagnitude < _checkRadius * _checkRadius;
        }

        void startCountDown(float val)
        {
            val= Mathf.Clamp(val,0, 1);
            Vector3 pos = new Vector3(_parDisToCenter, 0);
            // The angle starts at _parStartAngle and sweeps a full turn as progress goes from 0 to
            // 1; at 0.5 it is -180 - 45 = -225 degrees.
            pos = pos.rotateY(-360 * val + _parStartAngle);
            var targetPos = (_rTrans.position + pos).fitOnTerrain();
            if (_fxCheck == null)
            {
                _fxCheck = Instantiate(_fxCheckPfb.loaded, targetPos, Quaternion.identity).GetComponent<Game_Fx>();
            }
            else
            {
                _fxCheck.gameObject.SetActive(true);
                _fxCheck.transform.position = targetPos;
            }
        }

        void endCountDown()
        {
            if (_fxCheck != null)
                _fxCheck.gameObject.SetActive(false);
        }

        void finishChoosing()
        {
            if (_fxCheck != null)
                _fxCheck.end();
            _fxCheck = null;
            _coRun = null;
            // The coroutine handle is cleared before the callback runs, so a later stop does not
            // try to stop this finished coroutine.
            _event(this);
        }
    }
}
