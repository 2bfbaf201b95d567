/*
 * Runs the in-battle HUD for the endless mode: floor number, progress bar, money, active affix
 * count, and buttons for the bag, affixes, floor info and buying money. Init sets it up for a
 * floor; ShowAsNormal and ShowAsBoss toggle the progress bar. Each time the HUD is enabled it
 * waits for a living player and then chains the floor-affix guide into the bag guide. Exit pauses
 * the game behind a confirm box and hands off to SCBattleManager when confirmed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Season2;
using SCompet;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCompet
{
    [Path("Canvas_SCompet/SCEndlessBattleUI", true, true)]
    public class SCEndlessBattleUI : AComCanvas<SCEndlessBattleUI>
    {
        public float barSpeed = 1f;

        [NonSerialized]
        public Canvas canvas;
        
        public GameObject barRoot;
        public Transform barPoint;
        public Text floorTxt;
        public Image progressBar;
        
        public GameObject moneyIcon;
        public Text moneyTxt;

        public Text affixCountTxt;

        public GameObject bagBtt;

        public GameObject itemTipPanel;
        
        public SCGuideFloorAffix guideFloorAffix;
        public SCGuideBag guideBag;

        private void Start()
        {
            canvas = transform.GetComponentInParent<Canvas>();
        }

        /// <summary>
        /// Both fields throttle PlayCollectEffect.
        /// </summary>
        private int _collectCount = 0;
        private float _lastCollectTime = 0f;

        /// <summary>
        /// Plays at most 3 coin effects within 0.1 s of the last one played. Example: calls at 0,
        /// 0.05, 0.08 and 0.09 s play three and skip the fourth. Skipped calls do not update the
        /// time, so a call at 0.2 s resets the count and plays.
        /// </summary>
        public void PlayCollectEffect()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            
            if (_lastCollectTime + 0.1f > Time.time)
            {
                //大于就不播放了
                if (_collectCount >= 3)
                {
                    return;
                }
            }
            else
            {
                _collectCount = 0;
            }
            _collectCount++;
            _lastCollectTime = Time.time;
            SCMoneyCollectEffectPool.PlayEffectAtPos(moneyIcon.transform.position, transform);
        }

        public void Init(int nowFloor)
        {
            floorTxt.text = nowFloor.ToString();

            // Direct set, so a new floor starts the bar at zero with no animation from the old
            // value.
            SetBarProgress(0f, true);
            Show();

            RefreshMoney();

            barRoot.SetActive(true);
            
            bagBtt.SetActive(true);
            itemTipPanel.SetActive(true);
        }

        /// <summary>
        /// Runs again on every enable, so each re-show checks the guides again. Each guide returns
        /// at once if it has already been completed.
        /// </summary>
        private void OnEnable()
        {
            //1秒后检查引导
            StartCoroutine(CheckGuide());
            
        }

        IEnumerator CheckGuide()
        {
            // Scaled-time wait, then frame polling until a level instance exists with a living
            // player.
            yield return new WaitForSeconds(1f);
            //要等角色出生
            while (JalmeDex.Game_Level.rwInst == null || JalmeDex.Game_Level.rwInst.rPlayer == null || JalmeDex.Game_Level.rwInst.rPlayer.rIsAlive == false)
            {
                yield return null;
            }
            //查看层词条引导
            guideFloorAffix.GuidEnter(() =>
            {
                guideBag.GuidEnter(null);
            });
        }

        /// <summary>
        /// Destroys the shared instance and clears it, so the next access builds a fresh HUD.
        /// </summary>
        public static void HideIfNotNull()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        /// <summary>
        /// Parents the HUD under the battle UI with a reset transform. Stretch anchors make it fill
        /// the parent whatever its size.
        /// </summary>
        protected override void onInit()
        {
            transform.SetParent(Glb<Ui_Battle>.Inst.transform);
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            var rectTran = transform as RectTransform;
            //填满全屏
            rectTran.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top,
                0,
                0);
            rectTran.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left,
                0,
                0);

            rectTran.anchorMin = Vector2.zero;
            rectTran.anchorMax = Vector2.one;
        }

        public void Exit()
        {
            // Ignored while no player is alive.
            if (JalmeDex.Game_Level.rwInst == null || JalmeDex.Game_Level.rwInst.rPlayer == null || JalmeDex.Game_Level.rwInst.rPlayer.rIsAlive == false)
            {
                return;
            }
            ComBattleUtil.EnableBattle(false);
            //弹出确认框
            Time.timeScale = 0.0001f;
            
            Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("sCompet_exitBattleSure"), "ok",
                false,
                onOk: () =>
                {
                    ComBattleUtil.EnableBattle(true);
                    Time.timeScale = 1f;
                    Hide();

                    // Hides the HUD before the manager's Exit runs.
                    SCBattleManager.instance.Exit();
                },
                onCancel: () =>
                {
                    ComBattleUtil.EnableBattle(true);
                    Time.timeScale = 1f;
                });
        }

        /// <summary>
        /// 普通层的UI
        /// </summary>
        public void ShowAsNormal()
        {
            Show();
            barRoot.SetActive(true);
        }

        /// <summary>
        /// 启动boss显示
        /// </summary>
        public void ShowAsBoss()
        {
            Show();
            barRoot.SetActive(false);
        }


        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void SetPValue(float value)
        {
            progressBar.fillAmount = value;
        }

        /// <summary>
        /// The coroutine is started by name so StopCoroutine by name can cancel an unfinished
        /// smoothing. An inactive object cannot run coroutines, so it gets the value directly.
        /// </summary>
        public void SetBarProgress(float value, bool direct = false)
        {
            StopCoroutine("SmoothSetBar");
            if (direct || gameObject.activeInHierarchy == false)
            {
                SetPValue(value);
            }
            else
            {
                StartCoroutine("SmoothSetBar", value);
            }
        }

        /// <summary>
        /// Duration scales with distance: from 0.2 to 0.7 at barSpeed 1 takes 0.5 s. The final
        /// assignment lands exactly on the target after the last lerp frame.
        /// </summary>
        IEnumerator SmoothSetBar(float value)
        {
            //平滑
            //时间长度，按比例来，根据速度计算
            float delata = value - progressBar.fillAmount;
            float time = Mathf.Abs(delata / barSpeed);
            //时间长度足够，就开始缓动
            float fromV = progressBar.fillAmount;

            if (time > 0)
            {
                float beginTime = Time.time;
                while (beginTime + time > Time.time)
                {
                    float p = (Time.time - beginTime) / time;
                    p = Mathf.Clamp01(p);
                    float v = Mathf.Lerp(fromV, value, p);
                    SetPValue(v);

                    yield return null;
                }
            }

            yield return null;
            SetPValue(value);
        }

        /// <summary>
        /// Counts floors below the current one that have an affix id of 0 or more which is not
        /// banned for this difficulty. Example: floor 3 with affixes [5,-1,7,2] checks 5, -1 and 7,
        /// giving "x2" if neither 5 nor 7 is banned.
        /// </summary>
        public void RefreshAffixShows()
        {
            int floor = SCEndlessBHandler.nowFloor;
            var data = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            int count = 0;
            for (var i = 0; i < floor; i++)
            {
                if (i < data.floorAffixes.Count)
                {
                    if (data.floorAffixes[i] >= 0)
                    {
                        int affixId = data.floorAffixes[i];
                        if (SingletonConfig<SCEndlessConfig>.instance.affixBan.IsBan(affixId,
                                SCBattleManager.difficultyMode) == false)
                        {
                            count++;
                        }
                    }
                }
            }

            affixCountTxt.text = "x" + count.ToString();
        }

        public void RefreshMoney()
        {
            // Stored as a DInt and cast to int before formatting with Ex.toKMBStr.
            DInt _money = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode).money;
            int money = (int)_money;
            moneyTxt.text = Ex.toKMBStr(money);
        }

        #region UI事件

        /// <summary>
        /// 查看层词条点击
        /// </summary>
        public void UI_AffixBttClick()
        {
            AComCanvas<SCEFloorAffixCanvas>.instance.Show(true, true, true);
        }

        public void UI_BagBttClick()
        {
            if (JalmeDex.Game_Level.rwInst == null || JalmeDex.Game_Level.rwInst.rPlayer == null ||JalmeDex.Game_Level.rwInst.rPlayer.rIsAlive == false)
            {
                return;
            }
            // The bag button and tip panel stay hidden while the bag is open; the close callback
            // brings them back.
            bagBtt.SetActive(false);
            itemTipPanel.SetActive(false);
            AComCanvas<SCEBagCanvas>.instance.Show(() =>
            {
                //关闭后
                bagBtt.SetActive(true);
                itemTipPanel.SetActive(true);
            });
        }

        /// <summary>
        /// 模式信息
        /// </summary>
        public void UI_FloorInfoClick()
        {
            AComCanvas<SCEFloorInfoCanvas>.instance.Show(JalmeDex.Game_Level.rwInst.rData);
        }

        public void UI_MoneyClick()
        {
            // RefreshMoney is passed as the callback, so the label updates after buying.
            AComCanvas<SCEBuyMoneyCanvas>.instance.Show(RefreshMoney);
        }

        #endregion
    }
}
