/*
 * Loads localized strings and fonts and pushes language changes to the UI. Each `LangPack` asset
 * holds a flat key/value string array, large and small fonts, and a type code; `loadLang` copies
 * the chosen pack into static tables shared by the whole game. `getLocalStr` checks hot-fix
 * overrides first, then the loaded pack, and falls back to the key itself. After a load,
 * `notifyLangChange` refreshes every registered text, image and font component and raises a global
 * event. The chosen code is persisted in `PlayerPrefs` by `rwLang`. `LangPack_Comp` keeps a Text's
 * untranslated key and reapplies it on each change.
 */
using Shimmer;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Season2;

namespace CommonCode {
	/// <summary>
	/// 语言包数据结点资源, 多语言操作
	/// </summary>
	[CreateAssetMenu( menuName = "Data/LangPack" )]
	public class LangPack : ScriptableObject {
		#region 变量，参数

		/// <summary>
		/// Alternating entries `[key0, value0, key1, value1, …]`; the length must be even because
		/// `loadLang` reads `raw[i + 1]`.
		/// </summary>
		[SerializeField]
		private string[] _rawData;
		[SerializeField]
		private Font _fontL;
		[SerializeField]
		private Font _fontS;
		[SerializeField]
		private string _type;

		/// <summary>
		/// Static, so the loaded strings outlive the asset they came from; `_fixLangData` holds the
		/// hot-fix overrides.
		/// </summary>
		private static Hashtable _langData;
		private static Hashtable _fixLangData;
		private static Font _langFontL;
		private static Font _langFontS;
		private static string _langType;
		/// <summary>
		/// Code of the pack currently loaded; it starts empty, so the first `loadLang` call always
		/// loads.
		/// </summary>
		private static string _langLoaded = "";
		/// <summary>
		/// Cache for `rwCurLang`; it stays empty until first read.
		/// </summary>
		private static string _rwCurLang = "";

		//存储多语言文本的容器
		private static HashSet<LangPack_Comp> _compList = new HashSet<LangPack_Comp>();
		private static HashSet<LangPack_Img> _ImgList = new HashSet<LangPack_Img>();
		//新字体管理器
		private static Dictionary<long, LangPack_FontComp> _dicLangPack_FontComp = new Dictionary<long, LangPack_FontComp>();

		/// <summary>
		/// `PlayerPrefs` key under which the chosen language code is stored.
		/// </summary>
		private const string _ppKey = "langRegion";

		#endregion Variable

		#region 语言包加载 接口

		/// <summary>
		/// 根据key获取当前语言包的value
		/// </summary>
		public static string getLocalStr(string key) {
			// Example: if the fix table has "title"→"A" and the pack has "title"→"B", the result
			// is "A". An unknown key "x" returns "x". Non-string values count as missing.
			var res = key;
			if (_fixLangData != null) {
				res = _fixLangData[key] as string;
				if (res != null) {
					return res;
				}
			}
			if (_langData == null) {
				return key;
			}
			res = _langData[key] as string;
			if (res == null) {
				return key;
			}
			return res;
		}

		/// <summary>
		/// 当前语言包大字体
		/// </summary>
		public static Font rFontL {
			get { return _langFontL; }
		}

		/// <summary>
		/// 当前语言包小字体
		/// </summary>
		public static Font rFontS {
			get { return _langFontS; }
		}

		/// <summary>
		/// 当前语言类型code
		/// </summary>
		public static string rLangType {
			get { return _langType; }
		}

		#endregion 语言包加载

		#region 内部操作

		/// <summary>
		/// 添加一个语言包组件
		/// </summary>
		/// <param name="c"></param>
		public static void addComp(LangPack_Comp c) {
			_compList.Add(c);
		}

		/// <summary>
		/// 移除一个组件
		/// </summary>
		/// <param name="c"></param>
		public static void removeComp(LangPack_Comp c) {
			_compList.Remove(c);
		}

		// img
		/// <summary>
		/// 添加一个语言包组件
		/// </summary>
		/// <param name="c"></param>
		public static void addImg(LangPack_Img img) {
			_ImgList.Add(img);
		}

		/// <summary>
		/// 移除一个组件
		/// </summary>
		/// <param name="c"></param>
		public static void removeImg(LangPack_Img img) {
			_ImgList.Remove(img);
		}

		public static void AddLangPack_FontComp(long guid, LangPack_FontComp comp) {
			// A repeated guid replaces the earlier component.
			if (!_dicLangPack_FontComp.ContainsKey(guid)) {
				_dicLangPack_FontComp.Add(guid, comp);
			} else {
				_dicLangPack_FontComp[guid] = comp;
			}
		}

