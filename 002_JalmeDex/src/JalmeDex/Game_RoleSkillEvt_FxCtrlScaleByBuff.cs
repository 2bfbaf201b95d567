/*
 * Spawns skill effects at bones and grows each one by the stack level of a chosen buff on the
 * caster. fire spawns an entry's effect on its _from key and multiplies its scale by one plus the
 * buff's overlap level times _scaleRate. It tints light effects by rune element and keeps the
 * instance in the entry's _rtFx when the entry has a _to or must follow. The entry's _to key ends
 * it. Update keeps held effects on their bone and turned with the caster. Sounds start on _from
 * and stop on _to, and tracked ones are named by the entry's hash code.
 */
using UnityEngine;
using CommonCode;
using Rewired;

namespace JalmeDex
{
    // 根据施法主体的类型Buff 调整大小
    [System.Serializable]
    public class Game_RoleSkillEvt_FxScaleWithBuff
    {
        /// <summary>
        /// Key that spawns this entry's effect.
        /// </summary>
        public string _from = "run";
        /// <summary>
        /// Key that ends it. Empty means the effect is held only if a follow flag is set.
        /// </summary>
        public string _to = "";
        public string _bonePt = null;
        public bool _chasePt = false;
        public bool _chaseRoleRot = false;
        [NoLabel]
        public RefGameObject _fx;
        public bool _fitOnTerrain = false;

        /// <summary>
        /// Its resource name is the buff looked up on the caster to pick the scale level.
        /// </summary>
        [NoLabel]
        public RefGameObject _buffPfb;

        //--------------------------
        [System.NonSerialized]
        [HideInInspector]
        public Game_Fx _rtFx;

        // 骨骼挂点列表
        static System.Collections.IEnumerable _boneList = Const._boneList;
    }

    public class Game_RoleSkillEvt_FxCtrlScaleByBuff : Game_RoleSkillEvt
    {
        //===================================
        [SerializeField]
        Game_RoleSkillEvt_FxScaleWithBuff[] _fxList = null;

        /// <summary>
        /// Extra scale per buff overlap level; 0 gives no growth.
        /// </summary>
        [SerializeField]
        float _scaleRate;

        [SerializeField]
        Game_RoleSkillEvt_Audio[] _sndList = null;

        //-------------------------------------
        Game_Role _role;

        //==============================================
        void Awake()
        {
            // Uses _key_all as the key setting; fire matches each entry's keys itself.
            _onKey = _key_all;
        }

        //------------------------------------
        void OnDestroy()
        {
            // Ends every held effect with end; entries here have no selfEnd option.
            foreach (var fx in _fxList)
            {
                if (fx._rtFx != null)
                {
                    fx._rtFx.end();
                }
            }

            foreach (var fx in _sndList)
            {
                // Stops only sounds with a _to, using the same hash-code id they were played
                // under.
                if (CommonCode.Ex.isNotNull(fx._to))
                {
                    Ex.fmod_stop(fx.GetHashCode().ToString(), 0.6f);
                }
            }
        }

