/*
 * Records scene loads and unloads as analytics events by subscribing to SceneManager in the
 * constructor. Each handler sends the scene's name and path through BIManager.Track, and skips
 * scenes that lack either one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace FENNERA.BI
{
    internal class SceneEvent
    {
        internal SceneEvent()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // A scene with an empty name or path sends no load event and starts no timing call.
            if (string.IsNullOrEmpty(scene.name) || string.IsNullOrEmpty(scene.path)) return;

            string eventName = "ta_scene_loaded";
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {Constant.scene_name, scene.name??""},
                {Constant.scene_path, scene.path??""}
            };
            BIManager.Track(eventName, properties, false);
            // Called after each load with the name of the event that OnSceneUnloaded tracks, so
            // the two are tied by that shared name rather than by scene.
            BIManager.TimeEvent("ta_scene_unloaded");
        }

        void OnSceneUnloaded(Scene scene)
        {
            // Same guard as on load, so scenes skipped at load also send no unload event.
            if (string.IsNullOrEmpty(scene.name) || string.IsNullOrEmpty(scene.path)) return;

            string eventName = "ta_scene_unloaded";
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {Constant.scene_name, scene.name??""},
                {Constant.scene_path, scene.path??""}
            };
            BIManager.Track(eventName, properties, false);
        }
    }
}