		public static void RemoveLangPack_FontComp(long guid) {
			if (_dicLangPack_FontComp.TryGetValue(guid, out LangPack_FontComp value)) {
				_dicLangPack_FontComp.Remove(guid);
			}
		}


		private static void notifyLangChange() {
			// Order: texts, then images, then the `ENotify.LangChange` event, then font
			// components. Null font entries (e.g. destroyed objects) are skipped.
			foreach (var comp in _compList) {
				comp.onLangPackChanged();
			}
			foreach(var img in _ImgList) {
				img.onLangPackChanged();
			}
			Shimmer.Singleton<NotifyManager>.I.Call(ENotify.LangChange);

			foreach (LangPack_FontComp itm in _dicLangPack_FontComp.Values) {
				if (itm != null) {
					itm.OnChangeLangeuage();
				}
			}
		}
		#endregion 内部操作

		#region Read Write

		/// <summary>
		/// 读写当前轻量级数据语言包
		/// </summary>
		public static string rwCurLang{
			// The first read resolves through `rwLang`, which also loads that pack. The setter
			// only stores the code; changing language goes through the `rwLang` setter.
			get { if (_rwCurLang.isNull()) _rwCurLang = rwLang; return _rwCurLang;}
			set { _rwCurLang = value; }//不需要主动改变语言，设置这个需要save
		}

		public static string rwLang {
			get {
				// Defaults to the device language name. `ChineseTraditional` maps to `Chinese` and
				// `Unknown` to `English`, and a code with no usable pack falls back to English.
				// The getter does not write `PlayerPrefs`.
				var langCode = PlayerPrefs.GetString(_ppKey, Application.systemLanguage.ToString());
				if (langCode == SystemLanguage.ChineseTraditional.ToString()) {
					langCode = SystemLanguage.Chinese.ToString();
				} else if (langCode == "Unknown") {
					langCode = SystemLanguage.English.ToString();
				}
				if (loadLang(langCode)) {
					return langCode;
				}
				langCode = SystemLanguage.English.ToString();
				loadLang(langCode);
				return langCode;
			}
			set{
				var langCode = value;
				if (langCode == SystemLanguage.ChineseTraditional.ToString()) {
					langCode = SystemLanguage.Chinese.ToString();
				} else if (langCode == "Unknown") {
					langCode = SystemLanguage.English.ToString();
				}
				// Saves the code that actually loaded: if "French" has no pack, "English" is
				// stored and cached.
				if (loadLang(langCode)) {
					PlayerPrefs.SetString(_ppKey, langCode);
					PlayerPrefs.Save();
					rwCurLang = langCode;
					return;
				}
				langCode = SystemLanguage.English.ToString();
				loadLang(langCode);
				PlayerPrefs.SetString(_ppKey, langCode);
				PlayerPrefs.Save();
				rwCurLang = langCode;
			}
		}

		/// <summary>
		/// 加载语言包，节点内设置语言
		/// </summary>
		/// <param name="code"> zh-CN/en</param>
		/// <returns></returns>
		public static bool loadLang(string code) {
			// Returns true without reloading when the code is already loaded. A pack is found by
			// using the code as its resource name; a missing or disabled pack returns false and
			// keeps the current language.
			if (_langLoaded == code) {
				return true;
			}
			var lp = ResLoader.Load<LangPack>(code);
			if (lp == null || !lp._enabled) {
				return false;
			}
			// A fresh table on each load; a key repeated in the pack keeps its last value.
			_langData = new Hashtable(2048);

			var raw = lp._rawData;
			var count = raw.Length;
			for (var i = 0; i < count; i += 2) {
				_langData[raw[i]] = raw[i + 1];
			}
			_langFontL = lp._fontL;
			_langFontS = lp._fontS;
			_langType = lp._type;

			// Set before the hot-fix read and notification, so a listener calling `loadLang` with
			// the same code returns at once.
			_langLoaded = code;
			// Must follow the assignment of `_langType`, since the fix file path is built from it.
			HotFixLangPackUpCfg();//热更语言包 lang/Fix.txt
			notifyLangChange();

			// After every load the culture is forced to "en", whatever the language, so floats
			// format with '.' as the decimal separator.
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en"); //主要影响float转string，期望用。吧，不期望用 .ToStr()
			System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en"); //  针对UI显示文字
			return true;
		}

