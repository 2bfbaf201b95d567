/*
 * Setting debug makes the next Update clear it and fire debugEvent. The event can be wired to
 * SwitchServer, which asks GlobalAccountDao to switch to toServer and logs the result.
 */
using UnityEngine;
using UnityEngine.Events;

namespace DataNet
{
    public class SwitchServerTest : MonoBehaviour
    {
        public string toServer;

        public UnityEvent debugEvent;
        public bool debug = false;
        void Start()
        {

        }
        void Update()
        {
            if (debug)
            {
                debug = false;
                debugEvent.Invoke();

            }
        }

        public void SwitchServer()
        {
            GlobalAccountDao.SwitchToServer(toServer, (result) =>
             {
                 Debug.Log("切换服务器:" + result);

             });
        }

    }
}
