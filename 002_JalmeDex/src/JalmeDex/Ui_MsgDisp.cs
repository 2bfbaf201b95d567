/*
 * Ui_MsgAnim is a Ui_Tip that starts its frame at _posStart and shows each message in the colour
 * _msg had at init, for a chosen stay time. msg_delay pairs a message with a delay that defaults
 * to 3.0.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using CommonCode;

namespace JalmeDex
{
    public class Ui_MsgAnim : Ui_Tip
    {
        Color _curColor;
        protected override void onInit()
        {
            CommonCode.Ex.log("初始化 msgAnim", Color.yellow);
            this._frame.anchoredPosition3D = _posStart;

            this._curColor = this._msg.color;
        }

        public void showMsg(string msg, float stayTime = 3)
        {
            this._stayTime = stayTime;
            this.showTip(msg, _curColor, false);
        }
    }

    [Serializable]
    public class msg_delay
    {
        public string _msg;
        public float _delay = 3.0f;
    }
}