		/// <summary> 加载热更文本替换 </summary>
		public static void HotFixLangPackUpCfg() {
			// Old overrides are cleared first, so a language without a fix file ends up with none.
			_fixLangData = null;

			var ss = SingletonUnity<SG_HotFix>.Instance.SynRead("lang\\Fix\\" + LangPack._langType + ".txt");
			if (ss.isNotNull()) {
				// One "key|value" per line, split at the first '|', with both sides trimmed and a
				// literal \n in the value turned into a newline. Example: "btn | Go\nNow" gives
				// key "btn" with a two-line value. Lines without '|' are skipped.
				var strs = ss.Trim().Split('\n');
				var count = strs.Length;
				_fixLangData = new Hashtable(count);
				for (int i = 0; i < count; i++) {
					var a = strs[i];
					if (a.Length == 0 || a[0] == '\n') { continue; } //跳过换行
					var fixLangKeyVal = a.IndexOf('|');
					if (fixLangKeyVal == -1) { continue; }
					var key = a.Substring(0, fixLangKeyVal).Trim();
					fixLangKeyVal += 1;
					var value = a.Substring(fixLangKeyVal).Trim().Replace(@"\n", "\n");
					// The first occurrence of a key wins; later duplicates are logged with their
					// line index and ignored.
					if (_fixLangData.ContainsKey(key)) {
						Ex.log($"重复ID：{key} @ lang\\Fix\\{_langType}.txt : {i} 内容为：{_fixLangData[key]} / {value}", Color.red);
						continue;
					}
					_fixLangData.Add(key, value);
				}
			}
		}

		#endregion Read Write

		#region getter

		public Font _rFontL {
			get { return _fontL; }
		}

		public Font _rFontS {
			get { return _fontS; }
		}

		/// <summary>
		/// When false, `loadLang` rejects this pack.
		/// </summary>
		[SerializeField]
		private bool _enabled = true;

		#endregion getter
	}

	/// <summary>
	///	支持多语言的文本
	/// </summary>
	[RequireComponent( typeof(Text) )]
	public class LangPack_Comp : MonoBehaviour {
		#region 变量，参数

		/// <summary>
		/// When set, this is the key to localize in place of the Text's own content.
		/// </summary>
		[SerializeField]
		private string _customText;
		[SerializeField]
		private bool _useFontL;
		[SerializeField]
		private bool _bestFit;

		private Text _target;
		/// <summary>
		/// The untranslated key, kept so each language switch starts from the key and not from the
		/// last translation.
		/// </summary>
		private string _baseText;
		private Action<string> _onTextChange;
		private Action<Text> _onLangChange;
		private Action<Text, string> _onLangChangeBase;

		public string rCustomText { get { return _customText; } }

		#endregion Variable

		#region Init

		/// <summary>
		/// Registered from `Awake` until `OnDestroy`, so it is refreshed on language changes even
		/// while disabled.
		/// </summary>
		private void Awake() {
			_target = GetComponent<Text>();
			_baseText = _customText.isNotNull() ? _customText : _target.text;
			LangPack.addComp( this );
		}

		private void OnDestroy() {
			LangPack.removeComp( this );
		}

		private void Start() {
			localize();
		}

		#endregion Init

		#region Logic Handler

		private void localize() {
			// Re-fetches `_target` and `_baseText` in case this runs before `Awake` set them.
			if (_target == null) { _target = GetComponent<Text>(); }
			if (_target == null) { return; }
			if (_baseText.isNull()) {
				_baseText = _customText.isNotNull() ? _customText : _target.text;
			}
			if (_baseText.isNull()) { return; }
			// The text is set before the callbacks run, so they see the translated string and the
			// font chosen by `_useFontL`.
			Ex.textSetLocal(_target, _baseText, _useFontL ? LangPack.rFontL : LangPack.rFontS);
			_onTextChange?.Invoke(_target.text);
			_onLangChange?.Invoke(_target);
			_onLangChangeBase?.Invoke(_target, _baseText);
			// Best fit runs last so it measures the final text.
			if (_bestFit) { TextBestFitExtention.MyBestFit(_target); }
		}

		#endregion Logic Handler

		#region Handler

		public void onLangPackChanged() {
			localize();
		}

		/// <summary>
		/// 重新设置文本
		/// </summary>
		public void reSetText(string text) {
			// Both fields are updated so the new key also survives later language switches.
			_customText = text;
			_baseText = text;
			localize();
		}

		public void setOnTextChange(Action<string> action) {
			_onTextChange = action;
		}

		public void setOnLangChange(Action<Text> action) {
			// Applies at once, so the new callback fires immediately with the current text.
			_onLangChange = action;
			localize();
		}
		public void setOnLangChange(Action<Text, string> action) {
			_onLangChangeBase = action;
			localize();
		}

		#endregion Handler
	}
}
