using System;
using DataNet;
using UnityEngine;

namespace IdVerify
{
    /// <summary>
    /// Real-name verification. A verified identity number is kept on the device; Check asks the
    /// verification server for the limits of that identity, or opens IdVerifyCanvas to enter one.
    /// </summary>
    public static class IdVerifySDK
    {
        const string KEY_ID_NUM = "idVerify_idNum";

        static IdVerifyDataEntity _data;
        static bool _isVisitor;

        /// <summary>
        /// The limits of the current identity; empty (id 0) until the server has answered.
        /// </summary>
        public static IdVerifyDataEntity data
        {
            get
            {
                if (_data == null)
                {
                    _data = new IdVerifyDataEntity();
                }
                return _data;
            }
        }

        public static bool isVerified
        {
            get { return !string.IsNullOrEmpty(PlayerPrefs.GetString(KEY_ID_NUM, "")); }
        }

        public static bool isVisitor
        {
            get { return _isVisitor; }
        }

        public static string account
        {
            get
            {
                string name = DataNetManager.localAccountName;
                return string.IsNullOrEmpty(name) ? SystemInfo.deviceUniqueIdentifier : name;
            }
        }

        /// <summary>
        /// onFinish runs once the identity's limits are known, or at once when verification is
        /// switched off in the config or by the server.
        /// </summary>
        public static void Check(Action onFinish = null)
        {
            if (DataNetConfig.Instance.banIdVerify)
            {
                onFinish?.Invoke();
                return;
            }
            IdVerifyNetDao.IsBan((result, isBan) =>
            {
                if (isBan)
                {
                    onFinish?.Invoke();
                }
                else if (isVerified)
                {
                    LoadData(PlayerPrefs.GetString(KEY_ID_NUM), false, onFinish);
                }
                else
                {
                    IdVerifyCanvas.Show(onFinish);
                }
            });
        }

        /// <summary>
        /// Sends name and identity number; on success the number is kept and its limits loaded.
        /// onResult gets the server's result code.
        /// </summary>
        public static void Submit(string name, string idNum, Action<int> onResult)
        {
            IdVerifyNetDao.Check(name, idNum, account, (result) =>
            {
                if (result == SystemCode.SUCCESS)
                {
                    PlayerPrefs.SetString(KEY_ID_NUM, idNum);
                    PlayerPrefs.Save();
                    LoadData(idNum, false, () => onResult?.Invoke(result));
                }
                else
                {
                    onResult?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// Plays as a visitor, under the visitor limits the server gives.
        /// </summary>
        public static void VisitorLogin(Action onFinish)
        {
            LoadData(null, true, onFinish);
        }

        static void LoadData(string idNum, bool visitor, Action onFinish)
        {
            _isVisitor = visitor;
            IdVerifyNetDao.GetData(idNum, visitor, (result, entity) =>
            {
                if (result == SystemCode.SUCCESS && entity != null)
                {
                    _data = entity;
                    IdVerifyNetDao.Login(account, visitor, null);
                }
                onFinish?.Invoke();
            });
        }
    }
}
