/*
 * Applies a timed, stackable status effect to one game role, as a component on its own object. The
 * first call to start() binds the role, caster and skill, picks an attach bone and applies stat
 * modifiers through affect(true); later calls take the modifiers off, recompute the stack level
 * and duration, then apply them again. Update() keeps the object on the role's bone, counts down
 * the remaining time, and asks the role to delete the effect when time runs out or a bound skill
 * or caster is gone. At a fixed interval it runs rtMod(), which changes current values such as
 * health or shield and shows floating numbers. end() takes the modifiers off and hands child
 * effects away, while IsShowIcon() and GetBuffDes() build per-sprite UI text and cache it until a
 * clear message arrives.
 */
using CommonCode;
using FMODUnity;
using Shimmer;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Ex = JalmeDex.Ex;

namespace JalmeDex
{
    /// <summary>
    /// Gives the role access to an effect's special-status entries together with the role the
    /// effect is attached to.
    /// </summary>
    public interface IGame_Role_SpStatusProp
    {
        Game_Role_SpStatusProperty[] getSetSpStatus();
        Game_Role rRole { get; }
    }

    /// <summary>
    /// Implements the interface by returning _setSpStatus and the bound role; start() adds the
    /// instance to the role's rChangeSpStatus list only when that array is not empty, and OnDestroy
    /// takes it out again.
    /// </summary>
    public class Game_RoleBuff : CommonCode.Game_Cell, IGame_Role_SpStatusProp
    {
        //ui相关属性
        [SerializeField] private Sprite _uiIcon;
        [SerializeField] private string _gameName;
        [SerializeField, Multiline] private string _desc;
        /// <summary>
        /// IsShowIcon matches icons to modifiers by position: the sprite at index i is described
        /// from _modData[i].
        /// </summary>
        [SerializeField] private Sprite[] _icon; //(修改需要修改 CalcBuffIconDetail.GetEquipMasterBuffList 相关代码)
        [SerializeField] private Color _iconColor;
        [SerializeField] private Color _iconTextColor;
        [SerializeField] private Transform _iconTextAttackTrans;

        /// <summary>
        /// Matched against "dot" and "heal" in Awake, and passed to the caster's calRtBuffMod so
        /// the caster's bonuses can be chosen by this tag.
        /// </summary>
        [SerializeField] private string _buffTag = "";
        /// <summary>
        /// Base duration in seconds; start() adds its exTime argument and keeps the larger of that
        /// sum and the duration kept from earlier calls.
        /// </summary>
        [SerializeField] private float _time = 1f;

        //绑定bone相关属性
        [SerializeField] private string[] _attachBone;
        /// <summary>
        /// Checked after _attachBone, so when this bone exists it wins over whichever _attachBone
        /// entry was found first.
        /// </summary>
        [SerializeField] private string _attachSpBone;
        /// <summary>
        /// When set and the role's skin has a suit avatar, bones are looked up in the suit avatar's
        /// skeleton instead of on the role.
        /// </summary>
        [SerializeField] private bool _useSuitSkinBone;
        /// <summary>
        /// Copies the y rotation of the role's skeleton transform onto this object every frame; x
        /// and z stay at zero.
        /// </summary>
        [SerializeField] private bool _attachRotY;
        /// <summary>
        /// Flips the x scale sign every frame according to which side of the camera the role faces.
        /// </summary>
        [SerializeField] private bool _attachScaleDir;
        /// <summary>
        /// Raises the attach point by the role's state height, or by the height the skin reports
        /// for its health bar.
        /// </summary>
        [SerializeField] private bool _fitStateHeight;
        [SerializeField] private bool _fitScale;

        //属性相关属性（无需关心）
        [SerializeField] eBuffResistType _resistType;
        /// <summary>
        /// Entries whose type is one of the rt* current-value types are applied per tick by
        /// rtMod(); all others are stat modifiers applied and removed by affect().
        /// </summary>
        [SerializeField] private Game_Role_PropMod[] _modData;
        /// <summary>
        /// Per-stack increments: for each _modData entry the value of the entry with the same
        /// property type here is added once for every stack above the first.
        /// </summary>
        [SerializeField] private Game_Role_PropMod[] _overlapData;
        /// <summary>
        /// A non-empty array makes start() register this instance in the role's rChangeSpStatus
        /// list.
        /// </summary>
        [SerializeField] protected Game_Role_SpStatusProperty[] _setSpStatus;
        /// <summary>
        /// When false, _exPower is left out of the multiplier in both affect() and caclulateMod().
        /// </summary>
        [SerializeField] private bool _usePowerModData = true; //权值加成属性数据
        [SerializeField] private bool _isIgnoreImmune = false;
        /// <summary>
        /// Only used when above zero, and only multiplies per-tick rtHp changes on roles whose type
        /// is boss, e.g. 0.5 halves each tick.
        /// </summary>
        [SerializeField, Tooltip("扣血buff在boss身上生效百分比")] private float _rtHpModRateByRoleType = 0f;

        //升级相关属性（无需关心）
        [SerializeField] private int _overlapLvMax;
        /// <summary>
        /// Each point of _exPower raises the stack cap by this much; see rCurOverlapMax.
        /// </summary>
        [SerializeField] private int _upgradeOverlapLvMax = 0;
        /// <summary>
        /// Below 1, restacking adds levels; at 1 or more the new level is (old + added) * this
        /// value - 1, truncated.
        /// </summary>
        [SerializeField] private float _overlapMul;

        //时间相关属性（无需关心）
        [SerializeField] private bool _timePermanent = false;

        /// <summary>
        /// Per-stack amount scaled in rTakeMoreAoeDamage; only read through that property.
        /// </summary>
        [SerializeField] private float _takeMoreAoeDamage = 0f; 
        //重复覆盖相关属性
        [SerializeField] private bool _reInit = false;
        /// <summary>
        /// When set, every start() restarts the tick timer and applies one tick immediately instead
        /// of waiting for Update().
        /// </summary>
        [SerializeField] private bool _reRtModInAdd = false;
        /// <summary>
        /// When set, a restack skips taking the stat modifiers off and putting them back, so they
        /// keep the values computed for the earlier stack level.
        /// </summary>
        [SerializeField] private bool _reInitDontReMod = false;
        /// <summary>
        /// When set, start() asks the role passed in to recalculate its data after everything else
        /// is applied.
        /// </summary>
        [SerializeField] private bool _reCalRoleData = false; 

        //加buff播放相关属性     
        [SerializeField][EventRef] private string _startSnd = null;
        /// <summary>
        /// Played on the first add and again on a restack whenever the stack level rises.
        /// </summary>
        [SerializeField][EventRef] private string _addOverlapSnd = null;
        /// <summary>
        /// Instantiated under this object only on the first add and only when a cast skill is
        /// known, through the skill's getRepFx replacement lookup.
        /// </summary>
        [SerializeField] private RefGameObject _fxPfb;

        //持续扣加血相关属性
        [SerializeField] private ParticleSystem _rtModPlayFxPfb = null;
        /// <summary>
        /// Played on every periodic tick.
        /// </summary>
        [SerializeField][EventRef] private string _rtModSnd = null;
        /// <summary>
        /// Seconds between ticks before modifiers; rCurRtModInv raises anything below 0.1 to 0.1.
        /// </summary>
        [SerializeField] private float _rtModInv = 1f;
        /// <summary>
        /// Counted down in Update() before the first tick; the field itself is decremented, so the
        /// delay is used up once per instance.
        /// </summary>
        [SerializeField] private float _rtDelay;
        
        //series播放动画相关属性
        [SerializeField] private string _freezeClip;
        /// <summary>
        /// Passed to processDead when a tick kills the role, and used to pick the element when
        /// _recordElemDamage is on.
        /// </summary>
        [SerializeField] private eKillType _killType;

        //变色相关属性
        [SerializeField] private bool _changeColor = false;
        /// <summary>
        /// Registered with the role under this object's instance id on the first add and removed in
        /// OnDestroy.
        /// </summary>
        [SerializeField] private Color _keepColor = Color.white;
        /// <summary>
        /// Flashed on the role at each tick when _changeColor is set.
        /// </summary>
        [SerializeField] private Color _blinkColor = Color.white;

        //绑定检测相关属性（无需关心）
        [SerializeField] private bool _bindSkill;
        /// <summary>
        /// When set, Update() deletes the effect once the caster is null or dead, unless
        /// _cantSameCaster lets other casters keep it.
        /// </summary>
        [SerializeField] private bool _bindCaster;
        /// <summary>
        /// When set, Update() deletes the effect as soon as the cast skill reports it is not
        /// active.
        /// </summary>
        [SerializeField] private bool _checkSkillIsActived = false;
        /// <summary>
        /// When set, a restack from a skill whose name was seen before keeps the stack level
        /// instead of adding to it; the duration is still refreshed.
        /// </summary>
        [SerializeField] private bool _overlapBanSameSkill = false;
        /// <summary>
        /// Comma-joined names of skills already seen; a new name counts as seen when this string
        /// contains it.
        /// </summary>
        private string _recordSkills = null;
        /// <summary>
        /// Each caster may add only once; a repeat call from the same caster returns before
        /// anything changes, and the list of casters later drives the stack level in Update().
        /// </summary>
        [SerializeField] private bool _cantSameCaster;

