/*
 * Tracks a layer count between 0 and _maxLayer for a skill and mirrors it on the skill's battle
 * button. The start key zeroes the count and enables it. The end key disables it and shows 0 on
 * the UI. While enabled, the add key adds _addLayer, and the sub key spends layers and then fires
 * _keyFire. The UI is built in Start and, for the player's role, rechecked every Update so it
 * follows the button.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 能量值界面 
    /// </summary>
    public class Game_RoleSkillEvt_Energy : Game_RoleSkillEvt
    {
        [SerializeField]
        private string _keyOnStart;
        [SerializeField]
        private string _keyOnEnd;
        [SerializeField]
        private string _keyAdd;
        [SerializeField]
        private string _keySub;
        [SerializeField]
        private string _keyFire;
        [SerializeField]
        private int _maxLayer;
        [SerializeField]
        private int _addLayer;
        [SerializeField]
        private RefGameObject _uiPfb;

        protected int _curLayer;

        protected Game_RoleSkill _skill;
        protected Game_Role _role;
        protected Ui_Skill_ExEnergy _ui;

        private bool _isRun;

        private void Awake()
        {
            // The four control keys are appended to _onKey, separated by spaces.
            this._onKey = this._onKey + " " + this._keyOnStart;
            this._onKey = this._onKey + " " + this._keyOnEnd;
            this._onKey = this._onKey + " " + this._keyAdd;
            this._onKey = this._onKey + " " + this._keySub;
        }

        private void OnDestroy()
        {
            if (_ui)
                _ui.gameObject.safeDestory();
        }

        private void Start()
        {
            // The skill is looked up on a parent first, then on this object.
            this._skill = GetComponentInParent<Game_RoleSkill>();
            if (this._skill == null)
            {
                this._skill = GetComponent<Game_RoleSkill>();
            }

            this._role = this._skill.rRole;

            this.InitUi();
        }

        private void Update()
        {
            // isPlayer is true when the role is set and either no player exists or the player is
            // this role.
            if (this.isPlayer() == false)
            {
                return;
            }
            this.InitUi();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {

            if (this._keyOnStart == key)
            {
                this._curLayer = 0;
                this._isRun = true;
            }
            else if (this._keyOnEnd == key)
            {
                // ResetLayer only updates the display; _curLayer keeps its value until the next
                // start key zeroes it.
                this.ResetLayer();
                this._isRun = false;
            }
            else
            {
                // Add and sub keys are ignored unless the start key has run more recently than the
                // end key.
                if (!_isRun)
                    return;
                if (this._keyAdd == key)
                {
                    this.SetLayer(this._addLayer);
                }
                else if (this._keySub == key)
                {
                    // The cost comes from exData index 4, and a missing or negative value costs 1.
                    // With a cost of 3 and 2 layers nothing happens; with 5 layers, 2 remain and
                    // _keyFire fires with the same arguments.
                    int count = exData.getVal(4, -1);
                    if (count < 0)
                    {
                        count = 1;
                    }
                    if (this._curLayer < count)
                    {
                        return;
                    }
                    this.SetLayer(-count);
                    this._skill.fireEvts(this._keyFire, role, target, skill, exData);
                }
            }
        }

        protected void SetLayer(int addLayer)
        {
            // The new count is clamped to 0.._maxLayer: 4 plus 3 with a max of 5 gives 5, and 1
            // minus 3 gives 0.
            this._curLayer = CommonCode.Ex.max(CommonCode.Ex.min(this._curLayer + addLayer, this._maxLayer), 0);
            // _ui does not exist for roles that never got a button.
            if (this._ui)
                this._ui.SetNum(this._curLayer, this._maxLayer);
        }

        protected void ResetLayer()
        {
            if (this._ui)
                this._ui.SetNum(0, this._maxLayer);
        }

        private bool isPlayer()
        {
            if (this._role == null)
            {
                return false;
            }

            if (GameRolesManager.rwPlayer && (GameRolesManager.rwPlayer != this._role))
            {
                return false;
            }

            return true;
        }

        private Ui_Battle_SkillBtn _parent;
        protected void InitUi()
        {
            if (!_role)
                return;
            // Setup stops early without a role, a loaded prefab, a skills panel, or a button for
            // this skill.
            if (false == _uiPfb.loaded)
                return;
            if (!Glb<Ui_Battle_Skills>.Inst)
                return;

            var btn = Glb<Ui_Battle_Skills>.Inst.getSkillBtn(_skill);

            if (!btn)
                return;

            // When the skill's button differs from the recorded parent, the existing UI is
            // destroyed and the new button is recorded.
            if (_parent != btn && _ui)
            {
                _parent = btn;
                _ui.gameObject.safeDestory();
            }

            if (_ui == null)
            {
                // An energy widget already under the button is reused before a new one is
                // instantiated, and the current count is shown at once.
                var exItem = btn.GetComponentInChildren<Ui_Skill_ExEnergy>();
                if (!exItem)
                    _ui = GameObject.Instantiate(_uiPfb.loaded, btn.transform).GetComponent<Ui_Skill_ExEnergy>();
                else
                    _ui = exItem;

                _ui.SetNum(_curLayer, _maxLayer);
            }
        }
    }
}
