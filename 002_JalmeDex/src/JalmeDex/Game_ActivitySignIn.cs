/*
 * Tracks a sign-in activity. SignIn adds at most one counted day per server day while the activity
 * runs, and SetSignInData records which reward days have been claimed. IsCanSignIn combines both
 * to report whether a given day's reward can be claimed.
 */
using System;

using CommonCode;


/// <summary>
/// 节日活动 - 签到
/// </summary>
namespace JalmeDex
{
	[Serializable]
	public class Game_ActivitySignIn : Game_Activity
	{
		private const string _keySignInDays = "signInDays";
		private const string _keyLastSignInTime = "lastSignInTime";
		private const string _keySignedIn = "_keySignedIn";

		public SignInCfg[] _signInCfg;

		public Game_ActivitySignIn()
		{
			_saveKey = "_key_ActivitySignIn";
		}

		/// <summary>
		/// 判断是否可以签到
		/// </summary>
		/// <param name="signInDay"></param>
		/// <returns></returns>
		public int IsCanSignIn(int signInDay)
		{
			// Returns 1 when the counted days have reached signInDay and that day is not in the
			// claimed list, -1 when it is already claimed, and 0 when it is not yet reached. For
			// example, 3 counted days with day 2 unclaimed gives 1.
			int signInD = Game_SaveLoad.GetActivitiesData(_saveKey, _keySignInDays, 0);
			if (signInD >= signInDay)
			{
				int[] data = GetSignInData();
				if (Ex.findIndex(data, (val) => { return val == signInDay; }) == -1)
				{
					return 1;
				}

				return -1;
			}

			return 0;
		}

		/// <summary>
		/// 签到
		/// </summary>
		public void SignIn()
		{
			if (!rIsStartingActivity)
				return;

			TimeSpan lastSignInDay = TimeSpan.FromTicks(Game_SaveLoad.GetActivitiesData(_saveKey, _keyLastSignInTime, 0L));
			TimeSpan new_time = TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
			// Only the whole-day parts of the two tick values are compared. A second call within
			// the same day count, or with an earlier server time, changes nothing.
			if (new_time.Days <= lastSignInDay.Days)//当日已经签到过了
				return;
			int data = Game_SaveLoad.GetActivitiesData(_saveKey, _keySignInDays, 0) + 1;
			Game_SaveLoad.SetActivitiesData(_saveKey, _keySignInDays, data);
			Game_SaveLoad.SetActivitiesData(_saveKey, _keyLastSignInTime, Game_SaveLoad.rTimeOnServer);
		}

		public void SetLastTime(long time)
		{
			Game_SaveLoad.SetActivitiesData(_saveKey, _keyLastSignInTime, time);
		}

		public int[] GetSignInData()
		{
			return Game_SaveLoad.GetActivitiesData<int[]>(_saveKey, _keySignedIn, null);
		}

		public bool SetSignInData(int day)
		{
			int[] data = Game_SaveLoad.GetActivitiesData<int[]>(_saveKey, _keySignedIn, null);
			if (Ex.findIndex(data, (val) => { return val == day; }) != -1)
				return false;
			if (data == null)
			{
				data = new int[1];
			}
			else
			{
				// The array grows by one element per claim: old entries are copied, then the new
				// day goes into the last slot. A day that is already present returns false above
				// without writing.
				int[] newData = new int[data.Length + 1];
				for (int i = 0; i < data.Length; i++)
				{
					newData[i] = data[i];
				}

				data = newData;
			}

			data[data.Length - 1] = day;
			Game_SaveLoad.SetActivitiesData(_saveKey, _keySignedIn, data);

			return true;
		}
	}

	[Serializable]
	public class SignInCfg
	{
		public int _signInDays;

		public CompositeItemData _item;
	}
}
