/*
 * Restores rtHp in proportion to how far the buffed role walks on the ground plane, and spawns
 * trail effects as the distance passes set thresholds. Awake copies the buff's modifier list into
 * a new array and keeps the original as the baseline. Update keeps the new array installed on the
 * buff, adds up horizontal distance and places the effects on a bone. It then rewrites the copy's
 * rtHp value as the baseline plus the bonus earned so far. OnDestroy ends the effects that were
 * spawned.
 */
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    [RequireComponent(typeof(Game_RoleBuff))]
    public class Game_RoleBuffEx_Blood : MonoBehaviour
    {
        [SerializeField] private float _powerPerUnit = 0.01f; //每单位距离回复值
        [SerializeField] private float _unitLen = 3; //单位距离
        [SerializeField] private CommonCode.RefGameObject _fxPfb;
        /// <summary>
        /// Per-effect distance thresholds: effect number N, counting from 0, is spawned once total
        /// movement exceeds _lenInv[N]. The array length is the most effects this component ever
        /// keeps.
        /// </summary>
        [SerializeField] private float[] _lenInv;

        private Game_RoleBuff _baseBuff;
        private Game_Role_PropMod[] _backUpData;
        private Game_Role_PropMod[] _rtModData;
        private List<Game_Fx> _fxList = new List<Game_Fx>(3);

        private float _totalMoveLen = 0;
        private string _resAttachId = "";
        [SerializeField] private bool _isForceFreeze = false;
        private Vector3 _lastRolePos;
        private Vector3 _curRolePos;
        private Vector3 moveVec = Vector3.zero;

        void Awake()
        {
            _baseBuff = GetComponent<Game_RoleBuff>();
            // _backUpData keeps the buff's own array as the baseline. _rtModData gets new entries
            // with the same op and prop, so the buff can be pointed at a separate array.
            _backUpData = _baseBuff.rwModData;
            _rtModData = new Game_Role_PropMod[_backUpData.Length];
            for (var i = 0; i < _rtModData.Length; ++i)
            {
                Game_Role_PropMod propMod = new Game_Role_PropMod();
                propMod._op = _backUpData[i]._op;
                propMod._prop = _backUpData[i]._prop;
                _rtModData[i] = propMod;
            }

            // From here on, _unitLen holds units per distance rather than distance per unit. It is
            // floored at 0.1 before being inverted, so 3 becomes about 0.333.
            _unitLen = 1.0f / _unitLen.max(0.1f);
        }

        void Start()
        {
            _lastRolePos = _baseBuff.rRole.rTrans.position;
        }
        void Update()
        {
            Game_Role role = _baseBuff.rRole;
            // Re-installs the runtime array whenever a different array has been put back on the
            // buff.
            if (_baseBuff.rwModData != _rtModData)
            {
                _baseBuff.rwModData = _rtModData;
            }
            _curRolePos = role.rTrans.position;
            // With _isForceFreeze, movement made while the role is frozen by anything other than
            // none or selfFreeeze counts as zero. The y axis is dropped so only ground-plane
            // distance adds up.
            if (_isForceFreeze)
            {
                var freezeType = role.rFreezeStatus;
                if (freezeType == eRoleFreezeType.none || freezeType == eRoleFreezeType.selfFreeeze)
                {
                    moveVec = _curRolePos - _lastRolePos;
                    moveVec.y = 0;
                }
                else
                    moveVec = Vector3.zero;
            }
            else
            {
                moveVec = _curRolePos - _lastRolePos;
                moveVec.y = 0;
            }
            _totalMoveLen += moveVec.magnitude;
            _lastRolePos = _curRolePos;

            if (_fxPfb.loaded != null)
            {
                // The attach bone is chosen once: the first name in rAttachBone that the role has.
                // If none matches, no effect is spawned and the search runs again next frame.
                if (_resAttachId.isNull())
                {
                    var tmpArr = _baseBuff.rAttachBone;
                    if (tmpArr.Length > 0)
                    {
                        foreach (var s in tmpArr)
                        {
                            if (role.hasBone(s))
                            {
                                _resAttachId = s;
                                break;
                            }
                        }
                    }
                }

                if (_resAttachId.isNotNull())
                {
                    // At most one effect spawns per frame. With _lenInv {2, 5}, the first appears
                    // after 2 units of movement and the second after 5.
                    if (_fxList.Count < _lenInv.Length)
                    {
                        if (_totalMoveLen > _lenInv[_fxList.Count])
                        {
                            Game_Fx newFx = Instantiate(_fxPfb.loaded, role.getBonePos(_resAttachId), Quaternion.identity).GetComponent<Game_Fx>();
                            _fxList.Add(newFx);
                        }
                    }
                }
                for (var i = 0; i < _fxList.Count; ++i)
                {
                    // Effects destroyed elsewhere are recreated, and every effect is moved to the
                    // bone each frame.
                    if (_fxList[i] == null)
                        _fxList[i] = Instantiate(_fxPfb.loaded, role.getBonePos(_resAttachId), Quaternion.identity).GetComponent<Game_Fx>();
                    _fxList[i].rTrans.position = role.getBonePos(_resAttachId);
                }
            }

            // The bonus is recomputed from the baseline each frame, not stacked. Walking 10 units
            // with _unitLen 3 gives times = (int)(10 * 0.333) = 3, so rtHp = baseline + 3 * 0.01.
            int times = (int)(_totalMoveLen * _unitLen);
            Ex.findPropMod(_rtModData, eRolePropType.rtHp)._prop._val =
                Ex.findPropMod(_backUpData, eRolePropType.rtHp)._prop._val + _powerPerUnit * times;
        }

        void OnDestroy()
        {
            if (_fxList.Count > 0)
            {
                foreach (var fx in _fxList)
                {
                    if (fx != null) fx.end();
                }
            }
            _fxList.Clear();
        }
    }
}
