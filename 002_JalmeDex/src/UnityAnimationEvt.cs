/*
 * Relays string-keyed events to a single callback. addEvt replaces any earlier one, and nothing
 * fires until a callback is set.
 */
using System;
using UnityEngine;

public class UnityAnimationEvt : MonoBehaviour
{
    private Action<string> _evt;
    public void addEvt(Action<string> evt)
    {
        _evt = evt;
    }
    void fireEvt ( string key )
    {
        if(_evt != null)
            _evt(key);
    }
}
