/*
 * Setting debug sends accountName and password as form fields to serverUrl plus dataPath through
 * DataNetManager.SendMsg, then prints the returned result and message.
 */
using UnityEngine;

namespace DataNet
{
    public class RHeaderTest : MonoBehaviour
    {
        public string serverUrl = "http://203.0.113.14:8080/AccountServer";
        public string dataPath = "/account/test";

        public string accountName;
        public string password;

        public bool debug = false;

        void Start()
        {

        }
        void Update()
        {
            if (debug)
            {
                debug = false;
                // The form is rebuilt on each trigger, so edits to the fields take effect on the
                // next send.
                MyWWWForm wf = new MyWWWForm();
                wf.AddField("accountName", accountName);
                wf.AddField("password",password);
                DataNetManager.SendMsg(serverUrl, dataPath,
                    wf, (result, msg) =>
                    {
                        print("结果:" + result + "," + msg);
                    }
                    , 0f);
            }
        }
    }

}
