// Stand-in for Rewired's input system: ready, with a system player that has no controller maps and nothing pressed.
using System;
using System.Collections.Generic;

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

            // The player has no controller maps loaded, so no map is found.
            public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName) => null;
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
