/*
 * On Start, makes each listed Animation loop its default clip and starts playing it, skipping
 * empty slots.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace CommonCode
{
    public class Ex_PlayAniLoop : MonoBehaviour
    {
        [SerializeField]
        Animation[] _aniArray;

        private void Start()
        {
            foreach (var ani in _aniArray)
            {
                if (ani == null)
                {
                    continue;;    
                }
                
                // Loop mode is set both on the clip asset and on the component's AnimationState
                // for that clip, so the state that Play uses loops.
                ani.clip.wrapMode = WrapMode.Loop;
                ani[ani.clip.name].wrapMode = WrapMode.Loop;
                ani.Play(ani.clip.name);
            }
        }
        
       
        
    }
}
