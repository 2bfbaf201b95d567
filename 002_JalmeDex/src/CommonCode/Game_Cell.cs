/*
 * Links cells into a two-way notification network and sends messages across it. `connect` and
 * `depart` add or remove each cell from the other's receiver list. A `notify` on one cell then
 * reaches its neighbours through `onMsg`. When the global `Glb.IsExistSubstitute` flag is set,
 * delivery goes to the overridable `DealNotify` instead. Otherwise `RealNotify` lets a transform
 * registered for the message ID rewrite the arguments once, then passes the same array to every
 * receiver in the order they were added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CommonCode {
	public abstract class Game_Cell : MonoBehaviour {
		#region static func

		/// <summary>
		/// Links both ways; `addCell` skips duplicates, so calling `connect` twice still leaves one
		/// entry on each side.
		/// </summary>
		public static void connect(Game_Cell cell_1, Game_Cell cell_2) {
			cell_1.addCell( cell_2 );
			cell_2.addCell( cell_1 );
		}

		public static void depart(Game_Cell cell_1, Game_Cell cell_2) {
			cell_1.removeCell( cell_2 );
			cell_2.removeCell( cell_1 );
		}
		#endregion

		#region initialize

		/// <summary>
		/// Only `addCell` creates the list, so the other members treat a null list as having no
		/// receivers.
		/// </summary>
		private void init() {
			if (_notifyList == null) {
				_notifyList = new LinkedList<Game_Cell>();
			}
		}

		private LinkedList<Game_Cell> _notifyList = null;
		/// <summary>
		/// Maps a message ID (the first `notify` argument) to a function that returns the
		/// replacement argument array.
		/// </summary>
		protected Dictionary<string, Func<object[], object[]>> _onChangeMsgEventDic;
		#endregion

		#region member func
		public void addCell(Game_Cell receiver) {
			init();
			if (_notifyList.Contains( receiver )) return;
			_notifyList.AddLast( receiver );
		}

		public void removeCell(Game_Cell receiver) {
			if (_notifyList == null) { return; }
			_notifyList.Remove( receiver );
		}

		public bool containCell(Game_Cell receiver) {
			if (_notifyList == null) { return false; }
			return _notifyList.Contains( receiver );
		}

		public void notify(params object[] rawData) {
			if (_notifyList == null) { return; }
			// With no receivers nothing runs, including `DealNotify` and the message transform.
			if (_notifyList.Count == 0) { return; }
			// In substitute mode delivery is left entirely to `DealNotify`, which does nothing
			// unless overridden; an override can call `RealNotify` to pass the message on.
			if (Glb.IsExistSubstitute) {
				DealNotify(rawData);
				return;
			}

			RealNotify(rawData);
		}

		/// <summary> 替代通知/重写 先处理通知，自己决定是否往下或者替换 </summary>
		public virtual void DealNotify(params object[] rawData) { }

		/// <summary>
		/// Reads `_notifyList` without a null check, so a direct call needs at least one prior
		/// `addCell`.
		/// </summary>
		public void RealNotify(params object[] rawData) {
			var cell = _notifyList.First;
			rawData = ChangeEventMsg(rawData);

			while (cell != null) {
				var d = cell.Value;
				// Moving to `Next` before calling `onMsg` lets the current receiver be removed
				// (e.g. by `depart`) during delivery without stopping the walk.
				cell = cell.Next;
				d.onMsg(rawData);
			}
		}

		protected object[] ChangeEventMsg(params object[] rawData) {
			// Example: `notify("hp", 5)` looks up the transform under `"hp"`; with no match, or no
			// dictionary, the array comes back unchanged.
			var msgID = Ex.getVal<string>( rawData, 0, "msg_generic" );
			if (_onChangeMsgEventDic != null && _onChangeMsgEventDic.ContainsKey( msgID )) {
				return _onChangeMsgEventDic[msgID]( rawData );
			}
			return rawData;
		}


		/// <summary>
		/// 注册监听消息修改事件
		/// </summary>
		/// <param name="key">消息类型字符串</param>
		/// <param name="onEvent">处理修改类型的事件</param>
		public void RegisterChangeMsgEvent(string key, Func<object[], object[]> onEvent) {
			if (_onChangeMsgEventDic == null) {
				_onChangeMsgEventDic = new Dictionary<string, Func<object[], object[]>>();
			}
			// Only one transform per key is kept: a second registration replaces the first and
			// logs an error.
			if (_onChangeMsgEventDic.ContainsKey( key )) {
				_onChangeMsgEventDic[key] = onEvent;
				Debug.LogError( "修改 notify 参数的监听存在多条，可能会造成异常表现！请注意！" );
			} else {
				_onChangeMsgEventDic.Add( key, onEvent );
			}
		}

		/// <summary>
		/// 反注册监听消息修改事件
		/// </summary>
		/// <param name="key">消息类型字符串</param>
		/// <param name="onEvent">处理修改类型的事件</param>
		public void UnRegisterChangeMsgEvent(string key, Func<object[], object[]> onEvent) {
			if (_onChangeMsgEventDic == null) { return; }
			// Removes by key only; `onEvent` is not compared, so whatever is registered under
			// `key` is dropped.
			if (_onChangeMsgEventDic.ContainsKey( key )) {
				_onChangeMsgEventDic.Remove( key );
			}
		}

		/// <summary>
		/// 接收消息
		/// </summary>
		/// <param name="rawData"></param>
		public virtual object onMsg(params object[] rawData) {
			// The default receiver ignores messages; `RealNotify` discards the return value in any
			// case.
			return null;
		}
		#endregion
	}
}
