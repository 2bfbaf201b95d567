/*
 * Serializable holder of two RefGameObject fields, _oriSkill and _repSkill, so a pair can be set
 * in serialized data.
 */
using CommonCode;
using System;
using UnityEngine;

namespace JalmeDex
{
    [Serializable]
    public class SkillReplace
    {
        [NoLabel]
        public RefGameObject _oriSkill;
        [NoLabel]
        public RefGameObject _repSkill;
    }
}
