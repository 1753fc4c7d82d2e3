/*
 * Gives the tests the host's part, as the example program does. Fresh relaunches the player, wipes
 * PlayerPrefs unless asked not to, and resets the static fields of Tracking, SimpleTracking and
 * HTTPTracking by reflection, so each test begins as a new run of the program. Start then sets the
 * events URL, starts SimpleTracking and runs frames until its HTTPTracking object exists. RunUntil
 * drives frames under a deadline, Recorder collects event names, and TestServer answers sign-in
 * POSTs and records accepted PUTs on a free loopback port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Fidelity.Telemetry;
using UnityEngine;
using Xunit;

// Tracking keeps static state, so tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fidelity.Telemetry.Tests
{
    /* Does the host's part for the tests, as the example does */
    static class Host
    {
        /* A new start of the program; without keepPrefs, a new installation too */
        public static void Fresh(bool keepPrefs = false)
        {
            Player.Launch();
            if (!keepPrefs)
            {
                PlayerPrefs.DeleteAll();
            }
            // Readonly and const fields are skipped and keep their values; any other field gets
            // its type's default, such as 0 for an int, false for a bool or null for a reference.
            foreach (var type in new[] { typeof(Tracking), typeof(SimpleTracking), typeof(HTTPTracking) })
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!field.IsInitOnly && !field.IsLiteral)
                    {
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                    }
                }
            }
        }

        public static HTTPTracking Start(string serverUrl = null, string authServiceBaseUrl = null, string platform = "Quest")
        {
            HTTPTracking.serverUrl = serverUrl;
            SimpleTracking.Start(new SimpleTracking.Settings { productName = "game", platform = platform, authServiceBaseUrl = authServiceBaseUrl });
            // The HTTPTracking object may appear only after sign-in has answered or failed, so
            // frames are run until it exists.
            RunUntil(() => SimpleTracking.httpTracking != null);
            Player.RunFrame();
            return SimpleTracking.httpTracking;
        }

        public static void RunUntil(Func<bool> done)
        {
            // With the 10 second deadline, a condition that never holds fails the test with "timed
            // out" instead of hanging it; a condition that already holds returns without running a
            // frame.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                Player.RunFrame();
                Thread.Sleep(5);
            }
        }

        /* The batch that the last pause closed */
        public static string LastBatch()
        {
            // The counter names the next batch, so the closed one is one lower: with the counter
            // at 3 this reads "events_2", and it gives null when that key is absent.
            return PlayerPrefs.GetString("events_" + (PlayerPrefs.GetInt("tracking_batch_number", 0) - 1), null);
        }

        public static StringWriter CaptureLog()
        {
            // Console output stays redirected to this writer until something else sets it.
            var log = new StringWriter();
            Console.SetOut(log);
            return log;
        }
    }

    /* Keeps the names of the events it is given */
    class Recorder : Tracking.Tracker
    {
        public readonly List<string> names = new List<string>();

        public Tracking.TrackingEvent Track(string eventName)
        {
            names.Add(eventName);
            // The shared dummy event is returned, so parameters and Submit on recorded events go
            // nowhere.
            return DummyEvent.instance;
        }
    }

    /* The events server and the sign-in service on loopback; keeps each PUT it accepted */
    sealed class TestServer : IDisposable
    {
        public readonly string url;
        public readonly List<KeyValuePair<string, string>> puts = new List<KeyValuePair<string, string>>();
        public volatile int status = 200;
        private readonly HttpListener listener = new HttpListener();

        public TestServer()
        {
            // Port 0 makes the system pick a free port, which is read and released so that the
            // HttpListener can take it.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port + "/";
            socket.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(Serve);
        }

        public string Bodies()
        {
            // Serve adds to puts on another thread, so reads take the same lock.
            lock (puts)
            {
                return string.Concat(puts.Select(put => put.Value));
            }
        }

        private async Task Serve()
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Status is read for each request, and it is volatile so a change made by a test
                // is seen. POSTs always get the fixed sign-in answer, while PUTs are recorded only
                // under 200.
                context.Response.StatusCode = status;
                if (context.Request.HttpMethod == "POST")
                {
                    context.Response.OutputStream.Write("{\"userData\":{\"userId\":\"user-1\"},\"token\":\"token-1\",\"trackingId\":\"tracking-1\"}"u8);
                }
                else if (status == 200)
                {
                    lock (puts)
                    {
                        puts.Add(new KeyValuePair<string, string>(context.Request.Url.AbsolutePath, body));
                    }
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing the listener ends the wait in Serve with an exception, which stops its loop.
            listener.Close();
        }
    }
}
