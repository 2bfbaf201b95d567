/*
 * A config asset that lists which values the cheat checker watches and the limits for each, plus a
 * master on/off switch. When it initializes, it replaces its serialized fields with JSON read
 * through SG_HotFix. If the read yields no text, or the text fails to parse, the asset's own
 * values stay.
 */
using UnityEngine;
using System;
using CommonCode;

namespace JalmeDex {
    [ConfigPath("CheckCheatData")]
    [CreateAssetMenu(fileName = "CheckCheatData", menuName = "CheckCheatData/CheckCheatData")]
    public class CheckCheatData : SingletonConfig<CheckCheatData>
    {
        public bool _check = true;

        [Serializable]
        public class CheckCheatInfo {
            /// <summary>
            /// This is parsed from typeStr on every access, so the type always follows the current
            /// string.
            /// </summary>
            public CheckManager.eCheckType type {
                get {
                    return typeStr.toEnum<CheckManager.eCheckType>();
                }
            }
            public string typeStr;
            public string id;

            public int banCount;
            public int warningCount;
            public int banWarningCount;
            /// <summary>
            /// This is the minimum number of seconds between two checks of this entry. CheckManager
            /// adds it to the entry's last check time.
            /// </summary>
            public float invTime;
        }

        public CheckCheatInfo[] _info;

        protected override void OnInit()  {
            HotReadData();
        }

        private void HotReadData() {
            string strJson = SingletonUnity<SG_HotFix>.Instance.SynRead("checkCheatData.txt");
            if (strJson.isNotNull()) {
                CheckCheatData obj = CommonCode.JsonRW.loadStr<CheckCheatData>(strJson);
                if (obj == null) {
                    return;
                }
                // Only these two fields are copied from the parsed object. The asset's other state
                // is left as it was.
                _check = obj._check;
                _info = obj._info;
            }
        }
    }
}
