/*
 * Runs a given callback once after a delay, using Ex.delayCall with this component as the owner.
 */
using JalmeDex;
using UnityEngine;
using UnityEngine.Events;

namespace CommonCode
{
    public class Ex_Seed : MonoBehaviour
    {
        public void init(float delayTime, System.Action func)
        {
            Ex.delayCall(this, delayTime, () =>
            {
                func();
            });
        }
    }
}
