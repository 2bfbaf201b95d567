/*
 * Animates a dropped icon in two tween phases and then destroys it. On creation it registers its
 * GameObject and moves itself under the 3D-world UI rect. A drop phase (initDrop, or Fly to re-run
 * it) moves the root in a straight line to a target while the child image arcs upward and spins.
 * When that tween completes, flyToTop shakes the camera, waits, then moves the icon onto a
 * top-right anchor while scaling it, and destroys it. The phases share _tween, which StopFly and
 * OnDestroy kill.
 */
using CommonCode;
using DG.Tweening;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;


namespace Season7 {
    /// <summary>
    /// 掉落飞星的icon
    /// </summary>
    public class DropStarIcon : MonoBehaviour {
        /// <summary>
        /// Its transform is the image that arcs and spins locally while the root travels the
        /// straight path.
        /// </summary>
        public SpriteRenderer sr;

        /// <summary>
        /// 小球出现位置到玩家的高度偏移
        /// </summary>
        public float yOffSet = 1f;

        /// <summary>
        /// 预制体的实际大小
        /// </summary>
        public float pSize = 80f;

        [SerializeField] private GameObject _spFx;
        /// <summary>
        /// Camera shake settings passed to hitShake the moment the drop tween completes.
        /// </summary>
        [SerializeField] private UnityEngine.Vector3 _dropShakePower;
        [SerializeField] private float _dropShakeTime = 0.6f;
        [SerializeField] private int _dropShakeRate = 20;
        /// <summary>
        /// Maps linear drop progress to the fraction of the distance covered. If it returns 0.5 at
        /// val 0.5, the root sits midway.
        /// </summary>
        [SerializeField] private AnimationCurve _dropCurve;
        /// <summary>
        /// Scale factor is _flyScaleCurve(rate) * Dis + _min, times the original scale. For
        /// example, curve 1, Dis 0.5 and _min 0.8 give 1.3 times.
        /// </summary>
        [SerializeField] private CommonCode.ValMinMax _flyScale;
        [SerializeField] private AnimationCurve _flyScaleCurve;
        /// <summary>
        /// Peak extra local height during the move to the top-right anchor, shaped by the default
        /// curve.
        /// </summary>
        [SerializeField] private float _flyHeight = 1024f;

        private Transform _trans;
        private Transform _imgTrans;
        /// <summary>
        /// Holds whichever phase's tween is current, so it can be killed.
        /// </summary>
        private Tweener _tween;

        void Awake() {
            CommonCode.Glb.gcReg(gameObject);
            _trans = transform;
            _imgTrans = sr.transform;
            _trans.SetParent(JalmeDex.Ui_3dWorld.Inst.rRectTrans);
        }

        /// <summary>
        /// Kills the running tween so its callbacks stop writing to this object's transforms.
        /// </summary>
        void OnDestroy() {
            CommonCode.Glb.gcRemove(gameObject);

            if (_tween != null) {
                _tween.Kill();
            }
        }

        #region get;set;

        public Transform rTrans {
            get { return _trans; }
        }

        #endregion

        #region 初识化

        /// <summary>
        /// 初始化掉宝
        /// </summary>
        /// <param name="dropPos">掉落位置</param>
        public void initDrop(UnityEngine.Vector3 dropPos, bool useSpFx = false) {
            // The raised target is stored so a later Fly() reuses it.
            dropPos.y += yOffSet;
            _dropPos = dropPos;
            _spFx.to(useSpFx);

            // Start and displacement are captured once, so each step sets startPos + disVec * rate
            // rather than accumulating.
            UnityEngine.Vector3 startPos = _trans.position, disVec = dropPos - startPos;
            UnityEngine.Vector3 iconPos = _imgTrans.localPosition;
            float startHeight = iconPos.y;

            var vals = Vals.Inst;

            _imgTrans.localEulerAngles = new UnityEngine.Vector3(15, CommonCode.Ex.rand(30f));
            UnityEngine.Vector3 curAngles = _imgTrans.localEulerAngles;
            // The getter only supplies the start value. val runs 0 to 1 linearly over 0.6 seconds,
            // and completion chains into flyToTop.
            _tween = DOTween.To(() => { return 0f; }, (float val) => {
                float rate = _dropCurve.Evaluate(val);
                _trans.position = startPos + disVec * rate;
                // The arc is driven by the curved rate, not raw val, so the height peak follows
                // the ground movement.
                iconPos.y = startHeight + vals._curves._defCurve.Evaluate(rate) * vals._dropIconFlyHeight;
                _imgTrans.localPosition = iconPos;

                // Three full turns across the tween. At val 0.5, z is -540.
                curAngles.z = -1080 * val;
                _imgTrans.localEulerAngles = curAngles;
            }, 1f, 0.6f).SetEase(Ease.Linear).OnComplete(flyToTop);
        }

