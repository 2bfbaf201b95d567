/*
 * Flies a box effect from where it spawns to a fixed spot in the UI along an arched path, scaling
 * it by a curve, then destroys it and calls back. CreateEffect clones a cached prefab. Fly starts
 * a coroutine that swaps the skeleton's atlas material for a UI material and turns off its
 * collider, waits one frame, moves under the UI item position and tweens. The callback runs only
 * if the object still exists when the tween ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using FMOD;
using JalmeDex;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;
using UnityEngine;
using UnityEngine.UI;

namespace SBox
{
    /// <summary>
    /// 飞行特效
    /// </summary>
    public class SBoxFlyEffect : MonoBehaviour
    {

        private static SBoxFlyEffect _pre;

        private static SBoxFlyEffect pre
        {
            get
            {
                if (_pre == null)
                {
                    _pre = ResLoader.Load<SBoxFlyEffect>("Effects_SBox/SBoxFlyEffect");
                }
                return _pre;
            }
        }

        public static SBoxFlyEffect CreateEffect()
        {
            var ret = GameObject.Instantiate<SBoxFlyEffect>(pre);
            ret.gameObject.SetActive(true);
            return ret;
        }

        /// <summary>
        /// Local position under the UI parent the effect is moved into before the tween, not a
        /// world position.
        /// </summary>
        public Vector3 flyToPos;
        public AnimationCurve flyScaleCurve;
        /// <summary>
        /// Sampled by the fraction of the distance already travelled, 0 at the start and 1 at the
        /// target, then scaled by flyHeight and added to y.
        /// </summary>
        public AnimationCurve heightCure;
        public float flyHeight = 4f;
        public float flyTime = 1f;
        public SkeletonAnimation skAni;
        public Material flyMat;


        public void Fly(Action onFinish = null)
        {
            //飞一个飞行特效过去
            StartCoroutine(DoFly(onFinish));
        }

        IEnumerator DoFly(Action onFinish = null)
        {
            if (flyMat != null && skAni != null)
            {
                //换成UI的材质
                var skRend = skAni.GetComponent<SkeletonRenderer>();
                Material mat = null;

                // Falls back to the default skin when none is set, so the search still has
                // attachments to scan.
                var skin = skAni.Skeleton.Skin;
                if (skin == null)
                {
                    skin = skAni.Skeleton.Data.DefaultSkin;
                }
                if (skin != null)
                {
                    // Takes the material of the first attachment that has an atlas region; only
                    // that one material is overridden.
                    foreach (KeyValuePair<Skin.AttachmentKeyTuple, Attachment> a in skin.Attachments)
                    {
                        AtlasRegion region = a.Value.GetRegion();
                        if (region != null)
                        {
                            mat = region.page.rendererObject as Material;
                            break;
                        }
                    }
                    if (mat != null)
                    {
                        skRend.CustomMaterialOverride[mat] = flyMat;
                    }
                }
                //宝箱不要采集
                var box = skAni.GetComponentInChildren<BoxCollider>();
                if (box != null)
                {
                    box.enabled = false;
                }
            }
            yield return null;
            var ui = Ex_FlyPosList.Inst.rItemPos;
            var vals = Vals.Inst;
            // SetParent keeps world position by default, so startPos is the spawn point expressed
            // in the UI parent's local space.
            this.transform.SetParent(ui);
            var startPos = this.transform.localPosition;
            var toPos = flyToPos;
            var dirV = toPos - startPos;
            var oriScale = this.transform.localScale;
            float totalLen = dirV.magnitude;
            // val tweens from 1 down to 0 over flyTime seconds; val 0.5 puts the object halfway
            // to flyToPos.
            DOTween
                .To(() => 1f, val =>
                {
                    var pos = dirV * (1 - val);
                    float len = pos.magnitude;
                    // Works out to 1 - val, e.g. dirV (10,0,0) and val 0.5 give pos (5,0,0), len 5
                    // and lenPec 0.5, the middle of both curves.
                    float lenPec = len / totalLen;
                    pos.y += heightCure.Evaluate(lenPec) * flyHeight;
                    this.transform.localPosition = startPos + pos;

                    var fScale = flyScaleCurve.Evaluate(lenPec);
                    var scale = oriScale * fScale;
                    this.transform.localScale = scale;
                }, 0f, flyTime)
                .SetEase(Ease.InOutSine)
                .OnComplete(() =>
                {
                    // Skips destroy and onFinish when the object was already destroyed during the
                    // tween.
                    if (this != null)
                    {
                        GameObject.Destroy(this.gameObject);
                        onFinish?.Invoke();
                    }
                });
        }
    }
}
