/*
 * Static extension helpers for the game: sound playback gated by the PlayerPrefs volume switches
 * and sent to SndMgr_Fmod, parsing and filtering of inventory item strings, and reading and
 * writing role and skill property arrays by enum index. Player property arrays are told apart by
 * reference from four static Game_Role arrays. Their values pass through Sec_Bit encode and
 * decode, while every other array holds plain floats, and the get and set helpers hide that
 * difference. The modifier helpers get a delta from calModVal and add it, or subtract it when a
 * modifier goes off. The tail forwards same-named CommonCode.Ex helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using DG.Tweening;
using System.Collections.Concurrent;

namespace JalmeDex {
	// 拓展
	public static class Ex {

        /// <summary>
        /// Prefixes "event:/" to the path and then takes the same PlayerPrefs-gated route as
        /// fmod_play, so "ui/click" is played as "event:/ui/click".
        /// </summary>
        public static void fmod_eventPlay(this string key, string audioPath, Vector3 pos = default(Vector3), Action onEnd = null)
        {
            fmod_play(key, "event:/" + audioPath, pos, onEnd);
        }
        
		public static void fmod_play(this string key, string audioPath, Vector3 pos = default(Vector3), Action onEnd = null) {
			// A master volume setting of 0 stops every path below, including bgm, before anything
			// reaches SndMgr_Fmod.
			if (PlayerPrefs.GetInt("setting_masterVolume", 1) == 0) {
				return;
			}

			// Keyless sounds obey only the sound-effect switch; SndMgr_Fmod plays them as
			// untracked one-shots.
			if (key.isNull()) {
				if (PlayerPrefs.GetInt("setting_snd", 1) == 0) {
					return;
				}
				
				SndMgr_Fmod.play(key, audioPath, pos, onEnd);
				return;
			}

			// The bgm instance is started even when the bgm setting is off and is then set to
			// volume 0, so fmod_bgmSwitch(true) can make it heard later without replaying it.
			if (key == "bgm") {
				SndMgr_Fmod.play(key, audioPath, pos, onEnd);
				
				if (PlayerPrefs.GetInt("setting_bgm", 1) == 0) {
					SndMgr_Fmod.volume(key, 0);
					return;
				}

				return;
			}

			// Every other named key is a tracked instance in SndMgr_Fmod and obeys the
			// sound-effect switch.
			if (PlayerPrefs.GetInt("setting_snd", 1) == 0) {
				return;
			}
			
			SndMgr_Fmod.play(key, audioPath, pos, onEnd);
		}
		
		/// <summary>
		/// 是否在播放声音
		/// </summary>
		public static bool fmod_isPlaying(this string key) {
			// Only keyed sounds can be queried; a key that SndMgr_Fmod does not track reports
			// false.
			return SndMgr_Fmod.isPlaying(key);
		}
		
		/// <summary>
		/// 暂停声音
		/// </summary>
		public static void fmod_pause(this string key, bool bPause) {
			SndMgr_Fmod.pasue(key, bPause);
		}

		/// <summary>
		/// 声音大小
		/// </summary>
		public static void fmod_volume(this string key, float vol) {
			// Applies the same switches as fmod_play, so this call cannot raise the volume of a
			// channel the player has turned off: "bgm" checks setting_bgm and any other key checks
			// setting_snd.
			if (PlayerPrefs.GetInt("setting_masterVolume", 1) == 0) {
				return;
			}

			if (key == "bgm") {
				if (PlayerPrefs.GetInt("setting_bgm", 1) == 0) {
					return;
				}
			} else {
				if (PlayerPrefs.GetInt("setting_snd", 1) == 0) {
					return;
				}
			}
			
			SndMgr_Fmod.volume(key, vol);
		}
		
		/// <summary>
		/// 停止
		/// </summary>
		public static void fmod_stop(this string key, float fadeTime = -1) {
			SndMgr_Fmod.stop(key, fadeTime);
		}

		/// <summary>
		/// bgm开始或者暂停
		/// </summary>
		public static void fmod_bgmSwitch(this bool b, bool useWeather = false) {
			// Sets the volumes of the "bgm" (and, if asked, "weather") instances directly, without
			// reading PlayerPrefs; keys that are not playing are ignored by SndMgr_Fmod.volume.
			if (b) {
				SndMgr_Fmod.volume("bgm", 1);
				if (useWeather)
				{
					SndMgr_Fmod.volume("weather", 1);
				}
			} else {
				SndMgr_Fmod.volume("bgm", 0);
				if (useWeather)
				{
					SndMgr_Fmod.volume("weather", 0);
				}
			}
		}

		/// <summary>
		/// Goes through volumeAllSnd, which skips the "bgm" key, so only tracked sound effects are
		/// muted or restored.
		/// </summary>
		public static void fmod_sndSwitch(this bool b) {
			if (b) {
				SndMgr_Fmod.volumeAllSnd(1);
			} else {
				SndMgr_Fmod.volumeAllSnd(0);
			}
		}
		
		// ---------- 工具类
		// int -> eLayer
		public static int toInt(this eLayer e) {
			return (int)e;
		}
		// eLayer -> int
		public static int toFlag(this eLayer e) {
			// Builds a single-bit layer mask, e.g. layer 3 gives 1 << 3 = 8.
			return 1 << (int)e;
		}

		public static void Update()
		{
			// The string-array cache is trimmed only when this is called; TryRemoveNotUsedCache
			// rate-limits itself.
			TryRemoveNotUsedCache();
		}
		
		#region 物品
		// 装备类型 -> int flag
		public static int toFlag(this eItemType e) {
			// Item type bit used by filter; several types can be ORed into one flag, e.g. values 1
			// and 2 give 2 | 4 = 6.
			return 1 << (int)e;
		}
		
		// 解析为物品类型+强化值 - 内部调用
		private static String[] toItemDataInternal(this string str) {
			// Splits at the first '+' only: "sword+3" gives {"sword", "3"}, "sword" gives
			// {"sword"}, and "a+b+c" gives {"a", "b+c"}; callers read element 0 as the item name.
			if (str.isNull()) {
				return null;
			}
			
			int idx = str.IndexOf('+');
			if (idx == -1) {
				return new string[1] { str };
			} else {
				return new string[2] { str.Substring(0, idx), str.Substring(idx + 1, str.Length - idx - 1) };
			}
		}
		
		// 解析为物品类型+强化值
		public static String[] toItemData(this string str) {
			if (str.isNull()) {
				return null;
			}
			
			return str.toItemDataInternal();
		}

		/// <summary>
		/// Keyed by int; each entry keeps its LastUseTime, which TryRemoveNotUsedCache reads to
		/// drop entries idle for 10 s or more.
		/// </summary>
		private static ConcurrentDictionary<int, StringArrayCache> _dataCache
			= new ConcurrentDictionary<int, StringArrayCache>();

		/// <summary>
		/// Time.time of the last sweep; it advances only when the cache held entries, so an empty
		/// cache is looked at again on the next call.
		/// </summary>
		private static float _lastCheckTime = 0;

		public static void TryRemoveNotUsedCache()
		{
			// Sweeps at most once every 10 s of game time; ConcurrentDictionary allows TryRemove
			// while it is being enumerated.
			if (Time.time >= _lastCheckTime + 10)
			{
				if (_dataCache.Count > 0)
				{
					// 10s 未使用的缓存清理掉
					foreach (var kv in _dataCache)
					{
						if (Time.time - kv.Value.LastUseTime < 10) 
							continue;
							
						_dataCache.TryRemove(kv.Key, out var _);
					}

					_lastCheckTime = Time.time;
				}
			}
		}

		// 根据instId过滤
		public static string[] filter(this string[] itemStrs, int flag, Func<string, bool> filterFunc) {
			// 元素至多为全部数组数量
			List<string> list = new List<string>(itemStrs.Length);

			// For each item string, the name before '+' is looked up in Game_Item. Unknown items
			// are logged, taken out of the save with a count of -1 and skipped, and enchant items
			// are never returned. The pre-sized list keeps the result no longer than the input.
			foreach (var str in itemStrs) {
				var itemCfg = Game_Item.getPfb(str.toItemData()[0]);
				
				if (itemCfg == null) {
					CommonCode.Ex.log("无效装备：" + str.toItemData()[0], Color.red);

					// 删除背包里的无效装备
					Game_SaveLoad.addItem(str, -1);
					continue;
				}
				
				// 强化类型，跳过
				if (itemCfg.rType == eItemType.enchant) {
					continue;
				}

				bool isSmelt=(itemCfg.rType == eItemType.smelt);
				// 使用此类装备筛选
				if (Ex.toFlag(eItemType.smelt) == flag && isSmelt) {
					list.Add(str);
					continue;
				}
				// 使用炼符装备筛选
				if (Ex.toFlag(eItemType.rune) == flag && isSmelt && itemCfg.rSmeltBonus == "up_runeLv") {
					list.Add(str);
					continue;
				}
				// 使用炼制装备筛选
				if (Ex.toFlag(eItemType.equip) == flag && isSmelt && itemCfg.rSmeltBonus == "up_runeLv") {
					continue;
				}
				// 真正的筛选 按类型
				if (((isSmelt ? Ex.toFlag(eItemType.equip) : Ex.toFlag(itemCfg.rType)) & flag) != 0) {
					// 额外的筛选
					if (filterFunc == null || filterFunc(str)) {
						list.Add(str);
					}
				}
			}

			return list.ToArray();
		}
		#endregion
		
		
		#region 模型计算类

		// 计算修改值的大小
		public static float calModVal(float oriVal, eOp opType, float modVal) {
			// Returns the amount to add, not the new value: add gives modVal; mul gives
			// oriVal*modVal (100 and 0.2 give 20); rep gives modVal-oriVal, so 100 with 150 gives
			// 50 and lands on 150; bit gives 1<<(int)modVal (3 gives 8). Any other op returns
			// oriVal unchanged.
			float val = oriVal;
			switch (opType) {
				case eOp.add:
					val = modVal;
					break;
				case eOp.mul:
					val = oriVal * modVal;
					break;
				case eOp.rep:
					val = modVal - oriVal;
					break;
				case eOp.bit:
					val = 1 << (int)modVal;
					break;
			}
			
			return val;
		}
		#endregion
		
		
		#region 属性
		/// <summary>
		/// Static initializer that calls rolePropsBuild once; rolePropsBuild(true) hands back a
		/// Clone of this array instead of the array itself.
		/// </summary>
		private static Game_Role_Property[] _defRoleProps = rolePropsBuild();
		// 装备属性
		public static Game_Role_Property[] rolePropsBuild(bool useDef=false) {
			// Without useDef, builds a fresh array with one slot per eRolePropType index, sized by
			// CommonCode.Ex.enumCount. Each slot's _type is set to its index, which is what
			// getProp and setProp rely on when they index by (int)type.
			if (useDef) {
				return _defRoleProps.Clone() as Game_Role_Property[];
			}

			int count = CommonCode.Ex.enumCount(eRolePropType.angry);
			Game_Role_Property[] props = new Game_Role_Property[count];
			for (int i = 0; i < count; ++i) {
				props[i]._type = (eRolePropType)i;
			}
			
			return props;
		}
		
		// 计算修改值并且清缓冲
		public static void mod(this Game_Role_Property[] props, Game_Role_Property[] baseProps, eOp op, eRolePropType type, float val, bool isActive, Game_Role role) {
			// 先计算
			float pVal = baseProps.getProp(type, role);
			// The delta comes from the base array, not the current one. With base 100, mul 0.2 and
			// a current value of 110, 20 is added to give 130; switching the modifier off gives
			// -20 instead. The current value is read through getProp, so checkPropVal applies
			// before the sum is stored.
			pVal = Ex.calModVal(pVal, op, val);
			if (!isActive) {
				pVal = -pVal;
			}
			
			// 叠加效果
			float opVal = props.getProp(type, role);
			props.setProp(type, opVal + pVal, false);
		}

		// 玩家用的临时变量都是用预置+加密组成的
		private static bool isPlayerProps(this Game_Role_Property[] props)
		{
			// Matches by reference against the four static player arrays only; a copy of one of
			// them, such as a Clone, counts as a plain array.
			if (props == Game_Role._playerBaseData)
			{
				return true;
			}

			if (props == Game_Role._playerRunData)
			{
				return true;
			}
			
			if (props == Game_Role._playerFData)
			{
				return true;
			}

			if (props == Game_Role._playerTempData)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Player arrays are decoded first. The value then passes through Vals.Inst.checkPropVal
		/// unless the role is a nature monster, which gets the raw stored value.
		/// </summary>
		public static float getProp(this Game_Role_Property[] props, eRolePropType type, Game_Role role = null) {
			var isPlayer = isPlayerProps(props);
			
			int index = (int)type;
			float val = isPlayer ? Sec_Bit.decode(props[index]._val) : props[index]._val;

			if (role != null && role.rIsNatureMonster)
			{
				return val;
			}

			val = Vals.Inst.checkPropVal(val, type);

			return val;
		}
		
		// 取属性值 - 如果为0 使用备用值
		public static float getProp(this Game_Role_Property[] props, eRolePropType type, GetPropType getType, Game_Role role = null) {
			var isPlayer = isPlayerProps(props);
			
			int index = (int)type;
			float val = isPlayer ? Sec_Bit.decode(props[index]._val) : props[index]._val;

			switch (getType)
			{
				case GetPropType.limit:
				{
					val = Vals.Inst.checkPropVal(val, type);
					break;
				}
				case GetPropType.noLimit:
				{
					break;
				}
				default:
				{
					if (role != null && role.rIsNatureMonster)
					{
						return val;
					}

					val = Vals.Inst.checkPropVal(val, type);
					break;
				}
			}
			
			return val;
		}
		
		/// <summary>
		/// Reads the raw value with no checkPropVal step; a stored 0 returns ifValZero (by default
		/// 1), which makes the result usable as a divisor or multiplier.
		/// </summary>
		public static float getPropNoZero(this Game_Role_Property[] props, eRolePropType type, float ifValZero = 1f) {
			var isPlayer = isPlayerProps(props);
			
			int index = (int)type;
			if (!isPlayer)
			{
				if (props[index]._val != 0)
				{
					return props[index]._val;
				}
				else
				{
					return ifValZero;
				}
			}
			else
			{
				if (Sec_Bit.decode(props[index]._val) != 0.0f)
				{
					return Sec_Bit.decode(props[index]._val);
				}
				else
				{
					return ifValZero;
				}
			}
		}

		/// <summary>
		/// Player arrays are written only in encoded form, so values in them must always go through
		/// these setters and getters and never be written to _val directly. fixType also rewrites
		/// the slot's _type, for arrays whose types were not set by rolePropsBuild.
		/// </summary>
		public static void setProp(this Game_Role_Property[] props, eRolePropType type, float val, bool fixType = false) {
			var isPlayer = isPlayerProps(props);
			
			int index = (int)type;
			if (fixType) {
				props[index]._type = type;
			}

			if (!isPlayer)
			{
				props[index]._val = val;
			}
			else
			{
				props[index]._val = Sec_Bit.encode(val);
			}
		}

		// 外部调用int
		public static int getPropInt(this Game_Role_Property[] props, eRolePropType type)
		{
			// Truncates toward zero with no checkPropVal step: 2.9 gives 2 and -2.9 gives -2.
			var isPlayer = isPlayerProps(props);
			
			int index = (int)type;
			if (!isPlayer)
			{
				return (int)props[index]._val;
			}
			else
			{
				return (int)Sec_Bit.decode(props[index]._val);
			}
		}

		// 外部调用bool
		public static bool getPropBool(this Game_Role_Property[] props, eRolePropType type)
		{
			// True only above 0.1, so a stored 0.05 reads as false.
			var isPlayer = isPlayerProps(props);
			
			int index = (int)type;
			if (!isPlayer)
			{
				return props[index]._val > 0.1f;
			}
			else
			{
				return Sec_Bit.decode(props[index]._val) > 0.1f;
			}
		}
		
		// 外部调用void
		public static void setProp(this Game_Role_Property[] props, eRolePropType type, int val, bool fixType = false)
		{
			// Same storage rule as the float overload; player arrays get the int encoded as a
			// float.
			var isPlayer = isPlayerProps(props);
			
			int index = (int)type;
			if (fixType) {
				props[index]._type = type;
			}

			if (!isPlayer)
			{
				props[index]._val = val;
			}
			else
			{
				props[index]._val = Sec_Bit.encode((float)val);
			}
		}
		#endregion
		
		#region 修攻类
		/// <summary>
		/// One shared object returned by every failed findPropMod lookup, so callers get a non-null
		/// result instead of null.
		/// </summary>
		private static Game_Role_PropMod _empty = new Game_Role_PropMod();
		// 内部寻找修攻
		public static Game_Role_PropMod findPropMod(this Game_Role_PropMod[] propMods, eRolePropType type) {
			
			// Linear scan that returns the first entry whose _prop._type matches.
			foreach (var propMod in propMods) {
				if (propMod._prop._type == type) {
					return propMod;
				}
			}

			return _empty;
		}
		#endregion
		
		#region 角色特殊功能
		
		private static Action<Game_Role, bool>[] _exFuncList;
		private static Action<Game_Role, bool>[] rExFuncList {
			get {
				if (_exFuncList == null) {
					int count = CommonCode.Ex.enumCount(eRolePropType.angry);
					_exFuncList = new Action<Game_Role, bool>[count];
					_exFuncList[33] = ex_rtBodySize;
				}
				
				return _exFuncList;
			}
		}
		
		public static void mod_ex(this Game_Role role, eRolePropType type, bool isActive) {

		}
		
		// 玩家特大特小属性
		private static void ex_rtBodySize(Game_Role role, bool isActive) {
			// 取临时变量
			float propVal = role.getFData().getProp(eRolePropType.rtBodySize, role);
			
			// Values within 0.1 of zero count as no size change. Otherwise the scale is 1 + value,
			// clamped to 0.25..3 and tweened over 0.5 s: 0.5 gives 1.5, and -0.9 gives 0.1,
			// clamped to 0.25. With no change the scale eases back to 1 over 1.5 s.
			if (propVal > 0.1f || propVal < -0.1f) {
				float val = 1 + propVal;
				// 限定大小，防止出现太大
				val = Mathf.Clamp(val, 0.25f, 3f);
				
				role.rTrans.DOScale(val, 0.5f).SetEase(Ease.OutSine);
			} else {
				role.rTrans.DOScale(1f, 1.5f).SetEase(Ease.OutSine);
			}
		}
		#endregion
		
		#region RuneSkill属性
		// 计算修改值并且清缓冲
		public static float mod(this Game_RoleSkill_Property[] props, Game_RoleSkill_Property[] baseProps, eOp op, eRoleSkillPropType type, float val, bool isActive = true) {
			// 先计算
			int typeIndex = (int)type;
			// Skill arrays hold plain floats. As with role properties, the delta is computed from
			// the base array and added to or subtracted from the current one, and it is returned
			// so the caller can keep it.
			float skillVal = baseProps[typeIndex]._val;
			skillVal = Ex.calModVal(skillVal, op, val);
			if (!isActive) {
				skillVal = -skillVal;
			}

			// 叠加效果
			props[typeIndex]._val += skillVal;

			return skillVal;
		}

		/// <summary>
		/// limitBound defaults to true, which passes the stored value through
		/// Vals.Inst.checkSkillPropVal; false returns it raw.
		/// </summary>
		public static float getProp(this Game_RoleSkill_Property[] props, eRoleSkillPropType type, bool limitBound = true) {
			int index = (int)type;
			if (!limitBound) {
				return props[index]._val;
			}
			
			return Vals.Inst.checkSkillPropVal(props[index]._val, type);
		}
		
		public static void setProp(this Game_RoleSkill_Property[] props, eRoleSkillPropType type, float val, bool fixType = false) {
			int index = (int)type;
			if (fixType) {
				props[index]._type = type;
			}

			props[index]._val = val;
		}

		// 外部调用int
		public static int getPropInt(this Game_RoleSkill_Property[] props, eRoleSkillPropType type, bool limitBound = true)
		{
			// The optional check is applied before the cast, so the bounded value is the one
			// truncated.
			int index = (int)type;
			return (int)(limitBound ? Vals.Inst.checkSkillPropVal(props[index]._val, type) : props[index]._val);
		}

		// 外部调用bool
		public static bool getPropBool(this Game_RoleSkill_Property[] props, eRoleSkillPropType type)
		{
			// Raw comparison above 0.1, with no bound check.
			int index = (int)type;
			return props[index]._val > 0.1f;
		}
		
		// 外部调用void
		public static void setProp(this Game_RoleSkill_Property[] props, eRoleSkillPropType type, int val, bool fixType = false)
		{
			// Stores the int as a float without any encoding.
			int index = (int)type;
			if (fixType) {
				props[index]._type = type;
			}

			props[index]._val = val;
		}
		#endregion
		
		#region Game_TileMap_Grid格
		// 检查阻挡
		public static bool isBlocked(this Ai_Node node) {
			// Both node checks defer to Game_TileMap_Grid's static versions.
			return Game_TileMap_Grid.isBlocked(node);
		}
		// 检查阻挡
		public static bool isBlocked_withObj(this Ai_Node node) {
			return Game_TileMap_Grid.isBlocked_withObj(node);
		}
		public static bool isPosBlocked(this Game_TileMap_Grid node, Vector3 pos, Game_Role moveRole) {
			// Ai对象检查
			if (node.rwObj != null && node.rwObj != moveRole) {
				return true;
			}

			return false;
		}

		#endregion
		
		#region 坐标
		public static Vector2I toGlbGridPos(this Vector3 pos) {
			// World x maps to grid x and world z to grid y, each scaled by _tileDiv and floored;
			// with a divisor of 2, x = 3.7 gives 7, and negative positions floor downward.
			int x = CommonCode.Ex.floor(pos.x * Const._tileDiv.x);
			int y = CommonCode.Ex.floor(pos.z * Const._tileDiv.y);
			return new Vector2I(x, y);
		}
		
		public static Vector3 toGlbPos(this Vector2I pos) {
			// Puts the grid coordinate back on the ground plane (y = 0) by multiplying with
			// _tileSize, with grid y going to world z.
			return new Vector3(pos.x * Const._tileSize.x, 0, pos.y * Const._tileSize.y);
		}
		#endregion

		#region Action
		/// <summary>
		/// A direct audio path wins over the base key lookup; with a null role it plays without
		/// replacement.
		/// </summary>
		public static void fmod_play(this Game_RoleAudio res, Game_Role role, Vector3 pos = default(Vector3), Action onEnd = null) {
			if (res == null) {
				Debug.LogError("miss audio res");
				return;
			}

			string audio = res._audio;
			if (CommonCode.Ex.isNotNull(audio)) {
				if (role != null) {
					audio = role.rAniComp.GetAudioReplace(audio);
				}
				"".fmod_play(audio, pos, onEnd);
				return;
			}
			
			// Without a direct path, a role is needed to look up _baseKey in its rAudioCfg; a
			// missing role, key or config entry ends the call without sound.
			if (role == null) {
				return;
			}

			if (CommonCode.Ex.isNull(res._baseKey)) {
				return;
			}
			
			var cfg = CommonCode.Ex.find(role.rAudioCfg, val => {
				return val._key == res._baseKey;
			});
			
			if (cfg == null) {
				return;
			}
			
			audio = cfg._audio;
			audio = role.rAniComp.GetAudioReplace(audio);
			"".fmod_play(audio, pos, onEnd);
		}
		#endregion
		
		#region Audio
		/// <summary>
		/// Looks up key in the role's rAudioCfg, lets the role's animation component swap the path,
		/// and plays it as a keyless sound, so the PlayerPrefs sound switch still applies.
		/// </summary>
		public static void fmod_play(this Game_Role role, string key, Vector3 pos = default(Vector3), Action onEnd = null) {
			if (role == null) {
				return;
			}
			
			if (key.isNull()) {
				return;
			}
			
			var cfg = CommonCode.Ex.find(role.rAudioCfg, val => {
				return val._key == key;
			});
			
			if (cfg == null) {
				return;
			}
			
			string audio = cfg._audio;
			audio = role.rAniComp.GetAudioReplace(audio);
			"".fmod_play(audio, pos, onEnd);
		}
		
		public static void fmod_play_loop(this Game_Role role, string key, Vector3 pos = default(Vector3), Action onEnd = null) {
			try
			{
				if (role == null) {
					return;
				}
				
				if (key.isNull()) {
					return;
				}
				
				var cfg = CommonCode.Ex.find(role.rAudioCfg, val => {
					return val._key == key;
				});
				
				if (cfg == null) {
					return;
				}
				
				string audio = cfg._audio;
				audio = role.rAniComp.GetAudioReplace(audio);
				// The tracked key is the config entry's hash code as a string, so each config
				// entry has one looping instance; playing it again replaces the earlier one, and
				// fmod_stop_loop rebuilds the same key from the same entry.
				cfg.GetHashCode().ToString().fmod_play(audio);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		
		public static void fmod_stop_loop(this Game_Role role, string key, Vector3 pos = default(Vector3), Action onEnd = null) {
			try
			{
				if (role == null) {
					return;
				}
				
				if (key.isNull()) {
					return;
				}
				
				var cfg = CommonCode.Ex.find(role.rAudioCfg, val => {
					return val._key == key;
				});
				
				if (cfg == null) {
					return;
				}
				
				string audio = cfg._audio;
				audio = role.rAniComp.GetAudioReplace(audio);
				// Fades the looped instance out over 0.6 s through SndMgr_Fmod's fade queue
				// instead of cutting it.
				cfg.GetHashCode().ToString().fmod_stop(fadeTime:0.6f);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		#endregion

		/// <summary>
		/// Ratio of the running radius to the starting radius, e.g. 3 / 2 gives 1.5; a starting
		/// radius of 0 gives 1.
		/// </summary>
		public static float getScaleBaseRadius(this Game_RoleSkill skill) {
			var curRadius = skill.rRunData.getProp(eRoleSkillPropType.radius);
			var baseRadius = skill.rStartData.getProp(eRoleSkillPropType.radius);

			if (baseRadius != 0)
			{
				return curRadius / baseRadius;
			}
			else
			{
				return 1.0f;
			}
		}

		/// <summary>
		/// Scales a screen pixel position into the local size of uiTrans: on a 1920-pixel-wide
		/// camera, x = 960 gives ratio 0.5, and a sizeDelta width of 1600 gives 800. If cam.rect.x
		/// is 0.1, the 192-pixel viewport offset is subtracted, giving 608.
		/// </summary>
		public static Vector2 screenToUi(this Vector2 pos, Camera cam, RectTransform uiTrans)
		{
			var screenWidth = cam.pixelWidth;
			var screenHeight = cam.pixelHeight;
			var xRatio = pos.x / screenWidth;
			var yRatio = pos.y / screenHeight;

			Vector2 relativeSize = uiTrans.sizeDelta;    // 显式宽高

			float uiX = relativeSize.x * xRatio;
			float uiY = relativeSize.y * yRatio;
			
			 offsetX = cam.rect.x*screenWidth;
			if (offsetX > 0)
			{
				uiX -= offsetX;
			}
				
			return new Vector2(uiX, uiY);
		}

		/// <summary>
		/// Holds the last viewport offset computed by screenToUi.
		/// </summary>
		private static float offsetX = 0;
		
		
#region 提示UI

	/// <summary>
	/// Returns without doing anything when no Ui_Tip instance exists. Any colour with alpha below
	/// 0.5, including default(Color), is shown as white.
	/// </summary>
	public static void showTip(this string msg, Color c=default(Color), bool showNow=false,
			bool _changeBackColor=false, Color backc=default(Color)) {
			
		if (!Glb<Ui_Tip>.hasInst) {
			return;
		}
				
		if (c.a < 0.5f) {
			c = Color.white;
		}
				
		Ui_Tip.Inst.showTip(msg, c , showNow, _changeBackColor, backc);
	}
	
#endregion		

#region CommonCode.Ex 同名函数
		// Inside namespace JalmeDex "Ex" names this class, so the shared helpers of CommonCode.Ex
		// that the game calls as Ex.xxx are passed on from here.
		public static Color strColor(string str) { return CommonCode.Ex.strColor(str); }
		public static DG.Tweening.Tweener delayCall(float delay, Action func) { return CommonCode.Ex.delayCall(delay, func); }
		public static System.Collections.IEnumerator fromTo(float from, float to, Action<float> onChange, float duration, AnimationCurve curve = null, Action onEnd = null, float delay = 0, Action onstart = null) { return CommonCode.Ex.fromTo(from, to, onChange, duration, curve, onEnd, delay, onstart); }
		public static void loop(int loopTimes, Action<int> loopFunc) { CommonCode.Ex.loop(loopTimes, loopFunc); }
		public static void loop(int loopTimes, int startIndex, Action<int> loopFunc) { CommonCode.Ex.loop(loopTimes, startIndex, loopFunc); }
		public static System.Collections.Hashtable sync(System.Collections.Hashtable table) { return CommonCode.Ex.sync(table); }
		public static System.Collections.IEnumerator delayCall(MonoBehaviour obj, float delayTime, Action func) { return CommonCode.Ex.delayCall(obj, delayTime, func); }
		public static System.Collections.IEnumerator delayCallAbs(float delay, Action func) { return CommonCode.Ex.delayCallAbs(delay, func); }
		public static System.Collections.IEnumerator waitAbs(float wait) { return CommonCode.Ex.waitAbs(wait); }
		public static T find<T>(CommonCode.KeyRef<T>[] list, int index = 0, T defVal = default(T)) { return CommonCode.Ex.find<T>(list, index, defVal); }
		public static T find<T>(CommonCode.KeyRef<T>[] list, string key, T defVal = default(T)) { return CommonCode.Ex.find<T>(list, key, defVal); }
		public static T find<T>(CommonCode.KeyVal<T>[] list, int index = 0, T defVal = default(T)) { return CommonCode.Ex.find<T>(list, index, defVal); }
		public static T find<T>(CommonCode.KeyVal<T>[] list, string key, T defVal = default(T)) { return CommonCode.Ex.find<T>(list, key, defVal); }
		public static T find<T>(LinkedList<T> list, Func<T, bool> cmpFunc) { return CommonCode.Ex.find<T>(list, cmpFunc); }
		public static T find<T>(T[] list, Func<T, bool> cmpFunc) { return CommonCode.Ex.find<T>(list, cmpFunc); }
		public static T getVal<T>(List<T> list, int index, T defVal = default(T)) { return CommonCode.Ex.getVal<T>(list, index, defVal); }
		public static T getVal<T>(System.Collections.IDictionary dict, object key, T defVal, bool tryCast = false) { return CommonCode.Ex.getVal<T>(dict, key, defVal, tryCast); }
		public static T getVal<T>(T[] list, int index, T defVal = default(T)) { return CommonCode.Ex.getVal<T>(list, index, defVal); }
		public static T getVal<T>(object[] list, int index, T defVal = default(T)) { return CommonCode.Ex.getVal<T>(list, index, defVal); }
		public static T randGet<T>(List<T> list, T defVal = default(T)) { return CommonCode.Ex.randGet<T>(list, defVal); }
		public static T randGet<T>(T[] list, T defVal = default(T)) { return CommonCode.Ex.randGet<T>(list, defVal); }
		public static T toEnum<T>(string str, T defVal) { return CommonCode.Ex.toEnum<T>(str, defVal); }
		public static T toEnum<T>(string str, string errorMsg = "") { return CommonCode.Ex.toEnum<T>(str, errorMsg); }
		public static TVal getVal<TKey, TVal>(IDictionary<TKey, TVal> dict, TKey key, TVal defVal) { return CommonCode.Ex.getVal<TKey, TVal>(dict, key, defVal); }
		public static T[] add<T>(T[] list, T val) { return CommonCode.Ex.add<T>(list, val); }
		public static UnityEngine.UI.Button uiButton(Component comp, string childName = "") { return CommonCode.Ex.uiButton(comp, childName); }
		public static UnityEngine.UI.Button uiButton(GameObject obj, string childName = "") { return CommonCode.Ex.uiButton(obj, childName); }
		public static UnityEngine.UI.Image uiImage(Component comp, string childName = "") { return CommonCode.Ex.uiImage(comp, childName); }
		public static UnityEngine.UI.Image uiImage(GameObject obj, string childName = "") { return CommonCode.Ex.uiImage(obj, childName); }
		public static UnityEngine.UI.Text uiText(Component comp, string childName = "") { return CommonCode.Ex.uiText(comp, childName); }
		public static UnityEngine.UI.Text uiText(GameObject obj, string childName = "") { return CommonCode.Ex.uiText(obj, childName); }
		public static Vector2 rotate(Vector2 v, float a) { return CommonCode.Ex.rotate(v, a); }
		public static Vector3 rotateY(Vector3 v, float a) { return CommonCode.Ex.rotateY(v, a); }
		public static bool containWord(string[] list, string val) { return CommonCode.Ex.containWord(list, val); }
		public static bool containWords(string str_0, string str_1, char splitChar = ' ') { return CommonCode.Ex.containWords(str_0, str_1, splitChar); }
		public static bool contains<T>(T[] list, T val) { return CommonCode.Ex.contains<T>(list, val); }
		public static bool hasMatchWords(string str_0, string str_1, char splitChar = ' ') { return CommonCode.Ex.hasMatchWords(str_0, str_1, splitChar); }
		public static bool isLocked(string lockName, float lockSeconds = 1, bool forceRestTime = false) { return CommonCode.Ex.isLocked(lockName, lockSeconds, forceRestTime); }
		public static bool isNotNull(string str) { return CommonCode.Ex.isNotNull(str); }
		public static bool isNull(string str) { return CommonCode.Ex.isNull(str); }
		public static float RateVal(float rate, CommonCode.ValMinMax _range) { return CommonCode.Ex.RateVal(rate, _range); }
		public static float abs(float val) { return CommonCode.Ex.abs(val); }
		public static float floorF(float val) { return CommonCode.Ex.floorF(val); }
		public static float max(float val, float checkVal) { return CommonCode.Ex.max(val, checkVal); }
		public static float min(float val, float checkVal) { return CommonCode.Ex.min(val, checkVal); }
		public static float rand(float val) { return CommonCode.Ex.rand(val); }
		public static float rand(float val, float valMax) { return CommonCode.Ex.rand(val, valMax); }
		public static int RateValI(float rate, CommonCode.ValMinMax _range) { return CommonCode.Ex.RateValI(rate, _range); }
		public static int abs(int val) { return CommonCode.Ex.abs(val); }
		public static int enumCount(Enum e) { return CommonCode.Ex.enumCount(e); }
		public static int findIndex<T>(T[] list, Func<T, bool> cmpFunc) { return CommonCode.Ex.findIndex<T>(list, cmpFunc); }
		public static int max(int val, int checkVal) { return CommonCode.Ex.max(val, checkVal); }
		public static int min(int val, int checkVal) { return CommonCode.Ex.min(val, checkVal); }
		public static int rand(int val) { return CommonCode.Ex.rand(val); }
		public static int rand(int val, int valMax) { return CommonCode.Ex.rand(val, valMax); }
		public static int round(float val) { return CommonCode.Ex.round(val); }
		public static int toBit(Enum e) { return CommonCode.Ex.toBit(e); }
		public static object randGet(System.Collections.ArrayList list) { return CommonCode.Ex.randGet(list); }
		public static string colorToStr(Color color) { return CommonCode.Ex.colorToStr(color); }
		public static string getCountDownTimeFromDays(float days) { return CommonCode.Ex.getCountDownTimeFromDays(days); }
		public static string getTimeStrFromSeconds(long seconds) { return CommonCode.Ex.getTimeStrFromSeconds(seconds); }
		public static string local(string key) { return CommonCode.Ex.local(key); }
		public static string rich(string str, Color color, int size = 0) { return CommonCode.Ex.rich(str, color, size); }
		public static string rich(string str, int size) { return CommonCode.Ex.rich(str, size); }
		public static string rich(string str, string colorStr, int size = 0) { return CommonCode.Ex.rich(str, colorStr, size); }
		public static string toKMBStr(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt val) { return CommonCode.Ex.toKMBStr(val); }
		public static string toKMBStr(int val) { return CommonCode.Ex.toKMBStr(val); }
		public static string toKMBStr(long val) { return CommonCode.Ex.toKMBStr(val); }
		public static void assert(bool b, string msg = "condtion false") { CommonCode.Ex.assert(b, msg); }
		public static void assert(object obj, string msg = "null ref") { CommonCode.Ex.assert(obj, msg); }
		public static void delayCallAbsLite(float delay, Action func) { CommonCode.Ex.delayCallAbsLite(delay, func); }
		public static void delayCallLite(float delay, Action func) { CommonCode.Ex.delayCallLite(delay, func); }
		public static void log(object msg, Color color = default(Color), string preMsg = "") { CommonCode.Ex.log(msg, color, preMsg); }
		public static void logError(object msg, Color color = default(Color), string preMsg = "") { CommonCode.Ex.logError(msg, color, preMsg); }
		public static void textSet(UnityEngine.UI.Text target, string str, Font font = null) { CommonCode.Ex.textSet(target, str, font); }
		public static void textSetLocal(UnityEngine.UI.Text target, string str, Font font = null) { CommonCode.Ex.textSetLocal(target, str, font); }
		public static void timeCost(string markName) { CommonCode.Ex.timeCost(markName); }
		public static void timeMark(string markName) { CommonCode.Ex.timeMark(markName); }
		public static void uiUpdateGeometry(UnityEngine.UI.Graphic comp) { CommonCode.Ex.uiUpdateGeometry(comp); }
#endregion
	}
}
