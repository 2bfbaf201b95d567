/*
 * Serializable data holder pairing a clip name with two float time values for Unity serialization.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using CommonCode;

namespace JalmeDex
{
    [System.Serializable]
    public class Game_RoleSkillEvt_ClipList
    {
        public string _clipName;
        public float _repeatEndTime;
        public float _repeatFromTime;
    }
}
