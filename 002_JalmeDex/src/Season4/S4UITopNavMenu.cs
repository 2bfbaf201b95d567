/*
 * Ui_Generic subclass. DestroySelf removes the GameObject unless the component was already
 * destroyed, and the enable and disable hooks are empty.
 */
using JalmeDex;
using UnityEngine;

namespace Season4
{
    public class S4UITopNavMenu : Ui_Generic
    {
        void DestroySelf()
        {
            if (this != null)
            {
                GameObject.Destroy(gameObject);
            }
        }

        void OnEnable()
        {
        }

        void OnDisable()
        {
        }
    }
}
