/*
 * Fades an object out and then destroys it. hideAndDestroy collects one fade action for each tk2d
 * sprite (alpha) and each Animator (scale) among the children. doHide then calls these actions
 * every frame with the remaining fraction of _hideTime and destroys the object at the end. With
 * nothing to fade, the object is destroyed at once.
 */
using System;
using System.Collections;
using CommonCode;
using UnityEngine;
using UnityEngine.Serialization;

public class fx_tool_hide : MonoBehaviour {

    [SerializeField] private float _hideTime = 0.2f;
        private Color tempColor = Color.white;
        private Action<float> fade;

    [SerializeField] private bool _hasTk2d;

    [SerializeField] private bool _hasAnim;
    
	public void hideAndDestroy () {
        bool hasHide = false;
        if (_hasTk2d)
        {
            var sprs = GetComponentsInChildren<tk2dSprite>();
            foreach (tk2dSprite spr in sprs)
            {
                fade += newA =>
                {
                    tempColor.a = newA;
                    // All sprites share tempColor, so each one ends up white with the faded alpha
                    // instead of keeping its own colour.
                    spr.color = tempColor;
                } ;
                hasHide = true;
            }
        }
        
        if (_hasAnim)
        {
            var anims = GetComponentsInChildren<Animator>();
            foreach (Animator anim in anims)
            {
                // The scale is captured at this point, so the shrink runs from the scale at call
                // time toward zero.
                var origScale = anim.transform.localScale;
                fade += newA =>
                {
                    anim.transform.localScale = origScale * newA ;
                } ;
                hasHide = true;
            }
        }
        
        if (hasHide)
        {
           StartCoroutine(doHide());
        }
        else
        {
            Ex_GameObject.safeDestory(gameObject);
        }
    }

        IEnumerator doHide()
        {
            float timeLeft = _hideTime;
            while (gameObject != null && timeLeft > 0)
            {
                yield return null;
                // smoothDeltaTime is scaled, so the fade stalls while the time scale is zero. For
                // example, with _hideTime 0.2 a 0.05 s frame gives a fraction of 0.75.
                timeLeft -= Time.smoothDeltaTime;
                fade?.Invoke(timeLeft / _hideTime);
            }
            Ex_GameObject.safeDestory(gameObject);
        }
}
