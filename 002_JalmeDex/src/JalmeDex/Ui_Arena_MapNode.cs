/*
 * Represents one clickable node on the arena map and stores its state in which of three frame
 * objects is active: normal, selected or complete. save writes the node's name, anchored position,
 * node data, role, next-node list, completion flag and buff id into a JSON string. load restores
 * those fields, then rebuilds the rank frame and portrait from the role. Clicks on a node that is
 * not complete play a sound and are passed on to the owning Ui_Arena.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex {
	public class Ui_Arena_MapNode : MonoBehaviour, IPointerClickHandler {
		/// <summary>
		/// Strings saved as an array by save; load replaces this list with a new one built from the
		/// saved array.
		/// </summary>
		public List<string> _nextNodeList = new List<string>(4);

		[SerializeField] private GameObject _frameNormal;

		[SerializeField] private GameObject _frameSel;

		[SerializeField] private GameObject _frameEnd;

		[SerializeField] private Tween _hintTween;

		[Header("------")] [SerializeField] private tk2dSpriteFromTexture[] _customIcon;

		[SerializeField] private tk2dSprite[] _customLvFrame;

		[SerializeField] private Text[] _playerName;

		[SerializeField] private Image[] _playerIc;

		[HideInInspector] public Ui_Arena _ui;

		public string _nodeData;

		public ArenaRoleInfo _roleInfo;

		public int _buffId = -1;

		public bool _isComplete;

		/// <summary>
		/// A node that is never loaded starts in the normal state with empty data and no role, so
		/// refreshFrame and UpdateHead do nothing for it.
		/// </summary>
		private void Awake() {
			_frameNormal.to(true);
			_frameSel.to(false);
			_frameEnd.to(false);
			_nodeData = "";
			_roleInfo = null;
		}

		public string save() {
			Ui_Arena_MapNodeSave value = new Ui_Arena_MapNodeSave();
			value._id = base.name;
			Vector2 anchoredPosition = rRect.anchoredPosition;
			value._posX = anchoredPosition.x;
			value._posY = anchoredPosition.y;
			value._nodeData = _nodeData;
			value._roleInfo = _roleInfo;
			value._nextNodeList = _nextNodeList.ToArray();
			value._isComplete = _isComplete;
			value._buffId = _buffId;
			return CommonCode.JsonRW.saveStr(value);
		}

		public void load(Ui_Arena_MapNodeSave saveData) {
			name = saveData._id;
			float posX = saveData._posX;
			float posY = saveData._posY;
			// The z coordinate becomes 0, and scale and rotation are reset to identity so a reused
			// object shows no leftover transform.
			rRect.anchoredPosition3D = new Vector3(posX, posY);
			rRect.localScale = Vector3.one;
			rRect.localEulerAngles = Vector3.zero;
			_nodeData = saveData._nodeData;
			_roleInfo = saveData._roleInfo;
			_nextNodeList = new List<string>(saveData._nextNodeList);
			_isComplete = saveData._isComplete;
			_buffId = saveData._buffId;
			// The frame and portrait are rebuilt first, and then the state is taken from
			// _isComplete.
			refreshFrame();
			rwState = _isComplete ? eMapNodeState.complete : eMapNodeState.normal;
			// A buff node stays normal even when complete, and because OnPointerClick ignores only
			// complete nodes, it remains clickable.
			if (_nodeData.StartsWith("buff ")) {
				rwState = eMapNodeState.normal;
			}
		}

		/// <summary>
		/// These are indexed by the role's arena level, from 0 to 5.
		/// </summary>
		private string[] _frameLvSprites = new string[6] {
			"jingJi_qingTongTouXiangKuang",
			"jingJi_baiYinTouXiangKuang",
			"jingJi_huangJinTouXiangKuang",
			"jingJi_boJinTouXiangKuang",
			"jingJi_zuanShiTouXiangKuang",
			"jingJi_daShiTouXiangKuang"
		};

		[SerializeField] private tk2dSprite[] _lvFrames;

		public void refreshFrame() {
			if (_roleInfo == null) {
				return;
			}
			UpdateHead();
			// The level is clamped to the last index, so _arenaLv 8 gives min(8, 5) = 5, the last
			// sprite, and every level frame gets the same sprite.
			string frameSprite = _frameLvSprites[CommonCode.Ex.min(_roleInfo._arenaLv, _frameLvSprites.Length - 1)];
			foreach (tk2dSprite lvFrame in _lvFrames) {
				lvFrame.SetSprite(frameSprite);
			}
		}

		public void UpdateHead() {
			if (_roleInfo == null || _roleInfo._roleData == null) {
				return;
			}
			// The role data is passed through Check.CheckArenaData and parsed on every call. An
			// unknown head id falls back to the base portrait.
			ArenaRoleInfo_SubDataV2 roleSubData = CommonCode.JsonRW.loadStr<ArenaRoleInfo_SubDataV2>(Check.CheckArenaData(_roleInfo._roleData));
			if (roleSubData != null && _playerIc != null) {
				Vals_HeadPortrait.HeadPortraitData headPortraitData = Vals_HeadPortrait.Inst.GetData(roleSubData._headid);
				if (headPortraitData == null) {
					headPortraitData = Vals_HeadPortrait.Inst.mBaseProtrait;
				}
				for (int i = 0; i < _playerIc.Length; i++) {
					if (!(_playerIc[i] == null)) {
						Image image = _playerIc[i];
						RectTransform rect = image.GetComponent<RectTransform>();
						image.sprite = headPortraitData._spriteIcon;
						// Each image is sized to the portrait texture's pixel width and height.
						rect.sizeDelta = new Vector2(headPortraitData._icon.width, headPortraitData._icon.height);
						image.GetComponent<Canvas>().overrideSorting = true;
					}
				}
			}
		}

		public RectTransform rRect => base.transform as RectTransform;

		/// <summary>
		/// The getter checks the frames in order normal, then select, and reads complete when
		/// neither is active. The setter activates exactly one frame, and any value other than
		/// normal or select shows the end frame.
		/// </summary>
		public eMapNodeState rwState {
			get {
				if (_frameNormal.activeSelf) {
					return eMapNodeState.normal;
				}
				if (_frameSel.activeSelf) {
					return eMapNodeState.select;
				}
				return eMapNodeState.complete;
			}
			set {
				switch (value) {
				case eMapNodeState.normal:
					_frameNormal.to(true);
					_frameSel.to(false);
					_frameEnd.to(false);
					break;
				case eMapNodeState.select:
					_frameNormal.to(false);
					_frameSel.to(true);
					_frameEnd.to(false);
					break;
				default:
					_frameNormal.to(false);
					_frameSel.to(false);
					_frameEnd.to(true);
					break;
				}
			}
		}

		/// <summary>
		/// Turning the hint off stops the tween and resets scale to one, which undoes any scaling
		/// the tween left. The portrait is refreshed in both cases.
		/// </summary>
		public void showHint(bool b) {
			if (b) {
				_hintTween.replay();
			}
			else {
				_hintTween.enabled = false;
				rRect.localScale = Vector3.one;
			}
			UpdateHead();
		}

		/// <summary>
		/// Each of the three widget groups is skipped when empty. Otherwise it is filled and shown
		/// when its value is given, or hidden when it is not; a null texture hides every custom
		/// icon.
		/// </summary>
		public void setCustom(Texture2D tex, string playerName, string lvFrameName) {
			if (_customIcon != null && _customIcon.Length != 0) {
				if (tex != null) {
					foreach (tk2dSpriteFromTexture icon in _customIcon) {
						icon.texture = tex;
						icon.gameObject.to(true);
					}
				}
				else {
					foreach (tk2dSpriteFromTexture icon in _customIcon) {
						icon.gameObject.to(false);
					}
				}
			}
			if (_customLvFrame != null && _customLvFrame.Length != 0) {
				if (CommonCode.Ex.isNotNull(lvFrameName)) {
					foreach (tk2dSprite frame in _customLvFrame) {
						frame.SetSprite(lvFrameName);
						frame.gameObject.to(true);
					}
				}
				else {
					foreach (tk2dSprite frame in _customLvFrame) {
						frame.gameObject.to(false);
					}
				}
			}
			if (_playerName == null || _playerName.Length == 0) {
				return;
			}
			if (CommonCode.Ex.isNotNull(playerName)) {
				foreach (Text nameText in _playerName) {
					nameText.textSet(playerName);
					nameText.gameObject.to(true);
				}
				return;
			}
			foreach (Text nameText in _playerName) {
				nameText.gameObject.to(false);
			}
		}

		public void OnPointerClick(PointerEventData eventData) {
			// Clicks on a complete node are ignored without any sound.
			if (rwState != eMapNodeState.complete) {
				Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
				_ui.OnPointerClick(eventData, this);
			}
		}
	}
}
