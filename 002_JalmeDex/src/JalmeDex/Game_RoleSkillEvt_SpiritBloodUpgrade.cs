/*
 * Lets a summoned role turn HP into an hp bonus and drain its summoner. fire passes exData[0] to
 * PropTransmit, which adds it to _totalAddHp while the summoner lives and applies the total as an
 * add modifier on hp. BackPropTransmit makes the same call with false, and _isTransmit pairs the
 * two so the previous bonus is taken off before a new total goes on. When the total reaches
 * _upgradeHp times the role's hp, each listed skill gets setRuneData with 2 and the total stops
 * growing. Update drains the summoner's rtHp on a timer and kills this role when the summoner is
 * gone or too low.
 */
using System;
using UnityEngine;
using CommonCode;
using System.Runtime.CompilerServices;

namespace JalmeDex
{
    //猎杀 魂域 外侧放生---转换血量---并且当血量累计达300%时进化--增强了的技能
    public class Game_RoleSkillEvt_SpiritBloodUpgrade : Game_RoleSkillEvt
    {
        [SerializeField]
        float _upgradeHp = 3;
        [SerializeField]
        float _suckHpTime = 1;
        [SerializeField]
        float _suckHpRate = 0.1f;


        [SerializeField]
        RefGameObject _refUiExp;
        [SerializeField]
        RefGameObject[] _upgradeSkills;// 进化技能id
        [SerializeField]
        RefGameObject _fxUpgrade;

        protected float _summonerHp = -1;// 拥有者的hp
        protected bool _isUpgrade;// 是否进化
        protected float _totalAddHp;// 当前合计的转化hp
        protected Game_Role _role;
        protected Game_RoleSkill _skill;
        protected Ui_3dWorld_SpiritBloodExp _uiExp;// 显示进度

        protected bool _isTransmit = false;

        float _suckHpTimeRemain = 0;

        protected virtual void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _suckHpTimeRemain = _suckHpTime;

            if (_role.rUiStatus != null)
            {
                GameObject go = UnityEngine.Object.Instantiate(
                    _refUiExp.loaded,
                    _role.rUiStatus.transform);
                _uiExp = go.GetComponent<Ui_3dWorld_SpiritBloodExp>();
            }
        }

        void OnDestroy()
        {
            BackPropTransmit();
            if (_uiExp) _uiExp.gameObject.safeDestory();
        }

        // eat_
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // exData[0] is the HP to convert. The progress UI is created here if Start could not
            // create it because rUiStatus was missing then.
            var hp = exData.getVal<float>(0);

            // 检测ui
            if (_role.rUiStatus != null && _uiExp == null)
            {
                GameObject go = UnityEngine.Object.Instantiate(
                    _refUiExp.loaded,
                    _role.rUiStatus.transform);
                _uiExp = go.GetComponent<Ui_3dWorld_SpiritBloodExp>();
            }

            PropTransmit(hp);
        }

        public void PropTransmit(float addHp)
        {
            if (_role == null || !_role.rIsAlive)
            {
                return;
            }
            // The old bonus comes off first because the modifier below adds the whole running
            // total, not just addHp.
            if (_isTransmit)
            {
                BackPropTransmit();
            }
            if (_role.rwSummoner != null && _role.rwSummoner.rIsAlive)
            {
                if (!_isUpgrade)
                {
                    var roleHp = _role.getFData().getProp(eRolePropType.hp);
                    // Example: hp 1000 and _upgradeHp 3 give a threshold of 3000. A total of 3200
                    // is clamped to 3000, and the upgrade happens once because _isUpgrade stays
                    // set.
                    float upgradeVal = roleHp * _upgradeHp;
                    _totalAddHp += addHp;
                    if (_totalAddHp >= upgradeVal)
                    {
                        _isUpgrade = true;
                        _totalAddHp = upgradeVal;

                        foreach (var skillRef in _upgradeSkills)
                        {
                            var skill = _role.hasSkill(skillRef.rResName);
                            if (skill != null)
                                skill.setRuneData(skill.getRuneData(), 2);
                        }

                        if (_uiExp)
                        {
                            _uiExp.fillAmount.fillAmount = 1;
                            _uiExp.fillAmount.gameObject.SetActive(false);
                            _uiExp._fx.gameObject.SetActive(true);
                        }
                        if (_fxUpgrade.loaded != null)
                        {
                            Game_ExFunc.instFx(_fxUpgrade.loaded, _role.rHitPos, Game_ExFunc.getFxScale(_role.rMisc._mass), _role.transform);
                        }
                    }

                    if (_uiExp && !_isUpgrade)
                    {
                        // Progress is the total divided by the threshold, kept within 0 to 1.
                        _uiExp.fillAmount.fillAmount = (_totalAddHp / upgradeVal).min(1).max(0);
                    }
                }
            }


            _role.rRunData.mod(_role.rBaseData, eOp.add, eRolePropType.hp, _totalAddHp, true, _role);
            _role.getFData(true);
            _isTransmit = true;
            // Removing the handler before adding it keeps a single subscription however often this
            // runs.
            _role.onProcessSkillData -= processSkillData;
            _role.onProcessSkillData += processSkillData;
        }

        public void BackPropTransmit()
        {
            // The handler is always removed, even when no bonus is applied. For a dead role the
            // flag is cleared but the modifier is not reversed.
            if (_role != null)
                _role.onProcessSkillData -= processSkillData;
            if (!_isTransmit)
                return;
            _isTransmit = false;

            if (_role == null || !_role.rIsAlive)
            {
                return;
            }
            _role.rRunData.mod(_role.rBaseData, eOp.add, eRolePropType.hp, _totalAddHp, false, _role);
            _role.getFData(true);
        }

        public void processSkillData()
        {
            // The flag is cleared so PropTransmit(0) applies the unchanged total again without
            // first removing it. Adding 0 leaves the total as it is.
            _isTransmit = false;
            PropTransmit(0);
        }

        void Update()
        {
            if (Game_Level.isInLoading())
                return;

            // The first drain comes only after a full _suckHpTime has passed.
            if (_suckHpTimeRemain > 0)
            {
                _suckHpTimeRemain -= Glb.rGameDTime;
                return;
            }
            if (_role == null || !_role.rIsAlive)
            {
                return;
            }
            if (_role.rwSummoner == null || !_role.rwSummoner.rIsAlive)
            {
                _role.kill(Vector3.up, eKillType.normal);
                return;
            }
            _suckHpTimeRemain = _suckHpTime;

            var summonerProp = _role.rwSummoner.getFData().getProp(eRolePropType.hp);
            // The drain is the summoner's hp property times _suckHpRate, and at least 1. Example:
            // hp 500 and rate 0.1 drain 50 per tick.
            float subHp = (summonerProp * _suckHpRate).max(1);

            var currentHp = _role.rwSummoner.getFData().getProp(eRolePropType.rtHp);
            // If the drain would use up the summoner's remaining rtHp, this role dies instead and
            // the summoner keeps its HP.
            if (subHp >= currentHp)
            {
                _role.kill(Vector3.up, eKillType.normal);
                return;
            }

            currentHp -= subHp;

            _role.rwSummoner.getFData().setProp(eRolePropType.rtHp, currentHp);

            Game_ExFunc.popHitMsg(subHp.floor().ToString(),
                _role.rwSummoner.rHitPos,
                Vals.Inst._damageColor.getVal<Color>(0, Color.white), -_role.rwSummoner.rwDir, _role.rwSummoner);
        }
    }
}
