/*
 * Moves one icon along a curved path while scaling it up from zero. It then hides the icon, plays
 * a sound, shows the arrival effect and reports back through onComplete.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using DG.Tweening;

namespace Season6
{
    public class S6FlyEffect : MonoBehaviour
    {
        public float flyTime = 1;
        public List<Vector3> path = new List<Vector3>();
        public GameObject iconRoot;
        public System.Action<S6FlyEffect> onComplete;
        public AnimationCurve pathCure;
        public AnimationCurve scaleCure;
        public GameObject arriveEffect;
        
        /// <summary>
        /// The controller sets index at spawn; it is not saved with the prefab.
        /// </summary>
        [NonSerialized]
        public int index;

        void OnDisable()
        {
            // Killing tweens on disable stops a hidden effect from moving on or firing onComplete.
            transform.DOKill();
        }

        public void Fly()
        {
            if (arriveEffect != null)
            {
                arriveEffect.SetActive(false);
            }
            if (iconRoot != null)
            {
                iconRoot.SetActive(true);
            }
            // Running tweens are killed first, so calling Fly again restarts the path instead of
            // stacking a second one.
            transform.DOKill();

            // CatmullRom curves smoothly through each point in path, in the object's local space.
            Season2.TweenExtend.UseCustomTimeScale(transform.DOLocalPath(path.ToArray(), flyTime, PathType.CatmullRom, PathMode.Full3D).SetEase(pathCure)
                .OnComplete(() =>
                {
                    if(iconRoot!=null)
                    {
                        iconRoot.SetActive(false);
                    }
                    JalmeDex.Ex.fmod_play("", "event:/s4/collcet_token", Vector3.zero);
                    if (arriveEffect !=null)
                    {
                        arriveEffect.SetActive(true);
                    }   
                    onComplete?.Invoke(this);
                }));

            //缩放
            this.transform.localScale = Vector3.zero;
            Season2.TweenExtend.UseCustomTimeScale(transform.DOScale(1, flyTime).SetEase(scaleCure));
        }
    }
}
