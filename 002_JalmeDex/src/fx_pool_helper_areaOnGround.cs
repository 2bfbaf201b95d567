/*
 * Resets a pooled ground-area effect by re-running its area check's Start and its Game_Fx reset.
 * When a radius is set, it then registers the effect with the fx_tool_pool singleton.
 */
using UnityEngine;
using JalmeDex;

public class fx_pool_helper_areaOnGround : fx_pool_helper {

    [SerializeField] private float _mixCheckRadius;
    public override void startGo()
    {

        if (_castArea == null)
        {
             _castArea = GetComponent<Game_CastObj_CheckArea>();
        }
        _castArea?.Start();

        if (_fx == null)
        {
             _fx = GetComponent<Game_Fx>();
        }
        _fx?.reset();

        exInit();

    }

    public override void exInit()
    {
        base.exInit();
        // A radius of 0.01 or less skips registration.
        if (_mixCheckRadius > 0.01f)
        {
            SingletonUnity<fx_tool_pool>.Instance.addFx_active( this, _mixCheckRadius, 2);
        } 
    }

}
