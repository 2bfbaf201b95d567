/*
 * Lets the player drag a layered UI scene around and then settle it on one of several preset layer
 * states. Dragging moves `root` directly, clamped to a rectangle, with its z interpolated between
 * preset poses and the current zone pushed live to the layers and the global light. On release, a
 * target state is picked and queued through `Apply`, and `Update` hands it to `DoApply`, which
 * tweens `root` and the four layer transforms with DOTween. `Init`, `InitToBox`,
 * `ScrollMoveToLayer` and `ScrollMoveToBox` are outside entry points that set `_index` and jump or
 * scroll to a layer. `CalBoundSize` derives `_hideMinX`, which can widen the left limit used by
 * `ClampPos`.
 */
using DG.Tweening;
using Season2;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season3 
{
    public class BossTreeDragController : ASingleton<BossTreeDragController>, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Multiplier on the pointer delta per frame; with delta (10, 0), speed 100 and a 0.016 s
        /// frame, root moves 16 units in x.
        /// </summary>
        public float speed = 100;
        /// <summary>
        /// Minimum vertical swipe, scaled by Screen.height / 1080, for an autoNext step in
        /// OnEndDrag; at 2160 px tall, 20 becomes 40.
        /// </summary>
        public float checkDisY = 20;
        /// <summary>
        /// Vertical distance from the press point, scaled the same way, that releases the y lock
        /// during a drag.
        /// </summary>
        public float scrollDisY = 20;

        public Animator rootAni;
        public RectTransform root;

        /// <summary>
        /// Preset poses indexed by layer. OnDrag reads Length - 2, so at least two entries are
        /// needed, and its zone search expects root.pos.y to fall as the index rises.
        /// </summary>
        public BossTreeDragState[] dragStates = new BossTreeDragState[3];
        public BossLayer1 layer1;
        public BossLayer2 layer2;
        public BossLayer3 layer3;
        public BossLayer4 layer4;

        /// <summary>
        /// Extra x overshoot allowed only while dragging; DoApply clamps without it, so the release
        /// pulls root back inside the bounds.
        /// </summary>
        public float xSpring = 100;
        /// <summary>
        /// leftBottom and rightTop bound root's anchored x and y; y never gets the spring
        /// allowance.
        /// </summary>
        public Vector2 leftBottom;
        public Vector2 rightTop;

        /// <summary>
        /// When true, each drag starts with vertical motion ignored until the pointer strays
        /// scrollDisY from the press point.
        /// </summary>
        public bool lockY = true;
        public bool autoNext = false;
        /// <summary>
        /// Index of the settled layer; it is the starting point for autoNext steps and the value
        /// DoApply passes to RefreshLayerShow.
        /// </summary>
        private int _index;

        /// <summary>
        /// Set by Init, InitToBox and ScrollMoveToBox so that Start does not override a layer
        /// chosen before it runs.
        /// </summary>
        private bool _hasInit = false;

        /// <summary>
        /// Left limit from CalBoundSize; ClampPos uses the smaller of this and leftBottom.x.
        /// </summary>
        public float _hideMinX = 0;

        /// <summary>
        /// Pending target consumed by the next Update; when several Apply calls happen in one
        /// frame, only the last one takes effect.
        /// </summary>
        BossTreeDragState _toState = null;
        bool _directToState = false;

        private void OnEnable()
        {
            rootAni.Play("xh");
        }

        public void Shake()
        {
            rootAni.Play("shake");
        }

        public void StopShake()
        {
            rootAni.CrossFade("shakeFade",0.1f);
        }

        bool _lockedY;
        /// <summary>
        /// Re-locks y at the start of every drag; OnDrag may unlock it.
        /// </summary>
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            _lockedY = true;
        }

        /// <summary>
        /// Editor command that copies the four layers' current positions and rotations into every
        /// entry of dragStates alike, leaving each state's root pose untouched.
        /// </summary>
        [ContextMenu("读取当前所有层属性")]
        void ReadAllLayers()
        {
            for (int i = 0; i < dragStates.Length; i++)
            {
                var state = dragStates[i];
                state.layer1.pos = layer1.rectTransform.anchoredPosition3D;
                state.layer1.rotation = layer1.rectTransform.localEulerAngles;
                state.layer2.pos = layer2.rectTransform.anchoredPosition3D;
                state.layer2.rotation = layer2.rectTransform.localEulerAngles;
                state.layer3.pos = layer3.rectTransform.anchoredPosition3D;
                state.layer3.rotation = layer3.rectTransform.localEulerAngles;
                state.layer4.pos = layer4.rectTransform.anchoredPosition3D;
                state.layer4.rotation = layer4.rectTransform.localEulerAngles;
            }
        }

        /// <summary>
        /// With hasSpring, x may exceed both x bounds by xSpring; y is clamped the same way in both
        /// branches.
        /// </summary>
        Vector3 ClampPos(Vector3 pos, bool hasSpring)
        {
            // Example: with leftBottom.x -500, _hideMinX -800 and xSpring 100, a drag can reach x
            // -900, and a settle clamps it to -800.
            var xMin = Mathf.Min(_hideMinX,leftBottom.x);
            if (hasSpring)
            {
                if (pos.x < xMin - xSpring)
                {
                    pos.x = xMin - xSpring;
                }
                if (pos.y < leftBottom.y)
                {
                    pos.y = leftBottom.y;
                }

                if (pos.x > (rightTop.x + xSpring))
                {
                    pos.x = rightTop.x + xSpring;
                }
                if (pos.y > rightTop.y)
                {
                    pos.y = rightTop.y;
                }
            }
            else
            {
                if (pos.x < xMin)
                {
                    pos.x = xMin;
                }
                if (pos.y < leftBottom.y)
                {
                    pos.y = leftBottom.y;
                }

                if (pos.x > (rightTop.x))
                {
                    pos.x = rightTop.x;
                }
                if (pos.y > rightTop.y)
                {
                    pos.y = rightTop.y;
                }
            }
            return pos;
        }

        /// <summary>
        /// Moves root by the pointer delta, clamps it, works out the zone and z, and refreshes the
        /// layers for that zone without changing _index.
        /// </summary>
        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            var delta = eventData.delta;
            if (lockY)
            {
                if (_lockedY)
                {
                    var pressPos = eventData.pressPosition;
                    var pos = eventData.position;
                    // Scale relative to a 1080 px height, so the threshold grows with screen
                    // height.
                    var scale = Screen.height / (float)1080;
                    if (Mathf.Abs(pos.y - pressPos.y) > scrollDisY * scale)
                    {
                        _lockedY = false;
                    }
                }
                // Vertical motion stays zero until the threshold is crossed; once unlocked, it
                // stays unlocked for the rest of this drag.
                if (_lockedY)
                {
                    delta.y = 0;
                }
            }
            var pos1 = root.anchoredPosition3D;
            // Time.unscaledDeltaTime ignores Time.timeScale, so dragging still works while time is
            // scaled.
            pos1 = pos1 + (Vector3)delta * speed * Time.unscaledDeltaTime;
            var canCal = false;
            pos1 = ClampPos(pos1, true);
            var curLayer = -1;
            //计算当前处于哪个片区
            for (int i = 1; i < dragStates.Length; i++)
            {
                var cur = dragStates[i];
                var last = dragStates[i - 1];
                var y = cur.root.pos.y;
                var lastY = last.root.pos.y;
                // With state y values 600, 300 and 0: pos.y 500 is at least the midpoint 450,
                // giving zone 0; pos.y 100 is below both midpoints 450 and 150 and falls through
                // to the last zone.
                if (pos1.y >= (y + (lastY - y) * 0.5f))
                {
                    curLayer = i - 1;
                    var lastPos = last.root.pos;
                    var selfPos = cur.root.pos;
                    // Linear z between the pair's poses. For zone 0 with y 600 and 300, pos.y 500
                    // gives the fraction 1/3 of the way from z0 to z1. The two states need
                    // different y values for this division.
                    var z = (((pos1.y - lastPos.y) / (selfPos.y - lastPos.y)) * (selfPos.z - lastPos.z) + lastPos.z);
                    pos1.z = z;
                    canCal = true;
                    break;
                }
            }
            // No midpoint matched, so the last zone is used, with z taken from the last two
            // states; for pos.y 100 the fraction is 2/3.
            if (!canCal)
            {
                curLayer = dragStates.Length - 1;
                var lastPos = dragStates[dragStates.Length - 2].root.pos;
                var selfPos = dragStates[dragStates.Length - 1].root.pos;
                var z = (((pos1.y - lastPos.y) / (selfPos.y - lastPos.y)) * (selfPos.z - lastPos.z) + lastPos.z);
                pos1.z = z;
            }
            
            root.anchoredPosition3D = pos1;
            RefreshLayerShow(curLayer);
        }

        /// <summary>
        /// Picks a settle target: an autoNext step for a mostly vertical swipe, otherwise the state
        /// nearest to root in 2D.
        /// </summary>
        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            var scale = Screen.height / (float)1080;
            var curPos = (Vector2)root.anchoredPosition3D;
            int index = -1;

            var delta = eventData.position - eventData.pressPosition;
            if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x) && autoNext)
            {
                index = _index;
                // Example: a swipe of (10, -80) at scale 1 with checkDisY 20 is vertical and
                // longer than 20; y is negative, so the index rises by one. A shorter swipe keeps
                // the current index and resettles on it.
                if (Mathf.Abs(delta.y) > checkDisY * scale)
                {
                    if (delta.y > 0)
                    {
                        index--;
                    }
                    else
                    {
                        index++;
                    }
                    // Stepping past either end stays on the first or last state.
                    if (index < 0) { index = 0; }
                    else if (index >= dragStates.Length) { index = dragStates.Length - 1; }
                }
            }
            else
            {
                // Nearest by squared x/y distance; z is ignored.
                var mag = float.MaxValue;
                for (int i = 0; i < dragStates.Length; i++)
                {
                    var pos = dragStates[i];
                    var dis = Vector2.SqrMagnitude((Vector2)pos.root.pos - curPos);
                    if (dis < mag)
                    {
                        mag = dis;
                        index = i;
                    }
                }
            }
            _index = index;
            var state = dragStates[_index];
            Apply(state);
        }

        /// <summary>
        /// Only records the request; the tween starts in the next Update. direct makes DoApply use
        /// zero duration.
        /// </summary>
        void Apply(BossTreeDragState state, bool direct = false)
        {
            _toState = state;
            _directToState = direct;
        }

        /// <summary>
        /// Kills running tweens before starting new ones so they do not compete. Root keeps its
        /// current x and takes y, z and rotation from the state; the layers take the full stored
        /// pose.
        /// </summary>
        void DoApply(BossTreeDragState state, bool direct = false, float time = 0.3f)
        {
            if (direct) { time = 0; }
            root.DOKill();
            root.DOLocalRotate(state.root.rotation, time).UseCustomTimeScale();
            var curPos1 = root.anchoredPosition3D;
            var pos1 = state.root.pos;
            pos1.x = curPos1.x;
            // Clamping without spring here pulls back any drag overshoot.
            pos1 = ClampPos(pos1, false);
            root.DOAnchorPos3D(pos1, time).UseCustomTimeScale();

            layer1.rectTransform.DOKill();
            layer1.rectTransform.DOLocalRotate(state.layer1.rotation, time).UseCustomTimeScale();
            layer1.rectTransform.DOAnchorPos3D(state.layer1.pos, time).UseCustomTimeScale();

            layer2.rectTransform.DOKill();
            layer2.rectTransform.DOLocalRotate(state.layer2.rotation, time).UseCustomTimeScale();
            layer2.rectTransform.DOAnchorPos3D(state.layer2.pos, time).UseCustomTimeScale();

            layer3.rectTransform.DOKill();
            layer3.rectTransform.DOLocalRotate(state.layer3.rotation, time).UseCustomTimeScale();
            layer3.rectTransform.DOAnchorPos3D(state.layer3.pos, time).UseCustomTimeScale();

            layer4.rectTransform.DOKill();
            layer4.rectTransform.DOLocalRotate(state.layer4.rotation, time).UseCustomTimeScale();
            layer4.rectTransform.DOAnchorPos3D(state.layer4.pos, time).UseCustomTimeScale();

            // Uses _index rather than the state, so callers set _index before queuing.
            RefreshLayerShow(_index);
        }

        /// <summary>
        /// Falls back to the serialized _index if no entry point has already initialized the
        /// controller.
        /// </summary>
        private void Start()
        {
            if (!_hasInit)
            {
                Init(_index);
            }
        }

        /// <summary>
        /// Queues a 0.3 s tween to the layer and refreshes the display immediately, before the
        /// tween begins.
        /// </summary>
        public void Init(int layerIndex)
        {
            _hasInit = true;
            _index = layerIndex;
            Apply(dragStates[_index]);
            RefreshLayerShow(_index);
            CalBoundSize();
        }

        /// <summary>
        /// Tweens the layers over 0.3 s while root jumps at once to the state pose, with x set to
        /// minus the box's x in root space.
        /// </summary>
        public void InitToBox(ABossLayerBox box,int layerIndex)
        {
            _hasInit = true;
            var pos = root.InverseTransformPoint(box.transform.position);
            var x = -pos.x;
            _index = layerIndex;
            var state = dragStates[_index];
            DoApply(state);
            RefreshLayerShow(_index);

            var time = 0;
            // Replaces the root tween that DoApply just started with a zero-duration one at the
            // box-based x.
            root.DOKill();
            root.DOLocalRotate(state.root.rotation, time).UseCustomTimeScale();
            var curPos1 = root.anchoredPosition3D;
            var pos1 = state.root.pos;
            pos1.x = x;
            pos1 = ClampPos(pos1, false);
            root.DOAnchorPos3D(pos1, time).UseCustomTimeScale();
            // Runs after the clamp above, so that clamp still uses the previously computed
            // _hideMinX.
            CalBoundSize();
        }

        /// <summary>
        /// Keeps the current x; only y, z and rotation move, on the next Update.
        /// </summary>
        public void ScrollMoveToLayer(int layerIndex)
        {
            _index = layerIndex;
            var state = dragStates[_index];
            Apply(state);
        }

        /// <summary>
        /// 这个接口主要用于教学动作，通过传box 改变背景 同时x坐标的位置不做根减
        /// </summary>
        /// <param name="box"></param>
        /// <param name="layerIndex"></param>
        public void ScrollMoveToBox(ABossLayerBox box, int layerIndex, bool limitX = true, float time = 0.3f)
        {
            // Like InitToBox, but root tweens over the given time, the box's selectXOffSet is
            // included, and clamping can be skipped. The layers still use DoApply's 0.3 s.
            _hasInit = true;
            var pos = root.InverseTransformPoint(box.transform.position);
            pos.x += box.selectXOffSet;
            // Example: a box at local x 400 with offset 50 sends root to x -450.
            var x = -pos.x;
            _index = layerIndex;
            var state = dragStates[_index];
            DoApply(state);
            RefreshLayerShow(_index);

            root.DOKill();
            root.DOLocalRotate(state.root.rotation, time).UseCustomTimeScale();
            var curPos1 = root.anchoredPosition3D;//真实位置
            var pos1 = state.root.pos;//目标位置
            pos1.x = x;
            // With limitX false, root may end up outside the drag bounds.
            if (limitX)
            {
                pos1 = ClampPos(pos1, false);
            }
            root.DOAnchorPos3D(pos1, time).UseCustomTimeScale();
        }

        /// <summary>
        /// Sets _hideMinX from the hide boxes of layers 2 and 3 using the same x formula as
        /// ScrollMoveToBox, so the left limit can reach those boxes.
        /// </summary>
        [ContextMenu("CalBoundSize")]
        public void CalBoundSize()
        {
            _hideMinX = 0;
            ABossLayerBox toBox = null;
            var hideBoxList = layer2.hideBoxList;
            foreach (var box in hideBoxList)
            {
                // Without a break, the last matching box in list order is the one used.
                if (box.isHideBossBox && box.gameObject.activeSelf)
                {
                    toBox = box;
                }
            }
            if (toBox != null)
            {
                var pos = root.InverseTransformPoint(toBox.transform.position);
                var x = -pos.x - toBox.selectXOffSet;
                // Layer 2's result replaces the initial 0 outright; layer 3's result can only
                // lower it. Example: layer 2 gives -600 and layer 3 gives -1000, so the result is
                // -1000.
                _hideMinX = x;
            }

            toBox = null;
            var hideBoxList3 = layer3.hideBoxList;
            foreach (var box in hideBoxList3)
            {
                if (box.isHideBossBox && box.gameObject.activeSelf)
                {
                    toBox = box;
                }
            }
            if (toBox != null)
            {
                var pos = root.InverseTransformPoint(toBox.transform.position);
                var x = -pos.x - toBox.selectXOffSet;
                _hideMinX = Mathf.Min(x, _hideMinX);
            }
        }

        /// <summary>
        /// Tells the four layers and the global light which index to show.
        /// </summary>
        private void RefreshLayerShow(int tempIndex)
        {
            layer1.ShowFirstAt(tempIndex);
            layer2.ShowFirstAt(tempIndex);
            layer3.ShowFirstAt(tempIndex);
            layer4.ShowFirstAt(tempIndex);
            S3UIGlobalLight.instance.ShowLayerAt(tempIndex);
            // Closes the boss info panel when the selected box belongs to a different layer.
            if (ABossLayerBox.nowSelectBox != null && ABossLayerBox.nowSelectBox.bossLayer.LayerIndex != tempIndex)
            {
                AComCanvas<BossInfoCanvas>.instance.ui_btnCloseBossPanel();
            }
        }

        /// <summary>
        /// Null checks skip references that are unassigned or already destroyed during teardown.
        /// </summary>
        private void OnDisable()
        {
            if (root != null)
            {
                root.DOKill();
            }
            if (layer1 != null && layer1.rectTransform != null)
            {
                layer1.rectTransform.DOKill();
            }
            if (layer2 != null && layer2.rectTransform != null)
            {
                layer2.rectTransform.DOKill();
            }
            if (layer3 != null && layer3.rectTransform != null)
            {
                layer3.rectTransform.DOKill();
            }
            if (layer4 != null && layer4.rectTransform != null)
            {
                layer4.rectTransform.DOKill();
            }
        }

        /// <summary>
        /// Runs the queued DoApply at most once per frame and then clears the request.
        /// </summary>
        private void Update()
        {
            if (_toState != null)
            {
                DoApply(_toState, _directToState);
                _toState = null;
            }
        }
    }
}
