/*
 * Wraps one Rewired action of a player. The polling properties query the player directly, while
 * Update turns Rewired input events into C# Down, Held and Up events. Both paths report nothing
 * while the button is disabled, and the polling properties also report nothing when there is no
 * player.
 */
using System;
using System.Linq;
using Rewired;

public class InputButton
{
    private Player _player = null;

    public int ActionID { get; protected set; }

    public event Action DownEvent;
    public event Action HeldEvent;
    public event Action UpEvent;

    /// <summary>
    /// Polling reads the player's current state, so it works even if Update is never called.
    /// </summary>
    public bool Down => _enable && _player != null && _player.GetButtonDown(ActionID);
    public bool Held => _enable && _player != null && _player.GetButton(ActionID);
    public bool Up   => _enable && _player != null && _player.GetButtonUp(ActionID);
    private bool _enable = true;

    public InputButton(Player player, EInputAction inputAction)
    {
        _player  = player;
        // The action ID is the enum's integer value, so each EInputAction value has to match the
        // Rewired action ID it stands for.
        ActionID = (int)inputAction;
    }

    public void Enable()
    {
        _enable = true;
    }

    public void Disable()
    {
        _enable = false;
    }

    /// <summary>
    /// Called for every action event and ignores events for other action IDs. More than one of
    /// Down, Held and Up can fire for the same event.
    /// </summary>
    public void Update(InputActionEventData data)
    {
        if (!_enable) return;
        if (data.actionId != ActionID) return;

        if (data.GetButtonDown())
            DownEvent?.Invoke();
        if (data.GetButton())
            HeldEvent?.Invoke();
        if (data.GetButtonUp())
            UpEvent?.Invoke();
    }

    public ActionElementMap GetActionElementMap(string category)
    {
        if (_player == null) return null;

        // Looks only at keyboard 0's map for the given category in the Default layout. Returns
        // null when there is no player, no such map, or no button map for this action.
        var map = _player.controllers.maps.GetMap(ControllerType.Keyboard, 0, category, "Default");
        if (map == null) return null;

        var ret = map.GetButtonMaps().FirstOrDefault(t => t.actionId == ActionID);
        return ret;
    }
}
