/*
 * Shows a recipe-book panel and runs its forge. init stores the book, places the "bg" child and
 * calls refresh, which fills each material slot with the first matching owned item and fills the
 * result slot from the book's generated item. The candidates found for each material are kept in
 * allItemData so the replace view (OpenReplaceView, SetSelectEquip, BtnSelected) can swap which
 * owned equip fills a slot. Forging goes ui_btnForge, then a login check, then doForge. doForge
 * confirms locked or runed materials and asks for the gold purchase. On success it removes the
 * book and materials, adds the result and saves, and coForge animates the slots before opening a
 * forge detail panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;

namespace JalmeDex {
public class Ui_Desc_ItemBook : Ui_Generic_ex {
	public static Ui_Desc_ItemBook Inst { get { return Glb<Ui_Desc_ItemBook>.Inst; } }
	public static bool hasInst { get { return Glb<Ui_Desc_ItemBook>.hasInst; } }
	[SerializeField]Text _bookName;
	[SerializeField]Text _bookDesc;
	[SerializeField]Ui_Desc_ItemBook_Slot _genSlot;
	[SerializeField]Ui_Desc_ItemBook_Slot[] _matList;
	[SerializeField]GameObject _btnForge;
	[SerializeField]Text _forgeCost;

	[SerializeField]GameObject _screenLock;
	[SerializeField]RefGameObject _uiForgeDetail;
	[SerializeField]RectTransform _replaceView;
	[SerializeField]RectTransform _replaceFrame;
	[SerializeField]GameObject _itemSlotEq;
	[SerializeField]Text _titleText;
	/// <summary>
	/// When false, init hides the replace view and its template and refresh records candidates in
	/// allItemData. When true, allItemData stays null, so OpenReplaceView always falls back to
	/// ui_btnSlot.
	/// </summary>
	[SerializeField]bool isShop;
	/// <summary>
	/// Both _posId and _rotId are indexed by the posId passed to init. An index past either array's
	/// end leaves that property of "bg" unchanged.
	/// </summary>
	[SerializeField]Vector3[] _posId;
	[SerializeField]Vector3[] _rotId;
	
	System.Action _onClose=null;
	/// <summary>
	/// Set by refresh; it gates the forge button and every drop in OnDrop.
	/// </summary>
	bool _isAllMatOk=false;
	public bool rIsAllMatOk{get{return _isAllMatOk;}}
	Game_ItemBook _bookPfb;
	bool _isLockMode=false;
	/// <summary>
	/// Inst is registered even when bookId is null, but then nothing else changes and the previous
	/// book's state stays in place.
	/// </summary>
	public void init(string bookId,System.Action onClose=null,bool isLockMode=false,int posId=0){
		Glb<Ui_Desc_ItemBook>.Inst=this;
		if(Ex.isNull(bookId))return;
		_bookId=bookId;
		// Cleared so ui_btnSlot builds a fresh result preview for the new book instead of reusing
		// the previous one.
		_dummyGenItemStr="";
		// The callback from the previous init is fired before being replaced, so its caller is
		// told this panel stopped showing its book.
		if(_onClose!=null){
			_onClose();
		}
		_onClose=onClose;
		_isLockMode=isLockMode;
		_bookPfb=Game_Item.getPfb(bookId) as Game_ItemBook;
		if(!isShop){
			_replaceView.gameObject.SetActive(false);
			_itemSlotEq.SetActive(false);
		}
		if(_posId!=null && _posId.Length>0){
			if(posId<_posId.Length){
				transform.Find("bg").GetComponent<RectTransform>().anchoredPosition=_posId[posId];
			}
		}
		if(_rotId!=null && _rotId.Length>0){
			if(posId<_rotId.Length){
				transform.Find("bg").GetComponent<RectTransform>().localEulerAngles =_rotId[posId];
			}
		}

		refresh();
	}
	/// <summary>
	/// _usedSlots holds the visible subset of _matList chosen by resetAllLayout, in rMatList order,
	/// so index i refers to material i everywhere.
	/// </summary>
	List<Ui_Desc_ItemBook_Slot> _usedSlots;
	/// <summary>
	/// Entry i is the isMatOk result for material i, each element {id, itemStr, lv}; it stays null
	/// for unmet materials and in shop mode.
	/// </summary>
	private List<string[]>[] allItemData;
	private int _curItemIndex;
	private Ui_Desc_ItemBook_SlotEq _curSlotEq;
	/// <summary>
	/// Pool of clones of _itemSlotEq, grown by SetSelectEquip and never shrunk.
	/// </summary>
	private List<Ui_Desc_ItemBook_SlotEq> _slotEqList=new List<Ui_Desc_ItemBook_SlotEq>();
	
	void OnDestroy(){
		if(Glb<Ui_Desc_ItemBook>.hasInst){
			Glb<Ui_Desc_ItemBook>.Inst=null;
		}
		if(Glb<Ui_Backpack>.hasInst){
			// The backpack page is refreshed on close unless Game_ExFunc.rwStayUi is "forge".
			if(Game_ExFunc.rwStayUi!="forge"){
				Glb<Ui_Backpack>.Inst.showPage(int.MaxValue, false, true);
			}
		}
		Glb<Ui_Desc_ItemBook>.Inst=null;
	}

	string _bookId;
	string _dummyGenItemStr="";
	System.Action _onViewClose;
	
	public void refresh(){
		Ex.textSetLocal(_bookName,_bookPfb.rGameName,LangPack.rFontL);
		Ex.textSetLocal(_bookDesc,_bookPfb.rDesc,LangPack.rFontS);
		TextBestFitExtention.MyBestFit(_bookDesc);
		var matList=_bookPfb.rMatList;
		var itemGen=_bookPfb.rGenItem;
		_isAllMatOk=true;
		// Collects the item string claimed by each earlier slot so repeated material ids draw
		// different inventory items. With one owned copy and two slots needing it, slot 0 takes
		// it, slot 1 skips it, gets null, and _isAllMatOk turns false.
		List<string> skipItemIdList=new List<string>(4);
		_usedSlots=resetAllLayout(matList.Length);
		allItemData = new List<string[]>[_usedSlots.Count];
		for(int i=0;i<matList.Length;i++){
			var slot=_usedSlots[i];
			var mat=matList[i];
			var pfb=Game_Item.getPfb(mat._itemId);
			var lv=mat._itemLv;
			var qua=mat._quality;
			Ex_GameObject.to(slot.gameObject,true);
			slot.selectIndex = i;
			slot._itemCfg=mat;
			slot._icon.sprite=pfb.rIcon;
			slot._quality.color=Ex.getVal<Color>(Vals.Inst._itemQuaColorDark,(int)qua);
			Ex.textSet(slot._lv,Ex.rich("lv", 20)+lv.ToString(),LangPack.rFontL);

			var matData=isMatOk(mat._itemId,lv,qua,skipItemIdList);
			// An unmet slot gets a black icon and an empty _itemStrInSlot, which ui_btnSlot reads
			// as "show a generated preview".
			if(matData==null||matData.Count<=0){//is not Ok
				_isAllMatOk=false;
				slot._icon.material=null;
				Ex_GameObject.to(slot._line.gameObject,false);
				Ex_GameObject.to(slot._lineBlank,true);
				slot._itemStrInSlot="";
				slot._icon.color=Color.black;
			}else{
				Ex_GameObject.to(slot._line.gameObject,true);
				Ex_GameObject.to(slot._lineBlank,false);
				// matData[0] is the first match in getAllGroupItems order (sorted with
				// sortCmpRev); element [1] is the full item string that doForge later removes.
				slot._itemStrInSlot=matData[0][1];
				skipItemIdList.Add(matData[0][1]);
				slot._icon.color=Color.white;
				Ex.textSet(slot._lv,Ex.rich("lv", 20)+lv.ToString(),LangPack.rFontL);
				Material glowMat=ResLoader.Load<Material>("uiItemGlow_3");
				slot._icon.material=glowMat;
				slot._icon.material.SetColor("_TintColor",slot._quality.color);
				
				if(!isShop){
					allItemData[i]=matData;
				}
				
			}
		}
		var slotGen=_genSlot;
		var pfbGen=Game_Item.getPfb(itemGen._itemId);
		var levGen=itemGen._itemLv;
		var qua2=itemGen._quality;
		slotGen._icon.sprite=pfbGen.rIcon;
		slotGen._quality.color=Ex.getVal<Color>(Vals.Inst._itemQuaColorDark,(int)qua2);
		Ex.textSet(slotGen._lv,Ex.rich("lv", 20)+levGen.ToString(),LangPack.rFontL);
		slotGen._itemCfg=itemGen;

		// Forging needs every material met, no lock mode and Check.isLockEquip false.
		Ex_GameObject.to(_btnForge,_isAllMatOk && !_isLockMode && !Check.isLockEquip());
		Ex.textSet(_forgeCost,_bookPfb.rCost.ToString());
		// Cost text turns red when the cost exceeds current gold, dark otherwise.
		_forgeCost.color=_bookPfb.rCost>Game_SaveLoad.rwGold?Ex.strColor("#c8253cff"):Ex.strColor("#0a1122ff");
		refreshIcon();
	}
	
	/// <summary>
	/// The picker opens only for equip materials with at least two candidates; otherwise the tap
	/// just shows the item description.
	/// </summary>
	public void OpenReplaceView(Ui_Desc_ItemBook_Slot slot)
	{
		_curItemIndex = slot.selectIndex;
		
		var itemPfb=Game_Item.getPfb(_bookPfb.rMatList[_curItemIndex]._itemId);
		if(allItemData[_curItemIndex] == null || allItemData[_curItemIndex].Count <= 1 || itemPfb.rType != eItemType.equip)
		{
			ui_btnSlot(slot);
			return;
		}
		SetSelectEquip();
		_replaceView.gameObject.SetActive(true);
		// Registered with ui_btnCloseReplace as its close handler, so closing the view this way
		// also commits the highlighted choice.
		Game_SaveLoad.addUIItem(_replaceView.gameObject,ui_btnCloseReplace);
		Ex.textSetLocal(_titleText,"ui_itemBook_replace_titleText",LangPack.rFontS);
	}

	/// <summary>
	/// Grows the pool to the candidate count, hides every pooled slot and shows one per candidate.
	/// The candidate whose string equals the material slot's current item is highlighted; when none
	/// matches, candidate 0 is.
	/// </summary>
	private void SetSelectEquip()
	{
		if(allItemData[_curItemIndex].Count > _slotEqList.Count)
		{
			int addCount = allItemData[_curItemIndex].Count - _slotEqList.Count;
			for (int i = 0; i < addCount; i++)
			{
				var obj = UnityEngine.Object.Instantiate(_itemSlotEq, _itemSlotEq.transform.parent);
				_slotEqList.Add(obj.GetComponent<Ui_Desc_ItemBook_SlotEq>());
			}
		}
		var mat = _bookPfb.rMatList[_curItemIndex];
		var itemPfb=Game_Item.getPfb(mat._itemId);
		
		for (int i = 0; i < _slotEqList.Count; i++)
		{
			_slotEqList[i].gameObject.SetActive(false);
		}

		var isContains = false;
		for (int i = 0; i < allItemData[_curItemIndex].Count; i++)
		{
			var slot = _slotEqList[i];
			Ex_GameObject.to(slot._select.gameObject, false);
			slot._icon.sprite=itemPfb.rIcon;
			slot._icon.material=null;
			var itemData = Ex.toItemData(allItemData[_curItemIndex][i][1]);
			// The save part of the item string is parsed only to read its quality for the frame
			// colour.
			var itemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
			var quality = itemSave._quality;
			slot._quality.color=Ex.getVal<Color>(Vals.Inst._itemQuaColorDark,(int)quality);
			slot._itemStrInSlot = allItemData[_curItemIndex][i][1];
			slot.gameObject.SetActive(true);
			if (Ex.isNotNull(_usedSlots[_curItemIndex]._itemStrInSlot)
			    && _usedSlots[_curItemIndex]._itemStrInSlot == slot._itemStrInSlot)
			{
				Ex_GameObject.to(slot._select.gameObject, true);
				slot._icon.material.SetColor("_TintColor", slot._quality.color);
				_curSlotEq = slot;
				isContains = true;
			}
		}
		if (!isContains)
		{
			var slot = _slotEqList[0];
			Ex_GameObject.to(slot._select.gameObject, true);
			slot._icon.material.SetColor("_TintColor", slot._quality.color);
			_curSlotEq = slot;
		}
	}

	/// <summary>
	/// Closes any description popup opened from the view, then commits the highlighted candidate
	/// through BtnSelected before hiding the view.
	/// </summary>
	public void ui_btnCloseReplace(){
		if(_onViewClose!=null){
			_onViewClose();
		}
		_onViewClose=null;
		BtnSelected();
		_replaceView.gameObject.SetActive(false);
		Game_SaveLoad.removeUIItem(_replaceView.gameObject);
	}

	/// <summary>
	/// Maps the material count onto fixed positions of _matList. 3 takes indices 1, 2, 3; 4 takes
	/// 0, 1, 3, 4; 5 takes the whole list; any other count, 1 or 2 included, takes 1 and 3. Hidden
	/// slots are first turned off, and refresh activates only the ones it fills.
	/// </summary>
	List<Ui_Desc_ItemBook_Slot> resetAllLayout(int matNum){
		foreach(Ui_Desc_ItemBook_Slot slot in _matList){
			Ex_GameObject.to(slot.gameObject,false);
		}
		List<Ui_Desc_ItemBook_Slot> slots=new List<Ui_Desc_ItemBook_Slot>(matNum);
		switch(matNum){
		case 3:
			slots.Add(_matList[1]);
			slots.Add(_matList[2]);
			slots.Add(_matList[3]);
			break;
		case 4:
			slots.Add(_matList[0]);
			slots.Add(_matList[1]);
			slots.Add(_matList[3]);
			slots.Add(_matList[4]);
			break;
		case 5:
			slots.AddRange(_matList);
			break;
		default:
			slots.Add(_matList[1]);
			slots.Add(_matList[3]);
			break;
		}
		return slots;
	}

	void Start(){
		Glb<Ui_Desc_ItemBook>.Inst=this;
	}

	/// <summary>
	/// Contains is a cheap prefilter; the exact id compare comes after parsing. Equip passes with a
	/// higher quality at any level, or equal quality with lv at least needLv. With needQua 2 and
	/// needLv 10, quality 3 lv 1 passes, quality 2 lv 9 fails and quality 2 lv 10 passes. Returns
	/// null, not an empty list, when nothing matches.
	/// </summary>
	List<string[]> isMatOk(string pfbId,int needLv,eItemQuality needQua,List<string> skipItemIdList){
		string[] allItems=Game_SaveLoad.getAllGroupItems(Game_Item.sortCmpRev);
		List<string[]> resList=new List<string[]>();
		foreach(string itemStr in allItems){
			if(!itemStr.Contains(pfbId)){continue;}
			bool isSkip=false;
			foreach(string skipId in skipItemIdList){
				if(itemStr.Contains(skipId)){
					isSkip=true;
					break;
				}
			}
			if(isSkip){continue;}
			string[] itemData=Ex.toItemData(itemStr);
			Game_Item pfb=Game_Item.getPfb(itemData[0]);
			if(itemData[0]!=pfbId){continue;}
			if(pfb.rType==eItemType.equip){
				Game_ItemEquip_Save itemSave=Game_ItemEquip_Save.loadStr(itemData[1]);
				if(itemSave._quality>=needQua && (itemSave._quality!=needQua || itemSave._lv>=needLv)){
					resList.Add(Vals.wrap(new string[]{itemSave._id.ToString(),itemStr,itemSave._lv.ToString()}));
				}
			}else if(pfb.rType==eItemType.rune){
				// A rune's level is the third '+'-separated field of its string, 1 when absent;
				// its second field becomes the entry id.
				string[] parts=itemStr.Split('+');
				int lv=Ex.getVal<int>(parts,2,1);
				if(lv>=needLv){
					resList.Add(Vals.wrap(new string[]{Ex.getVal<string>(parts,1,""),itemStr,lv.ToString()}));
				}
			}
		}
		if(resList.Count>0){
			return resList;
		}
		return null;
	}

	/// <summary>
	/// The dragged item must have the same type as the generated item, and its prefab name must
	/// appear among the material ids. Its level (and, for equip, quality) is then compared with
	/// every material entry, passing on the first whose minimums it meets. Any other generated type
	/// returns false.
	/// </summary>
	public bool canBeMat(string itemStr){
		string[] itemData=Ex.toItemData(itemStr);
		Game_Item pfb=Game_Item.getPfb(itemData[0]);
		Game_Item pfbGen=Game_Item.getPfb(_bookPfb.rGenItem._itemId);
		if(pfbGen.rType==eItemType.equip){
			if(pfb.rType!=eItemType.equip){return false;}
			bool isInMatList=false;
			foreach(BookItemCfg mat in _bookPfb.rMatList){
				if(pfb.name==mat._itemId){
					isInMatList=true;
					break;
				}
			}
			if(!isInMatList){return false;}
			Game_ItemEquip_Save itemSave=Game_ItemEquip_Save.loadStr(itemData[1]);
			foreach(BookItemCfg mat in _bookPfb.rMatList){
				if(itemSave._lv>=mat._itemLv && itemSave._quality>=mat._quality){
					return true;
				}
			}
			return false;
		}
		if(pfbGen.rType==eItemType.rune){
			if(pfb.rType!=eItemType.rune){return false;}
			bool isInMatList=false;
			foreach(BookItemCfg mat in _bookPfb.rMatList){
				if(pfb.name==mat._itemId){
					isInMatList=true;
					break;
				}
			}
			if(!isInMatList){return false;}
			int lv=Ex.getVal<int>(itemStr.Split('+'),2,1);
			foreach(BookItemCfg mat in _bookPfb.rMatList){
				if(lv>=mat._itemLv){
					return true;
				}
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Checks every slot in _matList, hidden ones included.
	/// </summary>
	public bool isInSlot(string itemStr){
		foreach(Ui_Desc_ItemBook_Slot slot in _matList){
			if(itemStr==slot._itemStrInSlot){
				return true;
			}
		}
		return false;
	}
	
	[SerializeField]AnimationCurve _moveCurve;
	[SerializeField]ParticleSystem _parEnd;

	public void ui_btnSlot(Ui_Desc_ItemBook_Slot slot){//恢复显示装备信息
		// The result slot shows a dummy item generated once per init and cached in
		// _dummyGenItemStr.
		if(_genSlot==slot){
			if(Ex.isNull(_dummyGenItemStr)){
				_dummyGenItemStr=genItem();
			}

			// The popup's ui_destroy is kept so ui_btnCloseReplace can close it.
			_onViewClose=(Game_ExFunc.popItemDesc(_dummyGenItemStr, _isLockMode?"shop":"book",null,true) as Ui_Generic_ex).ui_destroy;
			return;
		}

		if(Ex.isNotNull(slot._itemStrInSlot)){
			_onViewClose=(Game_ExFunc.popItemDesc(slot._itemStrInSlot, _isLockMode?"shop":"book",null,true) as Ui_Generic_ex).ui_destroy;
			return;
		}

		// An empty slot shows a freshly generated item with the required id, level and quality, so
		// the player sees what is needed.
		BookItemCfg mat=slot._itemCfg;
		Game_Item pfb= Game_Item.getPfb(mat._itemId);
		int lv=mat._itemLv;
		eItemQuality qua=mat._quality;
		string resStr="";
		if(pfb.rType==eItemType.equip){
			resStr=Game_ItemEquip.genNewEquip(pfb.name, lv, qua, "none");
		}else if(pfb.rType==eItemType.rune){
			resStr=Game_ItemRune.genNewRune(pfb.name, lv);
		}else{
			resStr=pfb.name;
		}
		_onViewClose=(Game_ExFunc.popItemDesc(resStr, _isLockMode?"shop":"book",null,true) as Ui_Generic_ex).ui_destroy;
	}
	/// <summary>
	/// Moves the highlight from the previous candidate to the tapped one and shows its description;
	/// the material slot changes only when BtnSelected runs.
	/// </summary>
	public void ui_btnSlot(Ui_Desc_ItemBook_SlotEq slot){//恢复显示装备信息，特殊槽位
		if (Ex.isNotNull(slot._itemStrInSlot))
		{
			_curSlotEq._icon.material = null;
			Ex_GameObject.to(_curSlotEq._select.gameObject, false);
			_curSlotEq = slot;
			Ex_GameObject.to(_curSlotEq._select.gameObject, true);
			_curSlotEq._icon.material.SetColor("_TintColor", _curSlotEq._quality.color);
			_onViewClose = (Game_ExFunc.popItemDesc(slot._itemStrInSlot, _isLockMode ? "shop" : "book", null, true) as Ui_Generic_ex).ui_destroy;
		}
	}

	/// <summary>
	/// Copies the highlighted candidate's string into the material slot, which doForge later
	/// consumes, and shakes that slot's icon.
	/// </summary>
	public void BtnSelected()
	{
		if (_curSlotEq == null || _usedSlots[_curItemIndex] == null)
			return;
		_usedSlots[_curItemIndex]._itemStrInSlot = _curSlotEq._itemStrInSlot;
		_usedSlots[_curItemIndex]._icon.transform.GetComponent<Animator>().Play("ani_book_shake",0,0);
		Ex_GameObject.to(_replaceView.gameObject, false);
	}

	/// <summary>
	/// The dummy preview is built with "none" and GenEquipType.None and without the power config.
	/// The real forge result uses the book's _powerCfg and GenEquipType.HandBook, so the preview and
	/// the granted item can differ.
	/// </summary>
	string genItem(bool isDummy=true){
		var mat=_bookPfb.rGenItem;
		var pfb=Game_Item.getPfb(mat._itemId);
		var lv=mat._itemLv;
		var qua=mat._quality;
		string resStr="";
		if(pfb.rType==eItemType.equip){
			resStr=Game_ItemEquip.genNewEquip(pfb.name, lv, qua, isDummy?"none":"",isDummy?null:mat._powerCfg,null,false,0f,false,true,isDummy?GenEquipType.None:GenEquipType.HandBook);
		}else if(pfb.rType==eItemType.rune){
			resStr=Game_ItemRune.genNewRune(pfb.name, lv);
		}else{
			// Items that are neither equip nor rune are represented by their bare id.
			resStr=mat._itemId;
		}
		return resStr;
	}
	public void ui_btnForge(){
		// Forging is refused while the warehouse panel exists.
		if(Glb<Ui_WareHouse>.hasInst){
			Ex.showTip(Ex.local("tip_warehouse_notAvailable"),Color.red);
			return;
		}

		if(Ex.isLocked("btn",1)){return;}

		// doForge runs only through the login check's callback.
		Ex_DataNetOp.checkIsLogin(doForge);
	}
	void doForge(){
		// onOk does all inventory changes and runs only as the success callback of goldPurchase.
		// The real result is generated first; then the book and each visible slot's item are
		// removed and the result is added, and only then is the save written.
		System.Action onOk=()=>{
			Ex.fmod_play("",Vals_Audio.Inst["onBookForge"],default(Vector3),null);
			Ex_GameObject.to(_screenLock,true);
			Ex_GameObject.to(_btnForge,false);

			foreach(Ui_Desc_ItemBook_Slot slotMat in _usedSlots){//先show出Material图标
				slotMat.showIconOnly();
			}

			string itemStrShow=genItem(false);
			Game_SaveLoad.addItem(_bookPfb.name,-1);
			// Filters _matList by activeSelf, which after refresh is the same set as _usedSlots.
			foreach(Ui_Desc_ItemBook_Slot slotMat in _matList){
				if(slotMat.gameObject.activeSelf){
					Game_SaveLoad.addItem(slotMat._itemStrInSlot,-1);
				}
			}
			Game_SaveLoad.addItem(itemStrShow,1);
			Game_Item pfbCheck=Game_Item.getPfb(Ex.toItemData(itemStrShow)[0]);
			if(pfbCheck.rType==eItemType.equip){
				Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.BookEquipGetCnt,1);
			}
			if(pfbCheck.rType==eItemType.rune){
				Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.BookRuneGetCnt,1);
			}

			Game_SaveLoad.save(true,null,null);

			Glb<Ui_Backpack>.Inst.showPage(int.MaxValue, false, true);
			Glb<Ui_Backpack>.Inst.refresh(true);
			StartCoroutine(coForge(itemStrShow));
			Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.recipeBook,0,-1,1);
		};
		System.Action onPurchase=()=>{
			Game_ExFunc.goldPurchase(_bookPfb.rCost,onOk,GA_itemType.upgrade,"bookForge",false);
		};
		
		bool isNeedCheckItemLock=false;
		// Stops at the first visible material that is locked, whether by the equip save flag, the
		// rune save flag or Game_SaveLoad.IsItemLocked for other types.
		for(int index=0;index<_matList.Length;++index){
			var slotMat=_matList[index];
			if(slotMat.gameObject.activeSelf){
				string[] itemData= Ex.toItemData(slotMat._itemStrInSlot);
				Game_Item matPfb=Game_Item.getPfb(itemData[0]);
				if(matPfb != null){
					if(matPfb.rType==eItemType.equip){
						Game_ItemEquip_Save itemSave=Game_ItemEquip_Save.loadStr(itemData[1]);
						if(!itemSave._isLocked){ continue; }
						isNeedCheckItemLock=true;
						break;
					}else if(matPfb.rType==eItemType.rune){
						Game_ItemRune_Save itemSave=new Game_ItemRune_Save(itemData[1]);
						if(!itemSave._isLocked){ continue; }
						isNeedCheckItemLock=true;
						break;
					}else{
						if(!Game_SaveLoad.IsItemLocked(itemData[0])){ continue; }
						isNeedCheckItemLock=true;
						break;
					}
				}
			}
		}
		if(isNeedCheckItemLock){
			// A locked material needs one confirmation, then the rune-loss confirmation when it
			// applies, before the purchase is attempted.
			Game_ExFunc.popMsgBox("hint","ui_desc_itemBook_CheckItemLock","ok",false,()=>{
				if(isMatHasRunes()){
					Game_ExFunc.popMsgBox("hint","ui_msgBox_msg_matRuneLostConfirm","ok",false,onPurchase);
				}else{
					onPurchase();
				}
			});
			return;
		}

		if(isMatHasRunes()){
			Game_ExFunc.popMsgBox("hint","ui_msgBox_msg_matRuneLostConfirm","ok",false,onPurchase);
		}else{
			onPurchase();
		}
	}
	/// <summary>
	/// Only equip materials are checked for socketed runes.
	/// </summary>
	bool isMatHasRunes(){
		foreach(Ui_Desc_ItemBook_Slot slotMat in _matList){
			if(slotMat.gameObject.activeSelf){
				string[] itemData= Ex.toItemData(slotMat._itemStrInSlot);
				Game_Item matPfb=Game_Item.getPfb(itemData[0]);
				if(matPfb.rType==eItemType.equip){
					var itemSave=Game_ItemEquip_Save.loadStr(itemData[1]);
					if(itemSave.hasRune()){
						return true;
					}
				}
			}
		}
		return false;
	}
    /// <summary>
    /// Each slot tweens val from 1 to 0, the start offset delayed by 0.1·i. Scale is 0.75 +
    /// 0.25·val, so 1 at the start and 0.75 at the end. Position is the result slot plus startVec
    /// rotated by 720·val degrees and scaled by val, so it starts where the slot was and spirals
    /// two turns into the result slot.
    /// </summary>
    IEnumerator coForge(string resItemStr){
		int itemNum=_usedSlots.Count;
		int itemCount=0;
		for(int i=0;i<itemNum;i++){
			Ui_Desc_ItemBook_Slot slot=_usedSlots[i];
			float angle=360*2f;
			Vector3 startVec=slot.rRectTrans.anchoredPosition3D-_genSlot.rRectTrans.anchoredPosition3D;
			CommonCode.Ex.fromTo(1f,0,(val)=>{
				if(slot==null){return;}
				float scaleVal=0.75f+0.25f*val;
				slot.rRectTrans.localScale=new Vector3(scaleVal,scaleVal,scaleVal);

				slot.rRectTrans.anchoredPosition3D=_genSlot.rRectTrans.anchoredPosition3D+CommonCode.Ex.rotateZ(startVec,angle*val)*val;
			},1,_moveCurve,()=>{
				itemCount+=1;
				Ex_GameObject.to(slot._icon.gameObject,false);
			},0.1f*i);
		}
		// itemCount is raised by each tween's completion callback; the coroutine polls every frame
		// until all slots finish.
		while(itemCount<itemNum){
			yield return null;
		}

		Ex_GameObject.to(_parEnd.gameObject,true);

		yield return Ex.waitAbs(0.3f);

		Glb<Ui_Desc_ItemBook>.Inst=null;
		// The base destroy is called directly, so closeAllDesc is not run here and _onClose is
		// fired afterwards without being cleared.
		base.ui_destroy();
		if(_onClose!=null){_onClose();}

		string[] itemData=Ex.toItemData(resItemStr);
		Game_Item pfbGen=Game_Item.getPfb(itemData[0]);
		
		Ui_ForgeDetail uiForgeDetail=Instantiate(_uiForgeDetail.loaded).GetComponent<Ui_ForgeDetail>();
		uiForgeDetail.init(resItemStr, pfbGen, 
			pfbGen.rType==eItemType.equip ? Game_ItemEquip_Save.loadStr(itemData[1]) : null, null, null);
	}

	/// <summary>
	/// _onClose is cleared after firing so a later close cannot run it again; all description
	/// popups are then closed.
	/// </summary>
	public override void ui_destroy(){
		if(_onClose!=null){
			_onClose();
		}
		_onClose=null;
		Glb<Ui_Desc_ItemBook>.Inst=null;
		base.ui_destroy();
		Game_ExFunc.closeAllDesc();//关闭所有说明UI
	}

	/// <summary>
	/// Drops are ignored until every material is met, on the result slot, and while the warehouse
	/// is open; otherwise they are forwarded to UiEvt.
	/// </summary>
	public void OnDrop(PointerEventData eventData, Ui_Desc_ItemBook_Slot slot){
		if(!rIsAllMatOk){return;}
		if(_genSlot==slot){return;}
		if(Glb<Ui_WareHouse>.hasInst){return;}
		UiEvt.onDrop(eventData.pointerDrag,slot.gameObject);
	}

	/// <summary>
	/// Only the "showPlaceHint" message is handled; the return value is always null.
	/// </summary>
	public override object onMsg(params object[] rawData){
		if(Ex.getVal<string>(rawData,0)=="showPlaceHint"){
			string dragItemStr=Ex.getVal<string>(rawData,1);
			showPlaceHint(dragItemStr);
		}
		
		return null;
	}
	
	/// <summary>
	/// Hints are cleared first, so a null or empty drag string just hides them. They light on every
	/// material slot at once when the dragged item is an equip prefab that canBeMat accepts and
	/// that no slot already holds.
	/// </summary>
	void showPlaceHint(string dragItemStr){
		foreach(Ui_Desc_ItemBook_Slot slot in _matList){
			Ex_GameObject.to(slot._placeHint.gameObject,false);
		}

		if(Ex.isNull(dragItemStr)){return;}

		Game_ItemEquip pfb=Game_Item.getPfb(Ex.toItemData(dragItemStr)[0]) as Game_ItemEquip;
		if(pfb==null){return;}

		if(!canBeMat(dragItemStr)){return;}

		if(isInSlot(dragItemStr)){return;}//已经存在则不高亮

		foreach(Ui_Desc_ItemBook_Slot slot in _matList){
			Ex_GameObject.to(slot._placeHint.gameObject,true);
		}
	}
	
	/// <summary>
	/// Toggles the lock on the book itself, only when its id appears exactly among owned item
	/// strings; the change is saved and the backpack refreshed.
	/// </summary>
	public void ui_btnLockItem(){
		if(_isLockMode){return;}
		if(Ex.isLocked("lockitem")){return;}
		if(_ImgLock==null){return;}
		
		string itemID=_bookId;
		if(Ex.findIndex<string>(Game_SaveLoad.getAllGroupItems(null),val=>{return val==itemID;})<0){return;}

		if(Game_SaveLoad.IsItemLocked(_bookId)){
			Game_SaveLoad.unlockItem(_bookId);
		}else{
			Game_SaveLoad.addLockItem(_bookId);
		}
		Game_SaveLoad.save(false,null,null);
		refreshLock();
		if(Glb<Ui_Backpack>.hasInst){
			Glb<Ui_Backpack>.Inst.refresh();
		}
	}

	void refreshLock(){
		if(_ImgLock !=null)
		{
			if(_isLockMode){
				Ex_GameObject.to(_ImgLock.gameObject,false);
				return;
			}
			
			Ex_GameObject.to(_ImgLock.gameObject, true);

			var itemID=_bookId;

			// _lockIcons index 1 is shown for a locked book and index 0 for an unlocked one.
			_ImgLock.sprite = _lockIcons[Game_SaveLoad.IsItemLocked(itemID) ? 1 : 0];
			_ImgLock.SetNativeSize();
		}
	}

	#region NewIconFunc

	#region 常规

	[Header("——装备锁，新图标UI——")]
	[SerializeField]
	Image _bgQuality;
	[SerializeField]
	Image _ImgLock;

	#region 图标编辑

	[SerializeField]
	Sprite[] _lockIcons;

	#endregion

	[SerializeField]
	Image _bookIcon;
	[SerializeField] 
	Image _itemIcon;

	/// <summary>
	/// Does nothing when _bookIcon is unassigned; the background takes the generated item's quality
	/// colour, and the lock icon is refreshed last.
	/// </summary>
	void refreshIcon()
	{
		if (_bookIcon == null)
			return;
		
		var findEquip= Game_Item.getPfb(_bookId) as Game_ItemBook;
		_bookIcon.sprite = findEquip.rIcon;
		_bookIcon.SetNativeSize();
		var itemPfb= Game_Item.getPfb(findEquip.rGenItem._itemId);
		_itemIcon.sprite = itemPfb.rIcon;
		_itemIcon.SetNativeSize();
		_bgQuality.color=Ex.getVal<Color>(Vals.Inst._itemQuaColorDark,(int)findEquip.rGenItem._quality);
		refreshLock();
	}

	#endregion

	#endregion
}
}
