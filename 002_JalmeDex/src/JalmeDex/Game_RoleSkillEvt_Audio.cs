/*
 * Serializable data holding an FMOD event reference and two stage names, with _from defaulting to
 * "run".
 */
using UnityEngine;


namespace JalmeDex
{
    [System.Serializable]
    public class Game_RoleSkillEvt_Audio
    {
        [FMODUnity.EventRef]
        public string _audio;
        public string _from = "run";
        public string _to = "";
    }
}
