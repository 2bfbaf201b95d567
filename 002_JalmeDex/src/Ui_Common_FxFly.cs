/*
 * Plays a coin-burst effect from a sender rect to the configured target. FxFlyEffect spawns the
 * start effect at the sender. A coroutine then launches wave bursts 0.1 seconds apart, each made
 * of 10 randomly chosen flying objects. Each object starts at zero scale near the sender and is
 * reparented under the target. It tweens along a straight line bent sideways by a curve picked
 * once per burst, then destroys itself. The last object of every burst invokes OnEnd and spawns
 * the end effect at the target, so OnEnd runs once per wave.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CSText = System.Text;
using UnityAnimator = UnityEngine.Animator;
using static CommonCode.Ex;
using UnityObject = UnityEngine.Object;
using UILayer = UnityEngine.LayerMask;
using static JalmeDex.Ex;
using JalmeDex;
using static Spine.AnimationState;
using CommonCode;
using System.Collections.Generic;

/// <summary>
///此挂件用于 伤害转无敌喷射金币效果 挂件作用 用到金币效果的UI中
/// </summary>
[DisallowMultipleComponent]
public class UI_Common_FxFly : MonoBehaviour 
{
    [SerializeField]
    FxFly_Conf _fly_Conf;
    private float _scale = 1;

    public  void FxFlyEffect(RectTransform sender, int wave,Action OnEnd = null)
    {
        // Divides by the root's scale. For example, a config scale of 1 under a root scaled 0.5
        // gives 2, so effects appear at scale 1 relative to the root's parent.
        _scale = _fly_Conf._scale / _fly_Conf._fxFlyRoot.localScale.x;
        Transform fx = Instantiate(_fly_Conf._startEffect.loaded, _fly_Conf._fxFlyRoot).transform as RectTransform;
        fx.localScale = UnityEngine.Vector3.one * _scale;
        fx.position = sender.position;
        StartCoroutine(coFxFly(sender, _fly_Conf._targetRect, wave, _fly_Conf._endEffect,OnEnd));
    }

    IEnumerator coFxFly(RectTransform sender, RectTransform targetRect, int wave, RefGameObject fxEnd, Action OnEnd = null)
    {
        // A wave of 3 launches 30 objects over about 0.2 seconds.
        for(int i = 0;i < wave;++i)
        {
            fxFly(sender, targetRect, 10, fxEnd,OnEnd );
            yield return new WaitForSeconds(0.1f);
        }
    }

    void fxFly(RectTransform sender, RectTransform targetRect, int num, RefGameObject fxEnd, Action OnEnd = null) {
        var curve =  CommonCode.Ex.randGet(_fly_Conf._fxCurve, null);
        for (int j = 0; j < num; ++j) {
            // Copies j so each completion callback sees its own index; the loop variable itself is
            // shared.
            int index = j;
            var go = CommonCode.Ex.randGet(_fly_Conf._flyGos, null).loaded;
            var fx_go = Instantiate(go, _fly_Conf._fxFlyRoot);
            var fx = fx_go.transform as RectTransform;

            fx.position = sender.position;
            fx.localScale = UnityEngine.Vector3.zero;
            fx.localEulerAngles = UnityEngine.Vector3.zero;
            fx.anchoredPosition += new UnityEngine.Vector2(CommonCode.Ex.rand(80f), CommonCode.Ex.rand(80f));
            // SetParent keeps the world position, so the scattered start point carries over into
            // the target's space.
            fx.SetParent(_fly_Conf._targetRect);

            float offLen = CommonCode.Ex.rand(0.1f, 0.3f);

            var startPos = fx.anchoredPosition;
            var disEndPos = targetRect.anchoredPosition + new UnityEngine.Vector2(CommonCode.Ex.rand(32f), CommonCode.Ex.rand(32f));
            var moveDis = disEndPos - startPos;
            // Duration grows with distance: 1000 units with _standardDis 2000 takes 0.5 seconds.
            var time = (1f) * moveDis.magnitude / _fly_Conf._standardDis;
            CommonCode.Ex.fromTo(0f, 1f, delegate (float val) {
                var tempPos = startPos + moveDis * val;

                // The curve value times offLen (0.1 to 0.3) pushes the object along _offDir.
                tempPos += _fly_Conf._offDir * (curve.Evaluate(val) * offLen);

                if (fx != null)
                    fx.anchoredPosition = tempPos;

            }, time, null, () =>
            {
                // The object may already be destroyed when the tween ends.
                if (fx_go != null)
                    Ex_GameObject.safeDestory(fx_go.gameObject);
                // Only the burst's last object goes on to run OnEnd and the end effect.
                if (index < num - 1)
                    return;
                OnEnd?.Invoke();

                if (_fly_Conf._targetRect == null)
                    return;

                UnityEngine.Debug.Log(_fly_Conf._targetRect);
                Transform endFx = Instantiate(fxEnd.loaded, _fly_Conf._targetRect.parent).transform as RectTransform;
                endFx.localScale = UnityEngine.Vector3.one * _scale;
                endFx.position = targetRect.position;
            }, CommonCode.Ex.rand(0f, 0.2f), () =>
            {
                // Until this callback runs, the object stays at zero scale and is invisible.
                if (fx != null)
                    fx.localScale = UnityEngine.Vector3.one * _scale;
            });
        }
    }

}

/// <summary> 特效配置组件 </summary>
[System.Serializable]
public class FxFly_Conf
{
    public RefGameObject[] _flyGos;
    public RectTransform _targetRect; //target
    public RefGameObject _startEffect;
    public RefGameObject _endEffect;
    public AnimationCurve[] _fxCurve;
    public RectTransform _fxFlyRoot;
    public Vector2 _offDir;

    public float _scale = 1;
    /// <summary>
    /// Distance covered in one second of flight.
    /// </summary>
    public float _standardDis = 2000;
}
