/*
 * Plays fresh copies of the AgreeProxyEffect prefab through the shared effect base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/AgreeProxyEffect")]
    public class AgreeProxyEffectPool : ANoCacheEffect<AgreeProxyEffectPool, CommonObjEffect> {
        
    }
}
