/*
 * Drives the in-battle skill bar. Each frame, Update reads the player's runtime skills and orders
 * them by the saved custom slot layout into _sortSkills. It then repaints the matching
 * Ui_Battle_SkillBtn and summon sub-buttons: icons, quality colours, cooldown masks, rune and suit
 * hints, and effects. Pointer handlers receive 1-based button indexes and map them back into
 * _sortSkills, so they act on whatever skill the last update placed there; one pressed skill at a
 * time owns the direction stick through _pressSkill. The agentia panel lists buff items from
 * season storage and slows time while open, and a coroutine reapplies buffs flagged as automatic
 * whenever they end or the player dies. Another coroutine shows first-time guides per skill icon
 * type.
 */
using CommonCode;
using DG.Tweening;
using Season;
using Season1;
using SeasonActivity;
using Shimmer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// onInit and onMsg override Ui_Generic hooks; the Unity messages OnEnable, OnDisable and
    /// Update drive everything else.
    /// </summary>
    public class Ui_Battle_Skills : Ui_Generic
    {
        /// <summary>
        /// Main skill buttons indexed by display position in _sortSkills; onInit may reverse them
        /// and renumbers their _index from 1, and that 1-based index is what the pointer handlers
        /// receive.
        /// </summary>
        public Ui_Battle_SkillBtn[] _btnSkillList;

        /// <summary>
        /// Summon sub-buttons parallel to _btnSkillList: entry i belongs to the skill at display
        /// position i, and onInit reverses both lists together so the pairing holds.
        /// </summary>
        [SerializeField] private Ui_Battle_SkillSubBtn[] _btnSkillSubList;
        /// <summary>
        /// Indexed by (int)rSkillIconType; sub-buttons take their frame, cover and mask sprites
        /// from here.
        /// </summary>
        [SerializeField] private Ui_Battle_SkillIconCfg[] _skillIconCfgs;

        /// <summary>
        /// Indexed by the source item quality (rwFromItemQuality), like _coverColors, _shadowColor
        /// and _itemSprites, so each needs an entry for every quality value a skill can carry.
        /// </summary>
        [SerializeField] private Color[] _qualityColors;
        [SerializeField] private Color[] _coverColors;
        [SerializeField] private Color[] _shadowColor;

        /// <summary>
        /// _colorDisable tints frames and runes of skills whose canUse() is false, and is also the
        /// value compared against to skip repainting an already disabled frame.
        /// </summary>
        [Header("-------")]
        [SerializeField] private Color _colorDisable;
        [SerializeField] private Color _coverDisable;
        /// <summary>
        /// Icon tint while an active-type skill is switched on; it overrides the white set earlier
        /// in the same pass.
        /// </summary>
        [SerializeField] private Color _colorActive;

        /// <summary>
        /// No-mana hint that is reparented under whichever button was pressed and then tweened
        /// upward.
        /// </summary>
        [SerializeField] private RectTransform _hint_noMp;

        [SerializeField] private float _disableOffset = 96f;

        /// <summary>
        /// Per-count placements: updateLayout uses _btnLayout4 for four or fewer skills,
        /// _btnLayout5 for five and _btnLayout6 otherwise; each needs position, scale and angle
        /// entries for every button.
        /// </summary>
        [SerializeField] private Ui_Battle_SkillLayout _btnLayout4;
        [SerializeField] private Ui_Battle_SkillLayout _btnLayout5;
        [SerializeField] private Ui_Battle_SkillLayout _btnLayout6;

        /// <summary>
        /// Sampled with real time to wobble the icon of a hold skill while it is the player's
        /// action skill.
        /// </summary>
        [SerializeField] private AnimationCurve _holdShake;

        /// <summary>
        /// Direction stick knob; ui_btnSkill_Drag clamps its anchored offset from _stickFrame to
        /// _stickMoveLen.
        /// </summary>
        [SerializeField] private Image _stick;
        [SerializeField] private Image _stickFrame;
        [SerializeField] private float _stickMoveLen = 128f;

        /// <summary>
        /// Frame and mask sprites for the main buttons, indexed by item quality.
        /// </summary>
        [SerializeField] private Sprite[] _itemSprites;
        [SerializeField] private Sprite[] _enchantSprites;
        [SerializeField] private Color _colorItemCd;
        [SerializeField] private Image btn_agentia;
        /// <summary>
        /// Entry [0] is used when agentia is unlocked and [1] when locked; see JumpLevelUpdata.
        /// </summary>
        [SerializeField] private Color[] _btnAgentiaColor;

        [SerializeField] private RectTransform _viewAgentia;
        [SerializeField] private RectTransform _viewSkills;
        /// <summary>
        /// Scroll content whose height ui_btn_ShowAgentia sets from the item count.
        /// </summary>
        [SerializeField] private RectTransform _agentiaContent;

        /// <summary>
        /// Template row for the agentia list; it stays switched off, and clones of it fill
        /// _listAgentia.
        /// </summary>
        [SerializeField] private GameObject _item;
        /// <summary>
        /// Effect spawned on the player when an agentia buff is applied with effects.
        /// </summary>
        [SerializeField] private GameObject _effPlayer;

        [SerializeField] Color[] _autoColor;
        [SerializeField] Color[] _notAutoColor;

        /// <summary>
        /// Two images that take _notAutoColor once no automatic agentia remains.
        /// </summary>
        [SerializeField] private Image[] _agentiaBtn;

        /// <summary>
        /// Panel for customising skill order; ui_btn_ShowCustomView and ui_btn_CloseCustomView
        /// toggle it against _layout and move _skills.
        /// </summary>
        [SerializeField] private Ui_Battle_Skills_CustomView _customView;
        [SerializeField] private GameObject _layout;
        [SerializeField] private RectTransform _skills;

        /// <summary>
        /// Pool of agentia rows that only grows; surplus rows are switched off rather than
        /// destroyed.
        /// </summary>
        private List<Ui_Battle_Skills_AgentiaItem> _listAgentia = new List<Ui_Battle_Skills_AgentiaItem>();

        /// <summary>
        /// Shown instead of com_RefreshVacancy when Helper.CalculateEquipAll() is true;
        /// RefreshVacancy touches both only for versionType.埃尔托兰亚洲 and otherwise hides them.
        /// </summary>
        public Transform max_equip_bg;
        public Transform com_RefreshVacancy;
        public GameObject _btn;

        /// <summary>
        /// Row currently marked selected; it is cleared whenever the panel opens or closes.
        /// </summary>
        private Ui_Battle_Skills_AgentiaItem _curSelAgentia;

        /// <summary>
        /// Checked in this order against rRuneTypeAllowed, and the first match decides the tag a
        /// button shows, so a skill allowing both cast_inst and cast_wait shows cast_inst.
        /// </summary>
        private string[] _skillTag = new string[] { "cast_inst", "cast_switch", "cast_wait", "cast_last" };
        /// <summary>
        /// Stays false until the first Update pass finishes, which makes that pass assign frame
        /// sprites unconditionally instead of only on change.
        /// </summary>
        private bool _isInitOk;
        /// <summary>
        /// Cached in onInit; when it is missing, RefreshVacancy only hides its two objects.
        /// </summary>
        private SHForceLayout _shForceLayout;

        /// <summary>
        /// Vector3.zero means "not captured yet": RefreshVacancy records the five-button position
        /// once and derives the six-button one 130 units to its left.
        /// </summary>
        private Vector3 _posMaxMaxEquipBg5 = Vector3.zero;
        private Vector3 _posMaxMaxEquipBg6 = Vector3.zero;

        /// <summary>
        /// Skill that currently owns the direction stick. It is set when a direction-controlled
        /// skill is pressed and cleared only on release of that same skill, so a second press
        /// cannot take the stick over.
        /// </summary>
        private Game_RoleSkill _pressSkill;

        /// <summary>
        /// Rect of the button at display position 0 in the possibly reversed list.
        /// </summary>
        public RectTransform _skillBtn0
        {
            get => _btnSkillList[0].rRectTrans; 
        }
        public Ui_Battle_SkillLayout rBtnLayout4
        {
            get => _btnLayout4;
        }

        public Ui_Battle_SkillLayout rBtnLayout5
        {
            get => _btnLayout5;
        }

        public Ui_Battle_SkillLayout rBtnLayout6
        {
            get => _btnLayout6;
        }

        /// <summary>
        /// Runs once at initialisation: orients the button arrays and layout anchor, clears frame
        /// sprites and hints, colours the agentia button and caches SHForceLayout.
        /// </summary>
        protected override void onInit()
        {
            {
                RectTransform rt = _layout.GetComponent<RectTransform>();

                // For versionType.埃尔托兰亚洲, both button arrays are reversed and renumbered 1..n, and
                // the layout is anchored bottom-right; otherwise it is anchored middle-right.
                if (Vals.Inst._versionType._curVersion == versionType.埃尔托兰亚洲)
                {
                    // Example with four buttons A, B, C, D: after the reverse, D holds position 0
                    // and gets _index 1, so pressing D reports index 1 and acts on _sortSkills[0].
                    _btnSkillList = _btnSkillList.Reverse().ToArray();
                    _btnSkillSubList = _btnSkillSubList.Reverse().ToArray();

                    for (int i = 0; i < _btnSkillList.Length; i++)
                    {
                        _btnSkillList[i]._index = i + 1;
                    }

                    for (int i = 0; i < _btnSkillSubList.Length; i++)
                    {
                        _btnSkillSubList[i]._index = i + 1;
                    }

                    rt.anchorMin = new Vector2(1f, 0f);
                    rt.anchorMax = new Vector2(1f, 0f);
                }
                else
                {
                    rt.anchorMin = new Vector2(1f, 0.5f);
                    rt.anchorMax = new Vector2(1f, 0.5f);
                }
            }

            _hint_noMp.gameObject.to(false);

            foreach (Ui_Battle_SkillBtn btn in _btnSkillList)
            {
                // Nulling frame sprites makes the first updateSkills pass see a mismatch and
                // assign the quality sprite.
                btn._frame.sprite = null;
            }

            _stickFrame.gameObject.to(false);


            // Colours the agentia button for the current unlock state.
            JumpLevelUpdata();
            _viewAgentia.gameObject.to(false);
            _shForceLayout = GetComponent<SHForceLayout>();
        }

        /// <summary>
        /// Rebuilt from scratch on every updateSkills call; position i here corresponds to button i
        /// everywhere else in the class.
        /// </summary>
        List<Game_RoleSkill> _sortSkills = new List<Game_RoleSkill>(Const._playerSkillNum);
        /// <summary>
        /// Last seen isCdOK per skill instance id, used to detect the change from not ready to
        /// ready.
        /// </summary>
        Dictionary<int, bool> _skillCdState = new Dictionary<int, bool>(8);

        /// <summary>
        /// When the bar is disabled inside a level, every hold or press skill with form type none
        /// gets use(false), the same release ui_btnSkill_Up sends, so none stays pressed while its
        /// button cannot receive the pointer-up.
        /// </summary>
        private void OnDisable()
        {
            if (!Game_Level.rIsInLevel)
            {
                return;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (null == player)
            {
                return;
            }

            foreach (Game_RoleSkill skill in player.rRtSkills)
            {
                if (skill == null)
                {
                    continue;
                }

                if (skill.rSkillIconType == eSkillIconType.hold || skill.rSkillIconType == eSkillIconType.press)
                {
                    if (skill.getFormType() == eRoleSkill_FormType.none)
                    {
                        skill.use(false);
                    }
                }
            }
            _stickFrame.gameObject.to(false);
            // After this clear every skill counts as ready on the next enable, so no stale state
            // triggers the cooldown-ready sound then.
            _skillCdState.Clear();
            // Also drops the parsed equip cache; it is static, so this affects every instance.
            clearCache();
        }


        public void JumpLevelUpdata()
        {
            if (Check.isAgentiaUnlocked())
            {
                btn_agentia.color = _btnAgentiaColor[0];
            }
            else
            {
                btn_agentia.color = _btnAgentiaColor[1];
            }
        }
        /// <summary>
        /// Places each button's parent from the layout chosen by skill count and sets its tag.
        /// Called at the end of updateSkills with _sortSkills.Count, so five skills select
        /// _btnLayout5 and seven would select _btnLayout6. Buttons that updateSkills hid are still
        /// positioned.
        /// </summary>
        private void updateLayout(int btnNum)
        {
            Ui_Battle_SkillLayout layout = null;
            if (btnNum <= 4)
            {
                layout = _btnLayout4;
            }
            else if (btnNum == 5)
            {
                layout = _btnLayout5;
            }
            else
            {
                layout = _btnLayout6;
            }

            for (int i = 0; i < _btnSkillList.Length; i++)
            {
                Ui_Battle_SkillBtn btn = _btnSkillList[i];
                // Hidden buttons have null _userdata, so they get no tag and the plain layout
                // position.
                Game_RoleSkill skill = btn._userdata as Game_RoleSkill;
                Transform root = btn.rRectTrans.parent;

                bool isTagVisible = false;
                if (skill != null)
                {
                    foreach (string tag in _skillTag)
                    {
                        if (skill.rRuneTypeAllowed.Contains(tag))
                        {
                            btn._skillTagState.Change(tag);
                            isTagVisible = true;
                            break;
                        }
                    }
                }
                btn._skillTagState.gameObject.SetActive(isTagVisible);

                // An unusable skill is nudged 15 units along its parent's right axis flattened to
                // the XY plane; root.right still reflects the angle from the previous pass,
                // because the angle is set after this.
                if (skill != null && !skill.canUse())
                {
                    Vector3 pos = layout._posList[i];
                    Vector3 dir = root.right;
                    dir.z = 0;
                    dir.Normalize();
                    pos += dir * 15f;
                    root.transform.localPosition = pos;
                    root.transform.localScale = layout._scaleList[i];
                }
                else
                {
                    root.transform.localPosition = layout._posList[i];
                    root.transform.localScale = layout._scaleList[i];
                }

                root.localEulerAngles = layout._angleList[i];
            }



        }

        /// <summary>
        /// Parsed equip saves keyed by their JSON text and shared by all instances; loadStr fills
        /// it and clearCache, called from OnDisable, empties it.
        /// </summary>
        private static Hashtable _cache = new Hashtable(128);

        /// <summary>
        /// Identical JSON returns the same cached object, so callers share one instance. A parse
        /// that yields null is not stored and is retried on the next call.
        /// </summary>
        public static Game_ItemEquip_Save loadStr(string str)
        {
            Game_ItemEquip_Save temp = _cache[str] as Game_ItemEquip_Save;
            if (temp == null)
            {
                temp = JsonRW.loadStr<Game_ItemEquip_Save>(str);
                _cache[str] = temp;
            }

            return temp;
        }

        public static void clearCache()
        {
            _cache.Clear();
        }

        /// <summary>
        /// Every frame inside a level this rebuilds and repaints the main and sub buttons. Without
        /// a player the stick frame is hidden so it does not linger.
        /// </summary>
        private void Update()
        {
            if (!Game_Level.rIsInLevel)
            {
                return;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (null == player)
            {
                _stickFrame.gameObject.to(false);
                return;
            }

            updateSkills(player);
            updateSubSkills(player);

            if (!_isInitOk)
            {
                _isInitOk = true;
            }
        }
        /// <summary>
        /// Runs one Update pass that forces the per-button refresh of icon, runes, suit hints and
        /// legend effects even when the bound skill is unchanged. It does not check rIsInLevel, so
        /// Game_Level.rwInst must exist when this is called.
        /// </summary>
        public void ForceUpdate()
        {
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (null == player)
            {
                return;
            }

            updateSkills(player, true);
            updateSubSkills(player);
        }

        /// <summary>
        /// Appends the player's skills to _sortSkills in display order without clearing it first;
        /// updateSkills clears it before calling. Only runtime entries 1..Const._playerSkillNum are
        /// considered, so entry 0 is skipped. Without a saved index array the skills keep their
        /// order, minus nulls.
        /// </summary>
        public void InitCustomSkill(Game_Role player)
        {
            List<Game_RoleSkill> skills = player.rRtSkills;

            // IndexArr[k] is the display position saved for runtime skill k+1 in the current equip
            // group.
            int[] IndexArr = Game_SaveLoad.GetEquipCustomIndex(Game_SaveLoad.rwCurEquipGroupIndex);
            if (IndexArr == null)
            {
                for (int i = 0; i < Const._playerSkillNum; i++)
                {
                    Game_RoleSkill skill = skills.getVal(i + 1, null);
                    if (skill == null)
                    {
                        continue;
                    }

                    _sortSkills.Add(skill);
                }
                return;
            }

            List<Game_RoleSkill> skillsTemp = new List<Game_RoleSkill>();

            for (int i = 0; i < Const._playerSkillNum; i++)
            {
                Game_RoleSkill skill = skills.getVal(i + 1, null);
                skillsTemp.Add(skill);
            }

            Game_RoleSkill[] _skillStateSlot = new Game_RoleSkill[Const._playerSkillNum];
            // Places each skill at its saved position. Example with skills A, B, C, D and IndexArr
            // {2,0,1,3}: position 0 finds k=1 (B), 1 finds C, 2 finds A and 3 finds D, giving B,
            // C, A, D.
            for (int i = 0; i < Const._playerSkillNum; ++i)
            {
                int slot = IndexArr.findIndex(val => val == i);

                if (slot != -1)
                {
                    if (skillsTemp[slot] == null)
                    {
                        continue;
                    }

                    _skillStateSlot[i] = skillsTemp[slot];
                    // Nulling the taken entry keeps a skill from being placed twice and leaves
                    // only unplaced skills for the fill-in loop.
                    skillsTemp[slot] = null;
                }
            }

            // Positions left empty, either with no saved entry or because the saved slot held no
            // skill, are filled with the remaining skills in runtime order; the loop stops once
            // none remain.
            for (int i = 0; i < Const._playerSkillNum; i++)
            {
                if (_skillStateSlot[i] != null)
                {
                    continue;
                }

                int idx = skillsTemp.FindIndex(val => val != null);
                if (idx <= -1)
                {
                    break;
                }

                _skillStateSlot[i] = skillsTemp[idx];
                skillsTemp[idx] = null;
            }

            skillsTemp.Clear();

            // Compacting drops gaps, so display positions after an empty slot shift down by one.
            for (int i = 0; i < _skillStateSlot.Length; i++)
            {
                if (_skillStateSlot[i] == null)
                {
                    continue;
                }

                _sortSkills.Add(_skillStateSlot[i]);
            }

        }

        /// <summary>
        /// Per-frame repaint of the main buttons. Cheap state (colours, cooldown, hints, icon
        /// motion) is set on every call. The part that reads the equip save runs only when a
        /// button's bound skill changes or _FroceUpdate is true. It ends by laying out the buttons
        /// and the vacancy markers.
        /// </summary>
        private void updateSkills(Game_Role player, bool _FroceUpdate = false)
        {

            _sortSkills.Clear();

            InitCustomSkill(player);

            // Suit names for the current button: [0] is the main suit and [1] the extra suit.
            string[] exSuitInfos = new string[2];

            int cPropShowMax = 2;
            for (int i = 0; i < Const._playerSkillNum; i++)
            {
                Game_RoleSkill skill = _sortSkills.getVal(i, null);
                Ui_Battle_SkillBtn btn = _btnSkillList[i];

                if (skill == null)
                {
                    btn.rRectTrans.parent.gameObject.to(false);
                    btn._userdata = null;
                    continue;
                }

                int insid = skill.GetInstanceID();
                bool cdOk = skill.isCdOK();

                // Sound and hint play only when the previous state was not ready and the skill is
                // now ready; unknown skills default to ready, so first sight never triggers them.
                if (!_skillCdState.getVal(insid, true))
                {
                    if (cdOk)
                    {
                        Ex.fmod_play("", Vals_Audio.Inst["onSkillCdOk"], default, null);
                        btn._hintCdOk.gameObject.to(true);
                        btn._hintCdOk.Play(true);
                    }
                }
                _skillCdState[insid] = cdOk;


                btn.rRectTrans.parent.gameObject.to(true);

                btn.SetMarkIndex(i);

                // Reference comparison: a different skill in this slot (after reordering or
                // re-equipping) repaints the item-derived parts.
                if (btn._userdata != skill || _FroceUpdate)
                {
                    btn._userdata = skill;
                    btn._icon.sprite = skill.rtIcon;
                    btn._iconShadow.sprite = btn._icon.sprite;

                    // rwFromItemData[0] is the item prefab name checked with getPfb; [1] is JSON
                    // parsed into Game_ItemEquip_Save through the shared cache.
                    if (skill.rwFromItemData != null)
                    {
                        if (Game_Item.getPfb(skill.rwFromItemData[0]) != null)
                        {
                            Game_ItemEquip_Save saveItem = loadStr(skill.rwFromItemData[1]);

                            #region ui

                            btn.SetDurabilityRootVisible(false);

                            bool showEnchant = saveItem._enchant.isNotNull();

                            btn.ShowEnchant(showEnchant);

                            btn._enchant.gameObject.SetActive(false);


                            #region BattleSkillSuit

                            exSuitInfos[0] = saveItem._suitName;
                            exSuitInfos[1] = saveItem._exSuitName;
                            cPropShowMax = 2;

                            // 套装
                            int showIdx = 0;
                            // Fills hint slots from 0 with icons that exist; for example, only an
                            // extra suit with an icon puts it in slot 0, and the loop below clears
                            // slot 1.
                            for (int sii = 0; sii < 2; sii++)
                            {
                                if (exSuitInfos[sii].isNotNull())
                                {
                                    Sprite spr = Vals.Inst._suitCfgs.getSuitIcon(exSuitInfos[sii]);
                                    if (spr != null)
                                    {
                                        btn.showSpHint(showIdx++, spr);
                                    }
                                }

                            }

                            for (; showIdx < cPropShowMax; showIdx++)
                            {
                                btn.showSpHint(showIdx, null);
                            }

                            #endregion
                            // The rebuild hint is shown when the item cannot be rebuilt.
                            btn._rebuildHint.SetActive(!saveItem.rCanRebuild);
                            #endregion

                            #region 符文
                            // The part of each rune string before the first '+' is looked up as an
                            // item prefab; a missing string or prefab hides that rune image.
                            for (int ii = 0; ii < btn._runes.Length; ii++)
                            {
                                string str = saveItem._rune.getVal(ii, null);
                                if (str.isNull())
                                {
                                    btn._runes[ii].gameObject.to(false);
                                    continue;
                                }

                                Game_Item item = Game_Item.getPfb(str.Substring(0, str.IndexOf('+')));
                                if (item == null)
                                {
                                    btn._runes[ii].gameObject.to(false);
                                    continue;
                                }

                                Image img = btn._runes[ii];
                                img.gameObject.to(true);
                                img.sprite = item.rIconTiny;


                                Game_ItemRune itemrule = item as Game_ItemRune;
                                // Runeforced runes take the second tiny colour and a fixed
                                // outline; other runes take the first colour with an outline
                                // darkened by item quality.
                                if (itemrule && itemrule.rIsRuneforced)
                                {
                                    img.color = Vals.Inst._runeTinyColor[1];
                                    img.GetComponent<Outline>().effectColor = Vals.Inst._runeTinyOutLineColor;
                                }
                                else
                                {
                                    img.color = Vals.Inst._runeTinyColor[0];
                                    img.GetComponent<Outline>().effectColor = Vals.Inst._itemQuaColorDark.getVal(skill.rwFromItemQuality);
                                }
                            }
                            #endregion

                            #region 精华属性
                            // With a legend random prop, one effect per item quality is
                            // instantiated under the icon's parent. It is reused across refreshes
                            // and replaced when the configured resource name differs from the
                            // instance's name. A second "Ex" effect is added when rIsPropMax
                            // reports the prop maxed.
                            if (saveItem.rRandPropLegend.isNotNull())
                            {
                                RefGameObject fxCfg = Vals_LegendProp.Inst._fxBattleSkillIconQualiay[(int)saveItem._quality];
                                if (fxCfg == null || fxCfg.rwAssetPath.isNull())
                                {
                                    Debug.LogError("未找到对应品质的精华属性特效");
                                }
                                else
                                {
                                    if (btn._fxLegendQualiay != null && fxCfg.rResName != btn._fxLegendQualiay.name)
                                    {
                                        CommonCode.Ex_GameObject.safeDestory(btn._fxLegendQualiay);
                                        btn._fxLegendQualiay = null;
                                    }
                                    if (btn._fxLegendQualiay == null)
                                    {
                                        btn._fxLegendQualiay = GameObject.Instantiate(fxCfg.loaded, btn._icon.transform.parent);
                                    }
                                    btn._fxLegendQualiay.SetActive(true);
                                }
                                if (Vals_LegendProp.Inst.rIsPropMax(saveItem))
                                {
                                    fxCfg = Vals_LegendProp.Inst._fxBattleSkillIconQualiayEx[(int)saveItem._quality];
                                    if (fxCfg == null || fxCfg.rwAssetPath.isNull())
                                    {
                                        Debug.LogError("未找到对应品质的精华属性特效");
                                    }
                                    else
                                    {
                                        if (btn._fxLegendQualiayEx != null && fxCfg.rResName != btn._fxLegendQualiayEx.name)
                                        {
                                            CommonCode.Ex_GameObject.safeDestory(btn._fxLegendQualiayEx);
                                            btn._fxLegendQualiayEx = null;
                                        }
                                        if (btn._fxLegendQualiayEx == null)
                                        {
                                            btn._fxLegendQualiayEx = GameObject.Instantiate(fxCfg.loaded, btn._icon.transform.parent);
                                        }
                                        btn._fxLegendQualiayEx.SetActive(true);
                                    }
                                }
                                else
                                {
                                    if (btn._fxLegendQualiayEx != null)
                                    {
                                        btn._fxLegendQualiayEx.SetActive(false);
                                    }
                                }
                            }
                            else
                            {
                                // Without a legend prop, effects already created are switched off,
                                // not destroyed.
                                if (btn._fxLegendQualiay != null)
                                {
                                    btn._fxLegendQualiay.SetActive(false);
                                }
                                if (btn._fxLegendQualiayEx != null)
                                {
                                    btn._fxLegendQualiayEx.SetActive(false);
                                }
                            }
                            #endregion
                        }
                    }



                }


                // Runs every frame, outside the refresh block, so usability changes recolour
                // visible runes at once.
                foreach (Image img in btn._runes)
                {
                    if (img.isActiveAndEnabled)
                    {
                        img.color = skill.canUse() ? Color.white : _colorDisable;
                    }
                }

                Ui_Battle_SkillIconCfg iconCfg = _skillIconCfgs[(int)skill.rSkillIconType];
                // Colours for the button come from the source item quality and need valid entries
                // in all three arrays.
                Color cfgQualityColor = _qualityColors[skill.rwFromItemQuality];
                Color cfgCoverColor = _coverColors[skill.rwFromItemQuality];
                Color cfgShadowColor = _shadowColor[skill.rwFromItemQuality];

                if (!_isInitOk || btn._frame.sprite != _itemSprites[skill.rwFromItemQuality])
                {
                    btn._frame.sprite = _itemSprites[skill.rwFromItemQuality];
                    btn._mask.sprite = _itemSprites[skill.rwFromItemQuality];
                }

                // The quality colour on _hintActive marks that the usable colours were applied, so
                // the particle recolouring below runs only when state or quality changes, not
                // every frame.
                if (skill.canUse())
                {
                    if (btn._icon.color != Color.white)
                    {
                        btn._icon.color = Color.white;
                    }
                    if (btn._hintActive.color != cfgQualityColor)
                    {
                        btn._frame.color = Color.white;
                        btn._hintActive.color = cfgQualityColor;

                        var mainmodule = btn._hintParActive.main;
                        mainmodule.startColor = new ParticleSystem.MinMaxGradient(cfgQualityColor);

                        ParticleSystem[] temparyArray = btn._hintPress.GetComponentsInChildren<ParticleSystem>();
                        for (int childs = 0; childs < temparyArray.Length; childs++)
                        {
                            mainmodule = temparyArray[childs].main;
                            mainmodule.startColor = new ParticleSystem.MinMaxGradient(cfgQualityColor);
                        }

                        temparyArray = btn._hintPressOk.GetComponentsInChildren<ParticleSystem>();
                        for (int childs = 0; childs < temparyArray.Length; childs++)
                        {
                            mainmodule = temparyArray[childs].main;
                            mainmodule.startColor = new ParticleSystem.MinMaxGradient(cfgQualityColor);
                        }

                        temparyArray = btn._hintCdOk.GetComponentsInChildren<ParticleSystem>();
                        for (int childs = 0; childs < temparyArray.Length; childs++)
                        {
                            mainmodule = temparyArray[childs].main;
                            mainmodule.startColor = new ParticleSystem.MinMaxGradient(cfgQualityColor);
                        }
                    }
                }
                else
                {
                    // An unusable skill gets a black icon and the _colorDisable frame; here the
                    // frame colour is the change marker, and particles keep the quality colour.
                    if (btn._icon.color != Color.black)
                    {
                        btn._icon.color = Color.black;
                    }
                    if (btn._frame.color != _colorDisable)
                    {
                        btn._frame.color = _colorDisable;

                        var mainmodule = btn._hintParActive.main;
                        mainmodule.startColor = new ParticleSystem.MinMaxGradient(cfgQualityColor);

                        ParticleSystem[] temparyArray = btn._hintPress.GetComponentsInChildren<ParticleSystem>();
                        for (int childs = 0; childs < temparyArray.Length; childs++)
                        {
                            mainmodule = temparyArray[childs].main;
                            mainmodule.startColor = new ParticleSystem.MinMaxGradient(cfgQualityColor);
                        }

                        temparyArray = btn._hintPressOk.GetComponentsInChildren<ParticleSystem>();
                        for (int childs = 0; childs < temparyArray.Length; childs++)
                        {
                            mainmodule = temparyArray[childs].main;
                            mainmodule.startColor = new ParticleSystem.MinMaxGradient(cfgQualityColor);
                        }
                    }
                }

                eRoleSkill_FormType FormType = skill.getFormType();

                // Form markers are reset, then at most one is shown for totem, trap or portal;
                // other form types show none.
                btn._iconTotem.to(false);
                btn._iconTrap.to(false);
                btn._iconPortal.to(false);

                switch (FormType)
                {
                    case eRoleSkill_FormType.totem:
                        btn._iconTotem.to(true);
                        break;
                    case eRoleSkill_FormType.trap:
                        btn._iconTrap.to(true);
                        break;
                    case eRoleSkill_FormType.portal:
                        btn._iconPortal.to(true);
                        break;
                }

                // zCd is the remaining cooldown from base data and getCD() is the total. Example:
                // total 10 and remaining 4 give a fill of (10-4)/10 = 0.6 and the text "4.0".
                // Placed forms skip this display.
                float skillCdZ = Ex.getProp(skill.rBaseData, eRoleSkillPropType.zCd, true);
                float skillCdTotal = skill.getCD();
                if (skillCdZ > 0 && FormType == eRoleSkill_FormType.none)
                {
                    float p = (skillCdTotal - skillCdZ) / skillCdTotal;
                    btn._mask.to(true);
                    btn._mask.fillAmount = p;
                    // This frame colour is set back to white below once the cooldown is over and
                    // the skill is usable.
                    btn._frame.color = _colorItemCd;

                    btn._cdTime.to(true);
                    btn._cdTime.textSet(skillCdZ.ToString("#0.0"));


                    btn._hintCdOk.gameObject.to(false);
                }
                else
                {
                    btn._mask.to(false);
                    btn._cdTime.to(false);

                    if (skill.canUse() && btn._frame.color != Color.white)
                    {
                        btn._frame.color = Color.white;
                    }
                }

                // Only active-type skills show the active hint, and only while isActived() is
                // true.
                if (skill.rSkillIconType == eSkillIconType.active)
                {
                    if (skill.isActived())
                    {
                        btn._hintActive.gameObject.to(true);
                        if (btn._hintParActive != null)
                        {
                            btn._hintParActive.gameObject.to(true);
                        }
                        btn._icon.color = _colorActive;
                    }
                    else
                    {
                        btn._hintActive.gameObject.to(false);
                        if (btn._hintParActive != null)
                        {
                            btn._hintParActive.gameObject.to(false);
                        }
                    }
                }
                else
                {
                    btn._hintActive.gameObject.to(false);
                    if (btn._hintParActive != null)
                    {
                        btn._hintParActive.gameObject.to(false);
                    }
                }

                // The player's current hold-type action skill with no form is lifted, mirrored and
                // wobbled. Its y moves to 48, the icon's x scale is negated and the shadow becomes
                // 0.6 of the icon. The angle is _holdShake sampled at ten times real time, scaled
                // by 6, so a curve value of 0.5 tilts it 3 degrees.
                if (skill == player.rActionSkill && skill.rSkillIconType == eSkillIconType.hold && skill.getFormType() == eRoleSkill_FormType.none)
                {
                    Transform trans = btn._icon.transform;
                    Transform tShadow = btn._iconShadow.transform;
                    trans.localPosition = new Vector3(0f, 48f);
                    {
                        // Taking the absolute value keeps the size stable across frames, even
                        // though x is stored negated while held.
                        float s = UnityEngine.Mathf.Abs(trans.localScale.x);
                        float s0 = s * 1.2f / 2f;
                        trans.localScale = new Vector3(-s, s, s);
                        tShadow.localScale = new Vector3(-s0, s0, s0);
                    }
                    float angle = _holdShake.Evaluate(Time.realtimeSinceStartup * 10f) * 6f;
                    trans.localEulerAngles = new Vector3(0, 0, angle);
                    tShadow.localEulerAngles = new Vector3(0, 0, angle);
                }
                else
                {
                    // In every other case y returns to 24, both scales are positive and there is
                    // no rotation.
                    Transform trans = btn._icon.transform;
                    Transform tShadow = btn._iconShadow.transform;
                    trans.localPosition = new Vector3(0f, 24f);
                    {
                        float s = UnityEngine.Mathf.Abs(trans.localScale.x);
                        trans.localScale = new Vector3(s, s, s);
                        tShadow.localScale = new Vector3(s, s, s);
                    }
                    trans.localEulerAngles = Vector3.zero;
                    tShadow.localEulerAngles = Vector3.zero;
                }

                // getReadyAmount drives the press hint: at 0.01 or above the hint shows. Below
                // that it hides, and if it was showing and the value fell under -0.5, the success
                // effect plays as it hides.
                float perc = skill.getReadyAmount();
                if (perc < 0.01f)
                {
                    if (btn._hintPress.gameObject.activeSelf && perc < -0.5f)
                    {
                        btn._hintPressOk.Play(true);
                    }
                    btn._hintPress.gameObject.to(false);
                }
                else
                {
                    btn._hintPress.gameObject.to(true);
                }
            }

            updateLayout(_sortSkills.Count);
            RefreshVacancy();
        }

        /// <summary>
        /// Direct children of _layout, captured once on the first RefreshVacancy; children added
        /// later are not counted.
        /// </summary>
        List<Transform> _lsRefreshVacancy = new List<Transform>();
        /// <summary>
        /// Runs only for versionType.埃尔托兰亚洲 with an SHForceLayout present. It counts active slots
        /// under _layout, moves the layout by that count, then shows either max_equip_bg (when
        /// Helper.CalculateEquipAll() holds) or the vacancy marker after the last slot. In any
        /// other case it hides both.
        /// </summary>
        private void RefreshVacancy()
        {
            if (Vals_Version.Inst._versionType._curVersion != versionType.埃尔托兰亚洲 || _shForceLayout == null)
            {
                Shimmer.Helper.SetActive(com_RefreshVacancy, false);
                Shimmer.Helper.SetActive(max_equip_bg, false);
                return;
            }

            if (_posMaxMaxEquipBg5 == Vector3.zero)
            {
                _posMaxMaxEquipBg5 = max_equip_bg.transform.localPosition;
                _posMaxMaxEquipBg6 = _posMaxMaxEquipBg5;
                _posMaxMaxEquipBg6.x -= 130;
            }

            if (_lsRefreshVacancy.Count == 0)
            {
                for (int i = 0; i < _layout.transform.childCount; i++)
                {
                    _lsRefreshVacancy.Add(_layout.transform.GetChild(i));
                }
            }

            if (_rectLayout == null)
            {
                _rectLayout = _layout.transform.GetComponent<RectTransform>();
            }
            if (_rectRefreshVacancy == null)
            {
                _rectRefreshVacancy = com_RefreshVacancy.GetComponent<RectTransform>();
            }

            int count = 0;
            for (int i = 0; i < _lsRefreshVacancy.Count; i++)
            {
                if (_lsRefreshVacancy[i].gameObject.activeSelf)
                {
                    count++;
                }
            }

            // Example: three active slots place the layout at _posLayout[2] = (270, 492); with
            // none, the layout keeps its position.
            if (count > 0)
            {
                _rectLayout.anchoredPosition = _posLayout[count - 1];
            }

            if (Helper.CalculateEquipAll())
            {
                Helper.SetActive(com_RefreshVacancy, false);
                Helper.SetActive(max_equip_bg, true);

                // Only five or six slots reposition the full-equip background; other counts leave
                // it where it was.
                if (count == 5)
                {
                    max_equip_bg.transform.localPosition = _posMaxMaxEquipBg5;
                }
                else if (count == 6)
                {
                    max_equip_bg.transform.localPosition = _posMaxMaxEquipBg6;
                }
            }
            else
            {
                Helper.SetActive(max_equip_bg, false);
                Helper.SetActive(com_RefreshVacancy, true);

                // Indexed by count, not count-1: three active slots put the marker at (-390, 68),
                // and zero slots at (-90, 68).
                _rectRefreshVacancy.anchoredPosition = _posRefreshVacancy[count];
            }
        }

        /// <summary>
        /// Layout anchored positions for 1 to 6 active slots, 100 units apart except the last step,
        /// ending at x 0 for six.
        /// </summary>
        List<Vector2> _posLayout = new List<Vector2>()
        {
            new Vector2(470 , 492),
            new Vector2(370, 492),
            new Vector2(270, 492),
            new Vector2(170, 492),
            new Vector2(70 , 492),
            new Vector2(0   , 492),
        };

        RectTransform _rectLayout;

        /// <summary>
        /// Vacancy marker positions for 0 to 5 active slots, stepping 100 units left per slot.
        /// </summary>
        List<Vector2> _posRefreshVacancy = new List<Vector2>()
        {
            new Vector2(-90 , 68),
            new Vector2(-190, 68),
            new Vector2(-290, 68),
            new Vector2(-390, 68),
            new Vector2(-490, 68),
            new Vector2(-590, 68)
        };
        RectTransform _rectRefreshVacancy;

        /// <summary>
        /// Finds the button for a skill by matching names, not references, so another instance with
        /// the same name maps to the same button. Returns null when no sorted skill has that name;
        /// skill must not be null.
        /// </summary>
        public Ui_Battle_SkillBtn getSkillBtn(Game_RoleSkill skill)
        {
            for (int i = 0; i < Const._playerSkillNum; i++)
            {
                Game_RoleSkill temp = _sortSkills.getVal(i, null);

                if (temp != null)
                {
                    if (temp.name.Equals(skill.name))
                    {
                        return _btnSkillList[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Like getSkillBtn but returns the sub-button, and also disables its icon and shadow;
        /// updateSubSkills re-enables them only when the sprite it would assign differs from the
        /// current one.
        /// </summary>
        public Ui_Battle_SkillSubBtn getSubSkillBtn(Game_RoleSkill skill)
        {
            for (int i = 0; i < Const._playerSkillNum; i++)
            {
                Game_RoleSkill temp = _sortSkills.getVal(i, null);

                if (temp != null)
                {
                    if (temp.name.Equals(skill.name))
                    {
                        Ui_Battle_SkillSubBtn subBtn = _btnSkillSubList[i];
                        subBtn._icon.enabled = false;
                        subBtn._iconShadow.enabled = false;
                        return subBtn;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A sub-button is shown only when the skill at that position sets rShowSubBtn and has a
        /// summon whose first entry has an AI and at least two runtime skills. The button then
        /// mirrors that summon's skill at index 1, coloured by the summoning skill's item quality.
        /// </summary>
        private void updateSubSkills(Game_Role player)
        {


            // With no sorted skills nothing is hidden here; sub-buttons keep their previous state.
            if (_sortSkills.Count < 1)
            {
                return;
            }

            for (int i = 0; i < Const._playerSkillNum; i++)
            {
                Ui_Battle_SkillSubBtn subBtn = _btnSkillSubList[i];

                Game_RoleSkill skillTemp = _sortSkills.getVal(i, null);
                if (skillTemp == null)
                {
                    subBtn.gameObject.to(false);
                    continue;
                }

                if (!skillTemp.rShowSubBtn || skillTemp.rSummonRoleCount < 1)
                {
                    subBtn.gameObject.to(false);
                    continue;
                }

                // Only the first summon supplies the sub-button's display, while
                // ui_btnSkillSub_Down drives every summon.
                Game_Role roleSummon = skillTemp.rSummonRoleList.First.Value;
                if (roleSummon.rAi == null || roleSummon.rRtSkills == null || roleSummon.rRtSkills.Count < 2)
                {
                    subBtn.gameObject.to(false);
                    continue;
                }

                subBtn.gameObject.to(true);

                Game_RoleSkill skill = roleSummon.rRtSkills[1];
                if (subBtn._icon.sprite != skill.rtIcon)
                {
                    subBtn._icon.enabled = true;
                    subBtn._iconShadow.enabled = true;
                    subBtn._icon.sprite = skill.rtIcon;
                    subBtn._iconShadow.sprite = subBtn._icon.sprite;
                }

                Ui_Battle_SkillIconCfg iconCfg = _skillIconCfgs[(int)skill.rSkillIconType];
                Color colorFrame = _qualityColors[skillTemp.rwFromItemQuality];
                Color colorCover = _coverColors[skillTemp.rwFromItemQuality];
                Color colorShadow = _shadowColor[skillTemp.rwFromItemQuality];

                // Unlike the main buttons, the sub-button's frame, cover and mask sprites come
                // from the icon-type config.
                if (!_isInitOk || subBtn._frame.sprite != iconCfg._frame)
                {
                    subBtn._frame.sprite = iconCfg._frame;
                    subBtn._cover.sprite = iconCfg._cover;
                    subBtn._mask.sprite = iconCfg._frame;
                }

                if (skill.canUse())
                {
                    if (subBtn._icon.color != Color.white)
                    {
                        subBtn._icon.color = Color.white;
                    }
                    // Frame colour is the change marker; the mask always uses the quality colour
                    // at 0.3 alpha, whether usable or not.
                    if (subBtn._frame.color != colorFrame)
                    {
                        subBtn._frame.color = colorFrame;
                        subBtn._cover.color = colorCover;

                        Color c = colorFrame;
                        c.a = 0.3f;
                        subBtn._mask.color = c;
                    }
                }
                else
                {
                    if (subBtn._icon.color != Color.black)
                    {
                        subBtn._icon.color = Color.black;
                    }
                    if (subBtn._frame.color != _colorDisable)
                    {
                        subBtn._frame.color = _colorDisable;
                        subBtn._cover.color = _coverDisable;

                        Color c = colorFrame;
                        c.a = 0.3f;
                        subBtn._mask.color = c;
                    }
                }


                // The total here is the cd prop of the run data rather than getCD(); fill and text
                // follow the same formula as the main buttons.
                float skillCdZ = Ex.getProp(skill.rBaseData, eRoleSkillPropType.zCd, true);
                float skillCdTotal = Ex.getProp(skill.rRunData, eRoleSkillPropType.cd, true);
                if (skillCdZ > 0)
                {
                    float p = (skillCdTotal - skillCdZ) / skillCdTotal;
                    subBtn._mask.to(true);
                    subBtn._mask.fillAmount = p;

                    subBtn._cdTime.to(true);
                    subBtn._cdTime.textSet(skillCdZ.ToString("#0.0"));
                }
                else
                {
                    subBtn._mask.to(false);
                    subBtn._cdTime.to(false);
                }

                if (subBtn._userdata != skill)
                {
                    subBtn._userdata = skill;
                }
            }
        }

        /// <summary>
        /// Messages sent to this UI are ignored, and the result is always null.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            return null;
        }

        private static readonly Vector3 _scalePress = new Vector3(0.95f, 0.95f, 0.95f);
        /// <summary>
        /// Pointer-down for a main button; index is 1-based and maps to _sortSkills[index-1]. It
        /// applies the press scale, shows the no-mana hint when needed, then tries to cast. On
        /// success it notifies the cast and adds positive atkM_roleRate and damage_x changes as
        /// dynamic values. For real pointer presses it may also attach the direction stick.
        /// </summary>
        public void ui_btnSkill_Down(int index, PointerEventData eventData)
        {
            if (!Game_Level.rIsInLevel)
            {
                return;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return;
            }

            if (!player.rIsAlive)
            {
                return;
            }

            if (player.rAi != null)
            {
                player.rAi.freePosLock();
            }

            Game_Event.spellStartTime = -1;


            Game_RoleSkill skill = _sortSkills.getVal(index - 1, null);
            if (skill == null)
            {
                return;
            }

            Ui_Battle_SkillBtn btn = _btnSkillList[index - 1];

            btn.rRectTrans.DOScale(0.95f, 0.1f);

            skill.addCell(this);

            if (!skill.isManaOk())
            {
                // The hint is skipped only for an active-type skill that is currently active.
                if (skill.rSkillIconType != eSkillIconType.active || !skill.isActived())
                {
                    // Killing running tweens first lets repeated presses restart the float from y
                    // 32 to y 192 over one second instead of stacking moves.
                    _hint_noMp.DOKill(false);
                    _hint_noMp.gameObject.to(true);
                    _hint_noMp.SetParent(_btnSkillList[index - 1].transform);
                    _hint_noMp.SetAsLastSibling();
                    _hint_noMp.localPosition = new Vector3(0, 32f);
                    _hint_noMp.DOLocalMove(new Vector3(0, 192), 1f).OnComplete(() =>
                    {
                        _hint_noMp.gameObject.to(false);

                    });
                    Ex.fmod_play("", Vals_Audio.Inst["onResLackHint"], default, null);
                }
            }

            if (!skill.canUse())
            {
                return;
            }

            if (skill.use())
            {
                player.notify("msg_on_castSkill", player, player.rAi != null ? player.rAi.rwTarget : null, skill);

                float atkM_roleRate = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkM_roleRate, true);
                // The value kept is what getPropChange returns for the cast message from a base of
                // 0; only positive results are added, so 0.2 adds 0.2 while 0 or less adds
                // nothing.
                atkM_roleRate = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(skill.rRole, eRoleSkillPropType.atkM_roleRate, 0f,
                    "msg_on_castSkill",
                    skill.rRole,
                    player,
                    player.rAi != null ? player.rAi.rwTarget : null,
                    skill);

                if (atkM_roleRate > 0)
                {
                    skill.addDynamicVal(eRoleSkillPropType.atkM_roleRate, atkM_roleRate);
                }

                float damage_x = Ex.getProp(skill.rRunData, eRoleSkillPropType.damage_x, true);
                damage_x = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(skill.rRole, eRoleSkillPropType.damage_x, 0f,
                    "msg_on_castSkill",
                    skill.rRole,
                    player,
                    player.rAi != null ? player.rAi.rwTarget : null,
                    skill);

                if (damage_x > 0)
                {
                    skill.addDynamicVal(eRoleSkillPropType.damage_x, damage_x);
                }

                // Calls without pointer data, made from code, cast the skill but never take the
                // stick.
                if (eventData == null)
                    return;
                // Only one direction-controlled skill with no form owns the stick at a time. The
                // stick is centred on the button, raised 0.01 world units, drawn half size for
                // versionType.埃尔托兰亚洲 and tinted with the item quality colour.
                if (skill.rSkillDirCtrl && _pressSkill == null && skill.getFormType() == eRoleSkill_FormType.none)
                {
                    _pressSkill = skill;
                    _stickFrame.gameObject.to(true);

                    if (Vals.Inst._versionType._curVersion == versionType.埃尔托兰亚洲)
                    {
                        _stickFrame.transform.localScale = Vector3.one * 0.5f;
                    }
                    else
                    {
                        _stickFrame.transform.localScale = Vector3.one;
                    }

                    _stickFrame.rectTransform.position = btn.transform.position + Vector3.up * 0.01f;
                    Color c = _qualityColors[skill.rwFromItemQuality];
                    _stickFrame.color = c;
                    _stick.color = c;
                }
            }
        }

        /// <summary>
        /// Pointer-up restores the button scale, frees the stick if this skill owned it, and sends
        /// use(false) to formless skills to end a hold or press.
        /// </summary>
        public void ui_btnSkill_Up(int index, PointerEventData eventData)
        {
            if (!Game_Level.rIsInLevel)
            {
                return;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return;
            }

            if (!player.rIsAlive)
            {
                return;
            }

            Game_Event.spellStartTime = -1;
            
            Game_RoleSkill skill = _sortSkills.getVal(index - 1, null);
            if (skill == null)
            {
                return;
            }

            _btnSkillList[index - 1].rRectTrans.DOScale(1, 0.1f);

            if (skill == _pressSkill)
            {
                _pressSkill = null;
                _stickFrame.gameObject.to(false);
            }

            if (skill.getFormType() == eRoleSkill_FormType.none)
            {
                skill.use(false);
            }
        }

        /// <summary>
        /// Moves the stick knob to the pointer, measured from the stick frame in this panel's UI
        /// space and clamped to _stickMoveLen, and passes direction and strength to formless
        /// skills. With _stickMoveLen 128, an offset of (64, 0) gives strength 0.5, and (300, 0)
        /// clamps to (128, 0) with strength 1.
        /// </summary>
        public void ui_btnSkill_Drag(int index, PointerEventData eventData)
        {
            if (!Game_Level.rIsInLevel)
            {
                return;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return;
            }

            if (!player.rIsAlive)
            {
                return;
            }

            Game_RoleSkill skill = _sortSkills.getVal(index - 1, null);
            if (skill == null)
            {
                return;
            }


            // The camera manager is needed to convert screen to UI coordinates; without it the
            // drag is ignored.
            if (!Glb<Game_CamMgr>.hasInst)
            {
                return;
            }

            Camera cam = Glb<Game_CamMgr>.Inst.rCam;
            Vector2 pos = Ex.screenToUi(eventData.position, cam, rRectTrans) - _stickFrame.rectTransform.anchoredPosition;
            // Comparing squared lengths avoids a square root on every drag event.
            if (pos.sqrMagnitude > _stickMoveLen * _stickMoveLen)
            {
                pos = pos.normalized * _stickMoveLen;
            }
            _stick.rectTransform.anchoredPosition = pos;
            if (skill.getFormType() == eRoleSkill_FormType.none)
            {
                skill.onMsg("msg_setSkillData", pos, Ex.min(pos.magnitude / _stickMoveLen, 1));
            }
        }

        /// <summary>
        /// Pointer-down on a summon sub-button. After checking that the player and the sub-skill's
        /// owner are alive, it scales the button to 0.75 and, if the sub-skill is usable, casts
        /// skill index 1 on every live summon of the main skill at the same position. Any summon
        /// whose AI is disabled is woken first, with its ignore-damage and stealth flags cleared.
        /// </summary>
        public void ui_btnSkillSub_Down(int index, PointerEventData eventData)
        {
            if (!Game_Level.rIsInLevel)
            {
                return;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return;
            }

            if (!player.rIsAlive)
            {
                return;
            }

            if (player.rAi != null)
            {
                player.rAi.freePosLock();
            }

            Ui_Battle_SkillSubBtn subBtn = _btnSkillSubList[index - 1];
            Game_RoleSkill skill = subBtn._userdata as Game_RoleSkill;
            if (skill == null)
            {
                return;
            }

            if (skill.rRole == null)
            {
                return;
            }

            if (!skill.rRole.rIsAlive)
            {
                return;
            }

            subBtn.rRectTrans.DOScale(0.75f, 0.1f);

            if (!skill.canUse())
            {
                return;
            }

            // The summoning skill is read from the main button at the same index, matching how
            // updateSubSkills pairs them.
            Game_RoleSkill totemSkill = _btnSkillList[index - 1]._userdata as Game_RoleSkill;
            if (totemSkill == null)
            {
                return;
            }

            foreach (Game_Role summon in totemSkill.rSummonRoleList)
            {
                if (summon == null)
                {
                    continue;
                }

                if (!summon.rIsAlive)
                {
                    continue;
                }

                if (!summon.rAi.enabled)
                {
                    summon.rAi.to();
                    summon.rwIgnoreDamage = false;
                    summon.rwStealth = false;
                }

                summon.rRtSkills[1].use();
            }
        }

        /// <summary>
        /// Releases skill index 1 on every summon of the main skill at that position and scales the
        /// sub-button to 0.8; each listed summon must be non-null and have at least two runtime
        /// skills.
        /// </summary>
        public void ui_btnSkillSub_Up(int index, PointerEventData eventData)
        {
            if (!Game_Level.rIsInLevel)
            {
                return;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return;
            }

            if (!player.rIsAlive)
            {
                return;
            }

            Ui_Battle_SkillSubBtn subBtn = _btnSkillSubList[index - 1];
            Game_RoleSkill skill = subBtn._userdata as Game_RoleSkill;
            if (skill == null)
            {
                return;
            }

            if (skill.rRole == null)
            {
                return;
            }

            if (!skill.rRole.rIsAlive)
            {
                return;
            }

            subBtn.rRectTrans.DOScale(0.8f, 0.1f);

            Game_RoleSkill totemSkill = _btnSkillList[index - 1]._userdata as Game_RoleSkill;
            if (totemSkill == null)
            {
                return;
            }

            foreach (Game_Role summon in totemSkill.rSummonRoleList)
            {
                summon.rRtSkills[1].use(false);
            }
        }

        /// <summary>
        /// Stops every bound active-type skill that is currently active through stopAction(true).
        /// </summary>
        public void ReviveStopSkill()
        {
            foreach (Ui_Battle_SkillBtn btn in _btnSkillList)
            {
                Game_RoleSkill skill = btn._userdata as Game_RoleSkill;
                if (skill != null && skill.rSkillIconType == eSkillIconType.active && skill.isActived())
                {
                    skill.stopAction(true);
                }
            }
        }

        /// <summary>
        /// Opens the skill-order panel only when there are skills; the skills root moves to x -680
        /// and the button layout hides, and ui_btn_CloseCustomView restores x -370.
        /// </summary>
        public void ui_btn_ShowCustomView()
        {
            if (_sortSkills.Count <= 0)
            {
                return;
            }

            _skills.anchoredPosition = new Vector3(-680, 0, 0);

            _layout.gameObject.SetActive(false);

            _customView.Show();
        }
        /// <summary>
        /// OnEnable also calls this, so the bar always comes back with the custom panel closed.
        /// </summary>
        public void ui_btn_CloseCustomView()
        {
            _skills.anchoredPosition = new Vector3(-370, 0, 0);

            _layout.gameObject.SetActive(true);

            _customView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Opens the agentia list after several refusal checks: no live player (silent), Sumo mode,
        /// banAgentia status "1" or a blocked backpack, each with its own tip. It collects
        /// buff-type season items, slows time to 0.0001, fills pooled rows and sizes the scroll
        /// content. When agentia is locked it shows the unlock tip with the configured clear
        /// requirement.
        /// </summary>
        public void ui_btn_ShowAgentia()
        {
            if (Check.isAgentiaUnlocked())
            {
                if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
                {
                    return;
                }

                if (SABattleManager.rRunning && SingletonUnity<SABattleManager>.Instance.rGameMode == eSAGameMode.Sumo)
                {
                    Ex.showTip(Ex.local("tip_sumo_agentiaForbidden"),
                                 Color.red,
                                 true
                                );
                    return;
                }

                if (Game_Level.rwInst != null && Game_Level.rwInst.rPlayer != null && Game_Level.rwInst.rPlayer.rFinalSpStatus[(int)eRoleSpStatusPropType.banAgentia]._val.Equals("1"))
                {
                    Ex.showTip(Ex.local("tip_banAgentia"),
                                 Color.red,
                                 true
                                );
                    return;
                }

                if (Check.isCantOpenBackpack())
                {
                    Ex.showTip(Ex.local("hint_saCantBackpack"),
                             Color.red,
                             true
                            );
                    return;
                }

                if (_curSelAgentia)
                {
                    _curSelAgentia.SetSelect = false;
                }

                _curSelAgentia = null;

                // Items are sorted, then walked backwards, so itemDatas holds the buffs in reverse
                // sorted order.
                string[] items = SeasonDataOp.getItems();
                items = items.sort();

                List<ItemData> itemDatas = new List<ItemData>();

                for (int i = items.Length - 1; i >= 0; i--)
                {
                    ItemData item = Vals_Season.Inst.getS1ItemData(items[i]);
                    if (item != null && item.Type == eItemType_S1.Buff)
                    {
                        itemDatas.Add(item);
                    }
                }

                if (itemDatas.Count <= 0)
                {
                    Ex.showTip(Ex.local("tip_battle_agentiaDeficiency"), Color.red, true);
                    return;
                }

                // Time is slowed to 0.0001, not 0; ui_btn_HideAgentia sets it back to 1.
                Game_ExFunc.timeScaleSet(0.0001f);
                Vector2 uiSize;

                _viewSkills.gameObject.to(false);
                _viewAgentia.gameObject.to(true);
                _item.gameObject.to(false);

                // The pool grows only to the current count, and extra rows are just switched off
                // below.
                if (_listAgentia.Count < itemDatas.Count)
                {
                    int num = itemDatas.Count - _listAgentia.Count;
                    for (int i = 0; i < num; i++)
                    {
                        Ui_Battle_Skills_AgentiaItem skills = GameObject.Instantiate(_item, _item.transform.parent).GetComponent<Ui_Battle_Skills_AgentiaItem>();
                        _listAgentia.Add(skills);
                    }
                }

                for (int i = 0; i < _listAgentia.Count; i++)
                {
                    _listAgentia[i].gameObject.SetActive(false);
                }

                // i runs down while inex runs up, undoing the reversal: with sorted buffs a, b, c,
                // itemDatas is c, b, a and rows 0, 1, 2 get a, b, c. Init still receives the
                // itemDatas index i.
                for (int i = itemDatas.Count - 1, inex = 0; i >= 0; i--, inex++)
                {
                    if (i <= itemDatas.Count - 1)
                    {
                        int num = Season.SeasonDataOp.getItemNum(itemDatas[i].ID);

                        Ui_Battle_Skills_AgentiaItem item = _listAgentia[inex];
                        item.Init(itemDatas[i], i);
                    }
                }

                uiSize = _agentiaContent.sizeDelta;
                // Height is count times -OffPosY plus 40; for example, three rows with OffPosY
                // -100 give 340.
                uiSize.y = itemDatas.Count * -_item.GetComponent<Ui_Battle_Skills_AgentiaItem>().OffPosY + 40;
                _agentiaContent.sizeDelta = uiSize;

                if (!Game_SaveLoad.isGuideComplete("_guide_autoAgentia", false))
                {
                    guideAutoAgentia();
                }
            }
            else
            {
                Ex.showTip(string.Format(Ex.local("tip_unlockAgentiaLevel"), Vals.Inst._exVals._unlockAgentiaOnClear),
                                  Color.yellow,
                                  true
                                 );
            }
        }
        /// <summary>
        /// Closes the list, restores normal time and starts the automatic check. The coroutine
        /// starts only while the object is active in the hierarchy, because Unity cannot run
        /// coroutines on inactive objects.
        /// </summary>
        public void ui_btn_HideAgentia()
        {
            Game_ExFunc.timeScaleSet(1f);
            _curSelAgentia = null;
            _viewAgentia.gameObject.to(false);
            _viewSkills.gameObject.to(true);
            if (gameObject.activeInHierarchy)
                StartCoroutine(CheckAutoAgentia());

        }
        /// <summary>
        /// Selecting the same row again does nothing. Every row is moved to last sibling in pool
        /// order, which reapplies that order to the hierarchy before the selection flag moves.
        /// </summary>
        public void BtnSelectAgentia(Ui_Battle_Skills_AgentiaItem agentiaItem)
        {
            if (_curSelAgentia == agentiaItem)
            {
                return;
            }

            for (int i = 0; i < _listAgentia.Count; i++)
            {
                _listAgentia[i].transform.SetAsLastSibling();
            }

            if (_curSelAgentia != null)
            {
                _curSelAgentia.SetSelect = false;
            }

            _curSelAgentia = agentiaItem;
            _curSelAgentia.SetSelect = true;
        }

        /// <summary>
        /// Reapplies agentia flagged as automatic. It waits frame by frame for a live player with
        /// auto use not paused, then for banAgentia to clear. Then, for each saved buff name, it
        /// either hooks CheckIsAuto onto the running buff's end callback or, when the buff is
        /// absent, uses a new one.
        /// </summary>
        public IEnumerator CheckAutoAgentia()
        {
            if (!Check.isAgentiaUnlocked())
            {
                yield break;
            }

            if (SABattleManager.rRunning && SingletonUnity<SABattleManager>.Instance.rGameMode == eSAGameMode.Sumo)
            {
                yield break;
            }

            if (Check.isCantOpenBackpack())
            {
                yield break;
            }

            while (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive || Game_Level.rwInst.rwPauseAutoAgentia)
            {
                yield return null;
            }



            while (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive || Game_Level.rwInst.rPlayer.rFinalSpStatus[(int)eRoleSpStatusPropType.banAgentia]._val.Equals("1"))
            {
                yield return null;
            }

            // With no automatic entries, the two agentia images take the not-auto colours.
            if (Game_SaveLoad.GetAutoAgentia == null || Game_SaveLoad.GetAutoAgentia.Count <= 0)
            {
                _agentiaBtn[0].color = _notAutoColor[0];
                _agentiaBtn[1].color = _notAutoColor[1];
                yield break;
            }

            List<string> removeStr = new List<string>();
            bool needAdd = false;
            bool isEvent = Game_SaveLoad.GetAutoAgentia != null && Game_SaveLoad.GetAutoAgentia.Count > 0;
            foreach (DictionaryEntry de in Game_SaveLoad.GetAutoAgentia)
            {
                string str = (string)de.Key;
                Hashtable bufs = Game_Level.rwInst.rPlayer.getBuffs();
                if (bufs != null)
                {
                    Game_RoleBuff buff = bufs[str] as Game_RoleBuff;
                    if (buff != null)
                    {
                        if (buff._onEndCallBack != null)
                        {
                            // Only a buff that already has an end callback is hooked, and the
                            // invocation-list check keeps CheckIsAuto from being added twice when
                            // this runs repeatedly after enable, hide or death.
                            if (Array.IndexOf(buff._onEndCallBack.GetInvocationList(), (Action<Game_RoleBuff>)CheckIsAuto) == -1)
                            {
                                buff._onEndCallBack += CheckIsAuto;
                            }
                        }
                    }
                    else
                    {
                        removeStr.Add(str);
                        needAdd = true;
                    }
                }
                else
                {
                    removeStr.Add(str);
                    needAdd = true;
                }
            }

            // Buffs are used after the loop because UseAgentia can remove entries from the saved
            // automatic set being enumerated.
            foreach (string str in removeStr)
            {
                UseAgentia(str, false);
            }

            // One player effect for the whole batch; each UseAgentia call above is told not to
            // spawn its own.
            if (needAdd)
            {
                GameObject effPlayer = GameObject.Instantiate(_effPlayer, Game_Level.rwInst.rPlayer.transform);
                effPlayer.transform.position = Game_Level.rwInst.rPlayer.rTrans.position;
            }

            if (isEvent)
            {
                // Removing before adding keeps exactly one OnDie subscription.
                Game_Level.rwInst.rPlayer.rEvtManager._onDead -= OnDie;
                Game_Level.rwInst.rPlayer.rEvtManager._onDead += OnDie;
            }
        }

        /// <summary>
        /// On player death the check restarts and waits for the player to be alive again before
        /// reapplying; this != null is Unity's test for a destroyed component.
        /// </summary>
        private void OnDie(Game_Role caster, Game_RoleSkill skill)
        {
            if (this != null && gameObject.activeInHierarchy)
            {
                StartCoroutine(CheckAutoAgentia());
            }
        }
        /// <summary>
        /// Consumes one item of the buff named agentiaName and applies that buff with the item's
        /// effect multiplier, passing CheckIsAuto as its end callback so an automatic buff renews
        /// itself. With no stock it removes the automatic flag for that item and shows a tip if no
        /// buff items remain at all.
        /// </summary>
        public void UseAgentia(string agentiaName, bool isPlayerFx)
        {

            // item is used without a null check, so agentiaName must match a buff item.
            ItemData item = Vals_Season.Inst.getS1ItemDataInBuff(agentiaName);
            int num = Season.SeasonDataOp.getItemNum(item.ID);
            if (SeasonDataOp.getItemNum(item.ID) <= 0)
            {
                Game_SaveLoad.RemoveAutoAgentia(item.Func);

                string[] items = SeasonDataOp.getItems();
                List<ItemData> itemDatas = new List<ItemData>();

                for (int i = items.Length - 1; i >= 0; i--)
                {
                    ItemData itemD = Vals_Season.Inst.getS1ItemData(items[i]);
                    if (itemD != null && itemD.Type == eItemType_S1.Buff)
                    {
                        itemDatas.Add(itemD);
                    }
                }

                if (itemDatas.Count <= 0)
                {
                    Ex.showTip(Ex.local("tip_battle_agentiaDeficiency"), Color.red, true);
                }

                return;
            }

            Game_RoleBuff pfb = Game_RoleBuff.getPfb(agentiaName);
            if (pfb == null)
            {
                Ex.showTip("没找到buff：" + agentiaName);
                return;
            }
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                Ex.showTip(Ex.local("ui_tip_addbuff_fail"));
                return;
            }


            Ex.log("加buff：" + agentiaName, Color.red);
            player.notify("msg_useS1BuffItem", player, player, null, pfb);
            float mul = Season1.ItemProto.CalBuffEffectMul(item.ID);
            player.addBuffWithEffectMul(pfb.gameObject, player, null, mul, 0, 0, true, false, 0, false, CheckIsAuto);
            // Stock drops by one. For example, stock 1 becomes 0 and the automatic flag is removed
            // too, and the button colours reset if that was the last automatic entry.
            SeasonDataOp.addItem(item.ID, -1);
            num -= 1;
            if (num <= 0)
            {
                if (Game_SaveLoad.HasAutoAgentia(item.Func))
                {
                    Game_SaveLoad.RemoveAutoAgentia(item.Func);
                    if (Game_SaveLoad.GetAutoAgentia == null || Game_SaveLoad.GetAutoAgentia.Count <= 0)
                    {
                        _agentiaBtn[0].color = _notAutoColor[0];
                        _agentiaBtn[1].color = _notAutoColor[1];
                    }
                }
            }

            if (isPlayerFx)
            {
                GameObject effPlayer = GameObject.Instantiate(_effPlayer, Game_Level.rwInst.rPlayer.transform);
                effPlayer.transform.position = Game_Level.rwInst.rPlayer.rTrans.position;
            }
        }

        /// <summary>
        /// Buff end callback. Renewal is skipped while the player is missing, dead or auto use is
        /// paused, while banAgentia is "1", in Sumo mode, or when the backpack is blocked.
        /// Otherwise, if the buff name is flagged automatic, the buff is reapplied with effects
        /// after a 0.1 delay.
        /// </summary>
        public void CheckIsAuto(Game_RoleBuff buff)
        {
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive || Game_Level.rwInst.rwPauseAutoAgentia)
            {
                return;
            }


            if (Game_Level.rwInst != null && Game_Level.rwInst.rPlayer != null && Game_Level.rwInst.rPlayer.rFinalSpStatus[(int)eRoleSpStatusPropType.banAgentia]._val.Equals("1"))
            {
                return;
            }

            if (SABattleManager.rRunning && SingletonUnity<SABattleManager>.Instance.rGameMode == eSAGameMode.Sumo)
            {
                return;
            }

            if (Check.isCantOpenBackpack())
            {
                return;
            }

            string buffName = buff.name;

            if (Game_SaveLoad.HasAutoAgentia(buffName))
            {
                Ex.delayCallAbsLite(0.1f, () =>
                {
                    UseAgentia(buffName, true);
                });
            }
        }

        /// <summary>
        /// Points the first-use guide at the auto icon of the last pooled row, with an area of 56/2
        /// = 28 on each axis; success marks the guide complete, so ui_btn_ShowAgentia stops showing
        /// it.
        /// </summary>
        private void guideAutoAgentia()
        {
            if (_listAgentia.Count <= 0)
            {
                return;
            }

            Vector3 exSpace = new Vector3(56 / 2f, 56 / 2f);

            Vector3 pos = _listAgentia[_listAgentia.Count - 1].rAutoIconPos;

            GuideInfos gidInfos = new GuideInfos("ui_guide_msg_autoAgentia_1");
            gidInfos.posType = GuidePos.LeftDown;
            gidInfos.opArea = new Vector3[]
            {
                pos + Vector3.up * 0.005f,
                exSpace
            };
            gidInfos.onOpSucc = (eventData) =>
            {
                Game_SaveLoad.setGuideComplete("_guide_autoAgentia");
            };

            Ui_Guide.showGuide(gidInfos, EInputAction.None);
        }

        /// <summary>
        /// True only when the skill at display position 0 is usable.
        /// </summary>
        public bool isSkillReady()
        {
            if (_sortSkills.Count < 1)
            {
                return false;
            }

            if (_sortSkills[0].canUse())
            {
                return true;
            }

            return false;
        }

        public bool hasSkill()
        {
            if (_sortSkills.Count < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the custom view and starts the automatic agentia check on every enable. The
        /// skill-type guide coroutine starts only outside Game_Level_TrialGround and while any of
        /// the four type guides is incomplete.
        /// </summary>
        private void OnEnable()
        {
            ui_btn_CloseCustomView();
            StartCoroutine(CheckAutoAgentia());
            if (!gameObject.activeInHierarchy)
                return;
            if (Game_Level.rwInst != null && Game_Level.rwInst is Game_Level_TrialGround)
            {
                return;
            }
            if (Game_SaveLoad.isGuideComplete("_guide_skillType_active", false) &&
                Game_SaveLoad.isGuideComplete("_guide_skillType_hold_auto", false) &&
                Game_SaveLoad.isGuideComplete("_guide_skillType_hold_ctrl", false) &&
                Game_SaveLoad.isGuideComplete("_guide_skillType_press", false)
                )
            {
                return;
            }

            StartCoroutine(checkSkillTypeGuide());

        }

        /// <summary>
        /// Walks the sorted skills, and for each icon type whose guide is not done, waits until no
        /// guide is open, time runs at 0.1 or more and the skill is usable. It then slows time and
        /// highlights that button. These waits chain the guides, because the next one waits for the
        /// previous guide's success handler to restore time.
        /// </summary>
        private IEnumerator checkSkillTypeGuide()
        {
            // One frame is skipped, so the first check happens on the frame after OnEnable.
            yield return null;

            if (!gameObject.activeInHierarchy)
            {
                yield break;
            }
            while (!Game_Level.rIsInLevel)
            {
                yield return new WaitForSeconds(0.3f);
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                yield break;
            }

            for (int i = 0; i < Const._playerSkillNum; i++)
            {
                Game_RoleSkill skill = _sortSkills.getVal(i, null);

                if (skill == null)
                {
                    continue;
                }

                Ui_Battle_SkillBtn btn = _btnSkillList[i];

                // The highlight area is 110 square, or 45 for versionType.埃尔托兰亚洲; buttons at
                // position 2 or later get LeftDown placement and the first two RightDown.
                Vector3 opPos = btn.transform.position + Vector3.up * 0.01f;
                Vector3 opWh = new Vector3(110, 110);

                if (Vals.Inst._versionType._curVersion == versionType.埃尔托兰亚洲)
                {
                    opWh = new Vector3(45f, 45f);
                }

                switch (skill.rSkillIconType)
                {
                    case eSkillIconType.normal:
                        break;
                    case eSkillIconType.active:
                        {
                            if (Game_SaveLoad.isGuideComplete("_guide_skillType_active", false))
                            {
                                break;
                            }

                            while (Ui_Guide.isInGuide() || Time.timeScale < 0.1f || !skill.canUse())
                            {
                                yield return new WaitForSeconds(0.1f);
                            }

                            if (!Game_Level.rIsInLevel)
                            {
                                yield break;
                            }

                            if (player == null)
                            {
                                yield break;
                            }

                            Game_ExFunc.timeScaleSet(0.0001f);
                            GuideInfos gidInfos = new GuideInfos("ui_guide_msg_hintSkill_active");
                            gidInfos.opArea = new Vector3[] { opPos, opWh };
                            gidInfos.posType = (i > 1 ? GuidePos.LeftDown : GuidePos.RightDown);
                            gidInfos.onOpSucc = (eventData) =>
                            {
                                Game_SaveLoad.setGuideComplete("_guide_skillType_active");
                                Game_ExFunc.timeScaleSet(1f);
                            };
                            Ui_Guide.showGuide(gidInfos, EInputAction.None);

                        }
                        break;
                    case eSkillIconType.press:
                        {
                            if (Game_SaveLoad.isGuideComplete("_guide_skillType_press", false))
                            {
                                break;
                            }

                            while (Ui_Guide.isInGuide() || Time.timeScale < 0.1f || !skill.canUse())
                            {
                                yield return new WaitForSeconds(0.1f);
                            }

                            if (!Game_Level.rIsInLevel)
                            {
                                yield break;
                            }

                            if (player == null)
                            {
                                yield break;
                            }

                            Game_ExFunc.timeScaleSet(0.0001f);
                            GuideInfos gidInfos = new GuideInfos("ui_guide_msg_hintSkill_press");
                            gidInfos.opArea = new Vector3[] { opPos, opWh };
                            gidInfos.posType = (i > 1 ? GuidePos.LeftDown : GuidePos.RightDown);
                            gidInfos.onOpSucc = (eventData) =>
                            {
                                Game_SaveLoad.setGuideComplete("_guide_skillType_press");
                                Game_ExFunc.timeScaleSet(1f);
                            };
                            Ui_Guide.showGuide(gidInfos, EInputAction.None);

                        }
                        break;
                    case eSkillIconType.hold:
                        {
                            // Hold skills have two separate guides, chosen by rSkillDirCtrl.
                            string guideType = skill.rSkillDirCtrl ? "_guide_skillType_hold_ctrl" : "_guide_skillType_hold_auto";
                            if (Game_SaveLoad.isGuideComplete(guideType, false))
                            {
                                break;
                            }

                            while (Ui_Guide.isInGuide() || Time.timeScale < 0.1f || !skill.canUse())
                            {
                                yield return new WaitForSeconds(0.1f);
                            }

                            if (!Game_Level.rIsInLevel)
                            {
                                yield break;
                            }

                            if (player == null)
                            {
                                yield break;
                            }

                            Game_ExFunc.timeScaleSet(0.0001f);
                            GuideInfos gidInfos = new GuideInfos(skill.rSkillDirCtrl ? "ui_guide_skillType_hold_ctrl" : "ui_guide_skillType_hold_auto");
                            gidInfos.opArea = new Vector3[] { opPos, opWh };
                            gidInfos.posType = (i > 1 ? GuidePos.LeftDown : GuidePos.RightDown);
                            gidInfos.onOpSucc = (eventData) =>
                            {
                                Game_SaveLoad.setGuideComplete(guideType);
                                Game_ExFunc.timeScaleSet(1f);
                            };
                            Ui_Guide.showGuide(gidInfos, EInputAction.None);
                        }
                        break;

                }
            }
        }
    }
}
