/*
 * Checks SimpleTracking as a game would run it, with each test beginning with Fresh and driving
 * frames through Host. The tests cover a single start, sign-in and the saved tracking id, how
 * events are written into batches and PUT to the server, keeping a batch through a failed send,
 * skipping missing or empty batches, the order of events at quit, and the lifecycle events. Each
 * test states its expectations as assertions on PlayerPrefs, on the bodies the TestServer
 * received, or on names a Recorder saw.
 */
using Fidelity.VersionInfo;
using UnityEngine;
using Xunit;
using static Fidelity.Telemetry.Tests.Host;

namespace Fidelity.Telemetry.Tests
{
    public class SimpleTrackingTests
    {
        [Fact]
        public void StartCreatesTheTrackingObjectOnce()
        {
            Fresh();
            var log = CaptureLog();
            var tracking = Start().gameObject;
            Assert.Equal("Tracking", tracking.name);
            Assert.NotNull(tracking.GetComponent<LifecycleTracking>());
            Assert.Equal("game", Tracking.GetProduct());

            // A second Start is expected to log "already started" and leave the same Tracking
            // object in place.
            Start();
            Assert.Contains("already started", log.ToString());
            Assert.Same(tracking, SimpleTracking.httpTracking.gameObject);
        }

        [Fact]
        public void TrackingIdFromTheSignInServiceIsSavedAndCarriedByEvents()
        {
            Fresh();
            using (var server = new TestServer())
            {
                // Both URLs point at the test server, whose sign-in answer carries "tracking-1";
                // the id is expected to be saved under "trackingId".
                var http = Start(server.url, server.url);
                Assert.Equal("tracking-1", Tracking.GetTrackingId());
                Assert.Equal("tracking-1", PlayerPrefs.GetString("trackingId", null));

                Tracking.Track("e").Submit();
                http.SendNow();
                // Sending runs apart from the test thread, so the test waits for the body before
                // checking the event line's tracking_id.
                RunUntil(() => server.Bodies().Contains(" e "));
                Assert.Contains(" e tracking_id=tracking-1\n", server.Bodies());
            }
        }

        [Fact]
        public void TrackersStartWithoutIdWhenTheSignInServiceCannotBeReached()
        {
            Fresh();
            string url;
            // The server is disposed at once, so its URL refuses sign-in, yet Start is still
            // expected to return a tracker with no tracking id.
            using (var server = new TestServer())
            {
                url = server.url;
            }
            Assert.NotNull(Start(authServiceBaseUrl: url));
            Assert.Null(Tracking.GetTrackingId());
        }

        [Fact]
        public void BatchIsClosedOnPauseAndPut()
        {
            Fresh();
            using (var server = new TestServer())
            {
                var http = Start(server.url);
                Tracking.Track("ev name").AddParameter("s", "a b\nc\\").AddParameter("i", 1).AddParameter("l", 2L).AddParameter("f", 1.5f).AddParameter("d", 0.25).AddParameter("b", true).Submit();
                Player.Pause(true);
                var batch = LastBatch();
                // Traced: in names and string values a space becomes "\ ", a newline "\n" and a
                // backslash "\\". Other values get a type prefix on the key: int and long become
                // "i.", float "f.", double "d." and bool "b.", with true written as 1.
                Assert.Contains(" ev\\ name s=a\\ b\\nc\\\\ i.i=1 i.l=2 f.f=1.5 d.d=0.25 b.b=1\n", batch);

                Assert.True(http.HasOutgoingEvents());
                http.SendNow();
                RunUntil(() => !http.HasOutgoingEvents());
                // The PUT path is product, version, user id and batch number, with 0 for the first
                // batch, and its body is the stored batch unchanged.
                Assert.Equal("/game/" + Tracking.GetVersion() + "/" + Tracking.GetUserId() + "/0", server.puts[0].Key);
                Assert.Equal(batch, server.puts[0].Value);
            }
        }

