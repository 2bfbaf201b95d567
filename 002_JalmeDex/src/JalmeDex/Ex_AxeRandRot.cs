/*
 * Spins its transform about the local X axis: Start sets a random starting angle from _rotX, and
 * each Update adds _rotAngle scaled by smoothDeltaTime; a zero rate leaves it still.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex {
    public class Ex_AxeRandRot : MonoBehaviour {
        [SerializeField]
        ValMinMax _rotX;
        [SerializeField]
        float _rotAngle;
        Transform _trans;
        Vector3 _angles;
        void Awake() {
            _trans = this.transform;
        }
        // Use this for initialization
        void Start() {
            _angles.x = _rotX.RandVal;
            _trans.localEulerAngles = _angles;
        }

        // Update is called once per frame
        void Update() {
            if (_rotAngle == 0) {
                return;
            }
            _angles.x += _rotAngle* Time.smoothDeltaTime;
            // Wrapping by 360 keeps the stored angle from growing without bound.
            if (_angles.x > 360)
            {
                _angles.x -= 360;
            }
            else if (_angles.x < -360)
            {
                _angles.x += 360;
            }
            _trans.localEulerAngles = _angles;
        }

       
    }
}
