using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>A behaviour that records its engine messages and runs a coroutine (for the engine test).</summary>
    public class MessageProbe : MonoBehaviour
    {
        public readonly List<string> Seen = new List<string>();
        public GameObject Popup;

        void Awake() { Seen.Add("Awake"); }
        void OnEnable() { Seen.Add("OnEnable"); }
        void Update() { if (!Seen.Contains("Update")) Seen.Add("Update"); }
        void OnDestroy() { Seen.Add("OnDestroy"); }

        IEnumerator Start()
        {
            Seen.Add("Start");
            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(Inner());
            Seen.Add("Done");
        }

        IEnumerator Inner()
        {
            yield return null;
            Seen.Add("Inner");
        }
    }

    /// <summary>The engine stand-in and the host's scenes (one at a time: the engine is static).</summary>
    [Collection("engine")]
    public class HostTests
    {
        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void EngineRunsMessagesCoroutinesAndPlaceholdersInAHostScene()
        {
            EngineHost.Reset();
            MessageProbe probe = null;
            EngineHost.Scenes["Probe"] = () => probe = SceneKit.Root("Probe").AddComponent<MessageProbe>();
            EngineHost.LoadScene("Probe");
            Assert.Equal(new[] { "Awake", "OnEnable" }, probe.Seen);
            Assert.NotNull(probe.Popup);
            Assert.Equal("Popup", probe.Popup.name);

            for (int i = 0; i < 100 && !probe.Seen.Contains("Done"); i++) EngineHost.Frame(0.05f);
            Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "Inner", "Done" }, probe.Seen);

            EngineHost.Scenes["Empty"] = () => { };
            UnityEngine.SceneManagement.SceneManager.LoadScene("Empty", UnityEngine.SceneManagement.LoadSceneMode.Single);
            EngineHost.Frame(0.05f);
            Assert.Equal("OnDestroy", probe.Seen.Last());
            Assert.True(probe == null);
        }

        [Fact]
        public void StartSceneRunsItsLoadingStepsInOrder()
        {
            string data = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
            HostOptions options = new HostOptions { DataDir = data, Backend = "http://127.0.0.1:" + FreePort() + "/", Speed = 20f };
            using (GameHost host = new GameHost(options))
            {
                host.Start();
                Component loader = GameHost.ActiveComponents("StartSceneLoader").FirstOrDefault();
                Assert.NotNull(loader);
                IList steps = (IList)SceneKit.Get(loader, "loadingBehaviours");
                Assert.Equal(11, steps.Count);

                // Steps finish one after the other: never a later step ready before an earlier one.
                bool ordered = true;
                host.RunUntil(() =>
                {
                    if (EngineHost.ActiveScene != "StartScene") return true;
                    float[] progress = steps.Cast<object>().Select(s => (float)SceneKit.Get(s, "LoadingProgress")).ToArray();
                    for (int i = 1; i < progress.Length; i++) ordered &= progress[i] <= progress[i - 1];
                    return progress.All(p => p == 1f);
                }, 60f);
                Assert.True(ordered);
                Assert.Equal(1f, (float)SceneKit.Get(steps[0], "LoadingProgress"));
            }
        }
    }
}
