/*
 * Setting debug calls GlobalAccountDao.ThirdLoginOrCreate with the account, the platform and a
 * version, then prints the result.
 */
using UnityEngine;

namespace DataNet
{
    public class ThirdLoginTest : MonoBehaviour
    {
        public string account;
        public string platform = "yb";
        public string version;
        public bool debug = false;
        void Update()
        {
            if (debug)
            {
                debug = false;
                string v = this.version;
                // An empty or null version field falls back to the running build's
                // Application.version.
                if (string.IsNullOrEmpty(v))
                {
                    v = Application.version;
                }
                GlobalAccountDao.ThirdLoginOrCreate(account, this.platform,v, (result) =>
                {
                    print("登录结果:" + result);

                });
            }
        }
    }
}
