/*
 * Lazily loads the capsule-toys activity asset from resources the first time instance is read. It
 * then tries to replace the asset's serialized settings with JSON read from a hot-update file, and
 * rInfo returns whichever data ended up in place. If the file is empty, fails to parse or throws,
 * the values stored in the asset stay in use.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    [CreateAssetMenu(fileName = "GActivity_CapsuleToysConfig", menuName = "GameActivity/GActivity_CapsuleToysConfig")]
    public class GActivity_CapsuleToysConfig : ScriptableObject
    {
        private static GActivity_CapsuleToysConfig _instance;
        public static GActivity_CapsuleToysConfig instance
        {
            get
            {
                // The load and Init run once per process; later reads reuse the cached asset.
                if (_instance == null)
                {
                    _instance = ResLoader.Load<GActivity_CapsuleToysConfig>("Config/GameActivity/GActivity_CapsuleToysConfig");
                    _instance.Init();
                }

                return _instance;
            }
        }

        [SerializeField]
        private Game_ActivityCapsuleToys _info;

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
            string data = SG_HotFix.Instance.SynRead("capsuleToys.txt");
            if (data.isNotNull())
            {
                var cfg = JsonRW.loadStr<Game_ActivityCapsuleToys>(data, false);
                if (cfg == null)
                {
                    return;
                }

                _info = cfg;
            }
        }

        public static Game_ActivityCapsuleToys rInfo { get { return instance._info; } }
    }
}
