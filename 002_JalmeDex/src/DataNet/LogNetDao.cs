/*
 * Sends client log records to the log server at DataNetConfig.Instance.logServerUrl. Client
 * version, platform and channel are read once into static fields by initParame, which runs lazily
 * on the first sendLog while CLIENTVERSION is still empty. Server name and role id are re-read on
 * every send, so each record carries the values current at that moment.
 */
using System;
using UnityEngine;

namespace DataNet
{
    public class LogNetDao
    {
        const string ADDLOG = "/log/addLog";//日志保存
        const string ADDLOGNEW = "/log/addLognew";//日志保存

        public static void initParame()
        {

            CLIENTVERSION = UnityEngine.Application.version;
            // string.Format renders the RuntimePlatform enum by its name.
            AGENT = string.Format("{0}" , UnityEngine.Application.platform);
            CHANNEL = Vals.Inst._versionType._curVersion;
        }
        static int MYUSERID = 0;
        static string MYSERVERNAME = "";
        static string CLIENTVERSION = "";
        static string AGENT = "";
        static versionType CHANNEL;


        static string logServerAddress => DataNetConfig.Instance.logServerUrl;

        public static void sendLog(LogTag logTag, LogScene logScene, LogSourceType logSourceType, string title, string info,System.Action<int> onFinish)
        {
            // Emptiness of CLIENTVERSION is the only initialized flag. If Application.version
            // itself were empty, initParame would run again on each call.
            if (CLIENTVERSION.Length < 1)
            {
                initParame();
            }
            MYSERVERNAME = JalmeDex.Ex_DataNetOp.getServerName();
            MYUSERID = JalmeDex.Game_SaveLoad.rwRoleId_real;

            MyWWWForm wf = new MyWWWForm();
            wf.AddField("optType", (int)logTag);
            wf.AddField("optModule", (int)logScene);
            wf.AddField("clientVersion", CLIENTVERSION);
            wf.AddField("agent", AGENT);
            wf.AddField("infoType", (int)logSourceType);
            wf.AddField("serName", MYSERVERNAME);
            wf.AddField("userId", MYUSERID);
            wf.AddField("title", title);
            wf.AddField("info", info);
            // The channel goes out as the enum's integer value.
            wf.AddField("channelTag",(int) CHANNEL);
            // Posts to the ADDLOGNEW path and passes onFinish straight through as the result-code
            // callback.
            DataNetManager.SendMsg(logServerAddress, ADDLOGNEW, wf, onFinish);
        }
    }
	
}
