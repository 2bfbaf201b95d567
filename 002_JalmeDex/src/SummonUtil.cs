/*
 * Creates a summoned body from a prefab and finds a standable spot in front of a role.
 * CreateFakeBodyImp places the instance on terrain, puts it on the summoner's layer and
 * initializes its skills. It also turns off drops and copies the summoner's facing. It then sets
 * the body's level from the item data on the skill, or from the summoner's own stats.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

public static class SummonUtil
{
    public static Game_Role CreateFakeBodyImp(
        Game_Role role, Game_RoleSkill skill, GameObject pfb, Vector3 create_pos)
    {
        GameObject obj = null;
        Game_Role ret_role = null;
        try
        {
            var pos = create_pos.fitOnTerrain();
            obj = MonoBehaviour.Instantiate(pfb, pos, Quaternion.identity);
            obj.name = obj.name;
            obj.layer = role.gameObject.layer;

            ret_role = obj.GetComponent<Game_Role>();

            // Level 1 is set before initSkills and replaced below once the real level is known.
            ret_role.setLv(1, 0, 0, 0);
            ret_role.initSkills(true);

            ret_role.rwDropTpye = eRoleDropType.none;

            //init q data
            ret_role.rwDir = role.rwDir;
            if (skill.rwFromItemData != null)
            {
                // Entry 1 of the item data is parsed as a saved equipment string, and its level
                // and quality drive the body's level.
                var equip = Game_ItemEquip_Save.loadStr(skill.rwFromItemData[1]);
                ret_role.setLv(equip._lv, (int)equip._quality, 0, 0);
            }
            else
            {
                ret_role.setLv(role.rLv, role.rQuality, role.rExPower, role.rEquipPower);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            if (obj)
            {
                MonoBehaviour.Destroy(obj);
            }
            ret_role = null;
        }

        return ret_role;
    }

    /// <summary>
    /// 找一个角色面前的位置
    /// </summary>
    public static Vector3 getSummonForwardPos(Game_Role role, float len)
    {
        Vector3 pos = role.rTrans.position;
        // Lengths up to 0.01 keep the role's own position.
        if (len > 0.01f)
        {
            Vector3 v = role.rwDir;
            // Zeroing y keeps the offset horizontal even when the facing tilts.
            v.y = 0;
            pos = role.rTrans.position + v.normalized * len;
        }

        pos = pos.fitOnTerrain();

        // When the spot is not standable or its nearest map is closed, the result comes from
        // findLineBlockedPos, run from the role's position toward that spot.
        if (!pos.fitOnTerrain().checkStandPosValid() || !Game_TileMap.getCloseMap(pos).rwIsOpen)
        {
            pos = role.rTrans.position.findLineBlockedPos(pos, 1f).fitOnTerrain();
        }

        return pos;
    }
}
