/*
 * On start, spawns the configured effect at the role's position, scales it on X and Z by a factor
 * chosen from the role's mass, and attaches it to the role.
 */
using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Ex_EliteFx : MonoBehaviour
    {
        [SerializeField]
        RefGameObject _fxPfb;
        
        private static float[] _scaleXZRateList = new float[5] {0.7f, 1, 1.5f, 3f, 5f};

        private void Start()
        {
            var role = transform.GetComponent<Game_Role>();
            var mainFx = UnityEngine.Object.Instantiate(_fxPfb.loaded, role.rTrans.position, Quaternion.identity);
            // The mass is truncated to an index into the five factors. For example, mass 2 gives
            // 1.5, so the effect is 1.5 wide and deep while its height stays 1.
            float s = _scaleXZRateList[(int) role.rMisc._mass];
            mainFx.transform.localScale = new Vector3(s, 1, s);
            // Parenting after scaling keeps the world position and scale, and Unity adjusts the
            // local values to match.
            mainFx.transform.parent = gameObject.transform;
        }
    }

}
