/*
 * Two serializable records for elemental charges. Game_Role_ElemCharges holds an element's
 * current, minimum and maximum charge counts, a duration, and the property modifiers they bring,
 * all set by its constructor. ElemChargesConfig holds per-element display setup plus a runtime
 * tween and coroutine.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    [Serializable]
    public class Game_Role_ElemCharges
    {
        public eElemType _elemType;

        public int _rtCharges;
        public int _minCharges;
        public int _maxCharges;
        public float _duration;

        public List<Game_Role_PropMod> _modRoleProps;

        public Game_Role_ElemCharges(eElemType elemType, int rtCharges, int minCharges,
                                        int maxCharges, float duration, List<Game_Role_PropMod> modRoleProps)
        {
            _elemType = elemType;
            _rtCharges = rtCharges;
            _minCharges = minCharges;
            _maxCharges = maxCharges;
            _duration = duration;
            _modRoleProps = modRoleProps;
        }
    }
    [Serializable]
    public class ElemChargesConfig
    {
        public eElemType _elemType;
        public Transform _root;
        public RefGameObject _chargesFxPfb;

        public Tweener _tweener;
        public IEnumerator _coTimeStep;

        /// <summary>
        /// NonSerialized, so Unity never saves these five values. The array starts zeroed when the
        /// object is constructed.
        /// </summary>
        [NonSerialized]
        public float[] _propModVals = new float[5];
    }

}
