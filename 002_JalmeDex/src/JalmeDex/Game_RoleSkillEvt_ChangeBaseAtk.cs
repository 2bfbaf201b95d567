/*
 * Replaces a role's base attack with a temporary skill chosen by event key, and undoes the swap on
 * an end key or when disabled. Awake adds the end key and every change key to _onKey. On a change
 * key, fire releases any current replacement and installs the new prefab through setTempBaseSkill.
 * It then optionally copies start data from the triggering skill and recalculates.
 * _curretReplaceSkill holds the single active replacement, so at most one swap is in place.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex {
    [Serializable]
    public class stKeySkill {
        /// <summary>
        /// Event key that selects this entry, paired with the skill prefab installed for it.
        /// </summary>
        public string _keyOnChange;
        public RefGameObject _skillPfb;
    }

    public class Game_RoleSkillEvt_ChangeBaseAtk : Game_RoleSkillEvt {
        [SerializeField] private stKeySkill[] _keySkillList;
        [SerializeField] private string _keyOnEnd;
        [SerializeField] private bool _stopCurrentAction;
        [SerializeField, Tooltip("元素弓图腾专用")]
        private bool _useParentSkillProp;
        [SerializeField] private bool _banRune;
        [SerializeField] private bool _banPropCopy;
        [SerializeField] private eRoleSkillPropType[] _skillPropAllowedList;

        private Game_Role _role;
        /// <summary>
        /// Prefab of the replacement now installed; null when no swap is active.
        /// </summary>
        private GameObject _curretReplaceSkill;

        public stKeySkill[] rKeySkillList => _keySkillList;

        private void Awake() {
            if (_keyOnEnd.isNotNull())
            {
                // Keys are appended with a space separator, and an end key that fails isNotNull is
                // not added.
                _onKey += " " + _keyOnEnd;
            }

            foreach (var pKeySkill in _keySkillList)
            {
                _onKey += " " + pKeySkill._keyOnChange;
            }
        }

        void Start() {
            // Role cached for OnDisable, which receives no role argument.
            _role = GetComponent<Game_RoleSkill>().rRole;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
                                  params object[] exData) {
            if (key == _keyOnEnd)
            {
                if (_stopCurrentAction)
                {
                    role.actionStop();
                }

                if (_curretReplaceSkill != null) {
                    // Restores only when a replacement is recorded, then clears the record, so a
                    // second end key does nothing.
                    role.setTempBaseSkill(_curretReplaceSkill, false);
                }

                _curretReplaceSkill = null;
            }
            else
            {
                foreach (var pKeySkill in _keySkillList)
                {
                    // The loop does not stop at a match. If two entries share a key, the later one
                    // wins after the earlier one is released.
                    if (key.Equals(pKeySkill._keyOnChange))
                    {
                        if (_curretReplaceSkill != null)
                        {
                            role.setTempBaseSkill(_curretReplaceSkill, false);
                        }

                        _curretReplaceSkill = pKeySkill._skillPfb.loaded;
                        if (_stopCurrentAction)
                        {
                            role.actionStop();
                        }

                        // The triggering skill is passed as the third argument unless _banRune is
                        // set, in which case null is passed.
                        var lSkill = role.setTempBaseSkill(_curretReplaceSkill, true, _banRune ? null : skill);

                        if (lSkill != null && !_banPropCopy)
                        {
                            // Start data of the triggering skill overwrites the new skill's start
                            // data from index 0.
                            skill.rStartData.CopyTo(lSkill.rStartData, 0);

                            // 重新计算技能数据，
                            // 且 防止 ex 数据错乱（ex数据：“额外增加”类数据，一般是 装备 或 曾益属性 产生的额外加成）
                            lSkill.recalRunData();
                        }
                        if (lSkill != null)
                        {
                            // Runs whether or not props were copied: zFormType is set to 0 and the
                            // new skill is flagged to cost nothing.
                            lSkill.rBaseData.setProp(eRoleSkillPropType.zFormType, 0);
                            lSkill._skillNoCost = true;
                        }
                    }
                }
            }
        }

        private void OnDisable() {
            // Releases the replacement only while the role is alive. The record itself is not
            // cleared here.
            if (_curretReplaceSkill != null && _role != null && _role.rIsAlive)
            {
                _role.setTempBaseSkill(_curretReplaceSkill, false);
            }
        }
    }
}
