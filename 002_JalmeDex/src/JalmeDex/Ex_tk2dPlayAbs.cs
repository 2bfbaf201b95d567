/*
 * While the game is paused, advances the tk2d sprite animation by real frame time multiplied by
 * _playScale. For example, a 0.02 s frame at scale 0.5 moves it 0.01 s.
 */
using UnityEngine;
namespace JalmeDex
{
    public class Ex_tk2dPlayAbs : MonoBehaviour
    {
        [SerializeField]
        float _playScale = 1f;

        tk2dSpriteAnimator _ani;

        void Awake()
        {
            _ani = GetComponent<tk2dSpriteAnimator>();
        }

        void Update()
        {
            if (Time.timeScale < 0.001f)
            {
                _ani.UpdateAnimation(Time.unscaledDeltaTime * _playScale);
            }
        }
    }
}