        //------------------
        public override void fire(string key, Game_Role role, Game_Role target
            , Game_RoleSkill skill, params System.Object[] exData)
        {
            if (role != null)
            {
                // A null role keeps the cached caster that Update reads.
                _role = role;
            }

            //----------
            foreach (var fx in _fxList)
            {
                if (key.Equals(fx._from))
                {
                    Vector3 pos = role.getBonePos(fx._bonePt);

                    RefGameObject fxPfb = skill.getRepFx(fx._fx);

                    // 被动技能并且主体为召唤兽时 不显示添加Buff
                    if (fxPfb.loaded.GetComponent<Game_Fx_Light>() != null && role.isFakePlayer())
                    {
                        continue;
                    }

                    if (fx._fitOnTerrain)
                    {
                        // Snapped to terrain without any height limit.
                        pos = Game_ExFunc.fitOnTerrain(pos);
                    }

                    // Instantiated directly at identity rotation, keeping the prefab's own scale
                    // before the buff factor is applied.
                    Game_Fx rtFx = GameObject.Instantiate(fxPfb.loaded, pos, Quaternion.identity).GetComponent<Game_Fx>();

                    //--开始
                    if(role!=null && fx._buffPfb.loaded!=null)
                    {
                        // Scale example: prefab x scale 1, overlap level 3 and _scaleRate 0.2 give
                        // 1 × (1 + 0.6) = 1.6 on all axes. With no buff the level is 0 and the
                        // size stays. Only x is read, so a non-uniform prefab becomes uniform.
                        var firstBuff = role.hasBuff(fx._buffPfb.rResName);
                        var lv = firstBuff != null ? firstBuff.rOverlapLv : 0;
                        var newScale = rtFx.rTrans.localScale.x * (1 + lv * _scaleRate);
                        rtFx.rTrans.localScale = new Vector3(newScale, newScale, newScale);
                    }
                    //--结束

                    rtFx.setDir(role.rwDir);

                    //-------------

                    var lightEx = rtFx as ILightExTween;
                    // Tinted by the first element tag in the order fire, ice, thunder, poison. _to
                    // is then set to the end key on the entry itself, so this effect is held and
                    // ended by the end key. The change persists for later fires.
                    if (lightEx != null)
                    {
                        var tags = skill.getRuneData() as string[];
                        if (tags != null)
                        {
                            if (Ex.containWord(tags, "rune_element_fire"))
                            {
                                lightEx.setColorType("fire");
                            }
                            else if (Ex.containWord(tags, "rune_element_ice"))
                            {
                                lightEx.setColorType("ice");
                            }
                            else if (Ex.containWord(tags, "rune_element_thunder"))
                            {
                                lightEx.setColorType("thunder");
                            }
                            else if (Ex.containWord(tags, "rune_element_poison"))
                            {
                                lightEx.setColorType("poison");
                            }
                        }
                        fx._to = _key_end;
                    }

                    //-------------
                    if (Ex.isNotNull(fx._to) || fx._chasePt || fx._chaseRoleRot)
                    {
                        // Effects with no _to and no follow flag are not kept and are never ended
                        // here.
                        fx._rtFx = rtFx;
                    }
                }
                else if (fx._rtFx != null && key.Equals(fx._to))
                {
                    // Ends with end and drops the handle.
                    fx._rtFx.end();
                    fx._rtFx = null;
                }
            }

            //-------------
            foreach (var snd in _sndList)
            {
                // Sounds here ignore any ban flag and play the configured clip without
                // replacement.
                if (key.Equals(snd._from))
                {
                    if (Ex.isNull(snd._to))
                    {
                        Ex.fmod_play("", snd._audio, Vector3.zero, null);
                    }
                    else
                    {
                        Ex.fmod_play(snd.GetHashCode().ToString(), snd._audio, Vector3.zero, null);
                    }
                }
                else if (key.Equals(snd._to))
                {
                    // Tracked sounds stop only on their own _to key.
                    Ex.fmod_stop(snd.GetHashCode().ToString(), 0.6f);
                }
            }
        }

        //------------------
        private void Update()
        {
            // Runs each frame over held effects only, moving them to their bone and copying the
            // caster's yaw.
            foreach (var fx in _fxList)
            {
                if (fx._rtFx == null)
                    continue;

                if (fx._chasePt)
                {
                    Vector3 pos = _role.getBonePos(fx._bonePt);
                    fx._rtFx.setPosWithOffset(pos);
                }

                if (fx._chaseRoleRot)
                {
                    var tEuler = fx._rtFx.rTrans.localEulerAngles;
                    tEuler.y = _role.rSkTrans.localEulerAngles.y;
                    fx._rtFx.rTrans.localEulerAngles = tEuler;
                }
            }
        }
    }

}
