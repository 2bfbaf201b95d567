/*
 * A singleton whose Awake and Start do nothing; its Destroy only clears the shared instance
 * through the base Singleton.
 */
using Shimmer;

namespace Shimmer
{
    public class BattleManager : Singleton<BattleManager>, Interface.IAwake, Interface.IStart, Interface.IDestroy
    {

        public void Awake()
        {
        }

        public void Start()
        {
        }

        public override void Destroy()
        {
            base.Destroy();
        }
    }
}
