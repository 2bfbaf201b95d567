/*
 * When the component starts, spawns the effect prefab at the object's position with no rotation,
 * either at once or after _delayTime through Ex.delayCall.
 */
using System;
using UnityEngine;


namespace CommonCode
{
    public class Ex_MakeFx : MonoBehaviour
    {
        [SerializeField]
        RefGameObject _fxPfb; 
        
        [SerializeField]
        float _delayTime;

        private void Start()
        {
            Action action = () =>
            {
                // transform.position is read when the action runs, so a delayed spawn uses where
                // the object is at that moment.
                GameObject.Instantiate(_fxPfb.loaded, transform.position,
                    Quaternion.identity);
            };
            
            if (_delayTime > 0.0001)
            {
                Ex.delayCall(this, _delayTime, action);
                return;
            }
            action();
        }
    }
}