        //overlapfx相关属性
        [SerializeField] private bool _forceEndFx;
        /// <summary>
        /// Played on every restack, never on the first add.
        /// </summary>
        [SerializeField] private ParticleSystem _rePlayFx = null;
        /// <summary>
        /// Activated and played whenever a start() call leaves the stack level equal to the cap,
        /// the first add included.
        /// </summary>
        [SerializeField] private ParticleSystem _maxOverlapLvPlayFx = null;
        /// <summary>
        /// In end(), child effects are put under the role's transform instead of being left at the
        /// scene root.
        /// </summary>
        [SerializeField] private bool _endFxDetachToRole;
        /// <summary>
        /// Each entry is sent as a notification at the end of every start() call; see the loop
        /// there for who receives it.
        /// </summary>
        [Header("——加buff时触发消息——")]
        [SerializeField] private buffMsg[] _msgs;

        //伤害统计
        [SerializeField] private bool _recordElemDamage = false;

        /// <summary>
        /// When set and a level is running, Awake registers a level-destroy callback that deletes
        /// this effect from its role if the role is still alive.
        /// </summary>
        [Header("——关卡结束时停止——")]
        [SerializeField] private bool _destroyOnLevelEnd;

        /// <summary>
        /// Null until the first start(); start() uses this to tell a first add from a restack.
        /// </summary>
        private Game_Role _role;
        /// <summary>
        /// Holds the latest non-null caster passed to start(); a null caster argument keeps the
        /// previous one.
        /// </summary>
        private Game_Role _caster;
        private Game_RoleSkill _castSkill;
        /// <summary>
        /// Filled by the caster's calRtBuffMod; its _overlap_x, _power_x, _time_x and
        /// _modInvReduce_x fields scale the cap, values, duration and tick interval.
        /// </summary>
        private Game_RoleBuff_Mod _rtBuffMod = new Game_RoleBuff_Mod();
        /// <summary>
        /// Scales every stat and per-tick value; it must not change between a pair of affect(true)
        /// and affect(false) calls, or the removal will not cancel the addition.
        /// </summary>
        [NonSerialized] public float effectMul = 1f; //效果强度
        /// <summary>
        /// Power level from the latest start(); adds to the value multiplier and, through
        /// _upgradeOverlapLvMax, to the stack cap.
        /// </summary>
        private int _exPower;
        private int _overlapLv;
        private bool _hasRtMod;
        /// <summary>
        /// Remaining seconds; Update() deletes the effect once this drops below -0.0001.
        /// </summary>
        private float _timeLeft;
        private float _curRtModInv;
        /// <summary>
        /// Seconds until the next tick; zero at creation, so the first tick comes right after
        /// _rtDelay runs out.
        /// </summary>
        private float _rtTimeStamp;
        /// <summary>
        /// Stops Update() from scheduling a second delayed skill check while one is waiting.
        /// </summary>
        private bool _preDel;
        /// <summary>
        /// Name and type of the last cast skill, used by findSameSkill() to look the skill up again
        /// on the caster.
        /// </summary>
        private string _skillName;
        private eRoleSkillType _skillType;
        /// <summary>
        /// Seconds counted down since the last start() or refreshTime(); updateBuffModData
        /// subtracts it when it recomputes the remaining time.
        /// </summary>
        private float _timeAlreayLeft;
        /// <summary>
        /// Longest base duration given to any start() so far, before the _time_x bonus is applied.
        /// </summary>
        private float _timeOriginalLast;
        /// <summary>
        /// Invoked at the end of end() with this instance.
        /// </summary>
        public Action<Game_RoleBuff> _onEndCallBack;

        /// <summary>
        /// Name of the bone chosen in start(); updatePos() follows it each frame.
        /// </summary>
        private string _resAttachId;
        /// <summary>
        /// Casters that have added this effect; only filled when _cantSameCaster is set.
        /// </summary>
        private List<Game_Role> _casterList = new List<Game_Role>();
        /// <summary>
        /// Other Game_RoleBuff_Sp components on the same object; they are told about init, restack,
        /// affect, tick, expiry and messages.
        /// </summary>
        private Game_RoleBuff_Sp[] _spAffectList;
        /// <summary>
        /// Owns the listener that clears the description caches; destroyed in OnDestroy.
        /// </summary>
        private MessengerGroup _messengerGroup;

        /// <summary>
        /// Set in Awake; refreshAniSpd() does nothing unless a _modData entry changes move speed.
        /// </summary>
        private bool _hasMoveSpd;
        private bool _isDot;
        private bool _isHeal;
        /// <summary>
        /// Only y is ever written, so the applied rotation has zero x and z.
        /// </summary>
        private Vector3 _angles;

        /// <summary>
        /// Description text per icon sprite, filled by IsShowIcon and read by GetBuffDes.
        /// </summary>
        private Dictionary<Sprite, string> _dicDesBuffIcon = new Dictionary<Sprite, string>();
        /// <summary>
        /// Per-sprite cache for IsShowIcon: 1 means show, 0 means hide.
        /// </summary>
        private Dictionary<Sprite, int> _dicBuffIconIsShow = new Dictionary<Sprite, int>();

        /// <summary>
        /// Returns null for an empty name and for a name that RtEquipUtil.TryGetRolePropType
        /// accepts as a property type; any other name is loaded from "pfb/buff/" plus the name.
        /// </summary>
        public static Game_RoleBuff getPfb(string pfbName)
        {
            if (string.IsNullOrEmpty(pfbName))
            {
                return null;
            }

            eRolePropType proType = default(eRolePropType);
            if (RtEquipUtil.TryGetRolePropType(pfbName, out proType))
            {
                return null;
            }

            var res = CommonCode.ResLoader.Load<Game_RoleBuff>("pfb/buff/" + pfbName);

            return res;
        }
        private  static  System.Collections.IEnumerable _boneList = Const._boneList;

        /// <summary>
        /// Builds the per-instance state that does not depend on a role: the message listener, the
        /// list of sibling special components and the flags derived from _modData and _buffTag.
        /// </summary>
        private void Awake()
        {
            //库逻辑
            _messengerGroup = new MessengerGroup();

            _messengerGroup.AddListener(ENotify.RemoveAllBuffDes, OnRemoveAllBuffDes);

            _spAffectList = GetComponents<Game_RoleBuff_Sp>();
            // Any special component counts as periodic work, so Update() runs the tick path even
            // when _modData holds no rt* entry.
            if (_spAffectList.Length > 0)
            {
                _hasRtMod = true;
            }

            // find yields null when no entry has the move speed type, so the flag is false for an
            // empty array.
            _hasMoveSpd = _modData.find(val => val._prop._type == eRolePropType.moveSpd) != null;
            // _isDot uses the containWords helper while _isHeal uses a plain substring test, e.g.
            // a tag "selfheal" sets _isHeal.
            _isDot = _buffTag.containWords("dot");
            _isHeal = _buffTag.Contains("heal");

            if(_destroyOnLevelEnd && Check.isInLevel())
            {
                Game_Level.rwInst.addDestroyEvent(() =>
                {
                    // A destroyed Unity object compares equal to null, so the callback stops if
                    // this effect is already gone; any exception from the delete is swallowed.
                    if (this == null)
                        return;
                    try
                    {
                        if (_role != null && _role.rIsAlive)
                            _role.delBuff(name);
                    }
                    catch{}
                });
            }
        }

        /// <summary>
        /// Undoes the registrations made by start(): listener, color entry and special-status
        /// entry, then asks the role to delete the effect only if it still lists it by name.
        /// </summary>
        private void OnDestroy()
        {
            _messengerGroup?.Destroy();

            if (_role != null && _changeColor)
            {
                _role.removeColorList(gameObject.GetInstanceID());
            }

            if (_role != null && _role.rChangeSpStatus.Contains(this))
            {
                _role.rChangeSpStatus.Remove(this);
            }

            if (_role != null && _role.hasBuff(gameObject.name))
            {
                _role.delBuff(gameObject.name);
            }
        }

        public Sprite uiIcon
        {
            get
            {
                return _uiIcon;
            }
        }

        public bool rReInit
        {
            get
            {
                return _reInit;
            }
        }

        public Transform rTrans
        {
            get
            {
                return transform;
            }
        }

        public string rGameName
        {
            // Falls back to the object's name when no game name is set, and to "None Buff" when
            // the object has been destroyed.
            get { return string.IsNullOrEmpty(_gameName) ? (this == null ? "None Buff" : name) : _gameName; }
        }

        public string rDesc
        {
            // Falls back to the object's name plus "_des" when no description is set, and to "None
            // Buff" when the object has been destroyed.
            get { return string.IsNullOrEmpty(_desc) ? (this == null ? "None Buff" : name + "_des") : _desc; }
        }

        /// <summary>
        /// Returns the configured description as is, without the fallbacks of rDesc.
        /// </summary>
        public string GetCfgDesc()
        {
            return _desc;
        }

        public string rBuffTag
        {
            get { return _buffTag; }
        }

        public Sprite[] rIcon
        {
            get { return _icon; }
        }

        public Color rIconColor
        {
            get { return _iconColor; }
        }

        public Color rIconTextColor
        {
            get { return _iconTextColor; }
        }

        public Transform rIconTextAttackTrans
        {
            get { return _iconTextAttackTrans; }
        }

