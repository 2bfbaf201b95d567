/*
 * Runs an elemental charge aura skill. On the start key it takes over the caster's stored element
 * charges, choosing the element with the most, and preloads one AOE effect and one beam list per
 * element. Each hit key spends one charge to damage the roles that getTargetListByArea returns
 * within the current radius, with that element's attack type, while a short coroutine draws beams
 * to them. All level changes go through the rwElemChargesLv setter, which updates rune data,
 * overload modifiers and stack buffs; the manager's onCantAddRtElemCharges event adds charges or
 * switches element. Update keeps the aura and AOE following the caster, and end tears everything
 * down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalmeDex;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_StaffElement_Single : Game_RoleSkillEvt
    {
        /// <summary>
        /// 半径是否固定，true的话只取amod，为false的话是每次计数的半径变大变小
        /// </summary>
        [SerializeField]
        private bool _isInvariableRadius;
        /// <summary>
        /// 角色身上的特效高度
        /// </summary>
        [SerializeField] 
        private float _loopFxHeight;
        /// <summary>
        /// 引导特效的大小区间
        /// </summary>
        [SerializeField] 
        private ValMinMax _loopFxRadius;
        /// <summary>
        /// 闪电特效的粗细缩放区间（20%-30%，则是0.2，0.3）
        /// </summary>
        [SerializeField] 
        private ValMinMax _lightFxSize;
        /// <summary>
        /// 角色身上的持续特效（根据属性显示图片的类型）
        /// </summary>
        [SerializeField] 
        private RefGameObject[] _loopFxPfb;
        /// <summary>
        /// AOE特效
        /// </summary>
        [SerializeField] 
        private RefGameObject[] _aoeFxPfb;
        /// <summary>
        /// 所有的雷电特效
        /// </summary>
        [SerializeField] 
        private RefGameObject[] _lightFxPfb;
        /// <summary>
        /// 命中时释放的特效
        /// </summary>
        [SerializeField] 
        private RefGameObject[] _hitFxPfb;

        [Header("达到过载层数增益属性")]
        [SerializeField]
        private Game_RoleSkill_PropMod[] _overloadMod;

        [Header("层数展示BUFF")]
        [SerializeField]
        private RefGameObject _buff;
        
        [Header("buff持续时间")]
        [SerializeField]
        private float _buffTime;
        
        [Header("过载层数展示BUFF")]
        [SerializeField]
        private RefGameObject _loadBuff;
        
        [Header("过载buff持续时间")]
        [SerializeField]
        private float _loadBuffTime;
        
        [FMODUnity.EventRef]
        [SerializeField] 
        private string[] _audios;
        
        /// <summary>
        /// Set in Start from the sibling Game_RoleSkill; the setter, Update and fire all
        /// dereference them, so they assume Start has run.
        /// </summary>
        private Game_Role _role;
        private Game_RoleSkill _skill;
        /// <summary>
        /// One hidden AOE per element whose prefab is loaded, created in the start branch and read
        /// by element value.
        /// </summary>
        private List<Game_Fx> _aoeFxList = new List<Game_Fx>();
        /// <summary>
        /// One beam list per element, keyed by the four element values, grown by coLight and reused
        /// across hits.
        /// </summary>
        private Dictionary<eElemType, List<Game_Fx_Beam>> _lightFxPool = new Dictionary<eElemType, List<Game_Fx_Beam>>();
        /// <summary>
        /// The active element's aura, AOE and beam list; onCantAddRtElemCharges swaps them when the
        /// element changes.
        /// </summary>
        private Game_Fx _curLoopFx;
        private Game_Fx _curAoeFx;
        private List<Game_Fx_Beam> _curLightFxPool;
        /// <summary>
        /// AOE半径
        /// </summary>
        private float _curRadius;
        private int _elemChargesLv;
        private bool _isOverload;

        /// <summary>
        /// The only writer of _elemChargesLv, so every charge change also updates rune data,
        /// overload state and the stack buff.
        /// </summary>
        private int rwElemChargesLv
        {
            get { return _elemChargesLv; }
            set
            {
                // Caps the level, e.g. 52 becomes 50 with the default cap; at exactly the cap the
                // setter returns here, so rune data, overload mods and buffs keep their previous
                // state.
                _elemChargesLv = value.min(_elemChargesMaxLv);
                if(_elemChargesLv == _elemChargesMaxLv)
                    return;
                _skill.setRuneData(_skill.getRuneData(),_elemChargesLv);
                // Comparing the stored flag with the new status makes the modifiers run only when
                // the level crosses _overloadLv in either direction, not on every change; Ex.mod
                // receives the new flag.
                if (_isOverload != (_elemChargesLv >= _overloadLv))
                {
                    _isOverload = _elemChargesLv >= _overloadLv;
                    var prop = _skill.rBaseData;
                    var startProp = _skill.rStartData;
                    foreach (var prop_mod in _overloadMod)
                    {
                        float val = prop_mod._prop._val;
                        eRoleSkillPropType type = prop_mod._prop._type;
                        Ex.mod(startProp,prop,prop_mod._op,type,val,_isOverload);
                    }
                }

                // Below overload the display is _buff with _buffTime; at or above it _buff is
                // removed and _loadBuff with _loadBuffTime is used, and dropping back below
                // removes _loadBuff.
                var refGameObject = _buff;

                float time = _buffTime;

                var oldBuff = _role.hasBuff(refGameObject.rResName);
                if (_elemChargesLv >= _overloadLv)
                {
                    _role.delBuff(refGameObject.rResName);
                    refGameObject = _loadBuff;
                    time = _loadBuffTime;
                    oldBuff = _role.hasBuff(refGameObject.rResName);
                }
                else
                {
                    _role.delBuff(_loadBuff.rResName);
                }
                
                if (_elemChargesLv > 0)
                {
                    if (_elemChargesLv >= _overloadLv)
                    {
                        if(oldBuff)
                            _role.delBuff(oldBuff.name);
                        oldBuff = _role.hasBuff(_loadBuff.rResName);
                    }

                    // An existing buff gets its stack count set to the level and its timer reset;
                    // otherwise a new buff is added with the level as stack count.
                    if (oldBuff)
                    {
                        oldBuff.wOverlapLv = _elemChargesLv;
                        oldBuff.wTimeLeft = time;
                    }
                    else
                        _role.addBuff(refGameObject.loaded,_role,_skill,0,0f,true,false,_elemChargesLv);
                }
                else
                {
                    // At zero only the normal _buff is removed.
                    if(oldBuff)
                        _role.delBuff(_buff.rResName);
                }
            }
        }

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        private void Update()
        {
            //持续特效
            if (_curLoopFx)
            {
                //这里的设定的radius，最大值是20
                float value =  Mathf.Lerp(_loopFxRadius._min, _loopFxRadius._max,_curRadius/20);
                //没办法，启示算法应该自己调值方便一些
                _curLoopFx.rTrans.localScale =Vector3.one * Mathf.Lerp(_curLoopFx.rTrans.localScale.x, value, Glb.rGameDTime);
                _curLoopFx.rTrans.position = _role.rCenterPos + Vector3.up * _loopFxHeight;
                // When charges reach zero the aura ends and the stack buff goes; the else branch
                // spawns a new aura only when none exists, charges are above zero and the
                // element's prefab is loaded.
                if (rwElemChargesLv == 0)
                {
                    _curLoopFx.end();
                    if (_role.hasBuff(_buff.rResName))
                    {
                        _role.delBuff(_buff.rResName);
                    }
                }

                   
            }
            else if (rwElemChargesLv > 0 && _loopFxPfb[(int)_curElemType].loaded)
                _curLoopFx = Game_ExFunc.instFx(_loopFxPfb[(int)_curElemType].loaded,
                        _role.rCenterPos + Vector3.up * _loopFxHeight).GetComponent<Game_Fx>();
            //aoe特效
            if (_curAoeFx)
            {
                // The AOE uses the radius itself as uniform scale, follows the caster's position
                // and is visible only while charges remain.
                _curAoeFx.rTrans.localScale = Vector3.one * Mathf.Lerp(_curAoeFx.rTrans.localScale.x, _curRadius, Glb.rGameDTime);
                _curAoeFx.rTrans.position = _role.rTrans.position;
                _curAoeFx.gameObject.to(rwElemChargesLv > 0);
            }
        }

        /// <summary>
        /// Same teardown as the end key.
        /// </summary>
        private void OnDestroy()
        {
            end();
        }
        
        /// <summary>
        /// Same element adds one charge, capped by the setter. A new element resets the level to 1,
        /// ends the aura, hides the current AOE and beams, then takes over that element's aura, AOE
        /// and beam list.
        /// </summary>
        private void onCantAddRtElemCharges(eElemType type)
        {
            if (type == _curElemType)
                rwElemChargesLv += 1;
            else
            {
                // Set before the prefab lookup and swaps below, which all index by it.
                _curElemType = type;
                rwElemChargesLv = 1;
                if(_curLoopFx)
                    _curLoopFx.end();
                _curAoeFx.gameObject.to(false);
                foreach (var beam in _curLightFxPool)
                {
                    if(beam)
                        beam.gameObject.to(false);
                }

                if (_loopFxPfb[(int)_curElemType].loaded)
                    _curLoopFx = Game_ExFunc.instFx(_loopFxPfb[(int)_curElemType].loaded, 
                        _role.rCenterPos + Vector3.up * _loopFxHeight).GetComponent<Game_Fx>();
                _curAoeFx = _aoeFxList[(int)_curElemType];
                _curLightFxPool = _lightFxPool[_curElemType];
            }
            // Radius is re-read from run data after either case.
            _curRadius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true);
        }

        /// <summary>
        /// Written by makeHit and read every frame by coLight, so a new hit changes which targets
        /// running beams follow.
        /// </summary>
        private Game_Role[] _hitList;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            //1. 赋予角色元素技能对应数据的prop数值，为后续伤害打下来铺垫
            if (key.Equals(_key_start))
            {
                // Removed again in end; a second start without end would subscribe twice.
                _role.rRoleElemChargesMgr.onCantAddRtElemCharges += onCantAddRtElemCharges;
                _curRadius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true);
                for (int i = 0; i < 4; i++)
                {
                    //刚开始装备技能时，预加载好所有aoe
                    if (_aoeFxPfb[i].loaded)
                    {
                        var aoe = Game_ExFunc.instFxAOE(_aoeFxPfb[i].loaded, _curRadius, _role.rTrans.position);
                        aoe.gameObject.to(false);
                        _aoeFxList.Add(aoe);
                    }
                    //元素充能会改变AOE的值，只能替换元素充能值
                    var val = _role.rRoleElemChargesMgr.useRtElemCharges((eElemType)i, true);
                    if (val > rwElemChargesLv)
                    {
                        rwElemChargesLv = val;
                        _curElemType = (eElemType) i;
                    }
                    // Dictionary.Add throws on a duplicate key, so a second start relies on end
                    // having cleared the pools.
                    _lightFxPool.Add((eElemType)i, new List<Game_Fx_Beam>());
                }
                _curAoeFx = _aoeFxList[(int)_curElemType];
                _curLightFxPool = _lightFxPool[_curElemType];
            }

            //2. 命中list 充能打动画
            else if (key.Equals(rKey[1]))
            {
                // With no charges the hit key does nothing.
                if (rwElemChargesLv > 0)
                    makeHit();
            }
            //3. 清空所有遗留
            else if(key.Equals(_key_end))
                end();
        }

        private void makeHit()
        {
            _hitList = _skill.getTargetListByArea(_role.getOppositeLayerE(), _curRadius, _role.rTrans.position);
            // No targets means no effects and no charge spent.
            if(_hitList.Length == 0)
                return;
            // Sound plays only when more than three clips are set, chosen by element index.
            if(_audios.Length > 3)
                Ex.fmod_play("",_audios[(int) _curElemType]);
            //aoe 放入命中特效
            if (_hitFxPfb[(int)_curElemType].loaded)
            {
                var size = Mathf.Lerp(_loopFxRadius._min, _loopFxRadius._max,_curRadius/20);
                Game_ExFunc.instFx(_hitFxPfb[(int)_curElemType].loaded, _role.rCenterPos + Vector3.up * _loopFxHeight,size);
            }
            // Run data is reset, then only the current element's attack prop is set to 1 before
            // onHit, so each hit carries that element.
            _skill.resetRunData();
            switch (_curElemType)
            {
                case eElemType.fire:
                    Ex.setProp(_skill.rRunData,eRoleSkillPropType.atkFire,1);
                    break;
                case eElemType.ice:
                    Ex.setProp(_skill.rRunData,eRoleSkillPropType.atkIce,1);
                    break;
                case eElemType.poison:
                    Ex.setProp(_skill.rRunData,eRoleSkillPropType.atkPoison,1);
                    break;
                case eElemType.thunder:
                    Ex.setProp(_skill.rRunData,eRoleSkillPropType.atkThunder,1);
                    break;
            }
            foreach (var role in _hitList)
            {
                // After the hits a running beam coroutine only has its timer reset to _lightTime
                // instead of a second one starting.
                Game_RoleSkill.onHit(_role,role,_skill);
            }

            //闪电动画
            if (_coLight == null)
                StartCoroutine(_coLight = coLight());
            else
                _timeStamp = _lightTime;

            //扣除层数
            rwElemChargesLv--;
            // Re-read after the decrement, whose setter has already written the new level into
            // rune data.
            _curRadius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true);
        }

        /// <summary>
        /// 闪电时间戳
        /// </summary>
        private float _timeStamp;
        [SerializeField] private int _elemChargesMaxLv = 50;
        /// <summary>
        /// Start height of beams above the caster's center, separate from the aura's _loopFxHeight.
        /// </summary>
        [SerializeField] private float _lightFxHeight = 9f;
        /// <summary>
        /// Beam lifetime after the latest hit.
        /// </summary>
        [SerializeField] private float _lightTime = 0.2f;
        /// <summary>
        /// Most beams drawn at once.
        /// </summary>
        [SerializeField] private int _maxLight = 10;
        /// <summary>
        /// Level at or above which overload modifiers and _loadBuff apply.
        /// </summary>
        [Header("过载层数")]
        [SerializeField]private int _overloadLv = 46;
        /// <summary>
        /// Non-null only while the beam coroutine runs.
        /// </summary>
        private IEnumerator _coLight;
        /// <summary>
        /// Indexes every per-element prefab array by its int value.
        /// </summary>
        private eElemType _curElemType;

        /// <summary>
        /// 闪电动画
        /// </summary>
        /// <returns></returns>
        IEnumerator coLight()
        {
            // Loops while the timer is positive, redrawing up to min(targets, _maxLight) beams
            // each frame.
            Game_Fx_Beam beam = null;
            _timeStamp = _lightTime;
            while (_timeStamp > 0)
            {
                //闪电的数量，和_hitList 最大值比取最小
                int length = _hitList.Length.min(_maxLight);
                var posSelf = _role.rCenterPos + Vector3.up * _lightFxHeight;
                for (int i = 0; i < length; i++)
                {
                    if(_hitList[i] == null)
                        continue;
                    // The start point is pushed toward the target by a distance mapped from range,
                    // e.g. range 1–3 and a target 10 away give 2 units.
                    Vector3 pos = _hitList[i].rTrans.position - _role.rTrans.position;
                    //这里是字段值不是强制整体区间，会影响到读条时的特效大小,整体示例： 特效1000X，AOE为7~10M则 拼出特效值 = 7/10 * 1000 = 700
                    var size = Mathf.Lerp(_loopFxRadius._min, _loopFxRadius._max,pos.magnitude/20);
                    //拿到动态的设定距离，方便插值
                    Vector3 pos1 = pos.normalized * size;
                    // Beams are reused by index; missing ones are created with a random width from
                    // _lightFxSize and kept.
                    if (i < _curLightFxPool.Count)
                    {
                        beam = _curLightFxPool[i];
                        beam.gameObject.to(true);
                    }
                    else
                    {
                        beam =  Game_ExFunc.instFx(_lightFxPfb[(int) _curElemType].loaded,posSelf + pos1).GetComponent<Game_Fx_Beam>();
                        beam.rPosList.Add(posSelf + pos1);
                        beam.rPosList.Add(_hitList[i].rHitPos);
                        //主要是控制粗细，随机值方便插值
                        beam.wBeamWidth = _lightFxSize.RandVal;
                        _curLightFxPool.Add(beam);
                    }

                    // Both endpoints are rewritten every frame so beams track moving targets.
                    beam.rPosList[0] = posSelf + pos1;
                    beam.rPosList[1] = _hitList[i].rHitPos;
                    beam.beamPos();
                    
                }

                _timeStamp -= Glb.rGameDTime;
                yield return null;
            }

            // Hides the beams and clears the handle so the next hit starts a fresh coroutine.
            foreach (var item in _curLightFxPool)
            {
                if(item)
                    item.gameObject.to(false);
            }
            _coLight = null;
        }

        private void end()
        {
            // Goes through the setter so stack buffs are removed.
            rwElemChargesLv = 0;
            if(_curLoopFx)
                _curLoopFx.end();
            foreach (var aoe in _aoeFxList)
            {
                if(aoe)
                    aoe.end();
            }
            _aoeFxList.Clear();
            // Beams are destroyed, not hidden, and the pools cleared, so a later start can rebuild
            // them.
            foreach (var pool in _lightFxPool)
            {
                foreach (var beam in pool.Value)
                {
                    if(beam)
                        beam.gameObject.safeDestory();
                }
            }
            _lightFxPool.Clear();
            if(_coLight!=null)
            {
                StopCoroutine(_coLight);
                _coLight = null;
            }
            // Guarded because end also runs from OnDestroy, when the role or manager may be gone.
            if (_role && _role.rRoleElemChargesMgr)
                _role.rRoleElemChargesMgr.onCantAddRtElemCharges -= onCantAddRtElemCharges;
        }
    }
}
