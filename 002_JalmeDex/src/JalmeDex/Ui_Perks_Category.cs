/*
 * Drives one perk-tree category of the perk screen: it decides which perk items are lit, links
 * them as a graph and clears perks that lose their route to a start perk. init gathers the child
 * items, gives each a graph node built from its GameObject name and position, adds an edge from
 * every perk to each id in its _upgrade list, and caches localisation keys for search. refresh
 * reads save data, either plain perk levels or, in weapon mode, the comma-separated id list kept
 * per category in the current weapon perk group, then sets icons, backgrounds and link lines and
 * animates links to a newly added perk. checkNodes and checkIfRemoveNode use path search from the
 * start perks, with unlit perks as blocked, to clear unreachable perks. init must run first, and
 * refresh sets the _isWeapon mode that the later calls read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using CommonCode;

using JalmeDex;
namespace JalmeDex {
    /// <summary>
    /// Clicking or starting a drag on empty space of the panel closes the open perk description
    /// through the owning Ui_Perks.
    /// </summary>
    public class Ui_Perks_BlankClick : MonoBehaviour, IPointerClickHandler, IBeginDragHandler {
        public Ui_Perks _ui;
        RectTransform _rectTrans;
        void Awake() {
            // The as-cast leaves _rectTrans null when the transform is not a RectTransform.
            _rectTrans = transform as RectTransform;
        }
        public RectTransform rRectTrans { get { return _rectTrans; } }
        public void OnPointerClick( PointerEventData eventData ) {
            _ui.ui_onDescCancel();
        }
        public void OnBeginDrag( PointerEventData eventData ) {
            _ui.ui_onDescCancel();
        }
    }

    /// <summary>
    /// Graph node for one perk item; getRtC always returns 0 and getGlbPos returns the position
    /// captured at construction.
    /// </summary>
    public class Ui_Perks_Category_Node : Ai_Node {
        Vector2I _pos = new Vector2I( -1, -1 );
        string _perkId;
        public Ui_Perks_Category_Node( Vector3 pos, string perkId ) {
            // The casts truncate toward zero, so a world position of (12.7, -3.4) becomes (12,
            // -3).
            _pos.x = (int)pos.x;
            _pos.y = (int)pos.y;
            _perkId = perkId;
        }
        public override Vector2I getGlbPos() {
            return _pos;
        }
        public override int getRtC() {
            return 0;
        }
        public string rPerkId { get { return _perkId; } }
    }
    /// <summary>
    /// ExecuteInEditMode makes OnEnable also run in the editor, filling the line cache there too.
    /// </summary>
    [ExecuteInEditMode]
    public class Ui_Perks_Category : MonoBehaviour {
        [SerializeField]
        string _category = "";
        [SerializeField]
        string _startPerkId;
        [SerializeField]
        Color _bgLineColor,_brightLineColor;
        [SerializeField]
        Color _normalColor,_repairColor,_normalBgColor,_recommendBgColor;
        /// <summary>
        /// Link lines named "idA#idB" after the two perks they join; getBLine finds them by that
        /// name through _bLineBuf.
        /// </summary>
        [SerializeField, HideInInspector]
        RectTransform[] _bLineArray;
        [SerializeField]
        Vector2 _size, _startOffset;
        [SerializeField]
        GameObject[] _startPerkHint;

        RectTransform _rectTrans;
        RectTransform _lineRoot, _bLineRoot;
        Ui_Perks_CategoryItem[] _itemList;
        /// <summary>
        /// Line name to RectTransform; filled only while empty, and a later line with a duplicate
        /// name overwrites the earlier one.
        /// </summary>
        Hashtable _bLineBuf = new Hashtable( 256 );
        /// <summary>
        /// Stays true until the first refresh ends, so the opening refresh never plays the new-perk
        /// link animation.
        /// </summary>
        bool _isInit = true;
        void OnEnable() {
            if ( _rectTrans == null ) {
                _rectTrans = transform as RectTransform;
            }
            if ( _lineRoot == null ) { _lineRoot = _rectTrans.Find( "lineRoot" ) as RectTransform; }
            if ( _bLineRoot == null ) { _bLineRoot = _rectTrans.Find( "bLineRoot" ) as RectTransform; }
            // The buffer is built once; later edits to _bLineArray are not picked up while it
            // holds entries.
            if ( _bLineBuf.Count < 1 ) {
                foreach ( var line in _bLineArray ) {
                    _bLineBuf[line.name] = line;
                }
            }
        }
        void OnDisable() {
            Game_SaveLoad.removeNewAddedPerkHint();
        }
        /** 初始化可用节点与节点关系 */
        public void init( Ui_Perks uiPerk ) {
            // Passing true also collects inactive children, so hidden items still get nodes and
            // search entries.
            _itemList = GetComponentsInChildren<Ui_Perks_CategoryItem>( true );
            foreach ( var item in _itemList ) {
                item._ui = uiPerk;
                // The node id is the item's GameObject name, so each item name must equal a perk
                // id that Vals knows.
                item._userdata = new Ui_Perks_Category_Node( item.transform.position, item.name );
            }
            //
            foreach ( var item in _itemList ) {
                var node = (item._userdata as Ui_Perks_Category_Node);
                // Edges point from a perk to its upgrades only, so path search from a start perk
                // moves down the upgrade chain.
                var perk = Vals.Inst.getPerk( item.name );
                if ( perk != null ) {
                    foreach ( var uperk in perk._upgrade ) {
                        // The result of getItem is dereferenced at once, so every upgrade id must
                        // name an item in this category.
                        var childNode = getItem( uperk ).
                                      _userdata as
                                      Ui_Perks_Category_Node;
                        node._adj.Add( childNode );
                    }
                }
            }
            //
            langDescPack = new string[_itemList.Length];
            langTitlePack = new string[_itemList.Length];
            for ( int i = 0; i < _itemList.Length; i++ ) {
                if ( Vals.Inst.getPerk( _itemList[i].name ) == null ) {
                    Ex.logError( _itemList[i].name );
                } else {
                    langDescPack[i] = Vals.Inst.getPerk( _itemList[i].name )._desc;
                    langTitlePack[i] = Vals.Inst.getPerk( _itemList[i].name )._gameName;
                }
            }
        }
        /** 搜索描述，用于技能搜索 */
        string[] langDescPack, langTitlePack;
        /// <summary>
        /// Case-insensitive substring search on localised text: description matches come first,
        /// then title matches not yet listed. Searching "fire" finds an item titled "Firestorm". An
        /// empty query matches every entry because IndexOf of "" is 0. Returns null instead of an
        /// empty array when nothing matches.
        /// </summary>
        public Ui_Perks_CategoryItem[] SearchDescItem( string desc ) {
            var list = new List<Ui_Perks_CategoryItem>();
            for ( int i = 0; i < langDescPack.Length; i++ ) {
                if ( Ex.local( langDescPack[i] ).ToUpper()
                            .IndexOf(
                                desc.ToUpper()
                            ) >= 0
                ) {
                    list.Add( _itemList[i] );
                }
            }
            for ( int i = 0; i < langTitlePack.Length; i++ ) {
                if ( Ex.local( langTitlePack[i] ).ToUpper()
                            .IndexOf(
                                desc.ToUpper()
                            ) >= 0
                            && !list.Contains( _itemList[i] )
                ) {
                    list.Add( _itemList[i] );
                }
            }
            // Callers must check for null, not for an empty array.
            if ( list.Count > 0 ) {
                return list.ToArray();
            }
            return null;
        }
        /** 获取已点亮节点数量 */
        public int getUsedPerkCount() {
            int used = 0;
            foreach ( var item in _itemList ) {
                bool bUsed = false;
                if ( !_isWeapon ) {
                    bUsed = Game_SaveLoad.getPerk( item.name ) > 0;
                } else {
                    var perks = Game_SaveLoad.rWeaponPerkID( Game_SaveLoad.rwCurPerksGroupIndex );
                    // With no current weapon perk group, no item counts.
                    if ( perks == null ) {
                        bUsed = false;
                    } else {
                        string perkStr = (string)perks[_category];
                        bUsed =
                            (perkStr.isNotNull()
                                ? perkStr.Split( ',' )
                                : new string[] { }
                            )
                            .findIndex( val => val == item.name ) >= 0;
                    }
                }
                if ( bUsed ) {
                    used++;
                }
            }
            return used;
        }
        /// <summary>
        /// Set only by refresh, so it is false until the first refresh and follows the mode of the
        /// most recent one.
        /// </summary>
        bool _isWeapon;
        /// <summary>
        /// Falls back to a fresh cast when OnEnable has not yet run.
        /// </summary>
        public RectTransform rRectTrans { get { return _rectTrans ?? transform as RectTransform; } }
        public string rCategory { get { return _category; } }
        public string rStartPerkId { get { return _startPerkId; } }
        public Vector2 rSize { get { return _size; } }
        public Vector2 rStartOffset { get { return _startOffset; } }
        /** 刷新节点 */
        public void refresh( bool isWeapon ) {
            // Stored so that getUsedPerkCount, isPerkBlocked and checkNodes use the same mode as
            // this redraw.
            _isWeapon = isWeapon;

            // Stays true only when no item in the category is lit; then the start-perk hints are
            // shown.
            bool isFirst = true;
            string newPerkId = Game_SaveLoad.getNewAddedPerk();
            bool perkState = Game_SaveLoad.getPerksState();
            Hashtable perkMap = null;
            string[] perkArray = new string[] { };
            // A missing group or an empty string leaves perkArray empty, so in weapon mode nothing
            // in this category is lit.
            if ( isWeapon ) {
                perkMap = Game_SaveLoad.rWeaponPerkID( Game_SaveLoad.rwCurPerksGroupIndex );
                if ( perkMap != null ) {
                    string perkStr = (string)perkMap[_category];
                    if ( perkStr.isNotNull() ) {
                        perkArray = perkStr.Split( ',' );
                    }
                }
            }
            foreach ( var item in _itemList ) {
                bool bUsed = Game_SaveLoad.getPerk( item.name ) > 0;
                if ( isWeapon ) {
                    // For the category of the weapon type in use, a perk needs both a level above
                    // 0 and a place in the list; for other categories the list alone decides.
                    if ( _category == Game_SaveLoad.rwUseWeaponPerk.ToString() ) {
                        bUsed =
                            bUsed
                            && perkArray.findIndex( val => val == item.name ) >= 0;
                    } else {
                        bUsed =
                            perkArray.findIndex(
                                val => val == item.name
                            ) >= 0;
                    }
                }
                // The selected perk's icon stays hidden even when it is lit.
                var bSel = item._ui.rSelectPerk != null &&
                           item.name == item._ui.rSelectPerk._id;
                item._icon.gameObject.to(
                    bUsed && !bSel
                );
                //
                if ( _category != "weapon" &&
                    item._icon.gameObject.activeSelf ) {
                    item._icon.color = perkState ? _repairColor : _normalColor;
                }
                // The background shows exactly when the item is unlit, so a lit and selected item
                // shows neither icon nor background.
                item._bg.gameObject.to( !bUsed );
                bool isRecommend = false;
                var recommentData = Vals_BDRecommendation.Inst.GetData(
                                        Game_SaveLoad.rwCurBDRecommendation
                                    );
                if ( recommentData != null ) {
                    // Recommendations only tint unlit items whose id is in the current build
                    // recommendation's perk list.
                    isRecommend = !bUsed &&
                                  (
                                      recommentData._perks.findIndex(
                                          val => val == item.name
                                      ) != -1
                                  ) ;
                }
                item._bg.color = isRecommend ? _recommendBgColor : _normalBgColor;
                if ( bUsed ) isFirst = false;
                //
                var perk = Vals.Inst.getPerk( item.name );
                if ( perk != null ) {
                    foreach ( var upkey in perk._upgrade ) {
                        // Finds the line by trying both name orders.
                        var bLine = getBLine( item.name, upkey );
                        bool isSubUsed = Game_SaveLoad.getPerk( upkey ) > 0;
                        if ( isWeapon ) {
                            if ( _category == Game_SaveLoad.rwUseWeaponPerk.ToString() ) {
                                isSubUsed =
                                    isSubUsed
                                    && perkArray.findIndex( val => val == upkey ) >= 0;
                            } else {
                                isSubUsed =
                                    perkArray.findIndex( val => val == upkey ) >= 0;
                            }
                        }
                        //
                        if ( bUsed && isSubUsed ) {
                            if ( !item.name.Equals( newPerkId ) &&
                                !upkey.Equals( newPerkId )
                            ) {
                                bLine.gameObject.to( true );
                            }
                        } else {
                            bLine.gameObject.to( false );
                        }
                    }
                }
            }
            //
            if ( !_isInit && newPerkId.isNotNull() ) {
                var linkTo = _itemList.find( val => val.name.Equals( newPerkId ) );
                // The new perk id is looked up and dereferenced directly, so it must be a perk
                // Vals knows.
                var perksToLink = Vals.Inst.getPerk( newPerkId )._upgrade;
                for ( int i = 0; i < perksToLink.Length; i++ ) {
                    string connectPerkId = perksToLink[i];
                    var item = _itemList.find( val => val.name.Equals( connectPerkId ) );
                    var bLine = getBLine( connectPerkId, newPerkId );
                    // A link animates only when it exists, is still hidden and the neighbour's
                    // icon is showing, meaning the neighbour is lit and not selected.
                    if ( bLine != null && !bLine.gameObject.activeSelf &&
                        item._icon.gameObject.activeSelf
                    ) {
                        var lineSpr = bLine.GetComponent<tk2dTiledSprite>();

                        // The new perk is shown as unlit while its line grows.
                        linkTo._icon.gameObject.to( false );
                        linkTo._bg.gameObject.to( true );
                        // Line names read "first#second". With line "a#b", new perk b and
                        // neighbour a, the anchor is MiddleLeft; with new perk a it is
                        // MiddleRight. In both cases the line sits at the neighbour's position.
                        if ( linkTo.name.Equals( bLine.name.Split( '#' )[1] ) ) {
                            lineSpr.anchor = tk2dTiledSprite.Anchor.MiddleLeft;
                            bLine.transform.position = item.transform.position;
                        } else {
                            lineSpr.anchor = tk2dTiledSprite.Anchor.MiddleRight;
                            bLine.transform.position = item.transform.position;
                        }
                        bLine.gameObject.to( true );
                        linkTo._icon.gameObject.to( false );
                        linkTo._bg.gameObject.to( true );
                        // The full size is kept as the end value and the width starts at 0. The
                        // setter lerps between them, so a 120-wide line is 60 wide at value 0.5,
                        // over 0.1. The final callback shows the new perk's icon and hides its
                        // background.
                        var lineSizeEnd = lineSpr.dimensions;
                        var lineSizeStart = lineSizeEnd;
                        lineSizeStart.x = 0;
                        lineSpr.dimensions = lineSizeStart;
                        CommonCode.Ex.fromTo(
                            0, 1,
                            val => lineSpr.dimensions = Vector2.Lerp(
                                lineSizeStart,
                                lineSizeEnd,
                                val
                            ),
                            0.1f,
                            null,
                            () => {
                                linkTo._icon.gameObject.to( true );
                                linkTo._bg.gameObject.to( false );
                            }
                        );
                    }
                }
            }
            // Start hints guide the player only while the category has no lit perk.
            foreach ( var item in _startPerkHint ) {
                item.to( isFirst );
            }
            // Later refreshes may now run the new-perk animation.
            _isInit = false;
        }


        /// <summary>
        /// Blocked means not owned. For a weapon-mode category other than the weapon type in use,
        /// that means absent from the list, and every node is blocked when there is no group;
        /// otherwise it means a level below 1.
        /// </summary>
        bool isPerkBlocked( Ai_Node node ) {
            var perkNode = node as Ui_Perks_Category_Node;
            if ( _isWeapon &&
                Game_SaveLoad.rwUseWeaponPerk.ToString() != _category
            ) {
                var perks = Game_SaveLoad.rWeaponPerkID( Game_SaveLoad.rwCurPerksGroupIndex );
                if ( perks == null )
                    return true;
                string perkStr = (string)perks[_category];
                return
                    (perkStr.isNotNull()
                            ? perkStr.Split( ',' )
                            : new string[] { }
                    )
                        .findIndex( val => val == perkNode.rPerkId ) < 0;
            } else {
                return Game_SaveLoad.getPerk( perkNode.rPerkId ) < 1;
            }
        }
        /** 剔除不连接起始点的节点。 */
        public void checkNodes() {
            // Start ids are comma-separated, and each must name an item because getItem's result
            // is dereferenced.
            string[] startIds = _startPerkId.Split( ',' );
            foreach ( var item in _itemList ) {
                // This is a substring test on the whole start string, so an item named "fire" is
                // skipped when the start ids are "fireball,ice".
                if ( !_startPerkId.Contains( item.name ) ) {
                    bool hasConnected = false;
                    for ( int i = 0; i < startIds.Length; i++ ) {
                        var node = getItem( startIds[i] )
                                   ._userdata as
                                   Ui_Perks_Category_Node;
                        // A blocked start anchors no path; if every start is blocked, every
                        // non-start item is cleared.
                        if ( !isPerkBlocked( node ) ) {
                            var path = Ai_Generic.findPath(
                                           node,
                                           item._userdata as Ui_Perks_Category_Node,
                                           isPerkBlocked
                                       );
                            if ( path != null && path.Count > 0 ) {
                                hasConnected = true;
                                break;
                            }
                        }
                    }
                    // Clearing rebuilds the list without the item while keeping the order: "a,b,c"
                    // without b becomes "a,c". The save level is also zeroed, outside weapon mode
                    // or when the category matches the weapon type in use.
                    if ( !hasConnected ) {
                        if ( !_isWeapon ) {
                            Game_SaveLoad.setPerk( item.name, 0 );
                        } else {
                            var perks = Game_SaveLoad.rWeaponPerkID( Game_SaveLoad.rwCurPerksGroupIndex );
                            if ( perks != null ) {
                                string perkStr = (string)perks[_category];
                                var perkGrp =
                                    (perkStr.isNotNull()
                                     ? perkStr.Split( ',' )
                                     : new string[] { }
                                    );
                                string newPerkStr = "";
                                for ( int i = 0; i < perkGrp.Length; i++ ) {
                                    if ( item.name == perkGrp[i] )
                                        continue;
                                    if ( newPerkStr.Length == 0 ) {
                                        newPerkStr = perkGrp[i];
                                    } else {
                                        newPerkStr += ","+ perkGrp[i];
                                    }
                                }
                                perks[_category] = newPerkStr;
                                Game_SaveLoad.wWeaponPerkID( Game_SaveLoad.rwCurPerksGroupIndex, perks );
                            }
                            //startPerk可能是与当前武器无关的
                            if ( Game_SaveLoad.rwUseWeaponPerk.ToString() == _category ) {
                                Game_SaveLoad.setPerk( item.name, 0 );
                            }
                        }
                    }
                }
            }
            // Redraws with the pruned state.
            refresh( _isWeapon );
        }
        /** 返回量：将移除该节点后可能导致的剔除节点，需要消耗的量 */
        public int checkIfRemoveNode( string removeId, bool isSeason ) {
            // Must come before any change so that restorePerks can undo the removal and the
            // pruning.
            Game_SaveLoad.savePerks();
            int oldCount = (int)(
                               isSeason
                               ? Game_SaveLoad.rWeaponPerkPoint( _category.toEnum<eWeaponType>() )
                               : Game_SaveLoad.rUsedNormalPerkPoint
                           );
            // The removal follows the same rules as clearing in checkNodes, so the count matches
            // what a real removal would do.
            if ( !_isWeapon ) {
                Game_SaveLoad.setPerk( removeId, 0 );
            } else {
                var perks = Game_SaveLoad.rWeaponPerkID( Game_SaveLoad.rwCurPerksGroupIndex );
                if ( perks != null ) {
                    string perkStr = (string)perks[_category];
                    var pkArr =
                        (perkStr.isNotNull()
                                ? perkStr.Split( ',' )
                                : new string[] { }
                        );
                    string newPerkStr = "";
                    for ( int i = 0; i < pkArr.Length; i++ ) {
                        if ( removeId == pkArr[i] )
                            continue;
                        if ( newPerkStr.Length == 0 ) {
                            newPerkStr = pkArr[i];
                        } else {
                            newPerkStr += ","+ pkArr[i];
                        }
                    }

                    perks[_category] = newPerkStr;
                    Game_SaveLoad.wWeaponPerkID( Game_SaveLoad.rwCurPerksGroupIndex, perks );
                }
                if ( Game_SaveLoad.rwUseWeaponPerk.ToString() == _category ) {
                    Game_SaveLoad.setPerk( removeId, 0 );
                }
            }
            // Same reachability pruning as checkNodes, but with no refresh, so nothing on screen
            // changes during the estimate.
            string[] startIds = _startPerkId.Split( ',' );
            foreach ( var item in _itemList ) {
                if ( !_startPerkId.Contains( item.name ) ) {
                    bool hasConnected = false;
                    for ( int i = 0; i < startIds.Length; i++ ) {
                        var node = getItem( startIds[i] )
                                   ._userdata as
                                   Ui_Perks_Category_Node;
                        if ( !isPerkBlocked( node ) ) {
                            var path = Ai_Generic.findPath(
                                           node,
                                           item._userdata as Ui_Perks_Category_Node,
                                           isPerkBlocked
                                       );
                            if ( path != null && path.Count > 0 ) {
                                hasConnected = true;
                                break;
                            }
                        }
                    }
                    if ( !hasConnected ) {
                        if ( !_isWeapon ) {
                            Game_SaveLoad.setPerk( item.name, 0 );
                        } else {
                            var perks = Game_SaveLoad.rWeaponPerkID( Game_SaveLoad.rwCurPerksGroupIndex );
                            if ( perks != null ) {
                                string perkStr = (string)perks[_category];
                                var perkGrp =
                                    (perkStr.isNotNull()
                                     ? perkStr.Split( ',' )
                                     : new string[] { }
                                    );
                                string newPerkStr = "";
                                for ( int i = 0; i < perkGrp.Length; i++ ) {
                                    if ( item.name == perkGrp[i] )
                                        continue;
                                    if ( newPerkStr.Length == 0 ) {
                                        newPerkStr = perkGrp[i];
                                    } else {
                                        newPerkStr += ","+ perkGrp[i];
                                    }
                                }
                                perks[_category] = newPerkStr;
                                Game_SaveLoad.wWeaponPerkID( Game_SaveLoad.rwCurPerksGroupIndex, perks );
                            }
                            //startPerk可能是与当前武器无关的
                            if ( Game_SaveLoad.rwUseWeaponPerk.ToString() == _category ) {
                                Game_SaveLoad.setPerk( item.name, 0 );
                            }
                        }
                    }
                }
            }
            int newCount = (int)(
                               isSeason
                               ? Game_SaveLoad.rWeaponPerkPoint( _category.toEnum<eWeaponType>() )
                               : Game_SaveLoad.rUsedNormalPerkPoint
                           );
            // Puts back the saved state, so the estimate leaves no lasting change.
            Game_SaveLoad.restorePerks();
            return oldCount - newCount;
        }
        /// <summary>
        /// Matches by GameObject name, which init treats as the perk id.
        /// </summary>
        public Ui_Perks_CategoryItem getItem( string perkId ) {
            return _itemList.find( val => val.name.Equals( perkId ) );
        }
        /// <summary>
        /// Tries "a#b" and then "b#a", so callers need not know how the line is named; returns null
        /// when neither exists.
        /// </summary>
        public RectTransform getBLine( string perkId, string perkId_1 ) {
            string key = string.Format( "{0}#{1}", perkId, perkId_1 );
            var line = _bLineBuf[key] as RectTransform;
            if ( line != null ) return line;
            key = string.Format( "{0}#{1}", perkId_1, perkId );
            line = _bLineBuf[key] as RectTransform;
            if ( line != null ) return line;
            return null;
        }
    }
    /// <summary>
    /// A clickable perk item that passes clicks to Ui_Perks with its own GameObject; _userdata
    /// holds the graph node that init assigns.
    /// </summary>
    public class Ui_Perks_CategoryItem : MonoBehaviour, IPointerClickHandler {
        public tk2dSprite _bg;
        public tk2dSprite _icon;
        [HideInInspector]
        public Ui_Perks _ui;
        [HideInInspector]
        public object _userdata;
        [HideInInspector]
        public GameObject _fxHint;

        public void OnPointerClick( PointerEventData eventData ) {
            _ui.OnPointerClick( eventData, gameObject );
        }
    }
    /// <summary>
    /// Holds the sprites and particle systems of the selection marker; rRect casts the transform on
    /// each access.
    /// </summary>
    public class Ui_Perks_Select : MonoBehaviour {
        public tk2dSprite _icon,_shadow,_light;
        public ParticleSystem[] _fxSel;
        public RectTransform rRect { get { return transform as RectTransform; } }
    }
    /// <summary>
    /// A serialisable pair of a title key and a list of role property types; this code gives it no
    /// behaviour.
    /// </summary>
    [Serializable]
    public class FriendlyProps {
        public string propTitleName;
        public eRolePropType[] propType;
    }
}
