/*
 * Resets the pooled effect's Game_Fx, if there is one, then clears its pool flag through exInit.
 */
using CommonCode;
using UnityEngine;
using JalmeDex;

public class fx_pool_helper_normal : fx_pool_helper {
    
    public override void startGo()
    {

        if (_fx == null)
        {
             _fx = GetComponent<Game_Fx>();
        }
        _fx?.reset();
        exInit();
    }
}
