/*
 * Keeps one player's save state for a seasonal activity under a single save key. It stores a daily
 * award count for each game mode, the unlocked difficulty for each mode, and a history score
 * string for each mode and difficulty pair. Every read and write goes through Game_SaveLoad
 * activity data, using a sub-key built from a constant plus the mode and, for scores, the
 * difficulty. CheckRefreshData resets only the award counts when a refresh is due, so difficulty
 * and score entries carry over.
 */
using System;
using UnityEngine;


/// <summary>
/// 季节性节日活动
/// </summary>
namespace JalmeDex
{
	[Serializable]
	public class Game_ActivitySA : Game_Activity
	{
		private const string _keyAwardNum = "awardNum";
		private const string _keyDifficulty = "difficulty_";
		private const string _keyHistoryScore = "historyScore";

		public SeasonActivity.eSAGameMode[] _gameMode;

		/// <summary>
		/// 每日挑战 刷新次数
		/// </summary>
		public int _dailyChallengeCount = 3;

		/// <summary>
		/// 记录 选择的难度
		/// </summary>
		[HideInInspector] public SeasonActivity.eSADifficultyMode lastSelectDifficultyMode;

		public Game_ActivitySA()
		{
			_saveKey = "_key_SeasonActivity";
		}

		public override void CheckRefreshData()
		{
			if (rIsStartingActivity)
			{
				// The refresh interval is 1. ClearData wipes the counts and also stamps the new
				// last time, so the next check measures from now.
				CheckActivityRefresh(_keyLastTime, 1, ClearData);
			}
		}

		public void ClearData()
		{
			foreach (var mode in _gameMode)
			{
				// The sub-key is "awardNum_" plus the mode name, the same key GetAwardNum and
				// SubAwardNum use. Only modes listed in _gameMode are cleared.
				Game_SaveLoad.ClearActivityData(_saveKey, _keyAwardNum + "_" + mode);
			}

			SetActivityLastTime(_keyLastTime, Game_SaveLoad.rTimeOnServer);
		}

		public void SubAwardNum(SeasonActivity.eSAGameMode mode, int num = 1)
		{
			// When nothing is saved, the count reads as _dailyChallengeCount. So the first call
			// with num 1 stores 3 - 1 = 2.
			int awardN = GetAwardNum(mode);
			Game_SaveLoad.SetActivitiesData(_saveKey, _keyAwardNum + "_" + mode, awardN - num);
		}

		public int GetAwardNum(SeasonActivity.eSAGameMode mode)
		{
			return Game_SaveLoad.GetActivitiesData(_saveKey, _keyAwardNum + "_" + mode, _dailyChallengeCount);
		}

		public SeasonActivity.eSADifficultyMode GetUnlockDifficultyMode(SeasonActivity.eSAGameMode mode)
		{
			// This key has no extra separator because the constant already ends in an underscore,
			// giving "difficulty_" plus the mode name.
			string str = Game_SaveLoad.GetActivitiesData(_saveKey, _keyDifficulty + mode, "");
			// An empty saved string falls back to Common before any JSON is read. A record that
			// loads as null or has an empty difficulty also falls back to Common.
			if (CommonCode.Ex.isNull(str))
			{
				return SeasonActivity.eSADifficultyMode.Common;
			}

			SeasonActivity.SAGameSaveData data = CommonCode.JsonRW.loadStr<SeasonActivity.SAGameSaveData>(str);
			if (data == null || CommonCode.Ex.isNull(data.difficultyMode))
			{
				return SeasonActivity.eSADifficultyMode.Common;
			}

			return CommonCode.Ex.toEnum<SeasonActivity.eSADifficultyMode>(data.difficultyMode, "");
		}

		public void SetUnlockDifficultyMode(SeasonActivity.eSAGameMode mode, SeasonActivity.eSADifficultyMode difficultyMode)
		{
			string str = Game_SaveLoad.GetActivitiesData(_saveKey, _keyDifficulty + mode, "");
			SeasonActivity.SAGameSaveData data = null;
			// A missing or unloadable entry is replaced by a fresh record with gameMode set. For
			// an existing record, only difficultyMode is overwritten.
			if (CommonCode.Ex.isNull(str))
			{
				data = new SeasonActivity.SAGameSaveData();
				data.gameMode = mode.ToString();
			}
			else
			{
				data = CommonCode.JsonRW.loadStr<SeasonActivity.SAGameSaveData>(str);

				if (data == null)
				{
					data = new SeasonActivity.SAGameSaveData();
					data.gameMode = mode.ToString();
				}
			}

			data.difficultyMode = difficultyMode.ToString();

			str = CommonCode.JsonRW.saveStr(data);
			Game_SaveLoad.SetActivitiesData(_saveKey, _keyDifficulty + mode, str);
		}

		public string GetHistoryScore(SeasonActivity.eSAGameMode mode, SeasonActivity.eSADifficultyMode difficultyMode)
		{
			// The score is an opaque string keyed "historyScore_mode_difficulty". An empty string
			// means no score has been recorded.
			return Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyHistoryScore + "_" + mode + "_" + difficultyMode, "");
		}

		public void SetHistoryScore(SeasonActivity.eSAGameMode mode, SeasonActivity.eSADifficultyMode difficultyMode, string msg)
		{
			Game_SaveLoad.SetActivitiesData(_saveKey, _keyHistoryScore + "_" + mode + "_" + difficultyMode, msg);
		}
	}
}
