/*
 * Platform name strings for the platform setting; the suggested list holds four of them and leaves
 * out Windows.
 */
namespace Fidelity.Telemetry
{
    public class TrackingPlatformNames
    {
        public static string Quest = "Quest";
        public static string Quest2 = "Quest2";
        public static string Rift = "Rift";
        public static string SteamVR = "SteamVR";
        public static string Windows = "Windows";

        public static string[] SuggestedPlarformNames = new string[] { Quest, Quest2, Rift, SteamVR };
    }
}
