using System;
using System.Collections.Generic;

using CommonCode;
using UnityEngine;


/// <summary>
/// 节日活动 - 嗨嗨转盘
/// </summary>
namespace JalmeDex
{
	[Serializable]
	public class WheelDiscContestSave
	{
		public List<int> _useDiceAwardIndex = new List<int>();// 使用骰子累计奖励 配置 array -> index

		public List<int> _bossAwardIndex = new List<int>();// boss关卡累计奖励 配置 array -> index

		public int _diceNum;// 普通骰子数量持有

		public int _highDiceNum;// 高级骰子数量持有

		public int _cumulativeUseDiceNum;// 累计使用骰子数量

		public int _recordDiceNum;// 记录普通骰子计数

		public int _recordHighDiceNum;// 记录高级骰子计数

		/// <summary>
		/// -1 marks that no position has been set yet.
		/// </summary>
		public int _playerPoint = -1;// 玩家当前的位置

		public List<WheelDiscContestPropDataSave> _buffState = new List<WheelDiscContestPropDataSave>(); // buff状态 {、道具Id，regressiveCount} array

		[SerializeField]
		private int _bossHp;// 魔王血量    

		public int _bossMinHp;// 魔王血量 最小取值

		public int rwBossHp
		{
			get => _bossHp;
			// Every assignment also lowers _bossMinHp when the new HP is smaller, so it tracks the
			// lowest HP seen.
			set
			{
				// _bossMinHp starts at 0, so it only moves once HP goes below zero unless it is
				// set elsewhere.
				if (value < _bossMinHp)
				{
					_bossMinHp = value;	
				}
				_bossHp = value;
			}
		}

		public int _atk;// 累计造成伤害 增加攻击力 且永久更改

		public int _fatalRate;// 暴击几率

		public WheelDiscContestCommPropData[] _map;// 本局游戏地图道具布置
	}

	[Serializable]
	public class WheelDiscContestPropDataSave
	{
		public int _id;// 道具id

		public int _round;// 剩余计数
	}
}
