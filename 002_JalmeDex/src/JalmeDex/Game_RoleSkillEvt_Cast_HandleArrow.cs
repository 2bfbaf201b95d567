/*
 * Keeps an arrow stock on a skill event, spends it in batches and shows the count on a small
 * counter attached to the player's skill button. fire reacts to configured keys. The start key
 * registers this object as a cell on the role, and the end key unregisters it and zeroes the
 * stock. The fire key or "divide" casts a batch through CastFire and deducts it. Every change goes
 * through rwCurArrowCount, which refreshes the counter, and Update rebuilds the counter whenever
 * the skill button object changes.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Cast_HandleArrow : Game_RoleSkillEvt_Cast
    {
        [SerializeField]
        private string         _keyOnStart;
        [SerializeField]
        private string         _keyOnEnd;
        [SerializeField]
        private string         _keyOnFire;
        [SerializeField]
        private float          _uiFxInvTime = 0.1f;
        [SerializeField]
        private int            _arrowCountMax = 20;
        [SerializeField]
        private int            _onceCastCount = 5;
        [SerializeField]
        private RefGameObject  _uiPfb;
        [SerializeField]
        private RefGameObject  _uiFx;
        /// <summary>
        /// Arrow stock; write it through rwCurArrowCount so the cap and the counter refresh both
        /// apply.
        /// </summary>
        protected int          _curArrowCount;
        private Ui_Battle_SkillBtn _parent;
        private Ui_Skill_ExBtn     _ui;
        private Text               _textArrowCount;
        private int                _lastArrowCount;

        public int rwCurArrowCount
        {
            get { return _curArrowCount; }
            set
            {
                // The value is run through min against _arrowCountMax before it is stored. With a
                // maximum of 20, adding 5 to 18 stores 20.
                _curArrowCount = value.min(_arrowCountMax);
                RefreshUI();
            }
        }

        /// <summary>
        /// True when a role is bound and either no player role is registered or the player is that
        /// role. All counter work is skipped for any other role.
        /// </summary>
        private bool isPlayer()
        {
            if (null == _role)
            {
                return false;
            }

            if(GameRolesManager.rwPlayer && GameRolesManager.rwPlayer != _role)
            {
                return false;
            }

            return true;
        }
        private void Update()
        {
            if (!isPlayer())
            {
                return;
            }
            if (_role && _uiPfb.loaded && Glb<Ui_Battle_Skills>.Inst)
            {
                var lLastParent = Glb<Ui_Battle_Skills>.Inst.getSkillBtn(_skill);
                // When the skill's button object changes, the old counter is destroyed so that a
                // fresh one is built under the new parent on this frame.
                if (lLastParent && _parent != lLastParent)
                {
                    _parent = lLastParent;
                    if (_ui)
                    {
                        _ui.gameObject.safeDestory();
                    }
                }
                if (null == _ui && _parent)
                {
                    initElementUI();
                }
            }
        }
        private void OnDestroy()
        {
            if (_ui)
            {
                _ui.gameObject.safeDestory();
            }
        }
        public override void fire(string key,
                               Game_Role caster, Game_Role target, 
                               Game_RoleSkill skill,
                               params object[] exData)
        {
            if (key == _keyOnStart)
            {
                _role.addCell(this);
            }
            else if (key == _keyOnEnd)
            {// 改变弓箭数量
                if (_role)
                {
                    _role.removeCell(this);
                }
                rwCurArrowCount = 0;
            }
            else if (key == _keyOnFire || key == "divide")
            {// 改变弓箭数量
                // An empty stock casts nothing and leaves the count untouched.
                if (rwCurArrowCount <= 0)
                {
                    return;
                }
                // At most _onceCastCount arrows go per trigger. With 12 held and a batch of 5,
                // this casts 5 and leaves 7. With 3 held, it casts 3 and leaves 0.
                var lCount = rwCurArrowCount.min(_onceCastCount);
                CastFire(lCount, key, caster, target, skill, exData);
                rwCurArrowCount -= lCount;
            }
        }

        private void initElementUI()
        {
            // A counter already present under the button is reused. The prefab is instantiated
            // only when none is found.
            var lUi = _parent.GetComponentInChildren<Ui_Skill_ExBtn>();
            if (null == lUi)
            {
                _ui = GameObject.Instantiate(_uiPfb.loaded, _parent.transform)
                               .GetComponent<Ui_Skill_ExBtn>();
            }
            else
            {
                _ui = lUi;
            }
            _textArrowCount = _ui.transform.GetComponentInChildren<Text>();
            // Sets the counter's local rotation to the negation of the local rotation of the
            // button's parent.
            _ui.transform.localEulerAngles = -_parent.transform.parent.localEulerAngles;
            // Refreshes so the new counter shows the arrows already held.
            RefreshUI();
        }

        private void RefreshUI()
        {
            if (!isPlayer())
            {
                return;
            }
            if (null != _textArrowCount)
            {
                _textArrowCount.textSet(_curArrowCount.ToString());
                _lastArrowCount = _curArrowCount;
                // The text updates on every refresh. The effect is spawned only when the lock
                // keyed on this object's name and _uiFxInvTime does not report locked.
                if (!(this.name + "_uiFxLock").isLocked(_uiFxInvTime, false))
                {
                    GameObject.Instantiate(_uiFx.loaded, _textArrowCount.transform.parent);
                }
            }
        }
    }
}
