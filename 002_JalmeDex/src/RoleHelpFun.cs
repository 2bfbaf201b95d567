/*
 * Role helpers. copyRole clones a role's animation object at the role's position and scale, and
 * for players it carries over the repacked skin and the hidden slots. findBoss returns the current
 * level's boss.
 */
using CommonCode;
using JalmeDex;

using UnityEngine;

public class RoleHelpFun : MonoBehaviour
{
    public static GameObject copyRole(JalmeDex.Game_Role role, string name, bool removeDir = false)
    {
        GameObject copyObj = GameObject.Instantiate(role.rAni.gameObject, role.rTrans.position, Quaternion.identity);

        // Both branches expect the cloned object to carry an Ex_Dir2View component.
        if (removeDir)
        {
            GameObject.Destroy(copyObj.GetComponent<Ex_Dir2View>());
        }
        else
        {
            copyObj.GetComponent<Ex_Dir2View>().setReverse();
        }

        copyObj.name = name;
        // Scale comes from the role's own transform, not from rAni's, which the clone was made
        // from.
        copyObj.transform.localScale = role.transform.localScale;

        if (role.rMisc._roleType == eRoleType.player)
        {
            var copyFrom = role.rAniComp.skinChange;
            var copyTo = copyObj.GetComponent<ExSpine_RtSkinChange>();
            copyTo.applyFromTarget(copyFrom.rRepackSkin);
            copyTo.setShader("Spine/Skeleton");
            copyTo.copyHideSlots(copyFrom);
        }

        return copyObj;
    }

    public static Game_Role findBoss(bool findDead = true)
    {
        if (!Game_Level.rIsInLevel)
        {
            return null;
        }

        // Team-1 roles are searched first, and the first boss found is returned.
        foreach (var role in GameRolesManager.rTeam_1)
        {
            if (role.rMisc._roleType == eRoleType.boss)
            {
                return role;
            }
        }

        // With findDead, the search falls back to every Game_Role under the roles root;
        // GetComponentsInChildren without includeInactive skips inactive objects.
        if (findDead)
        {
            var roles = GameRolesManager.rRootTrans.GetComponentsInChildren<Game_Role>();

            foreach (var role in roles)
            {
                if (role.rMisc._roleType == eRoleType.boss)
                {
                    return role;
                }
            }
        }

        return null;
    }
}
