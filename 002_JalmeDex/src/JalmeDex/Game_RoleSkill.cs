using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using System;
using Sirenix.OdinInspector;
namespace JalmeDex
{
    public abstract partial class Game_RoleSkill : Game_Cell, IGame_Role_SpStatusProp
    {
        /// <summary>
        /// Display name; when it is empty rGameName falls back to the object's own name.
        /// </summary>
        [SerializeField] string _gameName;
        /// <summary>
        /// Description text; when it is empty rDesc returns the object name with "_des" appended.
        /// </summary>
        [SerializeField] [Multiline] string _desc;
        [SerializeField] Sprite _icon;
        /// <summary>
        /// Any value other than the enum's zero makes init add the skill as a cell on its role and
        /// unInit remove it, and lets onMsg handle skill messages; passvie skills answer with
        /// use(), any other type with sp_affect.
        /// </summary>
        [SerializeField] eRoleSkillType _skillType;
        public int _spSortOrder;
        /// <summary>
        /// Chooses whether calculateSkillSpd scales the animation by attack speed (use_atkSpd) or
        /// by cast speed (any other value).
        /// </summary>
        [SerializeField] public eRoleSkill_AniScaleType _aniScaleType;
        [SerializeField] eSkillIconType _skillIconType;

        [SerializeField] bool _skillDirCtrl; //技能方向操作
        [SerializeField] bool _showSubBtn; //展示附加技能键
        [SerializeField] bool _allTheInvincible; //是否解除松手技能
        public bool _forceAction;
        /// <summary>
        /// When set, isManaOk treats the cost as zero and costMana charges no mana, HP or rage,
        /// although costMana still drains thunder power for atkThunder skills before it reaches the
        /// cost.
        /// </summary>
        public bool _skillNoCost;
        /// <summary>
        /// Space-separated tag words for this skill; rRuneTypeAllowed extends them with
        /// rRuneTypeAllowedEx, and other code tests words such as summon, aoe, variant and
        /// cast_wait against the combined string.
        /// </summary>
        [SerializeField] string _runeTypeAllowed = "go form type";
        /// <summary>
        /// Rune prefabs this skill refuses; rRuneDontAllowed joins their loaded names.
        /// </summary>
        [SerializeField] protected RefGameObject[] _runeDontAllowed;
        /// <summary>
        /// Per-skill overrides written over a clone of Vals.Inst._defSkillProps to form the start
        /// data, both in rStartData and in the UI path of getCalData.
        /// </summary>
        [SerializeField] public Game_RoleSkill_Property[] _initData;
        /// <summary>
        /// Per-level increments: setRuneData applies each mod against start data with its value
        /// multiplied by the final power.
        /// </summary>
        [SerializeField] Game_RoleSkill_PropMod[] _upgradeData;
        /// <summary>
        /// Cached start data, rebuilt by rStartData whenever it is null or empty; setRuneData
        /// leaves it alone.
        /// </summary>
        Game_RoleSkill_Property[] _startData;
        /// <summary>
        /// Start data plus rune mods and power upgrades. setRuneData sets it to null so rBaseData
        /// clones start data again; the cooldown countdown zCd is kept here rather than in run
        /// data.
        /// </summary>
        protected Game_RoleSkill_Property[] _baseData;
        /// <summary>
        /// Serialized runtime mods; setRuneData seeds _rtModSet from them before the runes add
        /// theirs.
        /// </summary>
        [SerializeField] Game_RoleSkill_RtMod[] _rtMod;
        [SerializeField] Game_RoleSkill_RtSkillMod[] _rtSkillMod;
        [SerializeField] Game_RoleSkill_HitPower[] _hitPower;
        [SerializeField] Game_RoleSkill_HitPower[] _hitPower_dead;
        /// <summary>
        /// Kill element when no element rune is fitted; rKillType prefers fire, ice, thunder or
        /// poison runes, while getRepHitFx always uses this serialized value.
        /// </summary>
        [SerializeField] public eKillType _killType;
        [SerializeField] Vector3 _hitTimeCtrl;
        [SerializeField] AnimationCurve _hitTimeCurve;

        #region glb affect type
        /// <summary>
        /// The fields below take effect when this skill is one of a role's runtime passive skills:
        /// processRtPassiveSkillAffect and getEquipShowData then apply _glbSkillData to the role's
        /// other skills that pass the affect-type and equip-type filters.
        /// </summary>
        [Header("---glb affect---")]
        [SerializeField]
        protected string _glbAffectType =
            "hero_weapon hero_equip legacy_weapon legacy_equip hero_skill monster_skill common_rt"; // no number is common
        /// <summary>
        /// Equipment subtype words; when set, a target skill is affected only if the equipment it
        /// came from (its own rwFromItemData, else its mother skill's) has a matching rSubType.
        /// </summary>
        [SerializeField] protected string _glbEquipType; // null is none
        /// <summary>
        /// Global mods applied by glbSkillAffect with values scaled by power; a passive whose array
        /// is empty is skipped outright by both filtering loops.
        /// </summary>
        [SerializeField] protected Game_RoleSkill_PropMod[] _glbSkillData;
        [SerializeField] protected Game_RoleBuff_Mod[]      _glbBuffMod;
        /// <summary>
        /// Tags a bound passive lends to the skills it affects: each one missing from both
        /// _runeTypeAllowed and rRuneTypeAllowedEx is added to rRuneTypeAllowedEx for the current
        /// frame.
        /// </summary>
        [SerializeField] string[] _bindSkillAddRuneType;
        #endregion

        #region role data

        [Header("---role affect---")]
        [SerializeField] Game_Role_PropMod[] _initRoleDataMod;
        /// <summary>
        /// Per-level role mods; setRuneData adds each value times power to the entry of the same
        /// property type found in rRoleDataMod.
        /// </summary>
        [SerializeField] Game_Role_PropMod[] _upgradeRoleDataMod;
        /// <summary>
        /// Working copy built lazily by rRoleDataMod and dropped by setRuneData, so it is rebuilt
        /// before upgrades are added to it.
        /// </summary>
        Game_Role_PropMod[] _roleDataMod;
        #endregion

        #region buffs
        [Header("---buff---")]
        [SerializeField] protected RefGameObject[] _initBuffsOnHit;
        /// <summary>
        /// Chance gate for callBuffsOnHit: zero or less always passes, otherwise the buffs go out
        /// only when a random value in 0..1 is not above it, so 0.3 lets about three hits in ten
        /// through.
        /// </summary>
        [SerializeField] float _rateHasInitBuffOnHit;
        /// <summary>
        /// Buffs put on the caster when it casts; callBuffsOnCast gives only these the buff_time
        /// duration.
        /// </summary>
        [SerializeField] protected RefGameObject[] _initBuffsOnCast;
        /// <summary>
        /// Chance gate for callBuffsOnCast, read the same way as _rateHasInitBuffOnHit.
        /// </summary>
        [SerializeField] float _rateHasInitBuffOnCast;
        /// <summary>
        /// Entries applied by callBuffsBeforeHit, each with its own chance and a choice of caster
        /// or target.
        /// </summary>
        [SerializeField] protected Game_RoleSkill_BuffBeforeHit[] _initBuffsBeforeHit;
        /// <summary>
        /// Working set of on-hit buff prefabs from the initial list and from runes; setRuneData
        /// nulls and refills it.
        /// </summary>
        HashSet<GameObject> _buffsOnHit;
        /// <summary>
        /// Creates the set on demand and then merges in the mother skill's on-hit buffs on every
        /// read; merged entries stay until setRuneData drops the set.
        /// </summary>
        public HashSet<GameObject> rBuffsOnHit
        {
            get
            {
                if (_buffsOnHit == null)
                {
                    _buffsOnHit = new HashSet<GameObject>();
                }
                //判断上一个技能
                if (rwMotherSkill && rwMotherSkill.rBuffsOnHit != null)
                {
                    foreach(GameObject buffOnHit in rwMotherSkill.rBuffsOnHit)
                    {
                        if(!_buffsOnHit.Contains(buffOnHit))
                            _buffsOnHit.Add(buffOnHit);
                    }
                }
                return _buffsOnHit;
            }
        }
        /// <summary>
        /// On-cast buff prefabs from the initial list and from runes; it is not merged with the
        /// mother skill's, because callBuffsOnCast hands the whole call to the mother instead.
        /// </summary>
        HashSet<GameObject> _buffsOnCast;
        #endregion
        #region rune support
        [SerializeField] protected int               _replaceBaseSkillOrder;
        public int rReplaceBaseSkillOrder
        {
            get
            {
                return _replaceBaseSkillOrder;
            }
        }

        public Game_RoleSkill_PropMod[]                    rUpgradeData
        {
            get
            {
                return _upgradeData;
            }
        }
        /// <summary>
        /// Runtime mods applied around each hit by calculateSkillRtMod; filled by setRuneData,
        /// spell sub-runes and addRtMod.
        /// </summary>
        HashSet<Game_RoleSkill_RtMod> _rtModSet;
        /// <summary>
        /// Returns the mother skill's set instead of this one whenever the mother has a non-null
        /// set, so a child with a mother sees only the mother's mods, not a merge of both.
        /// </summary>
        public HashSet<Game_RoleSkill_RtMod> rRtModSet {
            get {//判断上一个技能
                if (rwMotherSkill && rwMotherSkill.rRtModSet != null)
                {
                    return rwMotherSkill.rRtModSet;
                }
                return _rtModSet;
            }
        }
        /// <summary>
        /// Runtime skill mods, the data-only counterpart of _rtModSet, seeded from _rtSkillMod and
        /// changed by addRtSkillMod and removeRtSkillMod.
        /// </summary>
        HashSet<Game_RoleSkill_RtSkillMod> _rtSkillModSet;

        /// <summary>
        /// Defers to the mother skill's set in the same all-or-nothing way as rRtModSet.
        /// </summary>
        public HashSet<Game_RoleSkill_RtSkillMod> rRtSkillModSet
        {
            get
            {//判断上一个技能
                if (rwMotherSkill && rwMotherSkill.rRtSkillModSet != null)
                {
                    return rwMotherSkill.rRtSkillModSet;
                }
                return _rtSkillModSet;
            }
        }
        #endregion

        #region ex : hit fx color , del skill dmg 0 , set skill times ...
        [Header("////////")]
        [SerializeField] bool _dontShowDamage0;
        [SerializeField] bool _isAtkAddElementalBuff;
        /// <summary>
        /// Index into Vals.Inst._damageColor used by rHitColor when no element rune is fitted.
        /// </summary>
        int _damageColorIndex;

        #region ex
        public bool rIsAtkAddElementalBuff
        {
            get
            {
                return _isAtkAddElementalBuff;
            }
        }
        /// <summary>
        /// 具体计算技能伤害的时候动态调整用的伤害系数
        /// </summary>
        public float rwDamageMul
        {
            get;
            set;
        } = 1;
        #endregion

        #region skillProp Display
        [SerializeField] eRoleSkillPropType[] _propDesc;
        public eRoleSkillPropType[] rPropDesc
        {
            get
            {
                return _propDesc;
            }
        }
        #endregion

        #endregion
        #region for ui display
        /// <summary>
        /// Scratch arrays for the UI calculation; they are static, so every skill shares them, and
        /// each getCalData call replaces them with new clones.
        /// </summary>
        static Game_RoleSkill_Property[] _calStartData;
        static Game_RoleSkill_Property[] _calBaseData;
        /// <summary>
        /// Recomputes start and base data for a rune list in the static arrays only, leaving this
        /// skill's own arrays untouched. Each rune string is split on '+': part 0 names the rune
        /// prefab and part 2 is the level, with 1 passed to getVal as the fallback, so "abc+0+2"
        /// means rune abc at level 2. Each rune's skill mods at that level are applied against the
        /// start data.
        /// </summary>
        public Game_RoleSkill_Property[] getCalData(string[] runes)
        {
            _calStartData = Vals.Inst._defSkillProps.Clone() as Game_RoleSkill_Property[];
            for (int i = 0, n = _initData.Length; i < n; i++)
            {
                Game_RoleSkill_Property val = _initData[i];
                _calStartData.setProp(val._type, val._val);
            }
            // Base data starts as a second clone so rune mods can be applied relative to the
            // untouched start data.
            _calBaseData = _calStartData.Clone() as Game_RoleSkill_Property[];
            for (int i = 0; i < runes.Length; i++)
            {
                string val = runes[i];
                if (val.isNull()) continue;
                string[] vals = val.Split('+');
                string valVal = vals[0];
                int level = vals.getVal<int>(2, 1);
                Game_ItemRune rune = Game_Item.getPfb(valVal) as Game_ItemRune;
                // A rune is applied only when its entry 0 exists, and then its entry at the parsed
                // level supplies the mods.
                if(rune != null && rune[0] != null)
                {
                    foreach (var mod in rune[level]._skillDataMod)
                    {
                        _calBaseData.mod(_calStartData, mod._op, mod._prop._type, mod._prop._val);
                    }
                }
            }

            return _calBaseData;
        }

        /// <summary>
        /// Result of the latest getEquipShowData call, another static shared by every skill.
        /// </summary>
        static Game_RoleSkill_Property[] _calShowData;
        /// <summary>
        /// Builds the property set shown for an item's skill in the UI. It falls back to the
        /// level's player as owner when no role was set and to the item string's parsed data when
        /// rwFromItemData is null, and both fallbacks stay on the instance. An unequipped item gets
        /// only its slot-unlock random props through spProcessSlotProp; an equipped one gets every
        /// runtime passive skill of the role, filtered the same way as in
        /// processRtPassiveSkillAffect. Runtime mods are applied last.
        /// </summary>
        public Game_RoleSkill_Property[] getEquipShowData(string[] runes, string itemStr)
        {
            if (_role == null)
                _role = Game_Level.rwInst.rPlayer;
            getCalData(runes);
            _calShowData = _calBaseData.Clone() as Game_RoleSkill_Property[];

            // isEquiped returns -1 for an item that is not equipped.
            bool isEquip = Game_SaveLoad.isEquiped(itemStr) != -1;

            if (rwFromItemData == null)
                rwFromItemData = Ex.toItemData(itemStr);   // fix 详情界面物品属性

            if (!isEquip)
                spProcessSlotProp(itemStr);

            else
            {
                //根据Equip类型排除不适用的RuneRtMod:  rune_doll_wood_xx
                if (_role.rRtPassiveSkills != null)
                    foreach (var val in _role.rRtPassiveSkills)
                    {
                        var skill = val.Value;
                        // Same filter chain as processRtPassiveSkillAffect: a passive needs global
                        // data, matching affect tags, a matching equipment subtype when it names
                        // one, passing static conditions and, if it is bound, a bind that covers
                        // this skill.
                        if (skill == null || skill._glbSkillData.Length < 1) continue;
                        if (skill._glbAffectType.isNotNull())
                        {
                            if (!rRuneTypeAllowed.containWords(skill._glbAffectType, ' ')) continue;
                        }
                        if (skill._glbEquipType.isNotNull())
                        {
                            string[] itemData = null;
                            if (rwFromItemData != null)
                                itemData = rwFromItemData;
                            else
                            {
                                if (rwMotherSkill != null && rwMotherSkill.rwFromItemData != null)
                                    itemData = rwMotherSkill.rwFromItemData;
                            }
                            // A passive that names an equipment subtype is skipped when neither
                            // this skill nor its mother carries item data.
                            if (itemData == null || (!(Game_Item.getPfb(itemData[0]) as Game_ItemEquip).rSubType.containWords(skill._glbEquipType, ' '))) continue;
                        }

                        if (skill.isStaticConditionOk())
                        {
                            if (skill.hasBindSkill())
                            {
                                if(!skill.checkBindSkill(this))continue;
                                //发射物不记录等级，技能列表记录等级，故需检查Bind技能并添加附属等级
                                int lv = skill.getBindSkillPower(this);
                                // Bound passives take the bound level as their power before their
                                // global mods are scaled; -1 from getBindSkillPower means no bound
                                // level and leaves power unchanged.
                                if(lv>=0 ) skill.rRunData.setProp( eRoleSkillPropType.power,   lv, false);
                            }
                            // Writes into the static show data, with the static base data as the
                            // reference for relative ops.
                            skill.glbSkillAffect(_calShowData, _calBaseData);
                            //计算全局Skill ShowData
                        }
                    }
            }
            // Runtime mods are applied with the role as caster and no target.
            calculateSkillRtMod(this, _calShowData, _role, null);
            return _calShowData;
        }

        /// <summary>
        /// Applies an unequipped item's slot-unlock random props to the show data.
        /// rwFromItemData[1] is parsed as the equipment save; each random prop whose field 1 names
        /// one of the two slot props becomes a passive skill at a level derived from fields 0, 3
        /// and 4. That passive is registered on the role under "{equip id}_{skill name}", applied
        /// with glbSkillAffect, and then cleared by setting the same key to no skill and level 0.
        /// </summary>
        private void spProcessSlotProp(string itemStr)
        {
            rwFromItemData = Ex.toItemData(itemStr);
            //找到裝備隨機屬性書
            Game_ItemEquip_Save equipSave = Game_ItemEquip_Save.loadStr(rwFromItemData[1]);
            // Items without random props add nothing.
            if (!equipSave.hasRandProps()) return;
            //兑换技能
            foreach (var val in equipSave.getRandProps())
            {
                var name = val.getVal<string>(1, "");
                //假如属性是legacy槽位 即没有解锁legacy已被隐藏的属性
                if (name != "random_equipSlotsUnlockEarly" && name != "random_equipSlotsUp") continue;

                Game_RoleSkill p = Game_RoleSkill.getPfb(name);

                int lv = Vals.Inst.getItemRandProp(val.getVal<string>(0, "")).getRateValI(val.getVal<float>(4, 0), val.getVal<int>(3, 0));
                var lockid = string.Format("{0}_{1}", equipSave._id, p.name);

                // The instance returned by setPassiveSkill, not the loaded prefab, is the one
                // applied.
                p = _role.setPassiveSkill(lockid, p.name, null, lv);
                p.glbSkillAffect(_calShowData, _calBaseData);
                _role.setPassiveSkill(lockid, null, null, 0);
            }
        }

        #endregion
        #region pre process : make animation, summon, sing, run round track set etc ...
        /// <summary>
        /// Settings read by checkUseCondition and its helpers: search range, target team, range
        /// check, HP-rate window, element charges and target filters.
        /// </summary>
        [SerializeField] Game_RoleSkill_UseCondition _useCondition;
        /// <summary>
        /// Action skills must override coAction and stopAction; the base versions throw for them.
        /// </summary>
        public abstract bool isActionSkill();
        public abstract bool canUse();
        /// <summary>
        /// onMsg passes the raw message as msgData when it triggers a passive skill; coAutoCast and
        /// coCheckAutoOpenActive call this with no arguments.
        /// </summary>
        public abstract bool use(bool isKeyDown = true, params object[] msgData);

        /// <summary>
        /// Loads a skill prefab from "pfb/skill/" plus the name. Empty names and names that
        /// RtEquipUtil recognises as a role property type give null instead of a load.
        /// </summary>
        public static Game_RoleSkill getPfb(string pfbName)
        {
            if (string.IsNullOrEmpty(pfbName)) return null;
            // legacy mask and subskill types no needed to change CommonCode
            eRolePropType rptype;
            if (RtEquipUtil.TryGetRolePropType(pfbName, out rptype)) return null;
            return ResLoader.Load<Game_RoleSkill>(string.Format("pfb/skill/{0}", pfbName));
        }

