/*
 * Launches a fan of cast objects toward the closest enemy, with the count taken from _curNum,
 * which a counter label in the role's status UI displays. Start registers the component with the
 * role through addCell and builds the label under the "right_root" node; OnDestroy undoes both.
 * fire needs an enemy within attack distance and takes castPos and disVec from calPosAndDisVec.
 * For the "divide" key it reads the count from the divide property and the cast position from
 * exData. After each volley the count goes back to 0.
 */
using CommonCode;
using System;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 根据当前已损失LifePoint 生成对应数量的哑弹
    /// </summary>
    public class Game_RoleSkillEvt_FireSumLostHPToFly : Game_RoleSkillEvt_Cast
    {
        [SerializeField] private RefGameObject _uiPfb;
        [SerializeField] private RefGameObject _castFxPfb;
        [SerializeField] private float _perLostHpRate = 0.2f;
        [SerializeField] private int _flyMax = 3;

        private Transform _parent;
        private GameObject _ui;
        private UnityEngine.UI.Text _uiText;

        private int _curNum;
        private float _byDamage;

        protected override void Start()
        {
            base.Start();
            _role.addCell(this);

            _curNum = 0;
            // If the status UI has no right_root child, no label is made and _uiText stays null,
            // which fire checks before writing to it.
            _parent = _role.rUiStatus.transform.Find("right_root");
            if (_ui == null && _parent)
            {
                _ui = GameObject.Instantiate(_uiPfb.loaded, _parent.transform);
                _uiText = _ui.transform.GetComponentInChildren<UnityEngine.UI.Text>();
                _uiText.text = _curNum.ToString();
            }
        }

        private void OnDestroy()
        {
            if (_role)
                _role.removeCell(this);
            if (_ui)
                _ui.gameObject.safeDestory();
        }

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            var dis = skill.getAtkDis();
            //尝试找到一个可以作为发射方向的点
            target = skill.getRole_closest(_role.rHitPos, _role.getOppositeLayerE(), dis);
            if (target == null)
            {
                return;
            }

            // Computed before the key check; for "divide" only castPos is replaced and disVec is
            // kept.
            var (castPos, disVec) = calPosAndDisVec(target, exData);

            if (key.Equals("divide"))
            {
                castPos = exData.getVal(0, Vector3.one);
                _curNum = skill.rRunData.getPropInt(eRoleSkillPropType.divide);
            }
            // A zero count ends the call before any effect or sound plays.
            if (_curNum == 0)
            {
                return;
            }

            //施法时,施法角色播放咏唱类型TCM
            if (_castFxPfb.loaded)
                Game_ExFunc.instFx(_castFxPfb.loaded, _role.rHitPos, 1f, null);
            // These local functions capture key, castPos and disVec, so fanCast's callbacks reach
            // makeHit and flyEnd with this cast's values.
            void castOver(Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamageX)
            {
                makeHit(key, fly, hitPos, hitOne, stackPfb, exDamageX, castPos, disVec);
            }

            void onFlyEnd(Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamageX)
            {
                flyEnd(key, fly, hitPos, hitOne, stackPfb, exDamageX, castPos, disVec);
            }

            //同时播放施法悦色
            Ex.fmod_play(_sndCast, _role);
            Ex.fmod_play(_sndShout, _role);
            _castObjReplace = skill.getRepFx(_pfbCastObj);
            _castDir = disVec.normalized;
            fanCast(key, target, exData, castPos, _curNum, castOver, onFlyEnd);
            _curNum = 0;
            if (_uiText)
            {
                _uiText.text = _curNum.ToString();
            }
        }
    }
}
