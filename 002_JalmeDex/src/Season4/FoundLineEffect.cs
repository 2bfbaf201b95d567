/*
 * Plays fresh copies of the FoundLineEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/FoundLineEffect")]
    public class FoundLineEffect : ANoCacheEffect<FoundLineEffect, CommonObjEffect> {
        
    }
}
