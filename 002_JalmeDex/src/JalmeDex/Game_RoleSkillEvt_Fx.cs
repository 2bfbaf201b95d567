/*
 * Serializable settings for a skill's effects: FxReplace pairs a tagged original effect with its
 * replacement, and Game_RoleSkillEvt_Fx holds one effect prefab with its bone, follow, direction,
 * terrain, scale and stage options.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    [System.Serializable]
    public class FxReplace
    {
        [SerializeField] private string _tag;
        [NoLabel]
        public RefGameObject _oriFx;
        [NoLabel]
        public RefGameObject _repFx;
    }

    /// <summary>
    /// 技能特效
    /// </summary>
    [System.Serializable]
    public class Game_RoleSkillEvt_Fx
    {
        [NoLabel]
        public RefGameObject _fx;
        public string _bonePt;
        public string _spBone;
        public bool _chasePt;
        public bool _chaseRoleRot;
        public bool _useRoleRotDir;
        public bool _useBoneDir;
        public bool _fitOnTerrain;
        public bool _selfEnd;
        public bool _notSetDir;
        public bool _updateScale;
        public string _from = "run";
        public string _to = "";
        public bool _fitScale = true;
        public bool _limitScale = true;

        /// <summary>
        /// Runtime-only fields, neither serialized nor shown in the inspector.
        /// </summary>
        [System.NonSerialized, HideInInspector]
        public Game_Fx _rtFx;
        [System.NonSerialized, HideInInspector]
        public Game_RoleSkill _skill;
        /// <summary>
        /// Shared by every instance and assigned from Const._boneList.
        /// </summary>
        private static System.Collections.IEnumerable _boneList = Const._boneList;
    }
}
