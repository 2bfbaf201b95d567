using UnityEngine;

namespace DataNet
{
	public class UserNetDao
	{
		const string LIST = "/game/gameUser/list";
		const string GET_INFO_BY_ORDER = "/game/gameUser/getInfoByOrder";
		const string SAVE_INFO = "/game/gameUser/saveInfo";
		const string SAVE_ARCHIVE = "/game/gameUser/saveArchiveNew";
		const string SAVE_ARCHIVE_VERIFY = "/game/gameUser/saveArchiveNewVerify";
		const string SAVE_ARCHIVE_NEW = "/game/gameUser/saveArchive";
		const string LOAD_ARCHIVE	= "/game/gameUser/loadArchive";
		const string DELETE = "/game/gameUser/delete";
		const string GET_ACCOUNT_INFO = "/game/gameUser/getAccountInfo";
		const string SET_ACCOUNT_INFO = "/game/gameUser/saveAccountInfo";

		/// <summary>
		/// 删除
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="onFinish">On finish the action.</param>
		public static void Delete(int order, System.Action<int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			DataNetManager.SendMsg(DELETE, form, onFinish);
		}

		/// <summary>
		/// 获取用户列表
		/// </summary>
		/// <param name="onFinish">On finish the action.</param>
		public static void GetList(System.Action<int, AccountUsersEntity> onFinish)
		{
			// Here the reply is parsed even when no callback was given.
			DataNetManager.SendMsg(LIST, null, (result, msg) =>
			{
				AccountUsersEntity users = null;

				if (result == 0)
				{
					users = JsonUtility.FromJson<AccountUsersEntity>(msg);
				}

				if(onFinish != null)
				{
					onFinish(result, users);
				}
			});
		}

		/// <summary>
		/// 通过order获取信息
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="onFinish">On finish the action.</param>
		public static void GetInfoByOrder(int order, System.Action<int, UserInfoEntity> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			DataNetManager.SendMsg(GET_INFO_BY_ORDER, form, (result, msg) =>
			{
				UserInfoEntity info = null;

				// An empty success body gives a null entity instead of a parse call.
				if (result == 0 && !string.IsNullOrEmpty(msg))
				{
					info = JsonUtility.FromJson<UserInfoEntity>(msg);
				}

				if(onFinish != null)
				{
					onFinish(result, info);
				}
			});
		}

		public static void GetAccountInfo(System.Action<int, string> onFinish)
		{
			// The raw reply text goes to the caller unparsed.
			DataNetManager.SendMsg(GET_ACCOUNT_INFO, null, onFinish);
		}
		/// <summary>
		/// 设置账号信息
		/// </summary>
		/// <param name="data"> data </param>
		/// <param name="onFinish">On finish the action.</param>
		public static void SaveAccountInfo(string data, System.Action<int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("data", data);
			DataNetManager.SendMsg(SET_ACCOUNT_INFO, form, (result, msg) =>
			{
				if(onFinish != null)
				{
					onFinish(result);
				}
			});
		}

			/// <summary>
			/// 设置用户信息
			/// </summary>
			/// <param name="order">User identifier</param>
			/// <param name="info"> info </param>
			/// <param name="onFinish">On finish the action.</param>
			public static void SaveInfoByOrder(int order, string userName, string info, System.Action<int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("userName", userName);
			form.AddField("info", info);
			// The device identifier is attached to every info save.
			form.AddField("deviceId", SystemInfo.deviceUniqueIdentifier);
			DataNetManager.SendMsg(SAVE_INFO, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					onFinish(result);
				}
			});
		}

			/// <summary>
			/// 设置存档
			/// </summary>
			/// <param name="order">User identifier</param>
			/// <param name="data"> data </param>
			/// <param name="onFinish">On finish the action.</param>
		public static void SaveArchiveNewVerify(int order, string data, int diamond, string roleId, System.Action<int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("data", data);
			form.AddField("diamond", diamond);
			form.AddField("accountId", DataNetManager.accountId);
			form.AddField("roleId", roleId);
			form.AddField("token", DataNetManager.rToken);

			// This posts to the path held in SAVE_ARCHIVE_VERIFY along with the account id and stored
			// token.
			DataNetManager.SendMsg(SAVE_ARCHIVE_VERIFY, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					onFinish(result);
				}
			});
		}
			
		/// <summary>
		/// 设置存档
		/// </summary>
		/// <param name="order">User identifier</param>
		/// <param name="data"> data </param>
		/// <param name="onFinish">On finish the action.</param>
		public static void SaveArchiveByOrder(int order, string data, int diamond, System.Action<int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("data", data);
			form.AddField("diamond", diamond);
			form.AddField("accountId", DataNetManager.accountId);
			// This posts to the path held in SAVE_ARCHIVE with the account id but no token.
			DataNetManager.SendMsg(SAVE_ARCHIVE, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					onFinish(result);
				}
			});
		}

		/// <summary>
		/// 读取存档
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="onFinish">On finish.</param>
		public static void LoadArchiveByOrder(int order, System.Action<int, UserArchiveEntity> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			DataNetManager.SendMsg(LOAD_ARCHIVE, form, (result, msg) =>
			{
				if(onFinish != null)
				{
					// On failure the reply is never parsed, and the caller gets null.
					if(result != 0)
					{
						onFinish(result, null);
						return;
					}

					var rsp = JsonUtility.FromJson<UserArchiveEntity>(msg);
					onFinish(result, rsp);
				}
			});
		}
	}
}
