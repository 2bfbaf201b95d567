/*
 * Runs a boss treasure reward screen: a chest flies in, each click pulls one reward out of it, and
 * the rewards are then shown again as a grid of cells. `init` starts the chest's flight, reverses
 * the reward list and keeps a copy of it. `ui_btnOpenBox` opens the chest only after the flight
 * has finished, pops one reward per click and shows its card. When the last reward leaves, the
 * chest plays its closing animations and an OK button appears. `ui_btnOk` then calls
 * `showItemList`, which turns the button into GO. A later click shows either a level-lock or an
 * all-clear hint before the screen destroys itself and calls `clearBossTreasure`, or it closes the
 * screen directly.
 */
using DG.Tweening;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_BossTreasure : Ui_Generic
    {
        /// <summary>
        /// The chest starts at this scale and shrinks to `Vector3.one` over `_boxFlyTime`, in
        /// parallel with its flight. With the default value it begins ten times its resting size.
        /// </summary>
        [SerializeField] private Vector3 _boxStartScale = new Vector3(10, 10, 10);
        [SerializeField] private float _boxFlyTime = 1f;
        /// <summary>
        /// Multiplies the shared default curve's value at each point of the flight. The result is
        /// added to y, which lifts the chest off the straight line from start to rest.
        /// </summary>
        [SerializeField] private float _boxFlyHeight = 3f;
        [SerializeField] private SkeletonAnimation _treasureBox;
        /// <summary>
        /// Shows how many rewards are still in the chest. `init` writes the full count, and each
        /// opening writes the remaining count, or an empty string once none are left.
        /// </summary>
        [SerializeField] private Text _itemLeft;

        /// <summary>
        /// Spine animation names played on `_treasureBox`. The first click and the repeat click
        /// each run once and then hand over to the looping `_aniWithItem`. The end click and the
        /// exit animation run only for the last reward.
        /// </summary>
        [SpineAnimation]
        [SerializeField] private string _aniFirstClick;
        [SpineAnimation]
        [SerializeField] private string _aniWithItem;
        [SpineAnimation]
        [SerializeField] private string _aniRepeatClick;
        [SpineAnimation]
        [SerializeField] private string _aniEndClick;
        [SpineAnimation]
        [SerializeField] private string _aniExit;

        /// <summary>
        /// `init` instantiates this prefab at the player's position with no parent, so it does not
        /// go away with this UI. `OnDestroy` and the GO click destroy it through
        /// `_titleVictoryObj`.
        /// </summary>
        [SerializeField] private GameObject _fxTitleVictory;
        [SerializeField] private GameObject _blackBanner;

        [Header("---Item---")]
        [SerializeField] private RectTransform _itemTrans;

        [SerializeField] private RectTransform _itemShowTrans;
        [SerializeField] private Text _shardName;
        [SerializeField] private Image _itemImg;

        [SerializeField] private Text _itemLv;

        [Header("---ItemDesc---")]
        [SerializeField] private Text _itemName;
        [SerializeField] private GameObject _bdRecommend;
        /// <summary>
        /// The suit loops in this class write only ids 0 and 1. `showSpHint` ignores any id outside
        /// this array.
        /// </summary>
        [SerializeField] private suitPairs[] _spHints;
        [SerializeField] private GameObject _rebuildIcon;
        [SerializeField] private Image _itemNameFrame;
        [SerializeField] private Image _itemSpFx;
        [SerializeField] private Text _itemSkillDesc;
        /// <summary>
        /// A static multicast delegate shared by every instance. `ui_btnOpenBox` walks its
        /// invocation list, and the first handler that returns true supplies the icon, name and
        /// description for a reward it recognises.
        /// </summary>
        public static UIBossTreasureItemProxy itemProx;
        [SerializeField] private CanvasGroup _itemDescGrp;

        [SerializeField] private Image _frame;
        [SerializeField] private Image _frameDesc;

        /// <summary>
        /// Chooses between the first-click and repeat-click animations. Only the first reward
        /// opened by this instance gets `_aniFirstClick`, because nothing shown here sets the flag
        /// back to true.
        /// </summary>
        private bool _isFirstClick = true;

        [SerializeField] private GameObject _btnBox;

        [Header("---ItemList---")]
        [SerializeField] private Text _btnOkTitle;
        [SerializeField] private CanvasGroup _descFrameGrp;
        [SerializeField] private CanvasGroup _itemListFrameGrp;
        [SerializeField] private RectTransform _cellContainer;
        /// <summary>
        /// Template for the result grid. `Start` hides it, and `showItemList` clones it once per
        /// reward into the same parent and copies its rotation, scale and anchored position as the
        /// base.
        /// </summary>
        [SerializeField] private Ui_BossTreasure_ItemCell _cellProto;	//item模板

        [SerializeField] private CanvasGroup _allLevelClearHintGrp;
        [SerializeField] private CanvasGroup _levelLockHintGrp;
        [SerializeField] private Text _levelLockHintMsg;

        /// <summary>
        /// A cell is added only inside its delayed pop-in callback. The list therefore holds just
        /// the cells whose delay has elapsed, and the GO click kills their tweens.
        /// </summary>
        private List<RectTransform> _cellList = new List<RectTransform>(16);
        [Header("---fx---")]
        [SerializeField] private GameObject _fxOpenBox;

        /// <summary>
        /// An empty transform created by `init` as a sibling of the chest, at the chest's resting
        /// local position. The flight tween reads its world position every frame as the target.
        /// </summary>
        private Transform _boxDummy;
        /// <summary>
        /// The item card's scale before its first opening, captured when the chest flight ends.
        /// Each opening shrinks the card to 0.2 and tweens it back to this value.
        /// </summary>
        private Vector3 _itemScale;
        [SerializeField] private SkeletonGraphic _ani;
        
        /// <summary>
        /// Effect instances for legendary equipment, cached and reused between openings. They are
        /// hidden at the start of each opening and in `showItemList`, and re-shown only for items
        /// that qualify.
        /// </summary>
        private GameObject _fxLegendQualiay;
        private GameObject _fxLegendQualiayEx;
        /// <summary>
        /// Latches true the first time an opened non-medicine item finds its pack group full. The
        /// GO click then shows the pack-full tip once, no matter how many such items there were.
        /// </summary>
        private bool isShowTip =false;

        /// <summary>
        /// Sets the starting visibility: the card and its description are hidden, the banner and
        /// the OK/GO button are off, the grid frame and template are hidden, and the description
        /// frame is fully opaque.
        /// </summary>
        private void Start()
        {
            _itemDescGrp.alpha = 0;
            _itemTrans.gameObject.to(false);
            _blackBanner.to(false);
            _btnOkTitle.transform.parent.gameObject.to(false);

            _descFrameGrp.alpha = 1;
            _itemListFrameGrp.gameObject.to(false);
            _cellProto.gameObject.to(false);
            _allLevelClearHintGrp.gameObject.to(false);
            _fxOpenBox.to(false);
        }

        /// <summary>
        /// Holds the victory title instance so that it can be destroyed later, since it has no
        /// parent tying it to this object.
        /// </summary>
        private GameObject _titleVictoryObj;
        private void OnDestroy()
        {
            // The victory title is not a child of this UI, so it has to be destroyed here or it
            // would stay in the scene.
            if(_titleVictoryObj != null)
            {
                _titleVictoryObj.gameObject.safeDestory();
            }
        }
        /// <summary>
        /// Starts the screen. The order matters because `_resItemStrList` is copied after the
        /// reversal, so both lists hold the reversed order. `_itemStrList` is the caller's own
        /// list, so the caller sees it reversed and emptied as rewards are popped. For a list of A,
        /// B, C, clicks pop from the end, giving A, then B, then C, while the grid shows C, B, A.
        /// </summary>
        public void init(List<string> itemStrList, Vector3 treasureStartPos)
        {
            Vector3 treasureFlyEndPos = Game_Level.rwInst.rPlayer.rTrans.position;
            _titleVictoryObj = Instantiate(_fxTitleVictory, treasureFlyEndPos, Quaternion.identity);
            _itemStrList = itemStrList;
            _itemStrList.Reverse();
            _resItemStrList = new List<string>(itemStrList);
            // The dummy takes the chest's resting local position before the chest is moved to its
            // start, which keeps the destination after the chest leaves it.
            _boxDummy = new GameObject("boxDummy").transform;
            var boxTrans = _treasureBox.transform;
            _boxDummy.parent = boxTrans.parent;
            _boxDummy.localScale = Vector3.one;
            _boxDummy.localPosition = boxTrans.localPosition;

            // The flight starts one world unit above the given treasure position.
            Vector3 boxStartPos = treasureStartPos + Vector3.up;
            boxTrans.position = boxStartPos;
            boxTrans.localScale = _boxStartScale;

            Ex.textSet(_itemLeft, itemStrList.Count.ToString());
           
            // Tweens a value from 0 to 1 over `_boxFlyTime` with an InCubic ease. Each frame the
            // position is lerped from the start toward the dummy's current world position, and the
            // curve lift is added to y. At val 0.5, the chest sits halfway along the line and is
            // raised by the curve at 0.5 times `_boxFlyHeight`.
            DOTween.To(() => 0f, val =>
            {
                var dir = (_boxDummy.position - boxStartPos);
                Vector3 pos = boxStartPos + dir * val;
                pos.y += Vals.Inst._curves._defCurve.Evaluate(val) * _boxFlyHeight;

                boxTrans.position = pos;
            }, 1, _boxFlyTime).SetEase(Ease.InCubic)
            .OnComplete(() => {
                _isBoxReady = true;
                _itemScale = _itemTrans.localScale;
                boxTrans.localPosition = _boxDummy.localPosition;
            });

            // Runs in parallel with the flight with the same duration and ease, so size and
            // position reach their rest together.
            boxTrans.DOScale(Vector3.one, _boxFlyTime).SetEase(Ease.InCubic);

            // Clears the pack-full latch for this run.
            isShowTip = false;
        }

        private List<string> _itemStrList;

        //make a copy to read by unboxing
        private List<string> _resItemStrList;

        /// <summary>
        /// Stays false until the flight tween completes, so clicks during the flight are ignored
        /// and `_itemScale` is always captured first.
        /// </summary>
        private bool _isBoxReady = false;
        /// <summary>
        /// The card's arc tween. It is created with `DOTween.To` and no target, so the `DOKill`
        /// calls on `_itemTrans` do not reach it and it must be killed through this field.
        /// </summary>
        private Tweener _itemTween;
        /// <summary>
        /// 开宝箱 及 收奖励
        /// </summary>
        /// <param name="sender"></param>
        public void ui_btnOpenBox(GameObject sender)
        {
            if(!_isBoxReady)
            {
                return;
            }
            if(_itemStrList.Count < 1)
            {
                return;
            }
            _blackBanner.to(true);

            string item = _itemStrList[_itemStrList.Count - 1];
            _itemStrList.RemoveAt(_itemStrList.Count - 1);

            _itemTrans.gameObject.to(true);
            // The card starts at the chest's world position and small, then arcs out to
            // `_itemShowTrans`.
            _itemTrans.position = _treasureBox.transform.position;
            _itemTrans.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            // Stops any fade still running on the description from the previous reward before
            // hiding it again, so an old fade-in cannot finish after the reset.
            _itemDescGrp.DOKill();
            _itemDescGrp.alpha = 0;
            // Child 0 is reset to full size here because medicine shrinks it to 0.7 below and
            // later rewards must not inherit that.
            _itemTrans.GetChild(0).localScale = Vector3.one;

            Sprite itemIcon = null;
            string itemName = null;
            string itemSkillDesc = null;
            // The cached legendary effects are hidden for every reward. Only the equipment branch
            // can turn them back on.
            if (_fxLegendQualiay != null)
            {
                _fxLegendQualiay.gameObject.SetActive(false);
            }
            if (_fxLegendQualiayEx != null)
            {
                _fxLegendQualiayEx.gameObject.SetActive(false);
            }
            _bdRecommend.SetActive(false);

            bool isSpItem = false;
            if(itemProx != null)
            {
                // Calling a multicast delegate directly would return only the last handler's
                // result and out values. Walking the invocation list lets the first handler that
                // claims the reward win and stops the search there.
                var lst = itemProx.GetInvocationList();
                foreach(UIBossTreasureItemProxy proxyFun in lst)
                {
                    if(proxyFun(item, out itemIcon, out itemName, out itemSkillDesc))
                    {
                        isSpItem = true;
                        break;
                    }
                }
            }
            // Rewards claimed by the proxy use the quality 0 colours, hide the suit hints, rebuild
            // icon and shard name, and take their texts from the proxy's out values.
            if(isSpItem)
            {
                _itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                _itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.grey);

                _itemImg.sprite = itemIcon;
                hideSpHint();
                _rebuildIcon.SetActive(false);
                _shardName.gameObject.to(false);
                _itemImg.transform.localScale = Vector3.one * 0.6f;
                _itemName.textSetLocal(itemName, LangPack.rFontL);
                _itemSkillDesc.textSetLocal(itemSkillDesc, LangPack.rFontS);
                _itemLv.textSet("", LangPack.rFontL);
               
                _frame.DOColor("#09101fff".strColor(), 0.3f);
                _frameDesc.DOColor("#0a1122ff".strColor(), 0.3f);
                _itemSpFx.DOColor("#182436ff".strColor(), 0.3f);

                "".fmod_play(Vals_Audio.Inst["onUiBossChestOpen"]);
            }
            else if (item.StartsWith("s3_BossTicket_"))
            {
                // The text after the boss-ticket prefix is the boss key, and its level data
                // supplies the icon, ticket name and ticket description.
                string bossName = item.Substring("s3_BossTicket_".Length);
                S3BossDataLevel data = SingletonConfig<Season3.Season3BattleConfig>.instance.GetBossDataLevel(bossName);
                _itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                _itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.grey);
                _itemImg.sprite = data.GetIcon();
                hideSpHint();
                _rebuildIcon.SetActive(false);
                _shardName.gameObject.to(false);
                _itemImg.transform.localScale = Vector3.one * 0.6f;
                _itemName.textSetLocal(data._ticketItem, LangPack.rFontL);
                _itemSkillDesc.textSetLocal(data._ticketItemDes, LangPack.rFontS);
                _itemSkillDesc.MyBestFit();
                _itemLv.textSet("", LangPack.rFontL);

                _frame.DOColor("#09101fff".strColor(), 0.3f);
                _frameDesc.DOColor("#0a1122ff".strColor(), 0.3f);
                _itemSpFx.DOColor("#182436ff".strColor(), 0.3f);

                "".fmod_play(Vals_Audio.Inst["onUiBossChestOpen"]);
            }
            else if (item.StartsWith("dungeonShard_"))
            {
                // Removes the dungeon-shard prefix to get the shard key. The shard config's
                // `_iconFrame` selects the icon from `_shardIcon`, and `_belong` selects the
                // displayed shard name.
                item = item.Replace("dungeonShard_", "");
                Data_DungeonShard cfg = Vals.Inst.getDungeonShard(item);
                _itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                _itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.grey);
                // `find` searches `_shardIcon` for the entry whose key equals the config's icon
                // frame. Its `_val` becomes the sprite.
                _itemImg.sprite = Vals.Inst._shardIcon.find(Val => Val._key == cfg._iconFrame)._val;
                hideSpHint();
                _rebuildIcon.SetActive(false);
                _shardName.gameObject.to(true);
                _itemImg.transform.localScale = Vector3.one * 0.6f;
                _shardName.textSetLocal(cfg._gameName, LangPack.rFontS);
                _itemName.textSetLocal(Vals.Inst._vals_dungeon.getShardName(cfg._belong), LangPack.rFontL);
                _itemSkillDesc.textSetLocal(cfg._desc, LangPack.rFontS);
                _itemSkillDesc.MyBestFit();
                _itemLv.textSet("", LangPack.rFontL);

                _frame.DOColor("#09101fff".strColor(), 0.3f);
                _frameDesc.DOColor("#0a1122ff".strColor(), 0.3f);
                _itemSpFx.DOColor("#182436ff".strColor(), 0.3f);

            "".fmod_play(Vals_Audio.Inst["onUiBossChestOpen"]);
            }
            else
            {
                _shardName.gameObject.to(false);
                // The general item branch starts the icon at 2.4 times its scale. Later steps only
                // shrink child 0 for medicine or set 0.8 for bosscard items.
                _itemImg.transform.localScale = Vector3.one * 2.4f;

                // `toItemData` splits the reward string. Index 0 is the prefab key, and for
                // equipment index 1 is the save string read by `Game_ItemEquip_Save.loadStr`.
                string[] itemData = item.toItemData();
                Game_Item item_pfb = Game_Item.getPfb(itemData[0]);

                item_pfb.assert("no item : " + itemData[0]);
                // Only non-medicine rewards are checked against the pack. Once the latch is set,
                // later rewards skip the check through the short-circuit on `isShowTip`.
                if(item_pfb.rType != eItemType.medicine)
                {
                    if(!isShowTip && Bp_dataHelper.IsItemGroupPackFull(item))
                    {
                        isShowTip = true;
                    }
                }
                else
                {
                    _itemTrans.GetChild(0).localScale = new Vector3(0.7f, 0.7f, 0.7f);
                }               

                _itemName.textSetLocal(item_pfb.rGameName, LangPack.rFontL);
                // Shows the recommendation mark when the prefab key is on the
                // recommended-equipment list. It was hidden above, so rewards from other branches
                // never show it.
                _bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(itemData[0]));

                switch(item_pfb.rType)
                {
                    case eItemType.equip:
                        {
                            var item_rpfb = item_pfb as Game_ItemEquip;
                            Game_ItemEquip_Save itemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
                            // The equipment's quality, cast to int, indexes both colour tables.
                            // Quality 0 is the same index the other branches use, and each lookup
                            // falls back to white or grey when there is no entry at that index.
                            _itemName.color = Vals.Inst._itemQuaColorBright.getVal((int)itemSave._quality, Color.white);
                            _itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal((int)itemSave._quality, Color.grey);
                            _itemImg.sprite = item_rpfb.rIcon;

                            // Equipment with a legendary random property gets the quality's
                            // effect. A cached instance whose name differs from the resource name
                            // is destroyed, a new one is instantiated under the icon's parent only
                            // when none is cached, and the instance is then activated.
                            if (itemSave.rRandPropLegend.isNotNull())
                            {
                                RefGameObject refObj = Vals_LegendProp.Inst._fxEquipPackIconQualiay[(int)itemSave._quality];
                                if (refObj == null || refObj.rwAssetPath.isNull())
                                {
                                    // A missing or unassigned effect for this quality is only
                                    // logged. The rest of the card is still filled in.
                                    Debug.LogError("未找到对应品质的传奇属性特效");
                                }
                                else
                                {
                                    if (_fxLegendQualiay != null && refObj.rResName != _fxLegendQualiay.name)
                                    {
                                        _fxLegendQualiay.safeDestory();
                                        _fxLegendQualiay = null;
                                    }
                                    if (_fxLegendQualiay == null)
                                    {
                                        _fxLegendQualiay = Instantiate(refObj.loaded, _itemImg.transform.parent);
                                    }
                                    _fxLegendQualiay.SetActive(true);
                                }

                                // When the property is at its maximum, a second effect layer from
                                // the Ex table is added, cached the same way. Otherwise any cached
                                // Ex instance is hidden so that it does not carry over from an
                                // earlier reward.
                                if (Vals_LegendProp.Inst.rIsPropMax(itemSave))
                                {
                                    refObj = Vals_LegendProp.Inst._fxEquipPackIconQualiayEx[(int)itemSave._quality];
                                    if (refObj == null || refObj.rwAssetPath.isNull())
                                    {
                                        Debug.LogError("未找到对应品质的传奇属性特效");
                                    }
                                    else
                                    {
                                        if (_fxLegendQualiayEx != null && refObj.rResName != _fxLegendQualiayEx.name)
                                        {
                                            _fxLegendQualiayEx.safeDestory();
                                            _fxLegendQualiayEx = null;
                                        }
                                        if (_fxLegendQualiayEx == null)
                                        {
                                            _fxLegendQualiayEx = Instantiate(refObj.loaded, _itemImg.transform.parent);
                                        }
                                        _fxLegendQualiayEx.SetActive(true);
                                    }
                                }
                                else if (_fxLegendQualiayEx != null)
                                {
                                    _fxLegendQualiayEx.SetActive(false);
                                }
                            }
                            else
                            {
                                if (_fxLegendQualiay != null)
                                {
                                    _fxLegendQualiay.SetActive(false);
                                }
                                if (_fxLegendQualiayEx != null)
                                {
                                    _fxLegendQualiayEx.SetActive(false);
                                }
                            }

                            // Fills the hint slots from the front, counting shown slots in `k`,
                            // then clears the remaining slots up to two. With an empty main suit
                            // and an extra suit that has an icon, slot 0 shows the extra suit and
                            // slot 1 is cleared.
                            string[] suitName = new string[] { itemSave._suitName, itemSave._exSuitName };
                            int k = 0;
                            for(int i = 0; i < 2; i++)
                            {
                                if(suitName[i].isNotNull())
                                {
                                    var suitIcon = Vals.Inst._suitCfgs.getSuitIcon(suitName[i]);
                                    if(suitIcon != null)
                                        showSpHint(k++, suitName[i], suitIcon);
                                }
                            }
                            for(; k < 2; k++)
                                showSpHint(k, "", null);

                            // The rebuild icon is shown for equipment that cannot be rebuilt.
                            _rebuildIcon.SetActive(!itemSave.rCanRebuild);

                            _itemLv.textSet("lv:" + itemSave._lv, LangPack.rFontL);

                            // The skill description comes from the bound skill's `Game_RoleSkill`
                            // component when the bound skill has loaded. Otherwise the text "None
                            // Skill" is passed instead.
                            _itemSkillDesc.textSetLocal((item_rpfb.rBindSkill.loaded != null ? item_rpfb.rBindSkill.loaded.GetComponent<Game_RoleSkill>().rDesc : "None Skill"), LangPack.rFontS);
                            _itemSkillDesc.MyBestFit();

                            // Chooses the special sound and frame colours when the level has bless
                            // drop configs and the item's quality and level match the first
                            // config. The required level is at least 1, so a config level of 0
                            // matches level 1 items.
                            if(Game_Level.rwInst.rData._bossItemCfgs_bless != null && Game_Level.rwInst.rData._bossItemCfgs_bless.Length > 0
                                && itemSave._quality == Game_Level.rwInst.rData._bossItemCfgs_bless[0]._dropItemQuality &&
                                itemSave._lv == Ex.max(Game_Level.rwInst.rData._bossItemCfgs_bless[0]._dropItemLv, 1))
                            {
                                "".fmod_play(Vals_Audio.Inst["onUiBossChestOpenSp"]);

                                _frame.DOColor("#451c2cff".strColor(), 0.3f);
                                _frameDesc.DOColor("#441b2bff".strColor(), 0.3f);
                                _itemSpFx.DOColor("#691f40ff".strColor(), 0.3f);

                            }
                            else
                            {
                                "".fmod_play(Vals_Audio.Inst["onUiBossChestOpen"]);
                                _frame.DOColor("#09101fff".strColor(), 0.3f);
                                _frameDesc.DOColor("#0a1122ff".strColor(), 0.3f);
                                _itemSpFx.DOColor("#182436ff".strColor(), 0.3f);

                            }
                        }
                        break;
                    case eItemType.rune:
                        _itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                        _itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.grey);
                        _itemImg.sprite = item_pfb.rIcon;
                        hideSpHint();
                        _rebuildIcon.SetActive(false);

                        Game_ItemRune item_rPfb = item_pfb as Game_ItemRune;
                        // The description is the rune's level-description entry at index 0,
                        // falling back to its plain description when that entry is absent. The
                        // level label is fixed at 1.
                        string rLvDesc = item_rPfb.rLvDesc.getVal(0, item_rPfb.rDesc);

                        _itemSkillDesc.textSetLocal(rLvDesc, LangPack.rFontS);
                        _itemSkillDesc.MyBestFit();
                        _itemLv.textSet("lv:" + 1, LangPack.rFontL);

                        _frame.DOColor("#09101fff".strColor(), 0.3f);
                        _frameDesc.DOColor("#0a1122ff".strColor(), 0.3f);
                        _itemSpFx.DOColor("#182436ff".strColor(), 0.3f);

                        "".fmod_play(Vals_Audio.Inst["onUiBossChestOpen"]);
                        break;
                    case eItemType.book:
                        _itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                        _itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.grey);
                        _itemImg.sprite = item_pfb.rIcon;
                        hideSpHint();
                        _rebuildIcon.SetActive(false);

                        var item_bookPfb = item_pfb as Game_ItemBook;
                        string rDesc = item_bookPfb.rDesc;


                        _itemSkillDesc.textSetLocal(rDesc, LangPack.rFontS);
                        _itemSkillDesc.MyBestFit();
                        _itemLv.textSet("", LangPack.rFontL);

                        _frame.DOColor("#09101fff".strColor(), 0.3f);
                        _frameDesc.DOColor("#0a1122ff".strColor(), 0.3f);
                        _itemSpFx.DOColor("#182436ff".strColor(), 0.3f);

                        "".fmod_play(Vals_Audio.Inst["onUiBossChestOpen"]);
                        break;
                    default:
                        _itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                        _itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.grey);
                        _itemImg.sprite = item_pfb.rIcon;
                        hideSpHint();
                        _rebuildIcon.SetActive(false);

                        string rDesc2 = item_pfb.rDesc;
                        
                        _itemSkillDesc.textSetLocal(rDesc2, LangPack.rFontS);
                        _itemSkillDesc.MyBestFit();
                        _itemLv.textSet("", LangPack.rFontL);

                        _frame.DOColor("#09101fff".strColor(), 0.3f);
                        _frameDesc.DOColor("#0a1122ff".strColor(), 0.3f);
                        _itemSpFx.DOColor("#182436ff".strColor(), 0.3f);

                        "".fmod_play(Vals_Audio.Inst["onUiBossChestOpen"]);
                        // The check runs on the whole reward string, after the icon scale was set
                        // to 2.4, so items whose string contains "bosscard" are shown at 0.8.
                        if (item.Contains("bosscard"))
                        {
                            _itemImg.transform.localScale = Vector3.one * 0.8f;
                        }
                        break;
                }
            }

            // Resizes the image rect to the sprite's own size. The per-branch scale set on the
            // transform above stays on top of that.
            _itemImg.SetNativeSize();
            // Kills tweens targeting the card transform, such as the previous scale tween, before
            // new ones start from the reset scale and position.
            _itemTrans.DOKill();

            Vector3 itemStartPos = _itemTrans.localPosition;
            // The arc runs from the card's current local position, the chest, to `_itemShowTrans`,
            // both in local space.
            Vector3 moveVec = _itemShowTrans.localPosition - itemStartPos;


            if (_itemTween != null)
            {
                // `Kill(false)` stops the previous arc without jumping it to its end, so it stops
                // writing positions before the new arc begins.
                _itemTween.Kill(false);
            }

            // Same arc scheme as the chest flight, over 0.4 s with a linear ease. The curve's
            // value is multiplied by 512 local units and added to y. The description fades in only
            // after the card lands.
            _itemTween = DOTween.To(() =>
            {
                return 0f;
            }, (float val) =>
            {
                Vector3 pos = itemStartPos + moveVec * val;
                pos.y += Vals.Inst._curves._defCurve.Evaluate(val) * 512;

                _itemTrans.localPosition = pos;
            }, 1f, 0.4f).SetEase(Ease.Linear)              
                .OnComplete(() => {
                    _itemDescGrp.DOFade(1, 0.4f);
                });
            _itemTrans.DOScale(_itemScale, 0.4f).SetEase(Ease.Linear);

            // The count shown is the number left after this pop, so opening the last reward blanks
            // the label instead of showing 0.
            _itemLeft.textSet(_itemStrList.Count <= 0 ? "" : _itemStrList.Count.ToString());

            TrackEntry trackEntry = null;
            // The list is empty after the last pop. The chest plays its end click, then its exit,
            // and only after the exit completes does the button appear with the label OK, popping
            // from half size with OutBack. The return skips the looping idle and the open effect.
            if (_itemStrList.Count < 1)
            {
                trackEntry = _treasureBox.state.SetAnimation(0, _aniEndClick, false);
                trackEntry.Complete += e =>
                {
                    _treasureBox.state.SetAnimation(0, _aniExit, false).Complete += (ee) =>
                    {
                        var btnTrans = _btnOkTitle.transform.parent;
                        btnTrans.gameObject.to(true);
                        _btnOkTitle.textSetLocal("OK");
                        btnTrans.DOKill();
                        btnTrans.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                        btnTrans.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
                    };
                };

                _fxOpenBox.to(false);

                return;
            }

            // Any opening except the last chooses the first-click animation once and the repeat
            // animation after that. Either one is followed by the looping with-item idle when it
            // completes.
            if(_isFirstClick)
            {
                _isFirstClick = false;
                trackEntry = _treasureBox.state.SetAnimation(0, _aniFirstClick, false);
            }
            else
            {
                trackEntry = _treasureBox.state.SetAnimation(0, _aniRepeatClick, false);
            }
            trackEntry.Complete += e =>
            {
                _treasureBox.state.SetAnimation(0, _aniWithItem, true);
            };
            _fxOpenBox.to(true);
        }


        //关闭界面
        public void ui_btnOk(GameObject sender)
        {
            // Hides the button at once so repeated clicks cannot start a second fade. Every path
            // that needs another click shows it again.
            sender.to(false);
            sender.transform.DOKill();

            if(_btnOkTitle.text == "OK")
            {
                _descFrameGrp.DOFade(0, 0.2f).SetEase(Ease.InQuad).OnComplete(() => {
                    showItemList();
                });
            }
            else
            {
                // Stops this component's coroutines and the cell pop-in tweens, so no cell
                // animates while the screen closes.
                base.StopAllCoroutines();
                foreach(RectTransform item_ui in _cellList)
                {
                    item_ui.DOKill();
                }

                if(_titleVictoryObj != null)
                {
                    _titleVictoryObj.gameObject.safeDestory();
                }

                //飘字
                if(isShowTip)
                {
                    Ex.showTip(Ex.local("tip_packIsFull"), Color.yellow);

                }

                // The final level is the last index of the total level count. With 10 levels, a
                // play level of 9 or more counts as final.
                int totalLv = Vals.Inst.getTotalLevelCount();
                bool isFinalLv = Game_SaveLoad.rwPlayLevel >= (totalLv - 1);
                // When the level has a mode set, the screen closes straight away through the
                // lock-hint group's fade callback. `this != null` uses Unity's destroyed-object
                // check, so an already destroyed screen is skipped but `clearBossTreasure` still
                // runs.
                if (Game_Level.rwInst.rMode.isNotNull())
                {
                    _levelLockHintGrp.DOFade(0, 0.4f).SetEase(Ease.InQuad).OnComplete(() => {
                        if (this != null)
                        {
                            this.gameObject.safeDestory();
                        }
                        Game_Level.rwInst.clearBossTreasure();
                    });
                }
                else if (!isFinalLv)
                {
                    int blockLv = Game_Level.rwInst.rData._blockBelowLv;
                    // The lock applies only when the level's block value is positive and the role
                    // level is below it. A block value of 0 never shows the hint.
                    if (blockLv > 0 && Game_SaveLoad.rwRoleLv < blockLv)
                    {
                        // On the first GO the grid fades out and the formatted lock message
                        // appears, with the button popping back in. Because the hint is now
                        // active, the next click takes the else branch and closes the screen.
                        if (!_levelLockHintGrp.gameObject.activeSelf)
                        {
                            _itemListFrameGrp.DOFade(0, 0.4f).SetEase(Ease.InQuad).OnComplete(() =>
                            {
                                _levelLockHintMsg.textSet(string.Format(Ex.local("ui_bossTreasure_levelLockMsg"), blockLv), LangPack.rFontS);
                                _levelLockHintGrp.gameObject.SetActive(true);
                                var btnTrans = _btnOkTitle.transform.parent;
                                btnTrans.gameObject.to(true);
                                btnTrans.DOKill();
                                btnTrans.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                                btnTrans.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
                            });
                        }
                        else
                        {
                            _levelLockHintGrp.DOFade(0, 0.4f).SetEase(Ease.InQuad).OnComplete(() => {
                                if (this != null)
                                {
                                    this.gameObject.safeDestory();
                                }
                                Game_Level.rwInst.clearBossTreasure();
                            });

                        }
                    }
                    else
                    {
                        // With no lock to show, the grid fades and the screen closes after 0.4 s.
                        _itemListFrameGrp.DOFade(0, 0.4f).SetEase(Ease.InQuad).OnComplete(() => {
                            if (this != null)
                            {
                                this.gameObject.safeDestory();
                            }
                            Game_Level.rwInst.clearBossTreasure();
                        });
                    }
                }
                else
                {
                    // On the final level, the first GO fades the grid and shows the all-clear
                    // hint. It plays the Spine entry animation once and queues the loop after it,
                    // then shows the button again.
                    if (!_allLevelClearHintGrp.gameObject.activeSelf)
                    {
                        _itemListFrameGrp.DOFade(0, 0.4f).SetEase(Ease.InQuad).OnComplete(() =>
                        {
                            _allLevelClearHintGrp.gameObject.to(true);
                            _ani.AnimationState.SetAnimation(0, "rc2", false);
                            _ani.AnimationState.AddAnimation(0, "xh2", true, 0);
                            var btnTrans = _btnOkTitle.transform.parent;
                            btnTrans.gameObject.to(true);
                            btnTrans.DOKill();
                            btnTrans.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                            btnTrans.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
                        });
                    }
                    else
                    {
                        // The second click on the all-clear hint plays that hint's exit animation
                        // while the group fades, then destroys the screen and clears the boss
                        // treasure.
                        _ani.AnimationState.SetAnimation(0, "tc2", false);

                        _allLevelClearHintGrp.DOFade(0, 0.4f).SetEase(Ease.InQuad).OnComplete(() => {
                            if (this != null)
                            {
                                this.gameObject.safeDestory();
                            }
                            Game_Level.rwInst.clearBossTreasure();
                        });

                    }
                }
            }
        }

        /// <summary>
        /// Builds the result grid from `_resItemStrList` with one template clone per reward, 384
        /// units apart. Each cell is filled by the same rules as the card, but with different icon
        /// scales and without the proxy delegate. Cells pop in one after another, and the button
        /// finally becomes GO.
        /// </summary>
        private void showItemList()
        {
            _itemSpFx.gameObject.to(false);
            _btnBox.to(false);
            _itemListFrameGrp.gameObject.to(true);

            if (_fxLegendQualiay != null)
            {
                _fxLegendQualiay.gameObject.SetActive(false);
            }
            if (_fxLegendQualiayEx != null)
            {
                _fxLegendQualiayEx.gameObject.SetActive(false);
            }

            var protoTrans = _cellProto.transform as RectTransform;
            
            // Fewer than six rewards are centred on the template's x. For an odd count the first
            // cell shifts left by 384 times half the count: with 3, the cells land at -384, 0 and
            // 384. For an even count the shift is 384 times (half the count minus 0.5): with 4,
            // the cells land at -576, -192, 192 and 576.
            int itemCount =  _resItemStrList.Count;
            if (itemCount < 6)
            {
                var protoPos = protoTrans.anchoredPosition3D;
                if ((itemCount & 1) != 0)
                {
                    protoPos.x -= 384.0f * (itemCount >> 1);
                }
                else
                {
                    protoPos.x -= 384.0f * ((itemCount >> 1) - 0.5f);
                }
                // Rewards are read by index from the copy, so the grid order is the reversed order
                // left by `init`.
                for (int i = 0; i < itemCount; ++i)
                {
                    var itemPos = protoPos;
                    itemPos.x += 384.0f * i;
                    var cell = Instantiate(_cellProto.gameObject, Vector3.zero, protoTrans.rotation);
                    cell.to(true);
                    var cellTrans = cell.transform as RectTransform;
                    cellTrans.SetParent(protoTrans.parent);
                    cellTrans.localScale = protoTrans.localScale;
                    cellTrans.anchoredPosition3D = itemPos;
                    var UI = cell.GetComponent<Ui_BossTreasure_ItemCell>();

                    // Hidden first so that only the general item branch can show the
                    // recommendation mark.
                    UI._bdRecommend.SetActive(false);

                    string item = _resItemStrList[i];
                    if (item.StartsWith("s3_BossTicket_"))
                    {
                        string bossName = item.Substring("s3_BossTicket_".Length);
                        S3BossDataLevel data = SingletonConfig<Season3.Season3BattleConfig>.instance.GetBossDataLevel(bossName);
                        UI._itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                        UI._itemName.textSetLocal(data._ticketItem, LangPack.rFontL);

                        UI._itemImg.sprite = data.GetIcon();
                        UI._shardName.gameObject.to(false);
                        UI._itemImg.transform.localScale = Vector3.one * 0.8f;
                        // In the grid, the frame colour falls back to white instead of the card's
                        // grey when the table has no entry.
                        UI._itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.white);
                        UI._itemLv.textSet("");

                        UI.hideSpHint();
                        UI._rebuildIcon.SetActive(false);
                    }
                    else if (item.StartsWith("dungeonShard_"))
                    {
                        item = item.Replace("dungeonShard_", "");
                        Data_DungeonShard cfg = Vals.Inst.getDungeonShard(item);
                        UI._itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                        UI._itemName.textSetLocal(Vals.Inst._vals_dungeon.getShardName(cfg._belong), LangPack.rFontL);

                        UI._itemImg.sprite = Vals.Inst._shardIcon.find(Val => Val._key == cfg._iconFrame)._val;
                        UI._shardName.gameObject.to(true);
                        UI._shardName.textSetLocal(cfg._gameName, LangPack.rFontS);

                        UI._itemImg.transform.localScale = Vector3.one * 0.8f;
                        UI._itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.white);
                        UI._itemLv.textSet("");

                        UI.hideSpHint();
                        UI._rebuildIcon.SetActive(false);
                    }
                    else
                    {
                        UI._shardName.gameObject.to(false);
                        // Grid icons start at 1.5. Later steps set 1.2 for bosscard rewards and 1
                        // for medicine.
                        UI._itemImg.transform.localScale = Vector3.one * 1.5f;
                        string[] itemData = item.toItemData();
                        Game_Item itemPfb = Game_Item.getPfb(itemData[0]);

                        itemPfb.assert("no item : " + itemData[0]);
                        Game_Item item_pfb = itemPfb;

                        UI._bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(itemData[0]));
                        UI._itemName.textSetLocal(itemPfb.rGameName, LangPack.rFontL);

                        if(item_pfb == null)
                        {
                            UI._itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                            UI._itemImg.sprite = itemPfb.rIcon;
                            UI._itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.white);
                            UI._itemLv.transform.parent.gameObject.to(false);

                            UI.hideSpHint();
                            UI._rebuildIcon.SetActive(false);
                        }
                        else if(item_pfb.rType == eItemType.equip)
                        {
                            // Grid equipment follows the card's rules for quality colours, suit
                            // hints and rebuild icon. The legendary effects here are cached per
                            // cell on the cell component and parented to the cell, not to this
                            // screen.
                            Game_ItemEquip_Save itemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
                            UI._itemName.color = Vals.Inst._itemQuaColorBright.getVal((int)itemSave._quality, Color.white);
                            UI._itemImg.sprite = item_pfb.rIcon;
                            UI._itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal((int)itemSave._quality, Color.white);

                            UI._itemLv.textSet("lv:" + itemSave._lv, LangPack.rFontL);
                            string[] suitName = new string[] { itemSave._suitName, itemSave._exSuitName };
                            int k = 0;
                            for (int i1 = 0; i1 < 2; i1++)
                            {
                                if (suitName[i1].isNotNull())
                                {
                                    Sprite suitIcon = Vals.Inst._suitCfgs.getSuitIcon(suitName[i1]);
                                    if (suitIcon != null)
                                    {
                                        UI.showSpHint(k++, suitName[i1], suitIcon);
                                    }

                                }
                            }
                            for (; k < 2; k++)
                                UI.showSpHint(k, "", null);

                            UI._rebuildIcon.SetActive(!itemSave.rCanRebuild);

                            // Same cache-by-name scheme as the card. Because every cell is a fresh
                            // clone, its cached fields start as whatever the template holds.
                            if (itemSave.rRandPropLegend.isNotNull())
                            {
                                RefGameObject refObj = Vals_LegendProp.Inst._fxEquipPackIconQualiay[(int)itemSave._quality];
                                if (refObj == null || refObj.rwAssetPath.isNull())
                                {
                                    Debug.LogError("未找到对应品质的精华属性特效");
                                }
                                else
                                {
                                    if (UI._fxLegendQualiay != null && refObj.rResName != UI._fxLegendQualiay.name)
                                    {
                                        UI._fxLegendQualiay.safeDestory();
                                        UI._fxLegendQualiay = null;
                                    }
                                    if (UI._fxLegendQualiay == null)
                                    {
                                        UI._fxLegendQualiay = Instantiate(refObj.loaded, UI.transform);
                                    }
                                    UI._fxLegendQualiay.SetActive(true);
                                }

                                if (Vals_LegendProp.Inst.rIsPropMax(itemSave))
                                {
                                    refObj = Vals_LegendProp.Inst._fxEquipPackIconQualiayEx[(int)itemSave._quality];
                                    if (refObj == null || refObj.rwAssetPath.isNull())
                                    {
                                        Debug.LogError("未找到对应品质的精华属性特效");
                                    }
                                    else
                                    {
                                        if (UI._fxLegendQualiayEx != null && refObj.rResName != UI._fxLegendQualiayEx.name)
                                        {
                                            UI._fxLegendQualiayEx.safeDestory();
                                            UI._fxLegendQualiayEx = null;
                                        }
                                        if (UI._fxLegendQualiayEx == null)
                                        {
                                            UI._fxLegendQualiayEx = Instantiate(refObj.loaded, UI.transform);
                                        }
                                        UI._fxLegendQualiayEx.SetActive(true);
                                    }
                                }
                                else if (UI._fxLegendQualiayEx != null)
                                {
                                    UI._fxLegendQualiayEx.SetActive(false);
                                }
                            }
                            else
                            {
                                if (UI._fxLegendQualiay != null)
                                {
                                    UI._fxLegendQualiay.SetActive(false);
                                }
                                if (UI._fxLegendQualiayEx != null)
                                {
                                    UI._fxLegendQualiayEx.SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            UI._itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                            UI._itemImg.sprite = itemPfb.rIcon;
                            UI._itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.white);
                            UI._itemLv.textSet("");

                            UI.hideSpHint();
                            UI._rebuildIcon.SetActive(false);
                            if (item.Contains("bosscard"))
                            {
                                UI._itemImg.transform.localScale = Vector3.one * 1.2f; 
                            }
                            else if (itemPfb.rType == eItemType.medicine)
                            {
                                UI._itemImg.transform.localScale = Vector3.one;
                            }

                        }
                    }
                    UI._itemImg.SetNativeSize();

                    // Each cell starts almost invisible and pops to the template's scale after 0.1
                    // s times its index. For example, the fifth cell waits 0.4 s. The cell is
                    // recorded in `_cellList` only once its pop-in starts.
                    cellTrans.localScale = new Vector3(0.001f, 0.001f, 0.001f);
                    Ex.delayCall(this, 0.1f * i, () => {
                        cellTrans.DOScale(protoTrans.localScale, 0.2f).SetEase(Ease.OutBack);
                        _cellList.Add(cellTrans);
                    });
                }
            }
            else//正常数量显示
            {
                // Six or more rewards widen the container to 384 per cell and place cell i's
                // centre at 384 times (i + 0.5). With 6 rewards the width is 2304 and the centres
                // run from 192 to 2112. The clones are parented to the template's parent, so this
                // width applies to them only if that parent sits inside `_cellContainer`.
                var containerSize = _cellContainer.sizeDelta;
                containerSize.x = 384.0f * itemCount;
                _cellContainer.sizeDelta = containerSize;
                for(int i = 0; i < itemCount; ++i)
                {
                    var cellPos = protoTrans.anchoredPosition3D;
                    cellPos.x = 384.0f * (i + 0.5f);
                    var cell = Instantiate(_cellProto.gameObject, Vector3.zero, protoTrans.rotation);
                    cell.to(true);
                    var cellTrans = cell.transform as RectTransform;
                    cellTrans.SetParent(protoTrans.parent);
                    cellTrans.localScale = protoTrans.localScale;
                    cellTrans.anchoredPosition3D = cellPos;
                    var UI = cell.GetComponent<Ui_BossTreasure_ItemCell>();

                    UI._bdRecommend.SetActive(false);

                    string item = _resItemStrList[i];
                    if (item.StartsWith("s3_BossTicket_"))
                    {
                        string bossName = item.Substring("s3_BossTicket_".Length);
                        S3BossDataLevel data = SingletonConfig<Season3.Season3BattleConfig>.instance.GetBossDataLevel(bossName);
                        UI._itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                        UI._itemName.textSetLocal(data._ticketItem, LangPack.rFontL);

                        UI._itemImg.sprite = data.GetIcon();
                        UI._shardName.gameObject.to(false);
                        UI._itemImg.transform.localScale = Vector3.one * 0.8f;
                        UI._itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.white);
                        UI._itemLv.textSet("");

                        UI.hideSpHint();
                        UI._rebuildIcon.SetActive(false);
                    }
                    else if (item.StartsWith("dungeonShard_"))
                    {
                        item = item.Replace("dungeonShard_", "");
                        Data_DungeonShard cfg = Vals.Inst.getDungeonShard(item);
                        UI._itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                        UI._itemName.textSetLocal(Vals.Inst._vals_dungeon.getShardName(cfg._belong), LangPack.rFontL);

                        UI._itemImg.sprite = Vals.Inst._shardIcon.find(icon => icon._key == cfg._iconFrame)._val;
                        UI._shardName.gameObject.to(true);
                        UI._shardName.textSetLocal(cfg._gameName, LangPack.rFontS);

                        UI._itemImg.transform.localScale = Vector3.one * 0.8f;
                        UI._itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.white);
                        UI._itemLv.textSet("");

                        UI.hideSpHint();
                        UI._rebuildIcon.SetActive(false);
                    }
                    else
                    {
                        UI._shardName.gameObject.to(false);
                        UI._itemImg.transform.localScale = Vector3.one * 1.5f;
                        string[] itemData = item.toItemData();
                        Game_Item itemPfb = Game_Item.getPfb(itemData[0]);

                        itemPfb.assert("no item : " + itemData[0]);
                        Game_Item item_pfb = itemPfb;

                        UI._bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(itemData[0]));
                        UI._itemName.textSetLocal(itemPfb.rGameName, LangPack.rFontL);

                        if(item_pfb == null)
                        {
                            UI._itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                            UI._itemImg.sprite = itemPfb.rIcon;
                            UI._itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.white);
                            UI._itemLv.transform.parent.gameObject.to(false);

                            UI.hideSpHint();
                            UI._rebuildIcon.SetActive(false);
                        }
                        else if(item_pfb.rType == eItemType.equip)
                        {
                            Game_ItemEquip_Save itemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
                            UI._itemName.color = Vals.Inst._itemQuaColorBright.getVal((int)itemSave._quality, Color.white);
                            UI._itemImg.sprite = item_pfb.rIcon;
                            UI._itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal((int)itemSave._quality, Color.white);

                            UI._itemLv.textSet("lv:" + itemSave._lv, LangPack.rFontL);
                            string[] suitName = new string[] { itemSave._suitName, itemSave._exSuitName };
                            int k = 0;
                            for(int i1 = 0; i1 < 2; i1++)
                            {
                                if(suitName[i1].isNotNull())
                                {
                                    Sprite suitIcon = Vals.Inst._suitCfgs.getSuitIcon(suitName[i1]);
                                    if (suitIcon != null)
                                    {
                                        UI.showSpHint(k++, suitName[i1], suitIcon);
                                    }

                                }
                            }
                            for(; k < 2; k++)
                                UI.showSpHint(k, "", null);

                            UI._rebuildIcon.SetActive(!itemSave.rCanRebuild);

                            if (itemSave.rRandPropLegend.isNotNull())
                            {
                                RefGameObject refObj = Vals_LegendProp.Inst._fxEquipPackIconQualiay[(int)itemSave._quality];
                                if (refObj == null || refObj.rwAssetPath.isNull())
                                {
                                    Debug.LogError("未找到对应品质的精华属性特效");
                                }
                                else
                                {
                                    if (UI._fxLegendQualiay != null && refObj.rResName != UI._fxLegendQualiay.name)
                                    {
                                        UI._fxLegendQualiay.safeDestory();
                                        UI._fxLegendQualiay = null;
                                    }
                                    if (UI._fxLegendQualiay == null)
                                    {
                                        UI._fxLegendQualiay = Instantiate(refObj.loaded, UI.transform);
                                    }
                                    UI._fxLegendQualiay.SetActive(true);
                                }

                                if (Vals_LegendProp.Inst.rIsPropMax(itemSave))
                                {
                                    refObj = Vals_LegendProp.Inst._fxEquipPackIconQualiayEx[(int)itemSave._quality];
                                    if (refObj == null || refObj.rwAssetPath.isNull())
                                    {
                                        Debug.LogError("未找到对应品质的精华属性特效");
                                    }
                                    else
                                    {
                                        if (UI._fxLegendQualiayEx != null && refObj.rResName != UI._fxLegendQualiayEx.name)
                                        {
                                            UI._fxLegendQualiayEx.safeDestory();
                                            UI._fxLegendQualiayEx = null;
                                        }
                                        if (UI._fxLegendQualiayEx == null)
                                        {
                                            UI._fxLegendQualiayEx = Instantiate(refObj.loaded, UI.transform);
                                        }
                                        UI._fxLegendQualiayEx.SetActive(true);
                                    }
                                }
                                else if (UI._fxLegendQualiayEx != null)
                                {
                                    UI._fxLegendQualiayEx.SetActive(false);
                                }
                            }
                            else
                            {
                                if (UI._fxLegendQualiay != null)
                                {
                                    UI._fxLegendQualiay.SetActive(false);
                                }
                                if (UI._fxLegendQualiayEx != null)
                                {
                                    UI._fxLegendQualiayEx.SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            UI._itemName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                            UI._itemImg.sprite = itemPfb.rIcon;
                            UI._itemNameFrame.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.white);
                            UI._itemLv.textSet("");

                            UI.hideSpHint();
                            UI._rebuildIcon.SetActive(false);
                            if (item.Contains("bosscard"))
                            {
                                UI._itemImg.transform.localScale = Vector3.one * 1.2f;
                            }
                            else if (itemPfb.rType == eItemType.medicine)
                            {
                                UI._itemImg.transform.localScale = Vector3.one;
                            }

                        }
                    }
                    UI._itemImg.SetNativeSize();

                    cellTrans.localScale = new Vector3(0.001f, 0.001f, 0.001f);
                    Ex.delayCall(this, 0.1f * i, () => {
                        cellTrans.DOScale(protoTrans.localScale, 0.2f).SetEase(Ease.OutBack);
                        _cellList.Add(cellTrans);
                    });
                }
            }

            // Shown after both layouts, so the grid is always followed by a GO button. That label
            // sends the next `ui_btnOk` to the closing branch.
            var btnTrans = _btnOkTitle.transform.parent;
            btnTrans.gameObject.to(true);
            _btnOkTitle.textSetLocal("GO");
            btnTrans.DOKill();
            btnTrans.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            btnTrans.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Clears every suit hint slot on this screen's card. It is called by each branch that
        /// shows no suit.
        /// </summary>
        public void hideSpHint()
        {
            foreach(var item in _spHints)
            {
                item.hideSuit();
            }
        }

        /// <summary>
        /// Out-of-range ids, such as a negative id or one past the slots, are ignored instead of
        /// throwing. An empty name with a null icon is how the suit loops clear an unused slot.
        /// </summary>
        public void showSpHint(int id, string name, Sprite icon)
        {
            if(id < 0 || id >= _spHints.Length)
            {
                return;
            }
            _spHints[id].showSuit(name, icon);
        }
    }
}
