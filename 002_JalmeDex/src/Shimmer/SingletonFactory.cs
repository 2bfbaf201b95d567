/*
 * Creates and drives the non-MonoBehaviour singletons. CreateSingleton instantiates T, runs Awake
 * then Start, and adds it to a list for each tick interface it implements. The static Update,
 * LateUpdate, FixedUpdate and Destroy relay to those lists, and Update also fires SecondUpdate
 * about once per real-time second. Awake starts that timer and creates UIManager; Destroy sets
 * IsGameDispose, destroys every registered singleton and empties all lists.
 */
using System.Collections.Generic;
using Shimmer.Interface;
using UnityEngine;

namespace Shimmer
{
    public sealed class SingletonFactory
    {
        public static bool IsGameDispose = false;
        private static float _secondTimer = 0;

        public static T CreateSingleton<T>() where T : IAwake, IStart, IDestroy
        {
            T mono = System.Activator.CreateInstance<T>();
            mono.Awake();
            mono.Start();

            if (mono is IUpdate update)
            {
                _lsUpdate.Add(update);
            }
            if (mono is ILateUpdate lateUpdate)
            {
                _lsLateUpdate.Add(lateUpdate);
            }
            if (mono is IFixedUpdate fixedUpdate)
            {
                _lsFixedUpdate.Add(fixedUpdate);
            }

            if (mono is ISecondUpdate secondUpdate)
            {
                _lsSecondUpdate.Add(secondUpdate);
            }

            // T is constrained to IDestroy, so this test always passes and every created singleton
            // is reached by Destroy.
            if (mono is IDestroy destroy)
            {
                _lsDestroy.Add(destroy);
            }
            return mono;
        }

        private static List<IUpdate> _lsUpdate = new List<IUpdate>();
        private static List<ILateUpdate> _lsLateUpdate = new List<ILateUpdate>();
        private static List<IDestroy> _lsDestroy = new List<IDestroy>();
        private static List<IFixedUpdate> _lsFixedUpdate = new List<IFixedUpdate>();
        private static List<ISecondUpdate> _lsSecondUpdate = new List<ISecondUpdate>();

        public static void Awake()
        {
            IsGameDispose = false;
            _secondTimer = Time.realtimeSinceStartup;

            CreateSingleton<UIManager>();
        }

        public static void Update(float deltaTime)
        {
            if (Time.realtimeSinceStartup - _secondTimer >= 1)
            {
                foreach (var item in _lsSecondUpdate)
                {
                    item.SecondUpdate();
                }
                // The timer advances by exactly 1 instead of resetting to now, so after a
                // 3.5-second stall SecondUpdate fires on several frames in a row until the gap
                // drops below one second.
                _secondTimer += 1;
            }

            // Iterates by index from the end; a singleton created during this loop is appended and
            // gets its first Update on the next frame.
            for (int i = _lsUpdate.Count - 1; i >= 0; i--)
            {
                _lsUpdate[i].Update(deltaTime);
            }
        }

        public static void LateUpdate()
        {
            foreach (var item in _lsLateUpdate)
            {
                item.LateUpdate();
            }
        }

        public static void FixedUpdate()
        {
            if (_lsFixedUpdate.Count > 0)
            {
                foreach (var item in _lsFixedUpdate)
                {
                    item.FixedUpdate();
                }
            }
        }

        public static void Destroy()
        {
            IsGameDispose = true;
            foreach (var item in _lsDestroy)
            {
                item.Destroy();
            }
            _lsDestroy.Clear();
            _lsUpdate.Clear();
            _lsLateUpdate.Clear();
            _lsFixedUpdate.Clear();
            _lsSecondUpdate.Clear();
        }

        public static void OnApplicationQuit()
        {
        }
    }
}
