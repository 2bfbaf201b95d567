/*
 * Shows a boss's health, shield, mana and mana-shield bars, its buff icons and its skill buttons,
 * all driven by messages sent through onMsg. A "msg_initRoleStatus" message binds the boss and
 * collects its state components. Repeated "msg_setRoleStaus" messages ease the bars toward new
 * percentages and refresh buff-icon fading. "msg_setRoleBuff" messages add or remove a buff and
 * rebuild the icon row. Update refreshes the skill buttons each frame from the bound boss, while
 * the press handlers for skills and attributes drop the time scale near zero during a detail view
 * and restore it to 1 on release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    public class Ui_BossStatus : Ui_Generic
    {
        /// <summary>
        /// Inst goes through the Glb registry, which onInit fills, while instance reads the field
        /// set in onAwake_Ex, so the two become available at different points.
        /// </summary>
        public static Ui_BossStatus Inst { get { return Glb<Ui_BossStatus>.Inst; } }
        public static bool hasInst { get { return Glb<Ui_BossStatus>.hasInst; } }
        static Ui_BossStatus _instance;
        public static Ui_BossStatus instance { get { return _instance; } }

        const float _iconInv = 0.5f;
        /// <summary>
        /// Buff icons start fading once their remaining time drops below this many seconds.
        /// </summary>
        const float _iconBreathOnTimeLeft = 3f;
        const float _iconBreathInv = 0.5f;
        /// <summary>
        /// Remaining time is multiplied by this before sampling the fade curve, so the curve's
        /// input runs from 6 down to 0 over the last 3 seconds.
        /// </summary>
        const float _iconBreathDiv = 2f;

        [Header("------")]
        [SerializeField] Image _hp;
        [SerializeField] Image _hpInst;
        [SerializeField] Image _shieldInst;

        [SerializeField] Image _manaFrame;
        [SerializeField] Image _mana;
        [SerializeField] Image _manaInst;
        [SerializeField] Image _manaShield;

        [SerializeField] Image _buffProto;

        [SerializeField] LangPack_Comp _bossName_c;
        [SerializeField] Ui_BossStatus_SkillBtn[] _skills;

        [SerializeField] Ui_MonType ui_monType;
        [SerializeField] RectTransform btn_bossAttributes;

        [SerializeField] Color _colorPassive;
        [SerializeField] Color _colorCast;

        [SerializeField] RectTransform _descRoot;
        [SerializeField] Text _descSkillName;
        [SerializeField] Text _descSkill;
        [SerializeField] Color _colorDescCast;
        [SerializeField] Color _colorDescPassive;
        [SerializeField] Color _colorDisable;

        [SerializeField] Sprite _skillBgCast;
        [SerializeField] Sprite _skillIconCast;
        [SerializeField] Sprite _skillBgPassive;
        [SerializeField] Sprite _skillIconPassive;

        // hp lost
        [SerializeField] RectTransform[] _posLine;
        /// <summary>
        /// The hp-lost effect is placed between the two _posLine transforms at the current hp
        /// fraction; _fxHpShards needs three entries, picked by how much hp was lost at once.
        /// </summary>
        [SerializeField] ParticleSystem _fxHpLost;
        [SerializeField] ParticleSystem[] _fxHpShards;

        Game_Role _boss;
        /// <summary>
        /// State components gathered from the boss; Update uses the first non-null one to decide
        /// which skills are hidden or locked.
        /// </summary>
        List<IGame_RoleState> _changeState = new List<IGame_RoleState>();
        /// <summary>
        /// Captured in Start from the first skill icon's color and reused as the enabled tint.
        /// </summary>
        Color _colorActive;

        /// <summary>
        /// When set, status messages leave the hp and shield bars alone while mana and mana shield
        /// still update; nothing in this class clears it.
        /// </summary>
        [NonSerialized]
        public bool isLockHp = false;

        /// <summary>
        /// Freezes the hp, fast-hp and shield bars at p, full by default, and shows the shield bar.
        /// </summary>
        public void LockHp(float p = 1f)
        {
            isLockHp = true;
            _hp.fillAmount = p;
            _hpInst.fillAmount = p;
            _shieldInst.fillAmount = p;
            Ex_GameObject.to(_shieldInst, true);
        }

        // ------------------------------ buff related ------------------------------
        Canvas _canvas;

        /// <summary>
        /// Active buffs in order of their latest show, oldest first, capped at 64. The two
        /// _showIcon lists run in parallel with one entry per icon, so a buff with several icons
        /// appears several times. All four collections are created together on the first showBuff
        /// call.
        /// </summary>
        LinkedList<Game_RoleBuff> _buffList;
        List<Image> _buffIconList;
        List<Sprite> _showIconList;
        List<Game_RoleBuff> _showIconBuffs;

        public override void onAwake_Ex()
        {
            base.onAwake_Ex();
            _instance = this;
            _canvas = GetComponent<Canvas>();
        }

        /// <summary>
        /// Toggles the canvas only when an instance exists and its object is active in the
        /// hierarchy; otherwise the call does nothing.
        /// </summary>
        public static void EnableCanvasIfNotNull(bool value)
        {
            if (_instance != null)
            {
                if (_instance.gameObject.activeInHierarchy)
                {
                    _instance._canvas.enabled = value;
                }
            }
        }
        /// <summary>
        /// Registers this panel with Glb so Inst resolves, and hides the hp-lost and shard effects
        /// until the first hp drop shows them.
        /// </summary>
        protected override void onInit()
        {
            Glb<Ui_BossStatus>.Inst = this;

            // hp lost shards
            Ex_GameObject.to(_fxHpLost.gameObject, false);
            foreach (var l in _fxHpShards)
            {
                Ex_GameObject.to(l.gameObject, false);
            }
        }

        /// <summary>
        /// Hides the buff prototype, every skill button and the description box until data arrives.
        /// </summary>
        void Start()
        {
            // boss buff
            Ex_GameObject.to(_buffProto.gameObject, false);

            // skills
            foreach (var lp in _skills)
            {
                Ex_GameObject.to(lp.gameObject, false);
            }

            Ex_GameObject.to(_descRoot.gameObject, false);

            // _skills must have at least one entry; its starting icon color becomes the tint
            // restored when a skill is usable again.
            _colorActive = _skills[0]._icon.color;
        }

        /// <summary>
        /// Runs again on each init message, so state components are appended to those already
        /// collected rather than replacing them.
        /// </summary>
        void init(Game_Role boss)
        {
            _boss = boss;
            _changeState.AddRange(boss.GetComponentsInChildren<IGame_RoleState>());

            _bossName_c.reSetText(_boss.rGameName);

            ui_monType.SetPropertiesShow(boss, btn_bossAttributes.anchoredPosition, 0);
        }

        public override object onMsg(params object[] rawData)
        {
            // The first element is the message id, and the rest are positional arguments read with
            // defaults.
            string msgId = rawData.getVal<string>(0, "");
            if (msgId.Equals("msg_initRoleStatus"))
            {
                Transform boss = rawData.getVal<Transform>(1, null);
                Game_Role role = boss.GetComponent<Game_Role>();
                init(role);
            }
            else if (msgId.Equals("msg_setRoleStaus"))
            {
                // Missing hp defaults to 1 and negatives clamp to 0. Missing shield, mana or
                // mana-shield values default to -2, and any value below -1 hides that bar.
                float hpPercent = Ex.max(rawData.getVal<float>(1, 1f), 0f);
                float shieldPercent = rawData.getVal<float>(2, -2f);
                float manaPercent = rawData.getVal<float>(3, -2f);
                float manaShield = rawData.getVal<float>(4, -2f);
                if (!isLockHp)
                {
                    // The slow bar moves 2% of the gap per message, so it trails the fast bar and
                    // shows recent damage. For example, at 0.8 with a target of 0.5 it becomes
                    // 0.794.
                    _hp.fillAmount += (hpPercent - _hp.fillAmount) * 0.02f;
                    // A drop snaps the fast bar down and plays effects; a rise or equal value
                    // eases it up by 10% of the gap instead.
                    if (_hpInst.fillAmount > hpPercent)
                    {
                        // hp lost effect
                        float hpDiff = _hpInst.fillAmount - hpPercent;
                        // Drops of 0.0001 or less neither move the fast bar nor play effects.
                        if (hpDiff > 0.0001f)
                        {
                            _hpInst.fillAmount = hpPercent;
                            Ex_GameObject.to(_fxHpLost.gameObject, true);
                            _fxHpLost.Play(true);
                            _fxHpLost.transform.position = Vector3.Lerp(_posLine[0].position, _posLine[1].position, hpPercent);

                            ParticleSystem shard;

                            // Shard size follows the drop: under 0.1 uses the first, under 0.25
                            // the second, and anything larger the third. A drop from 0.8 to 0.65
                            // (0.15) plays the second.
                            if (hpDiff < 0.1f)
                            {
                                shard = _fxHpShards[0];
                            }
                            else if (hpDiff < 0.25f)
                            {
                                shard = _fxHpShards[1];
                            }
                            else
                            {
                                shard = _fxHpShards[2];
                            }

                            Ex_GameObject.to(shard.gameObject, true);
                            shard.Play(true);
                            shard.transform.position = _fxHpLost.transform.position;
                        }
                    }
                    else
                    {
                        _hpInst.fillAmount += (hpPercent - _hpInst.fillAmount) * 0.1f;
                    }

                    // shield
                    if (shieldPercent < -1f)
                    {
                        Ex_GameObject.to(_shieldInst, false);
                    }
                    else
                    {
                        Ex_GameObject.to(_shieldInst, true);
                        // The shield snaps down immediately and eases up by 10% of the gap per
                        // message.
                        if (_shieldInst.fillAmount > shieldPercent)
                        {
                            _shieldInst.fillAmount = shieldPercent;
                        }
                        else
                        {
                            _shieldInst.fillAmount += (shieldPercent - _shieldInst.fillAmount) * 0.1f;
                        }
                    }
                    
                }

                // mana 
                if (manaPercent < -1f)
                {
                    // Mana below -1 hides the frame and both mana bars.
                    Ex_GameObject.to(_manaFrame, false);
                    Ex_GameObject.to(_mana, false);
                    Ex_GameObject.to(_manaInst, false);
                }
                else
                {
                    Ex_GameObject.to(_manaFrame, true);
                    Ex_GameObject.to(_mana, true);
                    Ex_GameObject.to(_manaInst, true);
                    // The slow bar eases 2% per message while the fast bar snaps down and eases up
                    // 10%, as with hp but without effects.
                    _mana.fillAmount += (manaPercent - _mana.fillAmount) * 0.02f;
                    if (_manaInst.fillAmount > manaPercent)
                    {
                        _manaInst.fillAmount = manaPercent;
                    }
                    else
                    {
                        _manaInst.fillAmount += (manaPercent - _manaInst.fillAmount) * 0.1f;
                    }
                }

                // mana shield
                if (manaShield < -1f)
                {
                    Ex_GameObject.to(_manaShield, false);
                }
                else
                {
                    Ex_GameObject.to(_manaShield, true);
                    // The mana shield eases 10% of the gap in both directions, with no snap on a
                    // decrease.
                    _manaShield.fillAmount += (manaShield - _manaShield.fillAmount) * 0.1f;
                }

                // Buff fading is refreshed on every status message, not per frame.
                updateBuffDisapear();
            }
            else if (msgId.Equals("msg_setRoleBuff"))
            {
                Game_RoleBuff buff = rawData.getVal<Game_RoleBuff>(1, null);
                // Any non-null second argument shows the buff; a null or missing one removes it.
                bool data = rawData.getVal<object>(2, null) != null;
                showBuff(buff, data);
            }
            return null;
        }

        void showBuff(Game_RoleBuff buff, bool bShow)
        {
            if (_buffList == null)
            {
                _buffList = new LinkedList<Game_RoleBuff>();
                _buffIconList = new List<Image>(15);
                _showIconList = new List<Sprite>(15);

                _showIconBuffs = new List<Game_RoleBuff>(15);
            }

            if (bShow)
            {
                // Re-showing an existing buff moves it to the end, keeping the list ordered by
                // latest show.
                if (_buffList.Remove(buff))
                {
                    _buffList.AddLast(buff);
                }
                else
                {
                    // At 64 buffs the oldest is dropped before a new one is added.
                    if (_buffList.Count == 64)
                    {
                        _buffList.RemoveFirst();
                    }
                    _buffList.AddLast(buff);
                }
            }
            else
            {
                _buffList.Remove(buff);
            }

            // All pooled icons are hidden first, then the ones needed are re-shown in order, so
            // stale icons from removed buffs disappear.
            foreach (var lp in _buffIconList)
            {
                Ex_GameObject.to(lp.gameObject, false);
            }

            _showIconList.Clear();
            _showIconBuffs.Clear();

            foreach (var lp in _buffList)
            {
                foreach (var tl in lp.rIcon)
                {
                    _showIconList.Add(tl);
                    _showIconBuffs.Add(lp);
                }
            }

            int icount = _showIconList.Count;

            if (icount > 0)
            {
                for (int ii = 0; ii < icount; ii++)
                {
                    Sprite icon = _showIconList[ii];
                    Image iconBtn = getBuffIcon(ii);
                    Ex_GameObject.to(iconBtn.gameObject, true);

                    iconBtn.sprite = icon;

                    var buffData = _showIconBuffs[ii];

                    iconBtn.color = Color.white;
                    // The icon tint stays white unless the buff's color has alpha above 0.1.
                    if (buffData.rIconColor.a > 0.1f)
                    {
                        iconBtn.color = buffData.rIconColor;
                    }

                    int iOverlapLv = buffData.rOverlapLv;

                    Text itxt = Ex.uiText(iconBtn, "val");

                    // Stack counts show only above 1. Counts over 999 show "+" at size 30, 10 to
                    // 999 use size 24, and 2 to 9 use size 30.
                    if (iOverlapLv > 1)
                    {
                        itxt.textSet(iOverlapLv > 999 ? "+" : iOverlapLv.ToString());
                        if (iOverlapLv > 9 && iOverlapLv < 1000)
                        {
                            itxt.fontSize = 24;
                        }
                        else
                        {
                            itxt.fontSize = 30;
                        }

                        // The text color is replaced only when the buff's text color has alpha
                        // above 0.5; otherwise it keeps its previous color.
                        if (buffData.rIconTextColor.a > 0.5f)
                        {
                            itxt.color = buffData.rIconTextColor;
                        }

                        Ex_GameObject.to(itxt.gameObject, true);
                    }
                    else
                    {
                        Ex_GameObject.to(itxt.gameObject, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the pooled icon at index, or clones the prototype under the same parent and
        /// appends it. The clone only lands at index when index equals the pool size, which holds
        /// because callers ask for indices in rising order from 0.
        /// </summary>
        Image getBuffIcon(int index)
        {
            if (index >= _buffIconList.Count)
            {
                var curOne = MonoBehaviour.Instantiate(_buffProto);
                var t = curOne.transform;
                t.SetParent(_buffProto.transform.parent);
                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;

                _buffIconList.Add(curOne);

                return curOne;
            }

            return _buffIconList[index];
        }

        /// <summary>
        /// Uses the icon lists from the last showBuff call, and returns early before any buff has
        /// been shown because those lists are created lazily there.
        /// </summary>
        void updateBuffDisapear()
        {
            if (_showIconList == null)
            {
                return;
            }

            int icount = _showIconList.Count;

            if (icount > 0)
            {
                for (int ii = 0; ii < icount; ii++)
                {
                    var buffData = _showIconBuffs[ii];

                    Image iconBtn = getBuffIcon(ii);

                    // For example, 1.5 seconds left samples the shared end curve at 3; each icon
                    // needs a CanvasGroup.
                    if (buffData.rTimeLeft < _iconBreathOnTimeLeft)
                    {
                        // blink icon
                        float timeLeft = buffData.rTimeLeft * _iconBreathDiv;
                        float breathColor = Vals.Inst._curves._buffIconEndCurve.Evaluate(timeLeft);
                        iconBtn.GetComponent<CanvasGroup>().alpha = breathColor;
                    }
                    else
                    {
                        iconBtn.GetComponent<CanvasGroup>().alpha = 1;
                    }
                }
            }
        }
        // ------------------------------ active skills ------------------------------
        public void ui_btnSkill_down(int index)
        {
            // Pressing a skill cancels time control and nearly freezes time while the description
            // is up; ui_btnSkill_up restores a time scale of 1.
            Game_ExFunc.cancelTimeCtrl(false);
            Game_ExFunc.timeScaleSet(0.0001f);

            Ex_GameObject.to(_descRoot.gameObject, true);
            _descRoot.position = _skills[index].transform.position;

            // Uses the same index + 1 lookup that Update uses for button index, so the description
            // matches the button; _showSkills must already have been built by Update.
            var skill = _showSkills.getVal(index + 1, null);

            _descSkillName.textSetLocal(skill.rGameName, CommonCode.LangPack.rFontL);
            _descSkill.textSetLocal(skill.rDesc, CommonCode.LangPack.rFontS);

            var cdColor = skill.rSkillType == eRoleSkillType.cast ? _colorDescCast : _colorDescPassive;

            _descSkillName.color = cdColor;
            _descSkill.color = cdColor;
        }

        public void ui_btnSkill_up(int index)
        {
            Game_ExFunc.timeScaleSet(1f);
            Ex_GameObject.to(_descRoot.gameObject, false);
        }

        /// <summary>
        /// Nearly freezes time and refreshes the boss's attribute panel at the button position
        /// before showing it; ui_btnBossAttributesEnd hides it and restores the time scale.
        /// </summary>
        public void ui_btnBossAttributesStrat()
        {
            Game_ExFunc.timeScaleSet(0.0001f);
            ui_monType.SetPropertiesShow(_boss, btn_bossAttributes.anchoredPosition, 0);
            ui_monType.Show();
        }
        public void ui_btnBossAttributesEnd()
        {
            Game_ExFunc.timeScaleSet(1f);
            ui_monType.Hide();
        }

        /// <summary>
        /// Skills shown on the buttons, ordered by normal, then passive, then special skill
        /// references.
        /// </summary>
        List<Game_RoleSkill> _showSkills;

        void Update()
        {
            // Nothing refreshes until init binds a boss, and the buttons keep their last state
            // once the boss dies.
            if (_boss == null || !_boss.rIsAlive)
            {
                return;
            }

            RefGameObject[] skills = _boss.rSkills;
            RefGameObject[] skillsPassive = _boss.rPassiveSkills;
            RefGameObject[] skillsSp = _boss.rSpSkills;

            int iSkillsLen = skills != null ? skills.Length : 0;
            int iPassiveSkillsLen = skillsPassive != null ? skillsPassive.Length : 0;
            int iSpSkillsLen = skillsSp != null ? skillsSp.Length : 0;

            // Destroyed state components are pruned first, and the first remaining one supplies
            // the hide and lock lists.
            Game_ExFunc.removeNull(_changeState);
            IGame_RoleState changedState = null;
            foreach (var lp in _changeState)
            {
                if (lp != null)
                {
                    changedState = lp;
                    break;
                }
            }

            RefGameObject[] hides = null;
            RefGameObject[] locks = null;
            if (changedState != null)
            {
                hides = changedState.GetSkillHide();
                locks = changedState.GetSkillLocked();
            }

            // The list is rebuilt when the total number of skill references changes; a change in
            // the hide list alone does not trigger this. When hidden or unmatched skills leave the
            // list shorter than that total, the condition holds again and the list is rebuilt
            // every frame.
            if (_showSkills == null || _showSkills.Count != iSkillsLen + iPassiveSkillsLen + iSpSkillsLen)
            {
                _showSkills = new List<Game_RoleSkill>(8);

                if (iSkillsLen > 0)
                {
                    // Each reference is matched by name to the first runtime skill that is not
                    // hidden, and only that one is added.
                    foreach (var ls in skills)
                    {
                        var lto = ls.loaded;
                        foreach (var cs in _boss.rRtSkills)
                        {
                            if (hides == null || hides.find(val =>
                            {
                                return val.rResName == cs.name;
                            }) == null)
                            {
                                if (cs.name == lto.name)
                                {
                                    _showSkills.Add(cs);
                                    break;
                                }
                            }

                            
                        }
                    }
                }

                if (iPassiveSkillsLen > 0)
                {
                    foreach (var ls in skillsPassive)
                    {
                        var lto = ls.loaded;

                        // Passive and special skills come from keyed collections whose values may
                        // be null; null entries are skipped.
                        foreach (var cs in _boss.rRtPassiveSkills)
                        {
                            var skill = cs.Value;
                            if (skill == null)
                            {
                                continue;
                            }

                            if (hides == null || hides.find(val =>
                            {
                                return val.rResName == skill.name;
                            }) == null)
                            {
                                if (skill.name == lto.name)
                                {
                                    _showSkills.Add(skill);
                                    break;
                                }
                            }
                        }
                    }
                }

                if (iSpSkillsLen > 0)
                {
                    foreach (var ls in skillsSp)
                    {
                        var lto = ls.loaded;

                        foreach (var cs in _boss.rRtSpSkills)
                        {
                            var skill = cs.Value;
                            if (skill == null)
                            {
                                continue;
                            }

                            if (hides == null || hides.find(val =>
                            {
                                return val.rResName == skill.name;
                            }) == null)
                            {
                                if (skill.name == lto.name)
                                {
                                    _showSkills.Add(skill);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // update
            for (int i = 0; i < _skills.Length; i++)
            {
                // Button i shows entry i + 1 of _showSkills, and buttons with no entry are hidden.
                Game_RoleSkill skill = _showSkills.getVal(i + 1, null);

                var skillBtn = _skills[i];

                if (skill == null)
                {
                    Ex_GameObject.to(skillBtn.gameObject, false);
                }
                else
                {
                    Ex_GameObject.to(skillBtn.gameObject, true);

                    var bg = skill.rSkillType == eRoleSkillType.cast ? _skillBgCast : _skillBgPassive;
                    var iconNormal = skill.rSkillType == eRoleSkillType.cast ? _skillIconCast : _skillIconPassive;

                    // Sprites are assigned only when they differ, with cast or passive art chosen
                    // by skill type.
                    if (skillBtn._bg.sprite != bg)
                    {
                        skillBtn._bg.sprite = bg;
                    }

                    if(skillBtn._icon.sprite != iconNormal)
                    {
                        skillBtn._icon.sprite = iconNormal;
                        skillBtn._iconDark.sprite = iconNormal;
                    }

                    bool curLocked = false;

                    // A skill named in the lock list shows the lock marker and skips the cooldown
                    // display.
                    if (locks != null && locks.find(val =>
                    {
                        return val.rResName == skill.name;
                    }) != null)
                    {
                        Ex_GameObject.to(skillBtn._lock, true);
                        curLocked = true;
                    }
                    else
                    {
                        Ex_GameObject.to(skillBtn._lock, false);
                    }

                    // While zCd is above zero the icon fills to (cd - zCd) / cd, and its color is
                    // left as set earlier. For example, cd 10 and zCd 4 give a fill of 0.6 with
                    // "4.0" shown.
                    float iZcd = Ex.getProp(skill.rBaseData, eRoleSkillPropType.zCd, true);
                    float iCcd = Ex.getProp(skill.rRunData, eRoleSkillPropType.cd, true);
                    if (iZcd > 0 && !curLocked)
                    {
                        float t = (iCcd - iZcd) / iCcd;
                        skillBtn._icon.fillAmount = t;
                        skillBtn._cd.textSet(iZcd.ToString("#0.0"));
                    }
                    else
                    {
                        skillBtn._icon.fillAmount = 1f;
                        skillBtn._cd.textSet("");
                        // Off cooldown the icon is full, and it is tinted active only when mana is
                        // sufficient and the skill is not locked.
                        if (skill.isManaOk() && !curLocked)
                        {
                            skillBtn._icon.color = _colorActive;
                        }
                        else
                        {
                            skillBtn._icon.color = _colorDisable;
                        }
                    }
                }
            }
        }
    }
}
