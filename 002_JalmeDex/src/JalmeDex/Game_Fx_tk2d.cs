/*
 * Drives a tk2d sprite effect. It tints the sprite from its initial color toward _tweenColor as
 * the tween rate advances, ends when the sprite animation completes, and flips the sprite by
 * direction.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex {
[RequireComponent(typeof(tk2dSprite))]
public class Game_Fx_tk2d : Game_Fx {

    [SerializeField] Color _tweenColor = new Color(1f,1f,1f,1f);
    [SerializeField] AnimationCurve _tweenColorCurve;
    [SerializeField] bool _noFlip;
    //tk2d组件
    tk2dSprite _spr;
    Color _initColor;
    
    protected override void onInit() {
        _spr = GetComponent<tk2dSprite>();
        _initColor = _spr.color;
        var animator = GetComponent<tk2dSpriteAnimator>();
        if(animator != null) {
            animator.AnimationCompleted += (theAni,clip)=>{
                end();
            };
        }
    }

    
    protected override void onUpdate(float tweenRate) 
    {
        base.onUpdate(tweenRate);

        // A curve with fewer than two keys is ignored, so with no curve a rate of 0.5 gives the
        // color halfway between the two.
        float t = _tweenColorCurve.length > 1 ? _tweenColorCurve.Evaluate(tweenRate) : tweenRate;
        _spr.color = Color.Lerp(_initColor, _tweenColor, t);
    }

    protected override void setDirImpl(Vector3 dir) {
        if (_noFlip) {
            return;
        }
        if(dir.x>0) {
            _spr.FlipX = false;
        }else if(dir.x<0) {
            _spr.FlipX = true;
        }
    }

}

}
