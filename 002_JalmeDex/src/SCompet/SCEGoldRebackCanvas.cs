/*
 * Pauses play and shows a gold amount formatted by toKMBStr. On Hide it resumes play, destroys the
 * canvas and invokes the caller's callback.
 */
using System;
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SCompet
{
    /// <summary>
    /// 赛季无尽 - 回档获取金币canvas
    /// </summary>
    [Path("Canvas_SCompet/SCEGoldRebackCanvas", true, isGlb: true)]
    public class SCEGoldRebackCanvas : AComCanvas<SCEGoldRebackCanvas>
    {
        public Text goldTxt;

        private Action _onClose;

        public void Show(int gold, Action onClose)
        {
            _onClose = onClose;
            gameObject.SetActive(true);
            
            goldTxt.text = gold.toKMBStr();

            Game_ExFunc.timeScaleSet(0.0001f);
            ComBattleUtil.EnableBattle(false);
        }

        public void Hide()
        {
            Game_ExFunc.timeScaleSet(1f);
            ComBattleUtil.EnableBattle(true);
            
            Destroy(gameObject);
            // The callback runs after time scale and battle are restored, so it sees normal play.
            _onClose?.Invoke();
        }
    }
}
