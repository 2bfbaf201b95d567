/*
 * Resets a pooled cast object the same way as the plain cast helper and also clears its child
 * trail renderers, so a reused effect does not draw a trail from where it last was.
 */
using CommonCode;
using UnityEngine;
using JalmeDex;

public class fx_pool_helper_castObjs_exTrail : fx_pool_helper {

    TrailRenderer[] trails;
    public override void startGo()
    {

        if (_fx == null)
        {
             _fx = GetComponent<Game_Fx>();
        }
        _fx?.reset();

        if (_castObj == null)
        {
             _castObj = GetComponent<Game_CastObj>();
        }
        _castObj?.ResetCast();

        if (trails == null)
        {
            // The list is cached on first use, so only trails that were active at that moment are
            // cleared later.
            trails = GetComponentsInChildren<TrailRenderer>();
        }
        if (trails != null)
        {
            foreach (var item in trails)
            {
                item.Clear();
            }
        }

        exInit();
    }
}
