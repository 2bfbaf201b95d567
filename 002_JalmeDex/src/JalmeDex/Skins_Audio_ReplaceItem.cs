/*
 * A serializable pair of FMOD event paths: the sound to replace and the sound a skin plays in its
 * place.
 */
using System;
using FMODUnity;

namespace JalmeDex
{
    // 皮肤的替换音频
    [System.Serializable]
    public class Skins_Audio_ReplaceItem
    {
        [EventRef]
        public string _oldAudio;

        [EventRef]
        public string _newAudio;
    }
}
