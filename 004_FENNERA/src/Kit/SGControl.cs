/*
 * Base class for controls that adds event listeners and a Normal/Highlighted/Selected state to
 * SGView. Touch overrides move the state and then fire TouchDown, TouchDrag, TouchUpInside or
 * TouchUpOutside to listeners registered for that event. Subclasses fire ValueChange through
 * PostValueChange. T is the concrete subclass, so each listener gets a typed reference to the
 * control. Selected is sticky: touches never leave or enter it, and only IsSelected changes it.
 */
using System;
using System.Collections.Generic;
using FENNERA.Kit.Event;

namespace FENNERA.Kit {
	/// <summary>
	/// 所有控件的基类（事件处理部分）
	/// </summary>
	public class SGControl<T>: SGView where T : SGControl<T> {
		public SGControl(SGRect frame = default): base(frame) {

		}

		/// <summary>
		/// Touch overrides read this field directly but always write through State, so an override
		/// of State sees every change.
		/// </summary>
		SGControlState state = SGControlState.Normal;

		protected void PostValueChange() {
			HandleListeners(SGControlEvent.ValueChange);
		}

		/// <summary>
		/// Listeners for each event, in registration order. Registering the same delegate twice
		/// adds it twice, so it runs twice. List.Remove drops only its first occurrence.
		/// </summary>
		Dictionary<SGControlEvent, List<Action<T>>> registedCache = new Dictionary<SGControlEvent, List<Action<T>>>();

		protected virtual void HandleListeners(SGControlEvent controlEvent) {
			if (registedCache.ContainsKey(controlEvent)) {
                // ToArray takes a snapshot, so a listener that registers or removes listeners
                // during dispatch doesn't modify the list being enumerated, which would throw.
                foreach (var action in registedCache[controlEvent].ToArray())
                {
                    action((T)this);
                }
			}
		}

		protected virtual SGControlState State {
			get {
				return state;
			}
			set {
				state = value;
			}
		}

		/// <summary>
		/// 是否处于选择状态（如果是的话，Touch的点击事件转化状态的改变将不生效）
		/// </summary>
		/// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
		public virtual bool IsSelected {
			get {
				return state == SGControlState.Selected;
			}
			set {
				// Setting true enters Selected from any state, including Highlighted.
				if (value) {
					State = SGControlState.Selected;
				} else{
					if (state == SGControlState.Selected) {
						// Clearing selection goes through State, so a subclass override of State
						// is told of this change; it also leaves Highlighted alone.
						State = SGControlState.Normal;
					}
				}
			}
		}

		public void RegisterControlEvent(SGControlEvent controlEvent, Action<T> action) {
			// The list for an event is created on its first registration and is kept even after
			// RemoveAllControlEvent empties it.
			if (!registedCache.ContainsKey(controlEvent)) {
				registedCache.Add(controlEvent, new List<Action<T>>());
			}
			registedCache[controlEvent].Add(action);
		}

		public void RemoveControlEvent(SGControlEvent controlEvent, Action<T> action) {
			if (registedCache.ContainsKey(controlEvent)) {
				registedCache[controlEvent].Remove(action);
			}
		}

		public void RemoveAllControlEvent(SGControlEvent controlEvent) {
			if (registedCache.ContainsKey(controlEvent)) {
                registedCache[controlEvent].Clear();
			}
		}

		#region override

		public override void TouchesBegan(SGPoint point, SGPoint localPoint) {
			if (state != SGControlState.Selected) {
				State = SGControlState.Highlighted;
			}
			HandleListeners(SGControlEvent.TouchDown);
		}

		public override void TouchesMoved(SGPoint point, SGPoint localPoint) {
			if (state != SGControlState.Selected) {
				// Bounds are inclusive: with Width 100, X = 100 counts as inside and X = 100.5 as
				// outside.
				var isInside = localPoint.X >= 0 && localPoint.X <= this.Width && localPoint.Y >= 0 && localPoint.Y <= Height;
				State = isInside ? SGControlState.Highlighted : SGControlState.Normal;
			}
			HandleListeners(SGControlEvent.TouchDrag);
		}

		public override void TouchesEnded(SGPoint point, SGPoint localPoint) {
			if (state != SGControlState.Selected) {
				State = SGControlState.Normal;
			}
			// This is evaluated even while Selected, so the up event is reported whatever the
			// state.
			var isInside = localPoint.X >= 0 && localPoint.X <= this.Width && localPoint.Y >= 0 && localPoint.Y <= Height;
			HandleListeners(isInside ? SGControlEvent.TouchUpInside : SGControlEvent.TouchUpOutside);
		}
		#endregion
	}
}
