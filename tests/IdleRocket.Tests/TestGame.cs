using System;
using System.IO;
using IdleRocket;
using Melnovia;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IdleRocket.Tests
{
    /// <summary>
    /// Boots the game as the host does: IdleRocketMain on a GameObject of the engine stand-in, with
    /// its own persistent folder, frames run until RUNNING.
    /// </summary>
    public static class TestGame
    {
        public const float FrameTime = 1f / 30f;

        public static IdleRocketMain Main { get; private set; }

        public static IdleRocketGameContext Root
        {
            get { return (IdleRocketGameContext)Main.GameContext; }
        }

        public static IdleRocketGame Game
        {
            get { return (IdleRocketGame)Main.Game; }
        }

        public static DataManager Data
        {
            get { return Main.DataManager; }
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "idlerocket-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Starts the game in the given persistent folder (a new one when null).
        /// </summary>
        public static IdleRocketMain Start(string folder = null)
        {
            EngineLoop.Clear();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder ?? NewFolder());
            Main = new GameObject("Main").AddComponent<IdleRocketMain>();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (Main.LoadingState != GameLoadingState.RUNNING && clock.Elapsed.TotalSeconds < 20)
            {
                EngineLoop.Frame(FrameTime);
                System.Threading.Thread.Sleep(1);
            }
            Assert.Equal(GameLoadingState.RUNNING, Main.LoadingState);
            return Main;
        }

        /// <summary>
        /// Runs frames for the given game seconds.
        /// </summary>
        public static void Run(float seconds, float frameTime = FrameTime)
        {
            for (var t = 0f; t < seconds; t += frameTime)
            {
                EngineLoop.Frame(frameTime);
            }
        }

        /// <summary>
        /// Runs the body with the game clock pointed at a loopback time server.
        /// </summary>
        public static void WithTimeServer(Action<TimeServerStub.TimeServer> body)
        {
            var server = TimeServerStub.TimeServer.Start();
            Environment.SetEnvironmentVariable("UNBIASED_TIME_URL", server.Url);
            try
            {
                body(server);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNBIASED_TIME_URL", null);
                server.Stop();
            }
        }

        public static void Tap(string path, params string[] args)
        {
            Root.InvokeMethod(path, args);
        }

        public static object Show(string path)
        {
            return Root.GetValue(path);
        }
    }
}
