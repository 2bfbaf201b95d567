/*
 * Provides helpers for hot-update files: DES encryption and decryption of strings and bytes, URL
 * building for files under StreamingAssets and persistentData, and parsing of a file list into
 * FileData entries. The string overloads wrap the byte form in Base64, so output of
 * Encrypt(string) can only be read back through Decrypt(string). Persistent paths sit under a
 * folder named after HUpdateSetting.instance.version, so that asset must be loadable before any of
 * them is built.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;

namespace HUpdate
{
    /// <summary>
    /// One entry of the file list as read by ParseFileCodes: a name, a code string and a byte
    /// length, taken in that order from a comma-separated line.
    /// </summary>
    public class FileData
    {
        public string name;
        public string code;
        public long length; //文件长度
    }
    /// <summary>
    /// 信息文件的使用工具。
    /// 1.编码
    /// 2.解码
    /// </summary>
    public class InfoFileUtil
    {
        public const string INFO_FILE = "fileInfo.txt";
        /// <summary>
        /// Folder name inserted under both the StreamingAssets root and the persistentData root by
        /// the path helpers.
        /// </summary>
        public const string LOCAL_DIRECTORY = "HUpdate";
        /// <summary>
        /// Field separator for file-list lines; a name that contains this character splits into
        /// more than three fields, and its line is dropped.
        /// </summary>
        public const char SPLIT_CHAR = ',';

        /// <summary> 安全码 </summary>
        private const string SECURITY_KEY = "CHANGEME";
        ///<summary> 加密算法 </summary>
        public static string Encrypt(string str)
        {
            // Uses DES with the provider's default CBC mode and PKCS7 padding. FlushFinalBlock
            // writes the padded last block, so output always grows to the next multiple of 8
            // bytes: 5 input bytes give 8, 8 give 16, and 8 bytes become 12 Base64 characters.
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
            // The UTF-8 bytes of SECURITY_KEY serve as both key and IV in every method here, so
            // they must be exactly 8 bytes, since DES rejects any other length when Key is set.
            // Changing the value makes earlier ciphertext undecryptable.
            provider.Key = System.Text.Encoding.UTF8.GetBytes(SECURITY_KEY);
            provider.IV = System.Text.Encoding.UTF8.GetBytes(SECURITY_KEY);
            MemoryStream result = new MemoryStream();
            CryptoStream crypto = new CryptoStream(result, provider.CreateEncryptor(), CryptoStreamMode.Write);
            crypto.Write(bytes, 0, bytes.Length);
            crypto.FlushFinalBlock();
            return Convert.ToBase64String(result.ToArray());
        }

        /// <summary>
        /// Byte form of Encrypt without Base64, for binary content; pair it with Decrypt(byte[]).
        /// </summary>
        public static byte[] Encrypt(byte[] bytes)
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            byte[] input = bytes;
            provider.Key = System.Text.Encoding.UTF8.GetBytes(SECURITY_KEY);
            provider.IV = System.Text.Encoding.UTF8.GetBytes(SECURITY_KEY);
            MemoryStream result = new MemoryStream();
            CryptoStream crypto = new CryptoStream(result, provider.CreateEncryptor(), CryptoStreamMode.Write);
            crypto.Write(input, 0, input.Length);
            crypto.FlushFinalBlock();
            return result.ToArray();
        }

        ///<summary> 解密方法 </summary>
        public static byte[] Decrypt(byte[] bytes)
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            byte[] input = bytes;
            provider.Key = System.Text.Encoding.UTF8.GetBytes(SECURITY_KEY);
            provider.IV = System.Text.Encoding.UTF8.GetBytes(SECURITY_KEY);
            MemoryStream result = new MemoryStream();
            // Runs the decryptor in write mode, so the padding is checked and stripped at
            // FlushFinalBlock. Decryption throws CryptographicException when the input length is
            // not a multiple of 8 or the padding does not match, for instance after a key change.
            CryptoStream crypto = new CryptoStream(result, provider.CreateDecryptor(), CryptoStreamMode.Write);
            crypto.Write(input, 0, input.Length);
            crypto.FlushFinalBlock();
            return result.ToArray();
        }

        ///<summary> 解密方法 </summary>
        public static string Decrypt(string pToDecrypt)
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            // Throws FormatException for text that is not valid Base64, before any decryption
            // runs.
            byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
            provider.Key = System.Text.Encoding.UTF8.GetBytes(SECURITY_KEY);
            provider.IV = System.Text.Encoding.UTF8.GetBytes(SECURITY_KEY);
            MemoryStream result = new MemoryStream();
            CryptoStream crypto = new CryptoStream(result, provider.CreateDecryptor(), CryptoStreamMode.Write);
            crypto.Write(inputByteArray, 0, inputByteArray.Length);
            crypto.FlushFinalBlock();
            return System.Text.Encoding.UTF8.GetString(result.ToArray());
        }

        /// <summary>
        /// 获取streamingAssets下的地址
        /// </summary>
        /// <param name="fileName">相对SteamingAssets 的文件名</param>
        public static string GetStreamingAssetsPath(string fileName)
        {

            string path = null;

            if (Application.platform == RuntimePlatform.Android)
            {
                path = Application.streamingAssetsPath + "/" + LOCAL_DIRECTORY + "/" + fileName;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                path = "file://" + Application.streamingAssetsPath + "/" + LOCAL_DIRECTORY + "/" + fileName;
            }
            else
            {
                path = "file://" + Application.streamingAssetsPath + "/" + LOCAL_DIRECTORY + "/" + fileName;
            }
            return path;
        }

        /// <summary>
        /// 获取PersistentData下的地址
        /// </summary>
        /// <param name="fileName">相对persistentData目录的文件路径</param>
        public static string GetPersistentDataPath(string fileName)
        {
            return GetPersistentDataPathByRelativePath(HUpdateSetting.instance.version + "/" + fileName);
        }

        public static string GetPersistentDataPathByRelativePath(string relativeFilePath)
        {
            string path = null;
            if (Application.platform == RuntimePlatform.Android)
            {
                path = "file://" + Application.persistentDataPath + "/" + LOCAL_DIRECTORY + "/" + relativeFilePath;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                path = "file://" + Application.persistentDataPath + "/" + LOCAL_DIRECTORY + "/" + relativeFilePath;
            }
            else
            {
                path = "file://" + Application.persistentDataPath + "/" + LOCAL_DIRECTORY + "/" + relativeFilePath;
            }
            return path;
        }

        /// <summary>
        /// Returns an empty list for null input. Malformed lines are skipped without any report,
        /// except a non-numeric third field, where long.Parse throws FormatException.
        /// </summary>
        public static List<FileData> ParseFileCodes(string infoStr)
        {
            List<FileData> fileInfos = new List<FileData>();
            if (infoStr != null)
            {
                //去掉windows换行符
                infoStr = infoStr.Replace("\n\r", "\n");
                string[] lines = infoStr.Split('\n');
                foreach (var line in lines)
                {
                    // Trim after splitting removes any leftover '\r' and surrounding spaces, so
                    // the '#' test and the empty test see only the bare content, and indented '#'
                    // lines are skipped too.
                    string realLine = line.Trim();
                    if (!realLine.StartsWith("#") && !string.IsNullOrEmpty(realLine))
                    {
                        string[] s_file = realLine.Split(SPLIT_CHAR);
                        // Only lines with exactly three fields count. For example,
                        // "ui/main.ab,abc123,2048" gives name ui/main.ab, code abc123 and length
                        // 2048, while lines with two or four fields are dropped.
                        if (s_file.Length == 3)
                        {
                            FileData fdata = new FileData();
                            fdata.name = s_file[0];
                            fdata.code = s_file[1];
                            fdata.length = long.Parse(s_file[2]);
                            fileInfos.Add(fdata);
                        }
                    }
                }
            }
            return fileInfos;
        }
    }

}
