/*
 * Shows one goblin's upgrade card and performs its level-up. Show stores the goblin index and
 * config, then Refresh builds the stat text through RefreshCom, lays out the ore cost rows, picks
 * which upgrade button is visible and sets the locked or unlocked state, while the icon sets draw
 * the goblin's animation. The current level, ore counts and max depth are read from S6Data.Data on
 * every refresh. UpLv writes back through S6Dao, saves, refreshes and raises onUpLvEvent so the
 * owning panel can redraw other cards that draw on the same ore stock. Show must run before
 * Refresh or UpLv, because both read _data.
 */
using CommonCode;
using JalmeDex;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace Season6
{
	public class S6GoblinUpCell : MonoBehaviour
	{
		/// <summary>
		/// Raised after a successful level-up; S6GoblinUpPanel answers it by refreshing every card.
		/// </summary>
		public Action<S6GoblinUpCell> onUpLvEvent;
		public Text[] nameTxts;
		public S6GoblinUpCellIcon[] iconSets;
		public Transform effectPos;
		public Text lvTxt;
		public GameObject maxLvTip;
		public Text hpTxt;
		public Text defenseTxt;
		public Text attackTxt;
		public Text upNeedDepthTxt;

		public GameObject validUpBtt;
		public GameObject invalidUpBtt;
		public GameObject neeDepthUpBtt;

		public GameObject unlockRoot;
		public GameObject lockedRoot;
		public Text lockedTipTxt;
		public Text recommendDepthTxt;

		public Color nextLvColor;


		/// <summary>
		/// Template for ore cost rows; it is hidden in Start and cloned into its own parent by
		/// Refresh.
		/// </summary>
		public S6CraftTUpNeed needPre;
		public GameObject neeRoot;

		public GameObject resetBtt;

		S6GoblinConfig _data;
		float _value = 0;
		int _goblinIndex;




		// Start is called before the first frame update
		void Start()
		{
			needPre.gameObject.SetActive(false);
		}

		public void Show(int goblinIndex, S6GoblinConfig data)
		{
			_goblinIndex = goblinIndex;
			_data = data;
			Refresh();
			RefreshRoleShow();
		}

		void RefreshRoleShow()
		{
			foreach (var s in iconSets)
			{
				s.Show(_goblinIndex);
			}
		}

		/// <summary>
		/// Builds the stat lines by instantiating the goblin's role prefab, applying level data to
		/// that copy and reading its final hp, defense and attack; the temporary copy is destroyed
		/// at the end. If the prefab reference is not loaded, no stat text is changed.
		/// </summary>
		void RefreshCom()
		{
			_value = 0;
			var a = _data.roleRef.loaded;
			if (a != null)
			{
				var o = Instantiate(a);
				var role = o.GetComponent<Game_Role>();
				var charName = Ex.local(role.rGameName);
				foreach (var nameTxt in nameTxts)
				{
					nameTxt.text = charName;
				}
				var strHp = Ex.local("s6_label_hp");
				var strDef = Ex.local("s6_label_defense");
				var strAtk = Ex.local("s6_label_attack");

				// Level rows here come from the global config entry for this index, not from
				// _data.
				var config = SingletonConfig<S6Config>.instance.GetGoblin(_goblinIndex);
				var lv = S6Data.Data.GetGoblinDataLv(_goblinIndex);
				// At or above max level only the current stats are shown; below it each line also
				// gets the next level's value in a colored bracket.
				if (lv >= _data.maxLv)
				{//满级了

					var lvData = config.GetLvData(lv);
					role.setLv(lvData.monLv, (int)lvData.quality, lvData.exPower, 0);
					var props = role.getFData();

					hpTxt.text = strHp + Ex.getProp(props, eRolePropType.hp).ToString();
					defenseTxt.text = strDef + Ex.getProp(props, eRolePropType.defP).ToString();
					attackTxt.text = strAtk + Ex.getProp(props, eRolePropType.atkP).ToString();

					var stxt = Ex.local("s6_recommendDepth");
					stxt = System.String.Format(stxt, lvData.recommendDepth);
					recommendDepthTxt.text = stxt;
				}
				else
				{
					var lvData = config.GetLvData(lv);
					role.setLv(lvData.monLv, (int)lvData.quality, lvData.exPower, 0);
					var props = role.getFData();

					var hp = Ex.getProp(props, eRolePropType.hp);
					var defense = Ex.getProp(props, eRolePropType.defP);
					var attack = Ex.getProp(props, eRolePropType.atkP);

					// The same role copy is re-levelled to lv + 1, so both stat sets come from one
					// instance; at lv 3 a line reads the level-3 value followed by [next level-4
					// value].
					var nextLvData = config.GetLvData(lv + 1);
					role.setLv(nextLvData.monLv, (int)nextLvData.quality, nextLvData.exPower, 0);
					var props2 = role.getFData();

					var hp2 = Ex.getProp(props2, eRolePropType.hp);
					var defense2 = Ex.getProp(props2, eRolePropType.defP);
					var attack2 = Ex.getProp(props2, eRolePropType.atkP);

					var strNextTip = Ex.local("s6_label_nextLv");
					// RGBA hex of the inspector color, placed inside the rich-text color tags
					// below.
					var strNextColor = ColorUtility.ToHtmlStringRGBA(nextLvColor);

					hpTxt.text = $"{strHp}{hp} <color=#{strNextColor}>[{strNextTip}{hp2}]</color>"
						;
					defenseTxt.text
						= $"{strDef}{defense} <color=#{strNextColor}>[{strNextTip}{defense2}]</color>"
						;
					attackTxt.text
						= $"{strAtk}{attack} <color=#{strNextColor}>[{strNextTip}{attack2}]</color>"
						;

					var stxt = Ex.local("s6_recommendDepth");
					stxt = System.String.Format(stxt, lvData.recommendDepth);
					recommendDepthTxt.text = stxt;
				}

				// Reset is offered only above level 1, which matches the guard in
				// UI_ResetBttClick.
				if (lv == 1)
				{
					resetBtt.SetActive(false);
				}
				else
				{
					resetBtt.SetActive(true);
				}

				GameObject.Destroy(o);
			}
		}

		public void Refresh()
		{
			RefreshCom();

			// The level is read again rather than cached, because UpLv and the reset dialog change
			// it.
			var lv = S6Data.Data.GetGoblinDataLv(_goblinIndex);

			if (lv >= _data.maxLv)
			{//满级了
				maxLvTip.SetActive(true);
				lvTxt.gameObject.SetActive(false);
				foreach (var need in _needs)
				{
					need.gameObject.SetActive(false);
				}
				invalidUpBtt.SetActive(false);
				validUpBtt.SetActive(false);
				neeDepthUpBtt.SetActive(false);
				neeRoot.SetActive(false);
			}
			else
			{
				maxLvTip.SetActive(false);
				lvTxt.gameObject.SetActive(true);
				lvTxt.text = "lv:" + lv.ToString();

				neeRoot.SetActive(true);
				// isAnyNoEnough records whether any required ore is short; validNeedCount counts
				// the rows used so far, so pooled rows are reused in order.
				var isAnyNoEnough = false;
				int validNeedCount = 0;
				S6GoblinLvData lvData = _data.GetLvData(lv);
				// Index i is the ore type, and zero costs get no row. With needOres {5,0,3}, rows
				// are filled for ore 0 and ore 2, and a third pooled row left from an earlier
				// level is hidden by the loop below.
				for (int i = 0; i < lvData.needOres.Length; i++)
				{
					if (lvData.needOres[i] > 0)
					{
						if (S6Data.Data.GetOreCount(i) < lvData.needOres[i])
						{
							isAnyNoEnough = true;
						}
						S6CraftTUpNeed need;
						if (validNeedCount < _needs.Count)
						{
							need = _needs[validNeedCount];
						}
						else
						{
							// The pool grows only when more rows are needed than were ever created
							// before.
							need = GameObject.Instantiate(needPre, needPre.transform.parent);
							_needs.Add(need);
						}
						validNeedCount++;
						need.gameObject.SetActive(true);
						need.Show(i, lvData.needOres[i]);
					}
				}
				for (int i = validNeedCount; i < _needs.Count; i++)
				{
					_needs[i].gameObject.SetActive(false);
				}
				//当前等级矿是否足够
				var nextLvData = _data.GetLvData(lv + 1);
				// The depth check uses the next level's unlockDepth and treats one layer past the
				// deepest reached as reached. With maxDepth 9, unlockDepth 10 passes, while 11
				// shows the depth button with "11".
				if (nextLvData.unlockDepth <= S6Data.Data.maxDepth + 1)
				{//是否达到了层数需求
					neeDepthUpBtt.SetActive(false);

					//矿是否够了，下一级别的矿需求不用（层数达标 是你潜下来发现的）
					if (!isAnyNoEnough)
					{
						invalidUpBtt.SetActive(false);
						validUpBtt.SetActive(true);
					}
					else
					{
						invalidUpBtt.SetActive(true);
						validUpBtt.SetActive(false);
					}
				}
				else
				{
					neeDepthUpBtt.SetActive(true);
					invalidUpBtt.SetActive(false);
					validUpBtt.SetActive(false);
					upNeedDepthTxt.text = nextLvData.unlockDepth.ToString();
				}
			}


			// The card-wide lock uses the goblin's own unlockDepth with the same maxDepth + 1 rule
			// and is applied on top of the button state set above.
			var config = SingletonConfig<S6Config>.instance.GetGoblin(_goblinIndex);
			if (config.unlockDepth <= S6Data.Data.maxDepth + 1)
			{
				unlockRoot.SetActive(true);
				lockedRoot.SetActive(false);
			}
			else
			{
				unlockRoot.SetActive(false);
				lockedRoot.SetActive(true);

				var stxt = Ex.local("s6_goblin_upLocked");
				stxt = System.String.Format(stxt, config.unlockDepth);
				lockedTipTxt.text = stxt;
			}
		}


		/// <summary>
		/// Cost row clones reused across refreshes; the list is never shrunk, and unused rows are
		/// only hidden.
		/// </summary>
		List<S6CraftTUpNeed> _needs = new List<S6CraftTUpNeed>();

		/// <summary>
		/// Spends the current level's ore costs and raises the level by one. The ore check covers
		/// every entry, including zero costs, and the depth requirement is not checked here.
		/// </summary>
		public void UpLv()
		{
			var lv = S6Data.Data.GetGoblinDataLv(_goblinIndex);
			if (lv >= _data.maxLv)
			{//满级了
				return;
			}

			var lvData = _data.GetLvData(lv);
			var isOk = true;
			//矿是否够了
			for (int i = 0; i < lvData.needOres.Length; i++)
			{
				if (S6Data.Data.GetOreCount(i) < lvData.needOres[i])
				{
					isOk = false;
					break;
				}
			}
			//层数上限不考虑，不满足的话上面会显示解锁层数

			if (isOk)
			{
				lv++;
				// Costs come from lvData, the level before the increment, so going from 3 to 4
				// spends level 3's needOres.
				for (int i = 0; i < lvData.needOres.Length; i++)
				{
					if (lvData.needOres[i] > 0)
					{
						S6Dao.AddOre(i,-lvData.needOres[i]);
					}
				}
				// Both the season data and the main save are written before Refresh, so the card
				// redraws from the stored level.
				S6Dao.SetGoblinLv(_goblinIndex, lv);
				S6Dao.Save();
				Game_SaveLoad.save();
				Refresh();
				S6UpDataEffectPool.PlayEffectAtPos(effectPos.position, transform);
				Ex.fmod_play("", "event:/s6/craft_upgrade");
				// The panel's handler refreshes every card, this one included a second time.
				onUpLvEvent?.Invoke(this);

				//任务回调
				Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.s6upGoblinLv, lv,-1,1);
			}
		}

		void PlayEffect()
		{
			S6UpDataEffectPool.PlayEffectAtPos(effectPos.position, transform);
		}

		/// <summary>
		/// Opens the reset dialog with Refresh as its callback, so the card redraws after a reset;
		/// at level 1 or below nothing opens.
		/// </summary>
		public void UI_ResetBttClick()
		{
			var lv = S6Data.Data.GetGoblinDataLv(_goblinIndex);
			if (lv <= 1)
			{
				return;
			}
			Season2.AComCanvas<S6ResetGoblinCanvas>.instance.Show(_goblinIndex, Refresh);
		}
	}
}
