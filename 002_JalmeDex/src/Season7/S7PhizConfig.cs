/*
 * Loads a list of phiz sprites from Config_S7/S7PhizConfig on first use, caches it in _instance
 * and serves the sprites by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season7
{
    [CreateAssetMenu(fileName = "S7PhizConfig", menuName = "Season/S7PhizConfig")]
    public class S7PhizConfig : ScriptableObject
    {
        public List<Sprite> phizs = new List<Sprite>();

        static S7PhizConfig _instance;

        public static S7PhizConfig instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance =
                        CommonCode.ResLoader.Load<S7PhizConfig>("Config_S7/S7PhizConfig");
                }

                return _instance;
            }
        }

        /// <summary>
        /// The index wraps, so with 5 sprites index 7 returns the sprite at 2.
        /// </summary>
        public Sprite GetPhizIcon(int index)
        {
            index %= phizs.Count;
            return phizs[index];
        }
    }
}
