/*
 * Tracks season achievements from the Vals_SeasonAchv config, which is refreshed from
 * seasonAchv.txt on first access. SetAchvCompletion records an id found in the new-player group or
 * in the season group at index rwCurAchvGroupCompletion. It sends a sendGa event when that group
 * becomes fully complete and, for a season group, advances the index. CheckCompletion stores
 * progress for uncompleted achievements of one type, capped at each target. Completion, progress
 * and the index all live in Game_SaveLoad.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using Season2;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 战令菜单_成就任务
	/// </summary>
	public class Vals_SeasonAchv : MonoBehaviour
	{
		private static Vals_SeasonAchv _inst;
		public static Vals_SeasonAchv Inst
		{
			get
			{
				if (_inst == null)
				{
					_inst = ResLoader.Load<Vals_SeasonAchv>("Vals_SeasonAchv");
					_inst.HotFixUpdateCfg();
				}
				return _inst;
			}
		}

		[SerializeField] private Season.SeasonAchvCfg _achvData;
		public Season.SeasonAchvGroupData[] rGroupData => _achvData._groupData;
		public Season.SeasonAchvGroupData rNewPlayerGroupData => _achvData._newPlayerGroupData;

		/// <summary>
		/// 是否达成成就，达成发放奖励并记录进度
		/// </summary>
		/// <param name="id">成就id，一般原始值</param>
		/// <returns>是否完成</returns>
		public bool SetAchvCompletion(string id)
		{
			// A repeated call for an already completed id does nothing and returns false.
			if (Game_SaveLoad.GetAchvCompletion(id))
			{
				return false;
			}
			//1.寻找是否在新玩家成就组
			Season.SeasonAchvData _data = null;
			_data = rNewPlayerGroupData._data.find(val => val._id == id);
			if (null != _data)
			{
				//存本地只更新了完成进度，奖励发放数据需存储服务器
				Game_SaveLoad.SetAchvCompletion(_data._id, _data._rewardScore);
				//判断分组是否完成，是否存ga
				bool achvGroupCompletion = true;
				foreach (var item in rNewPlayerGroupData._data)
				{
					if (!Game_SaveLoad.GetAchvCompletion(item._id))
					{
						achvGroupCompletion = false;
						break;
					}
				}
				if (achvGroupCompletion)
				{
					//ga存整组完成
					Game_ExFunc.sendGa("game", "seasonAchv_groupCompletion", "newPlayer", Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId);
				}

				return true;
			}

			//2.寻找是否在当前赛季的成就组内
			if (rGroupData.Length <= Game_SaveLoad.rwCurAchvGroupCompletion)
			{
				return false;
			}
			// Only the current group is searched, so an id from a later group returns false until
			// every earlier group is complete. Once the index reaches the group count, no season
			// id can complete.
			Season.SeasonAchvGroupData curGroupData = rGroupData[Game_SaveLoad.rwCurAchvGroupCompletion];
			_data = curGroupData._data.find(val => val._id == id);
			if (null != _data)
			{
				//存本地只更新了完成进度，奖励发放数据需存储服务器
				Game_SaveLoad.SetAchvCompletion(_data._id, _data._rewardScore);
				//判断分组是否完成，是否存ga
				bool achvGroupCompletion = true;
				for (int i = 0; i < curGroupData._data.Length; i++)
				{
					if (!Game_SaveLoad.GetAchvCompletion(curGroupData._data[i]._id))
					{
						achvGroupCompletion = false;
						break;
					}
				}
				// Advancing the index unlocks the next group. For example, when group 0 finishes,
				// the event carries "0" and the index becomes 1.
				if (achvGroupCompletion)
				{
					//ga存群组完成
					Game_ExFunc.sendGa("game", "seasonAchv_groupCompletion", Game_SaveLoad.rwCurAchvGroupCompletion.ToString(), Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId);
					//指向下个群组序
					Game_SaveLoad.rwCurAchvGroupCompletion++;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// 检查某类型成就对应的上下文取值是否达成
		/// </summary>
		/// <param name="type">类型</param>
		/// <param name="addCount">这次成就处理中的临时加成</param>
		public void CheckCompletion(Season.eActiveAchvType type, int addCount)
		{
			//新手成就永久解锁
			if (null != rNewPlayerGroupData)
			{
				CheckCompletion(rNewPlayerGroupData, type, addCount);
			}
			//只有该赛季创建的角色能解锁赛季成就
			if (rGroupData.Length <= Game_SaveLoad.rwCurAchvGroupCompletion)
			{
				// Past the last group, nothing more is checked. Otherwise every season group is
				// checked, not just the current one, so later groups gather progress early.
				return;
			}
			// 所有群组成就
			foreach (Season.SeasonAchvGroupData groupData in rGroupData)
			{
				CheckCompletion(groupData, type, addCount);
			}
		}

		public void CheckCompletion(Season.SeasonAchvGroupData groupData, Season.eActiveAchvType type, int addCount)
		{
			// The caller's increment is kept in baseCount because addCount is reassigned for each
			// achievement. For example, an increment of 1 with stored progress 4 gives 5.
			int baseCount = addCount;
			for (int i = 0; i < groupData._data.Length; i++)
			{
				Season.SeasonAchvData data = groupData._data[i];
				//一个类型，多个成就，赛季成就改版会有一个类型两个成就
				if (type != data._eActiveType)
				{
					continue;
				}
				if (Game_SaveLoad.GetAchvCompletion(data._id))
				{
					continue;
				}
				//addCount属于上下文的赋值，由刷新进度处获取，获取不到为默认0
				addCount = baseCount + Game_SaveLoad.GetAchvProgress(data._id, data._eActiveType);
				// Several types replace this sum with an absolute reading from save or season
				// data.
				switch (type)
				{
					// For roles created in the current season, Level also reruns the group as
					// NewSeasonPlayerLevel, whose case sets progress from the record level.
					case Season.eActiveAchvType.Level:
						addCount = Game_SaveLoad.rwEndlessRecordLevel;
						//新手成就单独抽出做日常成就
						if (Game_SaveLoad.rwCreateRoleSeasonNumber == (int)Vals.Inst._exVals._seasonNumber)
							CheckCompletion(groupData, Season.eActiveAchvType.NewSeasonPlayerLevel, addCount);
						break;
					case Season.eActiveAchvType.RoleLv:
						addCount = Game_SaveLoad.rwRoleLv;
						break;
					case Season.eActiveAchvType.S6MiningDepth:
						// For example, maxDepth 9 stores progress 10.
						addCount = Season6.S6Data.Data.maxDepth + 1;
						break;
					case Season.eActiveAchvType.S2GroupGhostCount:
						addCount = Ex.max(Game_SaveLoad.GetAchvProgress(data._id, data._eActiveType), Season2Dao.GetAllMemberCount());
						break;
					case Season.eActiveAchvType.CompletionAllGroupAchv:
						int achvCount = 0;
						//非此赛季创建角色无法完成赛季成就
						if (Game_SaveLoad.rwCreateRoleSeasonNumber == (int)Vals.Inst._exVals._seasonNumber)
						{
							for (int k = 0; k < rGroupData.Length; k++)
							{
								Season.SeasonAchvGroupData groupData1 = rGroupData[k];
								for (int j = 0; j < groupData1._data.Length; j++)
								{
									if (Game_SaveLoad.GetAchvCompletion(groupData1._data[j]._id))
									{
										achvCount++;
									}
								}
							}
						}
						addCount = achvCount;
						break;
					case Season.eActiveAchvType.NewSeasonPlayerLevel:
						//非此赛季创建角色无法完成赛季成就
						if (Game_SaveLoad.rwCreateRoleSeasonNumber == (int)Vals.Inst._exVals._seasonNumber)
							addCount = Game_SaveLoad.rwEndlessRecordLevel;
						else
							addCount = 0;
						break;
					case Season.eActiveAchvType.SPUseProp:
						int num = 0;
						foreach (var item in SeasonProperty.SPSave.Data._useProperty)
						{
							if (item.isNotNull())
							{
								num++;
							}
						}
						addCount = num;
						break;
					default:
						break;
				}
				// Stores progress capped at rActiveValue, so target 10 with value 14 stores 10.
				// This method does not mark completion.
				Game_SaveLoad.SetAchvProgress(data._id, Ex.min(addCount, data.rActiveValue));
			}
		}

		/// <summary>
		/// 更新配置
		/// </summary>
		public void HotFixUpdateCfg()
		{
			var str = SingletonUnity<SG_HotFix>.Instance.SynRead("seasonAchv.txt");
			if (Ex.isNotNull(str))
			{
				_achvData = JsonRW.loadStr<Season.SeasonAchvCfg>(str, false);
			}
		}
	}
}
