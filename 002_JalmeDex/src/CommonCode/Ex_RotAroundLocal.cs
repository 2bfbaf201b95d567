/*
 * Orbits the object around its parent's position and up axis at angleSpeed degrees per second;
 * setSpd can change the speed at run time.
 */
using UnityEngine;

namespace CommonCode
{
    public class Ex_RotAroundLocal : MonoBehaviour
    {
        [SerializeField]
        float angleSpeed = 90f;
        Transform _trans;

        void Awake()
        {
            _trans = transform;
        }

        void Update()
        {
            if (_trans == null || _trans.parent == null)
            {
                return;    
            }
            // At the default 90, the object completes a quarter orbit per second; without a parent
            // it stays still.
            this._trans.RotateAround(_trans.parent.position, _trans.parent.up,
                angleSpeed * Time.smoothDeltaTime);
        }

        public void setSpd(float newSpd)
        {
            this.angleSpeed = newSpd;
        }
    }
}
