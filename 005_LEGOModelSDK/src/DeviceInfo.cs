/*
 * Reports whether the app runs on Android with an operating-system string containing "API-30".
 */
using System;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public static class DeviceInfo
    {
        public static bool IsAndroid11()
        {
            return Application.platform == RuntimePlatform.Android &&
                   SystemInfo.operatingSystem.Contains("API-30");
        }
    }
}
