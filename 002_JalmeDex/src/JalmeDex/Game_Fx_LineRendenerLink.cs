/*
 * Links two roles with beams. init places optional start and end effects at named bones and
 * creates _lineNum Game_Fx_Beam instances under this object. Each beam gets _insertPoint + 2
 * points spaced evenly between the bones, and its interior points get random offsets scaled by the
 * bone distance. Those offsets are kept per beam, and Update rebuilds every point from the current
 * bone positions plus the same offsets, so the jagged shape holds while the ends follow the roles.
 * selfEnd ends the end-point effects, destroys the beams and then ends this effect.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_Fx_LineRendenerLink : Game_Fx
    {
        [SerializeField] RefGameObject _lineFxPfb;
        [SerializeField] RefGameObject _startFxPfb;
        [SerializeField] RefGameObject _endFxPfb;
        [SerializeField] int _lineNum = 1;
        /// <summary>
        /// Number of interior points: 3 gives 5 points in total, including both bone positions.
        /// </summary>
        [SerializeField] int _insertPoint;
        [SerializeField] ValMinMax _offsetVal;
        [SerializeField] string _startBone;
        [SerializeField] string _endBone;


        int _totalPoint;
        Game_Role _startRole;
        Game_Role _endRole;
        Game_Fx _startFx;
        Game_Fx _endFx;

        Dictionary<Game_Fx_Beam, List<Vector3>> _lineFxDict;

        bool _updateLink;

        public void init(Game_Role startRole, Game_Role endRole)
        {
            _startRole = startRole;
            _endRole = endRole;

            _lineFxDict = new Dictionary<Game_Fx_Beam, List<Vector3>>();

            // Always at least 2, so the division by _totalPoint - 1 below is safe for any
            // non-negative _insertPoint.
            _totalPoint = _insertPoint + 2;

            if (_startFxPfb.loaded)
            {
                _startFx = Game_ExFunc.instFx(_startFxPfb.loaded, _startRole.getBonePos(_startBone), 1, null).GetComponent<Game_Fx>();
            }

            if (_endFxPfb.loaded)
            {
                _endFx = Game_ExFunc.instFx(_endFxPfb.loaded, _endRole.getBonePos(_endBone), 1, null).GetComponent<Game_Fx>();
            }


            for (int c = 0; c < _lineNum; ++c)
            {
                Game_Fx_Beam fx = Game_ExFunc.instFx(_lineFxPfb.loaded, Vector3.zero, 1, null).GetComponent<Game_Fx_Beam>();
                // Each beam stays hidden while its points are filled and is shown again after the
                // first beamPos.
                Ex_GameObject.to(fx.gameObject, false);
                fx.transform.parent = transform;
                List<Vector3> offsetList = new List<Vector3>();

                // Offsets scale with the bone distance at init only; later stretching of the link
                // does not rescale them.
                float lenbt = Vector3.Distance(_startRole.getBonePos(_startBone), _endRole.getBonePos(_endBone));
                for (int i = 0; i < _totalPoint; ++i)
                {
                    // With 5 points the interpolation factors are 0, 0.25, 0.5, 0.75 and 1.
                    Vector3 p = Vector3.Lerp(_startRole.getBonePos(_startBone), _endRole.getBonePos(_endBone), i * 1.0f / (_totalPoint - 1));

                    if (i > 0 && i < (_totalPoint - 1))
                    {
                        // Each axis is a separate draw; the absolute value on y keeps interior
                        // points on or above the straight line.
                        Vector3 offSetV = new Vector3(_offsetVal.RandVal * lenbt, Mathf.Abs(_offsetVal.RandVal * lenbt), _offsetVal.RandVal * lenbt);
                        offsetList.Add(offSetV);
                        p += offSetV;
                    }
                    else
                    {
                        // End points get zero offset, so each beam stays attached to its bones.
                        offsetList.Add(Vector3.zero);
                    }

                   fx.rPosList.Add(p);
                }
                // The first call takes the resize path, because the beam's stored count starts at
                // -1.
                fx.beamPos();
                Ex_GameObject.to(fx.gameObject, true);
                _lineFxDict.Add(fx, offsetList);
            }

            _updateLink = true;
        }

        private void Update()
        {
            if(_updateLink == false)
            {
                return;
            }

            // If either role is missing, the beams and end effects keep their last positions.
            if(_startRole == null)
            {
                return;
            }

            if(_endRole == null)
            {
                return;
            }

            if(_startFx)
            {
                _startFx.rTrans.position = _startRole.getBonePos(_startBone);
            }
            if(_endFx)
            {
                _endFx.rTrans.position = _endRole.getBonePos(_endBone);
            }

            foreach(var line in _lineFxDict)
            {
                for (int i = 0; i < line.Key.rPosList.Count; ++i)
                {
                    Vector3 p = Vector3.Lerp(_startRole.getBonePos(_startBone), _endRole.getBonePos(_endBone), i * 1.0f / (_totalPoint - 1));

                    // The offset list was filled in step with rPosList, so the same index applies
                    // to both.
                    p += line.Value[i];

                    line.Key.rPosList[i] = p;
                }

                line.Key.beamPos();
            }
        }

        public override void selfEnd()
        {
            if (_startFx)
            {
                _startFx.selfEnd();
            }
            if (_endFx)
            {
                _endFx.selfEnd();
            }

            foreach (var line in _lineFxDict)
            {
                Ex_GameObject.safeDestory(line.Key.gameObject);
            }
            // Clearing the dictionary lets Update run without touching destroyed beams if this
            // object survives its end, for example when pooled.
            _lineFxDict.Clear();

            base.selfEnd();
        }
    }
}
