/*
 * Shows an arena role card for the local player or for another player: a header plus five tabs for
 * equipment, perks, properties, a ghost panel and a season property panel. exInit fills
 * _vsRoleInfo and _vsRoleSubData, from local save data or from another role's stored JSON. It then
 * builds a hidden simulation Game_Role from that data, fills the header and opens tab 0. ui_tab
 * switches tab buttons and panels and redraws the chosen panel from the shared role data; the
 * properties tab and equip slot clicks read from the simulation role, which is destroyed with the
 * panel.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
  /// <summary>
  /// Receives its data through exInit's params and keeps it for every tab until exInit runs again.
  /// </summary>
  public class Ui_Arena_PanelRole : Ui_Generic
  {
    [Header("———head———")]
    [SerializeField]
    Image _playerIc;
    [SerializeField] Image _icCover;
    [SerializeField] Image _nameFrame;
    /// <summary>
    /// Index 1 colours the name frame for the local player and index 0 for anyone else, so two
    /// entries are needed whenever _nameFrame is assigned.
    /// </summary>
    [SerializeField] Color[] _frameColors;
    [SerializeField] Text _playerName;
    [SerializeField] Text _lv;
    [SerializeField] Image _expBar;
    [SerializeField] Text _textUserID;
    [SerializeField] Ui_Role_Cups _roleCups;
    /// <summary>
    /// Tab buttons come in pairs: elements 2*i and 2*i+1 belong to tab i. For the selected tab
    /// ui_tab turns the even one on and the odd one off, and does the reverse for every other tab.
    /// </summary>
    [SerializeField] GameObject[] _tabList;
    
    [Header("---ghost---")]
    [SerializeField] Ui_Arena_GhostPanel _ghostPanel;
    [Header("---seasonProperty---")]
    [SerializeField] Ui_Arena_SeasonPropertyPanel _seasonPropertyPanel;
    [Header("---equip---")]
    [SerializeField] Ui_Arena_EquipPanel _equipPanel;
    
    [Header("---perk---")]
    [SerializeField] GameObject _panelPerk;
    [SerializeField] UnityEngine.UI.ScrollRect _perkRect;
    [SerializeField]  RectTransform _perkRoot;
    [SerializeField]  Ui_Arena_ComCell _perkSlotProto;
    [SerializeField]  RectTransform[] _perkTitleFrames;
    [Header("---props---")]
    [SerializeField] GameObject _panelProps;
    [SerializeField] UnityEngine.UI.ScrollRect _propRect;
    [SerializeField] RectTransform _propFrame;
    [SerializeField] RectTransform _propSlotProto;
    [SerializeField] RectTransform[] _propTitleFrames;
    /// <summary>
    /// Five property groups drawn in this order under _propTitleFrames[0] to [4] by
    /// refreshPanelProps; each entry becomes one row only if Vals_PropDesc has a name for it.
    /// </summary>
    [SerializeField] eRolePropType[] _atkPropTypes;
    [SerializeField] eRolePropType[] _dmgPropTypes;
    [SerializeField] eRolePropType[] _lastPropTypes;
    [SerializeField] eRolePropType[] _defPropTypes;
    [SerializeField] eRolePropType[] _miscPropTypes;
    /// <summary>
    /// Role whose card is shown; exInit sets _isSelf, which picks the name frame colour.
    /// </summary>
    ArenaRoleInfo _vsRoleInfo;
    /// <summary>
    /// Equips, perks, exp, season data and head id of the shown role, read by the header and by
    /// every tab.
    /// </summary>
    ArenaRoleInfo_SubDataV2 _vsRoleSubData;
    /// <summary>
    /// Clone of the player prefab in sim mode carrying the shown role's equips and perks; property
    /// values are computed from it and it is passed to item descriptions.
    /// </summary>
    Game_Role _simRole;
    /// <summary>
    /// When nodeData has no ArenaRoleInfo at index 0, or it is null, the local player is shown and
    /// both data objects are built from Game_SaveLoad.
    /// </summary>
    public override void exInit(params object[] nodeData)
    {
      _vsRoleInfo = nodeData.getVal(0, (ArenaRoleInfo) null);
      if (_vsRoleInfo == null)
      {
        _vsRoleInfo = new ArenaRoleInfo();
        _vsRoleInfo._roleName = Game_SaveLoad.rwRoleName;
        _vsRoleInfo._arenaLv = Game_SaveLoad.rArenaLv;
        _vsRoleInfo._arenaScore = Game_SaveLoad.rwArenaScore;
        _vsRoleInfo._arenaTag = Game_SaveLoad.rwArenaTag;
        _vsRoleInfo._roleLv = Game_SaveLoad.rwRoleLv;
        _vsRoleInfo._isSelf = true;
        _vsRoleSubData = new ArenaRoleInfo_SubDataV2();
        _vsRoleSubData._equips = Game_SaveLoad.rEquips;
        _vsRoleSubData._perks = Game_SaveLoad.getPerks(false);
        _vsRoleSubData._reachLv = Game_SaveLoad.rwEndlessRecordLevel;
        _vsRoleSubData._dungeonProc = Vals.Inst.getDungeonProc();
        _vsRoleSubData._exp = Game_SaveLoad.rwExp;
        _vsRoleSubData._seasonData = Game_SaveLoad.rRoleSeasonData;
        // Season ranks are stored as "id:rank," pairs, one per Vals_SeasonAward entry; seasons 3
        // and 4 with overall ranks 12 and 0 give "3:12,4:0,", trailing comma included.
        string stringVal = string.Empty;
        string str_1 = string.Empty;
        for (int index = 0; index < Vals_SeasonAward.Inst.GetDataLeng(); ++index)
        {
          Vals_SeasonAward.seasonAwardData indexData = Vals_SeasonAward.Inst.GetIndexData(index);
          int seasonAllRank = Game_SaveLoad.GetSeasonAllRank(indexData._seasonID);
          stringVal += string.Format("{0}:{1},", indexData._seasonID, seasonAllRank);
          // The same variable is reused for the new-play rank, which goes into the second string
          // in the same format.
          seasonAllRank = Game_SaveLoad.GetSeasonNewPlayRank(indexData._seasonID);
          str_1 += string.Format("{0}:{1},", indexData._seasonID, seasonAllRank);
        }
        _vsRoleSubData._historicalSeasonData._allRankStr = stringVal;
        _vsRoleSubData._historicalSeasonData._seasonRankStr = str_1;
        _vsRoleSubData._historicalSeasonData._newcomerRank = Game_SaveLoad.GetNewcomerRankFinalRank();
        _vsRoleSubData._historicalSeasonData._scompetCups.AddRange(SCompet.SCData.Data.GetAllCups());
        UpdateHead(Game_SaveLoad.rwHeadIconId);
      }
      else
      {
        // For another player, the sub data is parsed from the role's JSON after
        // Check.CheckArenaData. If it yields null, the role is shown with six empty equip slots
        // and no perks, and the head falls back to the base portrait.
        _vsRoleSubData = JsonRW.loadStr<ArenaRoleInfo_SubDataV2>(Check.CheckArenaData(_vsRoleInfo._roleData), false)
          ?? new ArenaRoleInfo_SubDataV2 { _equips = new object[6] };
        _vsRoleInfo._isSelf = false;
        string _head = _vsRoleSubData != null ? _vsRoleSubData._headid : "";
        UpdateHead(_head);
      }
      // The sim role must exist before the tabs open, since the properties tab and equip slot
      // clicks read from it.
      initSimRole();
      // Prototypes stay hidden; visible cells are clones made by getPerkSlot and getPropSlot.
      _perkSlotProto.gameObject.to(false);
      _propSlotProto.gameObject.to(false);
      refreshTop();
      // ui_tab returns early when the index equals _curTab, so resetting it makes ui_tab(0) redraw
      // even when tab 0 was current from an earlier exInit.
      _curTab = -1;
      ui_tab(0);
    }
    
    /// <summary>
    /// An id that Vals_HeadPortrait does not know, empty included, falls back to its base portrait;
    /// nothing happens when no icon image is assigned.
    /// </summary>
    public void UpdateHead(string _head)
    {
      if(_playerIc!=null)
      {
        var mHeadPortraitData = Vals_HeadPortrait.Inst;
        var headData=Vals_HeadPortrait.Inst.GetData(_head);
        if(headData==null)
          headData=Vals_HeadPortrait.Inst.mBaseProtrait;
        _playerIc.sprite = headData._spriteIcon;
      }
    }

    /// <summary>
    /// The sim role is instantiated without a parent, so it is destroyed here explicitly; open
    /// description popups are closed too.
    /// </summary>
    private void OnDestroy()
    {
      Game_ExFunc.closeAllDesc();
      if (_simRole != null)
        _simRole.gameObject.safeDestory();
    }

    /// <summary>
    /// Each call replaces the earlier clone. It is placed at y = 10000, sim mode is set before
    /// skills are built, and equips go in before perks, which also receive the role info and season
    /// data.
    /// </summary>
    private void initSimRole()
    {
      if (_simRole != null)
        _simRole.gameObject.safeDestory();
      GameObject gameObject = Object.Instantiate<GameObject>(Vals.Inst._pfbPlayer.loaded, 
        new Vector3(0.0f, 10000.0f, 0.0f), Quaternion.identity);
      this._simRole = gameObject.GetComponent<Game_Role>();
      this._simRole.rwSimMode = true;
      this._simRole.initSkills(false);
      this._simRole.initPlayerSkillsSlot();
      this._simRole.setEquips(this._vsRoleSubData._equips, true);
      this._simRole.setPerks(this._vsRoleSubData._perks, true, this._vsRoleInfo, this._vsRoleSubData._seasonData, false);
    }

    private void refreshTop()
    {
      // At or above the max level the text reads "Lv Max" and the bar is full, with no exp
      // division.
      if (_vsRoleInfo._roleLv >= Vals.Inst.getPlayerMaxLv())
      {
        _lv.textSet("Lv Max");
        _expBar.fillAmount = 1f;
      }
      else
      {
        string str = string.Format("Lv {0}", _vsRoleInfo._roleLv);
        // The level text is only rewritten when it differs.
        if (_lv.text != str)
          _lv.textSet(str);
        // The upgrade exp is looked up at level minus one: at level 5 it uses entry 4, and 30 exp
        // out of 120 fills the bar to 0.25.
        int playerUpgradeExp = Vals.Inst.getPlayerUpgradeExp(_vsRoleInfo._roleLv - 1);
        int exp = _vsRoleSubData._exp;
        _expBar.fillAmount = exp / (float) playerUpgradeExp;
      }
      if (_nameFrame != null)
        _nameFrame.color = _frameColors[_vsRoleInfo._isSelf ? 1 : 0];
      // The frame sprite array is indexed directly by arena level.
      _icCover.sprite = Vals.Inst._arenaIcFrame[_vsRoleInfo._arenaLv];
      _playerName.textSet(Lang_Sensitive.getSafeStr(_vsRoleInfo._roleName.isNotNull() 
        ? _vsRoleInfo._roleName : "nameless".local()));
      // The ID line is shown only for a positive user id; otherwise the text is cleared.
      if (_vsRoleInfo._userId > 0L)
      {
        string serverName = _vsRoleInfo._serverName.isNull() 
          ? Ex_DataNetOp.getServerName() : _vsRoleInfo._serverName;
        // Subtracting 32 turns an ASCII lowercase first letter into uppercase, and a result of 'y'
        // or 'Y' becomes 'S'. Server "abc2" with user id 77 gives "ID:A277". The server name must
        // be non-empty.
        char ch = (char) (serverName[0] - 32);
        if (ch == 'y' || ch == 'Y')
          ch = 'S';
        string text = string.Format("ID:{0}{1}{2}", (object) ch.ToString(), 
          (object) serverName[serverName.Length - 1], (object) _vsRoleInfo._userId);
        _textUserID.textSet(text, LangPack.rFontS);
        _textUserID.MyBestFit();
      }
      else
        _textUserID.textSet("", LangPack.rFontS);
      _roleCups.setRoleCups(_vsRoleInfo, _vsRoleSubData);
    }

    /// <summary>
    /// Clears the selection and hides every panel. Tab buttons get the pattern ui_tab uses for
    /// unselected tabs, and _curTab = -1 makes the next ui_tab call run for any index.
    /// </summary>
    public void HideAll()
    {
      this._curTab = -1;
      for (int index = 0; index < this._tabList.Length; ++index)
      {
        if (index % 2 == 1)
          this._tabList[index].to(true);
        else
          this._tabList[index].to(false);
      }
      this._equipPanel.gameObject.SetActive(false);
      this._panelPerk.to(false);
      this._panelProps.to(false);
      if (this._ghostPanel != null)
        this._ghostPanel.Hide();
      if (this._seasonPropertyPanel != null)
        this._seasonPropertyPanel.Hide();
    }

    /// <summary>
    /// -1 means no tab is selected.
    /// </summary>
    private int _curTab = -1;

    /// <summary>
    /// Repeating the current index does nothing. For tab 1 with six button elements: 0 off, 1 on, 2
    /// on, 3 off, 4 off, 5 on.
    /// </summary>
    public virtual void ui_tab(int index)
    {
      if (this._curTab == index)
        return;
      this._curTab = index;
      for (int index1 = 0; index1 < this._tabList.Length; ++index1)
      {
        if (index1 == this._curTab * 2)
          this._tabList[index1].to(true);
        else if (index1 == this._curTab * 2 + 1)
          this._tabList[index1].to(false);
        else if (index1 % 2 == 1)
          this._tabList[index1].to(true);
        else
          this._tabList[index1].to(false);
      }
      // Tabs 0 to 2 show this class's own panels and refresh them. Tabs 3 and 4 pass the sub data
      // to the ghost or season property panel, which may be unassigned. Other indexes only change
      // buttons.
      switch (this._curTab)
      {
        case 0:
          if (_ghostPanel != null)
            this._ghostPanel.Hide();
          if (_seasonPropertyPanel != null)
            this._seasonPropertyPanel.Hide();
          this._equipPanel.gameObject.SetActive(true);
          this._panelPerk.to(false);
          this._panelProps.to(false);
          this.refreshPanelEquip();
          break;
        case 1:
          if (_ghostPanel != null)
            this._ghostPanel.Hide();
          if (_seasonPropertyPanel != null)
            this._seasonPropertyPanel.Hide();
          this._equipPanel.gameObject.SetActive(false);
          this._panelPerk.to(true);
          this._panelProps.to(false);
          this.refreshPanelPerk();
          break;
        case 2:
          if (_ghostPanel != null)
            this._ghostPanel.Hide();
          if (_seasonPropertyPanel != null)
            this._seasonPropertyPanel.Hide();
          this._equipPanel.gameObject.SetActive(false);
          this._panelPerk.to(false);
          this._panelProps.to(true);
          this.refreshPanelProps();
          break;
        case 3:
          if (_ghostPanel != null)
            this._ghostPanel.Show(this._vsRoleSubData);
          if (_seasonPropertyPanel != null)
            this._seasonPropertyPanel.Hide();
          this._equipPanel.gameObject.SetActive(false);
          this._panelPerk.to(false);
          this._panelProps.to(false);
          break;
        case 4:
          if (_ghostPanel != null)
            this._ghostPanel.Hide();
          if (_seasonPropertyPanel != null)
            this._seasonPropertyPanel.Show(this._vsRoleSubData);
          this._equipPanel.gameObject.SetActive(false);
          this._panelPerk.to(false);
          this._panelProps.to(false);
          break;
      }
    }

    /// <summary>
    /// One slot per equips entry, so _equipSlots needs at least as many entries. A null entry or
    /// unknown prefab gives the empty look; a filled slot keeps its equip string in _userData for
    /// OnPointerClick.
    /// </summary>
    private void refreshPanelEquip()
    {
      object[] equips = this._vsRoleSubData._equips;
      for (int index = 0; index < equips.Length; ++index)
      {
        Ui_Arena_PanelRole_EquipSlot equipSlot = this._equipPanel._equipSlots[index];
        string equip = equips[index] as string;
        // Resets a slot to empty: hides icon, level, runes, hints and legend effects, shows the
        // plain frame and slot label, and clears _userData.
        System.Action action = (System.Action) (() =>
        {
          equipSlot._icon.to(false);
          equipSlot._iconShadow.to(false);
          equipSlot._quality.sprite = Vals.Inst._equipFrame[0];
          equipSlot._quality.color = "#343348ff".strColor();
          equipSlot._quality.gameObject.SetActive(true);
          equipSlot._hintMax.gameObject.to(false);
          equipSlot._userData = (object) null;
          equipSlot._lv.textSet("");
          Image[] runes = equipSlot._runes;
          for (int index = 0; index < runes.Length; ++index)
            runes[index].gameObject.to(false);
          equipSlot._spHint.to(false);
          equipSlot._addPower.to(false);
          equipSlot._slotImg.to(true);
          equipSlot._slotName.to(true);
          if ((Object) equipSlot._fxLegendQualiayEx != (Object) null)
            equipSlot._fxLegendQualiayEx.SetActive(false);
          if (!((Object) equipSlot._fxLegendQualiay != (Object) null))
            return;
          equipSlot._fxLegendQualiay.gameObject.SetActive(false);
        });
        if (equip == null)
        {
          action();
        }
        else
        {
          equipSlot._slotImg.to(false);
          equipSlot._slotName.to(false);
          equipSlot._icon.to(true);
          equipSlot._iconShadow.to(true);
          // toItemData yields the prefab name at index 0 and the save string at index 1.
          string[] strArray1 = equip.toItemData();
          Game_ItemEquip pfb = Game_Item.getPfb(strArray1[0]) as Game_ItemEquip;
          if (pfb == null)
          {
            action();
          }
          else
          {
            Game_ItemEquip_Save itemEquipSave = Game_ItemEquip_Save.loadStr(strArray1[1]);
            int itemLvMax = Vals.getItemLvMax(itemEquipSave._quality);
            equipSlot._icon.sprite = pfb.rIcon;
            equipSlot._icon.SetNativeSize();
            equipSlot._icon.color = Color.white;
            equipSlot._iconShadow.sprite = pfb.rIcon;
            equipSlot._iconShadow.SetNativeSize();
            equipSlot._quality.sprite = Vals.Inst._equipFrame[(int) itemEquipSave._quality];
            equipSlot._quality.color = Color.white;
            // Below the quality's max level a level label shows, never lower than "Lv1". At or
            // above it _hintMax shows, coloured by quality.
            if (itemEquipSave._lv < itemLvMax)
            {
              equipSlot._lv.gameObject.to(true);
              equipSlot._hintMax.gameObject.to(false);
              equipSlot._lv.textSet("Lv" + itemEquipSave._lv.max(1).ToString());
            }
            else
            {
              equipSlot._lv.gameObject.to(false);
              equipSlot._hintMax.gameObject.to(true);
              equipSlot._hintMax.color = Vals.Inst._itemQuaColorDark.getVal<Color>((int) itemEquipSave._quality, new Color());
            }
            string suitName = itemEquipSave._suitName;
            if (suitName.isNotNull())
            {
              equipSlot._spHint.to(true);
              Sprite suitIcon = Vals.Inst._suitCfgs.getSuitIcon(suitName);
              if (suitIcon != null)
              {
                equipSlot._spHint.GetComponent<Image>().sprite = suitIcon;
                equipSlot._spHint.GetComponent<Image>().SetNativeSize();
              }
            }
            else
              equipSlot._spHint.to(false);
            float rEquipPower = itemEquipSave._rEquipPower;
            // Bonuses of about 0.005 or less hide the label; 0.12 shows "+12%", since the percent
            // format multiplies by 100 and rounds.
            if ((double) rEquipPower > 0.0049999998323619366)
            {
              equipSlot._addPower.to(true);
              equipSlot._addPower.textSet(string.Format("+{0:0%}", rEquipPower));
            }
            else
              equipSlot._addPower.to(false);
            // Legend equips replace the quality frame with an effect. An existing effect is kept
            // when its name matches the configured resource, otherwise destroyed and
            // re-instantiated under _fxLegendRoot. Missing config logs an error and skips the
            // effect.
            if (itemEquipSave.rRandPropLegend.isNotNull())
            {
              RefGameObject argData = Vals_LegendProp.Inst._arenaEquipQualiay[
                (int) itemEquipSave._quality];
              if (argData == null || argData.rwAssetPath.isNull())
                Debug.LogError("未找到对应品质的精华属性特效");
              else
              {
                if (equipSlot._fxLegendQualiay != null &&
                    argData.rResName != equipSlot._fxLegendQualiay.name)
                {
                  equipSlot._fxLegendQualiay.safeDestory();
                  equipSlot._fxLegendQualiay = null;
                }
                if (equipSlot._fxLegendQualiay == null)
                  equipSlot._fxLegendQualiay = Object.Instantiate<GameObject>(argData.loaded,
                    equipSlot._fxLegendRoot.transform);
                equipSlot._fxLegendQualiay.SetActive(true);
              }
              equipSlot._quality.gameObject.SetActive(false);
              // The second effect is added only when rIsPropMax holds; otherwise any earlier one
              // is hidden.
              if (Vals_LegendProp.Inst.rIsPropMax(itemEquipSave))
              {
                argData = Vals_LegendProp.Inst._arenaEquipQualiayEx[(int) itemEquipSave._quality];
                if (argData == null || argData.rwAssetPath.isNull())
                  Debug.LogError("未找到对应品质的精华属性特效");
                else
                {
                  if (equipSlot._fxLegendQualiayEx != null &&
                      argData.rResName != equipSlot._fxLegendQualiayEx.name)
                  {
                    equipSlot._fxLegendQualiayEx.safeDestory();
                    equipSlot._fxLegendQualiayEx = null;
                  }
                  if (equipSlot._fxLegendQualiayEx == null)
                    equipSlot._fxLegendQualiayEx = Object.Instantiate<GameObject>(argData.loaded,
                      equipSlot._fxLegendRoot.transform);
                  equipSlot._fxLegendQualiayEx.SetActive(true);
                }
              }
              else if (equipSlot._fxLegendQualiayEx != null)
                equipSlot._fxLegendQualiayEx.SetActive(false);
            }
            else
            {
              // Plain equips show the quality frame and hide both legend effects left over from an
              // earlier refresh.
              equipSlot._quality.gameObject.SetActive(true);
              if (equipSlot._fxLegendQualiay != null)
                equipSlot._fxLegendQualiay.SetActive(false);
              if (equipSlot._fxLegendQualiayEx != null)
                equipSlot._fxLegendQualiayEx.SetActive(false);
            }
            Image[] runes = equipSlot._runes;
            for (int index1 = 0; index1 < runes.Length; ++index1)
            {
              // A rune entry's text before the first '+' is the rune prefab name, so non-empty
              // entries must contain '+'. Empty entries or unknown prefabs hide that rune icon.
              string valT = itemEquipSave._rune.getVal<string>(index1, (string) null);
              if (valT.isNull())
                runes[index1].gameObject.to(false);
              else
              {
                Game_Item runePfb = Game_Item.getPfb(valT.Substring(0, valT.IndexOf('+')));
                if (runePfb == null)
                {
                  runes[index1].gameObject.to(false);
                }
                else
                {
                  Image image = runes[index1];
                  image.gameObject.to(true);
                  image.sprite = runePfb.rIconTiny;
                  Game_ItemRune gameItemRune = runePfb as Game_ItemRune;
                  // Runeforced runes take the second tint and a shared outline colour; others take
                  // the first tint and an outline coloured by the equip's quality.
                  if ((bool)gameItemRune && gameItemRune.rIsRuneforced)
                  {
                    image.color = Vals.Inst._runeTinyColor[1];
                    image.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
                  }
                  else
                  {
                    image.color = Vals.Inst._runeTinyColor[0];
                    image.GetComponent<Outline>().effectColor =
                      Vals.Inst._itemQuaColorDark.getVal<Color>((int) itemEquipSave._quality, new Color());
                  }
                }
              }
            }
            equipSlot._userData = equip;
          }
        }
      }
    }

    /// <summary>
    /// Perk cells created so far; they are reused across refreshes and hidden at the start of each
    /// one.
    /// </summary>
    private List<Ui_Arena_ComCell> _perkSlots = new List<Ui_Arena_ComCell>();
    /// <summary>
    /// Game names listed during one refreshPanelPerk call, so each name appears once, under the
    /// first section that holds it.
    /// </summary>
    private HashSet<string> _checkSet = new HashSet<string>();

    /// <summary>
    /// Appends at most one clone per call, so i must not exceed Count; callers ask for consecutive
    /// indexes from 0.
    /// </summary>
    private Ui_Arena_ComCell getPerkSlot(int i)
    {
      if (i >= this._perkSlots.Count)
      {
        Ui_Arena_ComCell ui_Arena_ComCell = Object.Instantiate<Ui_Arena_ComCell>(
          this._perkSlotProto, _perkRoot);
        ui_Arena_ComCell.transform.localScale = Vector3.one;
        ui_Arena_ComCell.transform.localEulerAngles = Vector3.zero;
        this._perkSlots.Add(ui_Arena_ComCell);
      }
      return this._perkSlots[i];
    }

    /// <summary>
    /// Lists perks in three sections chosen by substrings of the icon name: "GaoDang", "ZhongDang",
    /// then "DiDang". Each title and then its cells move to the end of the parent, keeping sections
    /// in order. A section with no cells hides its title, and a perk matching none is not listed.
    /// </summary>
    private void refreshPanelPerk()
    {
      foreach (Component perkSlot in this._perkSlots)
        perkSlot.gameObject.to(false);
      foreach (Component perkTitleFrame in this._perkTitleFrames)
        perkTitleFrame.gameObject.to(false);
      Hashtable perks = this._vsRoleSubData._perks;
      if (perks == null || perks.Count < 1)
        return;
      // If the count exceeds role level plus _exPerkMaxCount, the panel stays empty: level 10,
      // extra 3 and 14 perks show nothing.
      if (perks.Count > _vsRoleInfo._roleLv + Vals.Inst._exVals._exPerkMaxCount)
        return;
      this._checkSet.Clear();
      this._perkTitleFrames[0].gameObject.to(true);
      this._perkTitleFrames[0].SetAsLastSibling();
      int _valTotal = 0;
      // index1 runs across all three passes, so later sections take fresh cells instead of
      // overwriting earlier ones.
      int index1 = 0;
      foreach (DictionaryEntry dictionaryEntry in perks)
      {
        string perkName = dictionaryEntry.Key as string;
        Data_Perk perk = Vals.Inst.getPerk(perkName);
        // Unknown perk names are logged in the first pass and skipped in all three.
        if (perk == null)
        {
          ("过期天赋：" + perkName).log(Color.red, "");
        }
        else
        {
          if (perk._icon.Contains("GaoDang") && !this._checkSet.Contains(perk._gameName))
          {
            Ui_Arena_ComCell perkSlot = this.getPerkSlot(index1);
            perkSlot.gameObject.to(true);
            perkSlot.SetText(perk._gameName.local());
            perkSlot.transform.SetAsLastSibling();
            ++index1;
            ++_valTotal;
            this._checkSet.Add(perk._gameName);
          }
        }
      }
      if (_valTotal < 1)
        this._perkTitleFrames[0].gameObject.to(false);
      this._perkTitleFrames[1].gameObject.to(true);
      this._perkTitleFrames[1].SetAsLastSibling();
      _valTotal = 0;
      foreach (DictionaryEntry dictionaryEntry in perks)
      {
        string _keyName = dictionaryEntry.Key as string;
        Data_Perk perk = Vals.Inst.getPerk(_keyName);
        if (perk != null && perk._icon.Contains("ZhongDang") && !this._checkSet.Contains(perk._gameName))
        {
          Ui_Arena_ComCell perkSlot = this.getPerkSlot(index1);
          perkSlot.gameObject.to(true);
          perkSlot.SetText(perk._gameName.local());
          perkSlot.transform.SetAsLastSibling();
          ++index1;
          ++_valTotal;
          this._checkSet.Add(perk._gameName);
        }
      }
      if (_valTotal < 1)
        this._perkTitleFrames[1].gameObject.to(false);
      this._perkTitleFrames[2].gameObject.to(true);
      this._perkTitleFrames[2].SetAsLastSibling();
      _valTotal = 0;
      foreach (DictionaryEntry dictionaryEntry in perks)
      {
        string _keyName = dictionaryEntry.Key as string;
        Data_Perk perk = Vals.Inst.getPerk(_keyName);
        if (perk != null && perk._icon.Contains("DiDang") && !this._checkSet.Contains(perk._gameName))
        {
          Ui_Arena_ComCell perkSlot = this.getPerkSlot(index1);
          perkSlot.gameObject.to(true);
          perkSlot.SetText(perk._gameName.local());
          perkSlot.transform.SetAsLastSibling();
          ++index1;
          ++_valTotal;
          this._checkSet.Add(perk._gameName);
        }
      }
      if (_valTotal >= 1)
        return;
      this._perkTitleFrames[2].gameObject.to(false);
    }

    /// <summary>
    /// Property row cells created so far; rows are refilled by position on each refresh.
    /// </summary>
    private List<RectTransform> _propSlots = new List<RectTransform>();

    private RectTransform getPropSlot(int i)
    {
      if (i >= this._propSlots.Count)
      {
        RectTransform rectTransform = Object.Instantiate<RectTransform>(this._propSlotProto, _propFrame);
        rectTransform.gameObject.to(true);
        rectTransform.transform.localScale = Vector3.one;
        rectTransform.transform.localEulerAngles = Vector3.zero;
        this._propSlots.Add(rectTransform);
      }
      return this._propSlots[i];
    }

    /// <summary>
    /// Fills five groups into _propFrame, then sets the scroll content height to 66 per group plus
    /// 54 per row. Five groups of three named rows give 330 + 810 = 1140.
    /// </summary>
    private void refreshPanelProps()
    {
      float totalHeight = 0.0f;
      int cellI = 0;
      System.Action<RectTransform, eRolePropType[]> action1 =
        (System.Action<RectTransform, eRolePropType[]>) ((titleFrame, propTypes) =>
        {
          if ((Object) titleFrame != (Object) null)
          {
            titleFrame.gameObject.to(true);
            titleFrame.SetAsLastSibling();
          }
          // The title height is added even when no title frame is assigned.
          totalHeight += 66f;
          for (int _valIndex = 0; _valIndex < propTypes.Length; ++_valIndex)
          {
            eRolePropType roleProp = propTypes[_valIndex];
            // Values come from the sim role's data; attack distance is replaced by rRoleAtkDis.
            float prop = Ex.getProp(this._simRole.getFData(false), roleProp, this._simRole);
            if (roleProp == eRolePropType.atkDis)
              prop = this._simRole.rRoleAtkDis;
            string propTypeName = Vals_PropDesc.Inst.getPropTypeName(roleProp.ToString());
            // Types without a description name are logged and take no row or height.
            if (propTypeName.isNull())
            {
              roleProp.ToString().log(default(Color), "");
            }
            else
            {
              // The localized name is split on '$': part 0 is the label and part 1 the value
              // format, defaulting to "{0:#0}", which rounds 12.6 to "13".
              string[] strArray = propTypeName.local().Split('$');
              RectTransform propSlot = this.getPropSlot(cellI);
              CommonCode.Ex.uiText((Component) propSlot, "name").textSet(strArray[0], LangPack.rFontS);
              // Attack speed shows the smaller of the computed value and the base skill's
              // atkSpdMin.
              if (roleProp == eRolePropType.atkSpd && this._simRole.rBaseSkill != null)
                prop = Mathf.Min(Ex.getProp(this._simRole.rBaseSkill.rRunData, eRoleSkillPropType.atkSpdMin, true), prop);
              CommonCode.Ex.uiText((Component) propSlot, "val").textSet(
                string.Format(strArray.getVal<string>(1, "{0:#0}"), (object) prop), LangPack.rFontS);
              propSlot.SetAsLastSibling();
              totalHeight += 54f;
              ++cellI;
            }
          }
        });
      action1.Invoke(this._propTitleFrames[0], this._atkPropTypes);
      action1.Invoke(this._propTitleFrames[1], this._dmgPropTypes);
      action1.Invoke(this._propTitleFrames[2], this._lastPropTypes);
      action1.Invoke(this._propTitleFrames[3], this._defPropTypes);
      action1.Invoke(this._propTitleFrames[4], this._miscPropTypes);
      // Content height is set after all groups so the scroll range fits every row drawn.
      Vector2 sizeDelta = _propRect.content.sizeDelta;
      sizeDelta.y = totalHeight;
      this._propRect.content.sizeDelta = sizeDelta;
    }
    
    /// <summary>
    /// A slot with no _userData is empty and ignores clicks; otherwise the item description opens
    /// against the sim role.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData, Ui_Arena_PanelRole_EquipSlot equipSlot)
    {
      if (equipSlot._userData == null)
        return;
      Game_ExFunc.popItemDesc(equipSlot._userData as string, "equip", (System.Action) null, true, 0, false, 
        (Game_Role) this._simRole);
    }

  }
}
