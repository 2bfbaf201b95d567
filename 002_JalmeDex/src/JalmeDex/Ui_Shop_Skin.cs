/*
 * Runs the skin tab of the shop. refresh copies the saved skin sales into _salesList, sorts them
 * by equip type and fills the sale slots in that order, so a slot's index is always its entry's
 * index in the list. Clicking a slot opens the description panel, puts a glow material on the icon
 * and sets up the purchase button. ui_btnPurchase then charges gems or gold for that entry, marks
 * it sold in the save, saves and rebuilds the tab. _selSaleIndex is the selection shared by these
 * steps, with -1 meaning none, and cancelSel or CloseSelCanvas clear it and restore the icon
 * material.
 */
using System.Collections;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using FENNERA;

namespace JalmeDex {
///<summary>
///商城 - 皮肤栏
///</summary>
public class Ui_Shop_Skin : MonoBehaviour {

	/// <summary>
	/// Slots are filled from _salesList by position, and ui_btnSaleSlot reads _salesList with the
	/// slot index, so the two must stay aligned.
	/// </summary>
	[SerializeField]private Ui_Shop_SaleSkinSlot[]	_saleSlots;
	[SerializeField]private Text					_resetTimeLeft;
	[SerializeField]private GameObject				_btnPurchase;
	/// <summary>
	/// Index 0 is the gold icon and index 1 the gem icon for the purchase button.
	/// </summary>
	[SerializeField]private Sprite[]				_iconPurchase;
	/// <summary>
	/// Indexed by the skin quality converted to int, so it needs one sprite per quality value.
	/// </summary>
	[SerializeField]private Sprite[]				_skinbackSprites;
	[SerializeField]private Ui_Shop_Skin_PackShow[] _skinPackShow;
	/// <summary>
	/// Index of the selected slot in both _saleSlots and _salesList, or -1 when nothing is
	/// selected.
	/// </summary>
	private int			_selSaleIndex		= -1;
	private int			_selGradeSaleIndex	= -1;
	/// <summary>
	/// Sorted copy of the saved sales: each key is a skin item string and each value an object[]
	/// price tag read as encoded price, isGem, purchased.
	/// </summary>
	private List<DictionaryEntry>	_salesList;
	
	/// <summary>
	/// Seconds in one day, 86400, the length of the reset cycle counted down by slowUpdate.
	/// </summary>
	private const double _secPerDay = 24 * 60 * 60;
	//刷新皮肤商店
	public void resetSkin_Random( bool banFree = false ) {
		// Rerolls the saved sales using the player's reached level and passes banFree through
		// unchanged.
		Vals_Skins.Inst.randShopSales( Game_SaveLoad.rwReachLevel, banFree );
	}

	void Start() {
	}
	
	void Update() {
	    
	}

	/// <summary>
	/// Makes each pack panel read its cost and key count again; an unassigned or empty array does
	/// nothing.
	/// </summary>
	public void RefeshPackInfo()
	{
		if (_skinPackShow != null && _skinPackShow.Length > 0)
		{
			for (int index = 0; index < _skinPackShow.Length; index++)
			{
				_skinPackShow[index].Refesh();
			}
		}
	}


	/// <summary>
	/// Hides the purchase button and destroys the description panel if one exists, but leaves the
	/// selection index as it is.
	/// </summary>
	public void HideDesc() {
		if(_btnPurchase != null) {
			_btnPurchase.SetActive( false );
		}
		if( Glb<Ui_Desc_ItemSkin_Shop>.hasInst ) {
			Glb<Ui_Desc_ItemSkin_Shop>.Inst.ui_destroy();
		}
	}

	/// <summary>
	/// Clearing the selection when the tab is hidden keeps a glow or description panel from
	/// outliving the tab.
	/// </summary>
	void OnDisable() {
		cancelSel();
	}

	/// <summary>
	/// Slots are rebuilt first and the selection is reset last, because the rebuilt slots may no
	/// longer match the old selection index.
	/// </summary>
	public void refresh() {
		refreshShop();
        RefeshPackInfo();
		cancelSel();
	}
	