        public eBuffResistType rResistType
        {
            get { return _resistType; }
        }

        public bool rIsIgnoreImmune
        {
            get { return _isIgnoreImmune; }
        }

        public Game_Role_PropMod[] rwModData
        {
            get { return _modData; }
            set { _modData = value; }
        }

        public Game_Role_PropMod[] rwOverLapDate
        {
            get { return _overlapData; }
            set { _overlapData = value; }
        }

        public string rFreezeClip
        {
            get { return _freezeClip; }
        }

        public eKillType rKillType
        {
            get { return _killType; }
        }

        public Game_Role rRole
        {
            get { return _role; }
        }

        public Game_Role rCaster
        {
            get { return _caster; }
        }

        public Game_RoleSkill rCastSkill
        {
            get { return _castSkill; }
        }

        /// <summary>
        /// Returns the same power level as rExPower.
        /// </summary>
        public int rBuffLv
        {
            get { return _exPower; }
        }

        public float rTime
        {
            get { return _time; }
        }

        public float rTimeLeft
        {
            get { return _timeLeft; }
        }

        public float wTimeLeft
        {
            set { _timeLeft = value; }
        }

        public int rOverlapLv
        {
            get
            {
                return _overlapLv;
            }
        }

        /// <summary>
        /// Cap = (max(_overlapLvMax, 1) + _upgradeOverlapLvMax * _exPower) * (1 + _overlap_x),
        /// truncated; e.g. 3, 1, power 2 and _overlap_x 0.5 give (3 + 2) * 1.5 = 7.5, so 7. A
        /// configured cap of 0 counts as 1.
        /// </summary>
        public int rCurOverlapMax
        {
            get
            {  
                return (int)((CommonCode.Ex.max(_overlapLvMax, 1) + _upgradeOverlapLvMax * _exPower)* (1 + _rtBuffMod._overlap_x));
            }
        }

        public int wOverlapLv
        {
            set
            {
                // Setting the level to 0 stores it, taking the stat mods off before and putting
                // them back after. Any other value goes through start() with
                // the difference, so the stat mods are re-applied and the level is clamped to the
                // cap.
                if (_overlapLv == value)
                    return;

                if (value == 0)
                {
                    // With the level at 0, affect() adds (0 - 1).max(0) = 0 stack increments, so
                    // only the base values of _modData are applied.
                    affect(false);
                    SetOverlapLv(value);
                    affect(true);
                    _role.updateBuffUIStatus(this);
                    return;
                }

                // The difference goes to start() as a restack, using the stored role, caster,
                // skill and power; with _overlapMul below 1 a level of 5 set to 2 gives add -3 and
                // max(5 - 3, 1) = 2. The duration is refreshed as well.
                int add = value - _overlapLv;

                start(_role, _caster, _castSkill, _exPower, 0, add);
                _role.updateBuffUIStatus(this);
            }
        }

        /// <summary>
        /// Stores the level without clamping and without re-applying modifiers; callers wrap it
        /// with affect(false) and affect(true), as wOverlapLv does.
        /// </summary>
        public void SetOverlapLv(int overlapLv)
        {
            _overlapLv = overlapLv;
        }

        public bool rIsOverlapMax
        {
            get
            {
                // Exact equality, so a level set above the cap through SetOverlapLv reports false.
                return _overlapLv == rCurOverlapMax;
            }
        }

        /// <summary>
        /// Returns the configured cap, not the effective cap from rCurOverlapMax.
        /// </summary>
        public int rOverlapLvMax
        {
            get
            {
                return _overlapLvMax;
            }
        }

        public bool rfitScale
        {
            get { return _fitScale; }
        }

        public string[] rAttachBone
        {
            get { return _attachBone; }
        }

        public int rExPower
        {
            get { return _exPower; }
        }

        public float rCurRtModInv
        {
            get { 
                // Interval is at least 0.1; when the caster has a positive "buffLvMaxQuickInv"
                // condition value for this effect's name and the stack is at its cap, that value
                // replaces it, e.g. 1.0 becomes 0.5 at full stacks.
                _curRtModInv = Mathf.Max(0.1f,_rtModInv);
                var maxSpeed = rCaster ? Game_GlbRtData.rGlbRoleConditionData(
                rCaster, "buffLvMaxQuickInv", name, 0) : 0;
                if(maxSpeed > 0 && rIsOverlapMax)
                    _curRtModInv = maxSpeed;
                return _curRtModInv; 
            }
        }

        public Game_RoleBuff_Mod rBuffMod
        {
            get { return _rtBuffMod; }
        }

        public Game_Role_SpStatusProperty[] getSetSpStatus()
        {
            return _setSpStatus;
        }

        public float rTakeMoreAoeDamage
        {
            get
            {
                // Amount * stacks * (1 + _power_x + _exPower) * effectMul, e.g. 0.1 * 3 * (1 + 0.2
                // + 1) * 1 = 0.66; a negative stack level counts as 0.
                return _takeMoreAoeDamage* _overlapLv.max(0) * (1 + _rtBuffMod._power_x + _exPower) * effectMul;
            }
        }

