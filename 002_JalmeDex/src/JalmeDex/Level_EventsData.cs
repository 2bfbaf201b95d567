using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// Holds each level event's switched-on flag together with a list of event keys.
    /// </summary>
    public class Level_EventsData
    {
        public Dictionary<string, bool> eventStatus = new Dictionary<string, bool>();
        public List<string> eventKeys = new List<string>();
    }
}
