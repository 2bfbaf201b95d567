/*
 * Plays fresh copies of the ProxyEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/ProxyEffect")]
    public class ProxyEffect : ANoCacheEffect<ProxyEffect, CommonObjEffect> {

        
    }
}
