/*
 * A serializable pairing of a skill icon type with its frame and cover sprites.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
    [Serializable]
    public class Ui_Battle_SkillIconCfg
    {
        public eSkillIconType _type;
        public Sprite _frame;
        public Sprite _cover;
    }
}
