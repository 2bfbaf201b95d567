/*
 * Gives each guide subclass one shared, lazily found instance per type, kept as a component on the
 * battle manager's GameObject.
 */
using Season2;
using UnityEngine;

namespace Season4
{

    public abstract class ABattleGuid<T> : MonoBehaviour where T : ABattleGuid<T>
    {
        static T _instance;

        public static T instance
        {
            get
            {
                // Unity's null check also treats a destroyed component as null, so a stale cached
                // instance is looked up again.
                if(_instance == null)
                {
                    _instance = S4BattleManager.instance.GetComponent<T>();
                    // If the battle manager has no T yet, one is added, so this getter never hands
                    // back null while the manager exists.
                    if(_instance == null)
                    {
                        _instance = S4BattleManager.instance.gameObject.AddComponent<T>();
                    }
                }
                return _instance;
            }
        }
    }
}
