/*
 * Exercises Tracking's static dispatch. With no tracker, Track gives the dummy event. Each
 * registered tracker gets each event, a tracker that throws is logged without stopping the others,
 * and a deregistered one gets no more. Product, tracking id and user id are expected to survive a
 * relaunch through PlayerPrefs. ErrorCheckingTracker is expected to throw on misuse.
 */
using System;
using Fidelity.VersionInfo;
using UnityEngine;
using Xunit;
using static Fidelity.Telemetry.Tests.Host;

namespace Fidelity.Telemetry.Tests
{
    public class TrackingTests
    {
        [Fact]
        public void EventWithNoTrackerGoesToDummyEvent()
        {
            Fresh();
            var ev = Tracking.Track(TrackingNames.eventLevelUp);
            Assert.Same(DummyEvent.instance, ev);
            // The dummy event accepts every parameter type and Submit without throwing.
            ev.AddParameter("s", "v").AddParameter("i", 1).AddParameter("l", 2L).AddParameter("f", 1f).AddParameter("d", 2.0).AddParameter("b", true).Submit();
        }

        [Fact]
        public void SeveralTrackersAllGetEachEventAndOneThatThrowsIsLogged()
        {
            Fresh();
            var log = CaptureLog();
            var first = new Recorder();
            var second = new Recorder();
            Tracking.RegisterTracker(first);
            // The test expects this tracker's failure to be logged as "Failed to track using",
            // while the recorder registered after it still gets "a".
            Tracking.RegisterTracker(new GameObject("Firebase").AddComponent<FirebaseTracking>());
            Tracking.RegisterTracker(second);

            Tracking.Track("a").AddParameter("n", 1).Submit();
            Assert.Contains("Failed to track using", log.ToString());

            Tracking.DeregisterTracker(first);
            Tracking.Track("b").Submit();
            Assert.Equal(new[] { "a" }, first.names);
            Assert.Equal(new[] { "a", "b" }, second.names);
        }

        [Fact]
        public void IdsAreKeptAcrossStarts()
        {
            Fresh();
            // GetProduct is expected to throw until SetProduct has run.
            Assert.Throws<ApplicationException>(() => Tracking.GetProduct());
            Tracking.SetProduct("game");
            Assert.Equal("game", Tracking.GetProduct());
            Assert.Equal(VersionInformation.Version, Tracking.GetVersion());
            Tracking.SetTrackingId("tracking-1");
            var userId = Tracking.GetUserId();

            Fresh(keepPrefs: true);
            Assert.Equal("tracking-1", Tracking.GetTrackingId());
            Assert.Equal(userId, Tracking.GetUserId());

            // An empty tracking id is expected to clear both the value and its key.
            Tracking.SetTrackingId("");
            Assert.Null(Tracking.GetTrackingId());
            Assert.False(PlayerPrefs.HasKey("trackingId"));
        }

        [Fact]
        public void ErrorCheckingTrackerFailsOnMisuse()
        {
            Fresh();
            Tracking.RegisterTracker(new ErrorCheckingTracker());
            var ev = Tracking.Track("a").AddParameter("x", 1);
            // Misuse means changing a parameter's type, tracking another event while one is
            // unsubmitted, or submitting twice.
            Assert.Throws<ErrorCheckingTracker.Failure>(() => ev.AddParameter("x", "2"));
            Assert.Throws<ErrorCheckingTracker.Failure>(() => Tracking.Track("b"));
            ev.Submit();
            Assert.Throws<ErrorCheckingTracker.Failure>(() => ev.Submit());
        }
    }
}