        [Fact]
        public void FailedSendKeepsTheBatchUntilTheServerIsBack()
        {
            Fresh();
            using (var server = new TestServer { status = 503 })
            {
                var http = Start(server.url);
                var recorder = new Recorder();
                Tracking.RegisterTracker(recorder);
                http.SendNow();
                // At 503 the server records no PUT, so the failure shows only as a tracked event.
                RunUntil(() => recorder.names.Contains("tracking_request_failed"));

                server.status = 200;
                http.SendNow();
                RunUntil(() => server.puts.Count == 2);
                Assert.EndsWith("/0", server.puts[0].Key);
                Assert.Contains(" core_app_start", server.puts[0].Value);
                Assert.Contains(" tracking_request_failed i.response_code=503 i.batch=0\n", server.puts[1].Value);
                // The failure event is expected once in spite of the two sends, and after the
                // pause the reconnect event is expected with fail_count=1.
                Assert.Single(recorder.names, "tracking_request_failed");
                Player.Pause(true);
                Assert.Contains(" tracking_requests_reconnected i.fail_count=1 i.response_code=503 i.batch=0\n", LastBatch());
            }
        }

        [Fact]
        public void MissingOrEmptyBatchIsReportedAndSkipped()
        {
            Fresh();
            // The counter at 3 with events_0 absent, events_1 empty and events_2 holding one line
            // gives the expected order: missing, then empty, then a PUT of batch 2 with its stored
            // text.
            PlayerPrefs.SetInt("tracking_batch_number", 3);
            PlayerPrefs.SetString("events_1", "");
            PlayerPrefs.SetString("events_2", "E 1 old\n");
            using (var server = new TestServer())
            {
                var http = Start(server.url);
                var recorder = new Recorder();
                Tracking.RegisterTracker(recorder);
                http.SendNow();
                RunUntil(() => server.puts.Count == 2);
                Assert.Equal(new[] { "tracking_warn_batch_missing", "tracking_warn_batch_empty" }, recorder.names);
                Assert.Equal("E 1 old\n", server.puts[0].Value);
                Assert.EndsWith("/2", server.puts[0].Key);
            }
        }

        [Fact]
        public void QuitSendsFirstAndWhatIsTrackedAtQuitIsSentAtTheNextStart()
        {
            Fresh();
            using (var server = new TestServer())
            {
                Start(server.url);
                Application.Quit();
                // Quit is expected to hold the player until frames have sent the batch.
                // core_app_stop, tracked at quit, is expected to arrive only after the next start.
                Assert.False(Player.stopped);
                RunUntil(() => Player.stopped);
                Assert.Contains(" core_app_start", server.Bodies());
                Assert.DoesNotContain("core_app_stop", server.Bodies());

                Fresh(keepPrefs: true);
                Start(server.url).SendNow();
                RunUntil(() => server.Bodies().Contains(" core_app_stop"));
            }
        }

        [Fact]
        public void LifecycleReportsInstallUpdateStartAndPause()
        {
            Fresh();
            Start();
            Player.Pause(true);
            Assert.Contains(" core_app_install version=" + VersionInformation.Version, LastBatch());
            Assert.Contains(" core_app_start device_model=" + SystemInfo.deviceModel.Replace(" ", "\\ ") + " platform=Quest runtime=" + Application.platform + "\n", LastBatch());
            Player.Pause(false);
            Player.Pause(true);
            // Because ".*" stops at a newline, the batch closed by the second pause must end with
            // a core_app_pause line directly followed by a core_app_unpause line.
            Assert.Matches("core_app_pause\n.* core_app_unpause\n$", LastBatch());

            Fresh(keepPrefs: true);
            Start();
            Player.Pause(true);
            Assert.DoesNotContain("core_app_install", LastBatch());
            Assert.DoesNotContain("core_app_update", LastBatch());
            Assert.Contains(" core_app_start", LastBatch());

            // A stored older version makes the next start expect core_app_update with
            // previous=0.1. A null platform is expected to fall back to Application.platform.
            PlayerPrefs.SetString("product_version", "0.1");
            Fresh(keepPrefs: true);
            Start(platform: null);
            Player.Pause(true);
            Assert.Contains(" core_app_update previous=0.1 version=" + VersionInformation.Version, LastBatch());
            Assert.Contains(" platform=" + Application.platform + " runtime=" + Application.platform, LastBatch());
        }
    }
}
