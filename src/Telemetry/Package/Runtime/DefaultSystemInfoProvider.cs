/*
 * Supplies the device model, platform and runtime strings from Unity's SystemInfo and Application.
 * The platform given at construction overrides the runtime name unless it is null.
 */
using UnityEngine;

namespace Fidelity.Telemetry
{
    class DefaultSystemInfoProvider: SystemInfoProvider
    {
        string platform;

        public DefaultSystemInfoProvider(string platform)
        {
            this.platform = platform;
        }

        public string GetDeviceModel()
        {
            return SystemInfo.deviceModel;
        }

        public string GetPlatform()
        {
            if (platform == null)
            {
                return GetRuntime();
            }

            return platform;
        }

        public string GetRuntime()
        {
            return Application.platform.ToString();
        }
    }
}
