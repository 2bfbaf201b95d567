/*
 * Wraps each season endpoint in a static call: the method packs its arguments into a MyWWWForm,
 * hands the path and form to DataNetManager.SendMsg, and gets back a result code with a message
 * string. A result of 0 is taken as success, and the message is then parsed with JsonUtility,
 * int.Parse or bool.Parse; any other result gives the caller null, 0 or false instead. Many calls
 * have a shorter overload that passes a null tag, and a null tag leaves the tag field out of the
 * form. The class holds no state, and only SetAllData reads Vals_Season.Inst to choose between two
 * upload paths.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	public class SeasonNetDao
	{
		/// <summary>
		/// 获取赛季信息
		/// </summary>
		const string GET_SEASON_INFO = "/game/season/getSeasonInfo";
		/// <summary>
		/// 获取当前赛季信息
		/// </summary>
		const string GET_NOW_SEASON_INFO = "/game/season/getNowSeasonInfo";
		/// <summary>
		/// 获取全部赛季信息
		/// </summary>
		const string GET_ALL_SEASONS = "/game/season/getAllSeasons";
		/// <summary>
		/// 设置某赛季封禁
		/// </summary>
		const string SET_BAN = "/game/season/setBan";
		/// <summary>
		/// 是否是新玩家
		/// </summary>
		const string IS_NEW_PLAYER = "/game/season/isNewPlayer";
		/// <summary>
		/// 提交分数
		/// </summary>
		const string SET_SCORE = "/game/season/setScore";
		/// <summary>
		/// 提交分数
		/// </summary>
		const string SET_SCORE_BY_USERID = "/game/season/setScoreByUserId";
		/// <summary>
		/// 获取分数
		/// </summary>
		const string GET_SCORE = "/game/season/getScore";
		/// <summary>
		/// 提交赛季数据
		/// </summary>
		const string SET_DATA = "/game/season/setData";
		/// <summary>
		/// 提交全部赛季数据
		/// </summary>
		const string SET_ALL_DATA = "/game/season/setAllData";
		/// <summary>
		/// 获取全部赛季数据
		/// </summary>
		const string GET_ALL_DATA = "/game/season/getAllData";
		/// <summary>
		/// 获取指定用户所有赛季信息
		/// </summary>
		const string GET_DATA_BY_USERID = "/game/season/getDataByUserId";
		/// <summary>
		/// 是否已经领取赛季奖励
		/// </summary>
		const string HAS_RECEIVE_GIFT = "/game/season/hasReceiveGift";
		/// <summary>
		/// 领取赛季奖励
		/// </summary>
		const string RECEIVE_GIFT = "/game/season/receiveGift";
		/// <summary>
		/// 总排名
		/// </summary>
		const string GET_MY_TOTAL_RANK = "/game/season/getMyRank";
		/// <summary>
		/// 新玩家排名
		/// </summary>
		const string GET_MY_NEWPLAYER_RANK = "/game/season/getMyNewPlayerRank";
		/// <summary>
		/// 总排名
		/// </summary>
		const string GET_TOTAL_RANK_LIST = "/game/season/getRankList";
		/// <summary>
		/// 新玩家排名
		/// </summary>
		const string GET_NEWPLAYER_RANK_LIST = "/game/season/getNewPlayerRankList";
		/// <summary>
		/// 总排名
		/// </summary>
		const string GET_TOTAL_NEARBY_RANK_LIST = "/game/season/getNearbyRankList";
		/// <summary>
		/// 新玩家排名
		/// </summary>
		const string GET_NEWPLAYER_NEARBY_RANK_LIST = "/game/season/getNewPlayerNearbyRankList";
		/// <summary>
		/// 获取赛季分榜排名时间点
		/// </summary>
		const string GET_RANK_TIME = "/game/season/getRankTime";

		/// <summary>
		/// 获取赛季信息
		/// </summary>
		/// <param name="seasonNum">Season number.</param>
		/// <param name="onFinish">On finish the action.</param>
		public static void GetSeasonInfo(int seasonNum, System.Action<int, SeasonInfoEntity> onFinish)
		{
			// On result 0 the reply JSON becomes a SeasonInfoEntity whose Init runs before the
			// callback sees it; on any other result the callback gets null.
			var form = new MyWWWForm();
			form.AddField("seasonNum", seasonNum);
			DataNetManager.SendMsg(GET_SEASON_INFO, form, (result, msg) =>
			{
				// With no callback the request is still sent, but its reply is never parsed.
				if (onFinish != null)
				{
					if (result == 0)
					{
						var info = JsonUtility.FromJson<SeasonInfoEntity>(msg);
						info.Init();
						onFinish(result, info);
					}
					else
					{
						onFinish(result, null);
					}
				}
			});
		}

		/// <summary>
		/// 获取赛季分榜排名时间点
		/// </summary>
		/// <param name="rankTimeId">Rank time identifier.</param>
		/// <param name="onFinish">On finish the action.</param>
		public static void GetRankTime(int rankTimeId, System.Action<int, RankTimeEntity> onFinish)
		{
			var form = new MyWWWForm();
			// Unlike the other calls, this id is added as its string form rather than as an
			// integer field.
			form.AddField("rankTimeId", rankTimeId.ToString());
			DataNetManager.SendMsg(GET_RANK_TIME, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					if (result == 0)
					{
						// RankTimeEntity gets no Init call, unlike the season entities.
						var info = JsonUtility.FromJson<RankTimeEntity>(msg);
						onFinish(result, info);
					}
					else
					{
						onFinish(result, null);
					}
				}
			});
		}

		/// <summary>
		/// 获取当前赛季信息
		/// </summary>
		/// <param name="onFinish">On finish the action.</param>
		public static void GetNowSeasonInfo(System.Action<int, SeasonInfoEntity> onFinish)
		{
			// No form is sent; parsing mirrors GetSeasonInfo, including the Init call.
			DataNetManager.SendMsg(GET_NOW_SEASON_INFO, null, (result, msg) =>
			{
				if (onFinish != null)
				{
					if (result == 0)
					{
						var info = JsonUtility.FromJson<SeasonInfoEntity>(msg);
						info.Init();
						onFinish(result, info);
					}
					else
					{
						onFinish(result, null);
					}
				}
			});
		}

		/// <summary>
		/// 获取全部赛季信息
		/// </summary>
		/// <param name="onFinish">On finish the action.</param>
		public static void GetAllSeasons(System.Action<int, List<SeasonInfoEntity>> onFinish)
		{
			DataNetManager.SendMsg(GET_ALL_SEASONS, null, (result, msg) =>
			{
				if (onFinish != null)
				{
					if (result == 0)
					{
						// The reply is read through the JsonListHelpEntity wrapper and its list
						// field, since JsonUtility only parses a JSON object at top level; every
						// season gets Init before the list is handed over.
						var info = JsonUtility.FromJson<JsonListHelpEntity<SeasonInfoEntity>>(msg);
						foreach (var season in info.list)
						{
							season.Init();
						}
						onFinish(result, info.list);
					}
					else
					{
						onFinish(result, null);
					}
				}
			});
		}

		/// <summary>
		/// 设置某赛季封禁
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="onFinish">On finish the action.</param>
		public static void Ban(int order, int seasonNum, string description, System.Action<int> onFinish)
		{
			// The description is capped before sending: null becomes an empty string, and anything
			// over 255 characters keeps its first 255, so a 300-character note is sent as
			// characters 0 to 254.
			if (description == null)
				description = "";
			else if (description.Length > 255)
				description = description.Substring(0, 255);

			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			form.AddField("des", description);

			// onFinish goes straight to SendMsg, so its result code arrives without any parsing
			// here.
			DataNetManager.SendMsg(SET_BAN, form, onFinish);
		}

		/// <summary>
		/// 上传某赛季的分数
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="seasonNum">Season number.</param>
		/// <param name="score">Score.</param>
		/// <param name="onFinish">On finish.</param>
		public static void SetScore(int order, int seasonNum, int score, System.Action<int> onFinish)
		{
			// Delegates with a null tag, which leaves the tag field out of the form.
			SetScore(order, seasonNum, score, null, onFinish);
		}

		public static void SetScore(int order, int seasonNum, int score, string tag, System.Action<int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			form.AddField("score", score);
			// Only null skips the field; an empty string still counts as a tag and is sent.
			if (tag != null)
			{
				form.AddField("tag", tag);
			}
			DataNetManager.SendMsg(SET_SCORE, form, onFinish);
		}

		public static void SetScoreByUserId(int userId, int seasonNum, int score, System.Action<int> onFinish)
		{
			SetScoreByUserId(userId, seasonNum, score, null, onFinish);
		}

		/// <summary>
		/// Same fields as SetScore, except the player is named by userId instead of order and the
		/// request goes to the by-user-id path.
		/// </summary>
		public static void SetScoreByUserId(int userId, int seasonNum, int score, string tag, System.Action<int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("userId", userId);
			form.AddField("seasonNum", seasonNum);
			form.AddField("score", score);
			if (tag != null)
			{
				form.AddField("tag", tag);
			}
			DataNetManager.SendMsg(SET_SCORE_BY_USERID, form, onFinish);
		}

		/// <summary>
		/// 获取某赛季的分数
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="seasonNum">Season number.</param>
		/// <param name="onFinish">On finish.</param>
		public static void GetScore(int order, int seasonNum, System.Action<int, int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			DataNetManager.SendMsg(GET_SCORE, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					var score = 0;
					if (result == 0)
					{
						// The message must be integer text, or int.Parse throws FormatException;
						// on failure the callback gets 0, so a failed call and a real score of 0
						// differ only in result.
						score = int.Parse(msg);
					}
					onFinish(result, score);
				}
			});
		}

		/// <summary>
		/// 上传赛季信息
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="seasonNum">Season number.</param>
		/// <param name="score">Score.</param>
		/// <param name="data">Data.</param>
		/// <param name="onFinish">On finish.</param>
		public static void SetAllData(int order, int seasonNum, int score, string data, System.Action<int> onFinish)
		{
			SetAllData(order, seasonNum, score, data, null, onFinish);
		}

		public static void SetAllData(int order, int seasonNum, int score, string data, string tag, System.Action<int> onFinish)
		{
			// Only the season whose number equals Vals_Season.Inst._seasonRankID gets its score
			// uploaded. Example: with _seasonRankID 5, seasonNum 4 goes to SetData and the score
			// is dropped, while seasonNum 5 goes to ForceSetAllData with score, data and tag.
			if (Vals_Season.Inst._seasonRankID != seasonNum)
			{
				SetData(order, seasonNum, data, tag, onFinish);
			}
			else
			{
				ForceSetAllData(order, seasonNum, score, data, tag, onFinish);
			}
		}

		/// <summary>
		/// Sends score and data together without the season check that SetAllData makes.
		/// </summary>
		public static void ForceSetAllData(int order, int seasonNum, int score, string data, string tag, System.Action<int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			form.AddField("score", score);
			form.AddField("data", data);
			if (tag != null)
			{
				form.AddField("tag", tag);
			}
			DataNetManager.SendMsg(SET_ALL_DATA, form, onFinish);
		}

		//仅设置服务器数据，不影响排名
		public static void SetData(int order, int seasonNum, string data, System.Action<int> onFinish)
		{
			SetData(order, seasonNum, data, null, onFinish);
		}

		//仅设置服务器数据，不影响排名
		public static void SetData(int order, int seasonNum, string data, string tag, System.Action<int> onFinish)
		{
			// Same form as ForceSetAllData minus the score field.
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			form.AddField("data", data);
			if (tag != null)
			{
				form.AddField("tag", tag);
			}
			DataNetManager.SendMsg(SET_DATA, form, onFinish);
		}

		/// <summary>
		/// 获取赛季信息
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="seasonNum">Season number.</param>
		/// <param name="onFinish">On finish.</param>
		public static void GetAllData(int order, int seasonNum, System.Action<int, UserSeasonEntity> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			DataNetManager.SendMsg(GET_ALL_DATA, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					// data stays null on failure, and UserSeasonEntity gets no Init call.
					UserSeasonEntity data = null;
					if (result == 0)
					{
						data = JsonUtility.FromJson<UserSeasonEntity>(msg);
					}
					onFinish(result, data);
				}
			});
		}

		/// <summary>
		/// 获取指定用户的赛季信息
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="seasonNum">Season number.</param>
		/// <param name="onFinish">On finish.</param>
		public static void GetDataByUserId(int userId, int seasonNum, System.Action<int, UserSeasonEntity> onFinish)
		{
			// Looks up a player by userId rather than order; parsing matches GetAllData.
			var form = new MyWWWForm();
			form.AddField("userId", userId);
			form.AddField("seasonNum", seasonNum);
			DataNetManager.SendMsg(GET_DATA_BY_USERID, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					UserSeasonEntity data = null;
					if (result == 0)
					{
						data = JsonUtility.FromJson<UserSeasonEntity>(msg);
					}
					onFinish(result, data);
				}
			});
		}

		/// <summary>
		/// 是否是新玩家
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="seasonNum">Season number.</param>
		/// <param name="onFinish">On finish.</param>
		public static void IsNewPlayer(int order, int seasonNum, System.Action<int, bool> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			DataNetManager.SendMsg(IS_NEW_PLAYER, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					var isNewPlayer = false;
					if (result == 0)
					{
						// bool.Parse accepts true or false in any letter case and throws
						// FormatException on other text; on failure the callback sees false.
						isNewPlayer = bool.Parse(msg);
					}
					onFinish(result, isNewPlayer);
				}
			});
		}

		/// <summary>
		/// 是否已经领取赛季奖励
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="seasonNum">Season number.</param>
		/// <param name="onFinish">On finish.</param>
		public static void HasReceiveGift(int order, int seasonNum, System.Action<int, bool> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			DataNetManager.SendMsg(HAS_RECEIVE_GIFT, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					var hasReceiveGift = false;
					if (result == 0)
					{
						// Parsed as in IsNewPlayer, so a failed request reports false, the same as
						// a gift not yet received.
						hasReceiveGift = bool.Parse(msg);
					}
					onFinish(result, hasReceiveGift);
				}
			});
		}

		/// <summary>
		/// 领取赛季奖励
		/// </summary>
		/// <param name="order">User identifier.</param>
		/// <param name="seasonNum">Season number.</param>
		/// <param name="onFinish">On finish.</param>
		public static void ReceiveGift(int order, int seasonNum, System.Action<int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			// The result code goes straight to onFinish; nothing in the reply is read.
			DataNetManager.SendMsg(RECEIVE_GIFT, form, onFinish);
		}

		public static void GetMyRankInTotal(int order, int seasonNum, System.Action<int, int> onFinish)
		{
			GetMyRankInTotal(order, seasonNum, null, onFinish);
		}

		public static void GetMyRankInTotal(int order, int seasonNum, string tag, System.Action<int, int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			if (tag != null)
			{
				form.AddField("tag", tag);
			}
			DataNetManager.SendMsg(GET_MY_TOTAL_RANK, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					var rank = 0;
					if (result == 0)
					{
						rank = int.Parse(msg);
					}
					onFinish(result, rank);
				}
			});
		}

		public static void GetMyRankInNewPlayer(int order, int seasonNum, int rankTimeId, System.Action<int, int> onFinish)
		{
			// The null tag sits before rankTimeId, matching the long overload's parameter order.
			GetMyRankInNewPlayer(order, seasonNum, null, rankTimeId, onFinish);
		}

		public static void GetMyRankInNewPlayer(int order, int seasonNum, string tag, int rankTimeId, System.Action<int, int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			// rankTimeId is sent as an integer field here, unlike GetRankTime, which adds its id
			// as a string.
			form.AddField("rankTimeId", rankTimeId);
			if (tag != null)
			{
				form.AddField("tag", tag);
			}
			DataNetManager.SendMsg(GET_MY_NEWPLAYER_RANK, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					var rank = 0;
					if (result == 0)
					{
						rank = int.Parse(msg);
					}
					onFinish(result, rank);
				}
			});
		}

		public static void GetTotalRankList(int seasonNum, int count, System.Action<int, List<SeasonRankUserEntity>> onFinish)
		{
			GetTotalRankList(seasonNum, count, null, onFinish);
		}

		public static void GetTotalRankList(int seasonNum, int count, string tag, System.Action<int, List<SeasonRankUserEntity>> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("count", count);
			form.AddField("seasonNum", seasonNum);
			if (tag != null)
			{
				form.AddField("tag", tag);
			}
			DataNetManager.SendMsg(GET_TOTAL_RANK_LIST, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					List<SeasonRankUserEntity> list = null;
					if (result == 0)
					{
						// Ranks come from list position, starting at 1, so the third row gets rank
						// 3; the server's order is kept as given, and equal scores still get
						// distinct ranks.
						list = JsonUtility.FromJson<JsonListHelpEntity<SeasonRankUserEntity>>(msg).list;
						for (var i = 0; i < list.Count; i++)
						{
							list[i].rank = i + 1;
						}
					}
					onFinish(result, list);
				}
			});
		}

		public static void GetNewPlayerRankList(int seasonNum, int count, int rankTimeId, System.Action<int, List<SeasonRankUserEntity>> onFinish)
		{
			GetNewPlayerRankList(seasonNum, count, null, rankTimeId, onFinish);
		}

		public static void GetNewPlayerRankList(int seasonNum, int count, string tag, int rankTimeId, System.Action<int, List<SeasonRankUserEntity>> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("count", count);
			form.AddField("seasonNum", seasonNum);
			// Same as GetTotalRankList plus the rankTimeId field; ranks are again assigned by
			// position.
			form.AddField("rankTimeId", rankTimeId);
			if (tag != null)
			{
				form.AddField("tag", tag);
			}
			DataNetManager.SendMsg(GET_NEWPLAYER_RANK_LIST, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					List<SeasonRankUserEntity> list = null;
					if (result == 0)
					{
						list = JsonUtility.FromJson<JsonListHelpEntity<SeasonRankUserEntity>>(msg).list;
						for (var i = 0; i < list.Count; i++)
						{
							list[i].rank = i + 1;
						}
					}
					onFinish(result, list);
				}
			});
		}

		public static void GetTotalNearbyRankList(int order, int seasonNum, int greaterCount, int lessCount, System.Action<int, SeasonNearbyRankEntity> onFinish)
		{
			GetTotalNearbyRankList(order, seasonNum, greaterCount, lessCount, null, onFinish);
		}

		public static void GetTotalNearbyRankList(int order, int seasonNum, int greaterCount, int lessCount, string tag, System.Action<int, SeasonNearbyRankEntity> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			// greaterCount and lessCount are sent as given; the reply's rank, userId and list
			// fields are read below.
			form.AddField("greaterCount", greaterCount);
			form.AddField("lessCount", lessCount);
			if (tag != null)
			{
				form.AddField("tag", tag);
			}
			DataNetManager.SendMsg(GET_TOTAL_NEARBY_RANK_LIST, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					SeasonNearbyRankEntity info = null;
					if (result == 0)
					{
						info = JsonUtility.FromJson<SeasonNearbyRankEntity>(msg);

						// Sorted by score, highest first. List.Sort is not stable, so rows with
						// equal scores may come out in any order, but those rows all receive the
						// same rank below.
						info.list.Sort((userA, userB) =>
						{
							return userB.score - userA.score;
						});

						// Finds the caller's row by matching info.userId; if no row matches,
						// myIndex and myScore stay 0, so rows scoring 0 get info.rank and every
						// other row is offset from index 0.
						var myIndex = 0;
						var myScore = 0;
						for (var i = 0; i < info.list.Count; i++)
						{
							if (info.list[i].userId == info.userId)
							{
								myIndex = i;
								myScore = info.list[i].score;
								break;
							}
							else
							{
								continue;
							}
						}

						// Rows tied with the caller share info.rank, and every other row is offset
						// by its distance from the caller's index. Example: info.rank 10 with
						// sorted scores 500, 400, 300 (caller, index 2), 300, 200 gives ranks 8,
						// 9, 10, 10, 12.
						for (var i = 0; i < info.list.Count; i++)
						{
							var data = info.list[i];
							if (data.score == myScore)
							{
								data.rank = info.rank;
							}
							else
							{
								data.rank = info.rank + (i - myIndex);
							}
						}
					}
					onFinish(result, info);
				}
			});
		}

		public static void GetNewPlayerNearbyRankList(int order, int seasonNum, int greaterCount, int lessCount, int rankTimeId, System.Action<int, SeasonNearbyRankEntity> onFinish)
		{
			GetNewPlayerNearbyRankList(order, seasonNum, greaterCount, lessCount, null, rankTimeId, onFinish);
		}

		public static void GetNewPlayerNearbyRankList(int order, int seasonNum, int greaterCount, int lessCount, string tag, int rankTimeId, System.Action<int, SeasonNearbyRankEntity> onFinish)
		{
			// Same form as GetTotalNearbyRankList plus the rankTimeId field.
			var form = new MyWWWForm();
			form.AddField("order", order);
			form.AddField("seasonNum", seasonNum);
			form.AddField("greaterCount", greaterCount);
			form.AddField("lessCount", lessCount);
			form.AddField("rankTimeId", rankTimeId);
			if (tag != null)
			{
				form.AddField("tag", tag);
			}
			DataNetManager.SendMsg(GET_NEWPLAYER_NEARBY_RANK_LIST, form, (result, msg) =>
			{
				if (onFinish != null)
				{
					SeasonNearbyRankEntity info = null;
					if (result == 0)
					{
						info = JsonUtility.FromJson<SeasonNearbyRankEntity>(msg);

						// Same descending sort and rank spread as in GetTotalNearbyRankList, so
						// its worked example applies here too.
						info.list.Sort((userA, userB) =>
						{
							return userB.score - userA.score;
						});

						var myIndex = 0;
						var myScore = 0;
						for (var i = 0; i < info.list.Count; i++)
						{
							if (info.list[i].userId == info.userId)
							{
								myIndex = i;
								myScore = info.list[i].score;
								break;
							}
							else
							{
								continue;
							}
						}

						for (var i = 0; i < info.list.Count; i++)
						{
							var data = info.list[i];
							if (data.score == myScore)
							{
								data.rank = info.rank;
							}
							else
							{
								data.rank = info.rank + (i - myIndex);
							}
						}
					}
					onFinish(result, info);
				}
			});
		}
	}
}