	//刷新商店
	private void refreshShop() {
		var sales		= Game_SaveLoad.rShopSkinSales;
		
		if( _salesList == null ) {
			// Created once, with the current sale count as capacity, and reused on later
			// refreshes.
			_salesList = new List<DictionaryEntry>( sales.Count );
		}

		_salesList.Clear();
		foreach( DictionaryEntry pair in sales ) {
			var skinData	= Ex.toItemData( pair.Key as string );
			_salesList.Add( pair );
		}

		// Orders entries by equip type value, ascending. List.Sort is not stable, so entries of
		// the same type may change order between refreshes.
		_salesList.Sort( (DictionaryEntry l, DictionaryEntry r) => {
			var lSkinData	= Ex.toItemData( l.Key as string );
			var rSkinData	= Ex.toItemData( r.Key as string );
			var lPfb		= Ui_SkinChange.getSkinPfb( lSkinData[0] );
			var rPfb		= Ui_SkinChange.getSkinPfb( rSkinData[0] );
			int result		= (int)lPfb._EquipType - (int)rPfb._EquipType;
			return result;
		});

		// Slots past the sale count hide their frame, and ui_btnSaleSlot checks that frame to
		// ignore clicks on empty slots; sales past the slot count are not shown.
		for( int i=0; i<_saleSlots.Length; i++ ) {
			var slot = _saleSlots[i];
			if( i >= _salesList.Count ) {
				CommonCode.Ex_GameObject.to( slot._imgFrame, false );
			}
			else {
				CommonCode.Ex_GameObject.to( slot._imgFrame, true );
				setSaleSlot( slot, _salesList[i] );
			}
		}
	}

	/// <summary>
	/// Name color for a sale slot: one color for masterwork skins and another for every other
	/// quality.
	/// </summary>
	public static Color GetSkinQualityColor(bool _isSuit)
	{
		if (_isSuit == false)
		{
			string colorstr = "#67F8FAff";
			return Ex.strColor(colorstr);
		}
		else
		{
			string colorstr = "#E5B50Eff";
			return Ex.strColor(colorstr);
		}
	}

	/// <summary>
	/// Glow tint stored on each slot and put on the icon material when that slot is selected.
	/// </summary>
	public static Color GetSkinQualityColorGlow(bool _isSuit)
	{
		if (_isSuit == false)
		{
			string colorstr = "#00F0F3ff";
			return Ex.strColor(colorstr);
		}
		else
		{
			string colorstr = "#FFA800ff";
			return Ex.strColor(colorstr);
		}
	}


	
	//一个在售物品
	private void setSaleSlot( Ui_Shop_SaleSkinSlot slot, DictionaryEntry pair ) {
		// Fills one slot from a sale entry. The cover is hidden and the frame reset to white at
		// 280 by 320 every time, since slots are reused across refreshes.
		CommonCode.Ex_GameObject.to(slot._itemIconCover, false);

		string[] skinData = Ex.toItemData( pair.Key as string );
		var priceTag	= pair.Value as object[];
		var pfb			= Ui_SkinChange.getSkinPfb( skinData[0] );
		Ex.textSetLocal(slot._itemName, pfb.rGameName, LangPack.rFontL);

		// For example, a quality whose int value is 1 uses the second background sprite.
		slot._frame.sprite  = _skinbackSprites[Convert.ToInt32(pfb.Quality)];
		slot._frame.color   = Color.white;
		slot._frame.rectTransform.sizeDelta = new Vector2(280, 320);
		((UnityEngine.UI.Graphic)slot._itemName).color = GetSkinQualityColor(pfb.Quality == eSkinQuality.masterwork);
		slot._itemIcon.sprite	= pfb.rIcon;
		slot._itemShadow.sprite = pfb.rIcon;
		slot.mGlowColor = GetSkinQualityColorGlow(pfb.Quality == eSkinQuality.masterwork);
		var skinsuitname		= pfb.SuitName;
		// The suit hint shows only for skins that name a suit; if no suit icon is found, the
		// sprite already on the hint stays.
		if( Ex.isNotNull(skinsuitname) ) {
			Ex_GameObject.to(slot._sphint.gameObject, true);
			Sprite sSpriteSuitIcon	= Vals_Skins.Inst.GetSuitIcon(skinsuitname);
			if (sSpriteSuitIcon != null)
			{
				slot._sphint.sprite		= sSpriteSuitIcon;
			}
		} else {
			Ex_GameObject.to(slot._sphint.gameObject, false);
		}
		// Index 2 of the price tag is the purchased flag, and a missing value counts as not
		// purchased; sold items hide both the cost and the free label.
		if( Ex.getVal<bool>( priceTag, 2, false ) ) { //已购买
			Ex_GameObject.to(slot._soldOut.gameObject, true);
			Ex_GameObject.to(slot._cost.transform.parent.gameObject, false);
			Ex_GameObject.to(slot._costFree.gameObject, false);
		}
		else { //未购买
			Ex_GameObject.to(slot._soldOut.gameObject, false);
			// The price is stored encoded and decoded with a fixed key; the same constant appears
			// here, in ui_btnSaleSlot and in ui_btnPurchase and must stay identical in all three.
			int		price	= Sec_Bit.decode( Ex.getVal(priceTag, 0, 0), 0b01110011_00111100_01010000_00010001 );
			bool	isGem	= Ex.getVal(priceTag, 1, false);
			Ex_GameObject.to(slot._iconGem.gameObject, isGem);
			Ex_GameObject.to(slot._iconGold.gameObject, !isGem);
			// A price of 0 shows the free label instead of a cost.
			if (price == 0)
			{
				Ex_GameObject.to(slot._cost.transform.parent.gameObject, false);
				Ex_GameObject.to(slot._costFree.gameObject, true);
			}
			else
			{
				Ex_GameObject.to(slot._cost.transform.parent.gameObject, true);
				Ex_GameObject.to(slot._costFree.gameObject, false);
				Ex.textSet(slot._cost, price.toKMBStr());
			}
		}
	}

