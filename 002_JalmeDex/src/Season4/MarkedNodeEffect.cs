/*
 * Plays fresh copies of the MarkedNodeEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/MarkedNodeEffect")]
    public class MarkedNodeEffect : ANoCacheEffect<MarkedNodeEffect, CommonObjEffect> {
        
    }
}
