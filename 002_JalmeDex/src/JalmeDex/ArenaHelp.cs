/*
 * Loads one arena player's record on request and shows it on a map node. Setting load sends one
 * fetch for userId and clears the flag first, so each set sends only one request. A result of 0
 * counts as success: the reply is copied into a new ArenaRoleInfo and, if this object has a
 * Ui_Arena_MapNode, given to it and redrawn. Any other result only logs a failure.
 */
using UnityEngine;
using JalmeDex;
using CommonCode;
using DataNet;

namespace JalmeDex
{
public class ArenaHelp : MonoBehaviour
{
	public int userId;
	public bool load;
    Ui_Arena_MapNode _node;
    void Start()
	{
		_node = GetComponent<Ui_Arena_MapNode>();
	}
	void Update()
	{
		if (load)
		{
			load = false;
			ArenaNetDao.GetDataByUserId(userId, (result, resData) =>
			{
				if(result == 0)
				{
					ArenaRoleInfo roleInfo = new ArenaRoleInfo();
					roleInfo._id = resData.id;
					roleInfo._userId = resData.userId;
					roleInfo._roleName = resData.userId.ToString() ?? "";
					roleInfo._arenaLv = resData.lv;
					roleInfo._arenaScore = resData.score;
					roleInfo._arenaTag = resData.tag;
					roleInfo._roleLv = resData.roleLv;
					// Role data may arrive gzip-compressed; it is decompressed only when the GZIP
					// check detects it, then passed through CheckArenaData.
					roleInfo._roleData = ((SG_GZIP.isGZIPData(resData.data) ? SG_GZIP.Decompress(resData.data) : resData.data)).CheckArenaData();
					if (_node != null)
					{
						_node._roleInfo = roleInfo;
						_node.refreshFrame();
					}
					print(roleInfo._roleData);
					print((userId + "加载成功!"));
				}
				else
                {
					print((userId + "加载失败!"));
				}
			});
		}
	}
}
}
