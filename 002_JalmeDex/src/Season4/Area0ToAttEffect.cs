/*
 * Plays fresh copies of the Area0ToAttEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/Area0ToAttEffect")]
    public class Area0ToAttEffect : ANoCacheEffect<Area0ToAttEffect, CommonObjEffect> {
        
    }
}
