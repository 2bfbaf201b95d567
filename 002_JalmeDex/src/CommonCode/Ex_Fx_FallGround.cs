/*
 * On Start, moves the object to the position Game_ExFunc.fitOnTerrain returns for where it was
 * placed.
 */
using UnityEngine;
using JalmeDex;


namespace CommonCode
{
    public class Ex_Fx_FallGround : MonoBehaviour
    {
        private void Start()
        {
            this.transform.position = Game_ExFunc.fitOnTerrain(this.transform.position, float.MinValue);
        }
    }
}
