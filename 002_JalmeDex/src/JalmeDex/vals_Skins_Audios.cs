/*
 * Maps skin suits to replacement sound names and plays a suit-specific box-opening sound.
 * getReplaceAudio builds a static lookup on its first call, keyed by suit name joined to the
 * original sound name. It returns the replacement, or the original when none is found. The lookup
 * is dropped whenever Inst loads the asset again, so it is rebuilt from the newly loaded data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using CommonCode;
using FMODUnity;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// @Summary: 替换配置，有些皮肤需要一些音频的替换，这里是替换的配置
	/// </summary>
	[CreateAssetMenu(menuName = "Data/Vals_Skins_Audios")]
	public class Vals_Skins_Audios : ScriptableObject
	{
		private static Vals_Skins_Audios _buf;
		public static Vals_Skins_Audios Inst
		{
			get
			{
				if (_buf == null)
				{
					_buf = ResLoader.Load<Vals_Skins_Audios>("Vals_Skins_Audios");
					_cfgBuf = null;
				}
				return _buf;
			}
		}
		/// <summary>
		/// 替换皮肤的音效
		/// </summary>
		[SerializeField]
		private Skins_Audio_Cfg[] _skinAudioReplace;

		[SerializeField]
		private otherAudioItem[] _otherAudios;

		private static Hashtable _cfgBuf;

		/// <summary>
		/// 获取替换皮肤的音效
		/// </summary>
		/// <param name="suitName"></param>
		/// <param name="origAudio"></param>
		/// <returns></returns>
		public string getReplaceAudio(string suitName, string origAudio)
		{
			if (null == _cfgBuf)
			{
				_cfgBuf = new Hashtable(128);
				if (null == _skinAudioReplace)
				{
					Ex.logError("皮肤套装音效替换配置缺失，请检查配置文件：Vals_Skins_Audios", default, "");
				}
				else
				{
					foreach (Skins_Audio_Cfg suitCfg in _skinAudioReplace)
					{
						foreach (Skins_Audio_ReplaceItem replaceItem in suitCfg._repaceAudios)
						{
							// Keys are joined with no separator, so suit "ab" with sound "c" and
							// suit "a" with sound "bc" share one key. A later entry with the same
							// key overwrites the earlier one.
							_cfgBuf[suitCfg._suitName + replaceItem._oldAudio] = replaceItem._newAudio;
						}
					}
				}
			}
			tempAudio = _cfgBuf[suitName + origAudio] as string;
			if (Ex.isNull(tempAudio))
			{
				return origAudio;
			}
			else
			{
				return tempAudio;
			}
		}

		private string tempAudio = "";

		public void playRewardOpenBoxAudio(string suitName)
		{
			// Uses the first entry for the suit. A suit with no entry plays nothing.
			var cfg = _otherAudios.find(val => val._suitName == suitName);
			if (cfg == null)
			{
				return;
			}
			Ex.fmod_play("", cfg._rewardBoxOpen);
		}
	}
	[Serializable]
	public class audioCfg
    {
		public List<audioReplaceItem> _audioList = new List<audioReplaceItem>();
		public List<otherAudioItem> _otherAudios = new List<otherAudioItem>();
	}
	[Serializable]
	public class audioReplaceItem
    {
		public string _suitName;
		public string _oldAudio;
		public string _newAudio;
	}

	[Serializable]
	public class otherAudioItem
	{
		public string _suitName;
		[EventRef] public string _rewardBoxOpen;//奖励箱子打开音效
	}

	[Serializable]
	public class Skins_Audio_Cfg
	{
		public string _suitName;
		public Skins_Audio_ReplaceItem[] _repaceAudios;
	}
}
