/*
 * Shows battle event icons. Callers add keys with addEvt and set statuses with SetEventStatus.
 * refreshState maps keys in order onto the _evtImages slots, takes each icon from the Ui_Battle
 * level config with the same key, and greys out slots whose status is true. The enabled instance
 * is published through Glb, and enabling also refreshes. Slots for the gold and gem monster events
 * get a marker userdata; showTimeUp attaches the countdown to the first marked slot. evtComplete
 * treats every key without a status as done.
 */
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using CSText = System.Text;
using UnityAnimator = UnityEngine.Animator;

using UnityObject = UnityEngine.Object;
using UILayer = UnityEngine.LayerMask;

/// UGUI 用于显示事件的状态的脚本
[Serializable]
public class Ui_Battle_evtState : MonoBehaviour {
    [SerializeField]
    Image[] _evtImages;
    /// <summary>
    /// Returns the live dictionary, so callers can change it directly.
    /// </summary>
    public Dictionary<string, bool> eventStatusMap {
        get { return _evtStatusMap; }
    }
    public List<string> evtKeys {
        get { return _evtKeys; }
    }
    /// <summary>
    /// Fetched lazily from Glb in refreshState and kept afterwards.
    /// </summary>
    private JalmeDex.Ui_Battle ui_bt;
    private List<string> _evtKeys = new List<string>();
    private Dictionary<string, bool> _evtStatusMap = new Dictionary<string, bool>();

    private void OnEnable() {
        Glb<Ui_Battle_evtState>.Inst = this;
        refreshState();
    }
    private void OnDisable() {
        Glb<Ui_Battle_evtState>.Inst = null;
    }
    /// <summary>
    /// 清空状态
    /// </summary>
    public void clearEvts() {
        // Clears keys and statuses, hides the countdown, then hides every slot through
        // refreshState.
        _evtStatusMap.Clear();
        _evtKeys.Clear();
        clearShow();
        refreshState();
    }
    public void SetEventStatus(string key, bool value) {
        // Overwrites any earlier value. It does not add the key to _evtKeys and does not redraw.
        _evtStatusMap[key] = value;
    }

