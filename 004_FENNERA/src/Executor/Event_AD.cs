/*
 * Carries one ad event: its event type, the ad location string and a list of event data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FENNERA.Executor
{
    public struct Event_AD
    {
        public AdEventType adEventType;
        public string adLocation;
        public List<EventData> eventDatas;
    }
}
