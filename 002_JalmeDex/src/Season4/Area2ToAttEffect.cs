/*
 * Plays fresh copies of the Area2ToAttEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/Area2ToAttEffect")]
    public class Area2ToAttEffect : ANoCacheEffect<Area2ToAttEffect, CommonObjEffect> {
        
    }
}
