/*
 * A manual request test. Setting debug makes Update call Test, which reads a local file into a
 * form and starts the DoAccess coroutine. DoAccess builds a JSON wrapper of WfField entries. It
 * then sends a fixed body as a PUT with the mode header and a form content type. It waits up to
 * ten seconds of real time and logs a timeout, an error or the response. Every path ends by
 * aborting and disposing the request.
 */
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

namespace DataNet
{
    public class STest : MonoBehaviour
    {
        /// <summary>
        /// 产品请求模式
        /// </summary>
        private const string P_MODE = "x-p-mode";
        private const string BS1 = "bs1";
        
        public bool debug = false;

        string serverUrl = "http://localhost:8080/GJServer";

        /// <summary>
        /// The whole file is read as UTF-8. Any exception is logged with the path, and null is
        /// returned.
        /// </summary>
        static string ReadFile()
        {
            string str = null;
            string path = "E:/archive/data.txt";
            try
            {
                FileStream stream = new FileStream( path,FileMode.Open);
                byte[] bb = new byte[stream.Length];
                stream.Read(bb, 0, bb.Length);
                stream.Close();
                return Encoding.UTF8.GetString(bb);
            }
            catch (System.Exception e)
            {
                Debug.Log("读取文件出错:" + path);
                Debug.LogException(e);
            }
            return str;
        }
        void Update()
        {
            if (debug)
            {
                debug = false;
                Test();
            }
        }

        void Test()
        {
            string dataUrl = "/Game/login";
            string data = ReadFile();
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("data", data);
            StartCoroutine(DoAccess(serverUrl, dataUrl, wf, data));
        }
        
        /// <summary>
        /// 提交数据到别的服务器
        /// </summary>
        private static IEnumerator DoAccess(string url, string dataUrl, MyWWWForm wf, string data)
        {
            byte[] bodyRaw = null;
            
            data = "m9HBLN0yrub/++NU7MLolzbr+xLnLhHamE9pFJ8mPU75MP";
            // JsonUtility serializes the single key/value pair through the list field of the
            // wrapper.
            JsonListHelpEntity<WfField> entity = new JsonListHelpEntity<WfField>();
            WfField fType = new WfField("data",data);
            entity.list = new System.Collections.Generic.List<WfField>();
            entity.list.Add(fType);
            string dd = JsonUtility.ToJson(entity);
            
            
            data = "dsfsdfsdf";
            // Encoding.Unicode is UTF-16 little-endian, two bytes per character, so this
            // nine-character body becomes 18 bytes.
            bodyRaw = Encoding.Unicode.GetBytes(data);
            
            // UnityWebRequest.Put sends the raw bytes as the body. The buffer download handler
            // keeps the response bytes for reading afterwards.
            var www = UnityEngine.Networking.UnityWebRequest.Put(url + dataUrl, bodyRaw);
            
            www.SetRequestHeader(P_MODE, BS1);
            www.SetRequestHeader("Content-type","application/x-www-form-urlencoded;charset=utf-8");
            www.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
            
            www.SendWebRequest();

            float beginTime = Time.realtimeSinceStartup;
            float waitTime = 10f;
            bool isTimeOut = false;
            // realtimeSinceStartup is not affected by timeScale. With beginTime 100 the loop keeps
            // yielding until 110 and then marks a timeout.
            while (!www.isDone)
            {
                if (beginTime + waitTime > Time.realtimeSinceStartup)
                {
                    yield return null;
                }
                else
                {
                    isTimeOut = true;
                    break;
                }
            }
            if (isTimeOut)
            {
                Debug.Log("Connect time out." );
            }
            else if (www.error != null)
            {
                Debug.Log(url + ","+ dataUrl );
                Debug.Log(  "error:" + www.error);
            }
            else
            {
                print("返回:" + www.downloadHandler.data);
            }
            // Abort stops a request still in flight after a timeout. Dispose then frees the native
            // request on every path.
            www.Abort();
            www.Dispose();
        }
    }

    /// <summary>
    /// The Serializable attribute lets JsonUtility write the key and value fields when this struct
    /// sits inside a serialized list.
    /// </summary>
    [System.Serializable]
    public struct WfField
    {
        public string key;
        public string value;

        public WfField(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
