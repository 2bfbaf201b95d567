/*
 * Keeps a particle effect running on unscaled time and removes it when it is done. While the game
 * is paused, or when the effect is marked looping, Update steps the system by real frame time. A
 * positive _time schedules coEnd, which waits that long, stops emission, waits until no live
 * particles remain anywhere in the hierarchy, and then destroys the object. end() skips the wait,
 * and disabling a timed effect destroys it at once.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    [RequireComponent(typeof(ParticleSystem))]
    public class Ex_ParPlayAbs : MonoBehaviour
    {
        [SerializeField]
        float _time;
        [SerializeField]
        bool _isLoop;

        ParticleSystem _par;

        public float playTime { get { return _time; } }

        void Awake()
        {
            _par = GetComponent<ParticleSystem>();
            // A _time of 0.0001 or less counts as none, and the effect is then never ended
            // automatically.
            if (_time > 0.0001f)
            {
                StartCoroutine(coEnd(_time));
            }
        }

        void Update()
        {
            if (Time.timeScale < 0.001f || _isLoop)
            {
                // Advances this system and its children without restarting them.
                _par.Simulate(Time.unscaledDeltaTime, true, false);
            }
        }

        public void end()
        {
            StopAllCoroutines();
            StartCoroutine(coEnd(0));
        }

        IEnumerator coEnd(float time)
        {
            while (time > 0)
            {
                time -= Time.unscaledDeltaTime;
                yield return null;
            }

            // The list holds this object's own system as well as those of its children.
            var parList = GetComponentsInChildren<ParticleSystem>();
            GetComponent<ParticleSystem>().Stop(true);
            for (; ;)
            {
                bool hasAlive = false;
                for (int i = 0; i < parList.Length; i++)
                {
                    if (parList[i].particleCount > 0)
                    {
                        hasAlive = true;
                        break;
                    }
                }
                if (!hasAlive)
                {
                    break;
                }
                yield return null;
            }

            // Guards against the object having been destroyed while the coroutine was waiting.
            if (this != null)
            {
                Ex_GameObject.safeDestory(gameObject);
            }
        }
        
        void OnDisable()
        {
            if (_time > 0.0001f)
            {
                StopAllCoroutines();
                if(this != null){
                     Ex_GameObject.safeDestory(gameObject);
                }
               
            }
        }

    }
}
