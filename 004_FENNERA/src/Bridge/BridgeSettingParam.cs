/*
 * Builds the settings object sent to the native side by copying an app's SettingParam and adding
 * the SDK version strings from SettingExecutor.
 */
using FENNERA.Executor;
using System;
using UnityEngine;

namespace FENNERA.Bridge
{
    class BridgeSettingParam : SettingParam
    {
        // 以下是外部不可知属性
        public string sdkVersion;
        public string sdkServiceVersion;

        /// <summary>
        /// A null param throws, since its fields are read directly. Only the listed fields are
        /// copied across.
        /// </summary>
        static public BridgeSettingParam CreateParam(SettingParam param)
        {
            return new BridgeSettingParam { appId = param.appId, appSecret = param.appSecret, serverUrl = param.serverUrl, sdkVersion = SettingExecutor.Version,sdkServiceVersion = SettingExecutor.ServiceVersion,isDebug = param.isDebug, isOverseas = param.isOverseas, BIEnv = param.BIEnv,BIStatus = param.BIStatus };
        }
    }
}
