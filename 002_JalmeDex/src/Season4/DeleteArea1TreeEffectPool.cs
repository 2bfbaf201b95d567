/*
 * Plays fresh copies of the DeleteArea1TreeEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/DeleteArea1TreeEffect")]
    public class DeleteArea1TreeEffectPool : ANoCacheEffect<DeleteArea1TreeEffectPool, CommonObjEffect> {
        
    }
}
