/*
 * Affix that holds a single prefab reference, towerRef, and has no behavior.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season6
{
    public class S6TowerAffix : AS6Affix
    {
        public RefGameObject towerRef;
    }
}
