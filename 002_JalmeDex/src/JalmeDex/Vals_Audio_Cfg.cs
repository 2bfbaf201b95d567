/*
 * Serializable pair that maps a string key to an FMOD event path.
 */
using System;

namespace JalmeDex
{
    [Serializable]
    public class Vals_Audio_Cfg
    {
        public string _key;
        [FMODUnity.EventRef] public string _audio;
    }
}
