/*
 * Plays chained 2D animation prefabs. InitAnim stores end and message callbacks. OnAnimEnd either
 * spawns _nextAnim and hands it those callbacks, or fires the end callback, then destroys this
 * object. Animation events forwarded by SG_AnimEvent reach OnAnimMsg and onAudioPlay. OnSkip fades
 * everything out and ends the chain. Anim2D_Title shows the messages as localized text instead of
 * only logging them.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class Anim2D_Title : SG_2DAnim
    {
        [SerializeField] Ui_MsgAnim _msg;
        public override void OnAnimMsg(int id)
        {
            if (_msgKeys.Length > id)
            {
                // Shows the localized text of entry id using that entry's configured delay; ids
                // beyond the array are ignored.
                _msg.showMsg(_msgKeys[id]._msg.local(), _msgKeys[id]._delay);
            }
        }
        public override void OnAnimMsg(string str)
        {
            // Key-mode messages always use a fixed 3-second delay.
            _msg.showMsg(str.local(), 3);
        }
    }

    public class SG_2DAnim : MonoBehaviour
    {
        [SerializeField] GameObject _nextAnim;
        [SerializeField] protected msg_delay[] _msgKeys;
        [SerializeField] protected audioPair[] _audioList;
        [SerializeField] float _skipDelay = 3;

        protected Action _OnEnd;
        protected Action<int> _OnMsgID;
        protected Action<string> _OnMsgStr;

        [SerializeField] GameObject _skipBtn;
        [SerializeField] bool _canSkip;

        public virtual void InitAnim(Action onEnd = null, Action<int> onMsgID = null, Action<string> onMsgStr = null)
        {
            _OnEnd = onEnd;
            _OnMsgID = onMsgID;
            _OnMsgStr = onMsgStr;
        }

        /// <summary>
        /// _OnEnd fires only at the end of a chain: when a next animation is created, it receives
        /// the callbacks and this one does not fire. If _nextAnim has no SG_2DAnim, the code falls
        /// through and fires _OnEnd here.
        /// </summary>
        public void OnAnimEnd(float killDelay = 0)
        {
            CommonCode.Ex.log($"OnAnimEnd：{gameObject.name}", UnityEngine.Color.red);

            if (_nextAnim != null)
            {
                SG_2DAnim _2dAnim = Instantiate(_nextAnim).GetComponent<SG_2DAnim>();
                if (_2dAnim != null)
                {
                    _2dAnim.InitAnim(_OnEnd, _OnMsgID, _OnMsgStr);
                    endKill(killDelay);
                    return;
                }
            }

            _OnEnd?.Invoke();
            endKill(killDelay);
        }
        void endKill(float delay)
        {
            if (delay > 0)
            {
                CommonCode.Ex.delayCallAbsLite(delay, () =>
                {
                    // The object may already be destroyed when the delay runs out, so it is
                    // checked before Destroy.
                    if (this && gameObject != null)
                    {
                        Destroy(gameObject);
                    }
                });
            }
            else
            {
                if (gameObject != null)
                {
                    Destroy(gameObject);
                }
            }
        }

        public virtual void OnAnimMsg(int id)
        {
            if (_msgKeys.Length > id)
            {
                CommonCode.Ex.log($"处理文字信息 ID={id} ：key={_msgKeys[id]._msg} : msg={_msgKeys[id]._msg.local()}", UnityEngine.Color.red);
            }
        }
        public virtual void OnAnimMsg(string str)
        {
            CommonCode.Ex.log($"处理文字信息 key={str} : msg={str.local()}", UnityEngine.Color.red);
        }

        public virtual void onAudioPlay(int id)
        {
            // Only the first entry whose _id matches is played; an id with no entry plays nothing.
            foreach (var item in _audioList)
            {
                if (item._id == id)
                {
                    Ex.fmod_play("", item._event);
                    return;
                }
            }
        }

        private void OnEnable()
        {
            if (_skipBtn == null) { return; }

            if (_canSkip)
            {
                // With _skipDelay above zero, to receives false now and true once the delay passes
                // (if the component still exists); otherwise it receives true at once.
                _skipBtn.to(_skipDelay <= 0);
                if (_skipDelay > 0)
                {
                    CommonCode.Ex.delayCallAbsLite(_skipDelay, () =>
                    {
                        if (this != null)
                        {
                            _skipBtn.to(true);
                        }
                    });
                }
            }
            else { _skipBtn.to(false); }
            
        }

        public void OnSkip()
        {
            CanvasGroup cg = GetComponent<CanvasGroup>();
            if (cg == null)
            {
                cg = gameObject.AddComponent<CanvasGroup>();
            }
            // SetUpdate(true) runs the 0.5 s fade on unscaled time, so it finishes even when
            // timeScale is 0. After the fade, _OnEnd fires and the object is destroyed without
            // spawning _nextAnim.
            cg.DOFade(0, 0.5f).OnComplete(() => 
            {
                _OnEnd?.Invoke();
                endKill(0);
            }).SetUpdate(true);

            // CanvasGroup alpha does not affect SpriteRenderers, so their colours are faded
            // separately by coFade over the same 0.5 s.
            _sprs = GetComponentsInChildren<SpriteRenderer>();
            if (_sprs != null && _sprs.Length > 0)
            {
                StartCoroutine(coFade(0.5f));
            }

            Game_GlbFunc.screenMask(1f, 999);
        }

        SpriteRenderer[] _sprs;
        IEnumerator coFade(float time)
        {
            float colA = 1f;
            while (colA > 0)
            {
                yield return null;
                // Unscaled time keeps the fade going while paused; at 60 fps over 0.5 s, alpha
                // drops by about 0.033 per frame, so it ends after about 30 frames.
                float addVal = Time.unscaledDeltaTime / time;
                colA -= addVal;
                var col = Color.white;
                foreach (var item in _sprs)
                {
                    col = item.color;
                    col.a = colA;
                    item.color = col;
                }
            }
        }
    }

    [Serializable]
    public class audioPair
    {
        /// <summary>
        /// Matched against the id passed to onAudioPlay.
        /// </summary>
        public int _id;
        [FMODUnity.EventRef] public string _event = "";
    }
}