        /// <summary>
        /// Single entry for adding and re-adding. exPower and exOverLap are the power level and
        /// stack levels to add, exTime extends the base duration, and exData is handed to the
        /// special components and searched for the adding skill. The first call initializes, later
        /// calls restack; both then refresh time, may fire a tick and send messages.
        /// </summary>
        public void start(Game_Role role, Game_Role caster, Game_RoleSkill castSkill, int exPower, float exTime, int exOverLap, params object[] exData)
        {
            bool overLapBan = false;
            if(_overlapBanSameSkill)
            {
                Game_RoleSkill skill = null;
                // Takes the first Game_RoleSkill found in exData; with none, the name recorded is
                // "null".
                for (int i = 0; i < exData.Length; i ++)
                {
                    skill = exData.GetValue(i) as Game_RoleSkill;
                    if (skill != null)
                        break;
                }
                var skillName = skill == null ? "null" : skill.rGameName.ToString();
                if (_recordSkills.isNull())
                {
                    _recordSkills = skillName;
                }
                else if (_recordSkills.Contains(skillName))
                {
                    overLapBan = true;
                }
                else
                {
                    _recordSkills = _recordSkills + "," + skillName;
                }
            }

            float timeBefore = _time;
            // With _cantSameCaster, a caster already in the list makes the whole call return
            // before any state changes.
            if (caster != null)
            {
                if (_cantSameCaster)
                {
                    if (_casterList.Contains(caster))
                        return;

                    _casterList.Add(caster);
                }

                 _caster = caster;
            }

            if (castSkill != null)
            {
                // The skill is also stored in the modifier data so calRtBuffMod can use it.
                _castSkill = castSkill;
                _rtBuffMod._fromSkill = castSkill;
                _skillName = castSkill.name;
                _skillType = castSkill.rSkillType;

                // Clears the pending-check flag so Update() can schedule a new binding check if
                // this skill later goes away.
                _preDel = false;
            }

            // Zero is treated as one stack so a plain re-add always counts.
            if (exOverLap == 0)
                exOverLap = 1;

            // Read before calRtBuffMod runs in this call, so _overlap_x comes from the previous
            // call (its default on the first add) and _exPower is still the old value.
            int overlapLvMaxNow = rCurOverlapMax;
            int nowOverlapLv = _overlapLv; //overlapRecord

            //初始化
            if (_role == null)
            {
                // First add: everything below sets up the binding to the role.
                _role = role;

                if (_setSpStatus.Length > 0)
                {
                    _role.rChangeSpStatus.Add(this);
                }

                if (_changeColor)
                {
                    _role.addColorList(gameObject.GetInstanceID(), _keepColor);
                }

                _exPower = exPower;
                // Clamped to [1, cap], e.g. exOverLap 5 with a cap of 3 starts at 3.
                _overlapLv = CommonCode.Ex.max(exOverLap, 1);
                _overlapLv = CommonCode.Ex.min(_overlapLv, overlapLvMaxNow);

                if (_spAffectList != null)
                {
                    foreach (var buff in _spAffectList)
                        buff.init(this, exData);
                }

                // The caster's bonuses must be filled before affect(true) so _power_x is in the
                // values applied.
                if (_caster)
                {
                    _caster.calRtBuffMod(_buffTag, _rtBuffMod);
                }

                affect(true);

                // Any rt* entry means periodic work, so Update() takes the tick path.
                foreach (var data in _modData)
                {
                    switch (data._prop._type)
                    {
                        case eRolePropType.rtAngry:
                        case eRolePropType.rtHp:
                        case eRolePropType.rtMana:
                        case eRolePropType.rtShield:
                        case eRolePropType.rtManaShield:
                        case eRolePropType.rtGoldenAngry:
                        case eRolePropType.rtThunderPower:
                        case eRolePropType.rtHpShield:
                        case eRolePropType.rtBlock:
                            _hasRtMod = true;
                            break;
                    }
                }

                // E.g. _time 5 and exTime 2 give 7 seconds; with _time_x 0.2 the effect lasts 7 *
                // 1.2 = 8.4 seconds.
                _timeOriginalLast = (timeBefore + exTime).max(_timeOriginalLast);
                _timeLeft = _timeOriginalLast * (1 + _rtBuffMod._time_x);
                _timeAlreayLeft = 0f;

                // The effect sits at its parent's origin until updatePos() moves it to the chosen
                // bone.
                transform.localPosition = Vector3.zero;
                var skin = _role.rAniComp.skinChange;
                // The first entry of _attachBone that exists is taken, then _attachSpBone replaces
                // it if that bone exists; with neither found, _resAttachId stays unset and only
                // rotation and scale follow the role.
                if (skin != null && skin._suitAvatar != null && _useSuitSkinBone)
                {
                    if (_attachBone.Length > 0)
                    {
                        for (int i = 0; i < _attachBone.Length; i++)
                        {
                            string id = _attachBone[i];
                            var bone = skin._suitAvatar._ani.Skeleton.FindBone(id);
                            if (bone != null)
                            {
                                _resAttachId = id;
                                break;
                            }
                        }
                    }
                    if (_attachSpBone.isNotNull())
                    {
                        var bone = skin._suitAvatar._ani.Skeleton.FindBone(_attachSpBone);
                        if (bone != null)
                        {
                            _resAttachId = _attachSpBone;
                        }
                    }
                }
                else
                {
                    if (_attachBone.Length > 0)
                    {
                        for (int i = 0; i < _attachBone.Length; i++)
                        {
                            string id = _attachBone[i];
                            if (_role.hasBone(id))
                            {
                                _resAttachId = id;
                                break;
                            }
                        }
                    }
                    if (_attachSpBone.isNotNull())
                    {
                        if (_role.hasBone(_attachSpBone))
                        {
                            _resAttachId = _attachSpBone;
                        }
                    }
                }

                // Positions the object at once so it does not sit at the parent's origin for a
                // frame.
                updatePos();

                //! 启动音效
                if (_startSnd.isNotNull())
                {
                    Ex.fmod_play("", _startSnd);
                }

                //叠加音效
                if (_addOverlapSnd.isNotNull())
                {
                    // On the first add both the start sound and the overlap sound play.
                    Ex.fmod_play("", _addOverlapSnd);
                }

                if (_fxPfb.loaded && _castSkill)
                {
                    Game_ExFunc.instFx(_castSkill.getRepFx(_fxPfb).loaded, Vector3.zero, 1, transform);
                }
            }
            else
            {
                //第二次加
                if (_reInitDontReMod == false)
                {
                    // Old modifiers must come off with the old stack level and power before either
                    // changes, so the later affect(true) replaces them exactly.
                    affect(false);
                }

                // A banned repeat skill leaves the level as it was, apart from the cap clamp
                // below.
                if (overLapBan)
                {
                    ;
                }
                else
                {
                    // Additive stacking gives at least 1, e.g. 2 stacks plus 1 gives 3; the
                    // multiplicative form gives (2 + 1) * 2 - 1 = 5 with _overlapMul 2.
                    if (_overlapMul < 1)
                    {
                        nowOverlapLv = CommonCode.Ex.max(nowOverlapLv + exOverLap, 1);

                        // Only when the caster is the level's player, the rounded
                        // "buffOverlapLvEx" condition value for this effect's name adds extra
                        // stacks.
                        if (_caster && Game_Level.rwInst != null && _caster == Game_Level.rwInst.rPlayer)
                            nowOverlapLv += CommonCode.Ex.round(Game_GlbRtData.rGlbRoleConditionData(_caster, "buffOverlapLvEx", this.name, 0));
                    }
                    else
                        nowOverlapLv = (int)(CommonCode.Ex.max(nowOverlapLv + exOverLap, 1) * _overlapMul) - 1;
                }

                // A restack may also lower the level when the cap has shrunk since the last call.
                nowOverlapLv = CommonCode.Ex.min(nowOverlapLv, overlapLvMaxNow);

                //叠加音效
                if (nowOverlapLv > _overlapLv && _addOverlapSnd.isNotNull())
                {
                    Ex.fmod_play("", _addOverlapSnd);
                }

                _overlapLv = nowOverlapLv;


                // The latest caller's power replaces the old one, even when it is lower.
                _exPower = exPower;

                // Recomputed before affect(true) so the new modifiers use this caster's current
                // bonuses.
                if (_caster)
                {
                    _caster.calRtBuffMod(_buffTag, _rtBuffMod);
                }


                if (_spAffectList != null)
                {
                    foreach (var buff in _spAffectList)
                        buff.reInit(this, exData);
                }

                if (_reInitDontReMod == false)
                {
                    affect(true); //这个影响了buff属性增加Mp字段的计算
                }

                // _timeOriginalLast never shrinks, so a shorter re-add still restores the longest
                // duration seen, and the full time is given back.
                _timeOriginalLast = (timeBefore + exTime).max(_timeOriginalLast);
                _timeLeft = _timeOriginalLast * (1 + _rtBuffMod._time_x);
                _timeAlreayLeft = 0f;

                if (_rePlayFx)
                {
                    _rePlayFx.Play(true);
                }
             }

            // Checked against the cap read at the start of this call.
            if (_maxOverlapLvPlayFx && 
                _overlapLv == overlapLvMaxNow)
            {
                _maxOverlapLvPlayFx.gameObject.SetActive(true);
                _maxOverlapLvPlayFx.Play(true);
            }

            if (_reRtModInAdd)
            {
                // Restarts the interval and applies one tick now, so every add gives an immediate
                // change.
                _rtTimeStamp = CommonCode.Ex.max(
                    rCurRtModInv * (1 + _rtBuffMod._modInvReduce_x), 
                    0.1f);
                rtMod();
            }
            // Move speed may have changed, so the current move animation speed is updated.
            refreshAniSpd();

            if (_reCalRoleData)
            {
                // Uses the role argument rather than the stored _role.
                role.reCalRoleData(false);
            }

            if(_msgs != null)
            {
                foreach (var msg in _msgs)
                {
                    // Messages flagged only-to-player go just to the level's player; the others go
                    // to the caster, the target and, when asked, to the player unless the player
                    // is the caster. The payload is type, caster, target and skill.
                    if (msg._onlyToPlayer)
                    {
                        if (Game_Level.rwInst.rPlayer != null)
                        {
                            Game_Level.rwInst.rPlayer.notify(new object[] { msg._msgType, _caster, _role, _castSkill });
                        }
                    }
                    else
                    {
                        if (_caster)
                        {
                            _caster.notify(new object[] { msg._msgType, _caster, _role, _castSkill });
                        }

                        if (_role)
                        {
                            _role.notify(new object[] { msg._msgType, _caster, _role, _castSkill });
                        }

                        if (msg._sendToPlayer && Game_Level.rwInst.rPlayer != null && Game_Level.rwInst.rPlayer != _caster)
                        {
                            Game_Level.rwInst.rPlayer.notify(new object[] { msg._msgType, _caster, _role, _castSkill });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the caster's skills may have changed; if the caster no longer has a skill
        /// with the stored name and type it returns without changes. Otherwise it refreshes the
        /// caster's bonuses, clamps the level to [1, cap] and recomputes remaining time from
        /// elapsed time, e.g. base 10, _time_x going to 0.5 and 4 seconds elapsed give 15 - 4 = 11.
        /// </summary>
        public void updateBuffModData()
        {
            _rtBuffMod._fromSkill = findSameSkill();
            if (_rtBuffMod._fromSkill == null)
                return;

            if (_caster)
            {
                _caster.calRtBuffMod(_buffTag, _rtBuffMod);
            }

            int overlapLvMaxNow = rCurOverlapMax;
            _overlapLv = CommonCode.Ex.max(Mathf.Min(_overlapLv, overlapLvMaxNow), 1);

            _timeLeft = _timeOriginalLast * (1 +_rtBuffMod._time_x) - _timeAlreayLeft;

            _role.updateBuffUIStatus(this);
        }

        /// <summary>
        /// Takes modifiers off, lifts the freeze, releases child effects, tells the role's event
        /// manager and calls the end callback.
        /// </summary>
        public void end()
        {
            affect(false);

            if (_freezeClip.isNotNull())
                _role.freeze(_castSkill, eRoleFreezeType.buff, false);

            // Collects Game_Fx on this object and its children.
            var fxs = GetComponentsInChildren<Game_Fx>();
            foreach (var fx in fxs)
            {
                // Unparents each effect first so it survives the destruction of this object, then
                // puts it under the role when _endFxDetachToRole is set.
                fx.transform.parent = null;
                if(_endFxDetachToRole && _role.gameObject != null && fx.gameObject != null && fx.transform != null)
                {
                    fx.transform.parent = _role.transform;
                }
                if (_forceEndFx)
                {
                    fx.selfEnd();
                }
                else
                {
                    fx.end();
                }
            }

            _role.rEvtManager.onBuffEnd(this);
            refreshAniSpd();
            _onEndCallBack?.Invoke(this);
        }

        /// <summary>
        /// When the role is in a move animation, sets the track speed to move speed over the
        /// default move scale, e.g. 6 / 4 gives 1.5.
        /// </summary>
        void refreshAniSpd()
        {
            if (_hasMoveSpd)
            {
                var track = _role.rCurAniTrack;
                if (track != null && _role.rCurMove.contains(track.Animation.Name))
                {
                    var standSpd = _role.rAniComp._defScaleMove; //怪物动画会设置速度
                    float tmpS = _role.getMoveSpd() / standSpd;
                    
                    track.TimeScale = tmpS;
                }
            }
        }

        /// <summary>
        /// Adds (true) or removes (false) the stat modifiers of all non-rt entries. Each current
        /// value's fill ratio is saved first and written back after, so changing a maximum keeps
        /// the same fraction. For the values to cancel, _overlapLv, _exPower, _rtBuffMod and
        /// effectMul must be the same in a removal as in the matching addition.
        /// </summary>
        public virtual void affect(bool bActive = true)
        {
            var fData = _role.getFData(false);
            // Fill ratio of current to maximum, e.g. 50 of 100 health gives 0.5; a maximum of 0
            // gives 0.
            var scHp = fData.getProp(eRolePropType.hp, _role) > 0f ? fData.getProp(eRolePropType.rtHp, _role) / fData.getProp(eRolePropType.hp, _role) : 0f;
            var scMana = fData.getProp(eRolePropType.mana, _role) > 0f ? fData.getProp(eRolePropType.rtMana, _role) / fData.getProp(eRolePropType.mana, _role) : 0f;
            // Unlike the others, a zero maximum shield gives ratio 1, so a shield that gains a
            // maximum starts full.
            var scShield = fData.getProp(eRolePropType.shield, _role) > 0f ? fData.getProp(eRolePropType.rtShield, _role) / fData.getProp(eRolePropType.shield, _role) : 1f;
            var scManaShield = fData.getProp(eRolePropType.manaShield, _role) > 0f ? fData.getProp(eRolePropType.rtManaShield, _role) / fData.getProp(eRolePropType.manaShield, _role) : 0f;
            var scAngry = fData.getProp(eRolePropType.angry, _role) > 0f ? fData.getProp(eRolePropType.rtAngry, _role) / fData.getProp(eRolePropType.angry, _role) : 0f;

            var scGoldenAngry = fData.getProp(eRolePropType.goldenAngry, _role) > 0f ? fData.getProp(eRolePropType.rtGoldenAngry, _role) / fData.getProp(eRolePropType.goldenAngry, _role) : 0f;
            var scThunderPower = fData.getProp(eRolePropType.thunderPower, _role) > 0f ? fData.getProp(eRolePropType.rtThunderPower, _role) / fData.getProp(eRolePropType.thunderPower, _role) : 0f;
            var scHpShield = fData.getProp(eRolePropType.hpShield, _role) > 0f ? fData.getProp(eRolePropType.rtHpShield, _role) / fData.getProp(eRolePropType.hpShield, _role) : 0f;


            var scBlock = fData.getProp(eRolePropType.block, _role) > 0f ? fData.getProp(eRolePropType.rtBlock, _role) / fData.getProp(eRolePropType.block, _role) : 0f;

            // Ratios above 1 are capped, so a current value over its maximum is brought back to
            // the maximum.
            scHp = Mathf.Min(scHp, 1f);
            scMana = Mathf.Min(scMana, 1f);
            scShield = Mathf.Min(scShield, 1f);
            scManaShield = Mathf.Min(scManaShield, 1f);
            scAngry = Mathf.Min(scAngry, 1f);

            scGoldenAngry = Mathf.Min(scGoldenAngry, 1f);
            scThunderPower = Mathf.Min(scThunderPower, 1f);
            scHpShield = Mathf.Min(scHpShield, 1f);

            scBlock = Mathf.Min(scBlock, 1f);



            foreach (var mod in _modData)
            {
                eRolePropType proType = mod._prop._type;
                switch (proType)
                {
                    case eRolePropType.rtHp:
                    case eRolePropType.rtMana:
                    case eRolePropType.rtShield:
                    case eRolePropType.rtManaShield:
                    case eRolePropType.rtAngry:
                    case eRolePropType.rtGoldenAngry:
                    case eRolePropType.rtThunderPower:
                    case eRolePropType.rtHpShield:
                    case eRolePropType.rtBlock:
                        // Current-value entries are handled per tick by rtMod, not here.
                        continue;
                    default:
                        {
                            float valEx = mod._prop._val;

                            // E.g. base 10, stack increment 5 and 3 stacks give 10 + 5 * 2 = 20;
                            // with _power_x 0.1 and power 2 it becomes 20 * 3.1 = 62, then times
                            // effectMul.
                            if (_overlapData.Length > 0)
                                valEx += 
                                    Ex.findPropMod(_overlapData, mod._prop._type)._prop._val * (_overlapLv - 1).max(0);

                            int exLv = 0;
                            if (_usePowerModData)
                            {
                                exLv = _exPower;
                            }

                            valEx *= (1 + _rtBuffMod._power_x + exLv);
                            valEx *= effectMul;
                            // The same value is added or taken back depending on bActive; mod_ex
                            // then handles the property type for the role.
                            Ex.mod( _role.rRunData, _role.rBaseData, mod._op, mod._prop._type, valEx, bActive, _role);

                            Ex.mod_ex(_role, mod._prop._type, bActive);
                            break;
                        }
                }
            }

            if (_spAffectList != null && _spAffectList.Length > 0)
            {
                foreach (var buff in _spAffectList)
                    buff.onAffect(this, bActive);
            }

            //计算
            if (_role.rIsAlive)
            {
                Ex.setProp(fData, eRolePropType.rtHp, (Ex.getProp(fData, eRolePropType.hp, _role) * scHp).max(1f), false);
            }
            else
            {
                Ex.setProp(fData, eRolePropType.rtHp, Ex.getProp(fData, eRolePropType.hp, _role) * scHp, false);
            }

            Ex.setProp(fData, eRolePropType.rtMana, Ex.getProp(fData, eRolePropType.mana, _role) * scMana, false);
            Ex.setProp(fData, eRolePropType.rtShield, Ex.getProp(fData, eRolePropType.shield, _role) * scShield, false);
            Ex.setProp(fData, eRolePropType.rtManaShield, Ex.getProp(fData, eRolePropType.manaShield, _role) * scManaShield, false);
            Ex.setProp(fData, eRolePropType.rtAngry, Ex.getProp(fData, eRolePropType.angry, _role) * scAngry, false);

            Ex.setProp(fData, eRolePropType.rtGoldenAngry, Ex.getProp(fData, eRolePropType.goldenAngry, _role) * scGoldenAngry, false);
            Ex.setProp(fData, eRolePropType.rtThunderPower, Ex.getProp(fData, eRolePropType.thunderPower, _role) * scThunderPower, false);
            Ex.setProp(fData, eRolePropType.rtHpShield, Ex.getProp(fData, eRolePropType.hpShield, _role) * scHpShield, false);
            Ex.setProp(fData, eRolePropType.rtBlock, Ex.getProp(fData, eRolePropType.block, _role) * scBlock, false);
        }

        /// <summary>
        /// Moves the object to the chosen bone, adjusts for state height, then applies rotation and
        /// facing. Does nothing before a role is bound.
        /// </summary>
        private void updatePos()
        {
            if (_role == null || transform == null)
            {
                return;
            }

            if (_resAttachId.isNotNull())
            {
                Vector3 refPos = Vector3.zero;
                ExSpine_RtSkinChange skin = _role.rAniComp.skinChange;
                if (skin != null && skin._suitAvatar != null && _useSuitSkinBone)
                {
                    var bone = skin._suitAvatar._ani.Skeleton.FindBone(_resAttachId);
                    if (bone != null)
                    {
                        // Bone coordinates are in the skeleton's space, so they are turned into
                        // world space with a small negative z offset.
                        refPos = skin._suitAvatar._ani.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, -0.1f));
                    }
                }
                // Falls back to the role's own bone when the suit lookup gave nothing.
                if (refPos == Vector3.zero)
                {
                    refPos = _role.getBonePos(_resAttachId, -0.1f);
                }

                if (_fitStateHeight)
                {
                    Vector3 stateHeight = Vector3.zero;
                    // The height starts at the role's state height; a skin may replace it with its
                    // health bar position, and only the y part is used.
                    stateHeight.y += _role.rMisc._stateHeight;

                    if (skin != null)
                    {
                        stateHeight = skin.GetHpBarPos(stateHeight, _role.rSkins);
                    }

                    refPos.y += stateHeight.y;
                }

                transform.position = refPos;
            }
            if (_attachRotY && _role.rSkTrans != null)
            {
                _angles.y = _role.rSkTrans.localEulerAngles.y;
                transform.localEulerAngles = _angles;
            }

            if(_attachScaleDir)
            {
                // Without a camera manager the method ends here, after the position and rotation
                // are set.
                if (!Glb<Game_CamMgr>.hasInst)
                    return;
                // Direction in camera space: right of the camera makes x scale positive, left
                // makes it negative, and within ±0.1 the scale is left as it was.
                var cPos = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * (Vector4)_role.rwDir;
                if(cPos.x > 0.1f)
                {
                    var scale = transform.localScale;
                    scale.x = Mathf.Abs(scale.x);
                    transform.localScale = scale;
                }
                else if(cPos.x < -0.1f)
                {
                    var scale = transform.localScale;
                    scale.x = Mathf.Abs(scale.x);
                    scale.x = -scale.x;
                    transform.localScale = scale;
                }
            }
        }

        /// <summary>
        /// A direct cut; once the result drops below -0.0001 the next Update() deletes the effect.
        /// </summary>
        public void reduceTime(float time)
        {
            _timeLeft -= time;
        }

        /// <summary>
        /// Gives back the time counted down since the last start or refresh, e.g. 6 left after 4
        /// elapsed becomes 10; cuts made through reduceTime are not given back.
        /// </summary>
        public void refreshTime()
        {
            _timeLeft += _timeAlreayLeft;
            _timeAlreayLeft = 0f;
        }

        /// <summary>
        /// The position is followed every frame; time, ticks and checks stop while damage is paused
        /// globally, the player is dead or this role is dead.
        /// </summary>
        private void Update()
        {
            if (_role == null || this == null)
            {
                return;
            }

            updatePos();

            if (Game_GlbRtData._gStopCalDamage)
            {
                return;
            }
           
            if (Game_Level.isPlayerAlive() == false)
            {
                return;
            }

            if (_role.rIsAlive == false)
            {
                return;
            }

            _role.rEvtManager.onBuffUpdate(this);

            //检查buff是否失效
            {
                // At exactly zero the effect still lives one more frame; it is deleted on the
                // frame after time goes negative.
                if (_timeLeft > -0.0001f)
                {
                    // The freeze clip is applied again each frame whenever the role's freeze state
                    // is not set by a buff.
                    if (_freezeClip.isNotNull() && _role.rFreezeStatus != eRoleFreezeType.buff)
                        _role.freeze(_castSkill, eRoleFreezeType.buff, true, _freezeClip);

                    //如果buff并不是无尽的。倒计时
                    if (_timePermanent == false)
                    {
                        // Permanent effects skip this, so they end only through other removals.
                        _timeLeft -= Glb.rGameDTime;
                        _timeAlreayLeft += Glb.rGameDTime;
                    }
                }
                else
                {
                    //! 删除buff


                    if (_spAffectList != null)
                    {
                        // Special components hear about time-out removal only here, not about the
                        // other removal paths.
                        foreach (var sp in _spAffectList)
                            sp.onBeTimeRemoved(this);
                    }
                    // Deletes by object name through the role and returns so nothing else runs for
                    // this removal.
                    _role.delBuff(gameObject.name);
                    return;
                }
            }

            //检查技能
            {
                // A destroyed cast skill compares equal to null. After 0.1 seconds the caster is
                // searched for a skill with the same name and type; if found, the effect stays,
                // otherwise it is deleted. If the caster is null by then, nothing happens and
                // _preDel stays true, so no further check is scheduled.
                if (_preDel == false && _bindSkill && _castSkill == null)
                {
                    _preDel = true;
                    CommonCode.Ex.delayCall(this, 0.1f, () =>
                    {
                        if (_caster != null)
                        {
                            if (findSameSkill() != null)
                            {
                                _preDel = false;
                                return;
                            }

                            _role.delBuff(gameObject.name);
                        }
                    });
                }

                // Removed as soon as the skill reports it is not active, without a delay.
                if (_checkSkillIsActived && _castSkill && _castSkill.isActived() == false)
                {
                    _role.delBuff(gameObject.name);
                }
            }

            //检查施法者
            if (_bindCaster)
            {
                if (_caster == null || _caster.rIsAlive == false)
                {
                    // With several casters, the stack level follows how many remain in the list
                    // after removeNull, e.g. 3 stacks become 2; the modifiers are re-applied only
                    // when the count differs. An empty list deletes the effect.
                    if (_cantSameCaster)
                    {
                        Game_ExFunc.removeNull(_casterList);
                        if (_casterList.Count > 0)
                        {
                            if (_overlapLv != _casterList.Count)
                            {
                                affect(false);
                                _overlapLv = _casterList.Count;
                                affect(true);
                            }
                        }
                        else
                            _role.delBuff(gameObject.name);
                    }
                    else
                        _role.delBuff(gameObject.name);
                }
            }

            // Effects without periodic work stop here.
            if (_hasRtMod == false)
            {
                return;
            }

            //! 持续加血
            if (_rtDelay > 0f)
            {
                // Each frame of delay is spent before any tick runs.
                _rtDelay -= Glb.rGameDTime;
                return;
            }

            if (_rtTimeStamp > 0f)
            {
                _rtTimeStamp -= Glb.rGameDTime;
                return;
            }

            // Interval = max(rCurRtModInv * (1 + _modInvReduce_x), 0.1), e.g. 1 second with -0.3
            // gives 0.7 seconds.
            _rtTimeStamp = CommonCode.Ex.max(
                    rCurRtModInv * (1 + _rtBuffMod._modInvReduce_x),
                    0.1f);

            if (_changeColor)
            {
                _role.flashColor(_blinkColor, 1f, 0.25f);
            }

            // The values change before special components and effects react, so they see the new
            // values.
            rtMod();

            if (_spAffectList != null && _spAffectList.Length > 0)
            {
                foreach (var buff in _spAffectList)
                    buff.onRtMod(this);
            }

            if (_rtModPlayFxPfb)
            {
                _rtModPlayFxPfb.Play(true);
            }

            if (_rtModSnd.isNotNull())
            {
                Ex.fmod_play("", _rtModSnd);
            }
        }

        /// <summary>
        /// Applies one tick of every _modData entry and shows the changes; entries that are not
        /// current-value types come back as -1 from caclulateMod and displayChange has no case for
        /// them, so nothing is shown.
        /// </summary>
        private void rtMod()
        {
            if (_role == null || _role.rIsAlive == false)
                return;

            foreach (var mod in _modData)
            {
                displayChange(mod._prop._type, caclulateMod(mod));
            }

            // Death is checked once after all entries, so several changes in one tick lead to at
            // most one kill event.
            if (_role.rIsAlive == false)
            {
                Game_Event.processDead(_caster, _role, _castSkill, _killType);
            }
        }

        /// <summary>
        /// Works out one tick's change for an entry, applies it to the role and returns it. The
        /// base uses the same stack and power formula as affect(); an add entry uses that value as
        /// a flat amount, any other op multiplies it by a maximum or current value. Types not
        /// handled here return -1.
        /// </summary>
        private float caclulateMod(Game_Role_PropMod propMod, float rate = 1)
        {
            int exLv = 0;
            if (_usePowerModData)
            {
                exLv = _exPower;
            }


            float valEx = propMod._prop._val;
            valEx += Ex.findPropMod(_overlapData, propMod._prop._type)._prop._val * (_overlapLv - 1).max(0);
            valEx *= (1 + _rtBuffMod._power_x + exLv);

            valEx *= effectMul;

            float val = -1f;

            //! 持续加血
            switch (propMod._prop._type)
            {
                case eRolePropType.rtHp:
                    {
                        // E.g. a flat -30 with rate 1 gives -30; on a boss with a 0.5 boss rate,
                        // -15.
                        if (propMod._op == eOp.add)
                        {
                            val = valEx * rate;

                            if (_rtHpModRateByRoleType > 0f)
                            {
                                if (_role.rMisc._roleType == eRoleType.boss)
                                {
                                    val *= _rtHpModRateByRoleType;
                                }
                            }
                        }
                        else
                        {
                            // With no _spData the percentage is of maximum health, otherwise of
                            // current health, e.g. -0.05 of 1000 gives -50.
                            var dNow = propMod._spData.isNull() 
                                ? _role.getFData(false).getProp(eRolePropType.hp, _role) 
                                : _role.getFData(false).getProp(eRolePropType.rtHp, _role);
                            val = valEx * dNow;

                            if (_rtHpModRateByRoleType > 0f)
                            {
                                if (_role.rMisc._roleType == eRoleType.boss)
                                {
                                    val *= _rtHpModRateByRoleType;
                                }
                            }
                        }

                        // For damage-over-time effects the size of val goes through the
                        // health-shield calculation and is always subtracted, whatever its sign;
                        // the value returned and reported stays val.
                        if (_isDot)
                        {
                            var trueDamage = Game_Event.calHpShieldAffect(Mathf.Abs(val), _role.getFData(false), _role);
                            _role.addRtHP(-trueDamage);
                        }
                        else
                        {
                            _role.addRtHP(val);
                        }

                        // A loss resets the role's shield-restore lock and reports a hit to both
                        // caster and target with an upward direction and the signed value; the
                        // global hit callback gets the absolute value.
                        if (val < 0)
                        {
                            _role.resetShieldRestoreLock();

                            if (_caster)
                            {
                                _caster.notify(new object[] { "msg_on_atk", _caster, _role, _castSkill, Vector3.up, val });
                            }
                            _role.notify(new object[] { "msg_on_atk", _caster, _role, _castSkill, Vector3.up, val });
                            Game_Event._onHitCallBack?.Invoke(_caster, _role, Mathf.Abs(val));
                        }

                        // Healing on the player sends a heal message whose source and target are
                        // the player.
                        if (_isHeal && _role != null && _role.rMisc._roleType == eRoleType.player)
                        {
                            _role.notify(new object[] { "msg_on_shootHealBullet", _role, _role, _castSkill, val });
                        }

                        break;
                    }
                case eRolePropType.rtMana:
                    {
                        if (propMod._op == eOp.add)
                        {
                            val = valEx * rate;
                            _role.addRtMana(val);
                        }
                        else
                        {
                            var dNow = propMod._spData.isNull() ? _role.getFData(false).getProp(eRolePropType.mana, _role) : _role.getFData(false).getProp(eRolePropType.rtMana, _role);
                            val = valEx * dNow * rate;
                            _role.addRtMana(val);
                        }

                        break;
                    }
                case eRolePropType.rtShield:
                    {
                        // The shield is written directly, capped at the maximum shield.
                        if (propMod._op == eOp.add)
                        {
                            var scMax = _role.getFData(false).getProp(eRolePropType.shield, _role);
                            var dNow = _role.getFData(false).getProp(propMod._prop._type, _role);
                            val = valEx * rate;
                            dNow = Mathf.Min(scMax, dNow + val);
                            _role.getFData(false).setProp(propMod._prop._type, dNow, false);
                        }
                        else
                        {
                            // Percentage base is maximum shield without _spData, current shield
                            // with it; the result is still capped at the maximum shield.
                            var scMax = propMod._spData.isNull() ? _role.getFData(false).getProp(eRolePropType.shield, _role) : _role.getFData(false).getProp(eRolePropType.rtShield, _role);
                            var dNow = _role.getFData(false).getProp(propMod._prop._type, _role);
                            val = valEx * scMax * rate;
                            dNow = Mathf.Min(_role.getFData(false).getProp(eRolePropType.shield, _role), dNow + val);
                            _role.getFData(false).setProp(propMod._prop._type, dNow, false);
                        }

                        if (val < 0)
                        {
                            _role.resetShieldRestoreLock();

                            if (_caster)
                            {
                                _caster.notify(new object[] { "msg_on_atk", _caster, _role, _castSkill, Vector3.up, val });
                            }
                            _role.notify(new object[] { "msg_on_atk", _caster, _role, _castSkill, Vector3.up, val });
                        }

                        break;
                    }

                case eRolePropType.rtManaShield:
                    {
                        // Flat and percentage changes both go through the role's addRtManaShield.
                        if (propMod._op == eOp.add)
                        {
                            val = valEx * rate;
                            _role.addRtManaShield(val);
                        }
                        else
                        {
                            var dNow = propMod._spData.isNull() ? _role.getFData(false).getProp(eRolePropType.manaShield, _role) : _role.getFData(false).getProp(eRolePropType.rtManaShield, _role);
                            val = valEx * dNow * rate;
                            _role.addRtManaShield(val);
                        }

                        break;
                    }
                case eRolePropType.rtAngry:
                    {
                        if (propMod._op == eOp.add)
                        {
                            val = valEx * rate;
                            _role.addRtAngry(val);
                        }
                        else
                        {
                            var dNow = propMod._spData.isNull() ? _role.getFData(false).getProp(eRolePropType.angry, _role) : _role.getFData(false).getProp(eRolePropType.rtAngry, _role);
                            val = valEx * dNow * rate;
                            _role.addRtAngry(val);
                        }

                        break;
                    }

                case eRolePropType.rtBlock:
                    {
                        if (propMod._op == eOp.add)
                        {
                            val = valEx * rate;

                            _role.AddRtBlock(val);
                        }
                        else
                        {
                            var dNow = propMod._spData.isNull() ? _role.getFData(false).getProp(eRolePropType.block, _role) : _role.getFData(false).getProp(eRolePropType.rtBlock, _role);
                            val = valEx * dNow * rate;
                            _role.AddRtBlock(val);
                        }

                        break;
                    }

                // Same pattern as the shield: direct write capped at the golden maximum.
                case eRolePropType.rtGoldenAngry:
                    {
                        if (propMod._op == eOp.add)
                        {
                            var scMax = _role.getFData(false).getProp(eRolePropType.goldenAngry, _role);
                            var dNow = _role.getFData(false).getProp(propMod._prop._type, _role);
                            val = valEx * rate;
                            dNow = Mathf.Min(scMax, dNow + val);
                            _role.getFData(false).setProp(propMod._prop._type, dNow, false);
                        }
                        else
                        {
                            var scMax = propMod._spData.isNull() ? _role.getFData(false).getProp(eRolePropType.goldenAngry, _role) : _role.getFData(false).getProp(eRolePropType.rtGoldenAngry, _role);
                            var dNow = _role.getFData(false).getProp(propMod._prop._type, _role);
                            val = valEx * scMax * rate;
                            dNow = Mathf.Min(_role.getFData(false).getProp(eRolePropType.goldenAngry, _role), dNow + val);
                            _role.getFData(false).setProp(propMod._prop._type, dNow, false);
                        }

                        break;
                    }

                // Same pattern as the shield: direct write capped at the thunder power maximum.
                case eRolePropType.rtThunderPower:
                    {
                        if (propMod._op == eOp.add)
                        {
                            var scMax = _role.getFData(false).getProp(eRolePropType.thunderPower, _role);
                            var dNow = _role.getFData(false).getProp(propMod._prop._type, _role);
                            val = valEx * rate;
                            dNow = Mathf.Min(scMax, dNow + val);
                            _role.getFData(false).setProp(propMod._prop._type, dNow, false);
                        }
                        else
                        {
                            var scMax = propMod._spData.isNull() ? _role.getFData(false).getProp(eRolePropType.thunderPower, _role) : _role.getFData(false).getProp(eRolePropType.rtThunderPower, _role);
                            var dNow = _role.getFData(false).getProp(propMod._prop._type, _role);
                            val = valEx * scMax * rate;
                            dNow = Mathf.Min(_role.getFData(false).getProp(eRolePropType.thunderPower, _role), dNow + val);
                            _role.getFData(false).setProp(propMod._prop._type, dNow, false);
                        }

                        break;
                    }

                // Same pattern as the shield: direct write capped at the health-shield maximum.
                case eRolePropType.rtHpShield:
                    {
                        if (propMod._op == eOp.add)
                        {
                            var scMax = _role.getFData(false).getProp(eRolePropType.hpShield, _role);
                            var dNow = _role.getFData(false).getProp(propMod._prop._type, _role);
                            val = valEx * rate;
                            dNow = Mathf.Min(scMax, dNow + val);
                            _role.getFData(false).setProp(propMod._prop._type, dNow, false);
                        }
                        else
                        {
                            var scMax = propMod._spData.isNull() ? _role.getFData(false).getProp(eRolePropType.hpShield, _role) : _role.getFData(false).getProp(eRolePropType.rtHpShield, _role);
                            var dNow = _role.getFData(false).getProp(propMod._prop._type, _role);
                            val = valEx * scMax * rate;
                            dNow = Mathf.Min(_role.getFData(false).getProp(eRolePropType.hpShield, _role), dNow + val);
                            _role.getFData(false).setProp(propMod._prop._type, dNow, false);
                        }

                        break;
                    }
            }

            // -1 means this type is not handled here.
            return val;
        }

        /// <summary>
        /// Applies all ticks left at once: count = floor(time left / interval), e.g. 3.5 seconds at
        /// 1 second gives 3 ticks, summed per entry and shown as one number. The time left is not
        /// changed. Poison special components get the same count unless the role died.
        /// </summary>
        public void finalDotMod(float rate = 1)
        {
            if (_role == null || _role.rIsAlive == false)
                return;

            int dotNum = (int)(_timeLeft / 
                CommonCode.Ex.max(
                    rCurRtModInv * (1 + _rtBuffMod._modInvReduce_x), 
                    0.1f)
                );

            if (dotNum == 0)
                return;

            foreach (var mod in _modData)
            {
                float finalVal = 0;
                for (int i = 0; i < dotNum; ++i)
                {
                    finalVal += caclulateMod(mod, rate);
                }

                displayChange(mod._prop._type, finalVal);
            }

            if (_role.rIsAlive == false)
            {
                Game_Event.processDead(_caster, _role, _castSkill, _killType);
                return;
            }

            if (_spAffectList != null && _spAffectList.Length > 0)
            {
                foreach (var buff in _spAffectList)
                    if (buff is Game_RoleBuff_SpPoisonDamage)
                        (buff as Game_RoleBuff_SpPoisonDamage).finalDot(this, dotNum, rate);
            }
        }

        //显示伤害飘字
        public void displayChange(eRolePropType type, float changeVal)
        {
            // Records element damage as positive amounts when asked, then shows a floating number
            // only for changes larger than 0.1 either way; the format shows a rounded signed
            // integer, e.g. 12.6 as "+13" and -3.2 as "-3".
            switch (type)
            {
                case eRolePropType.rtHp:
                {
                        if(_recordElemDamage && changeVal < 0f)
                        {
                            // Only the fire, ice, thunder and poison kill types are recorded;
                            // others add nothing.
                            switch (_killType)
                            {
                                case eKillType.fire:
                                    _role.addDamage(eElemType.fire, -changeVal);
                                    break;
                                case eKillType.ice:
                                    _role.addDamage(eElemType.ice, -changeVal);
                                    break;
                                case eKillType.thunder:
                                    _role.addDamage(eElemType.thunder, -changeVal);
                                    break;
                                case eKillType.poison:
                                    _role.addDamage(eElemType.poison, -changeVal);
                                    break;

                            }
                        }

                        if (changeVal > 0.1f)
                        {
                            Game_ExFunc.popRiseMsgHitHpRestore(changeVal.ToString("+#0;-#0"), 
                                _role.rHitPos, Vals.Inst._colorAddHp, default(Vector3), _role);
                        }
                        else if (changeVal < -0.1f)
                        {
                            Game_ExFunc.popHitMsgBuff(changeVal.ToString("+#0;-#0"),
                            _role.rHitPos, Vals.Inst._damageColor.getVal(0, Color.white),
                            -_role.rwDir, _role);

                        }
                    }
                    break;
                case eRolePropType.rtMana:
                    {
                        if (changeVal > 0.1f)
                        {
                            Game_ExFunc.popRiseMsgHitHpRestore(changeVal.ToString("+#0;-#0"), 
                                _role.rHitPos, Vals.Inst._colorAddMana, default(Vector3), _role);
                        }
                        else if(changeVal < -0.1f)
                        {
                            Game_ExFunc.popHitMsgBuff(changeVal.ToString("+#0;-#0"), this._role.rHitPos, Vals.Inst._damageColor.getVal(1, Color.white), -this._role.rwDir, _role);
                        }
                    }
                    break;
                case eRolePropType.rtShield:
                    {
                        if (changeVal > 0.1f)
                        {
                            Game_ExFunc.popRiseMsgHitHpRestore(changeVal.ToString("+#0;-#0"), 
                                _role.rHitPos, Color.blue, default(Vector3), _role);
                        }
                        else if (changeVal < -0.1f)
                        {
                            bool isPlayer = _role == Game_Level.rwInst.rPlayer;
                            Game_ExFunc.popHitMsgBuff(changeVal.ToString("+#0;-#0"), this._role.rHitPos,
                                isPlayer ? Color.blue : Color.blue, -this._role.rwDir, _role);
                        }
                    }
                    break;
                case eRolePropType.rtBlock:
                    {
                        if (changeVal > 0.1f)
                        {
                            Game_ExFunc.popRiseMsgHitHpRestore(changeVal.ToString("+#0;-#0"), 
                                _role.rHitPos, Vals.Inst._colorAddBlock, default(Vector3), _role);
                        }
                        else if (changeVal < -0.1f)
                        {
                            Game_ExFunc.popRiseMsgHitHpRestore(changeVal.ToString("+#0;-#0"), 
                                _role.rHitPos, Vals.Inst._colorAddBlock, default(Vector3), _role);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Passes every message on to the special components; the return value is always null.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            if (_spAffectList != null && _spAffectList.Length > 0)
            {
                foreach (var buff in _spAffectList)
                    buff.onMsg(rawData);
            }

            return null;
        }


        //! 找一样的技能施法者
        Game_RoleSkill findSameSkill()
        {
            // Looks the skill up again on the caster by stored name, using the lookup that matches
            // the stored type; other types and a missing caster give null.
            if (_caster == null)
            {
                return null;
            }

            switch (_skillType)
            {
                case eRoleSkillType.cast:
                    {
                        return _caster.hasSkill(_skillName);
                    }
                case eRoleSkillType.passvie:
                    {
                        return _caster.hasPassiveSkill(_skillName);
                    }
                case eRoleSkillType.sp:
                    {
                        return _caster.hasSpSkill(_skillName);
                    }
            }

            return null;
        }

        /// <summary>
        /// Decides whether an icon sprite gets a description and caches the answer. An unknown
        /// sprite, an index beyond _modData or a value between 0 and 0.0011 uses the localized
        /// _desc, as does an op other than add or mul. Otherwise flag properties at exactly 1 get
        /// fixed text, and anything else becomes a property name, a verb and a percentage.
        /// </summary>
        public bool IsShowIcon(Sprite sprite)
        {
            if (_dicBuffIconIsShow.ContainsKey(sprite))
            {
                var tag = _dicBuffIconIsShow[sprite];
                // Only 1 and 0 are stored, so any cached sprite answers here.
                if (tag == 1)
                    return true;
                if (tag == 0)
                    return false;
            }

            // With no icons configured every sprite is hidden.
            if (rIcon == null || rIcon.Length == 0)
            {
                _dicBuffIconIsShow.Add(sprite, 0);
                return false;
            }

            {
                int index = -1;
                for (int i = 0; i < rIcon.Length; i++)
                {
                    var ms = rIcon[i];
                    if (sprite == ms)
                    {
                        index = i;
                        break;
                    }
                }

                // E.g. a value of 0.001 counts as too small to describe as a percentage, so the
                // configured description is used.
                if (index == -1 || index >= _modData.Length || (_modData[index]._prop._val < 0.0011 && _modData[index]._prop._val > 0f))
                {
                    if (!string.IsNullOrEmpty(_desc))
                    {
                        _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local(_desc));
                        _dicBuffIconIsShow.Add(sprite, 1);
                        return true;
                    }
                    else
                    {
                        _dicBuffIconIsShow.Add(sprite, 0);
                        return false;
                    }
                }
                else
                {
                    var mod = _modData[index];
                    if (mod._op != eOp.add && mod._op != eOp.mul)
                    {
                        if (!string.IsNullOrEmpty(_desc))
                        {
                            _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local(_desc));
                            _dicBuffIconIsShow.Add(sprite, 1);
                            return true;
                        }
                        else
                        {
                            _dicBuffIconIsShow.Add(sprite, 0);
                            return false;
                        }
                    }

                    var modType = mod._prop._type;
                    var modVal = mod._prop._val;

                    if (SpecialDesVal(sprite, modType, modVal))
                    {
                        _dicBuffIconIsShow.Add(sprite, 1);
                        return true;
                    }

                    string opAc = "";
                    float val = 0;
                    string valStr = "";

                    // Negative values choose the down or decrease text, others the add or increase
                    // text, by op.
                    if (mod._prop._val < 0)
                    {
                        if (mod._op == eOp.add)
                        {
                            opAc = "lang_buffProp_down";
                        }
                        else if (mod._op == eOp.mul)
                        {
                            opAc = "lang_buffProp_decrease";
                        }
                    }
                    else
                    {
                        if (mod._op == eOp.add)
                        {
                            opAc = "lang_buffProp_add";
                        }
                        else if (mod._op == eOp.mul)
                        {
                            opAc = "lang_buffProp_increase";
                        }
                    }

                    // E.g. 0.15 shows as 15 and -0.2 as 20, the sign given by the verb.
                    val = mod._prop._val * 100;
                    val = val.abs();

                    if (val == 0)
                        Debug.LogError("  buff值为0.看看这个buff  " + name);

                    valStr = CommonCode.Ex.local("lang_buffProp_" + modType.ToString());

                    // The shared builder is cleared before use and its text is copied out with
                    // ToString before the next use.
                    UIHelper.StrBuffDes.Clear();
                    UIHelper.StrBuffDes.AppendFormat("{0}{1}{2}%", valStr, CommonCode.Ex.local(opAc), val);
                    _dicDesBuffIcon.Add(sprite, UIHelper.StrBuffDes.ToString());
                    _dicBuffIconIsShow.Add(sprite, 1);
                    return true;
                }
            }
        }

        /// <summary>
        /// Only a value of exactly 1 on one of the listed flag properties gets its fixed localized
        /// text; everything else is left to the percentage text.
        /// </summary>
        private bool SpecialDesVal(Sprite sprite, eRolePropType prop, float val)
        {
            if (val != 1f)
                return false;
            switch (prop)
            {
                case eRolePropType.mustHit:
                    _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local("lang_buffProp_mustHit"));
                    return true;
                case eRolePropType.mustFatal:
                    _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local("lang_buffProp_mustFatal"));
                    return true;
                case eRolePropType.immuneToFaint:
                    _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local("lang_buffProp_immuneToFaint"));
                    return true;
                case eRolePropType.immuneToPush:
                    _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local("lang_buffProp_immuneToPush"));
                    return true;
                case eRolePropType.immuneToFly:
                    _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local("lang_buffProp_immuneToFly"));
                    return true;
                case eRolePropType.immuneToForce:
                    _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local("lang_buffProp_immuneToForce"));
                    return true;
                case eRolePropType.immuneToFireBuff:
                    _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local("lang_buffProp_immuneToFireBuff"));
                    return true;
                case eRolePropType.immuneToIceBuff:
                    _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local("lang_buffProp_immuneToIceBuff"));
                    return true;
                case eRolePropType.immuneToThunderBuff:
                    _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local("lang_buffProp_immuneToThunderBuff"));
                    return true;
                case eRolePropType.immuneToPoisonBuff:
                    _dicDesBuffIcon.Add(sprite, CommonCode.Ex.local("lang_buffProp_immuneToPoisonBuff"));
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Empty until IsShowIcon has run for the sprite and chosen to show it.
        /// </summary>
        public string GetBuffDes(Sprite sprite)
        {
            if (_dicDesBuffIcon.ContainsKey(sprite))
                return _dicDesBuffIcon[sprite];
            return "";
        }

        /// <summary>
        /// Clears both caches so the next IsShowIcon call builds the text again.
        /// </summary>
        private void OnRemoveAllBuffDes()
        {
            _dicDesBuffIcon.Clear();
            _dicBuffIconIsShow.Clear();
        }

        /// <summary>
        /// Configures one notification sent by start(): its type, whether only the player receives
        /// it, and whether the player also receives it.
        /// </summary>
        [Serializable]
        public class buffMsg
        {
            public eRoleMsgType _msgType;
            public bool _onlyToPlayer;
            public bool _sendToPlayer;
        }
    }

}
