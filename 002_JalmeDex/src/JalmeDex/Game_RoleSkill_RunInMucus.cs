/*
 * Keeps up to _mucusMax mucus areas that are registered through addArea. While the host role is
 * alive, it adds a buff when the role stands inside any area's radius and removes the buff when
 * the role is outside all of them. Update alternates between these two checks: when its timer has
 * run out, it checks the areas, may add the buff and restarts the timer every _checkInv seconds.
 * On the other frames it counts the timer down and removes the buff if the role is in no area.
 * Each area removes itself from the list through its end event.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 宿主BOSS在粘液内时触发buff
	/// </summary>
	public class Game_RoleSkill_RunInMucus : Game_RoleSkill
	{
		[SerializeField]
		private int _mucusMax;
		[SerializeField]
		private float _checkInv;
		[SerializeField]
		private RefGameObject _buffPfb;

		private List<Game_CastObj_CheckAreaWithAddBuff> _mucuss;
		private float _timeStamp;
			
		public override bool canUse()
		{
			return false;
		}

		public override bool isActionSkill()
		{
			return false;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			return false;
		}

		private void Update()
		{
			if(_role == null || !_role.rIsAlive)
				return;
				
			if(_mucuss == null)
				return;

			// Entries for destroyed areas are dropped each frame before the list is read.
			Game_ExFunc.removeNull(_mucuss);
			if(_mucuss.Count == 0)
				return;

			//宿主角色在粘液中
			if(_timeStamp <= 0)
			{
				_timeStamp = _checkInv;

				// One containing area is enough, so the loop adds the buff at most once and then
				// breaks.
				foreach(var mucus in _mucuss)
				{
					float hitRadius = mucus.getRadius();
					if(Vector3.Distance(_role.rTrans.position, mucus.rTrans.position) < hitRadius)
					{
						if(_buffPfb.loaded)
						{
							_role.addBuff(_buffPfb.loaded, _role, this);
						}
						break;
					}
				}
			}
			else
			{
				_timeStamp -= Glb.rGameDTime;

				// Removal is checked every frame between timed checks. The buff is deleted only if
				// the role currently has it.
				if(_mucuss.Find((area) => Vector3.Distance(_role.rTrans.position, area.rTrans.position) < area.getRadius()) == null)
				{
					if(_buffPfb.loaded)
					{
						if(_role.hasBuff(_buffPfb.rResName) != null)
						{
							_role.delBuff(_buffPfb.rResName);
						}
					}
				}

			}
		}

		public void addArea(Game_CastObj_CheckAreaWithAddBuff area)
		{
			if(_mucuss == null) _mucuss = new List<Game_CastObj_CheckAreaWithAddBuff>();

			Game_ExFunc.removeNull(_mucuss);
			// When the list is full, the oldest area is evicted. For example, with a max of 3,
			// adding a fourth area removes the one at index 0.
			if(_mucuss.Count >= _mucusMax)
			{
				_mucuss.RemoveAt(0);
			}
			_mucuss.Add(area);

			// The area's end event removes it from the list so later checks ignore it.
			area._evtEnd += (obj, pos, target, fx, exdmg) => 
			{
				_mucuss.Remove(area);
			};
		}
	}
}
