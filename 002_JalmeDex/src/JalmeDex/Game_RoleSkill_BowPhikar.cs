/*
 * Runs a toggled turret skill: each use either opens an installation on the caster and starts
 * `coProcess`, or stops it. While running, mana drains every frame and nearby enemies are scanned
 * on a timer. Each volley starts `coRunFire`, which fires the `_fireKey` event from the attack
 * point, and `coRunRecycleCast`. Cast objects handed to `RecycleCast` are parked in a fixed-size
 * slot array around the attack point. `Update` keeps them arranged each frame, and the next volley
 * launches them. `stopAction` ends the coroutine, hides the installation and destroys any parked
 * casts.
 */
using CommonCode;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalmeDex
{
    //简易的作为基类
    public class Game_RoleSkill_BowPhikar : Game_RoleSkill, IRoleSkill_RecycleCast
    {
        [Header("------")]
        [SerializeField]
        private float _timeInv = 1f; 
        /// <summary>
        /// Seconds between enemy scans while no enemy is in range.
        /// </summary>
        [SerializeField]
        private float _checkInv = 0.1f;
        /// <summary>
        /// Delay from the fire-start fx to the `_fireKey` event.
        /// </summary>
        [SerializeField]
        private float _fireDelayTime = 0.5f;
        /// <summary>
        /// Delay from the recycle-start fx to launching the parked casts.
        /// </summary>
        [SerializeField]
        private float _recycleRunDelayTime = 0.5f;

        /// <summary>
        /// Slot count for parked casts; it also sets the angular spacing in `SetRecycleCastPos`.
        /// </summary>
        [SerializeField]
        private int _recycleCastMaxCount = 10;

        /// <summary>
        /// Bone whose height, plus the HP-bar offset, places the installation vertically in
        /// `Update`.
        /// </summary>
        [SerializeField]
        protected string _installationBone = "tou";

        [SerializeField]
        private bool _timeInvUseScale;

        [SerializeField]
        private bool _firstResetTime;

        [SerializeField]
        private float _delayTime;

        [SerializeField]
        private string _fireKey;

        /// <summary>
        /// Prop mods cloned onto each recycled cast; their values scale with the pierce level in
        /// `AddPropData`.
        /// </summary>
        [SerializeField]
        private List<Game_RoleSkill_PropMod> _pierceToCastProp;
        [SerializeField]
        private int _pierceToCastPropMaxLevel;
        static IEnumerable _boneList = Const._boneList;

        [SerializeField]
        private RefGameObject _refInstallation;

        /// <summary>
        /// Child path inside the installation used to find `_atkPot`.
        /// </summary>
        [SerializeField]
        private string _strAtkPot;

        /// <summary>
        /// Distance from the attack point at which parked casts are placed.
        /// </summary>
        [SerializeField]
        private float _recycleCastLength;

        [SerializeField]
        private RefGameObject _fxInstallationStart;
        [SerializeField]
        private RefGameObject _fxFireStart;
        [SerializeField]
        private RefGameObject _recycleCastFx;
        [SerializeField]
        private RefGameObject _recycleCastStartFx;

        protected GameObject _installation;
        protected CustomUiState _installationState;
        protected Transform _atkPot;

        /// <summary>
        /// Running `coProcess`; non-null means the toggle is on.
        /// </summary>
        private IEnumerator _coProcess;

        /// <summary>
        /// Slot array for parked casts. It is created on first use, and a null entry marks a free
        /// slot.
        /// </summary>
        private Game_CastObj[] _recycleCast;
        private bool _flipX;
        public override bool isActionSkill()
        {
            return false;
        }
        /// <summary>
        /// Mana is checked only when the skill is off, so a running skill can always be toggled
        /// off.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;
            if (_coProcess == null && !isManaOk()) return false;
            if (!isCdOK())
                return false;
            return true;
        }
        public override bool isActived()
        {
            return _coProcess != null;
        }
        /// <summary>
        /// A key-down on a running skill stops it; otherwise it sends "ready" and stores the
        /// coroutine in `_coProcess` before starting it.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            //被动技能直接处理吧
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (_role.action(this, null) == false)
                    return false;
                return true;
            }

            if (isKeyDown == false)
                return false;

            if (_coProcess != null)
            {
                stopAction(false);
            }
            else
            {
                fireEvts("ready", _role, null, this);
                StartCoroutine(_coProcess = coProcess());                    
            }

            return true;
        }

        /// <summary>
        /// `timeStamp` starts at -1, so the first volley is not held back by the fire interval.
        /// `checkStamp` starts at `_checkInv`, so the first scan comes `_checkInv` seconds after
        /// opening.
        /// </summary>
        private IEnumerator coProcess()
        {
            fireEvts("run", _role, null, this);
            var timeStamp = -1f;
            var checkStamp = _checkInv;

            OpenInstallation();
            while (true)
            {
                yield return null;

                if (!_role.rIsAlive)
                    break;
                // Mana is checked and spent per frame, so running out ends the loop and the skill
                // stops itself at the end.
                if (isManaOk(Glb.rGameDTime) == false)
                    break;
                costMana(Glb.rGameDTime);

                timeStamp -= Glb.rGameDTime;
                checkStamp -= Glb.rGameDTime;

                if (timeStamp > 0f) continue;
                if (checkStamp > 0f)continue;

                var dis = getAtkDis();
                var hitList = getTargetListByArea(Game_ExFunc.getOppositeLayerE(_role)
                    , dis
                    , _role.transform.position.fitOnTerrain(), null);
                // With no enemy in range, only the scan timer restarts. For example, with
                // `_checkInv` of 0.1 the area is rescanned every 0.1s.
                if (hitList.Length == 0)
                {
                    checkStamp = _checkInv;
                    continue;
                }

               
                // After a volley the scan timer is left expired, so the first frame after the fire
                // interval scans at once.
                timeStamp = GetTimeInv();

                // Both coroutines run alongside this loop, so the fire delay does not slow the
                // volley timer.
                StartCoroutine(coRunFire(hitList));
                StartCoroutine(coRunRecycleCast());
            }

            stopAction(false);
        }

        /// <summary>
        /// Accepts a cast object to park. The object is destroyed instead when there is no attack
        /// point, when the installation is in its "hide" state, or when every slot is full. The
        /// first free slot is used, and `AddPropData` is registered on the cast only once.
        /// </summary>
        public void RecycleCast(Game_CastObj castObj)
        {
            if (castObj == null)
                return;
            if (_atkPot == null || _installationState != null && _installationState.rCurId == "hide")
            {
                Ex_GameObject.safeDestory(castObj.gameObject);
                return;
            }
            if (_recycleCast == null)
            {
                _recycleCast = new Game_CastObj[_recycleCastMaxCount];
            }

            var id = -1;
            for (var i = 0; i < _recycleCast.Length; i++)
            {
                if (_recycleCast[i] != null) continue;
                id = i;
                break;
            }
            if (id < 0)
            {
                Ex_GameObject.safeDestory(castObj.gameObject);
                return;
            }

            _recycleCast[id] = castObj;

            if (!castObj._onAddPropDataFunc.Contains(AddPropData))
                castObj._onAddPropDataFunc.Add(AddPropData);

            var uistate = castObj.GetComponentInChildren<CustomUiState>();
            if (uistate != null)
            {
                uistate.Change("recycle");
            }
            SetRecycleCastPos(castObj, id);

            if (_recycleCastFx.loaded)
            {
                var refGo = getRepFx(_recycleCastFx);
                var fx = fx_tool_pool.Instance.getFx(refGo, castObj.transform.position);
                // A pooled fx is used when available; either way it is re-parented to the cast and
                // centred on it.
                var go = fx != null ? fx : Instantiate(refGo.loaded, castObj.transform);
                go.transform.parent = castObj.transform;
                go.transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Places slot `posIndex` on an arc around the attack point. The base direction points
        /// down-right. It is rotated about z by `posIndex` × `perAngle`, where the steps span 270°
        /// in total, and then yawed by -45°. For example, with 10 slots the step is 270/9 = 30°, so
        /// slot 3 sits 90° round from slot 0. With one slot `perAngle` is 0.
        /// </summary>
        public void SetRecycleCastPos(Game_CastObj castObj, int posIndex)
        {
            castObj.transform.eulerAngles = Vector3.zero;
            var perAngle = _recycleCastMaxCount <= 1 ? 0 : 270f / (_recycleCastMaxCount - 1);
            var pivotPos = _atkPot.transform.position;
            var dir = (Vector3.down + Vector3.right).normalized;
            dir = Quaternion.Euler(0f, -45, perAngle * posIndex) * dir;
            var vec = dir * _recycleCastLength + pivotPos;
            var recycleArrow = castObj as IRecoveryArrow;
            if (recycleArrow != null)
            {
                // Casts that implement `IRecoveryArrow` take the role's facing as their direction
                // and visual right.
                recycleArrow.rwDir = _role.rwDir;
                castObj.transform.right = _role.rwDir;
            }
            castObj.transform.position = vec;
        }

        /// <summary>
        /// `coProcess` starts this only with a non-empty list, so `hitList[0]` exists. The fire
        /// event carries the attack point position only when there is one.
        /// </summary>
        protected IEnumerator coRunFire(Game_Role[] hitList)
        {
            if (_atkPot != null && _fxFireStart.loaded)
            {
                var refGo = getRepFx(_fxFireStart);
                var fx = fx_tool_pool.Instance.getFx(refGo, _atkPot.transform.position);
                if (fx == null)
                    Instantiate(refGo.loaded, _atkPot);
            }
            yield return new WaitForSeconds(_fireDelayTime);
            if (_atkPot == null)
            {
                fireEvts(_fireKey, _role, hitList[0], this);
            }
            else
            {
                fireEvts(_fireKey, _role, hitList[0], this, _atkPot.transform.position);
            }
        }

        /// <summary>
        /// Plays a start fx on each parked cast, waits `_recycleRunDelayTime`, then switches each
        /// cast to "run", calls `Run` where supported, notifies the role and frees its slot.
        /// </summary>
        protected IEnumerator coRunRecycleCast()
        {
            if (_recycleCast == null)
                yield break;
            if (_recycleCastStartFx.loaded)
            {
                var refGo = getRepFx(_recycleCastStartFx);
                for (var i = 0; i < _recycleCast.Length; i++)
                {
                    if (_recycleCast[i] == null) continue;
                    var fx = fx_tool_pool.Instance.getFx(refGo, _atkPot.transform.position);
                    if (fx == null)
                        fx = Instantiate(refGo.loaded);
                    fx.transform.position = _recycleCast[i].transform.position;
                    fx.transform.localEulerAngles = _recycleCast[i].transform.localEulerAngles;
                }
            }
            
            yield return new WaitForSeconds(_recycleRunDelayTime);

            for (var i = 0; i < _recycleCast.Length; i++)
            {
                if(_recycleCast[i] == null) continue;
                var uistate = _recycleCast[i].GetComponentInChildren<CustomUiState>();
                if (uistate != null)
                {
                    uistate.Change("run");
                }
                (_recycleCast[i] as IRecoveryArrow)?.Run();
                _role.notify("msg_on_castObj", _role, null, this, _recycleCast[i]);
                _recycleCast[i] = null;
            }
        }

        /// <summary>
        /// Clones each configured mod and multiplies its value by the pierce level, capped at
        /// `_pierceToCastPropMaxLevel`. For example, pierce 5 with a cap of 3 gives ×3. It returns
        /// null rather than an empty list when no mods are configured.
        /// </summary>
        public List<Game_RoleSkill_PropMod> AddPropData(Game_CastObj cast)
        {
            var list = new List<Game_RoleSkill_PropMod>();

            var hitCount = rRunData.getPropInt(eRoleSkillPropType.pierce, true);
            foreach (var origin in _pierceToCastProp)
            {
                var prop = origin.deepClone();
                prop._prop._val *= (hitCount.min(_pierceToCastPropMaxLevel));
                list.Add(prop);
            }
            if (list.Count == 0)
                return null;
            return list;
        }

        /// <summary>
        /// With scaling on, skill speed is recomputed and the interval is divided by the animation
        /// scale. For example, 1s at scale 1.25 gives 0.8s.
        /// </summary>
        private float GetTimeInv()
        {
            float time = _timeInv;
            if (_timeInvUseScale)
            {
                calculateSkillSpd();
                time = _timeInv / this.getAniScale();
            }
            return time;
        }

        /// <summary>
        /// The installation is created once as a child of the role, and its attack point and state
        /// are looked up at that time. Every open reactivates it, spawns the start fx and switches
        /// it to "show".
        /// </summary>
        protected void OpenInstallation()
        {
            if(_installation == null)
            {
                _installation = Instantiate(_refInstallation.loaded, _role.transform);
                if (_strAtkPot.isNotNull())
                {
                    _atkPot = _installation.transform.Find(_strAtkPot);
                }
                _installationState = _installation.GetComponent<CustomUiState>();
            }
            _installation.gameObject.SetActive(true);
            if (_fxInstallationStart.loaded != null)
            {
                Instantiate(getRepFx(_fxInstallationStart).loaded, _installation.transform);
            }
            if (_installationState != null)
            {
                _installationState.Change("show");
            }
        }

        /// <summary>
        /// Hiding only switches the state to "hide" and does not deactivate the object.
        /// `RecycleCast` checks that state to refuse new casts.
        /// </summary>
        protected void HideInstallation()
        {
            if (_installation != null && _installationState != null)
            {
                _installationState.Change("hide");
            }
            if (_recycleCast != null)
            {
                foreach (var item in _recycleCast)
                {
                    if(item != null)
                        CommonCode.Ex_GameObject.safeDestory(item.gameObject);
                }
            }
        }

        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
            if (_coProcess != null)
                StopCoroutine(_coProcess);
            _coProcess = null;
            HideInstallation();
        }

        /// <summary>
        /// `stopAction` also sends the "end" event here, before the installation is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            stopAction(false);
            if (_installation != null)
                Ex_GameObject.safeDestory(_installation);
        }

        /// <summary>
        /// Only the installation's height is set here; its x and z follow the role as its parent.
        /// The height is the installation bone's y plus the state height, adjusted by the skin's
        /// HP-bar position when a skin change exists.
        /// </summary>
        protected void Update()
        {
            if (_installation == null || _role == null)
                return;

            if (_role.hasBone(_installationBone))
            {
                var gunPos = _role.getBonePos(_installationBone, -0.1f);
                var skinChange = _role.rAniComp.skinChange;
                var hpBarOffset = Vector3.zero;
                hpBarOffset.y += _role.rMisc._stateHeight;
                if (skinChange != null)
                {
                    hpBarOffset = skinChange.GetHpBarPos(hpBarOffset, _role.rSkins);
                }

                gunPos.y += hpBarOffset.y;

                var pos = _installation.transform.position;
                pos.y = gunPos.y;

                _installation.transform.position = pos;
            }

            var eulerAngles = _installation.transform.localEulerAngles;
            // Mirrors the installation with a 180° yaw whenever the Spine skeleton is flipped.
            if (_role.rAni.Skeleton.FlipX)
            {
                eulerAngles.y = 180;
            }
            else
            {
                eulerAngles.y = 0;
            }
            _flipX = _role.rAni.Skeleton.FlipX;
            _installation.transform.localEulerAngles = eulerAngles;

            // Parked casts are re-placed every frame so they follow the attack point and the
            // role's facing.
            if (_recycleCast == null)
                return;
            for (var i = 0; i < _recycleCast.Length; i++)
            {
                if (_recycleCast[i] == null) continue;
                SetRecycleCastPos(_recycleCast[i], i);
            }
        }
    }
}
