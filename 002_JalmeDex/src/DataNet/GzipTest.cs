/*
 * A stress test for the SG_GZIP round trip. Setting debug starts a coroutine that runs count
 * iterations, one per frame. Each iteration compresses and then decompresses a random digit
 * string. The first exception logs an error, stores the input and the compressed text in the
 * inspector fields, and ends the run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DataNet
{
    public class GzipTest : MonoBehaviour
    {
        public string oldStr;
        public string data;
        public bool debug = false;
        public int count = 1000;//测试次数
        void Update()
        {
            if (debug)
            {
                debug = false;
                // Stopping first means a new trigger restarts the run rather than running two
                // loops side by side.
                StopAllCoroutines();
                StartCoroutine(TestGzip());
            }
        }

        IEnumerator TestGzip()
        {

            for (int i = 0; i < count; i++)
            {
                Debug.Log(i + "");
                if (!Test())
                {
                    Debug.Log("出错");
                    yield break;
                }
                yield return null;
            }

            Debug.Log("完成");
        }


        bool Test()
        {
            // Integer Random.Range excludes the maximum, so lengths run from 9000 to 14999 and the
            // digits from 0 to 8.
            int len = Random.Range(9000, 15000);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < len; i++)
            {
                sb.Append(Random.Range(0, 9) + "");
            }

            string str = sb.ToString();
            string temp = null;
            try
            {
                temp = CommonCode.SG_GZIP.Compress(str);
                string str2 = CommonCode.SG_GZIP.Decompress(temp);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                // temp stays null when Compress itself threw, so data is empty in that case.
                this.oldStr = str;
                this.data = temp;
                return false;
            }
            return true;
        }
    }
}