        #endregion

        #region 停止飞行

        /// <summary>
        /// 停止飞行
        /// </summary>
        public void StopFly() {
            if (_tween != null) {
                _tween.Kill();
                _tween = null;
            }
        }

        #endregion

        #region 重新飞行

        private UnityEngine.Vector3 _dropPos;

        /// <summary>
        /// If initDrop never ran, _dropPos is the zero vector.
        /// </summary>
        public void Fly() {
            Fly(_dropPos);
        }

        public void Fly(UnityEngine.Vector3 dropPos) {
            // Killing first keeps two tweens from writing the same transform.
            StopFly();
            _dropPos = dropPos;
            UnityEngine.Vector3 startPos = _trans.position, disVec = _dropPos - startPos;
            UnityEngine.Vector3 iconPos = _imgTrans.localPosition;
            float startHeight = iconPos.y;

            var vals = Vals.Inst;

            _imgTrans.localEulerAngles = new UnityEngine.Vector3(15, CommonCode.Ex.rand(30f));
            UnityEngine.Vector3 curAngles = _imgTrans.localEulerAngles;
            _tween = DOTween.To(() => { return 0f; }, (float val) => {
                float rate = _dropCurve.Evaluate(val);
                _trans.position = startPos + disVec * rate;
                iconPos.y = startHeight + vals._curves._defCurve.Evaluate(rate) * vals._dropIconFlyHeight;
                _imgTrans.localPosition = iconPos;

                curAngles.z = -1080 * val;
                _imgTrans.localEulerAngles = curAngles;
            }, 1f, 0.6f).SetEase(Ease.Linear).OnComplete(flyToTop);
        }

        #endregion

        #region 飞到屏幕右上角

        private void flyToTop() {
            Glb<Game_CamMgr>.Inst.hitShake(_dropShakeTime, _dropShakePower, _dropShakeRate, null, true);

            CommonCode.Ex.delayCall(this, 0.6f, () => {
                UnityEngine.RectTransform rRightTop = Ex_FlyPosList.Inst.rLootTimePos;
                //将所有节点放到rRightTop下
                var vals = Vals.Inst;
                // The parent setter keeps the world position, so localPosition becomes the offset
                // from the anchor. Tweening it toward zero lands the icon on the anchor.
                _trans.parent = rRightTop;
                UnityEngine.Vector3 startPos = _trans.localPosition, oriScale = _trans.localScale;
                float totalLen = startPos.magnitude;
                // val runs 1 to 0, so rate runs 1 to 0. With startPos (400,300,0), totalLen is
                // 500; at val 0.25, vec is (100,75) and rate is 0.25.
                _tween = DOTween.To(() => { return 1f; }, (float val) => {
                    UnityEngine.Vector3 vec = startPos * val;
                    float rate = vec.magnitude / totalLen;
                    vec.y += vals._curves._defCurve.Evaluate(rate) * _flyHeight;
                    _trans.localPosition = vec;

                    float curScale = _flyScaleCurve.Evaluate(rate) * _flyScale.Dis + _flyScale._min;
                    UnityEngine.Vector3 curVec = oriScale * curScale;
                    _trans.localScale = curVec;
                }, 0f, 0.6f).SetEase(Ease.InOutSine).OnComplete(() => {
                    //销毁该节点
                    gameObject.safeDestory();
                });
            });
        }

        /// <summary>
        /// After one second, moves from the current position to the player's centre, re-read each
        /// step so it follows a moving player. With no player, it heads 10 units above its start.
        /// </summary>
        void flyToPlayer() {
            CommonCode.Ex.delayCall(this, 1.0f, () => {
                Game_Role player = Game_Level.rwInst.rPlayer;
                UnityEngine.Vector3 playerPos = player != null ? player.rCenterPos : _trans.position + UnityEngine.Vector3.up * 10f;
                UnityEngine.Vector3 startPos = _trans.position;
                var vals = Vals.Inst;
                _tween = DOTween.To(() => { return 1f; }, (float val) => {
                    if (player != null) {
                        playerPos = player.rCenterPos;
                    }

                    UnityEngine.Vector3 disVec = playerPos - startPos;
                    // At val 1 this is startPos, and at 0 it is playerPos. InCubic starts slowly
                    // and speeds up.
                    _trans.position = playerPos - disVec * val;
                }, 0f, 1f).SetEase(Ease.InCubic).OnComplete(() => {
                    //销毁该节点
                    gameObject.safeDestory();
                });
            });
        }

        #endregion
    }
}
