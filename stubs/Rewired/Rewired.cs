// Stand-in for Rewired's input system: ready, with a system player whose keyboard maps are the Input Manager's and nothing pressed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
    }

    public enum UpdateLoopType
    {
        Update = 0,
    }

    public static class ReInput
    {
        /// <summary>
        /// Always true in this stub, whereas Rewired reports false until it has initialized.
        /// </summary>
        public static bool isReady => true;

        public static PlayerHelper players { get; } = new PlayerHelper();

        public sealed class PlayerHelper
        {
            readonly Player m_system = new Player();

            public Player GetSystemPlayer() => m_system;
        }
    }

    public class Player
    {
        readonly List<Action<InputActionEventData>> m_handlers = new List<Action<InputActionEventData>>();

        internal Player() { }

        public ControllerHelper controllers { get; } = new ControllerHelper();

        // No device is attached, so no button is ever down, held or released.
        public bool GetButtonDown(int actionId) => false;
        public bool GetButton(int actionId) => false;
        public bool GetButtonUp(int actionId) => false;

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop)
        {
            // The handlers are kept but never called in this stub, and updateLoop is ignored,
            // whereas Rewired calls them on input events in that update loop.
            if (callback != null) m_handlers.Add(callback);
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback) => m_handlers.RemoveAll(h => h == callback);

        public sealed class ControllerHelper
        {
            public MapHelper maps { get; } = new MapHelper();
        }

        public sealed class MapHelper
        {
            readonly Dictionary<string, bool> m_categoryEnabled = new Dictionary<string, bool>();
            bool m_allEnabled = true;

            public void SetAllMapsEnabled(bool state)
            {
                m_allEnabled = state;
                m_categoryEnabled.Clear();
            }

            public void SetMapsEnabled(bool state, string categoryName) => m_categoryEnabled[categoryName ?? ""] = state;

            // The keyboard's maps as Rewired's Input Manager sets them up, from Assets/Rewired/KeyboardMaps.json (each
            // map's category, layout and buttons: an action id and its key); none for a map not set up there.
            public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
            {
                // controllerType and controllerId are ignored in this stub, while Rewired returns
                // the map of that specific controller.
                var file = Path.Combine(UnityEngine.Application.dataPath, "Rewired", "KeyboardMaps.json");
                if (!File.Exists(file)) return null;
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                foreach (var m in doc.RootElement.EnumerateArray())
                {
                    if (m.GetProperty("category").GetString() != categoryName || m.GetProperty("layout").GetString() != layoutName) continue;
                    var map = new ControllerMap();
                    foreach (var b in m.GetProperty("buttons").EnumerateArray())
                        map.GetButtonMaps().Add(new ActionElementMap { actionId = b.GetProperty("actionId").GetInt32(), elementIdentifierName = b.GetProperty("key").GetString() });
                    return map;
                }
                return null;
            }
        }
    }

    public class ControllerMap
    {
        readonly List<ActionElementMap> m_buttonMaps = new List<ActionElementMap>();

        public IList<ActionElementMap> GetButtonMaps() => m_buttonMaps;
    }

    public class ActionElementMap
    {
        public int actionId { get; internal set; }
        public string elementIdentifierName { get; internal set; }
    }

    public struct InputActionEventData
    {
        public int actionId { get; }

        public bool GetButtonDown() => false;
        public bool GetButton() => false;
        public bool GetButtonUp() => false;
    }
}
