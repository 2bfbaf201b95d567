/*
 * An inspector tool for inspecting and rebuilding save archives. The intended chain is: ParseSe
 * decrypts data into pData with pKey, slot and accountName; ParseBase64 then decodes pData into
 * aData. SeSave encrypts data into sData, and ToBase64 turns data into plain Base64 in pData.
 * CheckBase64 and the check flag report characters outside the Base64 alphabet. ToRightBase64
 * repairs a string whose last character is a stray.
 */
using CommonCode;
using System;
using UnityEngine;
using Object = UnityEngine.Object;
namespace DataNet
{
    /// <summary>
    /// 用于服务器解析存档格式归档
    /// </summary>
    public class SArchiveParse : MonoBehaviour
    {
        public string accountName;
        public string pKey;
        public int slot;
        public bool check;
        [TextArea]
        public string data;
        [TextArea]
        public string pData;
        [TextArea]
        public string aData;
        [TextArea]
        public string sData;
        void Start()
        {

        }
        void Update()
        {

        }
        void ToBase64()
        {
            byte[] d = System.Text.Encoding.UTF8.GetBytes(this.data);
            pData = System.Convert.ToBase64String(d);
            print("长度:" + pData.Length);

        }
        void ParseSe()
        {
            pData = JalmeDex.SaveSecurityUtil.Decrypt(this.data, pKey, slot, accountName);
            print(pData);
        }

        void ParseBase64()
        {
            aData = Decompress(pData);
            print(aData);
        }

        void SeSave()
        {
            sData = JalmeDex.SaveSecurityUtil.Encrypt(this.data, pKey, slot, accountName);
        }

        void CheckBase64()
        {
            // Character code 25 and commas are removed from the text before the scan.
            this.data = this.data.Replace(((char)25) + "", "");
            this.data = this.data.Replace(",", "");
            // The scan starts at index 50, so the first 50 characters are not checked. Each bad
            // position is printed with its character code cast to byte.
            for (int i = 50; i < this.data.Length; i++)
            {
                if (!IsRightBase64Char(this.data[i]))
                {
                    print("base64不正确:" + i + ":" + ((byte)this.data[i]));
                }
            }
            print("正确bas64");
        }

        /// <summary>
        /// Only the standard Base64 alphabet plus '=' is accepted. URL-safe '-' and '_' and
        /// whitespace are rejected.
        /// </summary>
        static bool IsRightBase64Char(char c)
        {
            if ((c >= 'a' && c <= 'z')
                || (c >= 'A' && c <= 'Z')
                || (c >= '0' && c <= '9')
                || c == '+' || c == '/' || c == '='
                )
                return true;
            return false;
        }

        /// <summary>
        /// This acts only when the length is not a multiple of 4 and the last character is invalid.
        /// m = (len-1)%4 counts the valid characters in the final group. For example, "abcdef?" has
        /// length 7 and m = 2, so it becomes "abcdef==". With m = 3 the stray becomes "=", with m =
        /// 0 it is dropped, and m = 1 only logs an error. An empty string is returned unchanged.
        /// </summary>
        static string ToRightBase64(string str)
        {
            int len = str.Length;

            if ((len % 4) == 0)
            {
                return str;//正常长度
            }

            if (IsRightBase64Char(str[len - 1]) == false)
            {
                int m = (len - 1) % 4;
                if (m == 1)
                {
                    Debug.LogError("格式不正确");
                }
                else if (m == 2)
                {
                    str = str.Substring(0, len - 1) + "==";
                }
                else if (m == 3)
                {
                    str = str.Substring(0, len - 1) + "=";
                }
                else
                {
                    str = str.Substring(0, len - 1);
                }
            }
            return str;
        }
        string Decompress(string str)
        {
            string dStr = str;
            // Text with the SG_GZIP version prefix is treated as compressed: the prefix is
            // stripped, and the rest is Base64-decoded, gunzipped and read as UTF-8. Anything else
            // is decoded as plain Base64.
            if (dStr.StartsWith(SG_GZIP.versionGZIP))
            {
                dStr = dStr.Remove(0, SG_GZIP.versionGZIP.Length);
                int len = dStr.Length;
                print("长度:" + len);
                // With check set, only the first illegal character is reported. The padding repair
                // then runs before decoding.
                if (check)
                {
                    for (int i = 0; i < len; i++)
                    {
                        if (IsRightBase64Char(dStr[i]) == false)
                        {
                            print("非法字符:" + dStr[i]);
                            break;
                        }
                    }

                    dStr = ToRightBase64(dStr);
                }

                // Convert.FromBase64String throws on text it cannot decode. Nothing here catches
                // that.
                byte[] temp = SG_GZIP.Decompress(System.Convert.FromBase64String(dStr));
                return System.Text.Encoding.UTF8.GetString(temp);
            }
            byte[] bb = System.Convert.FromBase64String(dStr);
            return System.Text.Encoding.UTF8.GetString(bb);
        }
    }
}
