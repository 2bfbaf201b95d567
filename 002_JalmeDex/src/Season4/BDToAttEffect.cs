/*
 * Plays fresh copies of the BDToAttEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/BDToAttEffect")]
    public class BDToAttEffect : ANoCacheEffect<BDToAttEffect, CommonObjEffect> {
        
    }
}
