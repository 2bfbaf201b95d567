/*
 * Inspector toggle that adds the buff's loaded asset to role once, with the level's buff caster as
 * source; debug stays set until both are assigned.
 */
using UnityEngine;
using JalmeDex;
using CommonCode;
using DataNet;

namespace JalmeDex
{
public class BuffAddHelp : MonoBehaviour
{
	public RefGameObject buff;
	public Game_Role role;
	public bool debug;
	void Start()
	{
	}
	void Update()
	{
		if (debug)
		{
			if(role != null && buff != null)
            {
                debug = false;
				role.addBuff(buff.loaded, Game_Level.rwInst.rLevelBuffCaster);
				print("添加成功");
			}
		}
	}
}
}
