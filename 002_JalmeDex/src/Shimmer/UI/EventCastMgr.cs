/*
 * Caches EventSystem raycast results per PointerEventData in a lazily created singleton. Repeated
 * queries for the same pointer event share one hit list, together with a cursor, CurrIdx, that
 * starts at 0. Entries stay until RemoveCastInfo is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Events;
using CommonCode;
using JalmeDex;
using Shimmer.UI;
namespace Shimmer.UI
{
    public class CastInfo
    {
        public List<RaycastResult> CastL;
        public int CurrIdx;

        public CastInfo(List<RaycastResult> listIn)
        {
            this.CurrIdx = 0;
            this.CastL = listIn;
        }
    }

    public class EventCastMgr
    {
        static EventCastMgr _instance;
        static public EventCastMgr Instance
        {
            get
            {
                if (null == _instance) _instance = new EventCastMgr();
                return _instance;
            }
        }

        private Dictionary<PointerEventData, CastInfo> _castDic = new Dictionary<PointerEventData, CastInfo>();
        public CastInfo GetCastInfo(PointerEventData data)
        {
            // Raycasts only on the first query for this event; later queries return the same
            // CastInfo. With no current EventSystem, an empty list is cached.
            if (!_castDic.ContainsKey(data))
            {
                List<RaycastResult> results = new List<RaycastResult>();
                if(EventSystem.current != null)
                    EventSystem.current.RaycastAll(data, results);
                _castDic[data] = new CastInfo(results);
            }

            return _castDic[data];
        }

        public void RemoveCastInfo(PointerEventData data)
        {
            _castDic.Remove(data);
        }
    }

}
