/*
 * Shows one upgrade row for a rewarded-ad buff of type _type: it reads the config and saved level,
 * shows each stat's current and next-level bonus, and drives the ad button. When the ad finishes,
 * AddBuff raises the saved level, stores the server time, applies the buff, and passes
 * refreshCdTime to the ads manager. refreshCdTime shows the remaining time and returns false while
 * time remains. It returns true once the row is destroyed, has no data, or the buff has expired.
 */
using CommonCode;
using JalmeDex.Ads;
using System;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.Image;

namespace JalmeDex {
	public class Ui_Battle_AdsAddBuff_Item : MonoBehaviour {
		[Serializable]
		public class AdsAddBuff_Prop {
			public GameObject _prop;
			public Text _textType;
			public Text _textValue1;
			public Text _textValue2;
			public CustomUiState _propState;
		}

		[SerializeField]
		eAdsRewardedIdType _type;
		[SerializeField]
		AdsAddBuff_Prop[] _propData;
		[SerializeField]
		Text _textPropTimeDesc;
		[SerializeField]
		CustomUiState _nextLvDescState;
		[SerializeField]
		CustomUiState _btnState;
		[SerializeField]
		Ui_RewardedAdHandle _adsBtnHandle;
		[SerializeField]
		Text _textLv;
		[SerializeField]
		Text _textAdsTime;

		bool _isFree;

		Ads.SG_RewardedAdInfo _info;

		ParticleSystem _effGet;

		private void Start() {
			Singleton<SG_AdsManager>.Instance.AddRewardedAdCd(refreshCdTime);
		}

		protected void OnEnable() {
			Refresh();
		}

		/// <summary>
		/// _info must be loaded before RefreshProp, which reads its _buffPropData.
		/// </summary>
		public void Refresh() {
			IsFree();
			_info = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(_type);
			_adsBtnHandle.rwType = _type;
			RefreshBtn();
			RefreshProp();
		}

		public void RefreshBtn() {
			_adsBtnHandle.wIsShow = !_isFree;
			_adsBtnHandle._onIsLoading = IsLoading;
			_adsBtnHandle.RefreshState();
			_btnState.Change(_isFree ? "freeBtn" : "AdsBtn");
		}

		public void RefreshProp() {
			foreach (var item in _propData)
				item._prop.SetActive(false);
			var savedata = Game_SaveLoad.GetRewardedAdBuffData(_type);
			Ex.textSet(_textLv, string.Format("{0} {1}", Ex.local("ui_forge_labelLv"), savedata._lv));
			_textLv.MyBestFit();
			var isMax = false;
			// Only as many stats as both the config and the UI slots allow; extra slots stay
			// hidden from the loop above.
			for (int i = 0; i < Ex.min(_info._buffPropData.Length, _propData.Length); i++) {
				_propData[i]._prop.SetActive(true);
				// The localized type name is split at '$', and only the first part is shown.
				var argvs = Ex.local(Vals_PropDesc.Inst.getPropTypeName(_info._buffPropData[i]._propType)).Split('$');
				Ex.textSet(_propData[i]._textType, argvs[0]);

				// Capped stats show the value at their max level: with base 0.05, step 0.02 and
				// max level 5, 0.05 + 4 * 0.02 = 0.13, shown as "+13.0%". Any capped stat switches
				// the shared description to maxLv.
				if (savedata._lv >= _info._buffPropData[i]._overiapMaxLv) {
					_propData[i]._prop.GetComponent<CustomUiState>().Change("maxLv");
					isMax = true;
					var value = _info._buffPropData[i]._baseValue + (_info._buffPropData[i]._overiapMaxLv - 1) * _info._buffPropData[i]._overiapValue;
					Ex.textSet(_propData[i]._textValue2, "+" + (value * 100f).ToString("f1") + "%");
				} else {
					_propData[i]._prop.GetComponent<CustomUiState>().Change("nextLv");
					var value = 0f;
					// Level 0 shows +0.0% now; level n shows base + (n-1) * step now and base + n
					// * step next, so level 2 with the numbers above shows "+7.0%" and "+9.0%".
					if (savedata._lv > 0) {
						value = _info._buffPropData[i]._baseValue + (savedata._lv - 1) * _info._buffPropData[i]._overiapValue;
					}
					Ex.textSet(_propData[i]._textValue1, "+" + (value * 100f).ToString("f1") + "%");
					value = _info._buffPropData[i]._baseValue + savedata._lv * _info._buffPropData[i]._overiapValue;
					Ex.textSet(_propData[i]._textValue2, "+" + (value * 100f).ToString("f1") + "%");
				}
			}
			// The buff duration in seconds becomes whole minutes, truncated: 150 seconds gives 2.
			Ex.textSet(_textPropTimeDesc, string.Format(Ex.local("ui_adsAddBuff_timeDesc"), (int)(_info._value / 60f)));
			_nextLvDescState.Change(isMax ? "maxLv" : "nextLv");
		}

