/*
 * A box tower placed on a map: the player opens it by clicking it or by standing on its map,
 * confirms in a dialog, and then fights a battle driven by the sibling listener and creator
 * components. From the accepted click until the battle ends, it hooks the level-change, quit and
 * level-over-check events, and it unhooks them on cancel, finish, level change, quit or
 * destruction. On confirmation it becomes Game_Level.SpecialEventProxy, and it clears that role
 * when the battle finishes. A win adds one box of its type, refreshes the box buffs and plays a
 * fly effect toward the battle UI.
 */
using System;
using CommonCode;
using Season2;
using JalmeDex;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;


namespace SBox
{
    /// <summary>
    /// 宝箱匣
    /// </summary>
    public class SBoxTower : MonoBehaviour, IPointerClickHandler
    {

        /// <summary> 对象失效或者销毁 </summary>
        public Action<SBoxTower> onMoveOrDestroy;

        /// <summary>
        /// Indexed by box type; Init and OnSuccess activate only the entry that matches boxIndex.
        /// </summary>
        public GameObject[] boxBgEffects;
        public GameObject[] tailEffects;
        public GameObject activeEffect;

        public SkeletonAnimation boxAni;

        /// <summary>箱子的样子</summary>
        public Transform openBoxLookPoint;

        public int boxIndex { get; private set; }
        private Game_TileMap _map;
        public Game_TileMap map => _map;

        /// <summary>
        /// Set when a click passes the checks and cleared by Init; while it is set, Update stops
        /// opening the dialog, though a pointer click can still open it.
        /// </summary>
        private bool _hasOpen;
        /// <summary>
        /// Set once the player confirms, and it blocks any further OnClick.
        /// </summary>
        private bool _hasActive;
        private SBoxBattleListener _battleListener;

        public SBoxBattleListener battleListener
        {
            get
            {
                return _battleListener;
            }
        }
        private SBoxMonCreator _monCreator;

        public SBoxMonCreator monCeator
        {
            get
            {
                return _monCreator;
            }
        }

        /// <summary> 当前楼层数据 </summary>
        public SBoxFloorConfigData floorData { get; private set; }

        /// <summary> 当前层数 </summary>
        public int lv { get; private set; }

