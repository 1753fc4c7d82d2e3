// A game's host, as the Unity player would be: starts telemetry, runs frames, tracks two events,
// pauses and resumes, then quits. Its argument is the URL of the server stand-in (stubs/Server).
using System.Threading;
using Fidelity.Telemetry;
using UnityEngine;

HTTPTracking.serverUrl = args[0];
Player.Launch();
SimpleTracking.Start(new SimpleTracking.Settings { productName = "example", platform = TrackingPlatformNames.Windows, authServiceBaseUrl = args[0] });

void RunFrames(int count)
{
    for (var i = 0; i < count && !Player.stopped; ++i)
    {
        Player.RunFrame();
        Thread.Sleep(16);
    }
}

while (SimpleTracking.httpTracking == null)
{
    RunFrames(1);
}
RunFrames(10);

Tracking.Track(TrackingNames.eventLevelUp).AddParameter(TrackingNames.parameterLevel, 2).AddParameter(TrackingNames.parameterCharacter, "Brave Knight").Submit();
Tracking.Track(TrackingNames.eventPostScore).AddParameter(TrackingNames.parameterScore, 1234L).AddParameter(TrackingNames.parameterValue, 0.5f).AddParameter("bonus", true).Submit();
RunFrames(10);

Player.Pause(true);
RunFrames(10);
Player.Pause(false);
RunFrames(10);

Application.Quit();
while (!Player.stopped)
{
    RunFrames(1);
}
