/*
 * Lazily loads the season-activity asset from resources on first access. When a hot-update file
 * yields parseable JSON, that JSON replaces the serialized data wholesale, and rInfo returns
 * whichever data ended up in place. Read and parse exceptions are swallowed, so a bad file leaves
 * the asset's values.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    [CreateAssetMenu(fileName = "GActivity_SeasonActivity", menuName = "GameActivity/GActivity_SeasonActivity")]
    public class GActivity_SeasonActivity : ScriptableObject
    {
        private static GActivity_SeasonActivity _instance;

        public static GActivity_SeasonActivity instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ResLoader.Load<GActivity_SeasonActivity>("Config/GameActivity/GActivity_SeasonActivity");
                    _instance.Init();
                }

                return _instance;
            }
        }

        [SerializeField] private Game_ActivitySA _info;

        private void Init()
        {
            try
            {
                HotReadData();
            }
            catch
            {
            }
        }

        private void HotReadData()
        {
            string data = SG_HotFix.Instance.SynRead("saGameConfig.txt");
            if (data.isNotNull())
            {
                var cfg = JsonRW.loadStr<Game_ActivitySA>(data, false);
                // A null parse result returns early, keeping the previous _info rather than
                // setting it to null.
                if (cfg == null)
                {
                    return;
                }
                
                _info = cfg;
            }
        }

        public static Game_ActivitySA rInfo { get { return instance._info; } }
    }
}
