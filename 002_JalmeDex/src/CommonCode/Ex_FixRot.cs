/*
 * Forces the object's rotation to the serialized Euler angles every frame, in edit mode as well,
 * either locally or in world space, so parent rotation or animation cannot turn it away.
 */
using UnityEngine;

namespace CommonCode
{
    [ExecuteInEditMode]
    public class Ex_FixRot : MonoBehaviour
    {
        [SerializeField]
        Vector3 _angles;

        [SerializeField]
        bool _isLocal;

        Transform _trans;


        void Awake()
        {
            _trans = transform;
        } 
        
        void Update()
        {
            if (_isLocal)
            {
                _trans.localEulerAngles = _angles;
            }
            else
            {
                _trans.eulerAngles = _angles;    
            }
        }
    }
}