        protected RandRefPack _rwSummonPfb;
        /// <summary>
        /// Resolves what this skill summons. An explicitly set value wins; otherwise entry 0 of the
        /// Game_RoleSkillEvt_Summon component on the same object decides. A ghost or summoned-sword
        /// prefab is unwrapped into a new single-entry pack holding its entity prefab, a prefab
        /// that is itself a Game_Role returns the event's own pack, and anything else, an empty
        /// list or no component gives null. The unwrapped pack is built anew on every read.
        /// </summary>
        public virtual RandRefPack rwSummonPfb
        {
            get
            {
                if(_rwSummonPfb != null)
                {
                    return _rwSummonPfb;
                }
                Game_RoleSkillEvt_Summon evt = GetComponent<Game_RoleSkillEvt_Summon>();
                if(evt != null)
                {
                    if (evt.rwSummonPfb._refList.Length == 0) return null;
                    if (evt.rwSummonPfb._refList[0]._objType.loaded.GetComponent<Game_RoleSkill_GhostAtk_ghost>())
                    {
                        RandRefPack pack = new RandRefPack();
                        pack._refList = new RandRef[] { new RandRef() };
                        pack._refList[0]._objType = evt.rwSummonPfb._refList[0]._objType.loaded.GetComponent<Game_RoleSkill_GhostAtk_ghost>()._entityPfb;
                        return pack;
                    }
                    else if (evt.rwSummonPfb._refList[0]._objType.loaded.GetComponent<Game_RoleSkill_SummonSword_sword>())
                    {
                        //替换为直接召唤怪
                        RandRefPack pack = new RandRefPack();
                        pack._refList = new RandRef[] { new RandRef() };
                        pack._refList[0]._objType = evt.rwSummonPfb._refList[0]._objType.loaded.GetComponent<Game_RoleSkill_SummonSword_sword>()._entityPfb;
                        return pack;
                    }
                    else if (evt.rwSummonPfb._refList[0]._objType.loaded.GetComponent<Game_Role>())
                    {
                        return evt.rwSummonPfb;
                    }
                }
                return null;
            }
            set
            {
                _rwSummonPfb = value;
            }
        }
        /// <summary>
        /// Layer of the owning role, cached by init and refreshed by defCheckCondition, which uses
        /// it to tell same-layer roles from others.
        /// </summary>
        protected int rwRoleLayer { get; set; }
        /// <summary>
        /// Binds the skill to its role. Later members dereference _role freely, so this must run
        /// before run data, costs, conditions or summons are touched. Each IGame_Condition
        /// component on the object is initialised with the role and this skill, and that component
        /// list feeds both the static and the runtime condition checks.
        /// </summary>
        public virtual void init(Game_Role role)
        {
            _role = role;
            rwRoleLayer = _role.gameObject.layer;
            if(_skillType != 0)
                _role.addCell(this);

            _conList = GetComponents<IGame_Condition>();
            foreach (var con in _conList)
            {
                con.init(role, this);
            }
            _useConditionList = GetComponents<IGame_RoleSkill_UseCondition>();
        }
        /// <summary>
        /// Drops the cell registration that init made, then deletes every totem, trap or portal
        /// this skill still tracks.
        /// </summary>
        public virtual void unInit()
        {
            if(_skillType != 0)
                _role.removeCell(this);

            delTotemTrapPortal();
        }
        #endregion
        #region generator infomation - name desc ect ...
        
        public Game_Role rRole
        {
            get
            {
                return _role;
            }
        }
        /// <summary>
        /// The target the owner's AI is currently after; null without a role or an AI.
        /// </summary>
        public Game_Role rCurTarget_logic
        {
            get
            {
                return (_role == null || _role.rAi == null) ? null : _role.rAi.rwTarget;
            }
        }
        /// <summary>
        /// A destroyed skill compares equal to null under Unity's object equality, which gives
        /// "None Skill" rather than a name lookup.
        /// </summary>
        public string rGameName
        {
            get
            {
                if (string.IsNullOrEmpty(_gameName))
                {
                    if (this == null)
                        return "None Skill";
                    return base.name;
                }
                return _gameName;
            }
        }

        public string rDesc
        {
            get
            {
                if (string.IsNullOrEmpty(_desc))
                {
                    if (this == null)
                        return "None Skill";
                    return base.name + "_des";
                }
                return _desc;
            }
        }
        public eRoleSkillType rSkillType
        {
            get
            {
                return _skillType;
            }
        }

        public eSkillIconType rSkillIconType
        {
            get
            {
                return _skillIconType;
            }
        }

        /// <summary>
        /// Forces direction control on when the role's global "pressSkillMove" value is above 0.01
        /// and the skill carries the cast_wait tag; otherwise the serialized flag decides.
        /// </summary>
        public bool rSkillDirCtrl
        {
            get
            {
                if(_role && Game_GlbRtData.rGlbRoleConditionData(_role, "pressSkillMove") > 0.01f && rRuneTypeAllowed.hasMatchWords("cast_wait", ' '))
                {
                    return true;
                }
                return _skillDirCtrl;
            }
        }
        public bool rShowSubBtn
        {
            get
            {
                return _showSubBtn;
            }
        }
        public bool rAllTheInvincible
        {
            get
            {
                return _allTheInvincible;
            }
        }
        /// <summary>
        /// Extra tags rebuilt each frame by processRtPassiveSkillAffect from bound passives'
        /// _bindSkillAddRuneType.
        /// </summary>
        public List<string> rRuneTypeAllowedEx = new List<string>() { };
        /// <summary>
        /// Joins the serialized tags with the extra ones, space-separated: "a b" plus ["c"] gives
        /// "a b c". A new string is built on every read.
        /// </summary>
        public string rRuneTypeAllowed
        {
            get
            {
                string runePack = _runeTypeAllowed;
                foreach (var val in rRuneTypeAllowedEx)
                {
                    runePack += " " + val;
                }
                return runePack;
            }
        }
        /// <summary>
        /// Lists the names of the refused rune prefabs, each followed by a space; an empty or null
        /// array gives "", and a missing reference is logged and left out.
        /// </summary>
        public string    rRuneDontAllowed
        {
            get
            {
                string runePack = "";
                if (_runeDontAllowed == null || _runeDontAllowed.Length < 1) return runePack;
                foreach (var val in _runeDontAllowed)
                {
                    if (val.loaded != null)
                    {
                        runePack += val.loaded.name + " ";
                    }
                    else
                        Debug.LogError(name + "的runeDontAllowed中存在空引用！请检查本地资源！");
                }
                return runePack;
            }
        }
        /// <summary>
        /// Skill this one derives from. When set, on-hit buffs merge in from it, runtime mod sets
        /// and cast buffs come from it, fx replacements prefer its answer, and bind checks use its
        /// name and item data.
        /// </summary>
        public Game_RoleSkill rwMotherSkill { get; set; }

        public Game_RoleSkill_HitPower[] rHitPower
        {
            get
            {
                return _hitPower;
            }
        }
        public Game_RoleSkill_HitPower[] rHitPower_Dead
        {
            get
            {
                return _hitPower_dead;
            }
        }
        /// <summary>
        /// Element runes override the serialized kind in the fixed order fire, ice, thunder,
        /// poison, so a skill fitted with both ice and fire runes counts as fire.
        /// </summary>
        public eKillType rKillType
        {
            get
            {
                if (_runes != null)
                {
                    string[] runes = _runes as string[];
                    if (runes.containWord("rune_element_fire")) return eKillType.fire;
                    if (runes.containWord("rune_element_ice")) return eKillType.ice  ;
                    if (runes.containWord("rune_element_thunder")) return eKillType.thunder   ;
                    if (runes.containWord("rune_element_poison")) return eKillType.poison   ;
                }
                return _killType;
            }
        }
        public Vector3 rHitTimeCtrl
        {
            get
            {
                return Vector3.zero;
            }
        }
        public AnimationCurve rHitTimeCurve
        {
            get
            {
                return _hitTimeCurve;
            }
        }
        /// <summary>
        /// Saved item data for the equipment this skill comes from: entry 0 names the item prefab,
        /// and entry 1 is the equipment save string parsed by Game_ItemEquip_Save.loadStr.
        /// </summary>
        public string[] rwFromItemData { get; set; }  //itemSave

        public int rwFromItemQuality { get; set; }   // 需求通过 技能/发射物 后去装备品质

        /// <summary>
        /// Icon looked up once from the source item prefab and then kept.
        /// </summary>
        [NonSerialized] Sprite _rtIcon;
        /// <summary>
        /// Prefers the source item's icon whenever item data is set, else the serialized icon.
        /// </summary>
        public Sprite rtIcon 
            {
            get
            {
                if(rwFromItemData != null)
                {
                    if(_rtIcon == null)
                    {
                        Game_Item item = Game_Item.getPfb(rwFromItemData[0]);
                        _rtIcon = item.rIcon;
                    }
                    return  _rtIcon;
                }
                else
                    return _icon;
            }
        }

        /// <summary>
        /// Parent skill; getCD and cdReset take the cooldown from its run data, and getRepFx
        /// prefers its replacement.
        /// </summary>
        protected Game_RoleSkill _parentSkill;
        public Game_RoleSkill rwParentSkill
        {
            set {   _parentSkill = value; }
            get {   return _parentSkill; }
        }

        /// <summary>
        /// Summons made by this skill, filled lazily by rSummonRoleList.
        /// </summary>
        protected LinkedList<Game_Role> _summonRoleList;
        /// <summary>
        /// Reports 0 without building the list when it has never been built.
        /// </summary>
        public int rSummonRoleCount
        {
            get
            {
                if (_summonRoleList == null)
                    return 0;
                return rSummonRoleList.Count;
            }
        }
        /// <summary>
        /// On first read, collects the role's summons whose rwSummonSkillName equals this object's
        /// name. Later reads drop null or destroyed entries only from the head of the list.
        /// </summary>
        public LinkedList<Game_Role> rSummonRoleList
        {
            get
            {
                if (_summonRoleList == null)
                {
                    _summonRoleList = new LinkedList<Game_Role>();
                    foreach (var role in _role.getRoleTeam(eRoleType.summon))
                    {
                        if(role.rwSummonSkillName == this.name)
                            _summonRoleList.AddLast(role);
                    }
                }
                else if (_summonRoleList.Count > 0)
                    while (_summonRoleList.First != null && (_summonRoleList.First.Value == null))
                        _summonRoleList.RemoveFirst();
                return _summonRoleList;
            }
        }
        #endregion
        #region keep mana
        /// <summary>
        /// 聖環 對應魔力回復
        /// </summary>
        public void keepMana()
        {
            // Adds this skill's manaKeep to the role's kept amount in the resource manaCostSwitch
            // selects: 0 reserves mana, other values below 100 reserve HP, and 100 or more reserve
            // rage. isManaOk later refuses a keep skill whose share would push the kept total past
            // 1: with 0.6 already kept, a share of 0.5 is refused.
            int switchType = _role.getFData().getPropInt(eRolePropType.manaCostSwitch);
            if (_runData == null) return;
            float keepVal = _runData.getProp( eRoleSkillPropType.manaKeep);
            if (keepVal > 0)
            {
                if (switchType == 0)//消耗魔力
                    _role.getFData().mod(_role.rBaseData, eOp.add, eRolePropType.keepMana, keepVal, true, _role);
                else
                    if (switchType < 100)//消耗血量
                    _role.getFData().mod(_role.rBaseData, eOp.add, eRolePropType.keepHp, keepVal, true, _role);
                else //暴怒
                    _role.getFData().mod(_role.rBaseData, eOp.add, eRolePropType.keepAngry, keepVal, true, _role);
            }
        }
        #endregion
        #region for cell
        /// <summary>
        /// Default for skills without an active toggle; isManaOk, coSwitchGetEC and costMana read
        /// it.
        /// </summary>
        public virtual bool                               isActived()
        {
            return false;
        }
        public virtual float                              getReadyAmount()
        {
            return 0f;
        }
        #endregion

        #region skill data 一类数据进行封装
        #region start base rune run data

        /// <summary>
        /// Default property table with _initData written over it, rebuilt when missing or empty.
        /// </summary>
        public Game_RoleSkill_Property[] rStartData
        {
            get
            {
                if (_startData == null || _startData.Length == 0)
                {
                    _startData = Vals.Inst._defSkillProps.Clone() as Game_RoleSkill_Property[];
                    for (int i = 0, n = _initData.Length; i < n; i++)
                    {
                        Game_RoleSkill_Property val = _initData[i];
                        _startData.setProp(val._type, val._val);
                    }
                }
                return _startData;
            }
        }

        /// <summary>
        /// Lazily cloned from start data; setRuneData nulls it and then rebuilds it through this
        /// getter.
        /// </summary>
        public Game_RoleSkill_Property[] rBaseData
        {
            get
            {
                if (_baseData == null)
                    _baseData = rStartData.Clone() as Game_RoleSkill_Property[];
                return _baseData;
            }
        }

