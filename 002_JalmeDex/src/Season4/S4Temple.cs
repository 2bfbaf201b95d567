/*
 * Drives a temple's activation sequence: camera move, sound, animation, explosion effects on a
 * delay, and camera restore, ending with a callback. Init has to run before Trigger, because it
 * hides the effects and saves the camera state tag that RestoreCamState switches back to. When
 * Game_SaveLoad.isSkipBossEnter is set, the callback fires at once and the camera is left alone,
 * while the sound, clips and effects still play. Otherwise the callback waits until the camera
 * restore and the end clip have been started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

using JalmeDex;
using Ex = JalmeDex.Ex;

namespace Season4
{
    public class S4Temple : MonoBehaviour
    {
        [NonSerialized]
        public Game_TileMap map;
        [NonSerialized]
        public Data_Level dataLevel;
        public GameObject selectEffect;
        public GameObject boomEffect;
        public GameObject ghostBoomEffect;
        public float boomDelay;
        public float ghostBoomDelay = 1.1f;
        [SerializeField]
        Animator _ani;
        [SerializeField]
        string _triggerClip = "shendian_jihuo";
        [SerializeField]
        string _endClip = "shendian_tc";

        [Header("音效")]
        [FMODUnity.EventRef]
        public string _sndActive;
        public Season2.CameraLookState openCamSet;
        string _cameraOldStateTag;
        public void Init()
        {
            selectEffect.SetActive(false);
            boomEffect.SetActive(false);
            ghostBoomEffect.SetActive(false);
            _cameraOldStateTag = Glb<Game_CamMgr>.Inst.rCurStateTag;
        }
        public void Trigger(Action onFinish)
        {
            StartCoroutine(DoTrigger(onFinish));
        }
        IEnumerator DoTrigger(Action onFinish)
        {
            if (Game_SaveLoad.isSkipBossEnter)
            {
                onFinish?.Invoke();
                yield return new WaitForSeconds(0.3f);
                Ex.fmod_play("", _sndActive, default, null);
                _ani.Play(_triggerClip);
                // Both effect delays are scheduled after the 0.3 s wait, at the moment the trigger
                // clip starts, not when Trigger is called.
                CommonCode.Ex.delayCall(this, boomDelay, () =>
                {
                    boomEffect.SetActive(true);
                });
                CommonCode.Ex.delayCall(this, ghostBoomDelay, () =>
                {
                    ghostBoomEffect.SetActive(true);
                });
                yield return new WaitForSeconds(1);
                _ani.Play(_endClip);
            }
            else
            {
                SetCameraState(openCamSet);
                yield return new WaitForSeconds(0.3f);
                Ex.fmod_play("", _sndActive, default, null);
                _ani.Play(_triggerClip);
                CommonCode.Ex.delayCall(this, boomDelay, () =>
                {
                    boomEffect.SetActive(true);
                });
                CommonCode.Ex.delayCall(this, ghostBoomDelay, () =>
                {
                    ghostBoomEffect.SetActive(true);
                });
                yield return new WaitForSeconds(1);
                RestoreCamState();
                _ani.Play(_endClip);
                // Invoked last on this path, so the caller resumes only after the camera restore
                // has been requested and the end clip started.
                onFinish?.Invoke();
            }
        }
        /// <summary>
        /// Applies the opening camera alone, without the rest of the sequence or a restore.
        /// </summary>
        public void TestCamera()
        {
            SetCameraState(openCamSet);
        }
        /// <summary>
        /// Points the camera at camState.lookPoint and switches to camState.stateTag. time goes
        /// through as the transition duration, -1 by default.
        /// </summary>
        public void SetCameraState(Season2.CameraLookState camState, float time = -1)
        {
            Glb<Game_CamMgr>.Inst.SetLookTrans(transform, camState.lookPoint);
            Glb<Game_CamMgr>.Inst.changeCamState(camState.stateTag, duration: time);
        }
        /// <summary>
        /// Does nothing when the level has no player. Otherwise it looks back at the player and
        /// switches to the state tag saved by Init.
        /// </summary>
        public void RestoreCamState(float time = -1)
        {
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                Glb<Game_CamMgr>.Inst.SetLookTrans(transform, player.transform);
                Glb<Game_CamMgr>.Inst.changeCamState(_cameraOldStateTag, duration: time);
            }
        }
    }
}