	//计时
	public void slowUpdate() {
		// Counts down to the next whole-day boundary in server time.
		var now		= Game_SaveLoad.rDateOnServer;
		var elapsed	= now.TotalSeconds % _secPerDay;
		// Example: elapsed 84600 s leaves 1800 s and shows 00:30:00; exactly on a boundary elapsed
		// is 0 and the text shows 24:00:00.
		var leftSec	= TimeSpan.FromSeconds( _secPerDay - elapsed );
		// Hours comes from TotalHours cast to int, so a full day shows 24 rather than wrapping to
		// 0 as TimeSpan.Hours would.
		Ex.textSet( _resetTimeLeft, string.Format("{0:#00}:{1:#00}:{2:#00}", (int)leftSec.TotalHours, leftSec.Minutes, leftSec.Seconds), LangPack.rFontL );
	}
	
	//购买栏物品被点击
	public void ui_btnSaleSlot( int index ) {
		// Clicks are ignored for empty slots, sold-out items and the slot that is already
		// selected.
		Ui_Shop_SaleSkinSlot slot = _saleSlots[index];
		if( ! slot._imgFrame.activeSelf ) { return; } //可能是个空白信号
		if( slot._soldOut.activeSelf ) { return; }
		if( _selSaleIndex == index ) { return; } //重复选择
		//有效选择物品
		var itemPair = _salesList[index];
		string skinString	= itemPair.Key as string;
		// Opens the description panel for this skin with CloseSelCanvas as its callback; that
		// method clears the selection and hides the purchase button.
		Ui_Desc_ItemSkin_Shop mUiItemShopPanel = Glb.glbInst( Vals_Skins.Inst._uiDesc_ItemSkin.loaded ).GetComponent<Ui_Desc_ItemSkin_Shop>();
		{
			Glb<Ui_Desc_ItemSkin_Shop>.Inst.init( skinString, CloseSelCanvas, false );
		}

		// The previous selection's icon goes back to its default material, since a UI Graphic with
		// a null material returns defaultMaterial.
		if( _selSaleIndex != -1 ) {
			_saleSlots[_selSaleIndex]._itemIcon.material = null;
		}
		_selSaleIndex			= index;
		_selGradeSaleIndex		= -1;
		Material matGlow = ResLoader.Load<Material>("uiItemGlow");

		// The glow is added only while the icon still uses its default material.
		if (slot._itemIcon.material == slot._itemIcon.defaultMaterial)
		{
			slot._itemIcon.material = matGlow;
			slot._itemIcon.material.SetColor("_TintColor",slot.mGlowColor);
		}
		
		//刷新购买按钮
		var priceTag	= itemPair.Value as object[];
		int price		= Sec_Bit.decode( Ex.getVal(priceTag, 0, 0), 0b01110011_00111100_01010000_00010001 );
		bool isGem		= Ex.getVal(priceTag, 1, false);
		// The button shows the price with thousands separators, or the localized free text when
		// the price is 0.
		Ex.textSet( Ex.uiText(_btnPurchase, "cost"), price > 0 ? price.ToString("N0") : Ex.local("ui_shop_free") );
		if (price > 0)
		{
			// The cost turns the warning color when the price exceeds the balance in its currency;
			// the shortfall itself is handled in ui_btnPurchase.
			if(isGem == false) {
				Ex.uiText(_btnPurchase, "cost").color = price > Game_SaveLoad.rwGold ? 
					Ex.strColor("#c8253cff") : Ex.strColor("#0a1122ff");
			} else {
				Ex.uiText(_btnPurchase, "cost").color = price > Game_SaveLoad.rwGem ? 
					Ex.strColor("#c8253cff") : Ex.strColor("#0a1122ff");
			}
			var iconImg = Ex.uiImage(_btnPurchase, "icon");
			Ex_GameObject.to(iconImg.gameObject, true);
			// Gem prices use _iconPurchase[1] and gold prices _iconPurchase[0]; SetNativeSize then
			// sizes the icon to its sprite.
			iconImg.sprite = isGem ? _iconPurchase[1] : _iconPurchase[0];
			iconImg.SetNativeSize();	
		}
		else
		{
			Ex.uiText(_btnPurchase, "cost").color = Ex.strColor("#0a1122ff");
			var iconImg = Ex.uiImage(_btnPurchase, "icon");
			Ex_GameObject.to(iconImg.gameObject, false);
		}
		
		Ex_GameObject.to( _btnPurchase, true );
		
	}

