/*
 * Shows toast tips one at a time through a queue. showTip starts a tip at once when none is
 * animating; otherwise it queues the message at the back. With showNow set, it stops the running
 * tip and queues the new one at the front. Update starts the next queued tip whenever nothing is
 * animating. Each tip slides and fades in along a curve, stays, then plays the curve in reverse.
 * All timing uses unscaled time, so tips keep moving while game time is paused.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
using static CommonCode.Ex;

namespace JalmeDex
{
    /// <summary>
    /// One queued tip with its text colour and optional background colour.
    /// </summary>
    internal struct Ui_Tip_Msg
    {
        public string _msg;
        public Color _color;
        public bool _showBackColor;
        public Color _backcolor;
        public Ui_Tip_Msg(string msg,Color c, bool _changeBackColor,Color backc)
        {
            this._msg = msg;
            this._color = c;
            this._showBackColor = _changeBackColor;
            this._backcolor = backc;
        }
    }
    public class Ui_Tip : Ui_Generic
    {
        [SerializeField] protected Text _msg;
        [SerializeField] protected RectTransform _frame;
        [SerializeField] private bool _keepFrameShow;
        [SerializeField] protected float _stayTime = 3.0f;
        [SerializeField] private float _tweenTime = 0.2f;
        [SerializeField] protected Vector3 _posStart;
        [SerializeField] private Vector3 _posShow;
        [SerializeField] private AnimationCurve _posCurve;
        [SerializeField] protected Image _backTip;

        /// <summary>
        /// Pending tips; the first node is shown next.
        /// </summary>
        private LinkedList<Ui_Tip_Msg> _msgInQueue = new LinkedList<Ui_Tip_Msg>();

        public static Ui_Tip Inst{get{ return Glb<Ui_Tip>.Inst; } }

        /// <summary>
        /// The background colour captured at init, restored for tips that do not ask for a custom
        /// one.
        /// </summary>
        Color mBackDefultColor;

        protected override void onInit()
        {
            // Registers this instance as the global tip panel used by Inst.
            Glb<Ui_Tip>.Inst = this;
            this._frame.anchoredPosition3D = this._posStart;
            if (_backTip != null)
                mBackDefultColor =  _backTip.color;
            if(!_keepFrameShow)
                _frame.gameObject.SetActive(false);
        }


        public void showTip(string msg, Color c, bool showNow, bool _changeBackColor = false, Color backc = default)
        {
            if (_coTipShow == null)
                pushTip(msg, c,_changeBackColor,backc);
            else
            {
                // Interrupting stops the current tween where it is and queues the new message
                // first. Update shows it on a later frame, and pushTip resets the frame position.
                if (showNow)
                {
                    StopCoroutine(_coTipShow);
                    _coTipShow = null;
                    this._msgInQueue.AddFirst(new Ui_Tip_Msg(msg, c,_changeBackColor,backc));
                }
                else
                    this._msgInQueue.AddLast(new Ui_Tip_Msg(msg, c, _changeBackColor, backc));
            }
        }

        void pushTip(string msg, Color c, bool _changeBackColor, Color backc)
        {
            // Resets to the start position, since an interrupted tween can leave the frame
            // mid-slide.
            this._frame.anchoredPosition3D = this._posStart;
            CommonCode.Ex.textSet(this._msg, msg,LangPack.rFontS);
            this._msg.color = c;
            if(_backTip!=null)
            {
                if (_changeBackColor)
                    _backTip.color = backc;
                else
                    _backTip.color = mBackDefultColor;
            }
            // The enumerator is stored before starting, so _coTipShow already marks the panel busy
            // when Update runs.
            StartCoroutine(_coTipShow = coTipShow(msg, c));
        }

        /// <summary>
        /// Non-null while a tip animates; cleared when the coroutine ends or when showTip
        /// interrupts it.
        /// </summary>
        IEnumerator _coTipShow = null;

        IEnumerator coTipShow(string msg, Color c)
        {
            _frame.gameObject.SetActive(true);
            Vector3 disVec = _posShow - _posStart;
            // Turns elapsed time into curve input from 0 to 1. For example, with a 0.2 s tween,
            // 0.1 s elapsed gives 0.5.
            float mulFactor = 1 / _tweenTime;
            float timeStamp = 0;
            Color _curColor = c;
            while (timeStamp < _tweenTime)
            {
                float index = timeStamp * mulFactor;
                _frame.anchoredPosition3D = this._posStart + disVec * this._posCurve.Evaluate(index);
                timeStamp += Time.unscaledDeltaTime;
                // Text alpha follows the same curve as the position, so the tip fades in as it
                // slides.
                _curColor.a = c.a * _posCurve.Evaluate(index);
                _msg.color = _curColor;
                yield return null;
            }
            _msg.color = c;
            _frame.anchoredPosition3D = this._posShow;
            timeStamp = _stayTime;
            while (timeStamp > 0)
            {
                timeStamp -= Time.unscaledDeltaTime;
                yield return null;
            }
            // Time runs back from _tweenTime to 0, so the same curve plays in reverse for the
            // exit.
            timeStamp = _tweenTime;
            while (timeStamp > 0)
            {
                float index = timeStamp * mulFactor;
                _frame.anchoredPosition3D = this._posStart + disVec * this._posCurve.Evaluate(index);
                timeStamp -= Time.unscaledDeltaTime;
                _curColor.a = c.a * _posCurve.Evaluate(index);
                _msg.color = _curColor;
                yield return null;
            }
            _frame.anchoredPosition3D = _posStart;
            CommonCode.Ex.textSet(this._msg, "",LangPack.rFontS);
            _coTipShow = null;
            if(!_keepFrameShow)
                _frame.gameObject.SetActive(false);
        }

        void Update()
        {
            // Starts at most one queued tip per frame, and only when none is animating.
            if (_coTipShow == null && _msgInQueue.Count > 0)
            {
                Ui_Tip_Msg m =  _msgInQueue.First.Value;
                _msgInQueue.RemoveFirst();
                pushTip(m._msg, m._color,m._showBackColor,m._backcolor);
            }
        }

        /// <summary>
        /// Empties only the queue; a tip already animating finishes normally.
        /// </summary>
        public void clearTip()
        {
            _msgInQueue.Clear();
        }
    }
}
