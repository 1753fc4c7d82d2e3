/*
 * Contract for the device model, platform and runtime strings added to lifecycle events.
 */
namespace Fidelity.Telemetry
{
    public interface SystemInfoProvider
    {
        string GetDeviceModel();

        string GetPlatform();

        string GetRuntime();
    }
}
