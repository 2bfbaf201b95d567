/*
 * Applies preset layout states to UI elements. ui_popPosStatePairs holds several elements, and
 * SetPair applies the same state index to each one in array order. Each ui_popPosStatePair takes
 * the chosen ui_posStatePair and copies its anchors, anchored position and Euler rotation onto its
 * RectTransform. It can also toggle a curtain object and override the sorting order of the parent
 * Canvas. Every element's _statPairs array must therefore have an entry at that index.
 */
using System;
using UnityEngine;
using DG.Tweening;

namespace JalmeDex
{
    [Serializable]
    public class ui_popPosStatePairs
    {
        [SerializeField]
        private ui_popPosStatePair[] _pairs;
        /// <summary>
        /// With the default 0, each element uses its first state. An index past any element's array
        /// throws partway through, which leaves the earlier elements already changed.
        /// </summary>
        public void SetPair(int index = 0)
        {
            for (int i = 0, j = _pairs.Length; i < j; i++)
            {
                _pairs[i].UseStateID(index);
            }
        }
    }

    [Serializable]
    public class ui_popPosStatePair
    {
        [SerializeField]
        private RectTransform _rectTrans;
        [SerializeField]
        private GameObject _curtain;
        [SerializeField]
        private ui_posStatePair[] _statPairs;

        public void UseStateID(int index)
        {
            _rectTrans.anchorMin = _statPairs[index]._anchorMin;
            _rectTrans.anchorMax = _statPairs[index]._anchorMax;
            // Vector3 converts implicitly to Vector2, so the z of _anchoredPos is dropped.
            _rectTrans.anchoredPosition = _statPairs[index]._anchoredPos;
            _rectTrans.localRotation = Quaternion.Euler(_statPairs[index]._rotationAng.x, _statPairs[index]._rotationAng.y, _statPairs[index]._rotationAng.z);

            if (_curtain != null)
            {
                _curtain.SetActive(_statPairs[index]._isCurtainShow);
            }
            // An _overrideOrder of 0 means the sorting order is left alone, so 0 itself can never
            // be applied. A Canvas is looked for only on the direct parent.
            if(_statPairs[index]._overrideOrder != 0 && _rectTrans.parent.GetComponent<Canvas>() != null)
            {
                _rectTrans.parent.GetComponent<Canvas>().sortingOrder = _statPairs[index]._overrideOrder;
            }
        }
    }

    [Serializable]
    public class ui_posStatePair
    {
        [Header("----------")]
        public string _name;
        public Vector2 _anchorMin = new Vector2(0f, 0.5f);
        public Vector2 _anchorMax = new Vector2(0f, 0.5f);
        public Vector3 _anchoredPos;
        public Vector3 _rotationAng;
        public bool _isCurtainShow = true;
        public int _overrideOrder;
    }
}
