/*
 * Extension helpers for GameObjects and components. They include a static side table that attaches
 * an object array to any GameObject, null-tolerant destroy and activation toggles, and helpers
 * that add uGUI EventTrigger callbacks. The side table holds its keys strongly, so entries for
 * destroyed objects remain until gc runs or clearUserData removes them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CommonCode
{
    public static class Ex_GameObject
    {
        /// <summary>
        /// Maps each GameObject to the array last passed to setUserdata; each object has one array,
        /// replaced on every set.
        /// </summary>
        static Dictionary<GameObject, object[]> _userDataDict = new Dictionary<GameObject, object[]>(128);

        public static void gc()
        {
            // Walks a copy, because removing from a Dictionary while enumerating it throws. A
            // destroyed key compares equal to null through Unity's overloaded ==, yet the stored
            // reference still finds and removes its entry.
            foreach (var pair in new Dictionary<GameObject, object[]>(_userDataDict))
            {
                if (pair.Key == null)
                {
                    _userDataDict.Remove(pair.Key);
                }
            }
        }
        
        public static T getUserdata<T>(this GameObject obj, int index, T defVal)
        {
            // Returns defVal when nothing was stored; otherwise the index lookup and its default
            // handling are left to Ex.getVal.
            object[] userData = obj.getUserdata();
            if (userData == null)
            {
                return defVal;
            }
            return Ex.getVal(userData, index, defVal);
        }
        
        public static object[] getUserdata(this GameObject obj)
        {
            if (_userDataDict.TryGetValue(obj, out var val))
            {
                return val;
            }
            return null;
        }
        
        public static void setUserdata(this GameObject obj, params object[] data)
        {
            // Because of params, setUserdata(a, b) stores the array {a, b}, replacing any earlier
            // array for the object.
            _userDataDict[obj] = data;
        }

        public static void clearUserData(this GameObject obj)
        {
            _userDataDict.Remove(obj);
        }

        
        public static void safeDestory(this GameObject obj)
        {
            if (obj == null)
            {
                return;    
            }
            GameObject.Destroy(obj);
        }
        
        public static void to(this GameObject obj, bool b)
        {
            if (obj == null)
            {
                return;    
            }
            Transform parent = obj.transform.parent;
            // When the parent has a ParticleSystem, its sub-emitters module is also switched to
            // match b.
            if (parent != null && parent.TryGetComponent<ParticleSystem>(out var comp))
            {
                ParticleSystem particleSystem = parent.GetComponent<ParticleSystem>();
                if (particleSystem != null)
                {
                    var sub = particleSystem.subEmitters;
                    sub.enabled = b;
                }
            }

            // SetActive is called only when the state actually differs.
            if (obj.activeSelf != b)
            {
                obj.SetActive(b);    
            }
        }

        public static void to(this Behaviour comp, bool b)
        {
            if (comp.enabled != b)
            {
                comp.enabled = b;
            }
        }

        public static void AddListener(this Component obj, EventTriggerType eventTriggerType,
                               UnityEngine.Events.UnityAction<BaseEventData> callback)
        {
            EventTrigger eventTrigger = obj.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = obj.gameObject.AddComponent<EventTrigger>();
            }
            List<EventTrigger.Entry> entries = eventTrigger.triggers;
            entries ??= new List<EventTrigger.Entry>();
            EventTrigger.Entry newEntry = new EventTrigger.Entry();
            bool isAdded = false;
            // Looks for an entry already registered for this event type. If several match, the
            // last one is used, and the callback joins it instead of a new entry being added.
            for (int i = 0; i < entries.Count; i++)
            {
                if ( entries[i].eventID == eventTriggerType)
                {
                    newEntry = entries[i];
                    isAdded = true;
                }
            }
            
            // Calling twice with the same type and callback adds the callback twice to that entry,
            // so it runs twice.
            newEntry.callback.AddListener(callback);
            if (!isAdded)
            {
                newEntry.eventID = eventTriggerType;
                eventTrigger.triggers.Add(newEntry);
            }
        }

        public static void AddListener(this Component obj, EventTriggerType eventTriggerType, Action callback)
        {
            // Wraps a parameterless callback and drops the event data; a null callback gives a
            // listener that does nothing.
            UnityEngine.Events.UnityAction<BaseEventData> action = (data) =>
            {
                if (callback != null)
                {
                    callback.Invoke();
                }
            };
            AddListener(obj, eventTriggerType, action);
        }
    }
}
