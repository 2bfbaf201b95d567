/*
 * Describes one server zone: its region type and the addresses it uses for the net gate, identity
 * verification, logging and hot update, kept as a Unity-serializable struct.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using JsonFx.Json;

//服务器区域信息
namespace DataNet 
{
    public enum eServerZoneType
    {
        None,   //无
        CN1,    //国服1
        CN2,    //国服2
        Intl,   //国际服
    }
    [Serializable]
    public struct ServerZoneInfo
    {
        public eServerZoneType type;                    //服务器区域类型
        public List<string> netGateUrls;                //网关服需要的节点（逗号隔开）
        public string idVerifyUrl;                      //防沉迷服需要的节点
        public string logServerUrl;                     //日志服务器地址
        public List<string> hotUpdateUrls;              //热更需要的节点（逗号隔开）
    }
}
