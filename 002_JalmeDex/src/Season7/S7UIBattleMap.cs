/*
 * Lays stronghold points out on a wheel that turns around the local x axis and lets the player
 * turn it by dragging. Refresh sizes the point list to the friendly or enemy stronghold count and
 * places point i at angle i * angleStep. OnDrag and the scroll coroutine only change _nowRAngle;
 * Update applies it to groundRoot each frame, shows only points on the front half and toggles
 * their casters. Point clicks are passed out through onBpClickEvent.
 */
using CommonCode;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season7
{
    public class S7UIBattleMap : MonoBehaviour, IDragHandler
    {
        public List<S7UIBattlePoint> points
        {
            get
            {
                return _points;
            }
        }

        /// <summary>
        /// Wheel radius in local units; angleStep is the gap in degrees between neighbouring
        /// points.
        /// </summary>
        public float radius = 5;
        public float angleStep = 20;

        public Vector2 offDis = new Vector2(100, 200);
        /// <summary>
        /// Degrees of turn per local unit of vertical drag.
        /// </summary>
        public float dragSpeed = 10;
        /// <summary>
        /// Per-point x offsets, picked by point index modulo the list length.
        /// </summary>
        public List<float> posXList = new List<float>();

        [Header("角度偏移，x不设置")]
        public List<Vector3> posRList = new List<Vector3>();


        public System.Action<S7UIBattlePoint> onBpClickEvent;


        public S7UIBattlePoint pointPre;
        public Transform groundRoot;

        /// <summary>
        /// Together with the point count these bound _nowRAngle; see Refresh.
        /// </summary>
        public float rAngleOffSetBegin;
        public float rAngleOffSetEnd;

        private Vector2 _rAngleRange;

        /// <summary>
        /// Current wheel angle in degrees; written by drag and scroll, applied to groundRoot in
        /// Update.
        /// </summary>
        private float _nowRAngle;

        List<S7UIBattlePoint> _points = new List<S7UIBattlePoint>();

        bool _firend;
        void Start()
        {
            this.pointPre.gameObject.SetActive(false);
        }

        public void Show(bool friend)
        {
            _firend = friend;
            groundRoot.transform.localEulerAngles = new Vector3(0, 0, 0);
            Refresh();
        }

        /// <summary>
        /// Rebuilds the layout when the stronghold count no longer matches the points, else just
        /// refreshes each point.
        /// </summary>
        public void RefreshBPShows()
        {
            if (_firend)
            {
                if (_points.Count != S7Data.Data.friendBPData.strongholdNum)
                {
                    Refresh();
                    return;
                }
            }
            else
            {
                if (_points.Count != S7Data.Data.enemyBPData.strongholdNum)
                {
                    Refresh();
                    return;
                }
            }

            foreach (var point in _points)
            {
                point.Refresh();
            }
        }

        /// <summary>
        /// Destroys every point and rebuilds the layout from nothing.
        /// </summary>
        void TestRefresh()
        {
            foreach (var point in _points)
            {
                Destroy(point.gameObject);
            }
            _points.Clear();
            Refresh();
        }

        /// <summary>
        /// Existing points are kept; only missing ones are created, or surplus ones destroyed from
        /// the end.
        /// </summary>
        public void Refresh()
        {
            DataNet.GangStrongholdEntity data = S7Data.Data.friendBPData;
            if (!_firend)
            {
                data = S7Data.Data.enemyBPData;
            }
            int all = data.strongholdNum;
            if (_points.Count < all)
            {
                float _angle = angleStep * Mathf.PI / 180;
                for (int i = _points.Count; i < all; i++)
                {
                    // With angleStep 20 and radius 5, point 1 sits at y = cos 20° * 5 ≈ 4.70 and z
                    // = sin 20° * 5 ≈ 1.71, tilted 20 degrees around x.
                    float ra = _angle * i;
                    float offx = 0;

                    Vector3 rv = Vector3.zero;
                    if (posRList.Count > 0)
                    {
                        // With three entries, point 4 takes entry 1.
                        int ri = i % posRList.Count;
                        rv = posRList[ri];
                    }
                    if (posXList.Count > 0)
                    {
                        int ai = i % posXList.Count;
                        offx = posXList[ai];
                    }


                    float offz = Mathf.Cos(ra) * radius;
                    float offy = Mathf.Sin(ra) * radius;
                    Vector3 v1 = new Vector3(offx, offz, offy);
                    var bp = Instantiate(pointPre, pointPre.transform.parent);
                    bp.angle = i * angleStep;
                    bp.transform.localPosition = v1;
                    bp.transform.localEulerAngles = new Vector3(bp.angle, rv.y, rv.z);
                    _points.Add(bp);
                }
            }
            else if (_points.Count > all)
            {
                for (int i = _points.Count - 1; i >= all; i--)
                {
                    Destroy(_points[i].gameObject);
                    _points.RemoveAt(i);
                }
            }

            for (int i = 0; i < _points.Count; i++)
            {
                // Every point is re-shown with its index and side, and its click is routed to
                // onBpClickEvent.
                _points[i].Show(i, _firend);
                _points[i].onClickEvent = OnBpClick;
            }
            // With 6 points, angleStep 20 and both offsets 0 the range is -100 to 0, so the last
            // point at 100 degrees can be turned to the front.
            _rAngleRange = new Vector2(rAngleOffSetEnd - angleStep * (_points.Count - 1), rAngleOffSetBegin);


            // Applies visibility and rotation now instead of waiting a frame.
            Update();
        }

        void OnBpClick(S7UIBattlePoint bp)
        {
            onBpClickEvent?.Invoke(bp);
        }
        /// <summary>
        /// Shows points whose angle lies strictly between -90 - _nowRAngle and 90 - _nowRAngle.
        /// Casters switch on for even points at most half a step past the front angle -_nowRAngle
        /// and for odd points at most a full step past. With _nowRAngle -60 and angleStep 20,
        /// points between 30 and 150 degrees show; even ones up to 70 and odd ones up to 80 get
        /// casters.
        /// </summary>
        void Update()
        {
            var nowAngle = _nowRAngle;
            var minAngle = -90 - nowAngle;
            var maxAngle = 90 - nowAngle;
            var minAngle2 = -nowAngle + angleStep;
            var minAngle_EnableCasterR = -nowAngle + angleStep * 0.5f;
            for (int i = 0; i < _points.Count; i++)
            {
                var point = _points[i];
                if (point.angle > minAngle && point.angle < maxAngle)
                {
                    point.gameObject.SetActive(true);
                    if (i % 2 == 0)
                    {
                        if (point.angle <= minAngle_EnableCasterR)
                        {
                            point.EnableCaster(true);
                        }
                        else
                        {
                            point.EnableCaster(false);
                        }
                    }
                    else
                    {
                        if (point.angle <= minAngle2)
                        {
                            point.EnableCaster(true);
                        }
                        else
                        {
                            point.EnableCaster(false);
                        }
                    }
                }
                else
                {
                    point.gameObject.SetActive(false);
                }
            }
            groundRoot.transform.localEulerAngles = new Vector3(_nowRAngle, 0, 0);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            var pos = eventData.position;
            // Ignores drags with the pointer off screen.
            if (pos.x < 0 || pos.x > Screen.width || pos.y < 0 || pos.y > Screen.height)
            {
                return;
            }
            var myRect = this.transform as RectTransform;
            Vector2 localPointBegin;
            // Mapping both the screen origin and the screen delta into local space and subtracting
            // gives the drag in local units; a local dy of 3 with dragSpeed 10 turns the wheel 30
            // degrees, clamped to _rAngleRange.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(myRect, Vector2.zero, eventData.enterEventCamera, out localPointBegin);
            Vector2 localPointEnd;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(myRect, eventData.delta, eventData.enterEventCamera, out localPointEnd);

            
            float _dy = localPointEnd.y - localPointBegin.y;
            float rotY = this._nowRAngle;
            rotY = rotY + _dy * dragSpeed;
            if (rotY < _rAngleRange.x)
            {
                rotY = _rAngleRange.x;
            }
            else if (rotY > _rAngleRange.y)
            {
                rotY = _rAngleRange.y;
            }
            // Only the angle is stored; Update applies it to groundRoot.
            this._nowRAngle = rotY;
        }

        /// <summary>
        /// Jumps to fromAngle at once, then eases to toAngle.
        /// </summary>
        public void Scroll(float fromAngle, float toAngle)
        {
            this._nowRAngle = fromAngle;
            groundRoot.transform.localEulerAngles = new Vector3(_nowRAngle, 0, 0);
            ScrollTo(toAngle);
        }

        public void ScrollTo(S7UIBattlePoint point)
        {
            // Negated so the point's angle ends up at the front.
            float angle = -point.angle;
            ScrollTo(angle);
        }
        public void ScrollTo(float toAngle)
        {
            // A new scroll cancels one still running.
            StopAllCoroutines();
            StartCoroutine(DoScrollTo(toAngle));
        }

        public void StopScroll()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Linear move over 0.3 seconds of unscaled time, so it runs even with a time scale of 0.
        /// The exact final angle is set after the loop and applied by Update.
        /// </summary>
        IEnumerator DoScrollTo(float toAngle)
        {
            float time = 0.3f;
            float t = 0;
            float fromAngle = this._nowRAngle;
            while (true)
            {
                t += Time.unscaledDeltaTime;
                if (t >= time)
                {
                    break;
                }
                var rate = t / time;
                float angle = Mathf.Lerp(fromAngle, toAngle, rate);
                _nowRAngle = angle;
                groundRoot.transform.localEulerAngles = new Vector3(_nowRAngle, 0, 0);
                yield return null;
            }
            _nowRAngle = toAngle;
        }
    }
}
