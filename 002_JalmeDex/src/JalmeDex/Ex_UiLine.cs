/*
 * Draws a LineRenderer from a position list that callers fill through rPosList, and scrolls the
 * line material's texture so the line appears to flow. The scroll is one static coroutine shared
 * by every instance. The first instance to start in play mode launches it, and it drives that
 * instance's shared material.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(LineRenderer))]
    public class Ex_UiLine : MonoBehaviour
    {
        [SerializeField]
        int _sortOrder;

        LineRenderer _line;
        List<Vector3> _posList = new List<Vector3>(8);
        int _oldPosNum = -1;

        static IEnumerator _coMatScroll = null;
        static Vector2 _uvOffset;

        void Start()
        {
            _line = GetComponent<LineRenderer>();
            if (_coMatScroll == null && Application.isPlaying)
            {
                Glb.startCo(_coMatScroll = coMatScroll(_line.sharedMaterial));
            }
        }

        static IEnumerator coMatScroll(Material lineMat)
        {
            while (lineMat != null)
            {
                // Decreases the U offset by one per real second regardless of time scale, so every
                // line sharing the material scrolls together.
                _uvOffset.x += -1 * Time.unscaledDeltaTime;
                lineMat.SetTextureOffset("_MainTex", _uvOffset);
                yield return null;
            }
        }

        public List<Vector3> rPosList { get { return _posList; } }

        void Update()
        {
            if (_line.sortingOrder != -_sortOrder)
            {
                _line.sortingOrder = _sortOrder;
            }
            // Points are sent again only when the count differs from the last count sent and is
            // non-zero. An emptied list therefore leaves the old line drawn.
            if (_oldPosNum != _posList.Count && _posList.Count > 0)
            {
                _line.positionCount = _posList.Count;
                _line.SetPositions(_posList.ToArray());
                _oldPosNum = _posList.Count;
            }
        }
    }
}
