/*
 * Keeps the game's save data in memory as a Hashtable of top-level keys, where a value may itself
 * be a Hashtable of sub-keys. It persists that data either to PlayerPrefs or to a file under
 * persistentDataPath, chosen by _useUnitySave. The storage key is built from the slot number kept
 * in PlayerPrefs, so save, load, hasLocalSave and clearData all follow the current slot. Awake,
 * load or loadFromStr must assign the table before any getData or setData call. The same component
 * also keeps a stack of open UI objects, so Escape or Home closes the topmost active one, or
 * offers to quit from a battle when none is left.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace CommonCode {
    public class SaveLoad : MonoBehaviour {
        /// <summary>
        /// 保存游戏前触发回调事件
        /// </summary>
        public static event Action<SaveLoad> beforeSaveEvent;
        /// <summary>
        /// 从文件加载游戏数据完成时触发回调事件
        /// </summary>
        public static event Action<SaveLoad> afterLoadEvent;

        /// <summary>
        /// Raised by clearData only when the deleted slot is the one held in memory, after the
        /// in-memory table has been emptied.
        /// </summary>
        public static event Action<SaveLoad> onClearEvent;

        //切换账号时，允许自动保存
        public static bool _allowAutoSave = false;
        /// <summary>
        /// Prefix of every slot key: slot 0 is stored under "saveData0" and slot 2 under
        /// "saveData2".
        /// </summary>
        public const string _playerPrefs_saveKey = "saveData";
        /// <summary>
        /// Folder name under Saves, used only by file storage; PlayerPrefs storage ignores it.
        /// </summary>
        [SerializeField] string _curSaveName = "Player";
        /// <summary>
        /// Passed to every JsonRW save and load call, so reading and writing use the same setting.
        /// </summary>
        [SerializeField] bool _isEncode = false;
        [SerializeField] bool _useUnitySave = true;

        /// <summary>
        /// Read only when the app resumes in OnApplicationPause and never reset in this class.
        /// </summary>
        public bool isUrlLinkLock;

        /// <summary>
        /// Top-level save table; null until Awake, load or loadFromStr assigns it, and replaced as
        /// a whole on each load rather than merged.
        /// </summary>
        Hashtable _data;

        /// <summary>
        /// Current save slot, kept in PlayerPrefs under "saveSlot" and 0 when unset; the setter
        /// flushes PlayerPrefs so the choice is written at once, and changing it does not reload
        /// _data.
        /// </summary>
        public static int rwNetSaveSlot { 
            get { 
                return PlayerPrefs.GetInt("saveSlot",0);
            } 
            set {
                PlayerPrefs.SetInt("saveSlot",value);
                PlayerPrefs.Save();
            } 
        }

        /// <summary>
        /// Read again from PlayerPrefs on every access; with the slot set to 3 it yields
        /// "saveData3". It also names the save file when file storage is used.
        /// </summary>
        public static string rSaveKey{get{return _playerPrefs_saveKey+rwNetSaveSlot.ToString();}}

        /// <summary>
        /// Builds the same key as rSaveKey for any slot without changing the current one.
        /// </summary>
        public string _rSaveKeyById(int slotId) {
            return _playerPrefs_saveKey+slotId.ToString();
        }
        /// <summary>
        /// persistentDataPath/Saves/存档名
        /// </summary>
        /// <returns></returns>
        public string getSaveDir() {
            // save creates this folder when it does not exist yet.
            return $"{getRootDir()}/Saves/{_curSaveName}";
        }

        /// <summary>
        /// Same folder as getSaveDir plus a file name; save and load build their own path from
        /// rSaveKey instead.
        /// </summary>
        public string getSavePath(string fileName) {
            return $"{getRootDir()}/Saves/{_curSaveName}/{fileName}";
        }
        static string getRootDir() 
        { 
            return Application.persistentDataPath;
        }

        /// <summary>
        /// An empty table with initial capacity 256 lets getData and setData work before any load.
        /// </summary>
        void Awake() {
            _data = Ex.sync( new Hashtable(256) );
        }
        
        //当手机端进入游戏，会尝试打开本地访问链接
        private void OnApplicationPause(bool pauseStatus)
        {
            // A false pauseStatus means the app has come back to the foreground.
            if (pauseStatus == false)//回到游戏
            {
                if (isUrlLinkLock)
                {
                    JalmeDex.Game_GlbFunc.screenLock("",false,JalmeDex.eScreenLock.msgBlink);
                }
            }
        }
         
        public string save() {
            beforeSaveEvent?.Invoke( this );
            
            try
            {
                // A missing guide entry counts as false, so nothing is written until the guide is
                // done; beforeSaveEvent has already run even then, and an exception from this
                // check is ignored and saving continues.
                bool guide_firstPlay = getData("guide", "_guide_firstPlay", false);
                if (!guide_firstPlay)//未完成新手引导,不存档
                {
                    return "";
                }
            }
            catch (Exception e)
            {
            }

            // Runs after the guide check and before serialising, so its handlers can still change
            // _data.
            _evtSaveOnPause?.Invoke();
            if (_useUnitySave) {
                string _saveStr = JsonRW.saveStr( _data, _isEncode, -1 );
                // When Ex.isNull holds for the result, it is returned without writing, so the
                // previously stored save remains.
                if (Ex.isNull(_saveStr)) {
                    return _saveStr;
                }
                PlayerPrefs.SetString( rSaveKey, _saveStr );
                PlayerPrefs.Save();
                return _saveStr;
            }
            else {
                string saveDir = getSaveDir();
                if (!Directory.Exists(saveDir)) {
                    Directory.CreateDirectory(saveDir);
                }
                // File storage uses the slot key as the file name, e.g.
                // persistentDataPath/Saves/Player/saveData0.
                string path = saveDir + "/" + rSaveKey;
                return JsonRW.save( _data, path, _isEncode, -1 );
            }
        }
        /// <summary>
        /// 从字符串加载存档数据
        /// </summary>
        /// <param name="saveStr"></param>
        /// <returns>
        /// true  : 成功
        /// false : 失败
        /// </returns>
        public bool loadFromStr(string saveStr) {
            // A parse exception is logged and handled like a null result: _data becomes an empty
            // table and false is returned, yet afterLoadEvent still fires, so listeners see an
            // empty save.
            Dictionary<string, object> d = null;
            try {
                d = JsonRW.loadStr<Dictionary<string, object>>( saveStr, _isEncode );
            }
            catch ( Exception e ) {
                Debug.LogException( e );
                d = null;
            }
            bool rtn = false;
            if ( d == null ) {
                _data = Ex.sync( new Hashtable(256) );
            }
            else {
                // Nested Dictionaries become Hashtables because the sub-key methods fetch inner
                // tables with 'as Hashtable'; one left as a Dictionary would make getData(key,
                // subKey) return its default and setData(key, subKey) overwrite it. Only the first
                // level is converted.
                _data = Ex.sync( new Hashtable( d ) );
                foreach ( KeyValuePair<string, object> pair in d ) {
                    if ( pair.Value is Dictionary<string, object> ) {
                        _data[ pair.Key ] = Ex.sync(new Hashtable( pair.Value as Dictionary<string, object> ));
                    }
                }
                rtn = true;
            }
            afterLoadEvent?.Invoke( this );
            return rtn;
        }

        /// <summary>
        /// Same conversion as loadFromStr, but exceptions from JsonRW are not caught here, and
        /// afterLoadEvent is then not raised; a null result from JsonRW gives an empty table.
        /// </summary>
        public void load() {
            Ex.log("加载本地数据", Color.red, "");
            if (_useUnitySave) {
                // A missing key gives an empty string to JsonRW.loadStr.
                string loadStr = PlayerPrefs.GetString(rSaveKey,"");
                Dictionary<string, object> d = JsonRW.loadStr<Dictionary<string, object>>( loadStr, _isEncode );
                if ( d == null ) {
                    _data = Ex.sync( new Hashtable(256) );
                }
                else {
                    _data = Ex.sync( new Hashtable( d ) );
                    foreach ( KeyValuePair<string, object> pair in d ) {
                        if ( pair.Value is Dictionary<string, object> ) {
                            _data[ pair.Key ] = Ex.sync(new Hashtable( pair.Value as Dictionary<string, object> ));
                        }
                    }
                }
            }
            else {
                string path = getSaveDir() + "/" + rSaveKey;
                Dictionary<string, object> d = JsonRW.load<Dictionary<string, object>>( path, _isEncode );
                if ( d == null ) {
                    _data = Ex.sync( new Hashtable(256) );
                }
                else {
                    _data = Ex.sync( new Hashtable( d ) );
                    foreach ( KeyValuePair<string, object> pair in d ) {
                        if ( pair.Value is Dictionary<string, object> ) {
                            _data[ pair.Key ] = Ex.sync(new Hashtable( pair.Value as Dictionary<string, object> ));
                        }
                    }
                }
            }
            afterLoadEvent?.Invoke( this );
        }

        /// <summary>
        /// Reads PlayerPrefs whatever _useUnitySave says, so with file storage it returns whatever
        /// that slot key holds in PlayerPrefs.
        /// </summary>
        public string getLocalSaveStr() {
            return PlayerPrefs.GetString( rSaveKey, "" );
        }

        /// <summary>
        /// A save counts as present only when it parses into a dictionary, so a stored string
        /// JsonRW cannot read as one counts as no save; the whole save is parsed on every call.
        /// </summary>
        public bool  hasLocalSave() {
            if (_useUnitySave) {
                Dictionary<string, object> d = JsonRW.loadStr<Dictionary<string, object>>(PlayerPrefs.GetString(rSaveKey,""), _isEncode );
                return d != null;
            }
            else {
                string saveDir = getSaveDir();
                string path = saveDir + "/" + rSaveKey;
                Dictionary<string, object> d = JsonRW.load<Dictionary<string, object>>( path, _isEncode );
                return d != null;
            }
        }

        /// <summary>
        /// Missing keys and stored nulls give defVal, and a value already of type T is returned as
        /// is. A value whose TypeCode is Empty or Object is cast directly, and a mismatch throws
        /// and gives defVal. Primitives and strings are converted to defVal's runtime type: a
        /// stored long 5 read with getData("lv", 0) becomes int 5, while "abc" read the same way
        /// fails and gives 0. A null defVal makes GetType throw, so such reads return null.
        /// </summary>
        public T getData<T>(string key, T defVal) {
            object val = _data[ key ];
            if ( val == null ) {
                return defVal;
            }
            // 这两行有GC
            if ( val is T ) {
                return (T)val;
            }
            try {
                TypeCode typeCode = Convert.GetTypeCode( val );
                if ( typeCode <= TypeCode.Object ) {
                    return (T)val;
                }
                else {
                    return (T)Convert.ChangeType( val, defVal.GetType() );
                }
            } catch {
                return defVal;
            }
        }
        /// <summary>
        /// True for a key that is present even with a null value, whereas getData treats a null
        /// value as missing.
        /// </summary>
        public bool hasData( string key ) {
            return _data.ContainsKey( key );
        }
        public void setData(string key, object val) {
            _data[ key ] = val;
        }

        /// <summary>
        /// Returns defVal when the key is missing, its value is not a Hashtable or the sub-key is
        /// missing; otherwise converts the value by the same rules as getData(key, defVal).
        /// </summary>
        public T getData<T>(string key, string subKey, T defVal) {
            object val;
            if ( ( val = _data[ key ] ) == null ) {
                return defVal;
            }
            Hashtable hashtable = val as Hashtable;
            if ( hashtable == null ) {
                return defVal;
            }
            if ( ( val = hashtable[ subKey ] ) == null ) {
                return defVal;
            }
            if ( val is T ) {
                return (T)val;
            }
            try {
                TypeCode typeCode = Convert.GetTypeCode( val );
                if ( typeCode <= TypeCode.Object ) {
                    return (T)val;
                }
                else {
                    return (T)Convert.ChangeType( val, defVal.GetType() );
                }
            } catch {
                return defVal;
            }
        }
        /// <summary>
        /// False when the top-level value is absent or not a Hashtable, even if the key itself
        /// exists.
        /// </summary>
        public bool hasData( string key, string subKey ) {
            object val;
            if ( ( val = _data[ key ] ) == null ) {
                return false;
            }
            Hashtable hashtable = val as Hashtable;
            if ( hashtable == null ) {
                return false;
            }
            return hashtable.ContainsKey( subKey );
        }
        /// <summary>
        /// A missing key or a value that is not a Hashtable gets a new inner table of capacity 128,
        /// so a number stored earlier by setData(key, val) is discarded.
        /// </summary>
        public void setData(string key, string subKey, object val) {
            object tmp;
            if ( ( tmp = _data[ key ] ) == null || !( tmp is Hashtable ) ) {
                tmp = Ex.sync(new Hashtable(128));
                _data[ key ] = tmp;
            }
            ( tmp as Hashtable )[ subKey ] = val;
        }

        /// <summary>
        /// An empty key, the default, clears the whole table; a null key throws on Length.
        /// </summary>
        public void delData(string key = "") {
            if ( key.Length == 0 ) {
                _data.Clear();
                return;
            }
            _data.Remove( key );
        }

        /// <summary>
        /// Does nothing when the key is missing or not a Hashtable; an emptied inner table is kept,
        /// so hasData(key) stays true.
        /// </summary>
        public void delData(string key, string subKey) {
            object tmp;
            if ( ( tmp = _data[ key ] ) == null || !( tmp is Hashtable ) ) {
                return;
            }
            ( tmp as Hashtable ).Remove( subKey );
        }

        /// <summary>
        /// Deletes the PlayerPrefs entry of any slot, e.g. clearData(1) removes "saveData1",
        /// touching only PlayerPrefs whatever _useUnitySave is. Memory is cleared and onClearEvent
        /// raised only for the current slot.
        /// </summary>
        public void clearData(int slotIndex) {
            if(slotIndex == rwNetSaveSlot)//当前内存中的存档和要删除的存档相同, 内存存档数据也要清除
            {
                _data.Clear();
                onClearEvent?.Invoke(this);
            }
            PlayerPrefs.DeleteKey(_playerPrefs_saveKey+slotIndex.ToString());
            PlayerPrefs.Save();
        }


        #region 监控系统消息
        /// <summary>
        /// Escape or Home is handled only when the version is not debug_internal. It first closes
        /// the topmost active registered UI; when none is closed, a quit confirmation appears only
        /// inside a level with a player and a Ui_Battle instance, and confirming calls QuitGame.
        /// </summary>
        void Update() {
            //当前画面被锁定,此时不再允许调用系统关闭按钮(紧急情况除外)
            if (JalmeDex.Game_GlbFunc.isScreenLocked())
                return;

            if (Input.GetKeyDown(KeyCode.Escape) 
                || Input.GetKeyDown(KeyCode.Home)){
                if (Vals.Inst._versionType._curVersion != versionType.debug_internal)
                {
                    if (JalmeDex.Game_GlbFunc.isScreenLocked())
                        return;
                    
                    bool rt = closeLastUI();
                    if ( !rt ) {
                        Ex.log("没有UI可关闭了，尝试关闭游戏", Color.yellow,"");

                        if (!JalmeDex.Game_Level.rIsInLevel)//非战斗关卡
                            return;
                        if (JalmeDex.Game_Level.rwInst.rPlayer == null)
                            return;
                            
                        if (Glb<JalmeDex.Ui_Battle>.hasInst)
                        {
                            JalmeDex.Game_ExFunc.popMsgBox("ui_quitgame","ui_quitgame_desc",
                            "ui_quitgame_btn_cfm",false,() => 
                            {
                                FENNERA.FENNERACommon.QuitGame();
                            }, null, 0, TextAnchor.UpperLeft, 1, null, false);
                        }
                    }
                    
                }
            }
        }
        /// <summary>
        /// Registered UI objects in the order they were opened, the last one on top; every entry
        /// has a close callback in ui_dic.
        /// </summary>
        List<GameObject> ui_list = new List<GameObject>();
        Dictionary<GameObject, Action> ui_dic = new Dictionary<GameObject, Action>();
        /// <summary>
        /// Pushes go to the top. Adding an object that is already listed moves it to the top and
        /// replaces its callback instead of duplicating it. A null object or null callback is
        /// ignored, so every listed object has a non-null callback.
        /// </summary>
        public void addUIItem(GameObject go, Action onClose) {
            if (go == null)
                return;
            if (onClose == null)
                return;

            if (ui_list.Contains(go)) {
                ui_list.Remove(go);
                ui_dic[go] = onClose;
            }
            else {
                ui_dic.Add(go, onClose);
            }
            ui_list.Add(go);
        }

        /// <summary>
        /// Unregistering an object that is not listed does nothing.
        /// </summary>
        public void removeUIItem(GameObject go) {
            if (ui_list.Contains(go)) {
                ui_list.Remove(go);
                ui_dic.Remove(go);
            }
        }
        
        /// <summary>
        /// True when no other non-null active entry exists, whether or not go itself is listed.
        /// Example: with A active and B inactive, IsLastUI(A) is true and IsLastUI(C) is false.
        /// </summary>
        public bool IsLastUI(GameObject go) {
            if (ui_list.Contains(go)) {
                foreach (GameObject item in ui_list) {
                    if (item == null)
                        continue;
                    if (!item.activeInHierarchy)
                        continue;

                    if (go == item)
                        continue;
                    return false;
                }

                return true;
            }
            else {
                foreach (GameObject item in ui_list) {
                    if (item == null)
                        continue;
                    if (!item.activeInHierarchy)
                        continue;

                    return false;
                }

                return true;
            }
        }

        // 引导界面无法退出
        public bool closeLastUI() {
            if ( JalmeDex.Ui_Guide.isInGuide() ) {
                return false;
            }
            if ( ui_list.Count < 1 ) {
                return false;
            }
            List<GameObject> destroyList = new List<GameObject>();
            foreach (GameObject item in ui_list) {
                if (null == item)
                    destroyList.Add(item);
            }
            foreach (GameObject item1 in destroyList) {
                ui_list.Remove(item1);
                ui_dic.Remove(item1);
            }
            // Scans from the top down and calls the callback of the first active object. That
            // entry stays listed and leaves only through removeUIItem or once its object is
            // destroyed; inactive entries are skipped, not removed.
            for (int i = ui_list.Count - 1; i >= 0; i--) {
                var go = ui_list[i];
                if (go.activeInHierarchy) {
                    Ex.log("UI关闭 : " + go.name, Color.yellow, "");
                    ui_dic[go]?.Invoke();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Raised by save just before serialising, and only when the guide check lets the save go
        /// ahead.
        /// </summary>
        public event Action _evtSaveOnPause;
        #endregion
    }
}
