/*
 * Serializable container holding an array of KeyValI entries, empty by default.
 */
using System;
using CommonCode;
using UnityEngine;

[Serializable]
public class ArenaIndex
{
    public KeyValI[] _indexList = new KeyValI[0];
}
