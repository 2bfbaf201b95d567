/*
 * Grants immunity to skills carrying the configured tags while an immunity counter stays above
 * zero. The add and sub keys change the counter by fixed amounts, clamped to a maximum. The first
 * positive value starts immunity by adding the tags to the role and spawning the effects; reaching
 * zero or less ends it. Destroying the component also ends immunity.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 状态免疫
    /// </summary>
    public class Game_RoleSkillEvt_Immune : Game_RoleSkillEvt
    {
        /// <summary>
        /// Counter settings; _addImmuneCount and _subImmuneCount are added as they stand, so the
        /// sub amount lowers the counter only when it is negative.
        /// </summary>
        [System.Serializable]
        public class ImmuneNumData
        {
            public bool _enable;
            public int _immuneCountMax;
            public int _addImmuneCount;
            public int _subImmuneCount;
        }

        [SerializeField] private string _addKey;
        [SerializeField] private string _subKey;
        [Header("技能标签，对这类标签的技能无敌 All则为所有")]
        [SerializeField] private string _tags;
        
        [Header("无敌次数")]
        [SerializeField] private ImmuneNumData _numData;
        [SerializeField] private RefGameObject _refFx;
        [SerializeField] private RefGameObject _refFxLevel;

        private bool _isEnable;
        private Game_Role _role;
        private Game_RoleSkill _skill;
        private Game_Fx _immuneFx;
        private Game_Fx _levelFx;

        private int _curImmuneNum;
        
        void Awake()
        {
            // Appends the add and sub keys to _onKey when they are set.
            if (_addKey.isNotNull())
            {
                _onKey += " " + _addKey;
            }

            if (_subKey.isNotNull())
            {
                _onKey += " " + _subKey;
            }
        }

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        void OnDestroy()
        {
            EndImmune();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // With counting disabled, the keys do nothing.
            if (_numData._enable)
            {
                ImmuneNumFire(key);
            }
        }

        protected void ImmuneNumFire(string key)
        {
            var addCount = 0;
            if (key == _addKey)
            {
                addCount = _numData._addImmuneCount;
            }
            else if (key == _subKey)
            {
                addCount = _numData._subImmuneCount;
            }

            if (addCount == 0) return;
            
            // For example, with max 3, add 2 and sub -1: add gives 2, add again gives 4 clamped to
            // 3, sub gives 2, and two more subs reach 0 and end immunity.
            _curImmuneNum += addCount;
            if (_curImmuneNum <= 0)
            {
                EndImmune();
                return;
            }
            
            _curImmuneNum = _curImmuneNum.min(_numData._immuneCountMax);
            
            if (!_isEnable)
            {
                StartImmune();
            }

            if (_levelFx != null)
            {
                // The level effect shows the current count.
                _levelFx.GetComponent<Game_Fx_Level>().ChangeLevel(_curImmuneNum);
            }
        }

        protected void StartImmune()
        {
            if (_role == null) return;
            // Tags are added once per start; EndImmune removes them only if immunity was started.
            _role.addTagInSkillImmuneDic(_tags);
            _isEnable = true;
            if (_refFx.loaded != null)
            {
                if (_immuneFx == null)
                {
                    
                    // Each effect is spawned as a child of the role, and only when no instance is
                    // held.
                    var fx = GameObject.Instantiate(_refFx.loaded, _role.transform);
                    _immuneFx = fx.GetComponent<Game_Fx>();
                }
            }
            if (_refFxLevel.loaded != null)
            {
                if (_levelFx == null)
                {
                    var level = GameObject.Instantiate(_refFxLevel.loaded, _role.transform);
                    _levelFx = level.GetComponent<Game_Fx>();
                }
            }

        }

        protected void EndImmune()
        {
            // Resets the counter even when immunity was not on.
            _curImmuneNum = 0;
            
            if (!_isEnable) return;
            if (_role == null) return;
            _role.removeTagInSkillImmuneDic(_tags);
            _isEnable = false;
            if (_immuneFx != null) _immuneFx.end();
            if (_levelFx != null) _levelFx.end();
        }
    }
}
