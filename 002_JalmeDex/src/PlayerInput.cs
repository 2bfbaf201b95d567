/*
 * Singleton that owns the Rewired system player's input. It builds one InputButton per
 * EInputAction, forwards every Rewired input event to all of them, and turns map categories on or
 * off using per-category request counts. If Rewired is not ready in Awake, the instance stays
 * inert: Q hands out an inert button, and Enable and Disable do nothing. The Exit action is wired
 * to close the most recent UI.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Shimmer;
using Shimmer.Interface;
using JalmeDex;
using Debug = UnityEngine.Debug;

public class PlayerInput : Shimmer.Singleton<PlayerInput>, IAwake, IDestroy, IUpdate, IStart
{
	private   Player                         _player;
	private   Dictionary<EInputAction, InputButton> _buttonDict;
	private   string                         _currentCategory;
	// key为类目名称, value为开启类目中界面的数量 为0时关闭
	private Dictionary<string, int> _enableDict;

	// 在 Rewired 初始化完成前返回的哨兵按键，永远不会触发任何事件
	private static readonly InputButton _dummyButton = new InputButton(null, EInputAction.None);

	public bool IsReady { get; private set; }

	public void Awake()
	{
		_enableDict   = new Dictionary<string, int>();
		_buttonDict = new Dictionary<EInputAction, InputButton>();

		// 检查 Rewired 是否已初始化（需要在菜单场景创建 RewiredInput GameObject）
		if (!ReInput.isReady)
		{
			Debug.LogWarning("[PlayerInput] Rewired 未初始化，跳过键盘输入功能");
			IsReady = false;
			return;
		}

		IsReady = true;
		_player = Rewired.ReInput.players.GetSystemPlayer();
		// Every enum value gets a button, including None, so once the instance is ready Q finds
		// any defined action.
		foreach (EInputAction ea in Enum.GetValues(typeof(EInputAction)))
		{
			_buttonDict.Add(ea, new InputButton(_player, ea));
		}

		// All maps start off, then Exit is enabled with a count of 1, so Exit works before any UI
		// enables its own category.
		_player.controllers.maps.SetAllMapsEnabled(false);
		Enable(ConstCategory.Exit);
		_player.AddInputEventDelegate(HandleEventAction, UpdateLoopType.Update);
		Q(EInputAction.Exit).DownEvent += CloseUI;
		
		// On builds other than STClient_Native, all maps are switched off again, including Exit,
		// while the counts in _enableDict stay as they are.
		if (Vals.Inst._versionType._curVersion != versionType.STClient_Native)
		{
			_player.controllers.maps.SetAllMapsEnabled(false);
		}
	}

	public override void Destroy()
	{
		// Cleanup runs only when Awake finished with Rewired ready, and it undoes Awake's
		// subscriptions.
		if (IsReady && _player != null)
		{
			Q(EInputAction.Exit).DownEvent -= CloseUI;
			_player.RemoveInputEventDelegate(HandleEventAction);
			_player.controllers.maps.SetAllMapsEnabled(false);
		}
		base.Destroy();
	}

	public void Init()
	{
	}

	public void Start()
	{
	}

	public void Update(float deltaTime)
	{
	}

	public InputButton Q(EInputAction action)
	{
		// Before Rewired is ready, one shared inert button is returned so callers can subscribe
		// without null checks. Its events never fire, because HandleEventAction only updates
		// buttons in _buttonDict.
		if (!IsReady || _buttonDict == null || _buttonDict.Count == 0)
			return _dummyButton;

		if (_buttonDict.TryGetValue(action, out var button))
		{
			return button;
		}

		throw new Exception("没有找到对应的行为: " + action);
	}

	public void Enable(string categoryName)
	{
		if (!IsReady) return;
		if (!_enableDict.ContainsKey(categoryName))
		{
			_enableDict.Add(categoryName, 0);
		}

		// Requests are counted: two Enable calls followed by one Disable leave the count at 1, so
		// the category stays on.
		_enableDict[categoryName] += 1;
		_player.controllers.maps.SetMapsEnabled(_enableDict[categoryName]> 0, categoryName);
	}

	public void Disable(string categoryName)
	{
		if (!IsReady) return;
		if (!_enableDict.ContainsKey(categoryName))
		{
			_enableDict.Add(categoryName, 0);
		}

		// The count is clamped at 0, so extra Disable calls cannot push it negative and a single
		// later Enable turns the category back on.
		_enableDict[categoryName] = UnityEngine.Mathf.Max(_enableDict[categoryName] - 1 , 0);
		_player.controllers.maps.SetMapsEnabled(_enableDict[categoryName]> 0, categoryName);
	}

	/// <summary>
	/// Adds one request to the named category and removes one from each other listed category.
	/// Other callers' requests on those categories are decremented rather than cleared. A name that
	/// is not in CategoryList is not enabled at all.
	/// </summary>
	public void EnableAndDisableOther(string categoryName)
	{
		foreach (string ca in ConstCategory.CategoryList)
		{
			if (ca.Equals(categoryName))
			{
				Enable(ca);
			}
			else
			{
				Disable(ca);
			}
		}
	}

	private void HandleEventAction(InputActionEventData data)
	{
		// Every button sees every event; each InputButton filters by its own action ID.
		foreach (var p in _buttonDict)
		{
			p.Value.Update(data);
		}
	}

	private void CloseUI()
	{
		// During a guide, the Exit press is also broadcast as a KeyBoard notification before the
		// last UI is closed.
		if (Ui_Guide.isInGuide())
		{
			Shimmer.Singleton<Shimmer.NotifyManager>.I.Call(ENotify.KeyBoard, EInputAction.Exit);
		}
		Game_SaveLoad.CloseLastUI();
	}
}
