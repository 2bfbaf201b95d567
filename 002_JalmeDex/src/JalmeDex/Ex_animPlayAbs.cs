/*
 * Plays the Animation component's default clip on unscaled time, so it keeps running while
 * Time.timeScale is 0: progress restarts on each enable, and every Update sets normalized time
 * from elapsed seconds and samples the clip.
 */
using JalmeDex;
using UnityEngine;

namespace JalmeDex
{
    public class Ex_animPlayAbs : MonoBehaviour
    {
        private Animation _ani;
        private string _name;

        private float progressTime;

        void Awake()
        {
            _ani = GetComponent<Animation>();
            _name = _ani.clip.name;
        }

        void OnEnable()
        {
            progressTime = 0;
        }

        void Update()
        {
            if (!_ani.isActiveAndEnabled)
            {
                return;
            }

            AnimationState statep = _ani[_name];
            progressTime += Time.unscaledDeltaTime;
            statep.normalizedTime = progressTime / statep.length;
            _ani.Sample();
        }
    }
}
