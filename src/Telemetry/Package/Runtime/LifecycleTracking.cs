/*
 * Reports app lifecycle events through Tracking: install or update plus start when the component
 * starts, pause and unpause, and one stop on quit. The installed version is kept in PlayerPrefs
 * and compared with the current one at each start. Install, update and start events also carry
 * device model, platform and runtime from the system info provider, so SetSystemInfoProvider must
 * be called before Start runs.
 */
using UnityEngine;
using Fidelity.UserSettings;
using Fidelity.VersionInfo;
using PlayerPrefs = Fidelity.UserSettings.PlayerPrefs;

namespace Fidelity.Telemetry
{
    public class LifecycleTracking : MonoBehaviour
    {
        private static string PRODUCT_VERSION_KEY = "product_version";

        private bool hasSentStopEvent;
        private bool? lastKnownPause;
        private SystemInfoProvider systemInfoProvider;

        public void SetSystemInfoProvider(SystemInfoProvider systemInfoProvider)
        {
            this.systemInfoProvider = systemInfoProvider;
        }

        #region Unity lifecycle
        private void Awake()
        {
            // Keeps the component alive across scene loads so pause and quit callbacks are still
            // received.
            DontDestroyOnLoad(this);
        }

        private void Start()
        {
            var version = VersionInformation.Version;
            var installedVersion = PlayerPrefs.GetString(PRODUCT_VERSION_KEY, "");
            // An empty stored value means no version was ever saved, so this start counts as an
            // install; a matching version sends neither event.
            if (installedVersion == "")
            {
                // Treat missing value as first install on original version
                AddCommonParameters(Tracking.Track("core_app_install").AddParameter("version", version).AddParameter("operating_system", SystemInfo.operatingSystem).AddParameter("device_type", SystemInfo.deviceType.ToString()).AddParameter("graphics_device_name", SystemInfo.graphicsDeviceName)).Submit();
            }
            else if (version != installedVersion)
            {
                AddCommonParameters(Tracking.Track("core_app_update").AddParameter("previous", installedVersion).AddParameter("version", version)).Submit();
            }

            // Saved on every start, so only the first start after a version change reports an
            // update.
            PlayerPrefs.SetString(PRODUCT_VERSION_KEY, version);
            PlayerPrefs.Save();

            AddCommonParameters(Tracking.Track("core_app_start")).Submit();
        }

        /// <summary>
        /// Unpause is reported only after an earlier pause callback was seen. The first callback,
        /// if it is false, just sets lastKnownPause without sending an event.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                AddTrackingIdParameter(Tracking.Track("core_app_pause")).Submit();
            }
            else if (lastKnownPause != null)
            {
                AddTrackingIdParameter(Tracking.Track("core_app_unpause")).Submit();
            }

            lastKnownPause = pause;
        }

        private void OnApplicationQuit()
        {
            // Limits this component to a single stop event.
            if (!hasSentStopEvent)
            {
                AddTrackingIdParameter(Tracking.Track("core_app_stop")).Submit();
                hasSentStopEvent = true;
            }
        }
        #endregion

        private Tracking.TrackingEvent AddTrackingIdParameter(Tracking.TrackingEvent ev)
        {
            var trackingId = Tracking.GetTrackingId();
            if (trackingId != null)
            {
                ev.AddParameter("tracking_id", trackingId);
            }
            return ev;
        }

        private Tracking.TrackingEvent AddCommonParameters(Tracking.TrackingEvent ev)
        {
            // Requires systemInfoProvider to be set; if it is null, these calls throw.
            return AddTrackingIdParameter(ev)
                .AddParameter("device_model", systemInfoProvider.GetDeviceModel())
                .AddParameter("platform", systemInfoProvider.GetPlatform())
                .AddParameter("runtime", systemInfoProvider.GetRuntime());
        }
    }
}
