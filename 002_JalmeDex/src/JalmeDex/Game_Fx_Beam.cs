/*
 * Drives a LineRenderer beam. Callers fill rPosList and then call beamPos, which copies the points
 * into the line and sets the texture repeat from the path length. beamPos also places optional
 * start and end effects at the first and last points. Each frame, Update scrolls the material's
 * texture horizontally at _beamSpeed using Glb.rGameDTime. When the texture holds several frames
 * stacked vertically, Update also steps the vertical offset through them at _framePerSec.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;
using CommonCode;

namespace JalmeDex
{
    [RequireComponent(typeof(LineRenderer))]
    public class Game_Fx_Beam : MonoBehaviour
    {
        [SerializeField] float _beamSpeed = 1;
        /// <summary>
        /// World length covered by one texture repeat: a 250-unit path with a unit of 100 gives 2
        /// repeats after truncation, and never fewer than 1.
        /// </summary>
        [SerializeField] float _tilingUnit = 100;
        /// <summary>
        /// Number of frames stacked along the texture's V axis; Awake clamps it to at least 1.
        /// </summary>
        [SerializeField] float _frame = 1;//fx 用横版，做纹理滚动序列，这里是序列帧数
        [SerializeField] float _framePerSec = 30;

        List<Vector3> _posList = new List<Vector3>(8);
        /// <summary>
        /// Starts at -1 so the first beamPos call always sets positionCount and the full array.
        /// </summary>
        int _oldPosNum = -1;

        LineRenderer _line;
        Material _lineMat;
        Transform _trans;

        float _tilingY = 0;
        float _totleFrameTime = 0;
        float _playTimeStamp = 0;

        [SerializeField] RefGameObject _refFxStart;
        [SerializeField] RefGameObject _refFxEnd;

        GameObject _fxStart;
        GameObject _fxEnd;

        [Tooltip("勾选后在切场景时销毁")]
        [SerializeField] bool _EndOnLevelChange;

        //__________________________________________________________________________
        Vector2 _beamOffset;
        void Awake()
        {
            Glb.gcReg(gameObject);
            _line = GetComponent<LineRenderer>();
            // Renderer.material returns a per-renderer instance, so the offset and scale set here
            // do not change other beams that use the same shared material.
            _lineMat = _line.material;
            _trans = transform;
            _frame = Ex.max(_frame, 1);
            // With 4 frames each row covers 0.25 of the texture height, which is also the V scale
            // set in beamPos.
            _tilingY = 1.0f / _frame;
            // Duration of one frame cycle: 4 frames at 30 per second gives about 0.133 s.
            _totleFrameTime = 1 / _framePerSec * _frame;
        }

        void OnDestroy()
        {
            Glb.gcRemove(gameObject);
        }

        public Transform rTrans
        {
            get { return _trans; }
        }
        //__________________________________________________________________________
        void Update()
        {
            _beamOffset.x += -_beamSpeed * Glb.rGameDTime;

            if(_frame > 1)
            {
                // Frame stepping uses Time.smoothDeltaTime, whereas scrolling uses Glb.rGameDTime.
                _playTimeStamp += Time.smoothDeltaTime;
                if(_playTimeStamp >= _totleFrameTime)
                    _playTimeStamp = 0;

                // Example: 4 frames, cycle 0.1333, stamp 0.07 gives 0.525, then floor(2.1) = 2, so
                // the V offset is 0.5.
                float frame01Pos = _playTimeStamp / _totleFrameTime;
                float frameRow = Ex.floorF(frame01Pos * _frame);
                _beamOffset.y = frameRow * _tilingY;
            }
            _lineMat.SetTextureOffset("_MainTex", _beamOffset);
        }
        

        public List<Vector3> rPosList
        {
            get
            {
                return _posList;
            }
        }

        //__________________________________________________________________________
        public void beamPos()
        {
            // A changed point count resizes the line to at least 2 positions; with fewer than 2
            // points, only the given ones are written.
            if (_oldPosNum != _posList.Count)
            {
                _oldPosNum = _posList.Count;
                _line.positionCount = Ex.max(_oldPosNum, 2);
                _line.SetPositions(_posList.ToArray());
            }
            else
            {
                // Same count as last time: positions are updated in place, so no new array is
                // allocated.
                for (int i = 0; i < _oldPosNum; ++i)
                {
                    _line.SetPosition(i, _posList[i]);
                }
            }

            //---计算几米平铺一次
            float distance = 0;
            for(int i=1;i<_posList.Count;i++)
            {
                Vector3 diff = _posList[i] - _posList[i - 1];
                distance += diff.magnitude;
            }

            float repeatNum = distance / _tilingUnit;
             // The int cast truncates, so 2.9 repeats becomes 2, and the Max keeps it at least 1.
             repeatNum = Mathf.Max(1, (int)repeatNum);
             _lineMat.SetTextureScale("_MainTex", new Vector2(repeatNum, _tilingY));

            // Both references must be loaded. The effects are instantiated once as children and
            // then follow the end points on each call, which needs at least one point in rPosList.
            if(_refFxStart.loaded != null && _refFxEnd.loaded != null)
            {
                if(_fxStart == null)
                {
                    _fxStart = GameObject.Instantiate(_refFxStart.loaded, transform);
                }

                if(_fxEnd == null)
                {
                    _fxEnd = GameObject.Instantiate(_refFxEnd.loaded, transform);
                }

                _fxStart.transform.position = rPosList[0];
                _fxEnd.transform.position = rPosList[rPosList.Count - 1];
            }
        }

        public float wBeamWidth
        {
            set
            {
                _line.widthMultiplier = value;
            }
        }

        /// <summary>
        /// Destroys the beam only when _EndOnLevelChange is ticked; otherwise the call does
        /// nothing.
        /// </summary>
        public void EndOnLevelChange()
        {
            if (_EndOnLevelChange)
                Destroy(gameObject);
        }
    }
}
