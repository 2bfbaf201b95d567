/*
 * Plays fresh copies of the OcpNodeEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/OcpNodeEffect")]
    public class OcpNodeEffect : ANoCacheEffect<OcpNodeEffect, CommonObjEffect> {
        
    }
}
