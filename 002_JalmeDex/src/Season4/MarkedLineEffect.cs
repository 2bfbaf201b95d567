/*
 * Plays fresh copies of the MarkedLineEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/MarkedLineEffect")]
    public class MarkedLineEffect : ANoCacheEffect<MarkedLineEffect, CommonObjEffect> {
        
    }
}
