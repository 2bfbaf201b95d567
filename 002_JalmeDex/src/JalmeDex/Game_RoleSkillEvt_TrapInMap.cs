/*
 * Picks spots for trap casts and, after _hintTime, spawns _castPfb at each one. In map-trap mode
 * the only spot is the ground under the caster, and the spawned object can be force-triggered.
 * Otherwise up to num spots are drawn from random ground cells on the caster's tile map and marked
 * at once with an area hint effect. Each of those casts is initialised with the firing role,
 * target and skill plus a direction taken from exData[1], which defaults to Vector3.right. The
 * caster is then notified with "msg_on_castObj".
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
public class Game_RoleSkillEvt_TrapInMap: Game_RoleSkillEvt
{
    [SerializeField] int num;
    [SerializeField] RefGameObject _hintPfb; //提示特效
    [SerializeField] float _hintTime;//持续时间
    [SerializeField] RefGameObject _castPfb; //cast特效
    [SerializeField] Game_RoleAudio _sndAppear;
    float _radius;
    int _findTime = 5;
    float _disInv = 2f;
    List<Vector3> _posList = new List<Vector3>(10);
    [SerializeField] bool _isForceTrigger = true;
    
    [Header("——地图陷阱投放——")]
    [SerializeField] bool _isMapTrap;
    public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
    {
        // When num is zero or negative, no position is picked and nothing is spawned, in either
        // mode.
        if (num < 1)
            return;
        _posList.Clear();
        if (_isMapTrap)
        {
            _posList.Add(Game_ExFunc.fitOnTerrain(role.rTrans.position));
        }
        else
        {
            _radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
            Vector3 centerPos = Game_ExFunc.fitOnTerrain(role.rTrans.position);
            // The caster's own spot is added first so that checkPosAvaible keeps random spots away
            // from it. It is removed again after the search.
            _posList.Add(centerPos);
            Game_TileMap mapGrid = Game_TileMap.getStandGrid(centerPos).rMap;
            Vector3 randPos = Vector3.one;
            for (int j = 0; j < num; j++)
            {
                // Each trap gets up to _findTime (5) random cells. If none is far enough from the
                // chosen spots, that trap is dropped, so fewer than num casts can appear.
                for (int i = 0; i < _findTime; i++)
                {
                    randPos = mapGrid.randGetGroundGrid().rCenterPos;
                    bool isPosAvaible = checkPosAvaible(randPos);
                    if (isPosAvaible)
                    {
                        _posList.Add(randPos);
                        Game_ExFunc.instFxAOE(_hintPfb.loaded, _radius, randPos);
                        break;
                    } 
                }
            }
            // The entry removed here is the caster's centre spot added before the loop, so no cast
            // spawns under the caster in this mode.
            _posList.RemoveAt(0);
        }     
        this.delayCall(_hintTime, () =>
        {
            foreach (var pos in _posList)
            {
                Ex.fmod_play(_sndAppear, role);
                GameObject castObj = GameObject.Instantiate(_castPfb.loaded, pos, Quaternion.identity);
                if (_isMapTrap)
                {
                    if (_isForceTrigger)
                    {
                        castObj.GetComponent<Game_ContentObj_Base>().forceTrigger(null);
                    }
                }
                else
                {
                    Game_CastObj castObjSc = castObj.GetComponent<Game_CastObj>();
                    castObjSc.init(role, target, skill, exData.getVal(1, Vector3.right));
                    role.notify(new object[] {"msg_on_castObj", role, target, skill, castObjSc});
                }
            }
        });
    }
    bool checkPosAvaible(Vector3 pos)
    {
        bool isAvaible = true;
        // Two spots must be at least (_disInv + radius) × 2 apart. With a radius of 3 that is (2 +
        // 3) × 2 = 10, checked against squared distances below 100.
        float eachDisInv = (_disInv + _radius) * 2;
        foreach (var p in _posList)
        {
            float sqrDis = (p - pos).sqrMagnitude;
            if (sqrDis < eachDisInv * eachDisInv)
            {
                isAvaible = false;
                break;
            }
        }

        if (isAvaible)
        {
            return true;
        }
        return false;
    }
}
}
