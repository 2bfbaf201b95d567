/*
 * Makes a tk2d sprite's alpha pulse by sampling a looping animation curve over real time, with
 * each flare starting at a random phase.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    [RequireComponent(typeof(tk2dSprite))]
    public class Ex_LightFlare : MonoBehaviour
    {
        [SerializeField] ValMinMax _alphaRange = new ValMinMax(0.3f, 1);
        [SerializeField] AnimationCurve _curve;

        tk2dSprite _spr;
        Color _color;

        float _seed;

        void Awake()
        {
            _spr = GetComponent<tk2dSprite>();
            _color = _spr.color;
            _curve.preWrapMode = WrapMode.Loop;
            _curve.postWrapMode = WrapMode.Loop;
            // A random phase in [0, 1] keeps several flares from pulsing in step.
            _seed = Random.Range(0, 1f);
        }

        void Update()
        {
            // Uses real time since startup, so the pulse continues while the game is paused. A
            // curve value of 0 gives alpha _alphaRange._min.
            _color.a = _alphaRange._min + _alphaRange.Dis*_curve.Evaluate(_seed + Time.realtimeSinceStartup);
            _spr.color = _color;
        }

    }
}
