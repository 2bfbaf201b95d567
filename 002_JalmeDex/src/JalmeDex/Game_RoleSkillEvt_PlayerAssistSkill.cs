/*
 * Grants the skill owner a passive or special skill while this skill is active. The start key
 * registers _skillPfb, and the end keys and OnDisable clear it. A granted skill receives a copy of
 * this skill's start data, plus its rune data when _useRune is set. The player's data is then
 * recalculated.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 玩家动作触发技能
    /// </summary>
    public class Game_RoleSkillEvt_PlayerAssistSkill : Game_RoleSkillEvt
    {
        [SerializeField] string _keyOnStart;
        [SerializeField] string _keyOnEnd;
        [SerializeField] RefGameObject _skillPfb; //技能预制体
        [SerializeField] bool _useRune;//是否启用符文
        [SerializeField] eRoleSkillPropType[] _passiveAllowedProp;//允许的属性相关系数
        Game_RoleSkill _skill; //技能挂载对象
        Game_Role _player;//玩家角色

        void Awake()
        {
            _onKey = string.Format("{0} {1} {2} {3}", _keyOnStart, _keyOnEnd, _key_end, "msg_setSkillData");
        }
        
        void Start()
        {
            // The owner comes from the sibling skill component, so Start must run before fire or
            // setSkill can use _player.
            _skill = GetComponent<Game_RoleSkill>();
            _player = _skill.rRole;
        }

        void OnDisable()
        {
            if (_player != null)
            {
                setSkill(false);
            }
        }

        private void setSkill(bool add)
        {
            if (_skillPfb.loaded == null || _player == null)
                return;
            // The second argument is the resource name when adding and null when removing; the
            // returned skill is configured only when it is non-null.
            Game_RoleSkill passiveSkill = _player.SetPassiveOrSPSkill(_skillPfb.rResName, add ? _skillPfb.rResName : null);
            if (passiveSkill)
            {
                _skill.rStartData.CopyTo(passiveSkill.rStartData, 0);
                if (_useRune && _skillPfb.rResName != null)
                {
                    passiveSkill.setRuneData(_skill.getRuneData());
                }
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key == _keyOnStart)
            {
                setSkill(true);
            }
            else if (key == _keyOnEnd || key == _key_end)
            {
                setSkill(false);
            }
            
            // Recalculation is skipped outside a live level or for a dead player, but only after
            // the skill has already been set or cleared.
            if (Game_Level.rwInst == null)
                return;
            if (_player == null || !_player.rIsAlive)
                return;
            _player.reCalRoleData();
        }
    }
}
