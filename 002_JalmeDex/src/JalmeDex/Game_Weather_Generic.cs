/*
 * Plays weather audio on the "weather" channel when started, and each frame moves an optional
 * particle transform to the camera look position plus an offset. end stops that audio, destroys
 * the object and can notify the caller. del only destroys the object, leaving the audio and
 * callback untouched.
 */
namespace JalmeDex {
    using CommonCode;
    using FMODUnity;
    using System;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    public class Game_Weather_Generic : MonoBehaviour, IGame_Weather {
        [Header("---par---"), SerializeField]
        private Transform _parTrans;
        [SerializeField]
        private Vector3 _offsetOnPlayer;
        [EventRef]
        public string _audio;

        public void end(Action endFunc = null) {
            // Unity's overloaded equality makes calls on an already destroyed component do nothing
            // here.
            if (this != null) {
                Ex.fmod_stop("weather", -1f);
                Ex_GameObject.safeDestory(base.gameObject);
                if (endFunc != null) {
                    // The callback runs 0.1 s later, after the destroy issued above, not right
                    // away.
                    Ex.delayCallLite(0.1f, endFunc);
                }
            }
        }

        public void del() {
            if (this != null) {
                Ex_GameObject.safeDestory(base.gameObject);
            }
        }

        public void start() {
            Ex.fmod_play("weather", this._audio, new Vector3(), null);
        }

        private void Update() {
            if (Glb<Game_Level>.hasInst && Glb<Game_CamMgr>.hasInst) {
                Vector3 rLookPos = Glb<Game_CamMgr>.Inst.rLookPos;
                rLookPos += this._offsetOnPlayer;
                if (this._parTrans != null) {
                    this._parTrans.position = rLookPos;
                }
            }
        }
    }
}
