/*
 * Drives a stone-throwing skill scene. entrance lowers every cloud by _fallDistance. playRoleAni
 * waits, moves the role's parent to _appearPosition and plays the start clip while scaling up. It
 * then runs the callback and loops. workOff plays the end clip while scaling back, returns the
 * parent and raises the clouds, and finishes after _fallTime. Start records the parent position
 * and role scale that workOff restores, so Start must run before workOff.
 */
using CommonCode;
using DG.Tweening;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class Ui_Skill_ThrowStone : Ui_Generic
    {
        #region inspector
        [SerializeField]
        private RectTransform[] _cloudList;
        [SerializeField]
        private float _fallDistance;
        [SerializeField]
        private float _fallTime;
        [SerializeField]
        private float _riseTime;

        [SerializeField]
        private RectTransform _role;
        [SerializeField]
        private SkeletonAnimation _roleAni;
        [SerializeField]
        private string _clipStart;
        [SerializeField]
        private string _clipLoop;
        [SerializeField]
        private string _clipEnd;

        [SerializeField]
        private float _appearTime;
        [SerializeField]
        private Vector2 _appearPosition;
        [SerializeField]
        private AnimationCurve _appearCurve;

        [SerializeField]
        private float _maxScale;
        [SerializeField]
        private AnimationCurve _scaleStartCurve;
        [SerializeField]
        private AnimationCurve _scaleEndCurve;
        #endregion

        RectTransform _roleTrans;
        private Vector2 _originalPos;
        private Vector3 _originalScale;

        private void Start()
        {
            // Position tweens act on this parent, while scale tweens act on _role itself.
            _roleTrans = _role.transform.parent.GetComponent<RectTransform>();
            _originalPos = _roleTrans.anchoredPosition;
            _originalScale = _role.transform.localScale;
        }

        private void OnDestroy()
        {
            foreach (var c in _cloudList)
            {
                // Passing false kills the tweens without jumping them to their end values.
                c.DOKill(false);
            }
            _roleTrans.DOKill(false);
            _role.DOKill(false);
        }

        public void entrance()
        {
            foreach (var c in _cloudList)
            {
                // The move is relative to where each cloud is now, so the clouds only return to
                // their start when entrance and workOff are called in pairs.
                c.DOAnchorPosY(c.anchoredPosition.y - _fallDistance, _fallTime);
            }
        }

        public void playRoleAni(float delayTime, Action action)
        {
            StartCoroutine(coRoleAni(delayTime, action));
        }

        private IEnumerator coRoleAni(float delayTime, Action action)
        {
            yield return new WaitForSeconds(delayTime);
            // This fixed clip plays once while the parent moves into place.
            _roleAni.AnimationState.SetAnimation(0, "huxi", false);
            _roleTrans.DOAnchorPos(_appearPosition, _appearTime).SetEase(_appearCurve);
            yield return new WaitForSeconds(_appearTime);
            var track = _roleAni.AnimationState.SetAnimation(0, _clipStart, false);
            // The scale tween takes exactly as long as the clip, so both end together. For
            // example, with a 0.8-second clip the role reaches _maxScale at 0.8 seconds.
            _role.DOScale(Vector3.one * _maxScale, track.Animation.Duration).SetEase(_scaleStartCurve);
            yield return new WaitForSeconds(track.Animation.Duration);
            // The callback runs after the start clip and before the loop clip begins, and it must
            // not be null.
            action();
            _roleAni.AnimationState.SetAnimation(0, _clipLoop, true);
        }

        public IEnumerator workOff()
        {
            var track = _roleAni.AnimationState.SetAnimation(0, _clipEnd, false);
            _role.DOScale(_originalScale, track.Animation.Duration).SetEase(_scaleEndCurve);

            yield return new WaitForSeconds(track.Animation.Duration);
            // The parent returns over _fallTime, the same time the clouds take to rise.
            _roleTrans.DOAnchorPos(_originalPos, _fallTime);
            foreach (var c in _cloudList)
            {
                c.DOAnchorPosY(c.anchoredPosition.y + _fallDistance, _fallTime);
            }

            // A caller yielding workOff resumes only after the clouds have finished moving.
            yield return new WaitForSeconds(_fallTime);
        }
    }
}
