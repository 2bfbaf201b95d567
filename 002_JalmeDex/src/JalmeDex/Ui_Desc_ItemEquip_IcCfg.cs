/*
 * A serializable pairing of a role property type with its icon sprite.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;


namespace JalmeDex
{
    [Serializable]
    internal class Ui_Desc_ItemEquip_IcCfg
    {
        public eRolePropType _type;
        public Sprite _ic;
    }
}
