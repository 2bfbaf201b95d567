/*
 * Works out a role's properties by creating a temporary copy of the prefab, setting its level,
 * quality and extra power, reading getFData(false), then destroying the copy.
 */
using UnityEngine;
using JalmeDex;
namespace Season6{
    public class S6RoleUtil{
        public static Game_Role_Property[] CalRoleProperties(GameObject rolePre, int roleLv, int quality, float exPower)
        {
            var go = GameObject.Instantiate(rolePre);
            var role = go.GetComponent<Game_Role>();
            role.setLv(roleLv, quality, exPower, 0);
            var data = role.getFData(false);
            GameObject.Destroy(go);
            return data;
        }
    }
}
