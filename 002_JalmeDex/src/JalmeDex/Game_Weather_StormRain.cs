/*
 * Runs a storm made of a screen-space cloud layer in three parallax bands, a rain effect that
 * follows the camera, and repeated lightning waves around the player. start moves the cloud root
 * under the front screen canvas, slides it down into view and launches the lightning coroutine.
 * Update scrolls every band each frame, wrapping clouds over a horizontal range and adding a push
 * from sideways camera motion. end stops the audio and coroutine, slides the clouds back up, and
 * destroys the object when that slide finishes. The cloud tween is kept in the shared Vals.RtRef
 * table under "clouds", so a later start or end kills one still running.
 */
namespace JalmeDex {
    using CommonCode;
    using DG.Tweening;
    using DG.Tweening.Core;
    using DG.Tweening.Plugins.Options;
    using FMODUnity;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    public class Game_Weather_StormRain : MonoBehaviour, IGame_Weather {
        [SerializeField]
        private RectTransform _cloudsRoot;
        [SerializeField]
        private Transform _frontTrans;
        [SerializeField]
        private Transform _mediumTrans;
        [SerializeField]
        private Transform _backTrans;
        [SerializeField]
        private float _frontCloudsSpeedX = 1f;
        [SerializeField]
        private float _mediumCloudsSpeedX = 0.5f;
        [SerializeField]
        private float _backCloudsSpeedX = 0.25f;
        [SerializeField]
        private float _baseCloudSpeed = 10f;
        /// <summary>
        /// A cloud that passes either bound is shifted by the full range width, which is 3200 with
        /// these defaults.
        /// </summary>
        [SerializeField]
        private ValMinMax _xLoopRange = new ValMinMax(-1600f, 1600f);
        /// <summary>
        /// Converts sideways camera motion into extra cloud speed that is shared by all bands.
        /// </summary>
        [SerializeField]
        private float _camAddSpeed = 30f;
        [Header("---rain---"), SerializeField]
        private Transform _rainTrans;
        [SerializeField]
        private Vector3 _offsetOnPlayer;
        [Header("---light---"), SerializeField]
        private RefGameObject[] _fxLightling;
        [SerializeField]
        private ValMinMax _hitDisToPlayer;
        [SerializeField]
        private ValMinMax _waveNum;
        /// <summary>
        /// Besides the random gap between waves, its max is the fixed delay before the first wave.
        /// </summary>
        [SerializeField]
        private ValMinMax _waveInv;
        [SerializeField]
        private ValMinMax _fxInv;
        [SerializeField]
        private RefGameObject[] _fxLightlingInCloud;
        /// <summary>
        /// Used as two ranges, not a real rectangle: x..y bounds the local X of in-cloud flashes,
        /// and width..height bounds their local Y.
        /// </summary>
        [SerializeField]
        private Rect _lightlingArea;
        [EventRef]
        public string _audio;
        private Transform[] _frontCloudsList;
        private Transform[] _mediumCloudsList;
        private Transform[] _backCloudsList;
        /// <summary>
        /// Camera position from the previous Update, used to get per-frame camera motion.
        /// </summary>
        private Vector3 _lastCamPos;
        private List<Transform> _lightlingIndCloudList = new List<Transform>(0x10);

        /// <summary>
        /// Caches each band's children once, so only clouds present at Awake are scrolled.
        /// </summary>
        private void Awake() {
            this._frontCloudsList = new Transform[this._frontTrans.childCount];
            for (int i = 0; i < this._frontTrans.childCount; i++) {
                this._frontCloudsList[i] = this._frontTrans.GetChild(i);
            }
            this._mediumCloudsList = new Transform[this._mediumTrans.childCount];
            for (int j = 0; j < this._mediumTrans.childCount; j++) {
                this._mediumCloudsList[j] = this._mediumTrans.GetChild(j);
            }
            this._backCloudsList = new Transform[this._backTrans.childCount];
            for (int k = 0; k < this._backTrans.childCount; k++) {
                this._backCloudsList[k] = this._backTrans.GetChild(k);
            }
        }

        private IEnumerator coLightlingStorm() {
            yield return new WaitForSeconds(this._waveInv._max);
            while (true) {
                if (!Game_Level.rIsInLevel) {
                    yield break;
                }
                // While there is no player, polls again every frame without starting a wave.
                if (Game_Level.rwInst.rPlayer == null) {
                    yield return null;
                } else {
                    Vector3 targetPos = Game_Level.rwInst.rPlayer.rTrans.position;
                    // Picks a strike point at a random heading around the Y axis and a random
                    // distance from the player, lifted 0.25 above the player's height.
                    Vector3 offset = Ex.rotateY(Vector3.forward, UnityEngine.Random.Range(-180f, 180f));
                    offset *= this._hitDisToPlayer.RandVal;
                    targetPos += offset;
                    targetPos.y += 0.25f;
                    int fxNum = this._waveNum.RandValI;
                    for (int i = 0; i < fxNum; i++) {
                        RefGameObject prefab = Ex.randGet<RefGameObject>(this._fxLightling, null);
                        // Re-checked before each strike because the player can disappear during
                        // the waits inside this loop; targetPos stays fixed for the whole wave.
                        if (Glb<Game_Level>.hasInst && (Game_Level.rwInst.rPlayer != null)) {
                            UnityEngine.Object.Instantiate<GameObject>(prefab.loaded, targetPos, Quaternion.identity);
                            float fX = UnityEngine.Random.Range(this._lightlingArea.x, this._lightlingArea.y);
                            float fY = UnityEngine.Random.Range(this._lightlingArea.width, this._lightlingArea.height);
                            // Each ground strike is paired with a flash placed at a random local
                            // position under the cloud root.
                            Transform tTrans = UnityEngine.Object.Instantiate<GameObject>(Ex.randGet<RefGameObject>(this._fxLightlingInCloud, null).loaded).transform;
                            tTrans.SetParent(this._cloudsRoot);
                            tTrans.localScale = Vector3.one;
                            tTrans.localEulerAngles = Vector3.zero;
                            tTrans.localPosition = new Vector3(fX, fY);
                            yield return new WaitForSeconds(this._fxInv.RandVal);
                        }
                    }
                    yield return new WaitForSeconds(this._waveInv.RandVal);
                }
            }
        }

        /// <summary>
        /// The audio channel is keyed by the object name, matching the one used in start.
        /// </summary>
        public void end(Action endFunc = null) {
            Ex.fmod_stop(base.name, -1f);
            Vector3 cloudPos = Vector3.zero;
            // Kills any running cloud tween so two tweens don't fight over the cloud position.
            Tweener tweener = Vals.RtRef["clouds"] as Tweener;
            if (tweener != null) {
                tweener.Kill(false);
            }
            // Tweens 0→1 over 2 s with ease-in, setting y = 150 × val; this lifts the cloud root
            // from 0 to 150 and keeps x and z at 0.
            tweener = DOTween.To(delegate {
                return 0f;
            }, delegate (float val) {
                cloudPos.y = 150f * val;
                this._cloudsRoot.anchoredPosition3D = cloudPos;
            }, 1f, 2f).SetEase(Ease.InQuad).OnComplete(delegate {
                Vals.RtRef.Remove("clouds");
                if (this != null) {
                    Ex_GameObject.safeDestory(base.gameObject);
                }
                if (endFunc != null) {
                    Ex.delayCallLite(0.1f, endFunc);
                }
            });
            Vals.RtRef["clouds"] = tweener;
            // Stops lightning from being spawned while the clouds slide away.
            base.StopAllCoroutines();
        }

        public void del() {
            if (this != null) {
                Ex_GameObject.safeDestory(base.gameObject);
            }
        }

        /// <summary>
        /// Moves every cloud along X by speed × smoothDeltaTime and wraps it. Example: with range
        /// −1600..1600, x 1605 becomes 1605 − 3200 = −1595.
        /// </summary>
        private void moveClouds(Transform[] cloudsList, float speed) {
            Vector3 translation = new Vector3(speed * Time.smoothDeltaTime, 0f, 0f);
            foreach (Transform cloud in cloudsList) {
                Vector3 localPosition = cloud.localPosition + translation;
                if (localPosition.x > this._xLoopRange._max) {
                    localPosition.x -= this._xLoopRange.Dis;
                } else if (localPosition.x < this._xLoopRange._min) {
                    localPosition.x += this._xLoopRange.Dis;
                }
                cloud.localPosition = localPosition;
            }
        }

        private void moveLightlings(float addCloudSpeed) {
        }

        /// <summary>
        /// The cloud root no longer sits under this object after start, so it has to be destroyed
        /// explicitly here.
        /// </summary>
        private void OnDestroy() {
            if (this._cloudsRoot != null) {
                Ex_GameObject.safeDestory(this._cloudsRoot.gameObject);
            }
        }

        public void start() {
            Ex.fmod_play(base.name, this._audio, new Vector3(), null);
            // After reparenting, scale and rotation are reset so the canvas transform does not
            // distort the clouds.
            this._cloudsRoot.SetParent(Glb<Ex_ScreenFront>.Inst.rRectTrans);
            this._cloudsRoot.localScale = Vector3.one;
            this._cloudsRoot.localEulerAngles = Vector3.zero;
            // Clouds start 150 above their resting point, and the 1→0 tween brings them down to y
            // 0 over 2 s with ease-out.
            Vector3 cloudPos = new Vector3(0f, 150f, 0f);
            Tweener tweener = Vals.RtRef["clouds"] as Tweener;
            if (tweener != null) {
                tweener.Kill(false);
            }
            tweener = DOTween.To(delegate {
                return 1f;
            }, delegate (float val) {
                cloudPos.y = 150f * val;
                this._cloudsRoot.anchoredPosition3D = cloudPos;
            }, 0f, 2f).SetEase(Ease.OutQuad).OnComplete(delegate {
                // Only the shared key is cleared; the clouds stay on screen.
                Vals.RtRef.Remove("clouds");
            });
            Vals.RtRef["clouds"] = tweener;
            base.StartCoroutine(this.coLightlingStorm());
        }

        private void Update() {
            if (Glb<Game_Level>.hasInst && Glb<Game_CamMgr>.hasInst) {
                Vector3 rLookPos = Glb<Game_CamMgr>.Inst.rLookPos;
                rLookPos += this._offsetOnPlayer;
                this._rainTrans.position = rLookPos;
                Vector3 camPos = Glb<Game_CamMgr>.Inst.rTrans.position;
                Vector3 camMove = camPos - this._lastCamPos;
                // The implicit Vector3→Vector4 conversion sets w to 0, so the matrix rotates the
                // motion into camera-local axes without translating it; x is then sideways
                // movement from the camera's point of view.
                Vector4 localCamMove = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * camMove;
                // Within 0.618 s of the time stored under "camRot" (0 when that key is missing),
                // the sideways push is cut to a tenth.
                if ((Time.realtimeSinceStartup - Ex.getVal<float>(Vals.RtRef, "camRot", 0f, false)) < 0.618f) {
                    localCamMove.x *= 0.1f;
                }
                // Example: with _camAddSpeed 30 and a local x move of 0.05, the push is −30 × 0.05
                // × 10 = −15, so clouds move against the camera.
                float camSpeedAdd = -this._camAddSpeed * localCamMove.x * 10f;
                this._lastCamPos = camPos;
                // With the defaults, base speeds are 10, 5 and 2.5 per second for the front,
                // medium and back bands, and each band gets the same camera push.
                this.moveClouds(this._frontCloudsList, (this._baseCloudSpeed * this._frontCloudsSpeedX) + camSpeedAdd);
                this.moveClouds(this._mediumCloudsList, (this._baseCloudSpeed * this._mediumCloudsSpeedX) + camSpeedAdd);
                this.moveClouds(this._backCloudsList, (this._baseCloudSpeed * this._backCloudsSpeedX) + camSpeedAdd);
            }
        }
    }
}
