/*
 * Shows the summon command buttons only while in a level with a visible player and summons, and
 * hides them when another UI object overlaps them. Update polls these conditions every _checkFrame
 * frames and calls CheckGuide while the buttons are visible. The one-time guide needs the first
 * equipped item to be an equip with a sum subtype. It slows game time to near zero and runs a
 * real-time coroutine until the player taps the highlighted area. The two buttons lock every
 * player summon onto the player's AI target or onto the player.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using TMPro;

namespace JalmeDex
{
    public class ui_battle_summonAI_ex : MonoBehaviour
    {
        [SerializeField]
        private GameObject _btns;
        [SerializeField]
        private RectTransform _trans;
        [SerializeField]
        private GameObject _checkObj;
        /// <summary>
        /// Polling interval in frames; Start raises values below 1 to 1, so the modulo in Update
        /// never divides by zero.
        /// </summary>
        [SerializeField]
        private int _checkFrame = 6;

        private Vector2 moveDir = new Vector2(-25, 0.0f);
        private int step = 0;
        /// <summary>
        /// Upper bound for the overlap-counting loop in Update.
        /// </summary>
        private int maxStep = 8;
        private Transform[] _checkObjTrans;
        private Transform[] _btnTrans;
        private float curCheckTime;
        private bool _guideRunning;

        void Start()
        {
            if (_checkFrame < 1)
            {
                _checkFrame = 1;
            }
            // Child transforms are collected once and passed to the overlap checks in Update.
            if (_checkObjTrans == null)
            {
                _checkObjTrans = _checkObj.GetComponentsInChildren<Transform>();
            }
            if (_btnTrans == null)
            {
                _btnTrans = _btns.GetComponentsInChildren<Transform>();
            }
        }
        // A disable stops the guide coroutine, so the flag is cleared and the guide can start
        // again once the buttons show.
        void OnDisable()
        {
            _guideRunning = false;
        }
        #region 引导
        private void CheckGuide()
        {
            // Skipped while this guide already runs, while another guide is shown, or once it is
            // saved as complete.
            if (_guideRunning || Ui_Guide.isInGuide() || Game_SaveLoad.isGuideComplete("_guide_summonAiBtn"))
            {
                return;
            }
            // The guide continues only when equip slot 0 holds an item whose prefab is a
            // Game_ItemEquip with sum among its space-separated subtype tokens; every other case
            // returns.
            if (Game_SaveLoad.rEquips[0] != null)
            {
                Game_Item pfb = Game_Item.getPfb(((string)Game_SaveLoad.rEquips[0]).toItemData()[0]);
                if (pfb == null)
                {
                    return;
                }
                Game_ItemEquip equip = pfb as Game_ItemEquip;
                if (equip == null)
                {
                    return;
                }
                if (equip.rSubType.Split(' ').findIndex(val => val == "sum") <= -1)
                {
                    return;
                }
            }
            else
            {
                return;
            }
            //先暂停游戏
            Game_ExFunc.cancelTimeCtrl();
            // Game time is now near zero, which is why the coroutine waits with
            // WaitForSecondsRealtime.
            Game_ExFunc.timeScaleSet(0.00001f);
            _guideRunning = true;
            StartCoroutine(coGuideSummonAIBtn());
        }
        private IEnumerator coGuideSummonAIBtn()
        {
            yield return new WaitForSecondsRealtime(1f);

            // If the buttons were hidden during the wait, the coroutine ends with the guide not
            // marked complete and the time scale restored.
            if (!_btns.activeInHierarchy)
            {
                Game_ExFunc.timeScaleSet(1);
                _guideRunning = false;
                yield break;
            }
            bool wait = true;
            GuideInfos info = new GuideInfos("ui_guide_summonAiBtn");
            info.opType = GuideOpType.OpArea;
            info.posType = GuidePos.LeftCenter_Up;
            // The highlight area is centred on the buttons, with a size of 150 by 110.
            info.opArea = new Vector3[] { _btns.transform.position, new Vector3(150, 110) };
            info.animDataId = 1;
            info.onOpSucc = (eventData) => { wait = false; };
            Ui_Guide.showGuide(info);

            // Polls once a frame until the guide reports the tap; only then is completion saved
            // and the time scale restored.
            while (wait)
            {
                yield return null;
            }
            Game_SaveLoad.setGuideComplete("_guide_summonAiBtn");
            Game_SaveLoad.save();
            Game_ExFunc.timeScaleSet(1);
            _guideRunning = false;
        }
        #endregion
        void Update()
        {
            // With _checkFrame at 6, the rest of Update runs on every sixth frame.
            if (Time.frameCount % _checkFrame != 0)
            {
                return;
            }
            if (Check.isInLevel() && Check.isPlayerVisible() && Check.hasSummon())
            {
                if (!_btns.activeInHierarchy)
                {
                    _btns.SetActive(true);
                    // The step counter resets only when the buttons are newly shown.
                    step = 0;
                }
                if (_checkObj != null)
                {
                    // Counts up while the check object is reported as overlapped, stopping at
                    // maxStep (8).
                    while (step < maxStep && Check.hasUIObjOver(_checkObj, _checkObjTrans))
                    {
                        step++;
                    }
                }
                // The buttons give way to overlapping UI, except while a guide is showing, which
                // can be this one.
                if (Check.hasUIObjOver(_btns, _btnTrans) && !Ui_Guide.isInGuide())
                {
                    _btns.SetActive(false);
                }
                if (_btns.activeInHierarchy)
                {
                    CheckGuide();
                }
            }
            else
            {
                if (_btns.activeInHierarchy)
                {
                    _btns.SetActive(false);
                }
            }
        }
        public void onBtnAim()
        {
            if (CommonCode.Ex.isLocked("onBtnAim"))
            {
                return;
            }
            Game_Role target = null;

            // Aim uses the player AI's current target; a missing player, AI or target shows a
            // yellow hint and leaves the summons unchanged.
            if (Check.isInLevel() && Game_Level.rwInst.rPlayer != null && Game_Level.rwInst.rPlayer.rAi != null)
            {
                target = Game_Level.rwInst.rPlayer.rAi.rwTarget;
            }
            if (target == null)
            {
                "hint_noTarget".local().showTip(Color.yellow);
                return;
            }
            List<Game_Role> roleSummons = getPlayerSummons();
            foreach (var summon in roleSummons)
            {
                if (summon != null && summon.rAi != null)
                {
                    summon.rAi.rwLockTarget = target;
                }
            }
        }
        public void onBtnBack()
        {
            if (CommonCode.Ex.isLocked("onBtnBack"))
            {
                return;
            }
            Game_Role target = null;
            // Back uses the player itself as the lock target, and only while the player is alive.
            if (Check.isInLevel() && Game_Level.rwInst.rPlayer != null && Game_Level.rwInst.rPlayer.rIsAlive)
            {
                target = Game_Level.rwInst.rPlayer;
            }
            if (target == null)
            {
                "hint_noTarget".local().showTip(Color.yellow);
                return;
            }
            List<Game_Role> roleSummons = getPlayerSummons();
            foreach (var summon in roleSummons)
            {
                if (summon != null && summon.rAi != null)
                {
                    summon.rAi.rwLockTarget = target;
                }
            }
        }
        private List<Game_Role> getPlayerSummons()
        {
            List<Game_Role> roleTeam = new List<Game_Role>();
            foreach (var role in GameRolesManager.rTeam_0)
            {
                // Keeps team 0 roles of summon type, excluding any whose name contains
                // role_guideMan.
                if (!role.rGameName.Contains("role_guideMan") && role.rMisc._roleType == eRoleType.summon)
                {
                    roleTeam.Add(role);
                }
            }

            return roleTeam;
        }
    }
}
