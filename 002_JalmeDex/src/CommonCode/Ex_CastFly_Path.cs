/*
 * After an optional delay, drops a copy of the effect prefab along the object's path each time the
 * object has moved at least _inv from the last drop point. Each copy goes at that older point,
 * after the point is fitted to the terrain and passes checkStandPosValid.
 */
using System.Collections;
using JalmeDex;
using UnityEngine;

namespace CommonCode
{
    
    public class Ex_CastFly_Path : MonoBehaviour
    {
        [SerializeField]
        RefGameObject _fxPfb;
        [SerializeField]
        float _inv;
        [SerializeField]
        float _delayTime;
        
        void Start()
        {
            StartCoroutine(coPath());    
        }

        IEnumerator coPath()
        {
            if (_delayTime > 0.000001f)
            {
                yield return new WaitForSeconds(_delayTime);    
            }
            Vector3 lastPosition = this.transform.position;
            
            while (true)
            {
                // The drop point advances even when the position fails the check, so spacing stays
                // near _inv; with _inv of zero or less this test is true every frame.
                if ((lastPosition - this.transform.position).magnitude >= _inv)
                {
                    Vector3 pos = lastPosition;
                    pos = JalmeDex.Game_ExFunc.fitOnTerrain(pos, float.MinValue);
                    if (JalmeDex.Game_ExFunc.checkStandPosValid(pos))
                    {
                        GameObject.Instantiate(_fxPfb.loaded, pos, Quaternion.identity);
                    }
                    lastPosition = this.transform.position;
                }
                // Loops once per frame until the component's GameObject is destroyed or
                // deactivated, which stops the coroutine.
                yield return null;
            }
        }
    }
}
