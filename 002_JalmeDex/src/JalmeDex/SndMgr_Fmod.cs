/*
 * Keeps FMOD Studio event instances in a static table keyed by string, so replaying a key stops
 * and releases the instance it held before; calls without a key go to PlayOneShot and are not
 * tracked. Update, on the scene component, polls instances that have an end callback, releases the
 * stopped ones and then runs their callbacks. It also steps the fades queued by stop until the
 * volume reaches zero, then stops and releases those instances. IsQuit, set on application quit,
 * makes every static entry point return early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex {
	// 基于fmod的声音管理
	// 因为中间创建出来的event是指针，有闪退的风险，所以安全起见只能每次播放前创建，播放结束后销毁
	internal class FadeProc
	{
		public FMOD.Studio.EventInstance _sndInst;
		public float _fadeSpd;						// 淡出速度 1/s
		/// <summary>
		/// Starts at the volume the instance was playing at when the fade began.
		/// </summary>
		public float _curVol = 1;
	
		public FadeProc(FMOD.Studio.EventInstance sndInst, float fadeSpd)
		{
			_sndInst = sndInst;
			_fadeSpd = fadeSpd;
			// Reads the instance's present volume, so a sound already at 0.5 fades from 0.5.
			_sndInst.getVolume(out _curVol);
		}
	}

	public class SndMgr_Fmod : MonoBehaviour {
		/// <summary>
		/// Listener slot bound to this GameObject each time the component is enabled.
		/// </summary>
		[SerializeField] private int _useListenerIndex = 0;
		
		private static bool IsQuit = false;
		private static Dictionary<string, FMOD.Studio.EventInstance> _sndList = new Dictionary<string, FMOD.Studio.EventInstance>(128);
		/// <summary>
		/// 声音播放完毕回调
		/// </summary>
		private static Hashtable _actionOnEnd = new Hashtable(128);
		/// <summary>
		/// Keys gathered during a Hashtable walk and removed afterwards, because the Hashtable
		/// cannot be changed while it is being enumerated.
		/// </summary>
		private static List<String> _delList = new List<String>(32);
		/// <summary>
		/// Instances already taken out of _sndList that are fading out; only Update removes them.
		/// </summary>
		private static LinkedList<FadeProc> _fadeList = new LinkedList<FadeProc>();

		private void OnEnable()
		{
			IsQuit = false;
			FMODUnity.RuntimeUtils.EnforceLibraryOrder();
			FMODUnity.RuntimeManager.SetListenerLocation(_useListenerIndex, gameObject);
		}

		private void OnDisable()
		{
		}

		void OnApplicationQuit()
		{
			IsQuit = true;
		}
		
		// Update is called once per frame
		void Update () {
			if (IsQuit)
			{
				return;
			}

			// Only instances with a registered end callback are checked here; a stopped instance
			// without one stays in _sndList until its key is replayed or stopped.
			if (_actionOnEnd.Count > 0)
			{
				List<Action> endCalls = null;
				// playback state：2 已经停止
				foreach (DictionaryEntry kv in _actionOnEnd)
				{
					FMOD.Studio.EventInstance ei;
					if (_sndList.TryGetValue(kv.Key as string, out ei))
					{
						// An invalid handle has its callback dropped without running it.
						if (!ei.isValid())
						{
							// 报错，不处理
							_delList.Add(kv.Key as string);     // 无效的也要删除
							continue;
						}
						FMOD.Studio.PLAYBACK_STATE ps;
						ei.getPlaybackState(out ps);
						if (ps == FMOD.Studio.PLAYBACK_STATE.STOPPED)
						{
							ei.release();
							ei.clearHandle();
							if (endCalls == null)
							{
								endCalls = new List<Action>();
							}
							endCalls.Add(kv.Value as Action);
							_delList.Add(kv.Key as string);
						}
					}
				}

				if (_delList.Count > 0)
				{
					foreach (string key in _delList)
					{
						_actionOnEnd.Remove(key);
					}
					_delList.Clear();
				}

				// Callbacks run after the removals, so a callback can start new sounds under the
				// same key without disturbing the loop above.
				if (endCalls != null)
				{
					foreach (Action a in endCalls)
					{
						a.Invoke();
					}
				}
			}

			{
				// Walks the fade list by hand, taking Next before any removal so removing the
				// current node does not end the walk.
				var node = _fadeList.First;
				while (node != null)
				{
					var curNode = node;
					var fp = curNode.Value;
					node = node.Next;
					
					if (fp._sndInst.isValid())
					{
						if (fp._curVol > 0)
						{
							// Volume falls by speed × frame time: a 0.6 s fade gives a speed of
							// about 1.67 per second, so volume 1 reaches 0 after about 0.6 s. The
							// instance is stopped and released on the frame after the volume
							// reaches 0 or below.
							fp._curVol -= fp._fadeSpd * Time.smoothDeltaTime;
							fp._sndInst.setVolume(fp._curVol);
						}
						else
						{
							fp._sndInst.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
							fp._sndInst.release();
							fp._sndInst.clearHandle();
							_fadeList.Remove(curNode);
						}
					}
					else
					{
						_fadeList.Remove(curNode);
						CommonCode.Ex.log("fade error");
					}
				}			
			}
		}
	
		/// <summary>
		/// 播放声音
		/// </summary>
		/// <param name="key">存键</param>
		/// <param name="audioPath">给予fmod系统创建声音的路径</param>
		/// <param name="pos">是否播放位置</param>
		/// <param name="onEnd">回调</param>
		/// <returns></returns>
		public static void play(string key, string audioPath, Vector3 pos = default(Vector3), Action onEnd = null) {
			if (IsQuit)
			{
				return;
			}

			if (CommonCode.Ex.isNull(audioPath)) {
				return;
			}
			// 先检查是否存在，避免错误的创建、生成内建声音
			if (!audioPath.StartsWith("{")) {
				// Paths starting with '{' skip this lookup. Other paths that FMOD reports as not
				// found call onEnd at once and play nothing, so callers waiting on onEnd are not
				// left hanging.
				FMOD.GUID id = new FMOD.GUID(Guid.Empty);
				if (FMODUnity.RuntimeManager.StudioSystem.lookupID(audioPath, out id) == FMOD.RESULT.ERR_EVENT_NOTFOUND) {
					if (onEnd != null) {
						onEnd();
					}
					return;
				}
			}

			// Keyless sounds play once at pos and are never tracked; onEnd is not registered for
			// them.
			if (CommonCode.Ex.isNull(key)) {
				{
					FMODUnity.RuntimeManager.PlayOneShot(audioPath, pos);
					return;
				}
			}

			FMOD.Studio.EventInstance sndInstance;
			// The earlier instance under the same key is stopped and released before the new one
			// is created, so each key maps to one instance.
			if (_sndList.TryGetValue(key, out sndInstance)) {
				if (sndInstance.isValid()) {
					sndInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
					sndInstance.release();
					sndInstance.clearHandle();
				}
			}

			sndInstance = FMODUnity.RuntimeManager.CreateInstance(audioPath);
            sndInstance.start();				// 与PlayOneShot只能二选一,重复调用也不会多次播放

			// The callback is stored only when given; Update runs it once the instance reports
			// STOPPED.
			if (onEnd != null) {
				_actionOnEnd[key] = onEnd;
			}
			_sndList[key] = sndInstance;
		}
		
		/// <summary>
		/// 是否在播放声音
		/// </summary>
		public static bool isPlaying(string key) {
			// A key counts as playing until its instance reports STOPPED; that includes a paused
			// instance.
			if (IsQuit)
			{
				return false;
			}
			FMOD.Studio.EventInstance sndInst;
			if (!_sndList.TryGetValue(key, out sndInst)) {
				return false;
			}
			if (!sndInst.isValid()) {
				return false;
			}
			FMOD.Studio.PLAYBACK_STATE ps;
			sndInst.getPlaybackState(out ps);
			return ps != FMOD.Studio.PLAYBACK_STATE.STOPPED;
		}
		
		/// <summary>
		/// 暂停声音
		/// </summary>
		public static void pasue(string key, bool bPause) {
			if (IsQuit)
			{
				return;
			}
			FMOD.Studio.EventInstance sndInst;
			if (!_sndList.TryGetValue(key, out sndInst)) {
				return;
			}
			
			sndInst.setPaused(bPause);
		}
		
		/// <summary>
		/// 声音大小
		/// </summary>
		public static void volume(string key, float val) {
			if (IsQuit)
			{
				return;
			}
			FMOD.Studio.EventInstance sndInst;
			if (!_sndList.TryGetValue(key, out sndInst)) {
				return;
			}
			
			sndInst.setVolume(val);
		}

		/// <summary>
		/// An untracked key, like a quit application, reads as volume 0.
		/// </summary>
		public static float getVolume(string key)
		{
			if (IsQuit)
			{
				return 0;
			}
			FMOD.Studio.EventInstance sndInst;
			if (!_sndList.TryGetValue(key, out sndInst))
			{
				return 0;
			}

			float val = 0;
			sndInst.getVolume(out val);
			return val;
		}

		/// <summary>
		/// 停止
		/// </summary>
		public static void stop(string key, float fadeTime) {
			if (IsQuit)
			{
				return;
			}
			FMOD.Studio.EventInstance sndInst;
			// A null key stops and releases every tracked instance and drops all callbacks without
			// running them; fades already queued go on.
			if (key.isNull()) {
				// 全部关闭
				foreach (var kv in _sndList) {
					if (kv.Value.isValid()) {
						kv.Value.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
						kv.Value.release();
						kv.Value.clearHandle();
					}
				}
				_sndList.Clear();
				_actionOnEnd.Clear();
			} else {
				if (_sndList.TryGetValue(key, out sndInst)) {
					// fadeTime above 0.01 s hands the instance to a FadeProc at speed 1/fadeTime
					// (0.5 s gives 2 per second). The key and its callback are dropped at once, so
					// the callback never runs and a new play under the key leaves the fading
					// instance alone. The default -1 from fmod_stop stops at once.
					if (fadeTime > 0.01f) {
						// 放入淡出队列中
						var fp = new FadeProc(sndInst, (1f / fadeTime));
						_fadeList.AddLast(fp);	// 放入淡出队列
						_sndList.Remove(key);
						_actionOnEnd.Remove(key);
					} else {
						if (sndInst.isValid()) {
							sndInst.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
							sndInst.release();
							sndInst.clearHandle();
							_sndList.Remove(key);
							_actionOnEnd.Remove(key);
						} else {
							_sndList.Remove(key);
							_actionOnEnd.Remove(key);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// 统一设置除了bgm之外的所有声音
		/// </summary>
		public static void volumeAllSnd(float vol) {
			// Only instances already in the table are changed, and invalid handles are skipped.
			if (IsQuit)
			{
				return;
			}
			foreach (var kv in _sndList) {
				if (kv.Key == "bgm") {
					continue;
				}
				FMOD.Studio.EventInstance si = kv.Value;
				
				if (si.isValid()) {
					si.setVolume(vol);
				}
			}
		}
		
		/// <summary>
		/// 停掉管理的声音
		/// </summary>
		public static void stopAllAudio() {
			// Stops every tracked instance except "bgm" but leaves the entries in _sndList; Update
			// releases those that have a callback once they report STOPPED.
			if (IsQuit)
			{
				return;
			}
			foreach (var kv in _sndList) {
				if (kv.Key == "bgm") {
					continue;
				}
				FMOD.Studio.EventInstance si = kv.Value;
				
				if (si.isValid()) {
					si.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
				}
			}
		}
	}
}
