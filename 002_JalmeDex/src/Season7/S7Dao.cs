/*
 * Keeps one season's player data in PlayerPrefs under a key built from the current account id and
 * save slot, and fills the shared S7Data.Data state from GangNetDao requests for guild, match,
 * battle, stronghold, record, invite and member data. Single-request loaders pass the server code
 * on to onFinish. LoadAll is started through CheckReload on a MonoBehaviour and chains coroutine
 * loaders in a fixed order: guild info, then match and battle, then strongholds, records and enemy
 * members, stopping early once no guild is present. Each coroutine loader waits for its reply and
 * on failure goes through ErrorLoad and calls itself again. OnLogin must run before Save, because
 * Save refuses whenever the remembered account or slot differs from the current one.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using JsonFx.Json;
using Season2;
using JalmeDex;
using UnityEngine;

namespace Season7
{
	public class S7Dao
	{
		public static bool dirty;
		/// <summary>
		/// Account id and slot captured by OnLogin; IsRightAccount compares them with the live
		/// login values.
		/// </summary>
		static string _nowAccountId;
		static int _nowSlot;

		/// <summary>
		/// Rebuilt on every access, so after an account or slot switch it names a different entry;
		/// for example account "a" in slot 1 gives "a_1_season67_data".
		/// </summary>
		public static string DATA_KEY => Game_SaveLoad.rLocalAccountId + "_" + Game_SaveLoad.rwNetSaveSlot + "_season67_data";

		/// <summary>
		/// Does nothing while no level instance or no player exists, so the season save never
		/// triggers a full game save outside a loaded level.
		/// </summary>
		static void SaveGameData()
		{
			if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null)
				return;
			Game_SaveLoad.save();
		}

		public static string myUserGID => Game_SaveLoad.rCurSlotRoleInfo.globalId;

		public static void OnLogin()
		{
			_nowAccountId = Game_SaveLoad.rLocalAccountId;
			_nowSlot = Game_SaveLoad.rwNetSaveSlot;
		}

		public static bool IsRightAccount()
		{
			return _nowAccountId == Game_SaveLoad.rLocalAccountId && _nowSlot == Game_SaveLoad.rwNetSaveSlot;
		}

		public static bool HasLocalData()
		{
			return PlayerPrefs.HasKey(DATA_KEY);
		}

		/// <summary>
		/// Reverses SerializeData: decrypts with the given account, key and slot, decompresses when
		/// the text carries the "gzip_1_" prefix, then parses the JSON. A null string returns null,
		/// and decrypt or parse failures throw to the caller.
		/// </summary>
		public static S7SelfEntity DeserializeData(string str, string account, string pKey, int slot)
		{
			if (str != null)
			{
				str = SaveSecurityUtil.Decrypt(str, pKey, slot, account);
				if (str.StartsWith("gzip_1_"))
					str = SG_GZIP.Decompress(str);
				var entity = JsonUtility.FromJson<S7SelfEntity>(str);
				// 如果ta有重复的guide id。去掉这些，防止引导收不到消息
				var guides = new List<string>();
				// Keeps the first occurrence of each guide id in order, so ["a","b","a"] becomes
				// ["a","b"].
				for (var i = 0; i < entity.guides.Count; i++)
				{
					if (!guides.Contains(entity.guides[i]))
						guides.Add(entity.guides[i]);
				}

				entity.guides = guides;
				return entity;
			}

			return null;
		}

		public static string SerializeData(S7SelfEntity data)
		{
			// Always compresses the JSON before encrypting it with the current login info, so
			// DeserializeData finds the gzip prefix once decrypted.
			return SaveSecurityUtil.EncryptByNowLoginInfo(SG_GZIP.Compress(JsonUtility.ToJson(data)));
		}

		/// <summary>
		/// A missing key and any exception during decrypt, decompress or parse both lead to a null
		/// result.
		/// </summary>
		public static S7SelfEntity LoadData()
		{
			S7SelfEntity result = null;
			try
			{
				if (PlayerPrefs.HasKey(DATA_KEY))
				{
					var str = PlayerPrefs.GetString(DATA_KEY);
					var pKey = Game_SaveLoad.rLocalAccountPkey;
					var account = Game_SaveLoad.rLocalAccountId;
					var subIndex = Game_SaveLoad.rwNetSaveSlot;
					result = DeserializeData(str, account, pKey, subIndex);
				}
			}
			catch
			{
				// ignored
			}

			return result;
		}

		/// <summary>
		/// Decrypts with the current login and decompresses when prefixed, then writes the result
		/// under DATA_KEY and flushes it before asking S7Data to reload. A null dataStr skips
		/// decoding and is stored as it is.
		/// </summary>
		public static void SetData(string dataStr)
		{
			if (dataStr != null)
			{
				dataStr = SaveSecurityUtil.DecryptByNowLoginInfo(dataStr);
				if (dataStr.StartsWith("gzip_1_"))
					dataStr = SG_GZIP.Decompress(dataStr);
			}

			PlayerPrefs.SetString(DATA_KEY, dataStr);
			PlayerPrefs.Save();
			S7Data.instance.ReLoad();
		}

		/// <summary>
		/// Serializes only the self part of the data, in compressed and encrypted form.
		/// </summary>
		public static string GetData()
		{
			return SerializeData(S7Data.Data.self);
		}

		/// <summary>
		/// Plain JSON of the whole data object, with no compression or encryption.
		/// </summary>
		public static string GetJsonData()
		{
			return JsonUtility.ToJson(S7Data.Data);
		}

		/// <summary>
		/// Returns the stored string, or null when any guard stops it. force bypasses only the
		/// auto-save flag; the account check and the null-data check still apply.
		/// </summary>
		public static string Save(bool force = false)
		{
			if (!force && !SaveLoad._allowAutoSave)
				return null;
			if (!IsRightAccount())
				return null;
			if (S7Data.Data == null)
				return null;
			var dataStr = GetData();
			PlayerPrefs.SetString(DATA_KEY, dataStr);
			PlayerPrefs.Save();
			return dataStr;
		}

		/// <summary>
		/// Returns the arena role string as soon as the upload is issued. The upload result reaches
		/// the caller only through onFinish, and the AI type is sent as its int value.
		/// </summary>
		public static string SaveNowBD(SimulateAIType aiType, Action<int> onFinish)
		{
			var dataStr = JsonRW.saveStr(Game_GlbFunc.CreateArenaRoleInfo(), false);
			GangNetDao.saveMemberBD((int)aiType, dataStr, onFinish);
			return dataStr;
		}

		/// <summary>
		/// Rejects the upload and shows a tip when money grows more slowly than it drains, or
		/// disputes grow faster than they fall. For example, moneyAddSpeed 5 against
		/// moneyMinusSpeed 8 returns false.
		/// </summary>
		public static bool CheckS2ToSaveBD()
		{
			if (Season2.Season2Data.Data.stateData.moneyAddSpeed < Season2.Season2Data.Data.stateData.moneyMinusSpeed ||
			    Season2.Season2Data.Data.stateData.disputeAddSpeed > Season2.Season2Data.Data.stateData.disputeMinusSpeed)
			{
				JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_saveBD_invalidS2"));
				return false;
			}

			return true;
		}

		public static void InitGangParams()
		{
			CommonCode.Ex.log("初始化角色骑士团信息：" + myUserGID);
			// Fight parameters are set up only when guild info is loaded; guild parameters are
			// always sent.
			GangNetDao.initGangParame(myUserGID, DataNetManager.nowServerName, S7Data.Data.self.gangId, S7Data.Data.self.memberId);
			if (S7Data.Data.gangInfo != null)
				GangNetDao.initGangFightParame(S7Data.Data.gangInfo.curActivityId);
		}

		/// <summary>
		/// Three cases. With no entry, a new one expires time seconds from now. An expired entry
		/// restarts from now. A still-running entry is extended by adding time * 1000 to its stored
		/// stamp, so time 60 adds 60000.
		/// </summary>
		public static void ActiveGangBuff(int index)
		{
			var buffConfig = SingletonConfig<S7Config>.instance.GetGangBuff(index);
			var buffEntity = S7Data.Data.self.GetGangBuff(index);
			var nowTime = Game_SaveLoad.rDateNow;

			if (buffEntity == null)
			{
				buffEntity = new S7GangBuffEntity();
				buffEntity.index = index;
				var expiredTime = nowTime.AddSeconds(buffConfig.time);
				buffEntity.expiredTime = DateUtil.GetTimeStamp(expiredTime);
				S7Data.Data.self.gangBuffs.Add(buffEntity);
				// The free-refresh-affix buff clears s6RefreshPoints only when it starts fresh,
				// never when it is extended.
				if (buffConfig.buff is S7S6FreeRefreshAffixBuff)
					S7Data.Data.self.s6RefreshPoints.Clear();
			}
			else
			{
				var timeStamp = DateUtil.GetTimeStamp(nowTime);
				if (buffEntity.expiredTime <= timeStamp)
				{
					var expiredTime = nowTime.AddSeconds(buffConfig.time);
					buffEntity.expiredTime = DateUtil.GetTimeStamp(expiredTime);
					if (buffConfig.buff is S7S6FreeRefreshAffixBuff)
						S7Data.Data.self.s6RefreshPoints.Clear();
				}
				else
				{
					buffEntity.expiredTime += (long)(buffConfig.time * 1000);
				}
			}

			Game_ExFunc.sendGa("s7", "buff", index.ToString());
		}

		public static void ReloadMatchInfo(Action<int> onFinish)
		{
			// Codes 10024 and 10020 clear the match info and are passed to onFinish as 0. Any
			// other failure leaves the existing matchInfo untouched.
			GangNetDao.getMatchInfo((code, info) =>
			{
				Debug.Log("获取匹配信息:" + code);
				if (code == 0)
					S7Data.Data.matchInfo = info;
				else if (code == 10024 || code == 10020)
				{
					code = 0;
					S7Data.Data.SetNullMatchInfo();
				}

				onFinish?.Invoke(code);
			});
		}

		public static void CheckOldRank(int battleId)
		{
			// Asks the server only when no rank is stored for this battle id; GetValue falls back
			// to -1 when the key is missing.
			if (S7Data.Data.self.oldRankMap.GetValue(battleId + "", -1) < 0)
				GangNetDao.getGangFightRank((code, entity) =>
				{
					if (code == 0)
					{
						S7Data.Data.self.SetOldRank(battleId + "", entity.myRank.rankNum);
						Save();
						SaveGameData();
					}
				});
		}

		public static void ReloadBattleInfo(Action<int> onFinish)
		{
			GangNetDao.getGangBattleInfo((code, info) =>
			{
				Debug.Log("获取战斗信息:" + code);
				if (code == 0)
				{
					var oldId = S7Data.Data.self.nowBattleInfoId;
					S7Data.Data.LoadBattleInfo(info);
					// Saves only when the battle id changed, so repeated reloads of the same
					// battle skip the write.
					if (oldId != info.id)
					{
						Save();
						SaveGameData();
					}
					
					CheckOldRank(info.id);
				}
				else if (code == 10024 || code == 10020)
				{
					code = 0;
					S7Data.Data.SetNullBattleInfo();
				}

				onFinish?.Invoke(code);
			});
		}

		public static void ReloadFriendBattlePointDatas(Action<int> onFinish)
		{
			GangNetDao.getGangStrongholdInfo(StrongholdType.MYSTRONGHOLD, (code, info) =>
			{
				if (code == 0)
				{
					S7Data.Data.friendBPData = info;
					// Adds up limitNum over all own strongholds into bpStarTotal, so limits 3, 2
					// and 5 give 10. Both saves run only when the total changed.
					var total = 0;
					for (var i = 0; i < info.strongholdData.Count; i++)
					{
						var bpData = info.strongholdData[i];
						total += bpData.limitNum;
					}

					if (S7Data.Data.self.bpStarTotal != total)
					{
						S7Data.Data.self.bpStarTotal = total;
						Save();
						SaveGameData();
					}
				}

				onFinish?.Invoke(code);
			});
		}

		public static void ReloadEnemyBattlePointDatas(Action<int> onFinish)
		{
			GangNetDao.getGangStrongholdInfo(StrongholdType.ENEMYSTRONGHOLD, (code, info) =>
			{
				if (code == 0) S7Data.Data.enemyBPData = info;

				onFinish?.Invoke(code);
			});
		}

		public static void LoadBattleRecord(Action<int> onFinish)
		{
			// Uses the current battleInfo id, so battleInfo must be loaded first. On success it
			// stamps the load time and splits the rows into the two record lists by comparing each
			// row's gangId with gangInfo.gangId.
			GangNetDao.getGangFightRecordByBattleId(S7Data.Data.battleInfo.id, (code, info) =>
			{
				if (code == 0)
				{
					S7Data.Data.lastLoadBattleRecordTime = Time.realtimeSinceStartup;
					var gangId = S7Data.Data.gangInfo.gangId;
					S7Data.Data.friendRecords.Clear();
					S7Data.Data.enemyRecords.Clear();
					foreach (var entity in info.rows)
						if (entity.gangId == gangId)
							S7Data.Data.enemyRecords.Add(entity);
						else
							S7Data.Data.friendRecords.Add(entity);
					Sort(S7Data.Data.friendRecords);
					Sort(S7Data.Data.enemyRecords);
				}

				onFinish?.Invoke(code);
			});
		}

		/// <summary>
		/// Sorts newest first with a bubble pass over a parallel list of timestamps, swapping
		/// stamps and records together. Stamps [1,3,2] end up as [3,2,1]. Equal stamps keep their
		/// order because the comparison is strict, and an unparsable createTime counts as now.
		/// </summary>
		static void Sort(List<GangFightRecordEntity> list)
		{
			var cacheSort = new List<long>();
			for (var i = 0; i < list.Count; i++)
			{
				var timeStamp = DateUtil.GetTimeStamp(DateUtil.ParseDateTimeOrNow(list[i].createTime));
				cacheSort.Add(timeStamp);
			}

			for (var i = 0; i < cacheSort.Count; i++)
			for (var j = cacheSort.Count - 1; j > i; j--)
				if (cacheSort[j] > cacheSort[j - 1])
				{
					var temp = cacheSort[j];
					cacheSort[j] = cacheSort[j - 1];
					cacheSort[j - 1] = temp;

					var temp2 = list[j];
					list[j] = list[j - 1];
					list[j - 1] = temp2;
				}
		}

		public static void LoadUserBD(string userGId, Action<int> onFinish)
		{
			GangNetDao.getGangDBByGlobId(userGId, (code, info) =>
			{
				if (code == 0)
					S7Data.Data.AddUserBD(info);

				onFinish?.Invoke(code);
			});
		}

		public static void LoadUserById(int bdId, Action<int> onFinish)
		{
			GangNetDao.getGangDBById(bdId, (code, info) =>
			{
				if (code == 0)
					S7Data.Data.AddUserBD(info);
				onFinish?.Invoke(code);
			});
		}

		public static void LoadAllFreindBDs(Action<int> onFinish)
		{
			// Skips the request and reports 0 when the last full load was less than 30 seconds
			// ago.
			if (S7Data.Data.lastLoadAllMemberDBTime + 30f > Time.time)
			{
				onFinish?.Invoke(0);
				return;
			}

			GangNetDao.getGangAllBD((code, info) =>
			{
				if (code == 0)
				{
					S7Data.Data.lastLoadAllMemberDBTime = Time.realtimeSinceStartup;
					foreach (var row in info.rows)
						S7Data.Data.AddUserBD(row);
				}

				onFinish?.Invoke(code);
			});
		}

		public static void LoadMyMemberInfo(Action<int> onFinish)
		{
			// Replaces the player's existing member entry in place, keeping its position, or
			// appends it when none is found.
			GangNetDao.getGangMemberById(S7Data.Data.self.memberId, (code, entity) =>
			{
				if (code == 0)
				{
					var memb = S7Data.Data.GetMyMemberInfo();
					if (memb != null)
					{
						var index = S7Data.Data.gangInfo.gangMembers.IndexOf(memb);
						S7Data.Data.gangInfo.gangMembers[index] = entity;
					}
					else
					{
						S7Data.Data.gangInfo.gangMembers.Add(entity);
					}
				}

				onFinish?.Invoke(code);
			});
		}

		public static void BeginBattle(int pointIndex, Action<int> onFinish)
		{
			var strongHoldId = S7Data.Data.enemyBPData.id;
			// The server's surface ids are one-based, so point 0 becomes surface 1.
			var surfaceId = pointIndex + 1;
			GangNetDao.attackStronghold(strongHoldId, surfaceId, code =>
			{
				if (code == 0)
				{
					// Each activity id is added only once, but battleCount grows with every
					// successful attack.
					if (!S7Data.Data.self.joinedActivities.Contains(S7Data.Data.gangInfo.curActivityId))
						S7Data.Data.self.AddJoinedActivity(S7Data.Data.gangInfo.curActivityId);
					S7Data.Data.self.battleCount++;
				}

				onFinish?.Invoke(code);
			});
		}

		public static void FinishBattle(int pointIndex, int killRoleCount, int spaceCount, Action<int, int> onFinish)
		{
			var roleName = Game_SaveLoad.rwRoleName;
			var roleLv = Game_SaveLoad.rwRoleLv;
			var showData = new S7BattleShowDataEntity
			{
				roleName = roleName,
				roleLv = roleLv
			};
			var showJson = JsonUtility.ToJson(showData);
			GangNetDao.saveGangFightRecord(pointIndex + 1, spaceCount, showJson, killRoleCount, (code, msg) =>
			{
				// recordId stays 0 unless the call succeeds; int.Parse throws if msg is not an
				// integer.
				var recordId = 0;
				if (code == 0)
				{
					recordId = int.Parse(msg);
					string enemyName;
					// The enemy name is whichever of the two gang names does not belong to the
					// player's own gang; the chat message is queued, not sent here.
					if (S7Data.Data.battleInfo.oneGangId == S7Data.Data.gangInfo.gangId)
						enemyName = S7Data.Data.battleInfo.twoGangName;
					else
						enemyName = S7Data.Data.battleInfo.oneGangName;
					var chatJson = S7ChatUtil.CreateFinishBattle(myUserGID, enemyName, pointIndex, recordId);
					S7Data.Data.waitSendChats.Add(chatJson);
				}

				onFinish?.Invoke(code, recordId);
			});

			var battleId = S7Data.Data.battleInfo.id;
			// Runs as soon as the request is issued, without waiting for the reply.
			S7Data.Data.self.AddAttackBattle(S7Data.Data.gangInfo.gangId, battleId, S7Data.Data.gangInfo.curActivityId);
		}

		/// <summary>
		/// The bool passed to onFinish is true when a request was made and false when the call was
		/// served from the 30-second cache.
		/// </summary>
		public static void LoadRankList(Action<int, bool> onFinish)
		{
			if (S7Data.Data.lastLoadRankTime + 30f > Time.realtimeSinceStartup)
			{
				onFinish?.Invoke(0, false);
				return;
			}

			GangNetDao.getGangFightRank((code, info) =>
			{
				if (code == 0)
				{
					S7Data.Data.lastLoadRankTime = Time.realtimeSinceStartup;
					S7Data.Data.rankListData = info;
				}

				onFinish?.Invoke(code, true);
			});
		}

		public static void LoadInvitedList(bool forece, Action<int> onFinish)
		{
			// forece bypasses the 30-second throttle; otherwise a throttled call reports 0 at
			// once.
			if (forece || S7Data.Data.lastLoadInvitedListTime + 30f <= Time.realtimeSinceStartup)
				GangNetDao.getInvitList(S7Data.Data.gangInfo.gangId, (code, info) =>
				{
					if (code == 0)
					{
						S7Data.Data.lastLoadInvitedListTime = Time.realtimeSinceStartup;
						S7Data.Data.invitedList.Clear();
						S7Data.Data.invitedList.AddRange(info.rows);
					}

					onFinish?.Invoke(code);
				});
			else
				onFinish?.Invoke(0);
		}

		public static void LoadMyInvites(Action<int> onFinish)
		{
			// Keeps only entries with optType 2 and resets hasShowInviteMe, so the newly loaded
			// list can be shown again.
			GangNetDao.getInvitList(myUserGID, (code, info) =>
			{
				if (code == 0)
				{
					S7Data.Data.inviteMeList.Clear();
					S7Data.Data.hasShowInviteMe = false;
					foreach (var entity in info.rows)
						if (entity.optType == 2)
							S7Data.Data.inviteMeList.Add(entity);
				}

				onFinish?.Invoke(code);
			});
		}

		public static void LoadJoinApplys(Action<int> onFinish)
		{
			GangNetDao.getApplyList((code, entity) =>
			{
				if (code == 0)
				{
					S7Data.Data.joinRequest = entity;
				}
				else
				{
					Debug.Log("加载入会申请失败：" + code);
				}

				onFinish?.Invoke(code);
			});
		}

		public static void ReloadMyGangInfo(Action<int> onFinish)
		{
			GangNetDao.GetMyGangInfo((result, entity) =>
			{
				if (result == 0)
				{
					S7Data.Data.LoadGangInfo(entity);
				}
				else if (result == 10005 || result == 10003)
				{
					S7Data.Data.LoadGangInfo(null);
					Debug.Log("公会信息为空:" + result);
				}

				onFinish?.Invoke(result);
			});
		}

		public static void DoJoinRequest(GangOptMsgEntity entity, bool accept, Action<int> onFinish)
		{
			// The screen stays locked until the server replies; accept is sent as 1 and reject as
			// 0.
			Game_GlbFunc.screenLock("", true, eScreenLock.none);
			var acceptNum = 0;
			if (accept) acceptNum = 1;
			GangNetDao.agreeEnterGang(entity.id, acceptNum, code =>
			{
				Game_GlbFunc.screenLock("", false);
				if (code == 0 && accept)
					ReloadMyGangInfo(null);
				onFinish?.Invoke(code);
			});
		}

		/// <summary>
		/// Returns true when LoadAll was started; onFinish then runs only after loading ends, the
		/// load time is stamped and both saves run. When no reload is needed, onFinish runs at once
		/// and it returns false.
		/// </summary>
		public static bool CheckReload(MonoBehaviour mono, Action onFinish, float cacheTime = 30f)
		{
			var need = NeedReload(cacheTime);
			if (need)
			{
				mono.StartCoroutine(LoadAll(() =>
				{
					S7Data.Data.lastLoadInfoTime = Time.realtimeSinceStartup;
					Save();
					SaveGameData();
					onFinish?.Invoke();
				}));
				return true;
			}
			else
			{
				onFinish?.Invoke();
				return false;
			}
		}

		/// <summary>
		/// With a guild, a reload is needed when the data is older than cacheTime, when match info
		/// is invalid, or when the match has started but no valid battle info is loaded. Without a
		/// guild, only age counts. With cacheTime 30, a last load at 100 and now at 131, it
		/// reloads.
		/// </summary>
		static bool NeedReload(float cacheTime)
		{
			if (S7Data.Data.HasGang())
			{
				if (S7Data.Data.lastLoadInfoTime + cacheTime < Time.realtimeSinceStartup)
					return true;

				if (!S7Data.Data.IsValidMatchInfo())
					return true;

				if (S7Data.Data.matchInfo.status == (int)CompetitionStatus.COMPETITION_START && !S7Data.Data.IsValidBattleInfo())
					return true;


				return false;
			}
			else
			{
				if (S7Data.Data.lastLoadInfoTime + cacheTime < Time.realtimeSinceStartup)
					return true;
				return false;
			}
		}

		static System.Collections.IEnumerator LoadAll(Action onFinish)
		{
			// The lock is released on every exit path below before onFinish runs.
			Game_GlbFunc.screenLock("ui_loading", true, eScreenLock.msgBlink, "uiFx_arenaLoading");
			ResetTryCount();
			yield return LoadGangInfo();
			if (!S7Data.Data.HasGang())
			{
				Game_GlbFunc.screenLock("", false);
				onFinish?.Invoke();
				yield break;
			}
			yield return LoadMatchAndBattle();
			// Checked again because the match and battle loaders can clear guild info on codes
			// 10005 and 10003.
			if (!S7Data.Data.HasGang())
			{
				Game_GlbFunc.screenLock("", false);
				onFinish?.Invoke();
				yield break;
			}
			// Stronghold data is fetched only while the competition is running, and enemy
			// strongholds only on a battle day.
			if (S7Data.Data.matchInfo.status == (int)CompetitionStatus.COMPETITION_START)
			{
				ResetTryCount();
				yield return LoadFriendBattlePointData();
				if (S7Data.Data.IsBattleDay())
				{
					ResetTryCount();
					yield return LoadEnemyBattlePointData();
				}
			}

			ResetTryCount();
			yield return LoadBattleRecords();
			ResetTryCount();
			yield return LoadEnemeyMembers();
			Game_GlbFunc.screenLock("", false);
			onFinish?.Invoke();
		}
		
		static System.Collections.IEnumerator LoadFriendBattlePointData()
		{
			// tempCode starts at -1 and the loop polls once per frame until the callback sets it.
			// On failure, ErrorLoad runs and then the whole request is retried.
			var tempCode = -1;
			var needReload = false;
			GangNetDao.getGangStrongholdInfo(StrongholdType.MYSTRONGHOLD, (code, info) =>
			{
				tempCode = code;
				if (code == 0)
				{
					S7Data.Data.friendBPData = info;
					var total = 0;
					for (var i = 0; i < info.strongholdData.Count; i++)
					{
						var bpData = info.strongholdData[i];
						total += bpData.limitNum;
					}

					if (S7Data.Data.self.bpStarTotal != total)
					{
						S7Data.Data.self.bpStarTotal = total;
						Save();
						SaveGameData();
					}
				}
				else needReload = true;
			});
			while (tempCode < 0)
				yield return null;

			if (needReload)
			{
				Debug.Log("加载s7友方据点信息失败，重新加载:" + tempCode);
				yield return ErrorLoad(tempCode);
				yield return LoadFriendBattlePointData();
			}
		}

		static System.Collections.IEnumerator LoadEnemyBattlePointData()
		{
			var tempCode = -1;
			var needReload = false;
			GangNetDao.getGangStrongholdInfo(StrongholdType.ENEMYSTRONGHOLD, (code, info) =>
			{
				tempCode = code;
				if (code == 0)
					S7Data.Data.enemyBPData = info;
				else needReload = true;
			});
			while (tempCode < 0)
				yield return null;

			if (needReload)
			{
				Debug.Log("加载s7敌方据点信息失败，重新加载:" + tempCode);
				yield return ErrorLoad(tempCode);
				yield return LoadEnemyBattlePointData();
			}
		}

		static System.Collections.IEnumerator LoadMatchAndBattle()
		{
			// An activity id of 0 clears both match and battle info without any request.
			if (S7Data.Data.gangInfo.curActivityId == 0)
			{
				S7Data.Data.SetNullMatchInfo();
				S7Data.Data.SetNullBattleInfo();
				yield break;
			}

			ResetTryCount();
			yield return LoadMatchInfo();
			if (!S7Data.Data.HasGang())
				yield break;

			ResetTryCount();
			yield return LoadBattleInfo();
			if (!S7Data.Data.HasGang())
				yield break;

			// While the match has started but the battle is still in its prepare status, the whole
			// match and battle fetch repeats, resetting the try count each time.
			if (S7Data.Data.matchInfo.status == (int)CompetitionStatus.COMPETITION_START &&
			    S7Data.Data.battleInfo.battleStatus == (int)BattleStatus.BATTLE_PREPARE)
				yield return LoadMatchAndBattle();
		}

		/// <summary>
		/// Silent retries left for the current step; ErrorLoad counts it down and ResetTryCount
		/// restores it before each step.
		/// </summary>
		static int autoTryCount;

		static void ResetTryCount()
		{
			// Gives each step two silent retries before the message box appears.
			autoTryCount = 2;
		}

		/// <summary>
		/// Unless the code is a network error, it waits 0.5 s of real time while tries remain. A
		/// network error, or a third failure in a row, shows a retry box and blocks until the user
		/// presses retry.
		/// </summary>
		static System.Collections.IEnumerator ErrorLoad(int code)
		{
			if (autoTryCount > 0 && code != (int)DataRetCode.NETWORK_ERROR)
			{
				autoTryCount--;
				yield return new WaitForSecondsRealtime(0.5f);
				yield break;
			}

			var bRetry = false;
			Game_ExFunc.popMsgBox("error", "error_msgBox_getS7Info_fail", "retry", true, () => { bRetry = true; });
			while (!bRetry)
				yield return null;
		}

		static System.Collections.IEnumerator LoadGangInfo()
		{
			var tempCode = -1;
			var needReload = false;
			GangNetDao.GetMyGangInfo((code, entity) =>
			{
				tempCode = code;
				if (code == 0)
				{
					S7Data.Data.LoadGangInfo(entity);
				}
				else if (code == 10005 || code == 10003)
				{
					S7Data.Data.LoadGangInfo(null);
				}
				else needReload = true;
			});
			while (tempCode < 0)
				yield return null;

			if (needReload)
			{
				Debug.Log("加载s7公会信息失败，重新加载:" + tempCode);
				yield return ErrorLoad(tempCode);
				yield return LoadGangInfo();
			}
		}

		static System.Collections.IEnumerator LoadMatchInfo()
		{
			var tempCode = -1;
			var needReload = false;
			GangNetDao.getMatchInfo((code, info) =>
			{
				tempCode = code;
				if (code == 0)
				{
					S7Data.Data.matchInfo = info;
				}
				else if (code == 10024 || code == 10020 || code == 10024)
				{
					code = 0;
					S7Data.Data.SetNullMatchInfo();
				}
				else if (code == 10005 || code == 10003)
				{
					S7Data.Data.LoadGangInfo(null);
					S7Data.Data.SetNullMatchInfo();
				}
				else needReload = true;
			});
			while (tempCode < 0)
				yield return null;
			if (needReload)
			{
				Debug.Log("加载s7公会匹配信息失败，重新加载:" + tempCode);
				yield return ErrorLoad(tempCode);
				yield return LoadMatchInfo();
			}
		}

		static System.Collections.IEnumerator LoadBattleInfo()
		{
			var tempCode = -1;
			var needReload = false;
			GangNetDao.getGangBattleInfo((code, info) =>
			{
				tempCode = code;
				if (code == 0)
				{
					var oldId = S7Data.Data.self.nowBattleInfoId;
					S7Data.Data.LoadBattleInfo(info);
					if (oldId != info.id)
					{
						Save();
						SaveGameData();
					}

					CheckOldRank(info.id);
				}
				else if (code == 10024 || code == 10020 || code == 10024)
				{
					code = 0;
					S7Data.Data.SetNullBattleInfo();
				}
				else if (tempCode == 10031)
				{
					S7Data.Data.SetNullBattleInfo();
					if (S7Data.Data.matchInfo.status == (int)CompetitionStatus.COMPETITION_START)
						S7Data.Data.matchInfo.status = (int)CompetitionStatus.COMPETITION_PREPARE;
				}
				else if (code == 10005 || code == 10003)
				{
					S7Data.Data.LoadGangInfo(null);
					S7Data.Data.SetNullBattleInfo();
				}
				else needReload = true;
			});
			while (tempCode < 0)
				yield return null;

			if (needReload)
			{
				Debug.Log("加载s7公会战斗信息失败，重新加载:" + tempCode);
				yield return ErrorLoad(tempCode);
				yield return LoadBattleInfo();
			}
		}

		static System.Collections.IEnumerator LoadBattleRecords()
		{
			// Records load only on a battle day; a not-found code counts as success and leaves the
			// lists as they were.
			if (!S7Data.Data.IsBattleDay())
				yield break;
			var tempCode = -1;
			var needReload = false;
			LoadBattleRecord(code =>
			{
				tempCode = code;
				if (code == (int)DataRetCode.OK) { }
				else if (code == (int)DataRetCode.GANG_FIGHT_RECORD_NOT_FOUND) { }
				else needReload = true;
			});
			while (tempCode == -1)
				yield return null;

			if (needReload)
			{
				Debug.Log("加载s7战斗记录失败，重新加载:" + tempCode);
				yield return ErrorLoad(tempCode);
				yield return LoadBattleRecords();
			}
		}

		static System.Collections.IEnumerator LoadEnemeyMembers()
		{
			if (!S7Data.Data.IsValidBattleInfo())
				yield break;
			var tempCode = -1;
			var needReload = false;
			// The enemy id is whichever of the two battle gang ids differs from the player's own
			// gang.
			var enemyId = S7Data.Data.battleInfo.oneGangId;
			if (enemyId == S7Data.Data.gangInfo.gangId) enemyId = S7Data.Data.battleInfo.twoGangId;
			GangNetDao.getGangSimpleMemberList(enemyId, (code, info) =>
			{
				tempCode = code;
				if (code == (int)DataRetCode.OK)
				{
					S7Data.Data.enemyMembers.Clear();
					S7Data.Data.enemyMembers.AddRange(info.rows);
				}
				else if (code == (int)DataRetCode.NOT_FIND_GANG)
				{
					S7Data.Data.enemyMembers.Clear();
				}
				else needReload = true;
			});
			while (tempCode == -1)
				yield return null;
			if (needReload)
			{
				Debug.Log("加载s7敌方成员失败，重新加载:" + tempCode);
				yield return ErrorLoad(tempCode);
				yield return LoadEnemeyMembers();
			}
		}
	}

	/// <summary>
	/// Serialized with JsonUtility in FinishBattle and sent as the record's show data.
	/// </summary>
	[Serializable]
	public class S7BattleShowDataEntity
	{
		public string roleName;
		public int roleLv;
	}

	/// <summary>
	/// Marked Serializable so Unity's JsonUtility can read and write its public fields.
	/// </summary>
	[Serializable]
	public class S7ChatMsgEntity
	{
		public string sendUserId;
		public string msgContent;
		public long createTime;
		public bool sendError;
	}

	[Serializable]
	public class S7DefenseOtherData
	{
		public int buffIndex;
	}
}