	/// <summary>
	/// Resets the selection and closes the description panel through HideDesc; used on disable, on
	/// refresh and after a purchase.
	/// </summary>
	private void cancelSel() {
		if( _selSaleIndex != -1 ) {
			_saleSlots[_selSaleIndex]._itemIcon.material = null;
		}
		_selGradeSaleIndex	= -1;
		_selSaleIndex		= -1;
		HideDesc();
	}

	//关闭skinPanel
	private void CloseSelCanvas(){
		// Close callback for the description panel. It does the same reset as cancelSel, but
		// removes the panel with ExDestory instead of ui_destroy.
		if( _selSaleIndex != -1 ) {
			_saleSlots[_selSaleIndex]._itemIcon.material = null;
		}
		_selGradeSaleIndex	= -1;
		_selSaleIndex		= -1;
		if(_btnPurchase != null) {
			_btnPurchase.SetActive( false );
		}
		if( Glb<Ui_Desc_ItemSkin_Shop>.hasInst ) {
			Glb<Ui_Desc_ItemSkin_Shop>.Inst.ExDestory();
		}
	}

	//购买物品按钮
	public void ui_btnPurchase() {
		// Only a selected sale slot can be bought; the grade branch just clears its own index.
		if( _selSaleIndex != -1 ) {
			// Refuses the purchase when the skin inventory has no room for one more item.
			if( Game_SaveLoad.rIsSkinpackFull( 1 ) ) {
				Ex.showTip( Ex.local("skinpackFull"), Color.yellow );
				return;
			}
			var itemPair = _salesList[_selSaleIndex];
			var priceTag	= itemPair.Value as object[];
			DInt price		= (DInt)Sec_Bit.decode( Ex.getVal(priceTag, 0, 0), 0b01110011_00111100_01010000_00010001 );
			bool isGem		= Ex.getVal(priceTag, 1, false);
			// Runs after the balance has been reduced. It grants the skin, writes the updated
			// price tag back to the saved sales so the slot shows as bought, saves, and rebuilds
			// the tab. itemPair and priceTag are captured before refresh rebuilds _salesList.
			System.Action onPurchaseSucc	= () => {
				Game_SaveLoad.addSkinItem( itemPair.Key as string );
				Game_SaveLoad.rShopSkinSales[itemPair.Key] = Ex.add( priceTag, true );
				Game_SaveLoad.save( true );
				HideDesc();
				cancelSel();
				if( Glb<Ui_Shop>.hasInst ) {
					Glb<Ui_Shop>.Inst.refreshGoldAndGem();
				}
				refresh();
				Ex.fmod_play("", Vals_Audio.Inst["onShopPurchase"]);
			};

			if( isGem ) {
				// Not enough gems: a message box whose confirm action switches the shop to tab 1.
				if( price > Game_SaveLoad.rwGem ) {
					Game_ExFunc.popMsgBox( "ui_msgBox_title_gemPurchase", "ui_msgBox_msg_lackGem", "ok", false, () => {
						if( Glb<Ui_Shop>.hasInst ) {
							Glb<Ui_Shop>.Inst.ui_showTab( 1 );
						}
					} );
				}
				else {
					// Gems are taken before onPurchaseSucc runs, so the save inside it includes
					// the new balance.
					Game_SaveLoad.rwGem = (DInt)Game_SaveLoad.rwGem - (int)price;
					onPurchaseSucc();
					var skinData = Ex.toItemData( itemPair.Key as string );
					var skinId = "unknown";
					if( skinData != null && skinData.Length != 0 )
					{
						skinId = skinData[0];
						// The analytics item ID keeps only its last 32 characters; for example, a
						// 40-character ID loses its first 8.
						if (skinId.Length > 32)
						{
							skinId = skinId.Remove(0, skinId.Length - 32);
						}
					}
					Game_ExFunc.sendGaSourceEvt( GA_source.gems, GAResourceFlowType.Sink, (int)price, GA_itemType.SkinBuy, skinId);	
				}
				return;
			}
			else {
				// isGoldEnough gives 0 when gold covers the price; otherwise the value is the gem
				// amount offered in the exchange prompt.
				DInt needGem	= (DInt)Game_ExFunc.isGoldEnough( price );
				if( needGem == 0 ) {
					Game_SaveLoad.rwGold = (DInt)Game_SaveLoad.rwGold - (int)price;
					onPurchaseSucc();
					return;
				}

				//弹框询问用gem兑换
				string	msg	= string.Format( Ex.local("ui_msgBox_msg_lackGold"), needGem );
				// Gems are checked when the player confirms, not when the prompt opens.
				Game_ExFunc.popMsgBox( "ui_msgBox_title_goldPurchase", msg, "ok", false, () => {
					if( needGem > Game_SaveLoad.rwGem ) {
						Game_ExFunc.popMsgBox( "ui_msgBox_title_goldPurchase", "ui_msgBox_msg_lackGem", "ok", false, () => {
							if( Glb<Ui_Shop>.hasInst ) {
								Glb<Ui_Shop>.Inst.ui_showTab( 1 );
							}
						} );
					}
					else {
						// The exchange spends all current gold plus needGem gems, and the
						// analytics event records only the gem part.
						Game_SaveLoad.rwGold = 0;
						Game_SaveLoad.rwGem	= (DInt)Game_SaveLoad.rwGem - (int)needGem;
						onPurchaseSucc();
						var skinData = Ex.toItemData( itemPair.Key as string );
						var skinId = "unknown";
						if( skinData != null && skinData.Length != 0 )
						{
							skinId = skinData[0];
							if (skinId.Length > 32)
							{
								skinId = skinId.Remove(0, skinId.Length - 32);
							}
						}
						Game_ExFunc.sendGaSourceEvt( GA_source.gems, GAResourceFlowType.Sink, (int)needGem, GA_itemType.SkinBuy, skinId);
					}
				});
			}
		}
		else if( _selGradeSaleIndex != -1 ) {
			_selGradeSaleIndex = -1;
		}
	}
	
	//打开套装皮肤详情界面
	public void ui_btnEnterSuitShop(string _id){
		// Gets the suit purchase panel from its loaded prefab through Glb.glbInst and shows the
		// given suit ID.
		Ui_Shop_SuitSkinPanel mUiItemShopPanel = Glb.glbInst( Vals_Skins.Inst._ui_Shop_SuitSkinBuy.loaded ).GetComponent<Ui_Shop_SuitSkinPanel>();
		mUiItemShopPanel.show(_id);
	}
}
}
