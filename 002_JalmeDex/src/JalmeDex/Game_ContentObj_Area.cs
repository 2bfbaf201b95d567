/*
 * Damages living roles found in a vertical area check around the object. It repeats the check
 * every _checkInv seconds until _duration has passed, then destroys itself. Each target is
 * filtered through the base class's defCheckCondition and handled by its hitRole.
 */
using UnityEngine;
using System.Collections;
using CommonCode;

namespace JalmeDex
{
    public class Game_ContentObj_Area : Game_ContentObj_Base
    {
        [SerializeField] float _affectRadius = 2;
        [SerializeField] float _duration = 2;
        [SerializeField] float _checkInv = 0.2f;
        protected override IEnumerator coRun()
        {
            // The scene layer is always included, and each enabled team flag is added with a
            // bitwise OR, so both teams can be hit at once.
            eLayer affectLayer = eLayer.scene;
            if (_affectTeam0)
                affectLayer |= eLayer.team_0;
            if (_affectTeam1)
                affectLayer |= eLayer.team_1;
            float timeStep = 0;
            while (timeStep < _duration)
            {
                Vector3 pos = transform.position;
                // The check origin is raised by four radii: with the default radius of 2 it sits 8
                // units above the object.
                pos.y += _affectRadius * 4;
                Game_Role[] hit = Game_ExFunc.CheckAreaDirY(pos, _affectRadius, 4, affectLayer, true);
                if (hit.Length > 0)
                {
                    foreach (Game_Role role in hit)
                    {
                        if (role != null && role.rIsAlive)
                        {
                            if (defCheckCondition(role))
                            {
                                hitRole(role);
                            }
                        }
                    }
                }
                yield return new WaitForSeconds(_checkInv);
                // Time advances by the interval rather than by measured time, so the number of
                // checks is roughly _duration divided by _checkInv.
                timeStep += _checkInv;
            }

            Ex_GameObject.safeDestory(gameObject);
        }
    }
}
