/*
 * Spawns skill effects at bones and picks each entry's prefab by the skill's summonType, so a
 * summoned caster can show its own version. fire spawns on an entry's _from key, choosing from the
 * entry's _fxs array, then snaps, scales and turns the instance. It keeps the instance in _rtFx
 * when the entry has a _to or must follow. The entry's _to key ends it, and the skill end key ends
 * every held entry with a _to. Update keeps held effects on their bone and turned with the cached
 * caster, and OnDestroy ends what remains.
 */
using UnityEngine;
using CommonCode;
using Rewired;

namespace JalmeDex
{
    // 根据施法主体的类型替换技能特效 如召唤兽施法 替换为召唤兽特效
    [System.Serializable]
    public class Game_RoleSkillEvt_Fx_SummonRep
    {
        /// <summary>
        /// Key that spawns this entry's effect; _to ends it. An empty _to means the effect is held
        /// only for following.
        /// </summary>
        public string _from = "run";
        public string _to = "";
        public string _bonePt = null;
        public bool _chasePt = false;
        public bool _chaseRoleRot = false;
        /// <summary>
        /// Copies the caster's skeleton yaw once at spawn, whereas _chaseRoleRot copies it every
        /// frame.
        /// </summary>
        public bool _useRoleRotDir = false;
        /// <summary>
        /// Turns the effect level toward the target's hit position when a target exists.
        /// </summary>
        public bool _useBoneDir = false;
        public bool _fitOnTerrain = false;
        /// <summary>
        /// When set, the spawn scale comes from the caster's mass; otherwise the prefab's own scale
        /// is used.
        /// </summary>
        public bool _fitScale = true;
        public bool _selfEnd = false;
        /// <summary>
        /// Passed to the radius lookup in the skill's run data.
        /// </summary>
        public bool _limitScale = true;
        /// <summary>
        /// Index 0 is the default prefab; a positive summonType selects its own index.
        /// </summary>
        [NoLabel]
        public RefGameObject[] _fxs;

        //--------------------------
        [System.NonSerialized]
        [HideInInspector]
        public Game_Fx _rtFx;

        // 骨骼挂点列表
        static System.Collections.IEnumerable _boneList = Const._boneList;
    }

    public class Game_RoleSkillEvt_FxCtrl_SummonRep : Game_RoleSkillEvt
    {
        //===================================
        [SerializeField]
        Game_RoleSkillEvt_Fx_SummonRep[] _fxList = null;

        //-------------------------------------
        Game_Role _role;

        //==============================================
        void Awake()
        {
            // Uses _key_all as the key setting; entries filter keys in fire.
            _onKey = _key_all;
        }

        //------------------------------------
        void OnDestroy()
        {
            foreach (var fx in _fxList)
            {
                if (fx._rtFx != null)
                {
                    if (fx._selfEnd)
                        fx._rtFx.selfEnd();
                    else
                        fx._rtFx.end();

                    fx._rtFx = null;
                }
            }
        }

        //------------------
        public override void fire(string key, Game_Role role, Game_Role target
            , Game_RoleSkill skill, params System.Object[] exData)
        {
            if (role != null)
            {
                _role = role;
            }

            //----------
            foreach (var fx in _fxList)
            {
                if (key.Equals(fx._from))
                {
                    float radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, fx._limitScale);

                    Vector3 pos = role.getBonePos(fx._bonePt);
                    var fxs = fx._fxs;
                    int summonType = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summonType);
                    // Example: with 3 prefabs, summonType 2 selects _fxs[2], while 0, 3 or a
                    // negative value keeps _fxs[0]. At least one prefab is required because
                    // _fxs[0] is read first.
                    RefGameObject fxPfb = fxs[0];
                    if (fxs.Length > 1 && summonType > 0 && summonType < fxs.Length)
                        fxPfb = fxs[summonType];

                    if (fx._fitOnTerrain)
                    {
                        pos = Game_ExFunc.fitOnTerrain(pos);
                        // Snapped heights above 10 are reset to 0: for example, 12.5 becomes 0 and
                        // 3 is kept.
                        if (pos.y > 10f)
                        {
                            pos.y = 0f;
                        }
                    }

                    Game_Fx rtFx;
                    if (fx._fitScale)
                    {
                        rtFx = Game_ExFunc.instFx(fxPfb.loaded
                            , pos
                            , Game_ExFunc.getFxScale(role.rMisc._mass)).GetComponent<Game_Fx>();
                    }
                    else
                    {
                        // Plain instantiation at identity rotation, without the mass-based scale.
                        rtFx = GameObject.Instantiate(fxPfb.loaded, pos
                                                      , Quaternion.identity).GetComponent<Game_Fx>();
                    }

                    // Caster facing first; _useBoneDir and _useRoleRotDir may override it.
                    rtFx.setDir(role.rwDir);
                    if (fx._useBoneDir && target != null)
                    {
                        // Height is dropped so the effect stays level: from (0,1,0) to hit (3,2,4)
                        // the direction is (3,0,4), normalized to (0.6,0,0.8).
                        var tDir = target.rHitPos - pos;
                        tDir.y = 0f;
                        rtFx.setDir(tDir.normalized);
                    }
                    if (fx._useRoleRotDir)
                    {
                        var tEuler = rtFx.rTrans.localEulerAngles;
                        tEuler.y = _role.rSkTrans.localEulerAngles.y;
                        rtFx.rTrans.localEulerAngles = tEuler;
                    }

                    // Final size comes from the radius lookup and is applied after the spawn
                    // scale.
                    rtFx.setScale(role, target, radius);

                    if (Ex.isNotNull(fx._to) || fx._chasePt || fx._chaseRoleRot)
                    {
                        // Instances with no _to and no follow flag are not kept, so this component
                        // never ends them.
                        fx._rtFx = rtFx;
                    }
                }
                else if (fx._rtFx != null && key.Equals(fx._to))
                {
                    if (fx._selfEnd)
                        fx._rtFx.selfEnd();
                    else
                        fx._rtFx.end();

                    fx._rtFx = null;
                }
            }

            // Held entries that follow but have an empty _to are not swept here and last until
            // OnDestroy ends them.
            if(key.Equals(_key_end))
            {
                endUnfinishedFx();
            }
        }

        private void endUnfinishedFx()
        {
            foreach (var fx in _fxList)
            {
                if (fx._rtFx != null && Ex.isNotNull(fx._to))
                {
                    if (fx._selfEnd)
                        fx._rtFx.selfEnd();
                    else
                        fx._rtFx.end();
                    fx._rtFx = null;
                }
            }
        }

        //------------------
        private void Update()
        {
            // Each frame, only held effects are moved to their bone and given the caster's yaw.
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
