/*
 * Automatic login for this channel. The FENNERA_Lorrofen singleton returns a success flag, a token
 * and an account. These go to ThirdLoginTokenOrCreate, and a server result of 0 copies the account
 * name and key into Game_SaveLoad before onOk.
 */
using DataNet;
using JalmeDex;
using CommonCode;
using FENNERA;
using UnityEngine;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    public class Login_Lorrofen : Login_Base, Login_AutoLoginThird
    {
        public void AutoLoginThird(System.Action onOk, System.Action<int> onError)
        {
            SingletonUnity<FENNERA_Lorrofen>.Instance.Login((result1, token, account) =>
            {
                if (result1)
                {
                    // The literal "yb" sits in the argument where Login_Steam passes
                    // ChannelType.Steam.ToString().
                    DataNet.GlobalAccountDao.ThirdLoginTokenOrCreate(token, account, "yb",
                        Application.version, delegate (int result)
                        {
                            // The server result is reported before branching, so it is sent on
                            // both success and failure.
                            Ex_DataNetOp.sendGaServerCallBack(result);
                            if (result == 0)
                            {
                                Game_SaveLoad.rLocalAccountId = DataNetManager.localAccountName;
                                Game_SaveLoad.rLocalAccountPkey = DataNetManager.accountPKey;
                                //游戏登陆上了
                                Ex.log("YB login");
                                onOk?.Invoke();
                            }
                            else
                            {
                                Ex.log("YB login error : " + result.ToString());
                                onError?.Invoke(result);
                            }
                        });
                }
                else
                {
                    // A failed SDK login is reported to onError as code 1, with no server call.
                    onError.Invoke(1);
                }
            });
        }
    }
}
