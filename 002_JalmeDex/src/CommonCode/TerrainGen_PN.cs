/*
 * Samples Unity Perlin noise at (randSeed + x·featureSize, randSeed + y·featureSize). getVal
 * shifts it by -0.5 to centre on zero before scaling, while getVal_01 scales it unshifted. With
 * defaults, noise of 0.7 gives 0.4 from getVal and 0.7 from getVal_01.
 */
using UnityEngine;

namespace CommonCode {
    public static class TerrainGen_PN {
        public static float getVal(float x, float y, float randSeed, float featureSize = 0.05f, float scale = 2) {
            return ( Mathf.PerlinNoise( randSeed + x * featureSize, randSeed + y * featureSize ) - 0.5f ) * scale;
        }
        public static float getVal_01(float x, float y, float randSeed, float featureSize = 0.05f, float scale = 1) {
            return Mathf.PerlinNoise( randSeed + x * featureSize, randSeed + y * featureSize ) * scale;
        }
    }
}
