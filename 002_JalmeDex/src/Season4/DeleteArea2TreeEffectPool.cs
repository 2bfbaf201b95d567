/*
 * Plays fresh copies of the DeleteArea2TreeEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/DeleteArea2TreeEffect")]
    public class DeleteArea2TreeEffectPool : ANoCacheEffect<DeleteArea2TreeEffectPool, CommonObjEffect> {
        
    }
}