        #region 监听
        private void Start()
        {
            // Reuses the listener and creator components if they are present, otherwise adds them,
            // and points both back at this tower.
            _battleListener = this.GetComponent<SBoxBattleListener>();
            if (_battleListener == null)
            {
                _battleListener = this.gameObject.AddComponent<SBoxBattleListener>();
            }
            _monCreator = this.GetComponent<SBoxMonCreator>();
            if (_monCreator == null)
            {
                _monCreator = this.gameObject.AddComponent<SBoxMonCreator>();
            }

            _monCreator.boxTower = this;
            _battleListener.boxTower = this;

            // The activation and tail effects stay hidden until activation and success
            // respectively.
            activeEffect.SetActive(false);
            foreach (var effect in tailEffects)
            {
                effect.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            // Unhooks the level events and fires the callback so SBoxMapGenLisenter drops this
            // tower; the callback is cleared so it cannot fire again.
            BlockChangeLevel(false);
            onMoveOrDestroy?.Invoke(this);
            onMoveOrDestroy = null;
        }
        #endregion

        public void Init(int boxIndex, Game_TileMap map)
        {
            this._map = map;
            this.boxIndex = boxIndex;
            this._hasOpen = false;
            this._hasActive = false;

            // The level id is parsed as the floor number, which matches the config lookup in
            // SBoxMapGenLisenter.
            this.lv = int.Parse(Game_Level.rwInst.rData._id);
            this.floorData = SingletonConfig<SBoxConfig>.instance.data.GetFloor(this.lv);

            for (int i = 0; i < this.boxBgEffects.Length; i++)
            {
                this.boxBgEffects[i].SetActive(i == boxIndex);
            }

            string skin;
            // The skin depends on whether the floor is at most 200 and on boxIndex; any index
            // other than 0 or 1 takes the third skin.
            if (this.lv <= 200)
            {
                if (boxIndex == 0)
                {
                    skin = "bingdongbaoxiang1";
                }
                else if (boxIndex == 1)
                {
                    skin = "kuangbaobaoxiang1";
                }
                else
                {
                    skin = "zhuoshaobaoxiang1";
                }
            }
            else
            {
                if (boxIndex == 0)
                {
                    skin = "bingdongbaoxiang2";
                }
                else if (boxIndex == 1)
                {
                    skin = "kuangbaobaoxiang2";
                }
                else
                {
                    skin = "zhuoshaobaoxiang2";
                }
            }
            this.boxAni.skeleton.SetSkin(skin);
            this.boxAni.PlayAnimation("XH", true, null);
        }

        public void OnClick()
        {
            // Opening is refused while the tower is already active, while another special event
            // runs, during the level-over check, during a boss fight or while bosses are present,
            // when the player is dead, or when the battle UI is hidden.
            if (this._hasActive)
            {
                return;
            }
            // 关卡开始了
            if (Game_Level.SpecialEventProxy != null)
            {
                return;
            }
            if (Game_Level.isCheckingLvOver)
            {
                return;
            }

            if (Game_Level.rwInst.rIsInBossFight)
            {
                return;
            }

            if (Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                return;
            }

            Ui_Battle instance = Glb<Ui_Battle>.Inst;
            if (instance == null || !instance.gameObject.activeSelf)
            {
                return;
            }

            if (Game_Level.rwInst.getBossDicCount() > 0)
            {
                return;
            }
            // Marked as open before the dialog appears, so Update does not reopen it every frame
            // while the dialog is up.
            _hasOpen = true;
            // 禁止切换关卡，防止激活时候切换关卡了
            BlockChangeLevel(true);
            Debug.Log("点击Box........");

            // The camera is pointed at the box and locked until the dialog returns an answer.
            Glb<Game_CamMgr>.Inst.SetLookTrans(transform, openBoxLookPoint);
            Glb<Game_CamMgr>.Inst.LockState(transform);
            // 弹板子
            SBoxOpenSureCanvas.instance.Show(this.lv, boxIndex, res =>
             {
                 // The camera is restored whatever the answer; on cancel, the level events are
                 // unhooked again.
                 RestoreCamState();
                 // 确定激活
                 if (res)
                 {
                     OnSureActive();
                 }
                 else
                 {
                     BlockChangeLevel(false);
                 }
             });
        }

        void RestorePanel()
        {
            BlockChangeLevel(false);
            RestoreCamState();
        }

        // 玩家确定开宝箱
        void OnSureActive()
        {
            // The same checks run again because state can change while the dialog is open; any
            // failure unhooks the events and restores the camera.
            if (Game_Level.SpecialEventProxy != null)
            {
                RestorePanel();
                return;
            }
            if (Game_Level.isCheckingLvOver)
            {
                RestorePanel();
                return;
            }
            if (Game_Level.rwInst.rIsInBossFight)
            {
                RestorePanel();
                return;
            }

            if (Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                RestorePanel();
                return;
            }

            Ui_Battle instance = Glb<Ui_Battle>.Inst;
            if (instance == null || !instance.gameObject.activeSelf)
            {
                RestorePanel();
                return;
            }
            if (Game_Level.rwInst.getBossDicCount() > 0)
            {
                RestorePanel();
                return;
            }

            // As the proxy, this tower makes SBoxMapGenLisenter skip later maps only for non-tower
            // proxies, so further towers can still spawn.
            Game_Level.SpecialEventProxy = this;
            this._hasActive = true;
            this.BoxActive();
            battleListener.BeginBattle();
            BlockChangeLevel(true);
        }

        void BoxActive()
        {
            activeEffect.SetActive(true);
        }

        // 激活后 过渡阶段
        void BoxSuccessMove()
        {
            onMoveOrDestroy?.Invoke(this);
            onMoveOrDestroy = null;
        }

        #region 战斗
        public void RestoreCamState()
        {
            Glb<Game_CamMgr>.Inst.UnLockState();
            var player = Game_Level.rwInst.rPlayer;
            // 玩家
            if (player != null)
            {
                Glb<Game_CamMgr>.Inst.SetLookTrans(transform, player.transform);
            }
        }

        void BlockChangeLevel(bool value)
        {
            if (value)
            {
                // Each handler is removed before it is added, so repeated blocking leaves one
                // subscription each.
                Ui_Battle.onQuitEndlessEvent -= this.OnQuitEndless;
                Ui_Battle.onQuitEndlessEvent += this.OnQuitEndless;
                Game_Level.onChangeLevelEvent -= this.OnChangeLevelEvent;
                Game_Level.onChangeLevelEvent += OnChangeLevelEvent;
                Game_Level.onLevelOverCheckEvent -= this.BlockOver;
                Game_Level.onLevelOverCheckEvent += this.BlockOver;
            }
            else
            {
                Game_Level.onChangeLevelEvent -= this.OnChangeLevelEvent;
                Ui_Battle.onQuitEndlessEvent -= this.OnQuitEndless;
                Game_Level.onLevelOverCheckEvent -= this.BlockOver;
            }
        }

        /// <summary>
        /// Answers false to every level-over check while it is subscribed.
        /// </summary>
        bool BlockOver()
        {
            return false;
        }

        void OnQuitEndless()
        {
            // Unhooks before the destroyed check; Unity's == null is true for a destroyed
            // component, so the rest is skipped once the tower no longer exists.
            BlockChangeLevel(false);
            if (this == null)
            {
                return;
            }
            if (this._monCreator != null)
            {
                this._monCreator.Stop();
            }

            if (this._battleListener != null)
            {
                this._battleListener.Stop();
            }
        }

        void OnChangeLevelEvent()
        {
            BlockChangeLevel(false);
            if (this == null)
            {
                return;
            }
            this.StopAllCoroutines();
            if (this._battleListener != null)
            {
                this._battleListener.Stop();
            }
            if (this._monCreator)
            {
                this._monCreator.Stop();
            }
            // Hides the CG mask and returns the camera to the player.
            Ui_CgMode.showCgMask(false, 0.4f, null);
            RestoreCamState();
        }
        #endregion

        #region 监听
        void Update()
        {
            if (this._hasOpen || !UIEventSystem.EnableInput || !Game_SaveLoad.showFloorBoxTip || this._map == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                return;
            }
            // Does nothing while time is effectively paused.
            if (Time.timeScale <= 1e-3f)
            {
                return;
            }
            var pos = Game_Level.rwInst.rPlayer.transform.position;
            // Any grid found for the player's position on this tower's map counts as the player
            // standing on that map, and it opens the dialog.
            var grid = this._map.getGridByWordPos(pos);
            if (grid != null)
            {
                this.OnClick();
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            this.OnClick();
        }

        #region 战斗监听
        public void OnFinishBattle(bool success)
        {
            // The proxy is cleared whatever the result; only a win grants the box.
            BlockChangeLevel(false);
            Game_Level.SpecialEventProxy = null;
            if (success)
            {
                this.OnSuccess();
            }
        }

        /// 战斗成功
        void OnSuccess()
        {
            Game_Level.SpecialEventProxy = null;
            // Notifies the map listener first, so the tower leaves the pending list before the box
            // count rises.
            this.BoxSuccessMove();

            SBoxDao.AddBox(this.boxIndex, 1);

            SBoxMapGenLisenter.instance.RefreshBoxBuffs();

            for (int i = 0; i < this.tailEffects.Length; i++)
            {
                tailEffects[i].SetActive(i == boxIndex);
            }

            var tailEffect = this.GetComponent<SBoxFlyEffect>();
            // The SBoxFlyEffect on this object starts from the tower's position; when it arrives,
            // the battle UI plays the collect effect for this box type.
            tailEffect.transform.position = this.transform.position;
            tailEffect.Fly(() =>
            {
                AComCanvas<SBoxBattleUI>.instance.PlayCollectEffect(this.boxIndex);
            });
        }


        void TestFly()
        {
            var tailEffect = SBoxFlyEffect.CreateEffect();
            tailEffect.transform.position = this.transform.position;
            tailEffect.Fly(null);
        }

        #endregion
        #endregion
    }
}
