using UnityEngine.EventSystems;

/// <summary>
/// Switches the UI input on and off (e.g. while a panel animates): with input off the current
/// EventSystem is disabled, so no click or drag reaches the UI.
/// </summary>
public static class UIEventSystem
{
    private static EventSystem _eventSystem;
    private static bool _enableInput = true;

    public static bool EnableInput
    {
        get { return _enableInput; }
        set
        {
            _enableInput = value;
            if (EventSystem.current != null)
            {
                _eventSystem = EventSystem.current;
            }
            if (_eventSystem != null)
            {
                _eventSystem.enabled = value;
                if (value) EventSystem.current = _eventSystem;
            }
        }
    }
}