		bool IsFree() {
			return false;
		}

		void AddBuff() {
			var savedata = Game_SaveLoad.GetRewardedAdBuffData(_type);
			savedata._isEnable = true;
			var maxLv = 0;
			foreach (var item in _info._buffPropData)
				maxLv = Ex.max(item._overiapMaxLv, maxLv);
			// The cap is the highest max level among all stats: limits of 3 and 5 cap at 5.
			savedata._lv = Ex.min(savedata._lv + 1, maxLv);
			savedata._lastTime = Game_SaveLoad.rTimeOnServer;
			Game_SaveLoad.SetRewardedAdBuffData(_type, savedata);
			Singleton<SG_AdsManager>.Instance.AddRoleBuff(_info);
			Singleton<SG_AdsManager>.Instance.AddRewardedAdCd(refreshCdTime);
			this.Refresh();
			if (_effGet == null) {
				// The effect is created on the first grant and replayed on later grants.
				_effGet = Instantiate(SingletonConfig<SG_AdsConfig>.instance._refEffAddBuff.loaded, transform).GetComponent<ParticleSystem>();
			} else
				_effGet.Play(true);
		}

		public void BtnAdsGet() {
			// AddBuff is set as the completion callback before the ad is requested.
			_adsBtnHandle._onFinish = AddBuff;
			_adsBtnHandle.BtnShowRewardedAd();
		}

		public void BtnFreeGet() {
			if (!IsFree()) {
				this.Refresh();
				return;
			}
			AddBuff();
		}

		bool IsLoading() {
			var savedata = Game_SaveLoad.GetRewardedAdBuffData(_type);
			// True only when saved data exists, is enabled, and isExistBuff accepts the configured
			// duration; RefreshBtn hands this method to the button.
			if (savedata == null || !savedata._isEnable || !savedata.isExistBuff(_info._value)) {
				return false;
			}
			return true;
		}

		public bool refreshCdTime() {
			// Unity's overloaded equality is true here once the component is destroyed.
			if (this == null)
				return true;
			var savedata = Game_SaveLoad.GetRewardedAdBuffData(_type);
			if (savedata == null || this._info == null || savedata._lastTime <= 0) {
				return true;
			}
			// The saved value and the server time are read as ticks, and the remaining time is
			// last + duration - now: last at 1000 s, duration 600, now 1300 gives 300 seconds.
			var lastTime = new System.TimeSpan(savedata._lastTime);
			var nowTime = new System.TimeSpan(Game_SaveLoad.rTimeOnServer);
			var time = (long)(lastTime.TotalSeconds + _info._value - nowTime.TotalSeconds);
			if (time <= 0) {
				this.Refresh();
				return true;
			}
			Ex.textSet(_textAdsTime, Ex.getTimeStrFromSeconds(time));
			return false;
		}
	}
}
