/*
 * Fills the season page each time it is enabled, and switches its rank and achievement sub-panels
 * on and off. InitSeasonInfo writes the season name, description, level and badge count and
 * requests the player's rank. It then shows the start time and releases the screen lock after a
 * short wait. At most one sub-panel entry is current, in m_rgoCurUI, and m_onCloseSub holds its
 * teardown, which runs before another entry opens or when the switch turns off. Disabling the page
 * destroys both sub-panels and stops the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using Season;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Settings_Season : MonoBehaviour
	{
		private void OnEnable()
		{
			base.StartCoroutine(this.InitSeasonInfo());
			this.refreshAchv();
		}

		private void refreshAchv()
		{
		}

		private void OnDisable()
		{
			if (this.m_uiSeasonRank != null)
			{
				this.m_uiSeasonRank.ui_destroy();
			}
			if (this.m_uiSeasonAchv != null)
			{
				this.m_uiSeasonAchv.ui_destroy();
			}
			base.StopAllCoroutines();
		}

		private IEnumerator InitSeasonInfo()
		{
			bool bInitFinish = false;
			this.Updatebadges();
			// Badges are drawn from local data at once and drawn again when the network sync
			// completes.
			Game_AccountSaveLoad.SyncSansionBadgeFromNet(delegate()
			{
				this.Updatebadges();
			});
			int indexSeason = 1;
			// indexSeason is 1, so the check needs at least one entry, and the text keys become
			// ui_season_name1 and ui_season_desc1.
			if (Vals_Season.Inst._uiSeasonArray == null || Vals_Season.Inst._uiSeasonArray.Length <= indexSeason - 1)
			{
				bInitFinish = true;
				Ex.log("Initialize season infomation is failed.", Color.red, "");
			}
			else
			{
				Ex.textSetLocal(this.m_txtName, "ui_season_name" + indexSeason.ToString(), null);
				Ex.textSetLocal(this.m_txtDesc, "ui_season_desc" + indexSeason.ToString(), LangPack.rFontS);
				Ex.textSet(this.m_txtPlayerLevel, string.Format(Ex.local("ui_season_playerLevel"), Game_SaveLoad.rwEndlessRecordLevel), null);
				Ex.textSetLocal(this.m_txtPlayerRank, "ui_loading", LangPack.rFontL);
				Ex_DataNetOp.checkIsNewPlayer(delegate(bool isNew)
				{
					// Only players reported as new request a rank; all others are shown ui_notRank
					// at once.
					if (isNew)
					{
						Ex_DataNetOp.GetMySeasonRank(delegate(int rank)
						{
							// Unity's overloaded equality makes this true once the component is
							// destroyed, so a late rank reply writes no text.
							bool isDestroyed = this == null;
							if (!isDestroyed)
							{
								// Ranks up to 500 are shown as numbers: 500 prints "500", while
								// 501 shows the not-ranked text.
								if (rank <= 500)
								{
									Ex.textSet(this.m_txtPlayerRank, rank.ToString(), LangPack.rFontL);
								}
								else
								{
									Ex.textSetLocal(this.m_txtPlayerRank, "ui_notRank", LangPack.rFontL);
								}
							}
						}, null);
						bInitFinish = true;
					}
					else
					{
						Ex.textSetLocal(this.m_txtPlayerRank, "ui_notRank", LangPack.rFontL);
					}
				}, null);
				bInitFinish = true;
			}
			while (!bInitFinish)
			{
				yield return null;
			}
			this.ShowStartTime();
			yield return Ex.waitAbs(0.1f);
			Ex.log("显示赛季页面", Color.red, "");
			Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
			yield break;
		}

		private void Updatebadges()
		{
			int allBadges = Game_AccountSaveLoad.GetAllBadges();
			Ex.textSet(this.mSeasonHonorbadgesnumber, allBadges.ToString() ?? "", null);
		}

		private void ShowStartTime()
		{
			Ex.textSet(this.m_txtRemainingTime, Ex.local("ui_season_startTime") + " " + SeasonDataOp.rwSeasonStartTime, LangPack.rFontS);
		}

		private void SwitchSubUI(string strUIName, bool bOn)
		{
			// An unknown key does nothing. A different key first runs the previous entry's
			// teardown and then instantiates the target, whatever bOn says. The same key
			// instantiates again when on and runs its teardown when off.
			KeyRefGameObj rgoTarget = Ex.find<KeyRefGameObj>(this.m_arrSubUI, (KeyRefGameObj x) => x._key.Equals(strUIName));
			bool isMissing = rgoTarget == null;
			if (!isMissing)
			{
				if (this.m_rgoCurUI != rgoTarget)
				{
					if (this.m_rgoCurUI != null)
					{
						Action onCloseSub = this.m_onCloseSub;
						if (onCloseSub != null)
						{
							onCloseSub();
						}
						this.m_onCloseSub = null;
					}
					Glb.glbInst(rgoTarget._val.loaded);
					this.m_rgoCurUI = rgoTarget;
				}
				else
				{
					if (bOn)
					{
						Glb.glbInst(this.m_rgoCurUI._val.loaded);
					}
					else
					{
						Action onCloseSub2 = this.m_onCloseSub;
						if (onCloseSub2 != null)
						{
							onCloseSub2();
						}
						this.m_onCloseSub = null;
					}
				}
			}
		}

		public void SwitchRank()
		{
			this.SwitchSubUI("Rank", this.m_swhRank.On);
			// The rank panel component is fetched once and kept, and subscribing OnSwitchRankOff
			// makes the panel's own close turn the switch off. A failure here is only logged, and
			// the rank list request below is then skipped because the field stays null.
			if (this.m_uiSeasonRank == null && this.m_swhRank.On)
			{
				try
				{
					this.m_uiSeasonRank = Glb.glbInst(this.m_rgoCurUI._val.loaded).GetComponent<SeasonRankUI>();
					SeasonRankUI uiSeasonRank = this.m_uiSeasonRank;
					uiSeasonRank.OnClose = (Action)Delegate.Combine(uiSeasonRank.OnClose, new Action(this.OnSwitchRankOff));
				}
				catch
				{
					Ex.log("SeasonRankUI is not instantiated.", Color.red, "");
				}
			}
			if (this.m_swhRank.On)
			{
				if (this.m_uiSeasonRank != null)
				{
					this.m_onCloseSub = new Action(this.m_uiSeasonRank.ui_destroy);
					Ex_DataNetOp.getTotalRankList(delegate(List<GlobalRankUserEntity> rankEntity)
					{
						// The reply can arrive after the page is disabled or the panel destroyed,
						// and in those cases it is dropped.
						bool isGone = !base.isActiveAndEnabled || this == null || this.m_uiSeasonRank == null;
						if (!isGone)
						{
							this.m_uiSeasonRank.RefreshRankPair(0);
							this.m_uiSeasonRank.InitRankList(rankEntity);
						}
					});
				}
			}
		}

		public void SwitchAchv()
		{
			this.SwitchSubUI("Achv", this.m_swhAchv.On);
			if (this.m_swhAchv.On)
			{
				if (this.m_uiSeasonAchv == null)
				{
					// The achievement panel is not instantiated here but searched for in the
					// scene; if none is found, no teardown is stored.
					this.m_uiSeasonAchv = UnityEngine.Object.FindObjectOfType<SeasonAchievementUI>();
				}
				if (this.m_uiSeasonAchv != null)
				{
					this.m_onCloseSub = new Action(this.m_uiSeasonAchv.ui_destroy);
				}
			}
		}

		private void OnSwitchRankOff()
		{
			this.m_swhRank.On = false;
		}

		private void OnSwitchAchvOff()
		{
			this.m_swhAchv.On = false;
		}

		public void ui_btnOpenSeasonHonor()
		{
		}

		[SerializeField]
		private Text m_txtRemainingTime;

		[SerializeField]
		private Text m_txtName;

		[SerializeField]
		private Text m_txtDesc;

		[SerializeField]
		private Text m_txtPlayerLevel;

		[SerializeField]
		private Text m_txtPlayerRank;

		[SerializeField]
		private Switch m_swhRank;

		[SerializeField]
		private Switch m_swhAchv;

		private Ui_Generic m_uiCurSeason;

		private SeasonRankUI m_uiSeasonRank = null;

		private SeasonAchievementUI m_uiSeasonAchv = null;

		[SerializeField]
		private KeyRefGameObj[] m_arrSubUI;

		private KeyRefGameObj m_rgoCurUI = null;

		/// <summary>
		/// Teardown of the current sub-panel. It is cleared after each run, so it fires once.
		/// </summary>
		private Action m_onCloseSub = null;

		[SerializeField]
		private Text _seasonAchvText;

		[SerializeField]
		private RefGameObject mSeasonHonorCanvas;

		[SerializeField]
		private Text mSeasonHonorbadgesnumber;
	}
}
