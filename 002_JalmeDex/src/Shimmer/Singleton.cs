using Shimmer.Interface;
using UnityEngine;
namespace Shimmer
{
    /// <summary>
    /// Lazy plain-object singleton. Creation goes through SingletonFactory, so the instance is
    /// registered for the update loops and for shutdown.
    /// </summary>
    public abstract class Singleton<T> where T : class, IAwake, IStart, IDestroy
    {
        protected Singleton() { }

        private static T _instance;
        public static T I
        {
            get
            {
                if (Singleton<T>._instance == null)
                {
                    Singleton<T>._instance = SingletonFactory.CreateSingleton<T>();
                }
                return Singleton<T>._instance;
            }
        }

        public virtual void Destroy()
        {
            _instance = null;
        }
    }
}
