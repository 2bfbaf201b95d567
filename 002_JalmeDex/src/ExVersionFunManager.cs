/*
 * Persistent singleton that forwards SDK startup, analytics and update requests to a per-platform
 * IVersionFun chosen from the current build version. Awake maps the version to a class name and
 * creates it by reflection, falling back to VersionFun_Default when that yields nothing. Every
 * forwarding call uses ?. so a null implementation silently drops the request. SendFireBaseEvent
 * prepends the player's current state to each event. On the two iOS versions, OfflineResSystemNot
 * starts a loop that cancels and reschedules two local notifications at once and then every 300
 * real-time seconds, which keeps pushing their fire times forward while the game runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CommonCode;
using FENNERA;
using UnityEngine;

public class ExVersionFunManager : SingletonUnity<ExVersionFunManager>
{
    versionType _type;

    /// <summary>
    /// Hour of day at which the return notification fires; it is added to the chosen Friday date in
    /// GetReturnNotifyDelaySeconds.
    /// </summary>
    const int _returnNotifyHour = 10;

    IVersionFun versionFun;

    ExVersionFun_Mul versionFun_mul;

    private void Awake()
    {
        Debug.Log("初始化ExVersionFunManager");

        initExFun();

        DontDestroyOnLoad(gameObject);
    }

    void initExFun()
    {
        // CreateInstance returns null when the name matches no type in this assembly, and the as
        // cast gives null for a type that is not IVersionFun; either way control goes to the
        // fallback.
        versionFun = Assembly.GetExecutingAssembly().CreateInstance(GetPlateformName()) as IVersionFun;
        if (versionFun == null)
        {
            versionFun = Assembly.GetExecutingAssembly().CreateInstance("VersionFun_Default") as IVersionFun;
        }

        // _type holds the current build's version, which calls pass forward.
        _type = Vals.Inst._versionType._curVersion;
        versionFun_mul = new ExVersionFun_Mul();
    }

    string GetPlateformName()
    {

        // Versions not listed here, such as Huawei or Oppo, return the Default name and go through
        // the reflection lookup with it.
        switch (Vals.Inst._versionType._curVersion)
        {
            case versionType.GooglePlay:
                return "VersionFun_GP";
            case versionType.CN_TapTap:
                return "VersionFun_TapTap";
            case versionType.IOS:
                return "VersionFun_IOS_GB";
            case versionType.CN_IOS:
                return "VersionFun_IOS_CN";
            case versionType.CN_Lorrofen:
                return "VersionFun_Lorrofen";
            case versionType.Steam:
                return "VersionFun_Steam";
        }

        return "Default";

    }



    public void StartYiDun()
    {

        // Runs before the platform call on every invocation; only the platform-specific work is
        // delegated.
        JalmeDex.Game_ExFunc.SetBIDynamics();

        versionFun?.StartYiDun(_type);
    }

    public void InitSDK()
    {
        versionFun?.InitSDK();
    }

    public void InitLogType()
    {
        // Goes to the shared helper rather than to the platform implementation, and only the
        // helper's first call changes the log filter.
        versionFun_mul.InitLogType(_type);
    }

    public void SendAdjustEvent(adjustKey key)
    {
        versionFun?.SendAdjustEvent(key);
    }

    public void SendAdjustIAPEvent(string transactionId, string currency, float price)
    {
        versionFun?.SendAdjustIAPEvent(transactionId, currency, price);
    }

    public void SendFireBaseEvent(FireBaseKey key, FireBaseEventData[] data = null)
    {
        // Nine player-state fields lead every event and are read from the save data at call time.
        List<FireBaseEventData> datas = new List<FireBaseEventData>();
        datas.Add(new FireBaseEventData()
        {
            name = "FloorID",
            value = JalmeDex.Game_SaveLoad.rwPlayLevel
        });
        datas.Add(new FireBaseEventData()
        {
            name = "RoleLevel",
            value = JalmeDex.Game_SaveLoad.rwRoleLv
        });
        datas.Add(new FireBaseEventData()
        {
            name = "balanceGem",
            value = JalmeDex.Game_SaveLoad.rwGem
        });
        datas.Add(new FireBaseEventData()
        {
            name = "balanceGold",
            value = JalmeDex.Game_SaveLoad.rwGold
        });
        datas.Add(new FireBaseEventData()
        {
            name = "BalanceAlloy",
            value = JalmeDex.Game_SaveLoad.rwCoin
        });
        datas.Add(new FireBaseEventData()
        {
            name = "VIP",
            value = JalmeDex.Game_SaveLoad.rwVipLv
        });
        datas.Add(new FireBaseEventData()
        {
            name = "RoleID",
            value = JalmeDex.Game_SaveLoad.rwRoleId_real
        });
        datas.Add(new FireBaseEventData()
        {
            name = "AccountID",
            value = JalmeDex.Game_SaveLoad.rLocalAccountId,
        });
        datas.Add(new FireBaseEventData()
        {
            name = "MaxFloor",
            value = JalmeDex.Game_SaveLoad.rwEndlessRecordLevel
        });

        // Caller entries are appended after the common ones; a repeated name is sent twice rather
        // than merged.
        if (data != null && data.Length > 0)
        {
            datas.AddRange(data);
        }
        versionFun?.SendFireBaseEvent(key, datas.ToArray());
    }

    Coroutine _coCheckSystematicNot;
    public void OfflineResSystemNot()
    {
        switch (Vals.Inst._versionType._curVersion)
        {
            case versionType.IOS:
            case versionType.CN_IOS:
                // Stopping the earlier loop keeps a second call from leaving two reschedule loops
                // running at once.
                if(_coCheckSystematicNot != null)
                {
                    StopCoroutine(_coCheckSystematicNot);
                }
                _coCheckSystematicNot = StartCoroutine(coCheckSystematicNot());
                break;
        }
    }

    IEnumerator coCheckSystematicNot()
    {
        // Cancel-then-schedule runs once immediately, so the first registration does not wait out
        // the 300-second delay.
        UnRegisterOfflineSystemNot();
        RegisterOfflineSystemNot();
        UnRegisterReturnSystemNot();
        RegisterReturnSystemNot();
        while (true)
        {
            float waitTime = 300f;
            // Real-time wait, so changing timeScale does not stretch or pause the interval.
            yield return new WaitForSecondsRealtime(waitTime); 

            UnRegisterOfflineSystemNot();
            RegisterOfflineSystemNot();
            UnRegisterReturnSystemNot();
            RegisterReturnSystemNot();
        }
    }

    private void RegisterOfflineSystemNot()
    {
        LocalNotificationDelayParam param = new LocalNotificationDelayParam
        {
            title = Ex.local("systemNot_offlineResTitle"),
            desc = Ex.local("systemNot_offlineResDesc"),
            delaySeconds = 86400 //1day
        };

        // The identifier offlineRes ties this schedule to the matching Cancel call. Each
        // reschedule restarts the one-day delay from the current moment.
        FENNERA.FENNERA.LocalNotification.Schedule("offlineRes", param, new Callback
        {
            success = () =>
            {
                Debug.Log("LocalNotification:offlineRes success");
            },
            fail = (err) =>
            {
                Debug.Log("LocalNotification:offlineRes fail");
            }
        });
    }

    private void UnRegisterOfflineSystemNot()
    {
        FENNERA.FENNERA.LocalNotification.Cancel("offlineRes", new Callback
        {
            success = () =>
            {
                Debug.Log("LocalNotification:Remove offlineRes success");
            },
            fail = (err) =>
            {
                Debug.Log("LocalNotification:Remove offlineRes fail");
            }
        });
    }

    private void RegisterReturnSystemNot() //回归召回
    {
        LocalNotificationDelayParam param = new LocalNotificationDelayParam
        {
            title = Ex.local("systemNot_returnTitle"),
            desc = Ex.local("systemNot_returnDesc"),
            delaySeconds = GetReturnNotifyDelaySeconds()
        };

        FENNERA.FENNERA.LocalNotification.Schedule("return", param, new Callback
        {
            success = () =>
            {
                Debug.Log("LocalNotification:return success");
            },
            fail = (err) =>
            {
                Debug.Log("LocalNotification:return fail");
            }
        });
    }

    /// <summary>
    /// Reads rTimeOnServer as DateTime ticks, moves 46 hours ahead, advances to the Friday on or
    /// after that day, and adds 10 hours. Example: Monday 08:00 gives Wednesday 06:00, DayOfWeek 3,
    /// addDay (12 - 3) % 7 = 2, and a target of Friday 10:00, so 98 hours or 352800 seconds. Just
    /// before Thursday 02:00 the delay is about 32 hours. Thursday 02:00 itself lands on Saturday
    /// and jumps to the next Friday, about 8 days 8 hours.
    /// </summary>
    private int GetReturnNotifyDelaySeconds()
    {
        DateTime curTime = new DateTime(JalmeDex.Game_SaveLoad.rTimeOnServer);   //当前时间
        DateTime after2d = curTime.AddHours(46);    //当前时间2天后时间
        //计算2天后时间距离下个周五的时间间隔（以天记）
        int addDay = (5 + 7 - (int)after2d.DayOfWeek) % 7;
        var dateTime = after2d.Date.AddDays(addDay);
        //上面dateTime的10点与curTime 的差值（按秒记）
        int diffSeconds = (int)(dateTime.AddHours(_returnNotifyHour) - curTime).TotalSeconds;
        return diffSeconds;

    }

    private void UnRegisterReturnSystemNot()
    {
        FENNERA.FENNERA.LocalNotification.Cancel("return", new Callback
        {
            success = () =>
            {
                Debug.Log("LocalNotification:Remove return success");
            },
            fail = (err) =>
            {
                Debug.Log("LocalNotification:Remove return fail");
            }
        });
    }

    //------------------------------------------------------------------------

    public void Skip2Update(Action onEnd = null)
    {
        // onEnd is passed on unchanged. The GP and iOS implementations shown ignore it, and the
        // default one quits the app.
        versionFun?.Skip2Update(onEnd);
    }

    public IEnumerator coGetServerZone()
    {
        // When versionFun is null this yields null, which waits one frame when run as a coroutine.
        yield return versionFun?.coGetServerZone();
    }
}
