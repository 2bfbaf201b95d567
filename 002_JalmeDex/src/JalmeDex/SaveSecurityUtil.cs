/*
 * Wraps save strings in an encrypted envelope and unwraps them. Encrypt derives a private key by
 * MD5-hashing the slot number plus the account key, or the key alone in the slot-less overloads.
 * DoEncrypt hashes that key again and passes the result to SecurityUtil.Encrypt. A readable header
 * is then prefixed: PRE, the slot, the first ten key characters and the account id. Decrypt strips
 * that header and rebuilds the key from the slot and key it is given, and it returns data without
 * PRE unchanged. The ByNowLoginInfo helpers take key, account and slot from Game_SaveLoad's
 * logged-in state.
 */
using System;
using CommonCode;
using DataNet;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 存档安全相关方法，用于读写完整数据时
    /// </summary>
    public class SaveSecurityUtil
    {
        public const string PRE = "wgs_";


        /// <summary>
        /// 根据 pkey 生成私钥
        /// </summary>
        /// <param name="pkey"></param>
        /// <returns></returns>
        public static string GetPrivateKey(string pkey, int slot)
        {
            // Example: slot 2 and pkey K hash the string "2K", so the same key gives a different
            // private key in each slot.
            return SecurityUtil.MD5Encrypt32(slot.ToString() + pkey);
        }

        /// <summary>
        /// 根据头文件鉴定是否加密存档
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsValid(string str)
        {
            // Checks only the PRE header, not whether the rest decrypts.
            if (str != null && str.StartsWith(PRE))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取当前登录用户的 Private Key(Slot级别)
        /// </summary>
        /// <returns></returns>
        public static string GetNowAccountPrivateKey(int slot){
            return GetPrivateKey(Game_SaveLoad.rLocalAccountPkey,slot);
        }


        /// <summary>
        /// 对称加密使用的是本地账户信息 pkey slot curId
        /// </summary>
        /// <param name="data"></param>
        /// <param name="slot"></param>
        /// <returns></returns>
        public static string EncryptByNowLoginInfo(string data,int slot = -1)
        {
            // With encryption switched off in Vals, the data is stored as plain text.
            if (!Vals.Inst._exVals._encrypt)
            {
                return data;
            }

            string pKey = Game_SaveLoad.rLocalAccountPkey;
            string account = Game_SaveLoad.rLocalAccountId;
            // Any negative slot, such as the default -1, means the current network save slot.
            int slotIndex = slot < 0 ? Game_SaveLoad.rwNetSaveSlot : slot;
            return Encrypt(data, pKey, slotIndex, account);
        }

        public static string DecryptByNowLoginInfo(string data)
        {
            // Unlike encryption, this does not check the encrypt switch; plain text without PRE
            // passes through Decrypt unchanged, so both kinds of save load.
            string pKey = Game_SaveLoad.rLocalAccountPkey;
            string account = Game_SaveLoad.rLocalAccountId;
            int slotIndex = Game_SaveLoad.rwNetSaveSlot;
            return Decrypt(data, pKey, slotIndex, account);
        }

        /// <summary>
        /// 对称加密方法 原normal模式使用getUserSlot,beta模式不确定是否安全，严格依赖线上slot数据
        /// </summary>
        /// <param name="data"> 需要加密的数据 </param>
        /// <param name="pKey"> 秘钥 </param>
        /// <param name="slot"></param>
        /// <returns></returns>
        public static string Encrypt(string data, string pKey, int slot, string account)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(pKey))
            {
                return data;
            }

            // Derived from the full key before the truncation below, which only shortens the copy
            // written into the header.
            string PrivateKey = GetPrivateKey(pKey, slot);
            //对pKey进行截断
            if (pKey.Length > 10)
            {
                pKey = pKey.Substring(0, 10);
            }

            string rtn = DoEncrypt(data, PrivateKey);

            // Example: slot 2, key abcdefghijklmn and account u1 give wgs_2_abcdefghij|u1,
            // followed by the ciphertext.
            rtn = PRE + slot + "_" + pKey + "|" + account + "," + rtn;

            return rtn;
        }

        /// <summary>
        /// 对称解密方法 原normal模式使用getUserSlot,beta模式不确定是否安全，严格依赖线上slot数据
        /// </summary>
        /// <param name="data"> 需要解密的数据 </param>
        /// <param name="pKey"> 秘钥 </param>
        /// <param name="slot"></param>
        /// <returns></returns>
        public static string Decrypt(string data, string pKey, int slot, string account)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(pKey))
            {
                return data;
            }

            string PrivateKey = GetPrivateKey(pKey, slot);
            string dataAccount = "";
            try
            {
                // Data without the PRE header is treated as unencrypted and returned as is.
                if (data.StartsWith(PRE))
                {
                    data = data.Substring(PRE.Length);
                    int index = data.IndexOf(",");
                    // Trace: after PRE is removed, 2_abcdefghij|u1,CIPHER splits into header and
                    // ciphertext; the header's part after the first underscore, abcdefghij|u1,
                    // yields the account u1.
                    string[] arr = data.Split(',');
                    data = arr[1];
                    string info = arr[0].Split('_')[1];
                    dataAccount = info.Split('|')[1];
                    // The parsed account is kept only for the error report; decryption uses the
                    // slot and key passed in.
                    return DoDecrypt(data, PrivateKey);
                }
                return data;
            }
            catch (Exception e)
            {
                // Any parse or decrypt exception ends here: both accounts are cut to 8 characters
                // for the parseError report, and "" is returned, unlike unencrypted input, which
                // is returned unchanged.
                Debug.LogException(e);
                if (account != null && account.Length > 8)
                {
                    account = account.Substring(0, 8);
                }
                if (dataAccount != null && dataAccount.Length > 8)
                {
                    dataAccount = dataAccount.Substring(0, 8);
                }
                Game_ExFunc.sendGa("data", new[] {
                    "parseError",
                Ex_DataNetOp.getServerName() + "_" + dataAccount + "_"+ account});
                return "";
            }
        }

        private static string DoEncrypt(string data, string key)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(key))
            {
                return data;
            }

            // The private key is hashed once more to form the key handed to SecurityUtil;
            // DoDecrypt repeats the same step, so both sides use the same key.
            string newAESKey = SecurityUtil.MD5Encrypt32(key);
            return SecurityUtil.Encrypt(data, newAESKey);
        }

        private static string DoDecrypt(string data, string key)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(key))
            {
                return data;
            }

            string newAESKey = SecurityUtil.MD5Encrypt32(key);
            return SecurityUtil.Decrypt(data, newAESKey);
        }

        /// <summary>
        /// 对称加密方法
        /// </summary>
        /// <param name="data"> 需要加密的数据 </param>
        /// <param name="pKey"> 秘钥 </param>
        /// <returns></returns>
        public static string Encrypt(string data, string pKey, string account)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(pKey))
            {
                return data;
            }
            // Slot-less variant: the private key is the MD5 hash of the key alone, so these saves
            // do not depend on a slot.
            string PrivateKey = SecurityUtil.MD5Encrypt32(pKey);

            //对pKey进行截断
            if (pKey.Length > 10)
            {
                pKey = pKey.Substring(0, 10);
            }
            string rtn = DoEncrypt(data, PrivateKey);

            // The header has no slot: PRE, the key prefix, a bar, the account and a comma before
            // the ciphertext.
            rtn = PRE + pKey + "|" + account + "," + rtn;

            return rtn;
        }

        /// <summary>
        /// 对称解密方法
        /// </summary>
        /// <param name="data"> 需要解密的数据 </param>
        /// <param name="pKey"> 秘钥 </param>
        /// <returns></returns>
        public static string Decrypt(string data, string pKey, string account)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(pKey))
            {
                return data;
            }
            string PrivateKey = SecurityUtil.MD5Encrypt32(pKey);
            string dataAccount = "";
            try
            {
                if (data.StartsWith(PRE))
                {
                    data = data.Substring(PRE.Length);
                    int index = data.IndexOf(",");
                    string[] arr = data.Split(',');
                    data = arr[1];
                    // Without a slot the header is just key-prefix|account, so the account is the
                    // part after the bar.
                    string[] info = arr[0].Split('|');
                    dataAccount = info[1];
                    return DoDecrypt(data, PrivateKey);
                }
                return data;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (account != null && account.Length > 8)
                {
                    account = account.Substring(0, 8);
                }
                if (dataAccount != null && dataAccount.Length > 8)
                {
                    dataAccount = dataAccount.Substring(0, 8);
                }
                Game_ExFunc.sendGa("data", new[] {
                    "parseError",
                    Ex_DataNetOp.getServerName() + "_" + dataAccount + "_"+ account});
                // Failure handling matches the slot variant: report parseError and return "".
                return "";
            }
        }
    }
}
