/*
 * Four abstract animation triggers that map nodes call to switch a view's displayed state.
 */
using UnityEngine;

namespace Season4
{
    public abstract class ANodeAniShow : MonoBehaviour
    {
        public abstract void Idle();
        public abstract void Battle();
        public abstract void Rc();
        public abstract void Tc();
    }
}
