/*
 * Controls the season screen. Each time it is enabled, a coroutine instantiates the first entry of
 * Vals_Season._uiSeasonArray as the current season page, sets m_onClose to destroy that page,
 * waits briefly, and releases the screen lock. Disabling the screen runs and clears both close
 * callbacks and stops coroutines. The button handlers hide this screen and open the dungeon or
 * arena. ui_destroy clears the item cache and restores time scale, music volume and the battle UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using JalmeDex;
using CommonCode;

namespace Season
{
    /// <summary>
    /// 赛季界面
    /// </summary>
    public class SeasonUI : Ui_Generic_ex
    {
        /// <summary>
        /// 界面gameObject
        /// </summary>
        private GameObject m_goSelf = null;

        /// <summary>
        /// 当前界面
        /// </summary>
        private Ui_Generic m_uiCurSeason = null;
        private bool m_bFirstInit = true;

        /// <summary>
        /// 赛季排行榜
        /// </summary>
        private SeasonRankUI m_uiSeasonRank = null;

        /// <summary>
        /// 赛季成就
        /// </summary>
        private SeasonAchievementUI m_uiSeasonAchv = null;

        /// <summary>
        /// 当前的界面页面
        /// </summary>
        private KeyRefGameObj m_rgoCurUI = null;


        /// <summary>
        /// 赛季界面关闭后的回调，用来关闭当前赛季页面
        /// </summary>
        private System.Action m_onClose = null;

        /// <summary>
        /// 用来特殊情况下 关闭小窗口的
        /// </summary>
        private System.Action m_onCloseSub = null;




        [SerializeField]
        private RefGameObject _uiHandbook;

        /// <summary>
        /// Each enable re-runs the page setup, so toggling the object rebuilds the current season
        /// page.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(InitSeasonInfo());
        }

        /// <summary>
        /// Each callback is invoked and then cleared, so it runs at most once per enable.
        /// </summary>
        private void OnDisable()
        {
            //使用添加回调的方式退出的，退出时候直接调用
            m_onClose?.Invoke();
            m_onClose = null;

            m_onCloseSub?.Invoke();
            m_onCloseSub = null;
            StopAllCoroutines();
        }

        #region 界面按钮回调
        /// <summary>
        /// 地牢按钮回调
        /// </summary>
        private void OpenDungeonUI()
        {
            // Hides this screen before showing the dungeon UI.
            m_goSelf.to(false);
            Glb.glbInst(Vals.Inst._ui_refs._uiDungeon.loaded);
        }

        /// <summary>
        /// 竞技场按钮回调
        /// </summary>
        private void OpenArenaUI()
        {
            // Because || short-circuits, the arena instance is only fetched for its content height
            // when the map is not out of date. Either an outdated map or a content height under
            // 100 goes through a screen lock before the arena opens.
            if (Check.isArenaMapOutOfDate() || Glb.glbInst(Vals.Inst._ui_refs._uiArena.loaded).GetComponent<Ui_Arena>().getContentHeigh() < 100)
            {
                // An outdated map uses the current arena level in the message key; otherwise the
                // stored map level is used.
                int lv = Check.isArenaMapOutOfDate() ? Game_SaveLoad.rArenaLv : Game_SaveLoad.rwArenaMapLv;
                Game_GlbFunc.screenLock(string.Format("ui_arena_msgGenMap{0}", lv), true, eScreenLock.msgBlink, "uiFx_arenaLoading", 
                    () => {
                        m_goSelf.to(false);
                        Glb.glbInst(Vals.Inst._ui_refs._uiArena.loaded).to(true);
                    });
            }
            else
            {
                m_goSelf.to(false);
                Glb.glbInst(Vals.Inst._ui_refs._uiArena.loaded).to(true);
            }
        }

        /// <summary>
        /// Destroys the current page through m_onClose and clears it so the re-run of OnEnable
        /// installs a new one, then restarts the setup coroutine.
        /// </summary>
        public void resetBook()
        {
            if (m_onClose != null)
            {
                m_onClose();
                m_onClose = null;
            }

            StopAllCoroutines();
            OnEnable();
        }

        #endregion


        protected override void onInit()
        {
            this.m_goSelf = this.gameObject;
            // Registers this object as the global SeasonUI instance.
            Glb<SeasonUI>.Inst = this;
        }

        public override void ui_destroy()
        {
            this.m_goSelf.to(false);

            //赛季界面关闭应该清空背包的缓存，然后在回到游戏界面或者赛季界面后重新读取
            Game_ItemEquip_Save.clearCache();

            //赛季界面关闭时应该回收内存清理资源
            System.GC.Collect();

            //暂停恢复
            Time.timeScale = DOTween.timeScale = 1f;
            JalmeDex.Ex.fmod_volume("bgm", 1f);
            Game_GlbRtData._gStopLootTimeCost = false;
            // The battle UI is only re-shown and refreshed when an instance already exists.
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_Battle>.Inst.slowUpdate();
            }

            //窗口关闭的回调
            m_onCloseSub?.Invoke();
        }

        /// <summary>
        /// 初始化赛季界面，加载当前赛季页面
        /// </summary>
        /// <returns></returns>
        private IEnumerator InitSeasonInfo()
        {
            bool bInitFinish = false;
            // Fixed to 1, which selects index 0. An empty or null array takes the failure branch,
            // which still ends by releasing the screen lock.
            int curIndex = 1;
            //加载当前赛季UI
            if (Vals_Season.Inst._uiSeasonArray == null || Vals_Season.Inst._uiSeasonArray.Length <= curIndex - 1)
            {
                bInitFinish = true;
                CommonCode.Ex.log("Initialize season infomation is failed.", Color.red);
            }
            else
            {
                GameObject pref = Glb.glbInst(Vals_Season.Inst._uiSeasonArray[CommonCode.Ex.max(curIndex - 1, 0)].loaded);
                m_uiCurSeason = pref.GetComponent<Ui_Generic>();

                //此处保证m_onClose 不为空，退出赛季界面时关闭当前赛季页面
                if (m_onClose == null)
                {
                    m_onClose = () =>
                    {
                        if (m_uiCurSeason != null) m_uiCurSeason.ui_destroy();
                    };
                }

                bInitFinish = true;
            }

            while (!bInitFinish) yield return null;
            yield return CommonCode.Ex.waitAbs(0.1f);
            //赛季UI初始化完成
            CommonCode.Ex.log("显示赛季页面", Color.red);

            // Releases the screen lock once the page is up, including on the failure path.
            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
        }


    }
}
