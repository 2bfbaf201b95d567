/*
 * Plays fresh copies of the DeleteArea0TreeEffect prefab through the shared base.
 */
using Season2;
using UnityEngine;

namespace Season4
{
    [Path("Effects_S4/DeleteArea0TreeEffect")]
    public class DeleteArea0TreeEffectPool : ANoCacheEffect<DeleteArea0TreeEffectPool, CommonObjEffect>
    {
        
    }
}
