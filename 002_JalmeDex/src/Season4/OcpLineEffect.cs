/*
 * Plays fresh copies of the OcpLineEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/OcpLineEffect")]
    public class OcpLineEffect : ANoCacheEffect<OcpLineEffect, CommonObjEffect> {
        
    }
}
