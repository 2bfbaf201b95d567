/*
 * Drives the season-two canvas, a scene singleton that is found or loaded on first access, opened
 * with Show and closed through HideTab, the top-nav-bar tab interface, an exit hook or an
 * interrupt hook. Opening and closing fire the static OnOpenEvent and OnHideEvent, toggle the
 * battle and boss-status UI, and save state; the save on close happens only when Season2Dao is
 * dirty or auto-save is allowed. On init it may start a scripted tutorial coroutine, and
 * CheckTrainGuide may start a second one. Each tutorial step shows a Ui_Guide prompt and waits for
 * a shared local flag that the prompt's success callback sets.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JalmeDex;
using Ex = JalmeDex.Ex;

namespace Season2
{
	public class Season2Canvas : Ui_Generic, IUi_topNavBarTab
	{
		private static Season2Canvas _instance;

		public float planeDistance = 20;

		/// <summary>
		/// UI部门树
		/// </summary>
		public Season2UIDeptTree tree;

		public Vector2 pageShowPos;
		public Vector2 pageHidePos;

		/// <summary>
		/// 幽灵值节点
		/// </summary>
		public Transform moneyTrans;

		/// <summary>
		/// 争议度
		/// </summary>
		public Transform disputeTrans;

		public static event Action OnHideEvent;
		public static event Action OnOpenEvent;


		public static Season2Canvas instance
		{
			get
			{
				// Looks for an existing canvas in the scene first. Only if none is found does it
				// instantiate the prefab loaded from "Canvas_S2/Season2Canvas".
				if (_instance == null)
				{
					_instance = FindObjectOfType<Season2Canvas>();

					if (_instance == null)
					{
						_instance =
							Instantiate(ResLoader.Load<Season2Canvas>("Canvas_S2/Season2Canvas"));
					}
				}

				return _instance;
			}
		}

		/// <summary>
		/// True only while the cached instance exists and is active in the hierarchy; it never
		/// creates the canvas.
		/// </summary>
		public static bool IsShowing()
		{
			return _instance != null && _instance.gameObject.activeInHierarchy;
		}

		public Season2UIDeptTree nowTree => tree;

		void Start()
		{
			// Start overwrites the cache so a canvas placed in the scene becomes the singleton
			// even if it was never reached through the instance getter.
			_instance = this;

			//关闭新解锁提示
			Game_SaveLoad.SetFunctionNewUnlockState(eMenuFunctionType.ghost.ToString(), false);
		}

		protected override void onInit()
		{
			base.onInit();

			// Applies the inspector planeDistance to this object's Canvas.
			GetComponent<Canvas>().planeDistance = planeDistance;

			//检查引导
			CheckGuide();
		}

		public static bool IsInstanceShow()
		{
			if (_instance != null && _instance.gameObject.activeInHierarchy)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Deactivates directly, so OnDisable still runs, but the HideTab steps (battle UI, top
		/// bar, time scale, auto-save) are skipped.
		/// </summary>
		public static void HideIfShow()
		{
			if (_instance != null)
			{
				_instance.gameObject.SetActive(false);
			}
		}

		public void HideTab()
		{
			// StartCoroutine runs Close up to its first yield at once, so the canvas is already
			// inactive and OnDisable has run before the lines below.
			StartCoroutine(Close());
			Game_ItemEquip_Save.clearCache();
			Game_GlbRtData._gStopLootTimeCost = false;
			//必须得放在前面
			if (Glb<Ui_Battle>.hasInst)
			{
				Glb<Ui_Battle>.Inst.gameObject.to(true);
				Glb<Ui_Battle>.Inst.slowUpdate();
			}

			Ui_TopNavBar.Inst.gameObject.to(false);

			//为了关卡战斗管理器中的方法
			if (SaveLoad._allowAutoSave)
			{
				Game_SaveLoad.save();
			}

			Game_GlbRtData._gStopLootTimeCost = false;
		}

		/// <summary>
		/// Restores bgm volume, Unity time scale and DOTween time scale to 1 and ends any tree drag
		/// before deactivating. Deactivating the object stops its coroutines, so the final yield is
		/// never resumed.
		/// </summary>
		private IEnumerator Close()
		{
			Ex.fmod_volume("bgm", 1);

			Game_ExFunc.timeScaleSet(1);
			DOTween.timeScale = 1;

			UITreeDragTool.instance.EndDrag();

			gameObject.SetActive(false);

			yield return null;
		}

		public void Show()
		{
			// Hides the boss-status bar while open; the interface HideTab turns it back on.
			gameObject.SetActive(true);

			if (Glb<Ui_BossStatus>.hasInst)
			{
				Glb<Ui_BossStatus>.Inst.gameObject.to(false);
			}
		}

		private void OnEnable()
		{
			// Registers OnExit with this object through Game_SaveLoad.addUIItem and points the
			// base interrupt hook at OnInterrupt, so both routes end in HideTab.
			Game_SaveLoad.addUIItem(gameObject, OnExit);
			UITopLogoScroll.CreateInstance();
			OnOpenEvent?.Invoke();
			_opOnInterrupt = OnInterrupt;
		}

		private void OnInterrupt()
		{
			HideTab();
		}

		/// <summary>
		/// Deactivation also stops any running guide coroutine, so the guide flags are cleared here
		/// and the guide is never marked complete.
		/// </summary>
		private void OnDisable()
		{
			UITopLogoScroll.DestroyInstance();
			RightFloatCanasManager.HideNowCanvas();
			AComCanvas<CreateDeptCanvas>.Release();
			OnHideEvent?.Invoke();
			if (Season2Dao.dirty)
			{
				Game_SaveLoad.save(true);
			}

			isInGuide = false;
			isInTrainGuide = false;
		}

		private void OnExit()
		{
			HideTab();
		}

		void IUi_topNavBarTab.ShowTab()
		{
		}

		void IUi_topNavBarTab.HideTab()
		{
			// Unity's overloaded == reports a destroyed component as null, which lets this call
			// arrive safely after the canvas is gone.
			if (this == null)
			{
				return;
			}

			if (Glb<Ui_BossStatus>.hasInst)
			{
				Glb<Ui_BossStatus>.Inst.gameObject.to(true);
			}

			gameObject.SetActive(false);
			//打开场景
			if (Glb<Game_CamMgr>.hasInst)
			{
				// Re-enables scene culling through the camera manager when one exists.
				Glb<Game_CamMgr>.Inst.setCull(true);
			}
		}

		#region 引导
		/// <summary>
		/// Starts the tutorial only on a fresh state: the guide is not yet complete, the current
		/// page has no groups and there are no free members. Any of these conditions skips it.
		/// </summary>
		private void CheckGuide()
		{
			if (Game_SaveLoad.isGuideComplete("_hint_unlockGhost"))
			{
				return;
			}

			if (Season2Data.Data.nowPage.groups.Count > 0)
			{
				return;
			}

			if (Season2Data.Data.freeMembers.Count > 0)
			{
				return;
			}

			StartCoroutine(coGuide());
		}

		public bool isInGuide;

		/// <summary>
		/// Every step resets isOk, shows a prompt whose onOpSucc sets it, then polls each frame
		/// until it is set. The real-time waits between steps still run while time scale is
		/// changed.
		/// </summary>
		private IEnumerator coGuide()
		{
			isInGuide = true;

			//新增加两个灵魂
			CavalierEntity e = CavalierUtil.CreateCommon(1);
			e.nameSet.mainP = CavalierPropertyType.Craft;
			e.property.lead = 1;
			e.property.craft = 5;
			e.property.study = 1;
			e.property.strength = 1;
			e.property.agility = 1;
			e.property.iq = 1;
			FreeListDao.AddNewMember(e);

			CavalierEntity e1 = CavalierUtil.CreateCommon(1);
			e1.nameSet.mainP = CavalierPropertyType.Lead;
			e1.property.lead = 5;
			e1.property.craft = 1;
			e1.property.study = 1;
			e1.property.strength = 1;
			e1.property.agility = 1;
			e1.property.iq = 1;
			FreeListDao.AddNewMember(e1);

			// The free list is refreshed before waiting a frame so nowItems[0] exists when the
			// next step reads its position.
			Season2Dao.Save(false);
			UIFreeList.instance.Refresh();
			yield return null;

			bool isOk = false;
			Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_ghost_1")
			{
				posType = GuidePos.RightDown,
				opType = GuideOpType.NoOp,
				onOpSucc = eventData => { isOk = true; }
			});
			while (!isOk)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(0.2f);

			isOk = false;
			Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_ghost_2")
			{
				posType = GuidePos.RightDown,
				opType = GuideOpType.NoOp,
				onOpSucc = eventData => { isOk = true; }
			});
			while (!isOk)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(0.2f);
			isOk = false;
			// The highlight centre is converted onto the guide canvas plane and nudged right.
			Vector3 size = new Vector3(75, 75);
			Vector3 opPos =
				ChangePosWithSameScreenPos(UIFreeList.instance.nowItems[0].transform.position, Ui_Guide.rTransform) +
				Vector3.right * 0.04f;
			GuideInfos infos1 = new GuideInfos("ui_guide_msg_ghost_3");
			infos1.posType = GuidePos.RightDown;
			infos1.opArea = new[] { opPos, size };
			infos1.onOpSucc = eventData =>
			{
				isOk = true;
				UIFreeList.instance.nowItems[0].OnClick();
			};
			Ui_Guide.showGuide(infos1);
			while (!isOk)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(1f);
			isOk = false;

			size = new Vector3(200, 250);
			opPos =
				AComCanvas<CavalierInfoCanvas>.instance.specialInfoPanel.transform.Find("pRoot").position;
			GuideInfos infos2 = new GuideInfos("ui_guide_msg_ghost_4");
			infos2.posType = GuidePos.LeftDown;
			infos2.opArea = new[] { opPos, size };
			infos2.onOpSucc = eventData =>
			{
				isOk = true;
				UIFreeList.instance.nowItems[0].OnClick();
			};
			Ui_Guide.showGuide(infos2);
			while (!isOk)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(0.2f);
			isOk = false;
			size = new Vector3(110, 60);
			opPos = AComCanvas<CavalierInfoCanvas>.instance.appointBtn.transform.position;
			GuideInfos infos3 = new GuideInfos("ui_guide_msg_ghost_5");
			infos3.posType = GuidePos.LeftDown;
			infos3.opArea = new[] { opPos, size };
			infos3.onOpSucc = eventData =>
			{
				// Because onOpSucc may fire more than once, the isOk guard lets AppointGroupLeader
				// run at most once.
				if (isOk == false)
				{
					isOk = true;
					AComCanvas<CavalierInfoCanvas>.instance.AppointGroupLeader();
				}
			};
			Ui_Guide.showGuide(infos3);
			while (!isOk)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(0.2f);
			isOk = false;
			size = new Vector3(50, 30);
			opPos =
				ChangePosWithSameScreenPos(
					Season2UIDeptTree.instance.nowGroups[0].leader.mermberCountTxt.transform.position,
					Ui_Guide.rTransform) + Vector3.left * 0.02f + Vector3.up * 0.01f;

			infos3 = new GuideInfos("ui_guide_msg_ghost_6");
			infos3.posType = GuidePos.LeftDown;
			infos3.opArea = new[] { opPos, size };
			infos3.onOpSucc = eventData => { isOk = true; };
			Ui_Guide.showGuide(infos3);
			while (!isOk)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(0.2f);
			isOk = false;
			size = new Vector3(50, 50);
			opPos =
				ChangePosWithSameScreenPos(Season2UIDeptTree.instance.nowGroups[0].addBtt.transform.position,
					Ui_Guide.rTransform);

			infos3 = new GuideInfos("ui_guide_msg_ghost_7");
			infos3.posType = GuidePos.LeftDown;
			infos3.opArea = new[] { opPos, size };
			infos3.onOpSucc = eventData =>
			{
				if (isOk == false)
				{
					isOk = true;
					Season2UIDeptTree.instance.nowGroups[0].AddDept();
				}
			};
			Ui_Guide.showGuide(infos3);
			while (!isOk)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(0.2f);
			isOk = false;
			size = new Vector3(75, 75);
			// Looks up the "dept_system_affairs" entry by id; the following step clicks it through
			// its onClickEvent.
			CreateDeptCanvasItem deptItem =
				AComCanvas<CreateDeptCanvas>.instance.itemsRoot.FindDept("dept_system_affairs");
			opPos =
				ChangePosWithSameScreenPos(deptItem.transform.position, Ui_Guide.rTransform);

			infos3 = new GuideInfos("ui_guide_msg_ghost_8");
			infos3.posType = GuidePos.LeftDown;
			infos3.opArea = new[] { opPos, size };
			infos3.onOpSucc = eventData =>
			{
				if (isOk == false)
				{
					isOk = true;
					deptItem.onClickEvent?.Invoke(deptItem);
				}
			};
			Ui_Guide.showGuide(infos3);
			while (!isOk)
			{
				yield return null;
			}

			opPos =
				ChangePosWithSameScreenPos(
					AComCanvas<CreateDeptCanvas>.instance.deptRequirePTxt.transform.position,
					Ui_Guide.rTransform);
			yield return new WaitForSecondsRealtime(1f);
			isOk = false;
			// The area is sized from the requirement text's preferred size: for example, 200 by 40
			// gives (130, 20).
			size = new Vector3(
				AComCanvas<CreateDeptCanvas>.instance.deptRequirePTxt.preferredWidth / 2f + 30f,
				AComCanvas<CreateDeptCanvas>.instance.deptRequirePTxt.preferredHeight / 2f);

			infos1 = new GuideInfos("ui_guide_msg_ghost_9");
			infos1.posType = GuidePos.LeftUp;
			infos1.opArea = new[] { opPos, size };
			infos1.onOpSucc = eventData => { isOk = true; };
			Ui_Guide.showGuide(infos1);
			while (!isOk)
			{
				yield return null;
			}

			opPos = ChangePosWithSameScreenPos(
				AComCanvas<CreateDeptCanvas>.instance.root.Find("okBtt").position,
				Ui_Guide.rTransform);
			yield return new WaitForSecondsRealtime(0.2f);
			isOk = false;
			size = new Vector3(250, 75);

			infos3 = new GuideInfos("ui_guide_msg_ghost_10");
			infos3.posType = GuidePos.LeftUp;
			infos3.opArea = new[] { opPos, size };
			infos3.onOpSucc = eventData =>
			{
				if (isOk == false)
				{
					isOk = true;
					AComCanvas<CreateDeptCanvas>.instance.OkBtt();
				}
			};
			Ui_Guide.showGuide(infos3);
			while (!isOk)
			{
				yield return null;
			}

			// The drag hint repeats until every free member has been placed. Each pass also waits
			// until no drag is in progress, so the count is checked only after a drop completes.
			while (Season2Data.Data.freeMembers.Count > 0)
			{
				yield return new WaitForSecondsRealtime(0.5f);
				isOk = false;
				size = new Vector3(75, 75);
				opPos =
					ChangePosWithSameScreenPos(UIFreeList.instance.nowItems[0].transform.position,
						Ui_Guide.rTransform) + Vector3.right * 0.04f;
				Vector3 opPos1 =
					ChangePosWithSameScreenPos(
						Season2UIDeptTree.instance.nowGroups[0].nowDepts[0].transform.position,
						Ui_Guide.rTransform);

				infos3 = new GuideInfos("ui_guide_msg_ghost_11");
				infos3.posType = GuidePos.LeftUp;
				infos3.opArea = new[] { opPos, size };
				infos3.onOpSucc = eventData => { isOk = true; };
				infos3.hintPos = new[] { opPos, opPos1 };
				Ui_Guide.showGuide(infos3);
				while (!isOk || UITreeDragTool.instance.dragingObj != null)
				{
					yield return null;
				}
			}

			yield return new WaitForSecondsRealtime(0.2f);

			AComCanvas<CommonDeptInfoCanvas>.instance.Show(
				Season2UIDeptTree.instance.nowGroups[0].nowDepts[0]
			);
			isOk = false;
			size = new Vector3(170, 70);
			opPos = AComCanvas<CommonDeptInfoCanvas>.instance.activeInfoPanel.expBar.transform.position +
			        Vector3.up * 0.01f;
			infos1 = new GuideInfos("ui_guide_msg_ghost_12");
			infos1.posType = GuidePos.LeftUp;
			infos1.opArea = new[] { opPos, size };
			infos1.onOpSucc = eventData => { isOk = true; };
			Ui_Guide.showGuide(infos1);
			while (!isOk)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(1f);

			isOk = false;
			size = new Vector3(110, 40);
			opPos = ChangePosWithSameScreenPos(moneyTrans.position, Ui_Guide.rTransform);
			infos1 = new GuideInfos("ui_guide_msg_ghost_13");
			infos1.posType = GuidePos.LeftCenter_Down;
			infos1.opArea = new[] { opPos, size };
			infos1.onOpSucc = eventData => { isOk = true; };
			Ui_Guide.showGuide(infos1);
			while (!isOk)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(0.2f);

			isOk = false;
			size = new Vector3(80, 40);
			opPos = ChangePosWithSameScreenPos(disputeTrans.position, Ui_Guide.rTransform);
			infos1 = new GuideInfos("ui_guide_msg_ghost_14");
			infos1.posType = GuidePos.LeftCenter_Down;
			infos1.opArea = new[] { opPos, size };
			infos1.onOpSucc = eventData => { isOk = true; };
			Ui_Guide.showGuide(infos1);
			while (!isOk)
			{
				yield return null;
			}

			yield return new WaitForSecondsRealtime(1f);

			isOk = false;

			Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_ghost_15")
			{
				posType = GuidePos.RightDown,
				opType = GuideOpType.NoOp,
				onOpSucc = eventData => { isOk = true; }
			});
			while (!isOk)
			{
				yield return null;
			}

			// The guide key is saved only after the last step, so an interrupted run starts over
			// next time.
			isInGuide = false;
			Game_SaveLoad.setGuideComplete("_hint_unlockGhost");
		}
		#endregion
		
		#region 引导训练
		public void CheckTrainGuide(DeptEntity entity)
		{
			// Starts the training guide when it is not yet complete and the department has no
			// trainee, provided free members exist. With no free members it returns without
			// marking anything, so a later call can still start it.
			if (!Game_SaveLoad.isGuideComplete("_guide_ghostTrain") && entity.trainingMember == null)
			{
				if (Season2Data.Data.freeMembers.Count <= 0)
				{
					return;
				}
				
				StartCoroutine(coTrainGuide());
				return;
			}

			// Reached when the guide is already complete or the department already has a trainee;
			// either way the key is set.
			Game_SaveLoad.setGuideComplete("_guide_ghostTrain");
		}

		public bool isInTrainGuide;

		private IEnumerator coTrainGuide()
		{
			isInGuide = true;
			isInTrainGuide = true;
            
			bool isOk = false;
			Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_ghostTrain_1")
			{
				posType = GuidePos.RightDown,
				opType = GuideOpType.NoOp,
				onOpSucc = eventData => { isOk = true; }
			});
			while (!isOk) { yield return null; }
			yield return new WaitForSecondsRealtime(1f);
			isOk = false;
			
			Vector3 size = new Vector3(75,75);
			Vector3 opPos = ChangePosWithSameScreenPos(AComCanvas<TrainDeptInfoCanvas>.instance.trainPoint.transform.position, Ui_Guide.rTransform);
			Vector3 opPos2 =
				ChangePosWithSameScreenPos(UIFreeList.instance.nowItems[0].transform.position, Ui_Guide.rTransform) + Vector3.right * 0.04f;
			Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_ghostTrain_2")
			{
				posType = GuidePos.LeftCenter_Up,
				opArea = new[]{ opPos2,size },
				onOpSucc = eventData => { isOk = true; },
				hintPos = new[]{ opPos2, opPos}
			});
			// As in the assignment loop, the step ends only after the click succeeds and no drag
			// remains in progress.
			while (!isOk || UITreeDragTool.instance.dragingObj != null) { yield return null; }
			yield return new WaitForSecondsRealtime(0.2f);
			isOk = false;
			
			Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_ghostTrain_3")
			{
				posType = GuidePos.LeftCenter_Up,
				opType = GuideOpType.NoOp,
				onOpSucc = eventData => { isOk = true; }
			});
			while (!isOk) { yield return null; }
			
			isInGuide = false;
			isInTrainGuide = false;
			Game_SaveLoad.setGuideComplete("_guide_ghostTrain");
		}
		#endregion
		
		/// <summary>
		/// 将相同屏幕坐标转换到uiroot坐标
		/// </summary>
		/// <param name="wFromPos">源世界坐标</param>
		/// <param name="to">目标</param>
		/// <returns></returns>
		private static Vector3 ChangePosWithSameScreenPos(Vector3 wFromPos, Transform to)
		{
			// Both conversions use the camera of the canvas at the target's root. Setting z to
			// that canvas's planeDistance moves the point along the same screen ray onto the
			// canvas plane, so it keeps its screen position.
			Canvas toCanvas = to.root.GetComponent<Canvas>();
			Vector3 sPos = toCanvas.worldCamera.WorldToScreenPoint(wFromPos);
			sPos.z = toCanvas.planeDistance;
			return toCanvas.worldCamera.ScreenToWorldPoint(sPos);
		}
	}
}
