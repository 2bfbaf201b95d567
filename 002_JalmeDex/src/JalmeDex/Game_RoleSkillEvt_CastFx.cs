/*
 * Shows a skill effect at a bone of the caster or target, or at a position passed in exData. Hit
 * effects are taken from the pool at the hit position and nothing else happens. Other effects can
 * be snapped to terrain and offset. If the spawned object is a cast object it is initialised and
 * fires `_endFireEvt` when it ends; otherwise it is kept as `_curFx`, oriented and scaled. A
 * positive `_fxDuration` ends the previous effect on each fire and schedules a timed end, guarded
 * so only the latest fire's timer acts.
 */
using System.Collections;
using UnityEngine;
using CommonCode;

namespace JalmeDex {
    public class Game_RoleSkillEvt_CastFx : Game_RoleSkillEvt {
        [SerializeField]
        private RefGameObject _fxPfb;

        [SerializeField]
        private eRoleCheck _roleCheck;

        [SerializeField]
        private string _bonePt;

        [SerializeField]
        private bool _fitOnTerrain;
        [SerializeField, Tooltip("特效位置偏移")]
        private Vector3 _posOffset;

        [SerializeField]
        private bool _isHitFx;

        [SerializeField]
        private bool _chaseCaster;

        [SerializeField, Tooltip("特效持续时间，针对持续效果连续触发，如果是buff受体应直接绑定buff，这里用来处理非受体效果")]
        private float _fxDuration;

        [SerializeField]
        private string _endFireEvt;

        [SerializeField]
        private bool _useExDataPos;

        static IEnumerable _boneList = Const._boneList;
        private GameObject _fxObj;
        private Game_Fx _curFx;
        /// <summary>
        /// Incremented by each timed fire and captured by its delayed callback. If fires 1 and 2
        /// both land within the duration, timer 1 sees `_fxId == 2` and does nothing.
        /// </summary>
        private int _fxId = 0;
        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            if (_fxPfb.loaded == null)
                return;
            // `caster_is_self` anchors on the caster; any other check value anchors on the target.
            Game_Role role = (_roleCheck == eRoleCheck.caster_is_self) ? caster : target;
            Vector3 rolePos;
            if (_useExDataPos)
                rolePos = exData.getVal(0, Vector3.zero);
            else {
                if (role == null) return;
                rolePos = role.getBonePos(_bonePt);
            }

            if (_isHitFx) {
                // The hit-effect path ignores `_fitOnTerrain`, `_posOffset` and duration, and
                // prefers the role's hit position over the bone position.
                if (!SingletonUnity<fx_tool_pool>.Instance.CanLoadedFx(_fxPfb))
                    return;
                SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(skill.getRepFx(_fxPfb), role != null ? role.rHitPos : rolePos);
                return;
            }
            if (_fitOnTerrain)
                rolePos = rolePos.fitOnTerrain();
            // The offset is added after terrain fitting, so it lifts or shifts the effect relative
            // to the ground point.
            rolePos += _posOffset;
            System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> endFunc =
                       (fly, hitPos, hitOne, stackPfb, exDamageX) => {
                           skill.fireEvts(_endFireEvt, caster, target, skill, fly.transform.position);
                       };
            System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc =
                (fly, hitPos, hitOne, stackPfb, exDamageX) => {
                };
            // Creation is wrapped so both the instant and timed paths share it; `rolePos` is
            // captured as already adjusted.
            System.Action created = () => {
                if (!SingletonUnity<fx_tool_pool>.Instance.CanLoadedFx(skill.getRepFx(_fxPfb)))
                    return;
                _fxObj = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(skill.getRepFx(_fxPfb), rolePos);
                // A cast-object effect returns before `_curFx` is set, so the duration timer below
                // skips it and its end comes from `_evtEnd`.
                if (_fxObj.GetComponent<Game_CastObj>() != null) {
                    var cast = _fxObj.GetComponent<Game_CastObj>();
                    cast._evtHit += hitFunc;
                    cast.init(caster, target, skill, caster.rwDir);
                    cast._evtEnd += endFunc;
                    return;
                }
                _curFx = _fxObj.GetComponent<Game_Fx>();
                // Faces the anchor role's direction, or the caster's when the effect is placed
                // only by position.
                _curFx.setDir(role != null ? role.rwDir : caster.rwDir);
                _curFx.setScale(caster, role, Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true));
            };
            // 持续时间为0的效果必定立即创建，
            if (_fxDuration < 0.01f) {
                created();
            } else {
                try {
                    // An exception while ending the old effect is logged so the new effect is
                    // still created.
                    if (_curFx) {
                        _curFx.gameObject.SetActive(false);
                        _curFx.selfEnd();
                        _curFx = null;
                    }
                } catch (System.Exception ex) {
                    Debug.LogException(ex);
                }
                //费持续时间的效果，如果已经创建，就主动结束掉已经创建的特效
                if (_curFx == null)
                    created();
                // The id is taken after creation and compared when the timer fires; the timer also
                // needs `_curFx`, so it only ends plain `Game_Fx` effects.
                var curId = ++_fxId;
                CommonCode.Ex.delayCallLite(_fxDuration, () => {
                    if (curId == _fxId && _curFx != null) {
                        skill.fireEvts(_endFireEvt, caster, target, skill, _fxObj.transform.position);
                        _curFx.selfEnd();
                        _curFx = null;
                    }
                });
            }
            // Parenting to the caster's transform makes the effect follow the caster; cast-object
            // effects are not parented.
            if (_chaseCaster) {
                if (_curFx != null)
                    _curFx.transform.parent = caster.rTrans;
            }
        }
    }
}