    public void addEvt(string key) {
        // Duplicates are ignored, so each key holds one slot. Adding does not redraw.
        if (!_evtKeys.Contains(key))
            _evtKeys.Add(key);
    }
    public void DeleteEvt(string key)
    {
        // Later keys move down one slot on the next refreshState.
        _evtKeys.Remove(key);
        _evtStatusMap.Remove(key);
    }
    public void refreshState() {
        if (ui_bt == null) {
            ui_bt = Glb<JalmeDex.Ui_Battle>.Inst;
        }
        // Without a battle UI nothing is redrawn, and the slots keep their previous state.
        if (ui_bt == null) return;
        JalmeDex.LevelContentCfg[] lCfgs = ui_bt.rLevelContentCfgs;

        for (int i = 0; i < _evtImages.Length; ++i) {
            if (i < _evtKeys.Count) {
                _evtImages[i].gameObject.to(true);
                // The slot sprite comes from the config whose _key equals this slot's key.
                var val = lCfgs.find(it => it._key == _evtKeys[i]);
                _evtImages[i].sprite = val._icon;
                // Marks these two event slots so showTimeUp can find them. Every other slot gets
                // an empty marker, which clears any marker left from before.
                if (val._key == "event_mon_gold" || val._key == "event_mon_gem")
                {
                    _evtImages[i].gameObject.setUserdata("fuck");
                }
                else
                {
                    _evtImages[i].gameObject.setUserdata("");
                }
            } else {
                _evtImages[i].gameObject.to(false);
            }
        }
        // Indexes _evtImages by key position; keys beyond the image count are skipped.
        for (int i = 0; i < _evtKeys.Count && i < _evtImages.Length; ++i) {
            string str = _evtKeys[i];
            if (_evtStatusMap.ContainsKey(str)) {
                if (_evtStatusMap[str]) {
                    // true means done and shows the icon at 30% grey. false, or no entry, shows it
                    // white.
                    _evtImages[i].color = new Color(0.3f, 0.3f, 0.3f);
                } else {
                    _evtImages[i].color = Color.white;
                }
            } else {
                _evtImages[i].color = Color.white;
            }
        }

    }
    public void evtComplete() {
        // Keys beyond the image count still get a status here, but they have no slot to colour.
        for (int i = 0; i < _evtKeys.Count; ++i) {
            string str = _evtKeys[i];
            if (_evtStatusMap.ContainsKey(str)) {
                if (i >= _evtImages.Length) continue;
                if (_evtStatusMap[str]) {
                    _evtImages[i].color = new Color(0.3f, 0.3f, 0.3f);
                } else {
                    _evtImages[i].color = Color.white;
                }
            } else {
                // A key with no status is recorded as completed.
                _evtStatusMap[str] = true;
                if (i < _evtImages.Length)
                    _evtImages[i].color = new Color(0.3f, 0.3f, 0.3f);
            }
        }

    }
    [SerializeField]
    RectTransform _timeUpFrame;
    [SerializeField]
    Text _timeUpVal;
    IEnumerator updateState() {
        // Ends at once if there are no keys when it starts. Otherwise it recolours every second
        // until the coroutine is stopped. Keys without a status ask
        // Game_SaveLoad.isPresetContentEnd for the current level.
        if (_evtKeys.Count < 1) yield break;
        while (true) {
            for (int i = 0; i < _evtKeys.Count; ++i) {
                string str = _evtKeys[i];
                if (_evtStatusMap.ContainsKey(str)) {
                    if (_evtStatusMap[str]) {
                        _evtImages[i].color = new Color(0.3f, 0.3f, 0.3f);
                    } else {
                        _evtImages[i].color = Color.white;
                    }
                } else {
                    if (JalmeDex.Game_SaveLoad.isPresetContentEnd(JalmeDex.Game_Level.rwInst.rData._id, _evtKeys[i])) {
                        _evtImages[i].color = new Color(0.3f, 0.3f, 0.3f);
                    } else {
                        _evtImages[i].color = Color.white;
                    }
                }
            }
            yield return new WaitForSeconds(1);
        }
    }
    public void showTimeUp(float timeLeft = 0, bool flash = false)
    {
        // Zero or negative time hides the countdown through clearShow.
        if (timeLeft > 0)
        {
            RectTransform _evtMountPoint = null;
            foreach (Image i in _evtImages)
            { 
                var _evtMountPoint_id = i.gameObject.getUserdata<string>(0, null);
                if(_evtMountPoint_id== "fuck")
                {
                    _evtMountPoint = i.rectTransform;
                    break;
                }
            }
            // With no marked slot, nothing is shown.
            if(_evtMountPoint== null)
                return;
            _timeUpFrame.gameObject.to(true);
            // Reparents only when moving to a different slot, so the (16, -80) offset is set once
            // per move.
            if (_timeUpFrame.parent != _evtMountPoint)
            {
                _timeUpFrame.SetParent(_evtMountPoint);
                _timeUpFrame.anchoredPosition = new Vector2(16, -80);
            }
            TimeSpan timeSpan = TimeSpan.FromSeconds(timeLeft);
            // For example, 125.7 seconds gives 02:05. Minutes are not capped at 59, so 3700
            // seconds gives 61:40.
            _timeUpVal.textSet(string.Format("{0:#00}:{1:#00}", (int)timeSpan.TotalMinutes, timeSpan.Seconds));
            TweenColor_uGui comp = _timeUpVal.GetComponent<TweenColor_uGui>();
            // Restarts the colour tween only when a flash is requested and the tween is not
            // already running.
            if (flash && comp != null && !comp.enabled)
            {
                comp.replay();
            }
        }
        else
        {
            clearShow();
        }
    }
    private void clearShow()
    {
        TweenColor_uGui comp = _timeUpVal.GetComponent<TweenColor_uGui>();
        // Stops a running flash and restores the text colour to #f3f0e2.
        if (comp != null && comp.enabled)
        {
            comp.enabled = false;
            _timeUpVal.color = "#f3f0e2".strColor();
        }

        _timeUpFrame.gameObject.to(false);
    }
}
