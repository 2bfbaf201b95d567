/*
 * Keeps battle-UI notification state in a single component that is created on first use: a
 * replaceable task list, a set of gift tags, and, for each marker kind, a list of menu functions
 * that carry that marker. Most mutators raise their matching Action so that listeners can read the
 * state again through hasTask, hasGift, FindMenuState or GetMenuState. RemoveGift changes the tags
 * without raising onNewGiftEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Vals_Task;

namespace JalmeDex
{
    public class BattleUiEventManager : MonoBehaviour
    {
        private static BattleUiEventManager _inst;

        public static BattleUiEventManager Inst
        {
            get
            {
                // Unity's overloaded equality treats a destroyed component as null, so a destroyed
                // instance is replaced by a new GameObject rather than returned.
                if (_inst == null)
                {
                    GameObject newObj = new GameObject("BattleUiEventManager");
                    _inst = newObj.AddComponent<BattleUiEventManager>();
                }
                return _inst;
            }
        }

        #region TaskEvent
        private List<TaskCfg> _taskList = new List<TaskCfg>();
        public System.Action onNewTaskEvent;
        public bool hasTask => _taskList.Count > 0;
        /// <summary>
        /// Copies the items instead of keeping the caller's list, so later edits to that list are
        /// not seen here. The event fires even when the new list is empty. A null argument throws
        /// in AddRange after the old tasks were already cleared.
        /// </summary>
        public void SetTaskList(List<TaskCfg> taskList)
        {
            _taskList.Clear();
            _taskList.AddRange(taskList);

            onNewTaskEvent?.Invoke();
        }
        #endregion

        #region NewGiftEvent
        private List<string> _giftTagList = new List<string>();
        public System.Action onNewGiftEvent;
        public bool hasGift => _giftTagList.Count > 0;
        /// <summary>
        /// A duplicate tag returns early, so onNewGiftEvent fires only when a tag is actually
        /// added.
        /// </summary>
        public void AddGift(string tag)
        {
            if (_giftTagList.Contains(tag))
                return;

            _giftTagList.Add(tag);
            onNewGiftEvent?.Invoke();
        }
        public void RemoveGift(string tag)
        {
            if (_giftTagList.Contains(tag))
                _giftTagList.Remove(tag);
        }
        #endregion

        #region MenuStateEvent
        public enum eMenuEventState
        {
            none,           //排除預設值
            redDot,         //紅點
            exclamationPoint,   //驚嘆號
        }

        private Dictionary<eMenuEventState, List<eMenuFunctionType>> _menuEvent = new Dictionary<eMenuEventState, List<eMenuFunctionType>>();

        public System.Action onUpdateMenuState;
        /// <summary>
        /// The none marker is rejected and never stored. A marker's list is created the first time
        /// it is used, and the event fires only when a function is actually added.
        /// </summary>
        public void AddMenuState(eMenuEventState state, eMenuFunctionType menuFunctionType)
        {
            if (state == eMenuEventState.none)
                return;

            if (!_menuEvent.ContainsKey(state))
                _menuEvent.Add(state, new List<eMenuFunctionType>());

            if (_menuEvent[state].Contains(menuFunctionType))
                return;

            _menuEvent[state].Add(menuFunctionType);
            onUpdateMenuState?.Invoke();
        }
        /// <summary>
        /// Nothing happens, and no event fires, unless the marker list exists and holds the
        /// function. An emptied list stays in the dictionary.
        /// </summary>
        public void RemoveMenuState(eMenuEventState state, eMenuFunctionType menuFunctionType)
        {
            if (state == eMenuEventState.none)
                return;

            if (!_menuEvent.ContainsKey(state))
                return;
            if (!_menuEvent[state].Contains(menuFunctionType))
                return;

            _menuEvent[state].Remove(menuFunctionType);
            onUpdateMenuState?.Invoke();
        }
        /// <summary>
        /// Walks the enum values in declaration order, so the result comes back ordered redDot then
        /// exclamationPoint. The result is an empty array when the function has no marker.
        /// </summary>
        public eMenuEventState[] FindMenuState(eMenuFunctionType menuFunctionType)
        {
            List<eMenuEventState> events = new List<eMenuEventState>();
            foreach (eMenuEventState key in Enum.GetValues(typeof(eMenuEventState)))
            {
                if (_menuEvent.ContainsKey(key) &&
                    _menuEvent[key].Contains(menuFunctionType))
                {
                    events.Add(key);
                }
            }
            return events.ToArray();
        }
        /// <summary>
        /// Returns the stored list itself, so callers that change it change this manager's state
        /// without raising an event. The result is null only for a marker that was never added. A
        /// marker whose functions were all removed returns an empty list.
        /// </summary>
        public List<eMenuFunctionType> GetMenuState(eMenuEventState state)
        {
            if (_menuEvent.ContainsKey(state))
                return _menuEvent[state];

            return null;
        }
        #endregion
    }

}
