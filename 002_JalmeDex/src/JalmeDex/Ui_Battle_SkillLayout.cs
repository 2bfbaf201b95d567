/*
 * A serializable set of position, angle and scale Vector3 arrays, edited in Unity's inspector.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
    [Serializable]
    public class Ui_Battle_SkillLayout
    {
        public Vector3[] _posList;
        public Vector3[] _angleList;
        public Vector3[] _scaleList;
    }
}
