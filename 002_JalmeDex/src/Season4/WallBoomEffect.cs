/*
 * Plays fresh copies of the WallBoomEffect prefab through the shared base.
 */
using Season2;

namespace Season4
{
    [Path("Effects_S4/WallBoomEffect")]
    public class WallBoomEffect : ANoCacheEffect<WallBoomEffect, CommonObjEffect> { }
}
