/*
 * Attached beside a Game_RoleSkill, this component creates an effect from the prefab at a point on
 * the skill's role and keeps the effect on that point each frame. Start chooses the point through
 * getPos, can fit it to the terrain, scales the effect by the role's mass and faces it along the
 * role's direction. Update moves the effect and can copy the role's Y rotation. When the role is
 * gone or dead, or this component is destroyed, the effect is ended, or with _immediatelyDel
 * destroyed at once.
 */
using System.Collections;
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;


namespace CommonCode
{
    public class Ex_SkillExFx : MonoBehaviour
    {
        [SerializeField]
        RefGameObject _fxPfb;

        static IEnumerable _boneList = Const._boneList;
        
        [SerializeField]
        eRolePos _rolePos;

        [SerializeField] 
        bool _chaseRoleRot;

        [SerializeField] 
        bool _fitOnTerrain;
        
        [SerializeField] 
        bool _useDefaultScale;
        
        [SerializeField] 
        bool _useRadius;
        
        [SerializeField] 
        bool _immediatelyDel;
        
        Game_Fx _rtFx;
        Game_Role _role;
        Game_RoleSkill _skill;
        
        void Start()
        {
            // Requires a Game_RoleSkill on the same object; its rRole is the role the effect
            // follows.
            _skill = this.GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            
            Vector3 pos = getPos();
            if (_fitOnTerrain)
            {
                pos = pos.fitOnTerrain(float.MinValue);
            }
            // getFxScale sets the starting scale from the role's mass; the two flags below may
            // replace it.
            _rtFx = Game_ExFunc.instFx(_fxPfb.loaded, pos, Game_ExFunc.getFxScale(_role.rMisc._mass), null).GetComponent<Game_Fx>();
            if (_useDefaultScale)
            {
                _rtFx.rTrans.localScale = Vector3.one;
            }

            // Checked after _useDefaultScale, so with both set the radius scale wins; the radius
            // comes from the skill's run data.
            if (_useRadius)
            {
                _rtFx.rTrans.localScale = Vector3.one * _skill.rRunData.getProp(eRoleSkillPropType.radius, true);
            }
            
            _rtFx.setDir(_role.rwDir);
        }

        Vector3 getPos()
        {
            // Maps the chosen role position to a point: eRolePos.top reads the bone named "tou",
            // and any other value falls back to the role's transform position.
            switch (_rolePos)
            {
                case eRolePos.center:
                    return _role.rCenterPos;
                case eRolePos.hit:
                    return _role.rHitPos;
                case eRolePos.atk:
                    return _role.rAtkPos;
                case eRolePos.yell:
                    return _role.rYellPos;
                case eRolePos.top:
                    return this._role.getBonePos("tou", 0f);
                default:
                    return _role.rTrans.position;
            }
        }
       


        void OnDestroy()
        {
            // Does the same cleanup as Update does when the role dies.
            if (_rtFx != null)
            {
                if (_immediatelyDel)
                {
                    _rtFx.gameObject.safeDestory();
                    return;
                }
                _rtFx.end();    
            }
        }

        void Update()
        {
            if (_rtFx == null)
            {
                return;
            }

            if (_role == null || !_role.rIsAlive)
            {
                if (_immediatelyDel)
                {
                    _rtFx.gameObject.safeDestory();
                }
                else
                {
                    _rtFx.end();    
                }
                // Clearing the reference stops further updates and keeps OnDestroy from repeating
                // the cleanup.
                _rtFx = null;
                return;
            }

            // The point is fetched again every frame, so the effect tracks the role as it moves.
            Vector3 pos = getPos();
            if (_fitOnTerrain)
            {
                pos = pos.fitOnTerrain(float.MinValue);
            }
            
            _rtFx.setPosWithOffset(pos);

            if (_chaseRoleRot)
            {
                var eulerAngles = _rtFx.rTrans.localEulerAngles;
                // Only the Y angle is copied from the role's rSkTrans; the effect's X and Z angles
                // stay as they are.
                eulerAngles.y = _role.rSkTrans.localEulerAngles.y;
                _rtFx.rTrans.localEulerAngles = eulerAngles;
            }
        }
    }
}
