/*
 * A round-trip stress test for saves. BeginCheck starts a coroutine that runs checkCount
 * iterations. Each iteration builds random orgData, then compresses and encrypts it into data,
 * then decrypts and decompresses it into pData. The coroutine gives up a frame every checkInterval
 * iterations. An empty pData is logged as an error and stops the run.
 */
using System.Collections;
using System.Text;
using UnityEngine;
namespace DataNet
{
    public class SArchiveParseTest : MonoBehaviour
    {
        public int checkCount = 10000;
        public int checkInterval = 10;
        public string accountName;
        public string pKey;
        public int slot;
        [TextArea]
        public string orgData;
        [TextArea]
        public string data;
        [TextArea]
        public string pData;
        public Vector2Int orgLengthRange = new Vector2Int(1000, 3000);
        private static string allChar = "A,B,C,D,E,F,G,H,J,K,M,N,P,Q,R,S,T,U,W,X,Y,a,b,c,d,e,f,g,h,i,j,k,l,m,n,o,p,q,r,s,t,u,v,w,x,y,z, ,|,\",',:,;,+,-,=,\r,\n,*,(,),{,},[,],&,^,%,$,#,@,!,~,`,.,?,/,\t";
        /// <summary>
        /// The list is split on commas, so only its length is used below.
        /// </summary>
        private static string[] allCharArray = allChar.Split(',');
        void Start()
        {

        }
        void Update()
        {

        }

        void ParseSe()
        {
            string temp = JalmeDex.SaveSecurityUtil.Decrypt(this.data, pKey, slot, accountName);
            this.pData = CommonCode.SG_GZIP.Decompress(temp);
        }

        void SeSave()
        {
            string temp = CommonCode.SG_GZIP.Compress(orgData);
            this.data = JalmeDex.SaveSecurityUtil.Encrypt(temp, pKey, slot, accountName);
        }
        void CreateOrgData()
        {
            // The upper bound is exclusive, so with (1000, 3000) lengths run from 1000 to 2999.
            int len = Random.Range(orgLengthRange.x, orgLengthRange.y);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < len; i++)
            {
                int index = Random.Range(0,allCharArray.Length);
                // The appended character is a code from 0 to index-1, not the array entry, so the
                // text is made of low code points, many of them control characters.
                // Random.Range(0,0) returns 0.
                char c = (char)(Random.Range(0,index));
                sb.Append(c);
            }
            this.orgData =  sb.ToString();
        }

        void BeginCheck()
        {
            StopAllCoroutines();
            StartCoroutine(CheckIE());
        }
        IEnumerator CheckIE()
        {
            int i2 = 0;
            for (int i = 0; i < this.checkCount; i++)
            {
                // i2 counts before the work runs, so with checkInterval 10 the frame yield happens
                // before every tenth iteration. Values of 1 or less yield before every iteration.
                if(++i2 >= checkInterval)
                {
                    i2 = 0;
                    yield return null;
                }

                Debug.Log("检测次数:"+(i+1));
                CreateOrgData();
                SeSave();
                ParseSe();
                // Only an empty result counts as failure.
                if (pData.Equals(""))
                {
                    Debug.LogError("出错了");
                    break;
                }
            }
            yield return null;
        }
    }

}
