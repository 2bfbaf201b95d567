/*
 * Plays fresh copies of the Area1ToAttEffect prefab through the shared base.
 */
using Season2;
using UnityEngine;

namespace Season4
{

    [Path("Effects_S4/Area1ToAttEffect")]
    public class Area1ToAttEffect : ANoCacheEffect<Area1ToAttEffect, CommonObjEffect> { }
}
