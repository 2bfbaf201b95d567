/*
 * Static helpers that transform bytes and strings: a position-keyed XOR mask whose encode and
 * decode are the same call, an uppercase hex MD5 digest, DES encryption that carries ciphertext as
 * Base64, and plain UTF-8 Base64 conversion. Encrypt and Decrypt only match when both keys share
 * their first eight characters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DataNet
{
    public class SecurityUtil
    {
        /// <summary>
        /// XOR + 正向偏移编码
        /// </summary>
        public static byte[] EncodeBytes_bs1(byte[] bytes, int offSet)
        {
            int num = bytes.Length;
            byte[] array = new byte[num];
            // The mask for byte i is (i + length/2 + offSet) mod 256. For example, a 4-byte input
            // with offSet 1 gives num2 = 3, so the masks run 3, 4, 5, 6. Decoding needs the same
            // length and the same offSet, and an empty array comes back empty.
            int num2 = num / 2 + offSet;
            int i = 0;
            while (i < num)
            {
                byte b = bytes[i];
                byte b2 = (byte)((i + num2) % 256);
                byte b3 = (byte)(b ^ b2);
                array[i] = b3;
                i++;
            }
            return array;
        }

        /// <summary>
        /// XOR + 正向偏移解码
        /// </summary>
        public static byte[] DecodeBytes_bs1(byte[] bytes, int offSet)
        {
            // XOR是可逆的，编码和解码使用相同的算法，只需传入正确的 offSet 即可
            return EncodeBytes_bs1(bytes, offSet);
        }

        /// <summary>
        /// The digest is taken over the UTF-8 bytes of password and is always 16 bytes long.
        /// </summary>
        public static string MD5Encrypt32(string password)
        {
            var str = password;
            var md5Str = "";
            using (var md5 = MD5.Create())
            {
                var result = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                for (var i = 0; i < result.Length; i++)
                    md5Str += result[i].ToString("X2"); //加密结果"x2"结果为32位,"x3"结果为48位,"x4"结果为64位
            }

            return md5Str;
        }

        public static string Encrypt(string str, string sKey)
        {
            // Only the first eight characters are kept, so a shorter key makes Substring throw.
            // Their UTF-8 bytes serve as both key and IV, and must come to exactly 8 bytes for
            // DES.
            sKey = sKey.Substring(0, 8);
            var des = new DESCryptoServiceProvider();
            var inputByteArray = Encoding.UTF8.GetBytes(str);
            des.Key = Encoding.UTF8.GetBytes(sKey);
            des.IV = Encoding.UTF8.GetBytes(sKey);
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock writes the padded last block into ms. Without it, ToArray would
            // return incomplete ciphertext.
            cs.FlushFinalBlock();
            var str2 = Convert.ToBase64String(ms.ToArray());
            return str2;
        }

        public static string Decrypt(string pToDecrypt, string sKey)
        {
            // Mirrors Encrypt's key truncation and key-as-IV. Input that is not valid Base64
            // throws in FromBase64String.
            sKey = sKey.Substring(0, 8);
            var des = new DESCryptoServiceProvider();
            var inputByteArray = Convert.FromBase64String(pToDecrypt);
            des.Key = Encoding.UTF8.GetBytes(sKey);
            des.IV = Encoding.UTF8.GetBytes(sKey);
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            var str = Encoding.UTF8.GetString(ms.ToArray());
            return str;
        }

        public static string ParseBase64(string str)
        {
            var bytes = Convert.FromBase64String(str);
            var res = Encoding.UTF8.GetString(bytes);
            return res;
        }

        public static string ToBase64(string str)
        {
            var res = Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
            return res;
        }
    }
}
