/*
 * Test harness for identity verification. Public fields set in the inspector feed calls to
 * IdVerifyNetDao and IdVerifySDK, and each callback only logs what comes back. Setting the debug
 * flag fires onDebug once, which runs whichever method is wired to it.
 */
using UnityEngine;
using UnityEngine.Events;

public class IdVerifyTest : MonoBehaviour
{
    public string account;
    public bool visitor;

    public string userName;
    public string idNum;
    public UnityEvent onDebug;
    public bool debug;
    private void Update()
    {
        // The flag is cleared before invoking, so each tick of the box fires the event exactly
        // once, on the next frame.
        if (debug)
        {
            debug = false;
            onDebug.Invoke();
        }
    }

    public void GetInfoTest()
    {
        var form = new DataNet.MyWWWForm();
        form.AddField("idNum", idNum);
        DataNet.DataNetManager.SendMsg("http://localhost:8080/IapServer", $"/idverify/getInfoTest", form, (result, msg) =>
        {
            print("请求结果:" + result + "," + msg);
        },0);

    }

    public void Check()
    {
        DataNet.IdVerifyNetDao.Check(userName, idNum, account, (result) =>
        {
            Debug.Log("实名认证:" + result);
        });
    }
    public void CheckPanel()
    {
        IdVerify.IdVerifySDK.Check();

    }

    public void GetData()
    {
        DataNet.IdVerifyNetDao.GetData(idNum, visitor, (result,data) =>
        {
            Debug.Log("获取实名认证数据:" + result);
            print(JsonUtility.ToJson(data));
        });
    }

    public void Login()
    {
        DataNet.IdVerifyNetDao.Login(account, visitor, (result) =>
        {
            Debug.Log("实名认证上线:" + result);
        });

    }
    public void Logout()
    {
        DataNet.IdVerifyNetDao.Logout(account, visitor, (result) =>
        {
            Debug.Log("实名认证下线:" + result);
        });

    }
}
