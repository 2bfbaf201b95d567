/*
 * Ghost pack panel: shows the costs for one and ten opens, coloured by gem balance, and loops a
 * box animation. Opening passes a button lock, a bag-size check and a login check, then spends
 * gems. It rolls a level per opening and creates and stores the members, adds ghost points, saves
 * and logs. Once the box animation fires its event, it shows either the single result or the
 * ten-result view. The close callback of either result view refreshes the costs and restarts the
 * box animation. The exchange view spends the accumulated ghost points.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_GhostPackDesc : MonoBehaviour
    {
        [SerializeField]
        private Text _ontCost;

        [SerializeField]
        private Text _tenCost;

        [SerializeField]
        private Text _ghostCost;

        [SerializeField]
        private GameObject _oneBtn;

        [SerializeField]
        private GameObject _tenBtn;

        [SerializeField]
        private SkeletonAnimation _boxAni;

        [SerializeField]
        private GameObject _fxBox;

        [SerializeField]
        private Ui_Shop_GhostDataDesc _dataDescView;

        [SerializeField]
        private RefGameObject _boxOpenEffect;

        [SerializeField]
        private GameObject _showGhostView;

        [SerializeField]
        private Image _showGhostIcon;

        [SerializeField]
        private GameObject _fxShowGhost;

        [SerializeField]
        private GameObject _fxShowGhostSpecial;

        [SerializeField]
        private Material _material;

        [SerializeField]
        private Material _specialMaterial;

        [SerializeField]
        private Color[] _bgColor;

        [SerializeField]
        private Color[] _lvColor;

        [SerializeField]
        private Ui_Shop_GhostTenView _tenView;

        [SerializeField]
        private Ui_Shop_GhostExchangeView _exchangeView;

        /// <summary>
        /// Runs on every show and resets all subviews, while Awake does the same once.
        /// </summary>
        private void OnEnable()
        {
            InitBoxAni();
            RefreshCost();
            _tenView.gameObject.SetActive(false);
            _exchangeView.gameObject.SetActive(false);
            _showGhostView.gameObject.SetActive(false);
            _dataDescView.gameObject.SetActive(false);
            _fxBox.gameObject.SetActive(false);
        }

        /// <summary>
        /// Stops the looping sound that InitBoxAni starts under the "ghostPackRc" key.
        /// </summary>
        private void OnDisable()
        {
            Ex.fmod_stop("ghostPackRc", -1);
        }

        public void Awake()
        {
            _tenView.gameObject.SetActive(false);
            _dataDescView.gameObject.SetActive(false);
            _exchangeView.gameObject.SetActive(false);
            _showGhostView.gameObject.SetActive(false);
            _fxBox.gameObject.SetActive(false);
            InitBoxAni();
        }

        /// <summary>
        /// Compares the current member count with the bag size before any opening happens.
        /// </summary>
        public void ui_btnOpen(bool isTen)
        {
            if (Ex.isLocked("btn", 1f)) return;
            var bagSize = FreeListDao.GetFreeMemberBagSize();
            if (Season2.Season2Data.Data.freeMembers.Count >= bagSize)
            {
                Ex.showTip(Ex.local("s2_free_member_full"));
                return;
            }
            // OpenBox is reached only through the login check's success callback.
            Ex_DataNetOp.checkIsLogin(() => OpenBox(isTen), null);
        }

        private void OpenBox(bool isTen)
        {
            var cfg = Vals_GhostPack.Inst.rCfg;
            var count = isTen ? 10 : 1;
            var cost = isTen ? cfg._tenCost : cfg._oneCost;
            // If gems fall short, control drops to the tip at the end.
            if (cost <= Game_SaveLoad.rwGem)
            {
                var list = new List<CavalierEntity>();
                for (int i = 0; i < count; i++)
                {
                    // A rolled level of 6 creates a special member. Any other value is passed to
                    // CreateCommon as the level.
                    int randLv = cfg.randLv();
                    if (randLv == 6)
                    {
                        var member = CavalierUtil.CreateSpecail(true);
                        list.Add(member);
                        FreeListDao.AddNewMember(member);
                    }
                    else
                    {
                        var member = CavalierUtil.CreateCommon(randLv);
                        list.Add(member);
                        FreeListDao.AddNewMember(member);
                    }
                }
                
                // Gems are charged after all members are added. For example, 500 gems with a
                // ten-open cost of 300 leaves 200. The ghost points gained depend on the open
                // size.
                Game_SaveLoad.rwGem -= cost;
                Game_SaveLoad.rwGhostCost += isTen ? cfg._tenAddMinOptionalCost : cfg._oneAddMinOptionalCost;
                Game_ExFunc.sendGaSourceEvt(GA_source.gems, FENNERA.GAResourceFlowType.Sink, cost, GA_itemType.ghostPack, "1");
                // Saves only after the currency changes, so members and costs are stored together.
                Game_SaveLoad.save(true);
                Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "幽灵宝箱", $"开{count}次", DataNet.LogScene.Shop);
                Ex.fmod_eventPlay("", "UI/Animation_Open_Box", default);
                // Plays "TC" once on track 0. The Event handler runs for each Spine event in that
                // animation.
                var a = _boxAni.AnimationState.SetAnimation(0, "TC", false);
                a.Event += (t2, e2) =>
                {
                    // The 0.15-second delay goes through delayCallAbsLite. The `this == null`
                    // check uses Unity's destroyed-object comparison, so nothing is shown if the
                    // panel was destroyed in the meantime.
                    Ex.delayCallAbsLite(0.15f, () =>
                    {
                        if (this == null) return;
                        if (count == 1)
                        {
                            ShowOneView(list[0], () =>
                            {
                                RefreshCost();
                                InitBoxAni();
                            });
                        }
                        else
                        {
                            _tenView.Show(list, () =>
                            {
                                RefreshCost();
                                InitBoxAni();
                            });
                        }
                    });

                    // The buttons stay hidden until a result view closes and InitBoxAni turns them
                    // back on.
                    _oneBtn.SetActive(false);
                    _tenBtn.SetActive(false);
                    Instantiate(_boxOpenEffect.loaded, transform);
                };
                // When "TC" ends, the skeleton is disabled and the box effect hidden until
                // InitBoxAni runs again.
                a.Complete += t =>
                {
                    _boxAni.enabled = false;
                    _fxBox.SetActive(false);
                };
                return;
            }
            Ex.showTip("ui_shop_equipPack_gemLack".local());
        }

        /// <summary>
        /// Re-enables the skeleton and resets it with Initialize(true). It then plays "RC" once and
        /// queues "XH" to loop with no delay. An event in "RC" reveals _fxBox.
        /// </summary>
        public void InitBoxAni()
        {
            _boxAni.enabled = true;
            _boxAni.Initialize(true);
            Ex.fmod_eventPlay("ghostPackRc", "UI/Interface_Case", default);
            var te = _boxAni.AnimationState.SetAnimation(0, "RC", false);
            te.Event += (t2, e2) =>
            {
                _fxBox.gameObject.SetActive(true);
            };
            _boxAni.AnimationState.AddAnimation(0, "XH", true, 0);
            _oneBtn.SetActive(true);
            _tenBtn.SetActive(true);
        }

        /// <summary>
        /// onEnd is extended to also hide the result view and is handed to the data popup, so it
        /// runs when that popup closes. Special members use their design icon and the special
        /// material. Common members use the icon for iconIndex and mainP.
        /// </summary>
        public void ShowOneView(CavalierEntity entity, System.Action onEnd = null)
        {
            onEnd += () => _showGhostView.gameObject.SetActive(false);
            _showGhostView.gameObject.SetActive(true);
            if (entity.special)
            {
                var design = SingletonConfig<Season2.Season2Config>.instance.GetSpecialDesignByName(entity.name);
                _showGhostIcon.sprite = design.icon;
                _showGhostIcon.material = _specialMaterial;
            }
            else
            {
                _showGhostIcon.sprite = SingletonConfig<Season2.Season2Config>.instance.GetGhostIcon(entity.iconIndex, entity.nameSet.mainP);
                _showGhostIcon.material = _material;
            }
            _fxShowGhost.SetActive(!entity.special);
            _fxShowGhostSpecial.SetActive(entity.special);
            _showGhostIcon.SetNativeSize();
            // isRight is true, so the popup goes to its fixed right position and the zero position
            // is ignored.
            _dataDescView.Show(entity, onEnd, Vector3.zero, true);
        }

        /// <summary>
        /// Each cost is coloured by whether it exceeds the current gems. The ghost-point text here
        /// and in the exchange view is updated as well.
        /// </summary>
        public void RefreshCost()
        {
            var cfg = Vals_GhostPack.Inst.rCfg;
            _ontCost.textSet(cfg._oneCost.ToString());
            _ontCost.color = cfg._oneCost > Game_SaveLoad.rwGem ? "#c8253cff".strColor() : "#081020ff".strColor();
            _tenCost.textSet(cfg._tenCost.ToString());
            _tenCost.color = cfg._tenCost > Game_SaveLoad.rwGem ? "#c8253cff".strColor() : "#081020ff".strColor();
            _ghostCost.textSet(Game_SaveLoad.rwGhostCost.ToString());
            _exchangeView.refreshCost();
        }

        public void ui_btnClose()
        {
            gameObject.SetActive(false);
        }

        public void ShowExchangView()
        {
            _exchangeView.Show();
        }
    }
}
