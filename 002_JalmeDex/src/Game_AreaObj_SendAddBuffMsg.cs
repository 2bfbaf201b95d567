/*
 * When a role triggers the area, asks the owning role to give it a buff: a loaded buff prefab
 * takes precedence, otherwise a non-empty buff key is sent, and with neither nothing is sent.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

public class Game_AreaObj_SendAddBuffMsg : Game_AreaObj
{
    [SerializeField] RefGameObject _buff;
    [SerializeField] protected string _buffKey;
    [SerializeField] protected int _overLap = 1;

    protected override void OnTrigger(Game_Role role)
    {
        base.OnTrigger(role);
        if (_buff.loaded != null)
        {
            _role.notify("msg_on_addBuff", _role, role, _skill, _buff, _overLap);
        }
        else if (_buffKey.isNotNull())
        {
            _role.notify("msg_on_addBuffEx", _role, role, _skill, _buffKey, _overLap);
        }
    }
}
