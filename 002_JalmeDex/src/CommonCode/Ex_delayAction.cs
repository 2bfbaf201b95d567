/*
 * Calls a given action with a given role once after a delay, through Ex.delayCall owned by this
 * component.
 */
using JalmeDex;
using UnityEngine;
using UnityEngine.Events;

namespace CommonCode
{
    public class Ex_delayAction : MonoBehaviour
    {
        public void init(float delayTime, Game_Role role, System.Action<Game_Role> action)
        {
            Ex.delayCall(this, delayTime, () =>
            {
                action(role);
            });
        }
    }
}
