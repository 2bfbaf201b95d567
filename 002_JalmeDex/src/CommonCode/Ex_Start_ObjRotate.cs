/*
 * Spins the object from Start by rebuilding its local rotation each frame as Euler(_axis * angle),
 * replacing whatever local rotation it had.
 */
using System.Collections;
using UnityEngine;

namespace CommonCode
{
    public class Ex_Start_ObjRotate : MonoBehaviour
    {
        [SerializeField]
        Vector3 _axis;
        [SerializeField]
        float speed;
        void Start()
        {
            StartCoroutine(coRotate());
        }

        IEnumerator coRotate()
        {
            float angle = 0;
            while (true)
            {
                this.transform.localRotation = Quaternion.Euler(_axis * angle);
                // speed is in turns per second: 0.5 adds 180 degrees a second, scaled per axis by
                // _axis.
                angle += speed * 360 * Time.deltaTime;
                yield return null;
            }
        }
    }
}
