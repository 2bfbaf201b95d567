/*
 * Kills a role after a delay. init stores the delay and the role, and Start schedules through
 * Ex.delayCall a step that sets the role's rtHp to 0 and calls kill with an upward vector of 3
 * units.
 */
using JalmeDex;
using UnityEngine;

namespace CommonCode
{
    public class Ex_timeDead : MonoBehaviour
    {
        float delayTime;
        Game_Role role;
        /// <summary>
        /// Called right after AddComponent, before Start, as a component takes no constructor
        /// arguments.
        /// </summary>
        public void init(float t, Game_Role r)
        {
            delayTime = t;
            role = r;
        }
        
        private void Start()
        {
            Ex.delayCall(this, delayTime, () =>
            {
                // A role already gone or dead by then is left alone, so it is not killed a second
                // time.
                if (role == null || !role.rIsAlive)
                {
                    return;    
                }
                role.getFData(false).setProp(eRolePropType.rtHp, 0f, false);
                role.kill(Vector3.up*3, eKillType.normal);
            });
        }
    }
}
