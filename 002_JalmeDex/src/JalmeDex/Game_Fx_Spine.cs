/*
 * Plays a list of Spine clips in order on track 0, with start and end sound events around each,
 * then ends the effect; it also flips the skeleton relative to its original flip by direction.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;
using System;

namespace JalmeDex {

[Serializable]
public class Game_Fx_SpineClip
{
    [SpineAnimation] public string _clipName;
    public bool _loop;
    public float _time;
    [FMODUnity.EventRef]public string _sndStart;
    [FMODUnity.EventRef]public string _sndEnd;

}
public class Game_Fx_Spine : Game_Fx {
    [SerializeField] SkeletonAnimation _comp;
    [SerializeField] Game_Fx_SpineClip[] _clipList;
    [SerializeField] bool _noFlip;
    private bool _compOriFlip;
    [SerializeField] float _timeScale = 1f;
    protected override void onInit() {
        _compOriFlip = _comp.Skeleton.FlipX;
        StartCoroutine(coPlayClip());
    }

    IEnumerator coPlayClip() {
        for (int i=0;i<_clipList.Length;i++) {
            var clip = _clipList[i];
            var track = _comp.state.SetAnimation(0, clip._clipName, clip._loop);
            track.TimeScale = _timeScale;
            Ex.fmod_play("", clip._sndStart);
            // A _time below 0.01 means wait for the animation's own length. The wait is divided by
            // _timeScale, so a 2-second clip at scale 2 waits 1 second.
            yield return new WaitForSeconds((clip._time<0.01f?track.Animation.Duration : clip._time)/_timeScale);
            Ex.fmod_play("", clip._sndEnd);
        }
        end();
    }

    protected override void setDirImpl(Vector3 dir) {
        if (_noFlip) {
            return;
        }
        if (dir.x>0) {
            _comp.Skeleton.FlipX = _compOriFlip;
        }else if (dir.x<0) {
            _comp.Skeleton.FlipX = !_compOriFlip;
        }
    }

}
}