        /// <summary>
        /// Recomputes run data at most once per frame and then serves the cached array. The reset
        /// flag is cleared first, so the first processor that calls resetRunData copies base data
        /// once and every later processor adds on top of that copy instead of restarting. When no
        /// processor reset anything and run data was never built, base data itself is returned, so
        /// a write through rRunData then lands in base data.
        /// </summary>
        public Game_RoleSkill_Property[] rRunData
        {
            get
            {
                if (_runDataUpdatedFrame != Time.frameCount)
                {
                    _runDataUpdatedFrame = Time.frameCount;
                    _runDataReseted = false;
                    processRtPassiveSkillAffect();
                    processSummonRunData();
                    processSpell(); // only check once per frame
                }
                return _runData ?? rBaseData;
            }
        }
        #endregion
        /// <summary>
        /// Applies spell sub-runes produced by coSpell. Only sub-runes whose name contains
        /// spellSubRuneName count, and their skill mods are scaled by Game_Event.spellTime, so an
        /// add mod of 0.1 after a 2.5 second sing adds 0.25. Their runtime mods, buffs and fx
        /// replacements go into the same sets and table that setRuneData fills; because those are
        /// sets or keyed entries, repeating this every frame adds no duplicates.
        /// </summary>
        void processSpell()
        {
            if (_subRunes.Count < 1) return;
            resetRunData();

            for (int j = 0; j < _subRunes.Count; j++)
            {
                string val = _subRunes[j];
                if (val.isNull()) continue;
                string[] vals = val.Split('+');
                string valVal = vals[0];

                if (valVal.Contains(spellSubRuneName))
                {
                    int level = vals.getVal<int>(2, 1);
                    Game_ItemRune rune = Game_Item.getPfb(valVal) as Game_ItemRune;
                    if (rune == null)
                    {
                        ("no rune:" + valVal).log(Color.red, "");
                    }
                    else
                    {
                        if (rune[0] != null)
                        {
                            foreach (var mod in rune[level]._skillDataMod)
                            {
                                _runData.mod(rStartData, mod._op, mod._prop._type, mod._prop._val * Game_Event.spellTime);
                            }
                            if (rune[level]._rtMod != null && rune[level]._rtMod.Length > 0)
                            {
                                if (_rtModSet == null) _rtModSet = new HashSet<Game_RoleSkill_RtMod>();
                                foreach (Game_RoleSkill_RtMod rtMod in rune[level]._rtMod)
                                {
                                    _rtModSet.Add(rtMod);
                                }
                            }
                        }


                        GameObject buffOnHit = rune.rBuffOnHit.loaded;
                        if (buffOnHit != null)
                        {
                            if (_buffsOnHit == null) _buffsOnHit = new HashSet<GameObject>();
                            _buffsOnHit.Add(buffOnHit);
                        }
                        GameObject buffOnCast = rune.rBuffOnCast.loaded;
                        if (buffOnCast != null)
                        {
                            if (_buffsOnCast == null) _buffsOnCast = new HashSet<GameObject>();
                            _buffsOnCast.Add(buffOnCast);
                        }

                        FxReplace[] fxReps = rune.rFxRep;
                        if (fxReps.Length > 0)
                        {
                            if (_fxRep == null) _fxRep = new Hashtable(8);
                            foreach (FxReplace fxRep in fxReps)
                            {
                                if (fxRep._oriFx.rResName.isNotNull())
                                {
                                    _fxRep[fxRep._oriFx.rResName] = fxRep._repFx;
                                }
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Scratch copy onHit uses to restore run data after runtime mods; allocated from the
        /// defaults on first need.
        /// </summary>
        [NonSerialized] public Game_RoleSkill_Property[] _backupData;
        /// <summary>
        /// Raises run data with the role's runtime passive skills. The extra tag list is cleared
        /// first and rebuilt during the loop, so tags added by a bound passive are already visible
        /// to the affect-type checks of passives later in the same loop. Afterwards the source
        /// item's level times equipPowerUpAtkMRoleRate is added to atkM_roleRate: level 20 with
        /// rate 0.05 adds 1.
        /// </summary>
        void processRtPassiveSkillAffect()
        {
            if (_role.rRtPassiveSkills == null) return;
            resetRunData();
            rRuneTypeAllowedEx.Clear();
            //根据Equip类型排除不适用的RuneRtMod:  rune_doll_wood_xx
            foreach (var val in _role.rRtPassiveSkills)
            {
                var skill = val.Value;
                if (skill == null || skill._glbSkillData.Length < 1) continue;
                if (skill._glbAffectType.isNotNull())
                {
                    // A passive with affect tags is skipped unless this skill's combined tags
                    // contain them.
                    if (!rRuneTypeAllowed.containWords(skill._glbAffectType, ' ')) continue;
                }
                if (skill._glbEquipType.isNotNull())
                {
                    string[] itemData = null;
                    if (rwFromItemData != null)
                        itemData = rwFromItemData;
                    else
                    {
                        if (rwMotherSkill != null && rwMotherSkill.rwFromItemData != null)
                            itemData = rwMotherSkill.rwFromItemData;
                    }
                    if (itemData == null || (!(Game_Item.getPfb(itemData[0]) as Game_ItemEquip).rSubType.containWords(skill._glbEquipType, ' '))) continue;
                }

                if (skill.isStaticConditionOk())
                {
                    if (skill.hasBindSkill())
                    {
                        if (!skill.checkBindSkill(this)) continue;
                        //发射物不记录等级，技能列表记录等级，故需检查Bind技能并添加附属等级
                        int lv = skill.getBindSkillPower(this);
                        if (lv >= 0) skill.rRunData.setProp(eRoleSkillPropType.power, lv, false);
                        if(skill._bindSkillAddRuneType != null)
                        {
                            foreach (var item in skill._bindSkillAddRuneType)
                            {
                                if (!rRuneTypeAllowedEx.Contains(item) &&
                                    !_runeTypeAllowed.containWords(item, ' '))
                                    rRuneTypeAllowedEx.Add(item);
                            }
                        }
                    }
                    // Writes into run data while base data serves as the reference for relative
                    // ops.
                    skill.glbSkillAffect(_runData, rBaseData);//计算全局Skill run data
                }
            }
            float equipAtkMRoleRate = _runData.getProp(eRoleSkillPropType.equipPowerUpAtkMRoleRate);
            if (equipAtkMRoleRate > 0 && rwFromItemData != null)
            {
                // Only the level field of the equipment save is used.
                float lv = Game_ItemEquip_Save.loadStr(rwFromItemData[1])._lv * equipAtkMRoleRate;
                _runData.mod(rBaseData, eOp.add, eRoleSkillPropType.atkM_roleRate, lv);
            }
        }

        /// <summary>
        /// Rebuilds base data from the current runes with exPower 0, which adds no extra power, so
        /// an extra passed to an earlier setRuneData is not kept.
        /// </summary>
        public void recalRunData()
        {
            setRuneData(_runes, 0);
        }
        /// <summary>
        /// Copies base data over run data once per recompute; the flag stops the second and third
        /// processors of the same frame from wiping what the first added. Run data is allocated by
        /// cloning on first use.
        /// </summary>
        public void resetRunData()
        {
            if (_runDataReseted == false)
            {
                if (_runData == null)
                {
                    _runData = rBaseData.Clone() as Game_RoleSkill_Property[];
                }
                rBaseData.CopyTo(_runData, 0);
                _runDataReseted = true;
            }
        }

        /// <summary>
        /// Only totem and trap roles get extra run data; summons, portals and other roles are left
        /// alone.
        /// </summary>
        void processSummonRunData()
        {
            switch (_role.rMisc._roleType)
            {
                case    eRoleType.totem:       processTotem();         break;
                case    eRoleType.trap:        processTrap(); break;
                case    eRoleType.summon:      break;
                case    eRoleType.portal:      break;
                default:                               break;
            }
        }
        /// <summary>
        /// Adds the summoner's global "totemDamage_x" to damage_x, so 0.5 with a bonus of 0.3
        /// becomes 0.8; no summoner, or a bonus of 0 or less, leaves the reset value.
        /// </summary>
        private void processTotem()
        {
            resetRunData();
            float addVal = _role.rwSummoner ? Game_GlbRtData.rGlbRoleConditionData(_role.rwSummoner, "totemDamage_x") : 0;
            if (addVal > 0)
            {
                float orignal = _runData.getProp(eRoleSkillPropType.damage_x);
                _runData.setProp(eRoleSkillPropType.damage_x, orignal + addVal, false);
            }
        }
        /// <summary>
        /// Trap counterpart of processTotem, reading "trapDamage_x" instead.
        /// </summary>
        private void processTrap()
        {
            resetRunData();
            float addVal = _role.rwSummoner ? Game_GlbRtData.rGlbRoleConditionData(_role.rwSummoner, "trapDamage_x") : 0;
            if (addVal > 0)
            {
                float orignal = _runData.getProp(eRoleSkillPropType.damage_x);
                _runData.setProp(eRoleSkillPropType.damage_x, orignal + addVal, false);
            }
        }
        #endregion data
        #region runes

        /// <summary>
        /// Buff that equipped this skill, if any.
        /// </summary>
        public Game_RoleBuff rwFromBuff { get; set; } // equip by skill

        public Game_RoleBuff_Mod[]      rRoleBuffMod
        {
            get
            {
                return _glbBuffMod;
            }
        }
        /// <summary>
        /// Builds a new buff mod tied to this skill and lets the role fill it for the given tags,
        /// which default to this skill's combined tags; without a role the mod comes back unfilled.
        /// </summary>
        public Game_RoleBuff_Mod GetRtSkillBuffMod(string buffTags = null)
        {
            if (buffTags.isNull()) { buffTags = rRuneTypeAllowed; }
            Game_RoleBuff_Mod buffMod = new Game_RoleBuff_Mod();
            buffMod._fromSkill = this;
            if(rRole != null)
                rRole.calRtBuffMod(buffTags, buffMod);
            return buffMod;
        }

        /// <summary>
        /// Built on first read from _initRoleDataMod as new mod objects with the same op and
        /// property, one per initial entry.
        /// </summary>
        public Game_Role_PropMod[] rRoleDataMod
        {
            get
            {
                if (_roleDataMod == null)
                {
                    _roleDataMod = new Game_Role_PropMod[_initRoleDataMod.Length];
                    for (int i = 0; i < _roleDataMod.Length; i++)
                    {
                        var init = _initRoleDataMod[i];
                        Game_Role_PropMod mod = new Game_Role_PropMod();
                        mod._op = init._op;
                        mod._prop = init._prop;
                        _roleDataMod[i] = mod;
                    }
                }
                return _roleDataMod;
            }
        }
        #endregion
        #region ----------------------------- ex
        #region fx color for hit code
        public bool    rDontShowDamage0
        {
            get
            {
                return _dontShowDamage0;
            }
        }
        /// <summary>
        /// Element runes pick colour slots 2 to 5 of Vals.Inst._damageColor in the order fire, ice,
        /// thunder, poison, with a fixed colour as getVal's fallback; otherwise slot
        /// _damageColorIndex with white.
        /// </summary>
        public Color    rHitColor
        {
            get
            {
                if (_runes != null)
                {
                    string[] runes = _runes as string[];
                    if (runes.containWord("rune_element_fire")) return Vals.Inst._damageColor.getVal<Color>(2, Color.red);
                    if (runes.containWord("rune_element_ice")) return Vals.Inst._damageColor.getVal<Color>(3, Color.blue);
                    if (runes.containWord("rune_element_thunder")) return Vals.Inst._damageColor.getVal<Color>(4, Color.yellow);
                    if (runes.containWord("rune_element_poison")) return Vals.Inst._damageColor.getVal<Color>(5, Color.green );
                }
                return Vals.Inst._damageColor.getVal<Color>(_damageColorIndex, Color.white);
            }
        }
        #endregion

        #region code for fx replacement for all skill
        /// <summary>
        /// Looks up a rune fx replacement by resource name. A parent skill's answer replaces this
        /// skill's own lookup, and a mother skill's answer replaces both; when the final answer is
        /// null the original reference comes back, as it does for a null reference or one without a
        /// resource name.
        /// </summary>
        public RefGameObject getRepFx(RefGameObject defRef)
        {
            if (defRef == null)
                return defRef;
            RefGameObject result = defRef;
            if (defRef.rResName.isNull()) return result;
            if (_fxRep != null)
                result = _fxRep[defRef.rResName] as RefGameObject;
            if (_parentSkill) result = _parentSkill.getRepFx(defRef);
            if (rwMotherSkill) result = rwMotherSkill.getRepFx(defRef);
            if (result == null) return defRef;
            return result;
        }
        #endregion

        #region code for skill replacement for all skill
        /// <summary>
        /// Swaps a skill object for the replacement stored under its name in _skillRep and returns
        /// the loaded object, or the argument itself when nothing is stored.
        /// </summary>
        public GameObject getRepSkill(GameObject defRef)
        {
            if (defRef == null)
                return defRef;
            RefGameObject result = _skillRep[defRef.name] as RefGameObject;
            if (result == null) return defRef;
            return result.loaded;
        }

        /// <summary>
        /// Hit fx indexed by the serialized kill type, so element runes that change rKillType do
        /// not change this choice.
        /// </summary>
        public RefGameObject getRepHitFx()
        {
            return Vals.Inst._roleHitFx.getVal<RefGameObject>((int)_killType, null);
        }
        #endregion
        #endregion

        #region condition
        protected IGame_Condition[] _conList;
        /// <summary>
        /// 這種條件 有則通過 無則無視 有但false則不通過
        /// </summary>
        /// <returns></returns>
        public bool isStaticConditionOk()
        {
            // With no condition components the skill passes. Any runtime condition makes this
            // check fail, so a skill whose conditions are all runtime ones is never statically ok;
            // isRtConditionOk is the reverse, and a list mixing both kinds passes neither.
            if (_conList.Length == 0) return true;
            foreach (var val in _conList)
            {
                if (val.isRt())
                    return false;
                if (val.isOk() == false)
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Runtime conditions are evaluated against the raw message data; an empty list fails, and
        /// every component must be a runtime one that passes.
        /// </summary>
        public bool isRtConditionOk(params object[] data)
        {
            if (_conList.Length == 0) return false;  //默认會有一個 論是誰都會檢查 沒添加就是無效技能
            foreach (var val in _conList)
            {
                if (!val.isRt())
                    return false;
                if (val.isOk(data) == false)
                    return false;
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Rune fx replacements keyed by the original fx resource name; cleared by setRuneData and
        /// read by getRepFx.
        /// </summary>
        protected System.Collections.Hashtable _fxRep;
        /// <summary>
        /// Skill replacements keyed by object name, read by getRepSkill and cleared by setRuneData.
        /// </summary>
        protected System.Collections.Hashtable _skillRep;

        #region rune data
        public object[] getRuneData()
        {
            return _runes;
        }
        /// <summary>
        /// Installs a rune list and rebuilds everything derived from it. Caches are dropped first,
        /// power is read from freshly cloned start data, the initial buffs and runtime mods are
        /// seeded, each rune's level mods, runtime mods, buffs and fx replacements are added, and
        /// power upgrades come last. Because power is read before the runes, a positive result
        /// overwrites any power a rune wrote. The auto-cast and element-charge checks at the end
        /// read the rebuilt run data.
        /// </summary>
        public virtual void setRuneData(object[] runeData, int exPower = 0)
        {
            _runes = runeData;
            _baseData = null;
            _runData = null;
            _roleDataMod = null;
            _buffsOnHit = null;
            _buffsOnCast = null;
            _rtModSet = null;
            _rtSkillModSet = null;
            if (_fxRep != null)
                _fxRep.Clear();
            if (_skillRep != null)
                _skillRep.Clear();
            // Power as set in start data; power that runes write later does not feed this value.
            int power = rBaseData.getPropInt(eRoleSkillPropType.power);
            if (_initBuffsOnHit.Length>0 && _buffsOnHit == null)
            {
                _buffsOnHit = new HashSet<GameObject>();
                foreach (var item in _initBuffsOnHit)
                {
                    _buffsOnHit.Add(item.loaded);
                }
            }
            if (_initBuffsOnCast.Length > 0 && _buffsOnCast == null)
            {
                _buffsOnCast = new HashSet<GameObject>();
                foreach (var item in _initBuffsOnCast)
                {
                    _buffsOnCast.Add(item.loaded);
                }
            }

            if (_rtMod.Length > 0 && _rtModSet == null)
            {
                _rtModSet = new HashSet<Game_RoleSkill_RtMod>();
                foreach (var item in _rtMod)
                {
                    _rtModSet.Add(item);
                }
            }
            if(_rtSkillMod != null && _rtSkillMod.Length > 0 && _rtSkillModSet == null)
            {
                _rtSkillModSet = new HashSet<Game_RoleSkill_RtSkillMod>();
                foreach (var item in _rtSkillMod)
                {
                    _rtSkillModSet.Add(item);
                }
            }
            if (runeData != null)
            {
                for (int j = 0; j < runeData.Length; j++)
                {
                    // Runes are stored as objects; entries that are not strings or are empty are
                    // skipped.
                    string val = runeData[j] as string;
                    if (val.isNull()) continue;
                    string[] vals = val.Split('+');
                    string valVal = vals[0];
                    // Same '+'-separated layout as in getCalData: part 0 is the prefab name and
                    // part 2 the level.
                    int level = vals.getVal<int>(2, 1);
                    Game_ItemRune rune = Game_Item.getPfb(valVal) as Game_ItemRune;
                    if (rune == null)
                    {
                        ("no rune:"+ valVal).log(Color.red  , "");
                    }
                    else
                    {
                        if (rune[0] != null)
                        {
                            foreach (var mod in rune[level]._skillDataMod)
                            {
                                rBaseData.mod( rStartData, mod._op, mod._prop._type, mod._prop._val);
                            }
                            if (rune[level]._rtMod != null && rune[level]._rtMod.Length > 0)
                            {
                                if (_rtModSet == null) _rtModSet = new HashSet<Game_RoleSkill_RtMod>();
                                foreach (Game_RoleSkill_RtMod rtMod in rune[level]._rtMod)
                                {
                                    _rtModSet.Add(rtMod);
                                }
                            }
                        }


                        GameObject buffOnHit = rune.rBuffOnHit.loaded;
                        if (buffOnHit != null)
                        {
                            if (_buffsOnHit == null) _buffsOnHit = new HashSet<GameObject>();
                            _buffsOnHit.Add(buffOnHit);
                        }
                        GameObject buffOnCast = rune.rBuffOnCast.loaded;
                        if (buffOnCast != null)
                        {
                            if (_buffsOnCast == null) _buffsOnCast = new HashSet<GameObject>();
                            _buffsOnCast.Add(buffOnCast);
                        }

                        FxReplace[] fxReps = rune.rFxRep;
                        if (fxReps.Length > 0)
                        {
                            if (_fxRep == null ) _fxRep = new Hashtable(8);
                            foreach (FxReplace fxRep in fxReps)
                            {
                                if (fxRep._oriFx.rResName.isNotNull())
                                {
                                    _fxRep[fxRep._oriFx.rResName] = fxRep._repFx;
                                }
                            }
                        }
                    }

                }
            }
            // 添加等级
            exPower--;
            // The extra power is decremented and clamped at 0, so exPower 3 adds 2 and exPower 0
            // or 1 adds nothing. Example: start power 2 with exPower 3 gives power 4, and each
            // upgrade mod is applied with its value times 4.
            exPower = exPower.max(0);
            power += exPower;
            if (power > 0)
            {
                rBaseData.setProp(eRoleSkillPropType.power, power, false);
                foreach (var val in _upgradeData)
                {
                    rBaseData.mod( rStartData, val._op, val._prop._type, val._prop._val * power);
                }
                foreach (var val in _upgradeRoleDataMod)
                {
                    // findPropMod has to find an initial role mod of the same property type for
                    // the upgrade to land.
                    rRoleDataMod.findPropMod( val._prop._type)._prop._val += val._prop._val * power;
                }
            }

            if (rSkillType == eRoleSkillType.sp)
            {
                // Sp skills record their final power for use by subclasses.
                spskill_expower = power;
            }

            if (_role != null)
            {
                // On totem and trap roles this skill's form type is forced to 0.
                if(_role.rMisc._roleType == eRoleType.totem ||_role.rMisc._roleType == eRoleType.trap)
                    rRunData.setProp(eRoleSkillPropType.zFormType, 0f, false);
            }
            CheckOpenAutoCast();
            CheckOpenHitEC();
            CheckOpenSwitchEC();
        }

        /// <summary>
        /// Starts coAutoCast when run data grants autoCast and no auto-cast loop runs yet; a
        /// disabled component starts nothing.
        /// </summary>
        protected void CheckOpenAutoCast()
        {
            if (!enabled) return;
            if (rRunData.getProp(eRoleSkillPropType.autoCast) > 0f && _coAutoCast == null)
                _coAutoCast = StartCoroutine(coAutoCast());
        }

        /// <summary>
        /// Registers the skill as a cell on its role, as init does for typed skills, when any
        /// on-hit element charge chance is positive.
        /// </summary>
        protected void CheckOpenHitEC()
        {
            float fire = rRunData.getProp(eRoleSkillPropType.hitGetECFire);
            float ice = rRunData.getProp(eRoleSkillPropType.hitGetECIce);
            float thunder = rRunData.getProp(eRoleSkillPropType.hitGetECThunder);
            float poison = rRunData.getProp(eRoleSkillPropType.hitGetECPoison);
            if (fire > 0f || ice > 0f || thunder > 0f || poison > 0f)
                _role.addCell(this);
        }

        /// <summary>
        /// Restarts coSwitchGetEC when any switch charge chance is positive, or stops and forgets
        /// it when none is.
        /// </summary>
        protected void CheckOpenSwitchEC()
        {
            if (!enabled) return;
            float fire = rRunData.getProp(eRoleSkillPropType.switchGetECFire);
            float ice = rRunData.getProp(eRoleSkillPropType.switchGetECIce);
            float thunder = rRunData.getProp(eRoleSkillPropType.switchGetECThunder);
            float poison = rRunData.getProp(eRoleSkillPropType.switchGetECPoison);
            if (fire > 0f || ice > 0f || thunder > 0f || poison > 0f)
            {
                if (_coSwitchGetEC != null)
                    StopCoroutine(_coSwitchGetEC);
                _coSwitchGetEC = StartCoroutine(coSwitchGetEC());
                return;
            }
            if (_coSwitchGetEC != null)
                StopCoroutine(_coSwitchGetEC);
            _coSwitchGetEC = null;
        }
        #endregion

        protected Game_Role _role;
        /// <summary>
        /// Frame number of the last run-data recompute in rRunData.
        /// </summary>
        int _runDataUpdatedFrame;
        /// <summary>
        /// Per-frame run data; null until a processor resets it, and again after setRuneData.
        /// </summary>
        Game_RoleSkill_Property[] _runData;
        /// <summary>
        /// Set by resetRunData and cleared at the start of each recompute.
        /// </summary>
        bool _runDataReseted;

        /// <summary>
        /// Rune strings from setRuneData, read by rKillType, rHitColor, coSpell and recalRunData.
        /// </summary>
        object[] _runes;
        /// <summary>
        /// Sub-runes made by coSpell and applied by processSpell.
        /// </summary>
        List<string> _subRunes = new List<string>();
        /// <summary>
        /// Text a sub-rune name must contain for processSpell to apply it; coSpell also builds the
        /// generated sub-rune from it.
        /// </summary>
        string spellSubRuneName;
        /// <summary>
        /// Marker text that, found in a rune name, makes coSpell generate the enhanced sub-rune
        /// variant.
        /// </summary>
        string _enHancedKey;

        /// <summary>
        /// Handle of the running auto-cast loop; null means none runs and CheckOpenAutoCast may
        /// start one.
        /// </summary>
        protected Coroutine _coAutoCast;
        protected Coroutine _coSwitchGetEC;
        /// <summary>
        /// Final power recorded by setRuneData for sp skills.
        /// </summary>
        protected int spskill_expower;
        /// <summary>
        /// Together with isDeadTriggerSkill, splits dead-trigger skills into action and no-action
        /// kinds.
        /// </summary>
        [SerializeField] protected bool _isNoActionDeadSkill;

        #region sing
        /// <summary>
        /// 有則通過 過程中遇え打斷機制
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerator coSpell()
        {
            // Runs the sing phase only when spellSing is positive. The sing lasts up to the
            // configured maximum times (1 + spellSingTime), so 3 seconds with 0.5 gives 4.5.
            // Unless singSkip is positive, an fx and a looping animation play until
            // Game_Event.spellStartTime drops to 0 or the time runs out, and spellTime becomes the
            // real elapsed time; with singSkip it becomes the full length at once. The first
            // matching rune sets the level, and a single generated sub-rune replaces _subRunes for
            // processSpell to scale by spellTime.
            if (Ex.getProp(rRunData, eRoleSkillPropType.spellSing) > 0)
            {
                float singSkip = Ex.getProp(rRunData, eRoleSkillPropType.spellSingSkip);
                _role.notify("msg_on_skillEvt", _role, null, this, "sing_start");
                float singTimeVal = Ex.getProp(rRunData, eRoleSkillPropType.spellSingTime);
                float spellTime = Vals.Inst._exVals._spellSingMaxTime * (1 + singTimeVal);
                // Start is backdated by one frame of game time, so the measured elapsed time
                // counts the current frame.
                float startTime = Time.time- Glb.rGameDTime;
                if (singSkip<=0)
                {

                string resName = "pfb/fx" + "/" + "fx_MagicSing";//缓冲特效pfb资源名
                GameObject gameObj = ResLoader.Load<GameObject>(resName);
                    Game_Fx spellFx = Game_ExFunc.instFx(gameObj, _role.rTrans.position, 1f, null).GetComponent<Game_Fx>();

                    _role.changeAni("shengli_xh", true, true);
                    // The fx is ended either by the loop below or earlier, when the role leaves
                    // this animation.
                    StartCoroutine(SelfEndOnAnimEnd(spellFx, "shengli_xh"));

                    while (Game_Event.spellStartTime > 0 && spellTime > 0)
                    {
                        spellTime -= Glb.rGameDTime;
                        yield return null;
                    }
                    if (spellFx)
                        spellFx.selfEnd();
                    // Real seconds since the start, measured with Time.time, while the countdown
                    // above uses game delta time.
                    Game_Event.spellTime = Time.time - startTime;
                }
                else
                {
                    Game_Event.spellTime = spellTime;
                }

                _subRunes.Clear();
                string _subRunesStr = spellSubRuneName;// "rune_color_red";
                int level = 0;
                for (int i = 0; i < _runes.Length; ++i)
                {
                    string val = _runes[i] as string;
                    if (val.isNull()) continue;
                    string[] vals = val.Split('+');
                    string valVal = vals[0];
                    bool enHanced = valVal.Contains(_enHancedKey);
                    if (enHanced)
                        valVal = valVal.Replace(_enHancedKey, "");
                    // A rune counts when its name, with the enhanced marker removed, occurs in the
                    // sub-rune name; an enhanced match switches to the enhanced sub-rune name.
                    if (_subRunesStr.Contains(valVal))
                    {
                        if (enHanced)
                            _subRunesStr = spellSubRuneName + _enHancedKey;
                        level = vals.getVal<int>(2, 1);
                        break;
                    }
                }
                string subCastRune = Game_ItemRune.genNewRune(_subRunesStr, level); // "rune_color_red+0";
                _subRunes.Add(subCastRune);
                _role.notify("msg_on_skillEvt", _role, null, this, "sing_end");
            }
        }

        /// <summary>
        /// Ends the fx as soon as the role is gone or plays a different animation.
        /// </summary>
        private IEnumerator SelfEndOnAnimEnd(Game_Fx fx , string animName)
        {
            while (_role != null && _role.rCurAnim.Name == animName)
            {
               
                yield return null;
            }
            if (fx)
                fx.selfEnd();
        }

        /// <summary>
        /// Uses the skill automatically whenever it is ready, without hint popups, and holds it
        /// back by writing the autoCast value into the zCd countdown after each use. The loop ends
        /// once autoCast drops to 0 or below, writes the start cooldown into base data and clears
        /// its handle so CheckOpenAutoCast can start it again. While the role is dead or missing it
        /// just waits.
        /// </summary>
        public virtual IEnumerator coAutoCast()
        {
            float baseCD = rStartData.getProp(eRoleSkillPropType.cd);
            while (true)
            {
                yield return null;
                float autoCastCd = rRunData.getProp(eRoleSkillPropType.autoCast);
                if (autoCastCd <= 0f)
                    break;
                if (_role == null || !_role.rIsAlive)
                    continue;
                // The role's AI has to be present here.
                Game_Role target = _role.rAi.rwTarget;
                if (checkUseCondition(target, false, true, false) && canUse())
                {
                    use();
                    rBaseData.setProp(eRoleSkillPropType.zCd, autoCastCd, false);
                }
            }
            rBaseData.setProp(eRoleSkillPropType.cd, baseCD, false);
            _coAutoCast = null;
        }

        /// <summary>
        /// Never ends on its own. Each stretch during which the skill stays active grants switch
        /// element charges once per full second of game time; the timer starts again at 0 the next
        /// time the skill becomes active.
        /// </summary>
        public virtual IEnumerator coSwitchGetEC()
        {
            while (true)
            {
                yield return null;
                if (isActived())
                {
                    float time = 0f;
                    while (isActived())
                    {
                        yield return null;
                        time += Glb.rGameDTime;
                        if (time >= 1f)
                        {
                            switchGetRtElemCharges();
                            time = 0f;
                        }
                    }
                }
            }
        }
        #endregion

        #region affect
        /// <summary>
        /// Applies role-data mods to the role's base data, skipping property types whose enum index
        /// is 30 to 32; bActive is passed through to every mod.
        /// </summary>
        public void passive_affect(Game_Role_Property[] baseData, bool bActive = true)
        {
            foreach (Game_Role_PropMod mod in rRoleDataMod)
            {
                int propIndex = (int)mod._prop._type;
                if (propIndex < 30 || propIndex > 32)
                    _role.rBaseData.mod(baseData, mod._op, mod._prop._type, mod._prop._val, bActive, _role);
            }
        }

        /// <summary>
        /// Writes this passive's global mods into another skill's data, with baseData as the
        /// reference for relative ops; it is called on the passive, with the affected skill's
        /// arrays as arguments.
        /// </summary>
        void glbSkillAffect(Game_RoleSkill_Property[] targetData, Game_RoleSkill_Property[] baseData)
        {
            if (_glbSkillData.Length < 1) return;
            // Power is the passive's own run power plus its perk level floored at 1: power 2 with
            // no perk gives 3, and a mod of 0.1 is then applied as 0.3.
            int power = rRunData.getPropInt(eRoleSkillPropType.power) + CommonCode.Ex.max(Game_SaveLoad.getPerk(name), 1);
            foreach (Game_RoleSkill_PropMod mod in _glbSkillData)
            {
                // Form type, the cooldown countdown and count are never changed by global mods.
                switch (mod._prop._type)
                {
                    case eRoleSkillPropType.zFormType:
                    case eRoleSkillPropType.zCd:
                    case eRoleSkillPropType.count:
                        continue;
                }
                targetData.mod(baseData, mod._op, mod._prop._type, mod._prop._val * power);
            }
        }

        /// <summary>
        /// Hook for non-passive skills; onMsg calls it when runtime conditions pass.
        /// </summary>
        public virtual void sp_affect(params object[] msgData)
        {
        }

        /// <summary>
        /// Order in which the role runs its sp skills each update; lower runs first.
        /// </summary>
        public virtual int sp_rtSpOrder()
        {
            return _spSortOrder;
        }
        #endregion

        #region action & summon totem trap portal
        /// <summary>
        /// Totems, traps and portals this skill placed, oldest first; at the cap the first entry is
        /// deleted to make room.
        /// </summary>
        LinkedList<Game_Role> _spSummonList = new LinkedList<Game_Role>();
        /// <summary>
        /// Summon animation and, below, the Spine event in it at which the summons appear.
        /// </summary>
        const string _aniSummon = "ji_zhaohuan";
        const string _evtSummon = "ji_fang";
        const float _evtDelay = 0.1f;
        const string _spSummonPowerPath = "pfb/buff/summonPower";
        /// <summary>
        /// Cap worked out by the latest summon call.
        /// </summary>
        int _spSumMax;
        /// <summary>
        /// Soul-totem skills registered through AddSoulTotemSkill; while any remain, configObj
        /// places soul totems instead of ordinary ones unless told otherwise.
        /// </summary>
        protected List<IRoleSkill_SoulTotem> _soulTotemSkillList = new List<IRoleSkill_SoulTotem>();
        /// <summary>
        /// Called with every totem, trap or portal this skill creates.
        /// </summary>
        public Action<Game_Role> _onSumTrap;

        /// <summary>
        /// Tells whether a cast would summon anything new. Without a form type, skills not tagged
        /// summon always qualify, and tagged ones stop at max(summon, 1) live summons. Totems stop
        /// at 1 + specialSummon + the rounded global "totemNumAdd", and portals at 1 +
        /// specialSummon, so specialSummon 2 allows three portals. Traps and other form types
        /// always qualify, and placing one past the cap evicts the oldest.
        /// </summary>
        public virtual bool needUse()
        {
            eRoleSkill_FormType formType = getFormType();
            int max = 0;
            switch (formType)
            {
                case eRoleSkill_FormType.none:
                    if (!rRuneTypeAllowed.containWords("summon", ' ')) return true;
                    max = CommonCode.Ex.max(rRunData.getPropInt(eRoleSkillPropType.summon), 1);
                    if (rSummonRoleList.Count >= max) return false;
                    break;
                case eRoleSkill_FormType.totem:
                    max = 1 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    max += CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "totemNumAdd"));
                    if (_spSummonList.Count >= max) return false;
                    break;
                case eRoleSkill_FormType.portal:
                    max = 1 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    if (_spSummonList.Count >= max) return false;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Skills triggered by death override this to return true.
        /// </summary>
        public virtual bool isDeadTriggerSkill()
        {
            return false;
        }
        public virtual bool isNoActionDeadSkill()
        {
            return isDeadTriggerSkill() && _isNoActionDeadSkill;
        }
        public virtual bool isActionDeadSkill()
        {
            return isDeadTriggerSkill() && !_isNoActionDeadSkill;
        }

        // vector sum and scale used to place the skill areas
        protected static Vector3 V3_add(params Vector3[] vecs)
        {
            // Sums any number of vectors; no arguments give zero.
            Vector3 sum = Vector3.zero;
            foreach (var v in vecs)
            {
                sum += v;
            }
            return sum;
        }
        protected static Vector3 V3_multi(Vector3 v, float scale)
        {
            return v * scale;
        }

        /// <summary>
        /// A skill range below 0.1 counts as unset and falls back to the role's own attack
        /// distance.
        /// </summary>
        public float getAtkDis()
        {
            float dis = rRunData.getProp(eRoleSkillPropType.atkDis);
            if (dis < 0.1f)
                return _role.getFData().getProp(eRolePropType.atkDis, _role);
            return dis;
        }
        /// <summary>
        /// AI range, with the same fallback to the role's attack distance.
        /// </summary>
        public float getAiAtkDis()
        {
            float dis = rRunData.getProp(eRoleSkillPropType.aiAtkDis);
            if (dis < 0.1f)
                return _role.getFData().getProp(eRolePropType.atkDis, _role);
            return dis;
        }
        /// <summary>
        /// Form type is stored as a number in run data's zFormType.
        /// </summary>
        public eRoleSkill_FormType getFormType()
        {
            return (eRoleSkill_FormType)rRunData.getPropInt(eRoleSkillPropType.zFormType);
        }

        /// <summary>
        /// Action skills must override this; other skills wait one frame and finish.
        /// </summary>
        public virtual IEnumerator coAction(Game_Role target)
        {
            if (isActionSkill())
                throw new UnityException(name + " coAction no impl");
            yield return null;
        }
        public virtual IEnumerator getCopyAction(Game_Role target)
        {
            return null;
        }
        /// <summary>
        /// Throws for every skill that does not override it.
        /// </summary>
        public virtual IEnumerator coCopyAction(Game_RoleSkill_Dummy dummy, Game_Role target)
        {
            throw new UnityException(name + " copyAction no impl");
        }
        public virtual void stopAction(bool isCancel)
        {
            if (isActionSkill())
                throw new UnityException(name + " stopAction no impl");
        }

        public LinkedList<Game_Role> getTotemTrapPortalList()
        {
            return _spSummonList;
        }

        /// <summary>
        /// Plays the summon animation and places totems, traps or portals when its summon event
        /// fires. Caps follow needUse, except that traps start at 3: trap specialSummon 1 with a
        /// global trapNumAdd of 1 allows 5. Each cast places one plus the rounded global per-cast
        /// bonus, and with chance totemGenMaxRate or trapGenMaxRate the whole cap at once. The
        /// coroutine then waits out the scaled animation.
        /// </summary>
        public IEnumerator coAction_SummonTotemTrapPortal()
        {
            if (_role == null || !_role.rIsAlive) yield break;
            eRoleSkill_FormType skillFormType = getFormType();
            int max = 0;
            int perCast = 0;
            float maxRate = 0f;
            Vector3 summonPos = Vector3.one;
            switch (skillFormType)
            {
                case eRoleSkill_FormType.totem:
                    max = 1 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    max += CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "totemNumAdd"));
                    perCast = 1 + CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "totemPerAdd"));
                    maxRate = Game_GlbRtData.rGlbRoleConditionData(_role, "totemGenMaxRate");
                    summonPos = getSpSummonPos();
                    break;
                case eRoleSkill_FormType.trap:
                    max = 3 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    max += CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "trapNumAdd"));
                    perCast = 1 + CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "trapPerAdd"));
                    maxRate = Game_GlbRtData.rGlbRoleConditionData(_role, "trapGenMaxRate");
                    // Traps centre five units ahead of the role, pulled back along that line when
                    // the spot is not standable.
                    summonPos = _role.rTrans.position + _role.rwDir * 5f;
                    if (!Game_ExFunc.checkStandPosValid(summonPos))
                        summonPos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, summonPos, 1f);
                    break;
                case eRoleSkill_FormType.portal:
                    max = 1 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    perCast = 1;
                    summonPos = getSpSummonPos();
                    break;
            }
            _spSumMax = max;
            if (UnityEngine.Random.Range(0f, 1f) < maxRate)
                perCast = max;
            Spine.TrackEntry aniState = _role.changeAni(_aniSummon, false, false);
            // Animation speed follows attack speed for traps and cast speed otherwise; a 1.2
            // second clip at scale 1.5 plays in 0.8 seconds.
            float timeScale = calReleaseSpSummonScale(aniState.Animation.Duration, skillFormType);
            aniState.TimeScale = timeScale;
            float aniTime = aniState.Animation.Duration / timeScale;
            aniState.Event += delegate (Spine.TrackEntry trackEntry, Spine.Event e)
            {
                if (e.Data.Name != _evtSummon) return;
                Game_Role trapTarget = null;
                // With the global trapToTarget value, traps start at the role's attack position
                // and are moved to where the AI target stood when the event fired.
                if (skillFormType == eRoleSkill_FormType.trap && Game_GlbRtData.rGlbRoleConditionData(_role, "trapToTarget") > 0f)
                    trapTarget = _role.rAi.rwTarget;
                for (int i = 0; i < perCast; i++)
                {
                    // At the cap the oldest entry is dropped and deleted before each new one.
                    if (_spSummonList.First != null && _spSummonList.Count >= max)
                    {
                        Game_Role oldest = _spSummonList.First.Value;
                        _spSummonList.RemoveFirst();
                        if (oldest != null)
                            oldest.del();
                    }
                    if (_role == null || !_role.rIsAlive)
                        break;
                    if (skillFormType == eRoleSkill_FormType.trap)
                    {
                        Vector3 pos = getTrapSummonPos(summonPos, i);
                        Action<Game_Role> onSummon = null;
                        if (trapTarget != null)
                        {
                            pos = _role.rAtkPos;
                            Vector3 endPos = trapTarget.rTrans.position;
                            onSummon = delegate (Game_Role summoned)
                            {
                                summoned.rTrans.position = endPos;
                            };
                        }
                        createSpSummon(skillFormType, pos, onSummon, false, false);
                    }
                    else if (skillFormType == eRoleSkill_FormType.totem)
                        createSpSummon(skillFormType, getTrapSummonPos(summonPos, i), null, false, false);
                    else
                        createSpSummon(skillFormType, summonPos, null, false, false);
                }
            };
            yield return new WaitForSeconds(aniTime);
        }

        /// <summary>
        /// Places summons without an animation, using the same caps, per-cast counts and fill
        /// chance as a cast. A forcePos equal to Vector3.zero counts as not given. forceOne lifts
        /// the cap to 1000 and places exactly one, so nothing is evicted; force_FormType changes
        /// what is placed but not the cap, which still follows the skill's own form type. onSummon,
        /// noFireEnd and useCommonTotem are passed on to each summon.
        /// </summary>
        public void forceSummon(Vector3 forcePos = default(Vector3), Action<Game_Role> onSummon = null, bool forceOne = false, eRoleSkill_FormType force_FormType = eRoleSkill_FormType.none, bool noFireEnd = false, bool useCommonTotem = false)
        {
            eRoleSkill_FormType formType = getFormType();
            int max = 0;
            int perCast = 0;
            float maxRate = 0f;
            Vector3 summonPos = Vector3.one;
            switch (formType)
            {
                case eRoleSkill_FormType.totem:
                    max = 1 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    max += CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "totemNumAdd"));
                    perCast = 1 + CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "totemPerAdd"));
                    maxRate = Game_GlbRtData.rGlbRoleConditionData(_role, "totemGenMaxRate");
                    if (forcePos != default(Vector3))
                    {
                        summonPos = forcePos;
                        if (!Game_ExFunc.checkStandPosValid(summonPos))
                            summonPos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, summonPos, 1f);
                    }
                    else
                        summonPos = getSpSummonPos();
                    break;
                case eRoleSkill_FormType.trap:
                    max = 3 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    max += CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "trapNumAdd"));
                    perCast = 1 + CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "trapPerAdd"));
                    maxRate = Game_GlbRtData.rGlbRoleConditionData(_role, "trapGenMaxRate");
                    if (forcePos != default(Vector3))
                        summonPos = forcePos;
                    else
                        summonPos = _role.rTrans.position + _role.rwDir * 5f;
                    if (!Game_ExFunc.checkStandPosValid(summonPos))
                        summonPos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, summonPos, 1f);
                    break;
                case eRoleSkill_FormType.portal:
                    max = 1 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    perCast = 1;
                    if (forcePos != default(Vector3))
                    {
                        summonPos = forcePos;
                        if (!Game_ExFunc.checkStandPosValid(summonPos))
                            summonPos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, summonPos, 1f);
                    }
                    else
                        summonPos = getSpSummonPos();
                    break;
            }
            _spSumMax = max;
            if (UnityEngine.Random.Range(0f, 1f) < maxRate)
                perCast = max;
            if (forceOne)
            {
                max = 1000;
                perCast = 1;
            }
            if (force_FormType != eRoleSkill_FormType.none)
                formType = force_FormType;
            for (int i = 0; i < perCast; i++)
            {
                if (_spSummonList.First != null && _spSummonList.Count >= max)
                {
                    Game_Role oldest = _spSummonList.First.Value;
                    _spSummonList.RemoveFirst();
                    if (oldest != null)
                        oldest.del();
                }
                if (_role == null || !_role.rIsAlive)
                    break;
                if (formType == eRoleSkill_FormType.trap || formType == eRoleSkill_FormType.totem)
                    createSpSummon(formType, getTrapSummonPos(summonPos, i), onSummon, noFireEnd, useCommonTotem);
                else
                    createSpSummon(formType, summonPos, onSummon, noFireEnd, useCommonTotem);
            }
        }

        /// <summary>
        /// Deletes every tracked summon and places a full set in a ring three units around the
        /// role. Entry i sits at 360 * i / count degrees measured from the spot behind the role, so
        /// four land behind, to one side, ahead and to the other side; totems and traps after the
        /// first are then jittered by getTrapSummonPos. Each summon is collected as it is created,
        /// and the list goes to onSummon, empty when the cap is 0.
        /// </summary>
        public void forceSummonMax(Action<List<Game_Role>> onSummon = null, bool useCommonTotem = false)
        {
            if (_role == null) return;
            eRoleSkill_FormType formType = getFormType();
            int max = 0;
            switch (formType)
            {
                case eRoleSkill_FormType.totem:
                    max = 1 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    max += CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "totemNumAdd"));
                    break;
                case eRoleSkill_FormType.trap:
                    max = 3 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    max += CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "trapNumAdd"));
                    break;
                case eRoleSkill_FormType.portal:
                    max = 1 + rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    break;
            }
            _spSumMax = max;
            int count = max;
            while (_spSummonList.First != null)
            {
                Game_Role oldest = _spSummonList.First.Value;
                _spSummonList.RemoveFirst();
                if (oldest != null)
                    oldest.del();
            }
            List<Game_Role> sumList = new List<Game_Role>(count);
            for (int i = 0; i < count; i++)
            {
                Vector3 pos = _role.rTrans.position - CommonCode.Ex.rotateY(_role.rwDir, 360f * i / count) * 3f;
                if (!Game_ExFunc.checkStandPosValid(pos))
                    pos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, pos, 1f);
                if (_role == null || !_role.rIsAlive)
                    break;
                if (formType == eRoleSkill_FormType.trap || formType == eRoleSkill_FormType.totem)
                    createSpSummon(formType, getTrapSummonPos(pos, i), delegate (Game_Role sum) { sumList.Add(sum); }, false, useCommonTotem);
                else
                    createSpSummon(formType, pos, delegate (Game_Role sum) { sumList.Add(sum); }, false, useCommonTotem);
            }
            if (onSummon != null)
                onSummon(sumList);
        }

        /// <summary>
        /// One unit ahead of the role on the terrain; an unstandable spot is moved by findMovePos
        /// and fitted again, and if that also fails the role's own position is used.
        /// </summary>
        private Vector3 getSpSummonPos()
        {
            Vector3 rolePos = _role.rTrans.position;
            Vector3 dir = _role.rwDir;
            Vector3 pos = rolePos + dir * 1f;
            pos = Game_ExFunc.fitOnTerrain(pos, float.MinValue);
            if (!Game_ExFunc.checkStandPosValid(pos))
            {
                pos = Game_ExFunc.findMovePos(rolePos, pos, 1f);
                pos = Game_ExFunc.fitOnTerrain(pos, float.MinValue);
                if (!Game_ExFunc.checkStandPosValid(pos))
                    pos = rolePos;
            }
            return pos;
        }

        /// <summary>
        /// Index 0 keeps the centre; later ones scatter 0.5 to 1 unit in a random direction and are
        /// pulled back toward the centre when not standable.
        /// </summary>
        private Vector3 getTrapSummonPos(Vector3 centerPos, int i)
        {
            if (i == 0) return centerPos;
            Vector3 dir = CommonCode.Ex.rotateY(_role.rwDir, UnityEngine.Random.Range(0f, 360f));
            Vector3 pos = centerPos + dir * UnityEngine.Random.Range(0.5f, 1f);
            if (!Game_ExFunc.checkStandPosValid(pos))
                pos = Game_ExFunc.findLineBlockedPos(centerPos, pos, 1f);
            return pos;
        }

        /// <summary>
        /// Creates one summon and wires its start-up. Both callbacks run at once, before the
        /// summon's init event. On init its AI is tied to this skill and switched off, and it
        /// ignores damage and is hidden. A portal turns its AI on after one second and keeps both
        /// flags. Others play "rc" once and then turn the AI on; totems also get their initial
        /// damage and stealth flags back and loop "xh", while traps keep them. "end" fires after
        /// "rc" unless noFireEnd is set, so portals never fire it here.
        /// </summary>
        private void createSpSummon(eRoleSkill_FormType type, Vector3 pos, Action<Game_Role> onSummon = null, bool noFireEnd = false, bool useCommonTotem = false)
        {
            Game_Role summonRole = configObj(type, pos, useCommonTotem);
            if (onSummon != null)
                onSummon(summonRole);
            if (_onSumTrap != null)
                _onSumTrap(summonRole);
            summonRole._evtInit += delegate
            {
                if (summonRole.rAi != null)
                {
                    summonRole.rAi.exInit(this);
                    summonRole.rAi.to(false);
                }
                summonRole.rwIgnoreDamage = true;
                summonRole.rwStealth = true;
                if (type == eRoleSkill_FormType.portal)
                {
                    CommonCode.Ex.delayCall(this, 1f, delegate
                    {
                        if (summonRole.rAi != null)
                            summonRole.rAi.to(true);
                    });
                    return;
                }
                summonRole.changeAni("rc", false, false).Complete += delegate (Spine.TrackEntry enterEvt)
                {
                    if (type == eRoleSkill_FormType.trap)
                    {
                        if (summonRole.rAi != null)
                            summonRole.rAi.to(true);
                    }
                    else
                    {
                        if (summonRole.rAi != null)
                            summonRole.rAi.to(true);
                        summonRole.rwIgnoreDamage = summonRole.rInitIgnoreDamage;
                        summonRole.rwStealth = summonRole.rInitStealth;
                        summonRole.changeAni("xh", true, false);
                    }
                    if (!noFireEnd)
                        fireEvts("end", _role, null, this);
                };
            };
        }

        /// <summary>
        /// Adding the same soul-totem skill twice has no effect.
        /// </summary>
        public void AddSoulTotemSkill(IRoleSkill_SoulTotem skill)
        {
            if (!_soulTotemSkillList.Contains(skill))
                _soulTotemSkillList.Add(skill);
        }

        public void RemoveSoulTotemSkill(IRoleSkill_SoulTotem skill)
        {
            if (_soulTotemSkillList.Contains(skill))
                _soulTotemSkillList.Remove(skill);
        }

        /// <summary>
        /// Chooses the prefab, spawns it and starts tracking it. A totem path comes from an
        /// IRoleSkill_SoulTotem component on this object when it gives a non-empty path, else
        /// "totem_soul" while soul-totem skills are registered and useCommonTotem is off, else
        /// "totem_skill"; traps and portals use fixed names. The summon is appended to the tracking
        /// list and gets this skill added as a cell.
        /// </summary>
        public Game_Role configObj(eRoleSkill_FormType skillType, Vector3 pos, bool useCommonTotem = false)
        {
            string pfbPath = "pfb/role/";
            eRoleType roleType = eRoleType.totem;
            switch (skillType)
            {
                case eRoleSkill_FormType.totem:
                    // Destroyed soul-totem skills are pruned before the count is read.
                    Game_ExFunc.removeNull(_soulTotemSkillList);
                    bool hasPath = false;
                    IRoleSkill_SoulTotem soulTotem = GetComponent<IRoleSkill_SoulTotem>();
                    if (soulTotem != null)
                    {
                        string totemPath = soulTotem.GetTotemPath();
                        if (totemPath.isNotNull())
                        {
                            pfbPath += totemPath;
                            hasPath = true;
                        }
                    }
                    if (!hasPath)
                    {
                        if (_soulTotemSkillList.Count > 0 && !useCommonTotem)
                            pfbPath += "totem_soul";
                        else
                            pfbPath += "totem_skill";
                    }
                    roleType = eRoleType.totem;
                    Ex.fmod_play("", Vals_Audio.Inst["onSummonTotem"], default(Vector3), null);
                    break;
                case eRoleSkill_FormType.trap:
                    pfbPath += "trap";
                    roleType = eRoleType.trap;
                    Ex.fmod_play("", Vals_Audio.Inst["onSummonTrap"], default(Vector3), null);
                    break;
                case eRoleSkill_FormType.portal:
                    pfbPath += "portal";
                    roleType = eRoleType.portal;
                    Ex.fmod_play("", Vals_Audio.Inst["onSummonPortal"], default(Vector3), null);
                    break;
            }
            Game_Role summonRole = Game_ExFunc.generateSpeicalSummon(ResLoader.Load<GameObject>(pfbPath), pos, _role, this, roleType);
            _spSummonList.AddLast(summonRole);
            summonRole.addCell(this);
            return summonRole;
        }

        /// <summary>
        /// Iterates over a copy so the tracking list may change while its summons are deleted.
        /// </summary>
        private void delTotemTrapPortal()
        {
            if (_spSummonList.Count == 0) return;
            for (var node = new LinkedList<Game_Role>(_spSummonList).First; node != null; node = node.Next)
            {
                Game_Role summonRole = node.Value;
                if (summonRole != null)
                    summonRole.del();
            }
        }
        #endregion

        #region range & cd & mana
        /// <summary>
        /// Compares horizontal distance with a range. The range is the skill's attack distance,
        /// which already falls back to the role's, optionally widened by both collision sizes and
        /// never below 1. Example: range 2 with sizes 0.5 and 0.5 gives 3, so a target offset by
        /// (2, 0, 2) lies 8 squared units away, under 9, and counts as in range.
        /// </summary>
        public bool isPosInRange(Game_Role target, bool withColSize = true, bool aiRange = false)
        {
            if (target == null || _role == null) return false;
            Vector3 off = target.rTrans.position - _role.rTrans.position;
            off.y = 0f;
            float sqrDis = off.sqrMagnitude;
            float atkDis = getAtkDis();
            float range = atkDis > 0.1f ? atkDis : _role.getFData().getProp(eRolePropType.atkDis, _role);
            if (withColSize)
                range += _role.rMisc._colSize + target.rMisc._colSize;
            range = Mathf.Max(1f, range);
            if (sqrDis > range * range) return false;
            return true;
        }

        /// <summary>
        /// Same test, measured from a given position instead of the role's.
        /// </summary>
        protected bool isPosInRange(Vector3 selfPos, Game_Role target, bool withColSize = true)
        {
            if (target == null || _role == null) return false;
            Vector3 off = target.rTrans.position - selfPos;
            off.y = 0f;
            float sqrDis = off.sqrMagnitude;
            float atkDis = getAtkDis();
            float range = atkDis > 0.1f ? atkDis : _role.getFData().getProp(eRolePropType.atkDis, _role);
            if (withColSize)
                range += _role.rMisc._colSize + target.rMisc._colSize;
            range = Mathf.Max(1f, range);
            if (sqrDis > range * range) return false;
            return true;
        }

        /// <summary>
        /// Ready when the zCd countdown in base data is 0 or below.
        /// </summary>
        public bool isCdOK()
        {
            if (rBaseData.getProp(eRoleSkillPropType.zCd) > 0f) return false;
            return true;
        }

        /// <summary>
        /// Counts zCd down by game delta time; the last step can leave it slightly negative, which
        /// isCdOK still treats as ready.
        /// </summary>
        protected void updateCd()
        {
            float cdTime = rBaseData.getProp(eRoleSkillPropType.zCd);
            if (cdTime > 0f)
            {
                cdTime -= Glb.rGameDTime;
                rBaseData.setProp(eRoleSkillPropType.zCd, cdTime, false);
            }
        }

        /// <summary>
        /// Uses made since the last full outburst cooldown.
        /// </summary>
        int _outbrustCount;
        public int rwOutBrustCount
        {
            get
            {
                return _outbrustCount;
            }
            set
            {
                _outbrustCount = value;
            }
        }

        /// <summary>
        /// Cooldown comes from the parent skill's run data when there is one and never goes below
        /// start cooldown times cdMin: start 10, cdMin 0.3 and run cd 2 give 3.
        /// </summary>
        public float getCD()
        {
            float cdTime = _parentSkill != null ? _parentSkill.rRunData.getProp(eRoleSkillPropType.cd) : rRunData.getProp(eRoleSkillPropType.cd);
            float minCd = rStartData.getProp(eRoleSkillPropType.cd) * rRunData.getProp(eRoleSkillPropType.cdMin);
            return CommonCode.Ex.max(cdTime, minCd);
        }

        /// <summary>
        /// Starts the cooldown after a use. With outburst N, the first N uses leave no cooldown and
        /// the next sets N + 1 times the normal one and restarts the count: N 2 with cooldown 4
        /// gives 0, 0, then 12. Game_Level_S7 levels ignore outburst. The result goes into base
        /// data's zCd, and the role is told through msg_on_skillCd.
        /// </summary>
        public void cdReset(bool processOutburst = true)
        {
            float cdTime = _parentSkill != null ? _parentSkill.rRunData.getProp(eRoleSkillPropType.cd) : rRunData.getProp(eRoleSkillPropType.cd);
            float minCd = rStartData.getProp(eRoleSkillPropType.cd) * rRunData.getProp(eRoleSkillPropType.cdMin);
            float realCd = 0f;
            int outburst = rRunData.getPropInt(eRoleSkillPropType.outburst);
            if (Game_Level.rwInst && Game_Level.rwInst is Season7.Game_Level_S7)
                outburst = 0;
            if (outburst > 0 && processOutburst)
            {
                _outbrustCount++;
                if (_outbrustCount < outburst + 1)
                    realCd = 0f;
                else
                {
                    _outbrustCount = 0;
                    realCd = CommonCode.Ex.max(cdTime, minCd) * (outburst + 1f);
                }
            }
            else
                realCd = CommonCode.Ex.max(cdTime, minCd);
            float refresh = rRunData.getProp(eRoleSkillPropType.refresh);
            // A positive refresh is the chance of cancelling the cooldown: 0.25 cancels about a
            // quarter of them.
            if (refresh > 0f && realCd > 0f && refresh > UnityEngine.Random.Range(0f, 1f))
                realCd = 0f;
            rBaseData.setProp(eRoleSkillPropType.zCd, realCd, false);
            _role.notify("msg_on_skillCd", _role, _role, this);
        }

        /// <summary>
        /// Grants each element charge with this skill's chance for it, rolling separately per
        /// element. When entry 29 of the role's final sp status holds "1", all four are granted;
        /// &amp;&amp; binds tighter than ||, so that value bypasses both the zero check and the
        /// roll.
        /// </summary>
        public void getRtElemCharges()
        {
            if (_role == null || _role.rRoleElemChargesMgr == null) return;
            float fire = rRunData.getProp(eRoleSkillPropType.getECFire);
            float ice = rRunData.getProp(eRoleSkillPropType.getECIce);
            float thunder = rRunData.getProp(eRoleSkillPropType.getECThunder);
            float poison = rRunData.getProp(eRoleSkillPropType.getECPoison);
            bool getAll = false;
            if (_role.rFinalSpStatus[29]._val.Equals("1"))
                getAll = true;
            if (getAll || fire > 0f && fire > UnityEngine.Random.Range(0f, 1f))
                _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.fire);
            if (getAll || ice > 0f && ice > UnityEngine.Random.Range(0f, 1f))
                _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.ice);
            if (getAll || thunder > 0f && thunder > UnityEngine.Random.Range(0f, 1f))
                _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.thunder);
            if (getAll || poison > 0f && poison > UnityEngine.Random.Range(0f, 1f))
                _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.poison);
        }

        /// <summary>
        /// Same rolls as getRtElemCharges, with the on-hit chances.
        /// </summary>
        public void hitGetRtElemCharges()
        {
            if (_role == null || _role.rRoleElemChargesMgr == null) return;
            float fire = rRunData.getProp(eRoleSkillPropType.hitGetECFire);
            float ice = rRunData.getProp(eRoleSkillPropType.hitGetECIce);
            float thunder = rRunData.getProp(eRoleSkillPropType.hitGetECThunder);
            float poison = rRunData.getProp(eRoleSkillPropType.hitGetECPoison);
            bool getAll = false;
            if (_role.rFinalSpStatus[29]._val.Equals("1"))
                getAll = true;
            if (getAll || fire > 0f && fire > UnityEngine.Random.Range(0f, 1f))
                _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.fire);
            if (getAll || ice > 0f && ice > UnityEngine.Random.Range(0f, 1f))
                _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.ice);
            if (getAll || thunder > 0f && thunder > UnityEngine.Random.Range(0f, 1f))
                _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.thunder);
            if (getAll || poison > 0f && poison > UnityEngine.Random.Range(0f, 1f))
                _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.poison);
        }

        /// <summary>
        /// A hit message of this skill's role made with this very skill (msg, attacker, hit one,
        /// skill, ...) grants the on-hit element charges.
        /// </summary>
        void CheckHitGetRtElemCharges(object[] rawData)
        {
            if (rawData == null || rawData.Length < 4) return;
            if (!"msg_on_hit".Equals(rawData[0])) return;
            if (!ReferenceEquals(rawData[1], _role) || !ReferenceEquals(rawData[3], this)) return;
            hitGetRtElemCharges();
        }

        /// <summary>
        /// Same rolls with the switch chances; any exception inside is swallowed.
        /// </summary>
        public void switchGetRtElemCharges()
        {
            if (_role == null || !_role.rIsAlive || _role.rRoleElemChargesMgr == null) return;
            try
            {
                float fire = rRunData.getProp(eRoleSkillPropType.switchGetECFire);
                float ice = rRunData.getProp(eRoleSkillPropType.switchGetECIce);
                float thunder = rRunData.getProp(eRoleSkillPropType.switchGetECThunder);
                float poison = rRunData.getProp(eRoleSkillPropType.switchGetECPoison);
                bool getAll = false;
                if (_role.rFinalSpStatus[29]._val.Equals("1"))
                    getAll = true;
                if (getAll || fire > 0f && fire > UnityEngine.Random.Range(0f, 1f))
                    _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.fire);
                if (getAll || ice > 0f && ice > UnityEngine.Random.Range(0f, 1f))
                    _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.ice);
                if (getAll || thunder > 0f && thunder > UnityEngine.Random.Range(0f, 1f))
                    _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.thunder);
                if (getAll || poison > 0f && poison > UnityEngine.Random.Range(0f, 1f))
                    _role.rRoleElemChargesMgr.addRtElemCharges(eElemType.poison);
            }
            catch
            {
            }
        }

        IEnumerator _coCheckAutoOpenActive;
        /// <summary>
        /// Decides whether the skill may be used now; a positive dTime checks one frame of a
        /// continuous cost, a negative one a single cast. A skill missing the tag required by sp
        /// status entry 0 is refused, and an active one starts waiting to reopen itself. Cost is
        /// manaCost * (1 + manaCost_x). Keep skills only check, on a cast, that their share fits
        /// beside what is already kept. Otherwise manaCostSwitch picks the resource: up to 0.01
        /// mana, below 99.99 HP, the rest rage.
        /// </summary>
        public bool isManaOk(float dTime = -1f)
        {
            string canUseTag = _role.rFinalSpStatus[0]._val;
            if (canUseTag.isNotNull() && !rRuneTypeAllowed.containWords(canUseTag, ' '))
            {
                if (isActived())
                {
                    if (_coCheckAutoOpenActive != null)
                        StopCoroutine(_coCheckAutoOpenActive);
                    _coCheckAutoOpenActive = coCheckAutoOpenActive(canUseTag);
                    StartCoroutine(_coCheckAutoOpenActive);
                }
                return false;
            }
            Game_Role_Property[] data = _role.getFData();
            float manaCost = rRunData.getProp(eRoleSkillPropType.manaCost);
            float manaCostX = data.getProp(eRolePropType.manaCost_x, _role);
            float switchType = data.getProp(eRolePropType.manaCostSwitch, null);
            manaCost *= 1f + manaCostX;
            if (_skillNoCost)
                manaCost = 0f;
            if (manaCost <= 0f)
                return true;
            float keepVal = rRunData.getProp(eRoleSkillPropType.manaKeep);
            if (keepVal > 1e-05f)
            {
                if (dTime < 0f && keepVal > 0f)
                {
                    if (switchType <= 0.01f)
                    {
                        float keptMana = data.getProp(eRolePropType.keepMana, _role);
                        // Kept amounts are fractions of 1: with 0.6 already kept, a share of 0.5
                        // is refused.
                        if (keepVal > 1f - keptMana) return false;
                    }
                    else if (switchType < 99.99f)
                    {
                        float keptHp = data.getProp(eRolePropType.keepHp, _role) + _role.rwKeepHp;
                        if (keepVal > 1f - keptHp) return false;
                    }
                    else
                    {
                        float keptAngry = data.getProp(eRolePropType.keepAngry, _role);
                        if (keepVal > 1f - keptAngry) return false;
                    }
                }
                return true;
            }
            if (dTime > 0f)
                manaCost *= dTime;
            float manaShield = data.getProp(eRolePropType.manaShield, _role);
            float rtManaShield = data.getProp(eRolePropType.rtManaShield, _role);
            if (switchType <= 0.01f)
            {
                float rtMana = data.getProp(eRolePropType.rtMana, _role);
                float toPercent = rRunData.getProp(eRoleSkillPropType.manaCostToPercent);
                float mana = data.getProp(eRolePropType.mana, _role);
                // A percentage cost is taken of max mana, so 0.1 with toPercent 1 and 200 mana
                // costs 20; without it, an active mana shield counts towards the mana available.
                // Mana is rounded before the comparison.
                if (toPercent > 0.0001f)
                    manaCost = manaCost * toPercent * mana;
                else if (manaShield > 0f)
                    rtMana += rtManaShield;
                if (manaCost > Math.Round(rtMana)) return false;
            }
            else if (switchType < 99.99f)
            {
                float rtHp = data.getProp(eRolePropType.rtHp, _role);
                // The HP cost is max HP times cost times _rateManaSwitchCost, and it must leave at
                // least 1 HP.
                if (data.getProp(eRolePropType.hp, _role) * manaCost * (float)Vals.Inst._exVals._rateManaSwitchCost > rtHp - 1f) return false;
            }
            else
            {
                // Rage costs are waived by the global skillNoCost value or by golden rage.
                if (CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "skillNoCost")) > 0) return true;
                if (data.getProp(eRolePropType.goldenAngry, _role) > 0f) return true;
                float rtAngry = data.getProp(eRolePropType.rtAngry, _role);
                if (manaCost > rtAngry) return false;
            }
            return true;
        }

        /// <summary>
        /// Only for the player's active-icon skills whose blocking tag contains autoOpen: polls
        /// each frame until the tag clears and the skill can be used, then uses it once.
        /// </summary>
        protected IEnumerator coCheckAutoOpenActive(string canUseTag)
        {
            if (GameRolesManager.rwPlayer != _role) yield break;
            if (_skillIconType != eSkillIconType.active) yield break;
            if (!canUseTag.Split(' ').containWord("autoOpen")) yield break;
            while (true)
            {
                canUseTag = _role.rFinalSpStatus[0]._val;
                if (canUseTag.isNull() && canUse())
                {
                    use();
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Charges a use, or one frame of it when dTime is positive. Global stops, and a low-level
        /// player's active skill while the new-power activity is open, pay nothing. atkThunder
        /// skills drain thunder power by thunderPowerCost * thunderPower * |dTime| before anything
        /// else. Keep skills pay nothing here, since keepMana reserves their share. Otherwise a
        /// shield absorbs first (cost 30 against shield 20 leaves 10), then the resource chosen by
        /// manaCostSwitch pays.
        /// </summary>
        protected void costMana(float dTime = -1f)
        {
            if (Game_GlbRtData._gStopManaCost) return;
            if (Game_GlbRtData._gStopCalDamage) return;
            if (Vals_GameActivity.Inst.rIsOpenNewPower && Game_Level.rwInst && Game_Level.rwInst.rPlayer != null && Game_Level.rwInst.rPlayer == _role
                && Game_SaveLoad.rwRoleLv < (int)Vals.Inst._exVals._newPowerSkillLv && isActived())
                return;
            Game_Role_Property[] data = _role.getFData();
            if (rRunData.getProp(eRoleSkillPropType.atkThunder) > 0f)
            {
                float thunderPower = data.getProp(eRolePropType.thunderPower, _role);
                if (thunderPower > 0f)
                {
                    float thunderCost = data.getProp(eRolePropType.thunderPowerCost, _role) * thunderPower * Mathf.Abs(dTime);
                    _role.addRtThunderPower(-thunderCost);
                }
            }
            if (rRunData.getProp(eRoleSkillPropType.manaKeep) > 1e-05f) return;
            float manaCost = rRunData.getProp(eRoleSkillPropType.manaCost);
            float manaCostX = data.getProp(eRolePropType.manaCost_x, _role);
            manaCost *= 1f + manaCostX;
            float switchType = data.getProp(eRolePropType.manaCostSwitch, _role);
            float toPercent = rRunData.getProp(eRoleSkillPropType.manaCostToPercent);
            float mana = data.getProp(eRolePropType.mana, _role);
            if (_skillNoCost)
                manaCost = 0f;
            if (manaCost <= 0f) return;
            if (dTime > 0f)
                manaCost *= dTime;
            if (data.getPropBool(eRolePropType.shieldSwitch))
            {
                float rtShield = data.getProp(eRolePropType.rtShield, _role);
                if (rtShield > 0f)
                {
                    if (manaCost < rtShield)
                    {
                        rtShield -= manaCost;
                        manaCost = 0f;
                    }
                    else
                    {
                        manaCost -= rtShield;
                        rtShield = 0f;
                    }
                    data.setProp(eRolePropType.rtShield, rtShield, false);
                }
            }
            if (switchType <= 0.01f)
            {
                // The percentage conversion applies to what is left after the shield.
                if (toPercent > 0.0001f)
                    manaCost = manaCost * toPercent * mana;
                else if (data.getProp(eRolePropType.manaShield, _role) > 0f)
                {
                    float rtManaShield = data.getProp(eRolePropType.rtManaShield, _role);
                    if (manaCost < rtManaShield)
                    {
                        _role.addRtManaShield(-manaCost);
                        manaCost = 0f;
                    }
                    else
                    {
                        manaCost -= rtManaShield;
                        _role.addRtManaShield(-rtManaShield);
                    }
                }
                _role.addRtMana(-manaCost);
                return;
            }
            if (switchType < 99.99f)
            {
                float hpCost = data.getProp(eRolePropType.hp, _role) * (float)Vals.Inst._exVals._rateManaSwitchCost * manaCost;
                float rtHp = data.getProp(eRolePropType.rtHp, _role);
                // A cost never drops HP below 1; msg_on_consumeHp reports the computed cost even
                // when that floor cut it short.
                data.setProp(eRolePropType.rtHp, CommonCode.Ex.max(rtHp - hpCost, 1f), false);
                if (hpCost > 0f)
                    _role.notify("msg_on_consumeHp", _role, _role, this, Vector3.up, hpCost);
            }
            else
            {
                if (CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_role, "skillNoCost")) > 0) return;
                if (data.getProp(eRolePropType.goldenAngry, _role) > 0f) return;
                float rtAngry = data.getProp(eRolePropType.rtAngry, _role);
                data.setProp(eRolePropType.rtAngry, rtAngry - manaCost, false);
            }
        }
        #endregion

        #region evts
        /// <summary>
        /// Skill event components on this object and its children, collected once by rEvtCount.
        /// </summary>
        List<Game_RoleSkillEvt> _evts;
        [SerializeField] [Tooltip("使用当前技能来触发事件")] bool _useSelfFireEvts;
        /// <summary>
        /// Collects the event components on first read; a destroyed skill skips the collection.
        /// </summary>
        protected int rEvtCount
        {
            get
            {
                if (_evts == null && this != null)
                {
                    _evts = new List<Game_RoleSkillEvt>();
                    Game_RoleSkillEvt[] evts = GetComponentsInChildren<Game_RoleSkillEvt>();
                    if (evts == null) return 0;
                    _evts.AddRange(evts);
                }
                return _evts.Count;
            }
        }

        /// <summary>
        /// Fires every event component whose first key is "all" or whose keys include the given
        /// one. Nothing fires when there are no events or the component is inactive. For
        /// variant-tagged skills under a positive global skillOtherNoFire value, only calls whose
        /// first extra datum is a Game_RoleSkillEvt go through.
        /// </summary>
        public void fireEvts(string key, Game_Role role, Game_Role target = null, Game_RoleSkill skill = null, params object[] exData)
        {
            if (rEvtCount < 1) return;
            if (this && !isActiveAndEnabled) return;
            if (rRuneTypeAllowed.containWords("variant", ' '))
            {
                float noFire = Game_GlbRtData.rGlbRoleConditionData(_role, "skillOtherNoFire");
                Game_RoleSkillEvt fromEvt = exData.getVal<Game_RoleSkillEvt>(0, null);
                if (noFire > 0f && fromEvt == null) return;
            }
            foreach (Game_RoleSkillEvt evt in _evts)
            {
                if (evt.rKey[0].Equals("all") || evt.rKey.contains(key))
                    evt.fire(key, role, target, _useSelfFireEvts ? this : skill, exData);
            }
        }
        #endregion

        #region buffs
        /// <summary>
        /// Puts each on-hit buff on the target once the chance gate passes. Only buffs from
        /// _initBuffsOnHit get buff_time as duration; rune and mother buffs are added with 0. The
        /// skill passed in, when given, is named as the buff's source.
        /// </summary>
        public void callBuffsOnHit(Game_Role target, Game_RoleSkill skill = null)
        {
            if (_rateHasInitBuffOnHit > 0 && _rateHasInitBuffOnHit < UnityEngine.Random.Range(0f, 1f))
                return;
            if (rBuffsOnHit != null)
            {
                float time = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);
                foreach (var buffPfb in rBuffsOnHit)
                {
                    var result = _initBuffsOnHit.find( val => val.loaded == buffPfb);
                    bool isInit = result != null;
                    target.addBuff(buffPfb, _role, skill == null ? this : skill, 0, isInit ? time : 0, true, false);
                }
            }
        }

        /// <summary>
        /// A skill with a mother hands the whole call to it, so the mother's buffs, gate and
        /// duration apply.
        /// </summary>
        public void callBuffsOnCast()
        {
            if (rwMotherSkill)
            {
                rwMotherSkill.callBuffsOnCast();
                return;
            }

            if (_rateHasInitBuffOnCast > 0 && _rateHasInitBuffOnCast < UnityEngine.Random.Range(0f, 1f))
                return;

            if (_buffsOnCast != null)
            {
                float time = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);
                foreach (var buffPfb in _buffsOnCast)
                {
                    var result = _initBuffsOnCast.find( val => val.loaded == buffPfb);
                    bool isInit = result != null;
                    _role.addBuff(buffPfb, _role, this, 0, isInit ? time : 0, true, false);
                }
            }
        }

        /// <summary>
        /// Each entry rolls its own chance, picks caster or target, and is skipped for a missing or
        /// dead role or an unloaded buff.
        /// </summary>
        public void callBuffsBeforeHit(Game_Role target)
        {
            if (_initBuffsBeforeHit.Length < 1) return;
                foreach (var bf in _initBuffsBeforeHit)
            {
                if (bf._rate > 0 && bf._rate < UnityEngine.Random.Range(0f, 1f)) continue;
                Game_Role buffRole = bf._role == eChooseTarget.pick_caster ? _role : target;
                if (buffRole == null || !buffRole.rIsAlive || bf._buff.loaded == null)
                    continue;
                buffRole.addBuff(bf._buff.loaded, _role, this, 0, 0, true, false);
            }
        }

        /// <summary>
        /// Length of the last clip started by playAniWithEvts, in seconds after scaling.
        /// </summary>
        public float rwCurAniTime { get; set; } 
        /// <summary>
        /// 播放动画并根据动画事件回调： 动画中可添加动画事件 交给子类逻辑处理
        /// </summary>
        /// <param name="role">角色</param>
        /// <param name="clipName">动画名</param>
        /// <param name="action">收到动画事件时触发</param>
        /// <param name="end">动画播放完毕后触发</param>
        /// <returns>动画播放时间</returns>
        public float playAniWithEvts(Game_Role role, string clipName,Game_Role target = null, Action<string> action = null, Action end = null)
        {
            // Plays the clip at the speed calculateSkillSpd last worked out and returns its scaled
            // length: 1.2 seconds at scale 1.5 gives 0.8. Each Spine event name is split on '#';
            // the first part goes to action and is fired as the event key, with all parts as data.
            // For a substitute role the events go to its summoner's main attack skill instead. A
            // missing animation state returns 0 and wires nothing.
            var aniState = role.changeAni(clipName, false, false);
            if (aniState == null) return 0f;
            aniState.TimeScale = _skillSpd._aniTimeScale;
            float ret = aniState.Animation.Duration / aniState.TimeScale;
            rwCurAniTime = ret;
            aniState.Event += delegate (Spine.TrackEntry trackEntry, Spine.Event e)
            {
                var msg = e.Data.Name.Split('#');
                if (action != null)
                    action(msg[0]);
                if (role._misc.IsSubstitute)
                {
                    Game_Role summoner = role.rwSummoner;
                    Game_RoleSkill realSkill = summoner.rMainAttckSkill;

                    realSkill.fireEvts(msg[0], summoner, target, realSkill, msg);
                    summoner.notify("msg_on_skillEvt", summoner, target, realSkill, e.Data.Name);
                }
                else
                {
                    fireEvts(msg[0], role, target, this, msg);
                    role.notify("msg_on_skillEvt", role, target, this, e.Data.Name);
                }
            };
            if(end != null)
                aniState.Complete += delegate (Spine.TrackEntry e)
                {
                    end();
                };
            return ret;
        }
        #endregion
        /// <summary>
        /// 获得默认投射物飞行距离,具体飞行距离由具体发射物类型确定
        /// </summary>
        public float getFlyDis()
        {
            // Default flight distance is three units beyond the skill's attack distance.
            return 3f + Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
        }

        #region 动态调整技能数值，可以添加临时周期变化的数值(持续影响技能)
        /// <summary>
        /// Adds to this skill's own set; a child whose mother has a set keeps reading the mother's
        /// through rRtModSet.
        /// </summary>
        public void addRtMod(Game_RoleSkill_RtMod mod)
        {
            if(_rtModSet == null)
            {
                _rtModSet = new HashSet<Game_RoleSkill_RtMod>();
            }
            _rtModSet.Add(mod);
        }

        public void removeRtMod(Game_RoleSkill_RtMod mod)
        {
            if (_rtModSet == null) return;
            if(_rtModSet.Contains(mod))
            {
                _rtModSet.Remove(mod);
            }
        }

        public void addRtSkillMod(Game_RoleSkill_RtSkillMod mod)
        {
            if (_rtSkillModSet == null)
            {
                _rtSkillModSet = new HashSet<Game_RoleSkill_RtSkillMod>();
            }
            _rtSkillModSet.Add(mod);
        }

        public void removeRtSkillMod(Game_RoleSkill_RtSkillMod mod)
        {
            if (_rtSkillModSet == null) return;
            if (_rtSkillModSet.Contains(mod))
            {
                _rtSkillModSet.Remove(mod);
            }
        }
        /// <summary>
        /// 动态改变属性数值，不会添加Mark, 临时性数值能力，只持续施法时段
        /// </summary>
        /// <param name="type"></param>
        /// <param name="val"></param>
        #region 动态调整技能数值 - 可以直接添加任意旧属性的改变
        //根据界面显示类型 有值传入生成改变技能属性的界面显示，假如传入值为0 不显示任何信息
        
        public void addDynamicVal(eRoleSkillPropType type, float val)
        {
            // Stores a value that onHit adds to run data for one hit; calling again with the same
            // type replaces the stored value rather than adding to it.
            if (_dynamicValDic == null)
            {
                _dynamicValDic = new Dictionary<eRoleSkillPropType, float>();
                _dynamicValDic.Add(type, val);
                return;
            }
            float dynmicVal = val;
            if (_dynamicValDic.TryGetValue(type, out dynmicVal))
            {
                _dynamicValDic[type] = val;
            }
            else
            {
                _dynamicValDic.Add(type, val);
            }
            return;
        }
        public void removeDynamicVal(eRoleSkillPropType type)
        {
            if (_dynamicValDic != null && _dynamicValDic.ContainsKey(type))
            {
                _dynamicValDic.Remove(type);
            }
        }
        /// <summary>
        /// Drops the dictionary itself, so onHit can take its direct path again.
        /// </summary>
        public void clearDynamicVal()
        {
            if(_dynamicValDic != null)
            {
                _dynamicValDic.Clear();
                _dynamicValDic = null;
            }
        }
        private Dictionary<eRoleSkillPropType, float> _dynamicValDic;
        /// <summary>
        /// Adds each stored value to run data, relative to base data.
        /// </summary>
        static void calculateDynamicVal(Game_RoleSkill skill)
        {
            if (skill._dynamicValDic == null) return;
            foreach (var item in skill._dynamicValDic)
            {
                skill.rRunData.mod(skill.rBaseData, eOp.add, item.Key, item.Value);
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Checks every message for the on-hit charge grant first. Skills with a type, or ones
        /// registered as cells on their role, answer the listed skill messages: passvie skills use
        /// themselves when usable and the runtime conditions pass, other types store the condition
        /// result for getSetSpStatus and call sp_affect. Any other skill only keeps its summon list
        /// current, removing the killed role (entry 2 of msg_on_kill) or the deleted one (entry 1
        /// of msg_on_del).
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            CheckHitGetRtElemCharges(rawData);
            if (_skillType != 0 || _role.containCell(this))
            {
                string msg = rawData.getVal<string>(0, "msg_generic");
                switch (msg)
                {
                    case "msg_on_atk":
                    case "msg_on_miss":
                    case "msg_on_hit":
                    case "msg_on_fatal":
                    case "msg_on_kill":
                    case "msg_on_update":
                    case "msg_on_skillEvt":
                    case "msg_on_castObj":
                    case "msg_on_flyEnd":
                    case "msg_enchant_cast":
                    case "msg_on_skillCd":
                    case "msg_on_restoreHpEx":
                    case "msg_on_addBuff":
                    case "msg_on_finishSkill":
                    case "msg_on_generateSummon":
                    case "msg_on_trapTrigger":
                    case "msg_on_trapHit":
                    case "msg_on_beamDivision":
                    case "msg_on_del":
                    case "msg_on_teleportEnd":
                    case "msg_on_castSkill":
                        if (_skillType == eRoleSkillType.passvie)
                        {
                            if (canUse() && isRtConditionOk(rawData))
                                use(true, rawData);
                        }
                        else
                        {
                            _isSpRtConditionOk = isRtConditionOk(rawData);
                            if (_isSpRtConditionOk)
                                sp_affect(rawData);
                        }
                        break;
                }
            }
            else
            {
                string msg = rawData.getVal<string>(0, "");
                if (msg.Equals("msg_on_kill"))
                {
                    Game_Role killed = rawData.getVal<Game_Role>(2, null);
                    if (killed != null)
                        _spSummonList.Remove(killed);
                }
                else if (msg.Equals("msg_on_del"))
                {
                    Game_Role deleted = rawData.getVal<Game_Role>(1, null);
                    if (deleted != null)
                        _spSummonList.Remove(deleted);
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves one hit of a skill. A substitute caster is replaced by its summoner, and the
        /// hit is dropped when the player is dead, the caster is dead and the skill is not a
        /// dead-trigger one, or the target is missing or dead. A skill without runtime mods,
        /// runtime skill mods or dynamic values hits directly. Otherwise run data is backed up, the
        /// mods and values are applied for this hit only, and the backup is copied back afterwards.
        /// </summary>
        public static bool onHit(Game_Role caster, Game_Role target, Game_RoleSkill skill, float exDamage_x = 0, Vector3 castDir = default(Vector3), RefGameObject hitFxPfb = null, Action<HitState> onHitState = null, List<Game_RoleSkill_PropMod> exSkillProp = null)
        {
            if (caster == null)
                return false;
            if (caster._misc.IsSubstitute) { caster = caster.rwSummoner; }       //假如是幻化角色, 施以法师标签
            if (!Game_Level.isPlayerAlive()) { return false; }

            if(skill.isDeadTriggerSkill() == false && !caster.rIsAlive) { return false; }
            if (target == null || !target.rIsAlive) { return false; }
            if (skill == null) { return false; }

            //需求检查 是否在伐木累中有拥有 Radius到AtkDmage的转化
            float raduistoAtkdamage = Game_GlbRtData.rGlbRoleConditionData(caster, "skillRadiusToDmgX");
            // This adds radius times the rate to damage_x on run data for this hit only, and the
            // old value is put back after the hit. Example: radius 4 and rate 0.05 adds 0.2.
            bool radiusDmgAdded = false;
            float radiusDmgOrig = 0f;
            if (raduistoAtkdamage > 0.0001f)
            {
                radiusDmgAdded = true;
                radiusDmgOrig = skill.rRunData.getProp(eRoleSkillPropType.damage_x, false);
                var rt = skill.rRunData.getPropInt(eRoleSkillPropType.radius);
                skill.rRunData.mod(skill.rBaseData, eOp.add, eRoleSkillPropType.damage_x, rt * raduistoAtkdamage);
            }
         
                
            // This test reads the skill's own sets, while calculateSkillRtMod reads rRtModSet and
            // rRtSkillModSet, which can be the mother's.
            if (skill._rtModSet == null && skill._dynamicValDic == null && skill._rtSkillModSet == null)
            {
                var ret = Game_Event.onHit(caster, target, skill, exDamage_x, castDir, onHitState, exSkillProp);
                if (ret)
                {
                    if (hitFxPfb != null && hitFxPfb.loaded)
                    {
                        var actHitFx = skill.getRepFx(hitFxPfb);
                        // A pooled hit fx is used when the pool provides one; otherwise a new hit
                        // fx is created.
                        if (SingletonUnity<fx_tool_pool>.Instance.getFx(actHitFx, target.rHitPos) == null)
                            Game_ExFunc.instFxHit(actHitFx.loaded, target, caster);
                    }
                }
                if (radiusDmgAdded)
                    skill.rRunData.setProp(eRoleSkillPropType.damage_x, radiusDmgOrig, false);
                return ret;
            }
            #region backup skill data to cache
            if (skill._backupData == null || skill._backupData.Length == 0)
                skill._backupData = Vals.Inst._defSkillProps.Clone() as Game_RoleSkill_Property[];
            var data = skill.rRunData;
            // The backup is taken after the radius bonus was added, so damage_x is restored
            // separately afterwards.
            data.CopyTo(skill._backupData, 0);
            #endregion
            #region calculate skill data
            calculateSkillRtMod(skill, data, caster, target);//计算技能临时Mod
            calculateDynamicVal(skill);
            #endregion
            var res = Game_Event.onHit(caster, target, skill, exDamage_x, castDir, onHitState, exSkillProp);
            if (res)
            {
                if (hitFxPfb != null)
                {
                    var actHitFx = skill.getRepFx(hitFxPfb);
                    if (SingletonUnity<fx_tool_pool>.Instance.getFx(actHitFx, target.rHitPos) == null)
                        Game_ExFunc.instFxHit(actHitFx.loaded, target, caster);
                }
            }
            #region recovery data
            skill._backupData.CopyTo(data, 0);
            if (radiusDmgAdded)
                data.setProp(eRoleSkillPropType.damage_x, radiusDmgOrig, false);
            #endregion
            return res;
        }

        /// <summary>
        /// 计算技能状态，包括持续MOD以及动态修改属性
        /// </summary>
        /// <param name="caster"></param>
        /// <param name="target"></param>
        /// <param name="skill"></param>
        private static void calculateSkillRtMod(Game_RoleSkill skill,Game_RoleSkill_Property[] skillData, Game_Role caster, Game_Role target)
        {
            //calculate skill runtime mod
            var mods = skill.rRtModSet;
            // Applies runtime mods with caster and target, then runtime skill mods with the data
            // only, both into the given array; the sets come from the mother skill when it has
            // them.
            if (mods != null)
            {
                foreach (var mod in mods)
                {
                    Game_ExFunc.calculate(mod, skillData, caster, target);
                }
            }
            var skillMods = skill.rRtSkillModSet;
            if (skillMods != null)
            {
                foreach (var mod in skillMods)
                {
                    Game_ExFunc.calculate(mod, skillData);
                }
            }
        }
        #region code for range skill
        /// <summary>
        /// Extra target source added to every query. Area queries pass radius and position, forward
        /// queries start, radius, direction and length, and closest queries distance and position.
        /// </summary>
        public event Func<object[], Game_Role[]> _exGetTargetList; 
        /// <summary>
        /// Runs resultAct for every role in the area that passes condtionFunc, by default any
        /// living role; affectEnemy chooses between the opposite layer and the role's own.
        /// </summary>
        public void checkArea(Game_Role role, float radius, Vector3 hitGroundPos, Func<Game_Role, bool> condtionFunc, Action<Game_Role, Game_Role[]> resultAct, bool affectEnemy = true)
        {
            if (role == null) return;
            eLayer oppoLay = affectEnemy ? role.getOppositeLayerE() : role.getSelfLayerE();
            var targetAll = getTargetListByArea(oppoLay, radius, hitGroundPos);
            if (targetAll.Length < 0)
                return;
            Func<Game_Role, bool> defCondExFunc = delegate (Game_Role hitOne)
            {
                return hitOne != null && hitOne.rIsAlive;
            };
            if (condtionFunc == null)
                condtionFunc = defCondExFunc;
            for (int i = 0; i < targetAll.Length; ++i)
            {
                var hitOne = targetAll[i];
                if (condtionFunc(hitOne))
                {
                    resultAct(hitOne, targetAll);
                }
            }
        }

        /// <summary>
        /// Reusable result buffers; each query clears its own one first.
        /// </summary>
        List<Game_Role> _areaRoleList = new List<Game_Role>();
        /// <summary>
        /// Static scratch list shared by all skills for getTargetListByAreaNonAlloc, emptied after
        /// each use.
        /// </summary>
        static List<Game_Role> _targetListByAreaList = new List<Game_Role>();
        List<Game_Role> _forwardRoleList = new List<Game_Role>();
        List<Game_Role> _gameRoleList = new List<Game_Role>();
        HashSet<Game_Role> _tempSkipList = new HashSet<Game_Role>();
        List<Game_Role> _closestRoleList;

        /// <summary>
        /// Finds roles within radius of a point, keeps those passing defCheckCondition and the
        /// optional extra check, and appends the extra source's roles without filtering. A
        /// non-empty result is announced with msg_on_checkAoe naming the first role, through the
        /// summoner and its main attack skill when this role is a substitute. The returned array is
        /// a new copy of the reused buffer.
        /// </summary>
        public Game_Role[] getTargetListByArea(eLayer layer, float radius, Vector3 checkPos  ,Func<Game_Role, bool> exCheckCondition = null)
        {
            Game_Role[] result = Game_ExFunc.CheckAreaDirY(checkPos, radius,4f,layer, true);

            _areaRoleList.Clear();
            foreach(var item in result)
            {
                if (defCheckCondition(item))//基础条件
                {
                    if (exCheckCondition != null)//附加条件
                    {
                        if (exCheckCondition(item))
                            _areaRoleList.Add(item);
                    }
                    else
                    {
                        _areaRoleList.Add(item);
                    }
                }
            }
            //add for untity explosion
            if (_exGetTargetList != null)
            {
                Game_Role[] exResult = _exGetTargetList(new object[] { radius, checkPos });
                _areaRoleList.AddRange(exResult);
            }
 
            if (_areaRoleList.Count > 0 && _role)
            {
                if (_role._misc.IsSubstitute) {
                    var summoner = _role.rwSummoner;
                    summoner.notify("msg_on_checkAoe", summoner, _areaRoleList[0], summoner.rMainAttckSkill, _areaRoleList);
                }
                else
                    _role.notify("msg_on_checkAoe", _role, _areaRoleList[0], this, _areaRoleList);
            }

            return _areaRoleList.ToArray();
        }
        /// <summary>
        /// Same search, filling the caller's list and creating it when null; unlike the array
        /// version it announces through this role even for a substitute.
        /// </summary>
        public void getTargetListByAreaNonAlloc(ref List<Game_Role> result,eLayer layer,float radius, Vector3 checkPos, Func<Game_Role, bool> exCheckCondition = null)
        {
            if (result == null) result = new List<Game_Role>();
            else result.Clear();

            Game_ExFunc.CheckAreaDirYNonAlloc(checkPos,ref _targetListByAreaList, radius,4f, layer, true);
            _areaRoleList.Clear();
            foreach (var item in _targetListByAreaList)
            {
                if (defCheckCondition(item))//基础条件
                {
                    if (exCheckCondition != null)//附加条件
                    {
                        if (exCheckCondition(item))
                            _areaRoleList.Add(item);
                    }
                    else
                    {
                        _areaRoleList.Add(item);
                    }
                }
            }
            _targetListByAreaList.Clear();
            //add for untity explosion
            if (_exGetTargetList != null)
            {
                Game_Role[] exResult = _exGetTargetList(new object[] { radius, checkPos });
                _areaRoleList.AddRange(exResult);
            }

            if (_areaRoleList.Count > 0 && _role)
            {
                _role.notify("msg_on_checkAoe", _role, _areaRoleList[0], this, _areaRoleList);
            }

            result.AddRange(_areaRoleList);

        }
        /// <summary>
        /// Searches from startPos along dir for len with the given radius. Only aoe-tagged skills
        /// whose start mul is below 1 announce msg_on_checkAoe.
        /// </summary>
        public Game_Role[] getTargetListByForward(eLayer layer, Vector3 startPos, float radius, Vector3 dir, float len, bool ignoreY = true)
        {
            Game_Role[] result = Game_ExFunc.CheckAreaForward(startPos, radius, dir, len, layer, true, false);
            _forwardRoleList.Clear();
            foreach (var item in result)
            {
                if (defCheckCondition(item))//基础条件
                    _forwardRoleList.Add(item);
            }
            //add for untity explosion
            if(_exGetTargetList!= null)
            {
                Game_Role[] exResult = _exGetTargetList(new object[] { startPos, radius, dir,len});
                _forwardRoleList.AddRange(exResult);
            }
            if (rRuneTypeAllowed.containWords("aoe", ' ') && _forwardRoleList.Count > 0 && _role && Ex.getProp(rStartData, eRoleSkillPropType.mul) < 1)
            {
                _role.notify("msg_on_checkAoe", _role, _forwardRoleList[0], this, _forwardRoleList);
            }
            return _forwardRoleList.ToArray();
        }
        /// <summary>
        /// Same forward search, filling the caller's list and creating it when null.
        /// </summary>
        public void getTargetListByForwardNonAlloc(ref List<Game_Role> result,eLayer layer,Vector3 startPos, float radius, Vector3 dir, float len, bool ignoreY = true)
        {
            if (result == null) result = new List<Game_Role>();
            else result.Clear();
            Game_ExFunc.CheckAreaForwardNonAlloc(startPos, ref _gameRoleList, radius, dir, len, layer, true, false);
            _forwardRoleList.Clear();
            foreach (var item in _gameRoleList)
            {
                if (defCheckCondition(item))//基础条件
                    _forwardRoleList.Add(item);
            }
            //add for untity explosion
            if (_exGetTargetList != null)
            {
                Game_Role[] exResult = _exGetTargetList(new object[] { startPos, radius, dir, len });
                _forwardRoleList.AddRange(exResult);
            }
            if (rRuneTypeAllowed.containWords("aoe", ' ') && _forwardRoleList.Count > 0 && _role && Ex.getProp(rStartData, eRoleSkillPropType.mul) < 1)
            {
                _role.notify("msg_on_checkAoe", _role, _forwardRoleList[0], this, _forwardRoleList);
            }
            result.AddRange(_forwardRoleList);
        }
        public List<eRoleType> rwBanRoleTypes;
        /// <summary>
        /// Filters candidates for every query. Banned role types are dropped; roles on another
        /// layer are dropped while they ignore damage; on the same layer, s6Goblin roles are
        /// dropped unless this role is s6Goblin too.
        /// </summary>
        public bool defCheckCondition(Game_Role checkRole)
        {
            foreach (eRoleType val in rwBanRoleTypes)
            {
                if (checkRole.rMisc._roleType == val)
                {
                    return false;
                }
            }
            if(_role != null)
            {
                rwRoleLayer = _role.gameObject.layer;
            }
            if (checkRole.gameObject.layer != rwRoleLayer)
            {
                if (checkRole.rwIgnoreDamage)
                    return false;
            }
            else if (_role.rMisc._roleType != eRoleType.s6Goblin && checkRole.rMisc._roleType == eRoleType.s6Goblin)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Nearest role of a team within checkDis, skipping the listed roles; the extra source can
        /// supply a nearer one.
        /// </summary>
        public Game_Role getRole_closest(Vector3 startPos, eLayer team, float checkDis, params Game_Role[] skipRoles)
        {
            _tempSkipList.Clear();
            foreach(var sk in skipRoles)
            {
                _tempSkipList.Add(sk);
            }
            var defRole = Game_ExFunc.getRole_closest(startPos, team, checkDis, _tempSkipList, defCheckCondition);
            if(_exGetTargetList != null)
            {
                var exRoles = _exGetTargetList(new object[] { checkDis, startPos });
                defRole = findClosestRole(startPos, defRole, exRoles);
            }
            return defRole;
        }
        /// <summary>
        /// Keeps whichever of the found role and the extra roles is nearest on the horizontal
        /// plane; extra roles are not filtered.
        /// </summary>
        Game_Role findClosestRole(Vector3 startPos, Game_Role resRole, Game_Role[] exRoles)
        {
            float minSqr = float.MaxValue;
            //结果中拿出最近
            if(resRole)
            {
                var off = resRole.rTrans.position - startPos;
                off.y = 0;
                minSqr = off.sqrMagnitude;
            }
            foreach (Game_Role other in exRoles)
            {
                var otherOff = other.rTrans.position - startPos;
                otherOff.y = 0;
                float otherSqr = otherOff.sqrMagnitude;
                if(otherSqr < minSqr)
                {
                    resRole = other;
                    minSqr = otherSqr;
                }
            }
            return resRole;
        }
        /// <summary>
        /// 获得地图中指定阵营最近的一个角色,不包括所有临时索引角色
        /// </summary>
        /// <param name="team"></param>
        public Game_Role getRole_closest(Vector3 startPos, eLayer team, float checkDis, Func<Game_Role, bool> filterFunc = null, Func<Game_Role,Game_Role,bool> cmpFunc = null)
        {
            // Nearest role using filterFunc and cmpFunc as well as defCheckCondition; extra roles
            // can still replace it.
            var defRole = Game_ExFunc.getRole_closest(startPos, team, checkDis, null, defCheckCondition, filterFunc,cmpFunc);
            if (_exGetTargetList != null)
            {
                var exRoles = _exGetTargetList(new object[] { checkDis, startPos });
                defRole = findClosestRole(startPos, defRole, exRoles);
            }
            return defRole;
        }
        /// <summary>
        /// 获得地图中离pos最近的n个敌人(按距离排序)
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="team"></param>
        /// <returns></returns>
        public List<Game_Role> getRoles_closest(Vector3 pos, eLayer team, float searchDis = 10000)
        {
            // Extra roles are appended after the sorted list without sorting, and the returned
            // list is kept in a field and replaced on the next call.
            _closestRoleList = Game_ExFunc.getRoles_closest(pos, team, searchDis, defCheckCondition);
            //add for untity explosion
            if (_exGetTargetList != null)
            {
                Game_Role[] exResult = _exGetTargetList(new object[] { searchDis, pos });
                _closestRoleList.AddRange(exResult);
            }
            return _closestRoleList;
        }
        #endregion
        /// <summary>
        /// Bonus damage for long combos: nothing below 8 hits, then the per-hit value times the
        /// hits beyond 8, so 11 hits at 0.05 give 0.15. The value passes through the global skill
        /// property manager first.
        /// </summary>
        public float getOverlapDamage(int hitCount)
        {
            if(hitCount < 8)
            {
                return 0;
            }
            float ret = Ex.getProp(rRunData, eRoleSkillPropType.mul_overlapDamage);
            ret = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(_role, eRoleSkillPropType.mul_overlapDamage, ret, "msg_on_update");
            ret *= (Math.Max(hitCount - 8, 0));
            return ret;
        }
        #region condition
        /// <summary>
        /// Reason for the last failed use check. Target checks only raise it (outRange 1,
        /// illegalPos 2, noTarget 3, cannotTarget 4), so over many targets the highest reason wins.
        /// </summary>
        [NonSerialized] Game_RoleSkill.eConditionErrorType _errorLevel;
        public Game_RoleSkill_UseCondition            rUseCondition
        {
            get
            {
                return _useCondition;
            }
        }
        public Game_RoleSkill.eConditionErrorType rwErrorLevel
        {
            set
            {
                _errorLevel = value;
            }
            get
            {
                return _errorLevel;
            }
        }
        /// <summary>
        /// Role-wide and component conditions come first, then the search range decides. allRange
        /// accepts when any member of the chosen team passes the target checks. skillRange searches
        /// around the role with the skill radius; finding nobody gives outRange when candidates
        /// exist (the own team counts the role itself, hence more than 1) and noTarget otherwise.
        /// target needs a passing given target, and summon, totem and ally need such roles to
        /// exist. On failure a hint pops up when showHit is set.
        /// </summary>
        public bool                                   checkUseCondition(Game_Role target=null,bool ai=false, bool showRangeError = true, bool showHit = true)
        {
            if (roleConditionCheck() && iUseConditionCheck())
            {
                _errorLevel = eConditionErrorType.none;
                switch (_useCondition._searchRange)
                {
                    case    eRoleSkill_SearchRange.dontNeedTarget:
                        return true;
                    case    eRoleSkill_SearchRange.allRange:
                        HashSet<Game_Role> team = _useCondition._selfTeam ? _role.getSelfTeam() : _role.getOppositeTeam();
                        if(team.Count > 0)
                            foreach(var checkTarget in team)
                            {
                                if (targetCondtionCheck(checkTarget, ai, showRangeError))
                                    return true;
                            }
                        else
                            _errorLevel = eConditionErrorType.noTarget;
                        break;
                    case    eRoleSkill_SearchRange.skillRange:
                       
                        float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
                        Vector3 realClickPos = Game_ExFunc.fitOnTerrain(_role.rTrans.position);
                        eLayer lay = _useCondition._selfTeam ? _role.getSelfLayerE() : _role.getOppositeLayerE();
                        var targets = getTargetListByArea(lay,radius, realClickPos);
                        if (targets.Length == 0)
                        {
                            if ((_useCondition._selfTeam
                                ? _role.getSelfTeam().Count > 1
                                : _role.getOppositeTeam().Count > 0)
                                )
                            {
                                if(showRangeError)
                                    _errorLevel = eConditionErrorType.outRange;
                            }
                            else
                                _errorLevel = eConditionErrorType.noTarget;
                        }
                        else
                            foreach(var checkTarget in targets)
                            {
                                if (targetCondtionCheck(checkTarget, ai, showRangeError))
                                    return true;
                            }
                        break;
                    case    eRoleSkill_SearchRange.target:
                        if (target == null)
                        {
                            _errorLevel = eConditionErrorType.noTarget;
                        }
                        else if (targetCondtionCheck(target, ai, showRangeError))
                        {
                            return true;
                        }
                        break;
                    case    eRoleSkill_SearchRange.summon:
                        if (_role.getRoleTeam(eRoleType.summon).Count == 0)
                        {
                            _errorLevel = eConditionErrorType.noTarget;
                        }
                        else
                            return true;
                        break;
                    case    eRoleSkill_SearchRange.totem:
                        if (_role.getRoleTeam(eRoleType.totem).Count == 0)
                        {
                            _errorLevel = eConditionErrorType.noTarget;
                        }
                        else
                            return true;
                        break;
                    case eRoleSkill_SearchRange.ally:
                        if (_role.getSelfTeam().Count == 1)
                        {
                            _errorLevel = eConditionErrorType.noTarget;
                        }
                        else
                            return true;
                        break;
                    default:
                        return true;
                }
            }
            if (showHit)
                printErrorInfo();

            return false;
        }

        /// <summary>
        /// Shows the hint that matches the stored reason unless the use condition turns hints off;
        /// none pops nothing.
        /// </summary>
        void printErrorInfo()
        {
            if (_useCondition._dontShowHint)
                return;
            switch (_errorLevel)
            {
                case    eConditionErrorType.outRange:
                    Game_ExFunc.popHintMsg("hint_outOfRange", _role.rHitPos, default(Color),default(Vector3), _role);
                    break;
                case    eConditionErrorType.illegalPos:
                    Game_ExFunc.popHintMsg("hint_errorPos", _role.rHitPos, default(Color), default(Vector3), _role);
                    break;
                case    eConditionErrorType.noTarget:
                    Game_ExFunc.popHintMsg("hint_noTarget", _role.rHitPos, default(Color), default(Vector3), _role);
                    break;
                case    eConditionErrorType.cannotTarget:
                    Game_ExFunc.popHintMsg("hint_cannotTarget", _role.rHitPos, default(Color), default(Vector3), _role);
                    break;
                case    eConditionErrorType.lowHp:
                    Game_ExFunc.popHintMsg("hint_lowHP", _role.rHitPos, default(Color), default(Vector3), _role);
                    break;
                case    eConditionErrorType.noElementCharges:
                    Game_ExFunc.popHintMsg("hint_noElemCharges", _role.rHitPos, default(Color), default(Vector3), _role);
                    break;
            }
        }
        /// <summary>
        /// Runs the per-target filters in order and stops at the first failure: stealth, range,
        /// standable position, freeze state, flying or immobile bans, required buff tag and banned
        /// role types.
        /// </summary>
        bool targetCondtionCheck(Game_Role target, bool ai, bool showRangeError = true)
        {
            if (_useCondition._skipStealth && target.rwStealth)
                return false;
            if (_useCondition._checkSkillRange && !isPosInRange(target, true, ai))
            {
                // Out of range is recorded only when showRangeError is set and no reason is stored
                // yet.
                if((int)_errorLevel < 1 & showRangeError)
                    _errorLevel = eConditionErrorType.outRange;
                return false;
            }
            if (_useCondition._legalPosition && !Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(target.rTrans.position)))
            {
                if ((int)_errorLevel < 2)
                    _errorLevel = eConditionErrorType.illegalPos;
                return false;
            }
            if (_useCondition._freezeType != eRoleFreezeType.none)
            {
                if (target.rFreezeStatus != _useCondition._freezeType)
                {
                    if ((int)_errorLevel < 3)
                        _errorLevel = eConditionErrorType.noTarget;
                    return false;
                }
            }
            if (_useCondition._banMonMoveType != eMonMoveType.none)
            {
                if(target.rMisc._flyHeight.x > 0.1f && _useCondition._banMonMoveType == eMonMoveType.fly)
                {
                    if ((int)_errorLevel < 2)
                        _errorLevel = eConditionErrorType.illegalPos;
                    return false;
                }
                if(target.rMisc._canNotMove && _useCondition._banMonMoveType == eMonMoveType.cannotMove)
                {
                    if ((int)_errorLevel < 2)
                        _errorLevel = eConditionErrorType.illegalPos;
                    return false;
                }
            }
            // A target passes when any of its buffs has tags containing the required words.
            if (_useCondition._buffTag != "")
            {
                bool isContainBuffTag = false;
                var buffs = target.getBuffs();
                foreach (var buff in buffs.Values)
                {
                    if ((buff as Game_RoleBuff).rBuffTag.containWords(_useCondition._buffTag , ' '))
                    {
                        isContainBuffTag = true;
                        break;
                    }
                }
                if (!isContainBuffTag)
                {
                    if ((int)_errorLevel < 3)
                        _errorLevel = eConditionErrorType.noTarget;
                    return false;
                }
            }
            if (_useCondition._cannotBe.Length > 0 && _useCondition._cannotBe.contains( target.rMisc._roleType ))
            {
                if ((int)_errorLevel < 4)
                    _errorLevel = eConditionErrorType.cannotTarget;
                return false;
            }
            return true;
        }

        /// <summary>
        /// IGame_RoleSkill_UseCondition components collected by init; every one must allow use.
        /// </summary>
        private IGame_RoleSkill_UseCondition[] _useConditionList;
        bool iUseConditionCheck()
        {
            foreach(var con in _useConditionList)
            {
                if (con.canUse() == false)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// HP rate is current over max HP, at least 0. A minimum or maximum only counts when above
        /// 0.0001: a minimum of 0.3 refuses a role at 25 of 100 HP with lowHp. Each listed element
        /// must have usable charges.
        /// </summary>
        bool roleConditionCheck()
        {
            Game_Role_Property[] data = _role.getFData();
            var HPRate = Math.Max(data.getProp(eRolePropType.rtHp, _role) / data.getProp(eRolePropType.hp, _role), 0);
            if(_useCondition._HPRateInv._min > 0.0001f)
            {
                if(HPRate < _useCondition._HPRateInv._min)
                {
                    _errorLevel = eConditionErrorType.lowHp;
                    return false;
                }
            }
            if (_useCondition._HPRateInv._max > 0.0001f)
            {
                if (HPRate > _useCondition._HPRateInv._max)
                {
                    // Going over the maximum sets no reason, so the previous reason stays.
                    return false;
                }
            }
            if (_useCondition._canUseElemTypes.Length > 0)
                foreach (var val in _useCondition._canUseElemTypes)
                {
                    if (!_role.rRoleElemChargesMgr.canUseRtElemCharges(val))
                    {
                        _errorLevel = eConditionErrorType.noElementCharges;
                        return false;
                    }
                }
            return true;
        }
        #endregion

        #region skill sypeed
        /// <summary>
        /// Wait time and animation scale worked out by calculateSkillSpd and used by
        /// playAniWithEvts.
        /// </summary>
        SkillSpd _skillSpd = new SkillSpd();
        /// <summary>
        /// Summed clip lengths added through addAniDurInSkillDur since the last reset.
        /// </summary>
        float _skillDuration;
        /// <summary>
        /// Marks a skill as damaging for hasDmage even without damage properties.
        /// </summary>
        public bool IsDamageSkill;
        /// <summary>
        /// 获得技能释放时长，角色真正开始攻击时重置为0
        /// </summary>
        public float                                  getSkillDuration()
        {
            return _skillDuration;
        }
        /// <summary>
        /// 获得结束等待时间
        /// </summary>
        public float getWaitTime()
        {
            return _skillSpd._waitTime;
        }
        /// <summary>
        /// 获得技能动作播放系数,动画播放时间=动作时间/系数
        /// </summary>
        public float getAniScale()
        {
            return _skillSpd._aniTimeScale;
        }
        public void resetSkillDuration()
        {
            _skillDuration = 0;
        }
        public void addAniDurInSkillDur(Game_Role role, string clipName)
        {
            if (clipName.isNull()) return;
            _skillDuration += role.getAniDuration(clipName);
        }
        /// <summary>
        /// Derives animation scale and extra wait from speed. The bonus is 1 + atk_spd or cast_spd,
        /// adjusted by the global property manager. Roles other than players, traps and totems wait
        /// out the gap when their summed clips are shorter than one original attack. Speed is role
        /// speed times the bonus, capped at atkSpdMin and floored at 0.1. Example: original speed 1
        /// and new speed 1.5 give a 1 second base and a 0.667 second actual time, so clips play at
        /// 1.5 and the wait shrinks by the same factor.
        /// </summary>
        public void calculateSkillSpd()
        {
            _skillSpd._waitTime = 0f;
            eRolePropType typeProp = _aniScaleType == eRoleSkill_AniScaleType.use_atkSpd ? eRolePropType.atkSpd : eRolePropType.castSpd;
            eRoleSkillPropType addProp = (typeProp == eRolePropType.atkSpd ? eRoleSkillPropType.atk_spd : eRoleSkillPropType.cast_spd);
            float addSpd = 1 + rRunData.getProp(addProp);
            addSpd = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(_role, addProp, addSpd, "msg_on_update", _role, null, this);
            var oriAtkspd = typeProp == eRolePropType.atkSpd ? _role.rwOriginalAtkSpd : _role.rwOirginalCastSpd;
            float oriAtkTime = 1f / oriAtkspd;
            #region Delay Calculate
            //技能本身播放时间小于角色基础攻速情况，动作需要额外等待
            if (_skillDuration < oriAtkTime && _role.rMisc._roleType != eRoleType.player && _role.rMisc._roleType != eRoleType.trap && _role.rMisc._roleType != eRoleType.totem)
            {
                _skillSpd._waitTime = oriAtkTime - _skillDuration;
            }
            #endregion
            float minAtkSpd = Ex.getProp(rRunData, eRoleSkillPropType.atkSpdMin);
            float defSpd = _role.getFData().getProp(typeProp, _role) * addSpd;
            defSpd = Math.Max(Math.Min(defSpd, minAtkSpd), 0.1f);
            float actAtkTime = 1.0f / defSpd;
            float realScal = actAtkTime == oriAtkTime ? 1f : actAtkTime / oriAtkTime;  //比值最小限制0.1/defSpd
            _skillSpd._aniTimeScale = 1.0f / realScal;
            //等待时间最高和动画一样放大缩小
            _skillSpd._waitTime *= realScal;
        }
        /// <summary>
        /// 傳送門 圖騰 陷阱的特殊处理
        /// </summary>
        /// <returns></returns>
        public float calReleaseSpSummonScale(float aniTime, eRoleSkill_FormType spSummonType)
        {
            // Animation scale for placing traps (attack speed) or totems and portals (cast speed),
            // worked out like calculateSkillSpd but without the wait time or the global manager.
            eRolePropType typeProp = spSummonType == eRoleSkill_FormType.trap ? eRolePropType.atkSpd : eRolePropType.castSpd;
            float addSpd = typeProp == eRolePropType.atkSpd ? 1f + Ex.getProp(rRunData, eRoleSkillPropType.atk_spd) : 1f + Ex.getProp(rRunData, eRoleSkillPropType.cast_spd);
            float minAtkSpd = Ex.getProp(rRunData, eRoleSkillPropType.atkSpdMin);
            float defSpd = _role.getFData().getProp(typeProp, _role) * addSpd;
            defSpd = Math.Max(Math.Min(defSpd, minAtkSpd), 0.1f);
            var actAtkTime = 1.0f / defSpd;
            var oriAtkspd = typeProp == eRolePropType.atkSpd ? _role.rwOriginalAtkSpd : _role.rwOirginalCastSpd;
            float oriAtkTime = 1f / oriAtkspd;
            float realScal = actAtkTime == oriAtkTime ? 1f : actAtkTime / oriAtkTime;  //比值最小限制0.1/defSpd
            var res = (1f / realScal);
            return res;
        }
        #endregion
        #region code for ui show hud btn skill property need be used

        /// <summary>
        /// Flags a skill as damaging for the HUD: any positive attack property, a stored dynamic
        /// extra-damage value, a runtime mod aimed at extra damage, fatalRate or fatalPower, or
        /// IsDamageSkill.
        /// </summary>
        public bool hasDmage
        {
            get
            {
                if (rRunData.getProp(eRoleSkillPropType.atkP) > 0.001f) return true;
                if (rRunData.getProp(eRoleSkillPropType.atkM) > 0.001f) return true;
                if (rRunData.getProp(eRoleSkillPropType.atkP_roleRate) > 0.001f) return true;
                if (rRunData.getProp(eRoleSkillPropType.atkM_roleRate) > 0.001f) return true;
                if (_dynamicValDic != null)
                {
                    if (_dynamicValDic.ContainsKey(eRoleSkillPropType.damage_ex_p)) return true;
                    if (_dynamicValDic.ContainsKey(eRoleSkillPropType.damage_ex_m)) return true;
                }
                if(_rtModSet != null)
                {
                    foreach (Game_RoleSkill_RtMod val in _rtModSet)
                    {
                        eRoleSkillPropType type = val._to;
                        if ( type == eRoleSkillPropType.damage_ex_p 
                            || type == eRoleSkillPropType.damage_ex_m 
                            || type == eRoleSkillPropType.fatalRate
                            || type == eRoleSkillPropType.fatalPower)
                            return true;
                    }
                }
                if (IsDamageSkill)
                    return true;
                return false;
            }
        }
        #endregion
        #region bindSkill
        /// <summary>
        /// Bindings by skill name with accumulated extra power, and by equipment id with its power.
        /// </summary>
        protected Dictionary<string, int> _bindedSkillDict = new Dictionary<string, int>();
        protected Dictionary<long , int> _bindedEquipDict = new Dictionary<long, int>();

        #region 系统会主动避免相同Bind Equip ID
        /// <summary>
        /// Binds or unbinds a random property. Properties bound to the current skill are keyed by
        /// equipment id; others accumulate on the named skill.
        /// </summary>
        public void bindSkill(Data_ItemRandProp randProp, long equipID, int exPower, bool bind = true)
        {
            if (randProp._isBindCurrentSkill)
            {
                if (bind)
                {
                    _bindedEquipDict.Add(equipID, exPower);
                    return;
                }
                _bindedEquipDict.Remove(equipID);
            }
            else
            {
                if (randProp._bindSkillName != "")
                {
                    setSkillName(randProp._bindSkillName, exPower, bind);
                }
            }
                
        }
        /// <summary>
        /// Binding adds exPower to the name's total and unbinding subtracts it, dropping the name
        /// at 0 or less: bind 2, bind 1, unbind 3 leaves nothing.
        /// </summary>
        void setSkillName(string name, int exPower, bool bind = true)
        {
            if (bind)
            {
                if (_bindedSkillDict.ContainsKey(name))
                {
                    _bindedSkillDict[name] += exPower;
                    return;
                }
                _bindedSkillDict.Add(name, exPower);
                return;
            }
            if (_bindedSkillDict.ContainsKey(name))
            {
                _bindedSkillDict[name] -= exPower;
                if (_bindedSkillDict[name] <= 0)
                    _bindedSkillDict.Remove(name);
            }
        }

        public bool hasBindSkill()
        {
            if (_bindedEquipDict.Count > 0) return true;
            if (_bindedSkillDict.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// Tests whether a bound passive covers a skill, judged by its mother when it has one. Once
        /// any name is bound only names count: the skill's name must contain the key as
        /// '_'-separated words, and names containing legacy only match keys that contain it too.
        /// Without bound names, the source equipment's save id must be bound.
        /// </summary>
        public bool checkBindSkill(Game_RoleSkill skill)
        {
            if (skill == null) return false;
            Game_RoleSkill realSkill = skill.rwMotherSkill == null ? skill : skill.rwMotherSkill;
            if (_bindedSkillDict.Count > 0)
            {
                var name = realSkill.name;
                foreach (var item in _bindedSkillDict)
                {
                    if (name.containWords(item.Key, '_'))
                    {
                        if (name.Contains("legacy"))
                        {
                            if (!item.Key.Contains("legacy"))
                                continue;
                            else
                                return true;
                        }
                        else
                            return true;
                    }
                }
                return false;
            }
            if ( realSkill.rwFromItemData == null || realSkill.rwFromItemData.Length < 2)
                return false;
            Game_ItemEquip_Save equipSave = Game_ItemEquip_Save.loadStr(realSkill.rwFromItemData[1]);
            return _bindedEquipDict.ContainsKey(equipSave._id);
        }

        /// <summary>
        /// Returns the bound power, or -1 for none. Legacy name matches return the stored value,
        /// other name matches and equipment matches one less, so a name bound with 3 gives 2.
        /// Unlike checkBindSkill, a failed name search falls through to the equipment check.
        /// </summary>
        public int getBindSkillPower(Game_RoleSkill skill)
        {
            if (skill == null) return -1;
            Game_RoleSkill realSkill = skill.rwMotherSkill == null ? skill : skill.rwMotherSkill;
            if (_bindedSkillDict.Count > 0)
            {
                var name = realSkill.name;
                foreach (var item in _bindedSkillDict)
                {
                    if (name.containWords(item.Key, '_'))
                    {
                        if (name.Contains("legacy"))
                        {
                            if (!item.Key.Contains("legacy"))
                                continue;
                            else
                                return item.Value;
                        }
                        else
                            return item.Value - 1;
                    }
                }
            }
            if (realSkill.rwFromItemData == null || realSkill.rwFromItemData.Length < 2)
                return -1;
            if (_bindedEquipDict.Count > 0)
            {
                Game_ItemEquip_Save equipSave = Game_ItemEquip_Save.loadStr(realSkill.rwFromItemData[1]);
                if (_bindedEquipDict.ContainsKey(equipSave._id))
                    return _bindedEquipDict[equipSave._id] - 1;
            }
            return -1;
        }
        #endregion
        #endregion
        #region code for static run time 

        /// <summary>
        /// True when no affect tags are set or the skill's combined tags contain them.
        /// </summary>
        public bool checkGlbAffectType(Game_RoleSkill skill)
        {
            if (_glbAffectType.isNull()) return true;
            return skill.rRuneTypeAllowed.containWords(_glbAffectType, ' ');
        }

        /// <summary>
        /// Sp status values this skill contributes to its role through getSetSpStatus.
        /// </summary>
        [SerializeField] [Header("———特殊属性调整，默认技能基类直接生效———")] protected Game_Role_SpStatusProperty[] _spStatus;
        /// <summary>
        /// Result of the latest runtime condition check in onMsg.
        /// </summary>
        bool _isSpRtConditionOk;
        #endregion
        #region toteam trap special skill
        public virtual float getTotemPressTime() { return 1.5f; }

        public virtual float getTotemAtkDis()
        {
            return getAtkDis();
        }
        #endregion

        #region def freexze use cd releasa
        /// <summary>
        /// Registers with the role's sp status list when the skill has sp status entries; init must
        /// already have set the role by then.
        /// </summary>
        void Start()
        {
            if (_spStatus.Length > 0)
            {
                _role.rChangeSpStatus.Add(this);
            }
        }

        void OnDestroy()
        {
            _forwardRoleList.Clear();
            if (_role && _role.rChangeSpStatus.Contains(this))
            {
                _role.rChangeSpStatus.Remove(this);
            }
        }

        /// <summary>
        /// Contributes sp status while static conditions hold or the last runtime check passed, and
        /// null otherwise.
        /// </summary>
        public virtual Game_Role_SpStatusProperty[] getSetSpStatus()
        {
            if(isStaticConditionOk())
                return _spStatus;
            if(_isSpRtConditionOk)
                return _spStatus;
            return null;
        }

        #endregion

        #region 熔炼技能临时周期副本，日后有需求优化掉
        public SkillTempFireData rwSkillTempFireData { get; set; }

        #endregion

        /// <summary>
        /// Pairs a role property, a skill property and a value.
        /// </summary>
        protected struct stPropKey
        {
            public eRolePropType _role;
            public eRoleSkillPropType _skill;
            public float _val;
            public stPropKey(eRolePropType rolePropType, eRoleSkillPropType skillPropType, float val)
            {
                _role = rolePropType;
                _skill = skillPropType;
                _val = val;
            }
        }

        /// <summary>
        /// The numbers rank the reasons: target checks only overwrite a lower one.
        /// </summary>
        public enum eConditionErrorType
        {
            none = 0,
            outRange = 1,
            illegalPos = 2,
            noTarget = 3,
            cannotTarget = 4,
            lowHp = 5,
            noElementCharges = 6,
        }
    }
}
