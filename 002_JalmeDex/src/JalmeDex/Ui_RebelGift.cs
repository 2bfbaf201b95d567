/*
 * Runs a gift-box screen with two parts: a preview strip of the configured rewards, and a reward
 * reveal when the player spends gift counts. Start builds one preview card per config entry.
 * Update scrolls the strip back and forth and passes each card the current strip position.
 * OpenItemView checks the count, then starts the box animation and coOpenItemView, which rolls
 * weighted rewards, grants them, saves and reveals cards from a reusable pool. isOpenAni and the
 * reward view's active state block a second opening while one is in progress, and CloseItemView
 * stops any reveal still running.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using texts = CommonCode.Ex;

namespace JalmeDex
{
    public class Ui_RebelGift : MonoBehaviour
    {
        [SerializeField] private GameObject _rulesView;
        [SerializeField] private Text _textCount;
        [SerializeField] private RectTransform _rulesContent;
        [SerializeField] private Text _text_rulesTitle1;
        [SerializeField] private Text _text_rulesMsg;

        [SerializeField] private GameObject _openBoxView;
        [SerializeField] private GridLayoutGroup _content;
        /// <summary>
        /// Two top paddings for the reward grid: entry 0 is used when fewer rewards are opened than
        /// the grid's constraint count, entry 1 otherwise.
        /// </summary>
        [SerializeField] int[] _groupPaddingTop;
        [SerializeField] private Ui_RebelGift_BoxItem _boxItem;
        [SerializeField] private SkeletonAnimation _spineBox;
        [SerializeField] private Button _btnBoxOk;
        [SerializeField] private RectTransform _boxContent;
        [SerializeField] private Sprite _gold;
        [SerializeField] private Sprite _gem;
        /// <summary>
        /// Pool of reward cards cloned from _boxItem. It grows during a roll when more cards are
        /// needed and is reused by later openings, with surplus cards kept hidden.
        /// </summary>
        private List<Ui_RebelGift_BoxItem> _boxItemList = new List<Ui_RebelGift_BoxItem>();

        /// <summary>
        /// Item description popup that is currently shown. Ui_RebelGift_BoxItem replaces it on
        /// click, and this class destroys it on disable, on close and before a new opening.
        /// </summary>
        [HideInInspector] public Game_Cell _descView;
        [SerializeField] public GameObject _fxOpenBox;
        /// <summary>
        /// Strip scroll speed, in anchored units per second of unscaled time.
        /// </summary>
        [SerializeField] private float _movePosX = 20;


        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private RectTransform _contents;
        [SerializeField] private Ui_RebelGift_PondItem _pondItem1, _pondItem2;
        private List<Ui_RebelGift_PondItem> _pondItemList = new List<Ui_RebelGift_PondItem>();
        [SerializeField] RefGameObject _boxOpenEffect;
        [SerializeField] private Image _btnOpen;
        [SerializeField] Image _btnOpenTen;
        [SerializeField] private Color _btnOpenColor;
        [SerializeField] private Color _btnOpenTenColor;
        [SerializeField] private Color _btnGray;


        /// <summary>
        /// Strip position, counted in cards, at which the auto scroll turns back; Start sets it to
        /// the card count minus 7.
        /// </summary>
        private int _lastStandId = 10;
        /// <summary>
        /// While true, Update scrolls the strip by itself; onDragStart clears it and onDragEnd sets
        /// it again.
        /// </summary>
        private bool isMovePond = false;

        /// <summary>
        /// Current strip position in card units, derived each frame from the content offset.
        /// </summary>
        private float _standId;
        /// <summary>
        /// Auto-scroll direction: true moves the content right, toward position 0, and false moves
        /// it left.
        /// </summary>
        private bool isRight = true;
        private int curTypeID = 0;
        /// <summary>
        /// Set when the opening animation starts and cleared in its Complete callback, so
        /// OpenItemView refuses to run in between.
        /// </summary>
        private bool isOpenAni = false;

        private void Awake()
        {
            _spineBox.Initialize(true);

            texts.textSetLocal(_text_rulesTitle1, "ui_rebelGift_rulesView_title1", LangPack.rFontL);
            texts.textSetLocal(_text_rulesMsg, "ui_rebelGift_rulesDesc", LangPack.rFontS);

            TextBestFitExtention.MyBestFit(_text_rulesTitle1);

            _boxItem.gameObject.SetActive(false);

            // Resizes the rules message's parent to the localized text's preferred height. It runs
            // after textSetLocal so the height matches the final string.
            var temp = _text_rulesMsg.transform.parent.GetComponent<RectTransform>();
            var tempSize = temp.sizeDelta;
            tempSize.y = _text_rulesMsg.preferredHeight;
            temp.sizeDelta = tempSize;

            _rulesView.gameObject.SetActive(false);
            _openBoxView.SetActive(false);

            // Greys out each open button when the count cannot cover one or ten openings; the same
            // rule runs again after every opening.
            _btnOpen.color = Game_SaveLoad.rRebelGiftCount > 0 ? _btnOpenColor : _btnGray;
            _btnOpenTen.color = Game_SaveLoad.rRebelGiftCount >= 10 ? _btnOpenTenColor : _btnGray;
        }

        private void Start()
        {
            // Sums the rates of every entry, locked or not, so each card can show its share as a
            // percentage.
            int allRate = 0;
            foreach (var itemCfg in Vals_GameActivity.Inst.rRebelGiftCfg._itemCfg)
                allRate += itemCfg._rate;
            float sizeDeltaX = 0f;
            for (int i = 0;i< Vals_GameActivity.Inst.rRebelGiftCfg._itemCfg.Length;i++)
            {
                // Even indices clone _pondItem1 and odd ones clone _pondItem2, so the strip
                // alternates between the two templates, which are then hidden.
                var itemPre = (i % 2 == 0) ? _pondItem1 : _pondItem2;
                Ui_RebelGift_PondItem item = Instantiate(itemPre, itemPre.transform.parent);
                item.gameObject.SetActive(true);
                item.Init(Vals_GameActivity.Inst.rRebelGiftCfg._itemCfg[i], i, allRate);
                _pondItemList.Add(item);
                sizeDeltaX += item.GetComponent<RectTransform>().sizeDelta.x;
            }
            // For example, 12 cards give a turning point of 5. With fewer than 7 cards the value
            // is negative, so any positive position already counts as the right end.
            _lastStandId = _pondItemList.Count - 7;
            _pondItem1.gameObject.SetActive(false);
            _pondItem2.gameObject.SetActive(false);
            // Sets the content width to the sum of the card widths plus 50, so the scroll area
            // covers every card.
            var temp = _contents.sizeDelta;
            temp.x = sizeDeltaX + 50;
            _contents.sizeDelta = temp;
        }

        private void OnDisable()
        {
            if (_descView)
            {
                _descView.gameObject.safeDestory();
            }

            _openBoxView.gameObject.SetActive(false);
            _rulesView.gameObject.SetActive(false);
            _fxOpenBox.to(false);
        }

        private void OnEnable()
        {
            // Each time the screen is shown, clear any stale opening lock and resume the auto
            // scroll.
            isOpenAni = false;
            isMovePond = true;

            _fxOpenBox.to(false);

            // Plays "RC" once; when it completes, loops "XH" and shows the box effect, which stays
            // hidden until then.
            _spineBox.state.SetAnimation(0, "RC", false).Complete += (time) =>
            {
                _spineBox.state.SetAnimation(0, "XH", true);

                _fxOpenBox.to(true);
            };

            refreshCount();
        }

        public void ui_clickRulesView()
        {
            _rulesView.gameObject.SetActive(true);
        }

        public void ui_closeRulesView()
        {
            _rulesView.gameObject.SetActive(false);
        }

        public void refreshCount()
        {
            _textCount.textSet("x" + Game_SaveLoad.rRebelGiftCount, LangPack.rFontL);
        }

        public void OpenItemView(int openCount = 1)
        {
            // Ignored while the box animation is running or the reward view is already open.
            if (isOpenAni || _openBoxView.gameObject.activeSelf)
                return;
            if (_descView != null)
            {
                _descView.gameObject.safeDestory();
                _descView = null;
            }

            // A shortfall only shows a tip. The counts are deducted later in coOpenItemView, after
            // the rolls.
            if (Game_SaveLoad.rRebelGiftCount < openCount)
            {
                Ex.showTip(texts.local("tip_rebelGift_lazyWeight"), Color.red);
                return;
            }

            // The animation and the roll start inside the callback passed to
            // Ex_DataNetOp.checkIsLogin.
            Ex_DataNetOp.checkIsLogin(() =>
            {
                _fxOpenBox.to(false);
                Ex.fmod_play("", Vals_Audio.Inst["onRebelGiftOpen"]);
                isOpenAni = true;
                // "TC" plays once. Its Complete handler clears isOpenAni and returns to the "XH"
                // loop while the coroutine below runs alongside it.
                _spineBox.state.SetAnimation(0, "TC", false).Complete += (time) =>
                {
                    isOpenAni = false;
                    _fxOpenBox.to(true);
                    _spineBox.state.SetAnimation(0, "XH", true);
                };
                StartCoroutine(coOpenItemView(openCount));
            });
        }

        IEnumerator coOpenItemView(int openCount = 1)
        {
            // Real-time waits ignore Time.timeScale: 0.9 s before the burst effect and 0.2 s more
            // before the reward view appears.
            yield return new WaitForSecondsRealtime(0.9f);
            Instantiate(_boxOpenEffect.loaded, transform);

            yield return new WaitForSecondsRealtime(0.2f);

            // With a constraint count of 5, opening 1 box uses padding 0 and opening 10 boxes uses
            // padding 1.
            if (openCount < _content.constraintCount)
                _content.padding.top = _groupPaddingTop[0];
            else
                _content.padding.top = _groupPaddingTop[1];


            _openBoxView.gameObject.SetActive(true);
            _btnBoxOk.gameObject.SetActive(false);

            // Hides every card from earlier openings; the reveal loop turns the first itemIndex
            // cards back on.
            foreach (Ui_RebelGift_BoxItem item in _boxItemList)
            {
                item.gameObject.SetActive(false);
            }

            List<string> gens = new List<string>();
            var rebelGiftCfg = Vals_GameActivity.Inst.rRebelGiftCfg;
            int allWeight = 0;
            // Cumulative weight table: each unlocked entry is stored under the running total of
            // rates. For rates 50, 30 and 20 the keys are 50, 80 and 100, and a roll r = 65 picks
            // the first key above it, 80, which is the second entry.
            Dictionary<int, Vals_GameActivity.RebelGiftItemCfg> itemCfgDic = new Dictionary<int, Vals_GameActivity.RebelGiftItemCfg>();
            foreach (var itemCfg in rebelGiftCfg._itemCfg)
            {
                // An entry is unlocked once its level is at most one above the endless record
                // level.
                if (itemCfg._unlockLevel <= Game_SaveLoad.rwEndlessRecordLevel + 1)
                {
                    allWeight = allWeight + itemCfg._rate;
                    itemCfgDic.Add(allWeight, itemCfg);
                }
            }
            int itemIndex = 0;
            bool isGoldRare = false;
            bool isRare = false;
            for (int i = 0; i < openCount; i++)
            {
                // When no entry is unlocked the table is empty, so that roll grants nothing.
                int r = Random.Range(0, allWeight);
                foreach (KeyValuePair<int, Vals_GameActivity.RebelGiftItemCfg> item in itemCfgDic)
                {
                    if (r < item.Key)
                    {
                        Vals_GameActivity.RebelGiftItemCfg itemData = item.Value;
                        if (itemData._itemID == "gold")
                        {
                            // Adds 1 because the integer Random.Range excludes its upper bound.
                            // The gold goes into the save at once.
                            var count = Random.Range(rebelGiftCfg._minGoldCount, rebelGiftCfg._maxGoldCount + 1);
                            Game_SaveLoad.rwGold += count;
                            isGoldRare = itemData._isRare;
                            // Creates another card when this roll needs one beyond the pool. New
                            // cards stay hidden until the reveal loop.
                            if (itemIndex >= _boxItemList.Count)
                            {
                                Ui_RebelGift_BoxItem temp = Instantiate(_boxItem, _boxItem.transform.parent);
                                _boxItemList.Add(temp);
                                temp.gameObject.SetActive(false);
                            }
                            _boxItemList[itemIndex].Init(_gold, null, texts.local("gold") + "x" + count, "", isGoldRare, 0, count, 0.7f, false);
                            itemIndex++;
                        }
                        else if (itemData._itemID == "gem")
                        {
                            var count = Random.Range(rebelGiftCfg._minGemCount, rebelGiftCfg._maxGemCount + 1);
                            isRare = itemData._isRare;
                            Game_SaveLoad.rwGem += count;
                            if (itemIndex >= _boxItemList.Count)
                            {
                                Ui_RebelGift_BoxItem temp = Instantiate(_boxItem, _boxItem.transform.parent);
                                _boxItemList.Add(temp);
                                temp.gameObject.SetActive(false);
                            }
                            _boxItemList[itemIndex].Init(_gem, null, texts.local("gem") + "x" + count, "", isRare, 0, count, 0.7f, false);
                            itemIndex++;
                        }
                        else
                        {
                            Game_Item itemPfb = Game_Item.getPfb(itemData._itemID);
                            if (itemPfb == null)
                            {
                                Debug.LogError("Item为空！");
                                continue;
                            }
                            if (itemPfb.rType == eItemType.equip)
                            {
                                // Equipment gets a freshly generated equip string. The card keeps
                                // it for its description popup, and the same string goes into the
                                // inventory.
                                string equipData = Game_ItemEquip.genNewEquip(itemPfb.name, 1);
                                if (itemIndex >= _boxItemList.Count)
                                {
                                    Ui_RebelGift_BoxItem temp = Instantiate(_boxItem, _boxItem.transform.parent);
                                    _boxItemList.Add(temp);
                                    temp.gameObject.SetActive(false);
                                }
                                _boxItemList[itemIndex].Init(itemPfb.rIcon, null, itemPfb.rGameName, equipData, itemData._isRare, 0, -1);
                                gens.Add(equipData);
                                Game_SaveLoad.addItem(equipData, 1);
                                itemIndex++;
                            }
                            else
                            {
                                if (itemIndex >= _boxItemList.Count)
                                {
                                    Ui_RebelGift_BoxItem temp = Instantiate(_boxItem, _boxItem.transform.parent);
                                    _boxItemList.Add(temp);
                                    temp.gameObject.SetActive(false);
                                }

                                Sprite bookIcon = null;
                                // A book card also shows the icon of the item the book generates,
                                // looked up through rGenItem.
                                if (itemPfb.rType == eItemType.book)
                                {
                                    Game_Item _gen = Game_Item.getPfb((itemPfb as Game_ItemBook).rGenItem._itemId);

                                    if (_gen != null)
                                        bookIcon = _gen.rIcon;
                                }

                                _boxItemList[itemIndex].Init(itemPfb.rIcon, bookIcon, itemPfb.rGameName, itemData._itemID, itemData._isRare, 0);
                                gens.Add(itemData._itemID);
                                Game_SaveLoad.addItem(itemData._itemID, 1);
                                itemIndex++;
                            }
                        }

                        // Stops at the first matching bucket, so each roll grants one reward.
                        break;
                    }
                }
            }

            // Deducts all opened counts in one call and saves, after every reward has been
            // granted.
            Game_SaveLoad.AddRebelGiftCount(-openCount);
            Game_SaveLoad.save(true);

            Vals_GameActivity.Inst.RefreshGameAcitivtyEventState();
            // Refreshes the activity screen's gift button only when that screen has an instance.
            if (Glb<Ui_GameActivity>.hasInst)
            {
                Glb<Ui_GameActivity>.Inst.CheckBtnRebelGiftEventState();
            }

            _btnOpen.color = Game_SaveLoad.rRebelGiftCount > 0 ? _btnOpenColor : _btnGray;
            _btnOpenTen.color = Game_SaveLoad.rRebelGiftCount >= 10 ? _btnOpenTenColor : _btnGray;
            refreshCount();
            // Waits one frame after the view turns on, before the grid is read and cards are
            // revealed.
            yield return null;
            GridLayoutGroup grid = _boxContent.GetComponent<GridLayoutGroup>();
            _btnBoxOk.gameObject.SetActive(true);
            // Each card is shown, given one frame, then tweened. A rare card waits 0.5 s before
            // the next one and any other card waits 0.2 s.
            for (int i = 0; i < itemIndex; i++)
            {
                _boxItemList[i].gameObject.SetActive(true);
                yield return null;
                if (i != 0)
                {
                    // Scrolls the grid when card 10 appears and at every fifth card after it, to
                    // max((i-5)/5, 0) cell heights: i = 10 scrolls one cell, 15 two, 20 three.
                    if (i % 10 == 0 && i == 10 || (i > 10 && i % 5 == 0))
                    {
                        _boxContent.DOKill(false);
                        _boxContent.DOAnchorPosY(((i - 5) / 5).max(0) * grid.cellSize.y, 0.2f)
                            .SetUpdate(true);
                        yield return new WaitForSecondsRealtime(0.1f);
                    }
                }

                _boxItemList[i].TweenAni();
                if (!_boxItemList[i].rRare)
                {
                    yield return new WaitForSecondsRealtime(0.2f);
                }
                else
                {
                    yield return new WaitForSecondsRealtime(0.5f);
                }
            }
        }

        public void CloseItemView()
        {
            if (_descView)
            {
                _descView.gameObject.safeDestory();
            }

            _openBoxView.gameObject.SetActive(false);
            // No yield lies between showing the view and saving, so closing an open view only cuts
            // the reveal short; the rewards and the deduction are already applied.
            StopAllCoroutines();
        }

        public void onDragStart()
        {
            isMovePond = false;
        }

        public void onDragEnd()
        {
            isMovePond = true;
        }

        private void Update()
        {
            // Each card counts as 200 units here, so a content x of -600 gives position 3.
            _standId = -_contents.anchoredPosition.x / 200f;
            foreach (Ui_RebelGift_PondItem item in _pondItemList)
            {
                item.refresh(_standId);
            }

            // Bounces the scroll: at position 0 or less the scroll heads forward, and once the
            // whole-card position reaches _lastStandId it reverses.
            if (_standId <= 0)
            {
                isRight = false;
            }
            else if (_lastStandId <= (int) _standId)
            {
                isRight = true;
            }

            if (isMovePond)
            {
                // The move is subtracted, so isRight raises x and moves the strip back toward 0.
                // At speed 20 and 60 fps that is about 0.33 units per frame.
                float move = Time.unscaledDeltaTime * _movePosX * (isRight ? -1 : 1);
                var posTemp = _contents.anchoredPosition;
                posTemp.x -= move;
                _contents.anchoredPosition = posTemp;
            }
        }
    }
}
