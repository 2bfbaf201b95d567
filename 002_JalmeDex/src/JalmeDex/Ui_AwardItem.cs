/*
 * Presents a batch of rewards as dealt cards. Ui_AwardListShow plays the box animations, then
 * spawns one Ui_AwardItem per entry. It waits for each card's finish callback before spawning the
 * next, growing and scrolling the content as rows fill. Ui_AwardItem flies its card from a bottom
 * point into a five-column grid cell and fills either the equipment view or the generic view
 * according to the reward type. It reports clicks back to the list, which shows a description only
 * after the whole batch has been dealt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering;
using Spine.Unity;
namespace JalmeDex {
    public class Ui_AwardItem : MonoBehaviour {
        /// <summary>
        /// Assigned by the list; UI_OnClick invokes it with this card.
        /// </summary>
        public System.Action<Ui_AwardItem>      onClick;
        /// <summary>
        /// Stored so the tween started in setEquip can report completion.
        /// </summary>
        private System.Action                   _onFinish;
        public CompositeItemData                showData { get; private set; }
        public int                              index { get; private set; }
        [SerializeField] GameObject             _eqRoot;
        [SerializeField] GameObject             _otherRoot;
        [SerializeField] Button                 _button;
        [SerializeField] Image                  _eqIcon;
        [SerializeField] Image                  _bg;
        [SerializeField] Image                  _suitIcon;
        [SerializeField] Image                  _otherIcon;
        [SerializeField] Text                   _name;
        [SerializeField] Text                   _suitName;
        [SerializeField] Text                   _countTxt;
        [SerializeField] Material[]             _materials;
        [SerializeField] AnimationCurve         _ScaleCurve;
        /// <summary>
        /// Equipment string built by Game_ItemEquip.genNewEquip in Show and parsed back in
        /// setEquip.
        /// </summary>
        private string _itemStr = string.Empty;
        /// <summary>
        /// True only for the item reward type; the list uses it to choose which description to
        /// show.
        /// </summary>
        public bool isItem { get; private set; }
        public bool isSuper { get; private set; }
        public void Show(CompositeItemData showData, int index, Action onFinish) {
            _onFinish              = onFinish;
            this.index             = index;
            this.showData          = showData;
            _eqRoot.SetActive( false );
            _otherRoot.SetActive( false );
            var transform = this.transform as RectTransform;
            Vector2 startPos = Vector2.zero;
            var time = 0.2f;
            // Five columns 300 apart from x = -600, shifted left by CommonCode.Ex.rand(20). Rows
            // are 330 apart from y = -300, so index 7 lands in column 2, row 1, near (0, -630).
            int xId = index % 10;
            float firstRow = -300f;
            startPos.x = xId % 5 * 300 - 600 + -CommonCode.Ex.rand(20);
            startPos.y = firstRow - index / 5 * 330;
            // 约束棋盘的位置
            float startY = -512f;
            int rowId = index / 5;
            if (rowId > 1) {
                startY -= (rowId - 1) * 330;
            }
            var endPos = new Vector2(0, startY);
            // Resets the global DOTween time scale. SetUpdate(true) makes these tweens ignore
            // Time.timeScale.
            DOTween.timeScale = 1f;
            transform.anchoredPosition = endPos;
            transform.DOAnchorPos( startPos, time ).SetEase( Ease.OutQuad ).SetUpdate(true);
            Ex.fmod_play( "", Vals_Audio.Inst["onOpenTen_show"], default(Vector3), null);
            
            isItem = false;
            bool isEquip = false;
            switch ( showData.rwType ) {
                case Game_CompositeItem.eCompositeItem.gold:
                case Game_CompositeItem.eCompositeItem.gem:
                case Game_CompositeItem.eCompositeItem.coin:
                case Game_CompositeItem.eCompositeItem.highDropRate:
                case Game_CompositeItem.eCompositeItem.offline:
                case Game_CompositeItem.eCompositeItem.guideMan:
                case Game_CompositeItem.eCompositeItem.dungeonShard:
                case Game_CompositeItem.eCompositeItem.freeRevive:
                // Currency-like rewards share an icon looked up by the enum name, shown at 1.5x
                // with the count in K/M/B form.
                case Game_CompositeItem.eCompositeItem.hole: {
                    var iconInfo = Game_CompositeItem.Inst.GetIconInfo(showData.rwType.ToString());
                    _otherIcon.sprite = iconInfo._icon;
                    _countTxt.textSet( showData.num.toKMBStr() );
                    _name.textSet( showData.itemID.local() );
                    _otherIcon.rectTransform.localScale = Vector3.one * 1.5f;
                    break;
                }
                case Game_CompositeItem.eCompositeItem.potion: {
                    var iteminfo = Vals_Season.Inst.getS1ItemData( showData.itemID );
                    _otherIcon.sprite = iteminfo.Icon;
                    _countTxt.textSet( showData.num.toKMBStr() );
                    _name.textSet( iteminfo.Name.local() );
                    _otherIcon.rectTransform.localScale = Vector3.one * 1f;
                    break;
                }
                case Game_CompositeItem.eCompositeItem.item: {
                    isItem = true;
                    _otherIcon.rectTransform.localScale = Vector3.one * 2.5f;
                    // The 2.5x icon scale is applied before the item's kind is known, so it holds
                    // for every item card that does not go on to show equipment.
                    var ss = Game_Item.getPfb( showData.itemID );
                    // An unknown item id returns early: no root is shown and onFinish is called
                    // at once.
                    if (ss == null) { onFinish?.Invoke(); return; }
                    switch ( ss.rType ) {
                        // These kinds set no icon or text here, so the card keeps whatever its
                        // template already shows.
                        case eItemType.goods: break;
                        case eItemType.medicine: break;
                        case eItemType.skin: break;
                        case eItemType.other: break;
                        case eItemType.equip: {
                            isEquip = true;
                            // Builds an equipment save string from id, level and quality; setEquip
                            // reads it back.
                            _itemStr = Game_ItemEquip.genNewEquip(showData.itemID, showData.lv, (eItemQuality)showData.quality);
                            setEquip();
                            break;
                        }
                        case eItemType.rune: {
                            var rune   = Game_Item.getPfb( showData.itemID );
                            _otherIcon.sprite = rune.rIcon;
                            _name.textSet( rune.rGameName.local() );
                            _countTxt.text = "Lv." + showData.lv;
                            break;
                        }
                        case eItemType.smelt: {
                            var rune   = Game_Item.getPfb( showData.itemID );
                            _otherIcon.sprite = rune.rIcon;
                            _name.textSet( rune.rGameName.local() );
                            break;
                        }
                    }
                    break;
                }
            }
            if ( isEquip) {
                _eqRoot.SetActive( true );
            } else {
                // SetNativeSize resets the icon rect to the sprite's size; the localScale set
                // earlier still multiplies it.
                _otherIcon.SetNativeSize();
                _otherRoot.SetActive( true );
            }
            // Tilts the card to a random angle over 0.2 s. Completion calls onFinish, which the
            // list waits on before dealing the next card.
            transform.DOLocalRotate( new Vector3(0, 0, -CommonCode.Ex.rand(20) ), time, RotateMode.Fast).SetEase( Ease.OutQuad).SetUpdate(true).OnComplete(()=> {
                onFinish?.Invoke();
            });
        }
        private void setEquip() {
            // Entry 0 of the parsed data is used as the item id and entry 1 as the equipment save
            // string.
            var itemCache   = _itemStr.toItemData();
            var equip       = Game_Item.getPfb(itemCache[0]) as Game_ItemEquip;
            var equipSave   = Game_ItemEquip_Save.loadStr( itemCache[1] );
            var quality     = equipSave._quality;
            // base
            _eqIcon.sprite      = equip.rIcon;
            // The bright quality colour tints the icon and name; the dark quality colour fills the
            // background.
            var rwColor = Vals.Inst._itemQuaColorBright.getVal( (int)quality );
            _eqIcon.material.SetColor("_TintColor", rwColor);
            _name.textSetLocal( equip.rGameName, LangPack.rFontS );
            _name.color = rwColor;
            _bg.color = Vals.Inst._itemQuaColorDark.getVal( (int)quality );
            // suit
            var suitName = equipSave._suitName;
            // Suit widgets appear only when the save has a suit name. Without a configured icon,
            // the suit icon keeps its current sprite.
            if ( suitName.isNotNull() ) {
                _suitIcon.gameObject.to( true );
                var selfIcon        = Vals.Inst._suitCfgs.getSuitIcon(suitName);
                if (selfIcon != null) {
                    _suitIcon.sprite    = selfIcon;
                    _suitIcon.SetNativeSize();
                }
                _suitName.gameObject.to( true );
                _suitName.textSetLocal( suitName, LangPack.rFontS );
            } else {
                _suitIcon.gameObject.to( false );
                _suitName.gameObject.to( false );
            }
                var time = 0.2f;
                DOTween.timeScale = 1f;
                var transform = this.transform as RectTransform;
                // A second tilt tween on the same transform; its completion invokes the stored
                // _onFinish.
                transform.DOLocalRotate( new Vector3(0, 0, -CommonCode.Ex.rand(20) ), time, RotateMode.Fast).SetEase( Ease.OutQuad).SetUpdate(true).OnComplete(()=> {
                    _onFinish?.Invoke();
                });
                // Super cards also scale to 0 along _ScaleCurve and shake the main camera after
                // half the tween time (0.1 s), with their own sound.
                if ( isSuper) {
                    transform.DOScale( 0.0f, time ).SetEase(_ScaleCurve).SetUpdate(true);
                    var delayTime = time / 2;
                    CommonCode.Ex.delayCallAbsLite( delayTime, ()=>{
                        Camera.main.DOShakePosition( 50f, 3f, 10, 90, true ).SetUpdate( true );
                    } );
                    Ex.fmod_play( "", Vals_Audio.Inst["onOpenTen_show_super"], default(Vector3), null);
                } else {
                    Ex.fmod_play( "", Vals_Audio.Inst["onOpenTen_show"], default(Vector3), null);
                }
        }
        private void OnClickEquip(string str) {
            UI_OnClick();
        }
        public void UI_OnClick() {
            onClick?.Invoke( this );
        }
        void OnDisable() {
            // Kills this card's transform tweens so a disabled card stops moving.
            transform.DOKill();
        }
    }

    public class Ui_AwardListShow : MonoBehaviour {
        /// <summary>
        /// Cards of the current batch, destroyed at the start of the next Show.
        /// </summary>
        private List<Ui_AwardItem>          _nowItems   = new List<Ui_AwardItem>();
        private Action                      _onClose;
        public  GameObject                  okBtt;
        public  RectTransform               contentRt;
        public  Ui_AwardItem                itemPre;
        public SkeletonGraphic              boxAnim;
        /// <summary>
        /// True while cards are being dealt; clicks are ignored until dealing ends.
        /// </summary>
        private bool                        _showing = false;
        private List<CompositeItemData>     _itemList;
        void Start() {
            // The template stays hidden; only its clones are activated.
            itemPre.gameObject.SetActive( false );
        }
        public void Show(List<CompositeItemData> itemList, Action onClose) {
            gameObject.SetActive( true );

            // The list is kept by reference and read throughout the coroutine.
            _itemList   = itemList;
            _onClose    = onClose;
            okBtt.SetActive( false );
            foreach( var one in _nowItems ) {
                if ( one != null ) {
                    GameObject.Destroy( one.gameObject );
                }
            }
            _nowItems.Clear();
            StartCoroutine(DoShow());
        }
        private IEnumerator DoShow() {
            _showing = true;
            var trackEnd = false;
            // The two box animations play back to back; dealing waits until the second has ended.
            boxAnim.PlayAnimation("xialuo", false, () => {
                boxAnim.PlayAnimation("dakai", false, () => {
                    trackEnd = true;
                });
            });
            while (trackEnd == false) {
                yield return null;
            }
            var sizeDelta =     contentRt.sizeDelta;
            sizeDelta.y = 1080;
            // Content height is 1080, plus 330 per row after the first once there are more than
            // two rows. 13 items make 3 rows and give 1080 + 660 = 1740.
            int rowCount = Mathf.CeilToInt( _itemList.Count / 5.0f );
            if (rowCount > 2) {
                sizeDelta.y += (rowCount - 1) * 330;
            }
            contentRt.sizeDelta = sizeDelta;
            contentRt.anchoredPosition = new Vector2( 0, 0 );
            // Waits one frame after resizing before dealing the first card.
            yield return null;
            for ( int i = 0 ; i < _itemList.Count ; i++ ) {
                var itemInfo = _itemList[i];
                var one = GameObject.Instantiate<Ui_AwardItem>( itemPre, itemPre.transform.parent );
                one.gameObject.SetActive( true );
                _nowItems.Add( one );

                var wait = true;
                one.onClick = OnItemClick;
                // The finish callback clears the wait flag, so cards are dealt strictly one after
                // another.
                one.Show(itemInfo, i, ()=>{
                    wait = false;
                });
                while (wait == true) {
                    yield return null;
                }
                // 有牌超出棋盘
                if (i >= 10 && i % 5 == 0) {
                    // From index 10 on, each new row scrolls the content up over 0.3 s: index 10
                    // moves it to 330, index 15 to 660.
                    var row = i / 5 - 1;
                    var moveY = row * 330;
                    contentRt.DOAnchorPos(new Vector2(0, moveY), 0.3f);
                }
            }
            // The OK button appears only after every card has finished.
            okBtt.SetActive( true );
            _showing = false;
        }
        private void OnItemClick(Ui_AwardItem item) {
            if (_showing) { return; }
            // The description view depends on whether the reward is an item.
            if ( item.isItem == true ) {
                item.showData.ShowItemDesc("shop");
            } else {
                item.showData.ShowNotItemDesc();
            }
        }
        void OnDisable() {
            // Stops any running scroll tween on the content.
            contentRt.DOKill();
        }
        
        public void Hide() {
            // Hides the panel, then calls the close callback once for each Hide call.
            gameObject.SetActive( false );
            _onClose?.Invoke();
        }
    }
}
