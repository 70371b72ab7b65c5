// The short example that plays the Unity engine's part: it starts the loopback time server, puts
// IdleRocketMain on a GameObject and runs frames at 30 a second while it reads typed commands, one a
// line, from standard input (see README.md). Of the scene it keeps only the prestige effect, which the
// screen switches on while PrestigeContext.EffectRunning is true.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IdleRocket;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// All state is static; Main sets main before any other method runs, and the other methods read it.
/// </summary>
public static class Program
{
    /// <summary>
    /// Every EngineLoop.Frame call gets this fixed step of one thirtieth of a second, whatever time
    /// really passed.
    /// </summary>
    private const float FrameTime = 1f / 30f;

    private static IdleRocketMain main;
    /// <summary>
    /// Starts at the enum's default value, so a LoadingState equal to that default is not printed
    /// until the state changes.
    /// </summary>
    private static GameLoadingState shownState;

    public static int Main()
    {
        // A path already set outside wins; otherwise saves go to "save" under the working
        // directory.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")))
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Environment.CurrentDirectory, "save"));
        }
        // The server starts before the variable below is read, and both exits of Main stop it.
        var timeServer = TimeServerStub.TimeServer.Start();
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNBIASED_TIME_URL")))
        {
            Environment.SetEnvironmentVariable("UNBIASED_TIME_URL", timeServer.Url);
        }

        // ReadLine blocks, so a background thread feeds this queue and the frame loop only polls
        // it. When input ends, CompleteAdding lets the loop treat the empty, finished queue as a
        // quit. Because the thread is a background thread, it does not keep the process alive.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        main = new GameObject("Main").AddComponent<IdleRocketMain>();
        // This must come before newPrestigeEffect, which reads GameContextHolder.
        main.GameContextHolder = main.gameObject.AddComponent<ContextHolder>();
        var prestigeEffect = newPrestigeEffect();
        var clock = Stopwatch.StartNew();
        // next is the time set for the next frame. It moves by FrameTime rather than from now, so
        // late frames are followed by back-to-back frames until the schedule is met again.
        var next = clock.Elapsed.TotalSeconds;
        var waitUntil = 0.0;
        while (!Application.QuitRequested)
        {
            var now = clock.Elapsed.TotalSeconds;
            if (now < next)
            {
                Thread.Sleep(TimeSpan.FromSeconds(next - now));
            }
            next += FrameTime;
            EngineLoop.Frame(FrameTime);
            reportState();
            var game = main.GameContext as IdleRocketGameContext;
            prestigeEffect.SetActive(game != null && game.PrestigeContext.EffectRunning);

            // Frames keep running while commands wait for the RUNNING state or for a pending wait.
            // For example, "wait 2" at 10 s holds commands until 12 s, which is about 60 frames.
            if (clock.Elapsed.TotalSeconds < waitUntil || main.LoadingState != GameLoadingState.RUNNING)
            {
                continue;
            }
            string command;
            // IsCompleted is true only once input has ended and the queue is drained; then a
            // "quit" is made up.
            if (!lines.TryTake(out command))
            {
                if (lines.IsCompleted)
                {
                    command = "quit";
                }
                else
                {
                    continue;
                }
            }
            // Empty entries are dropped, so repeated spaces are allowed and a blank line is
            // skipped.
            var parts = command.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                continue;
            }
            try
            {
                switch (parts[0])
                {
                    case "wait":
                        // Seconds are parsed in invariant culture, so "0.5" works anywhere. A
                        // missing argument throws, and the catch below prints it.
                        waitUntil = clock.Elapsed.TotalSeconds + double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "tap":
                        // The remaining words become the argument array, which may be empty. Only
                        // a non-null result is printed after "ok".
                        var result = root().InvokeMethod(parts[1], parts[2..]);
                        Console.WriteLine("ok" + (result == null ? string.Empty : ": " + describe(result)));
                        break;
                    case "show":
                        Console.WriteLine(parts[1] + " = " + describe(root().GetValue(parts[1])));
                        break;
                    case "key":
                        // The name must match a KeyCode member exactly. An unknown name throws,
                        // and the error is printed below.
                        Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1]));
                        break;
                    case "pause":
                        EngineLoop.SendPause(true);
                        break;
                    case "resume":
                        EngineLoop.SendPause(false);
                        break;
                    case "quit":
                        // The game is paused first, then up to 30 more frames run while a save is
                        // in progress, so the save can finish before the process exits.
                        EngineLoop.SendPause(true);
                        for (var i = 0; i < 30 && main.DataManager != null && main.DataManager.SaveInProgress; i++)
                        {
                            EngineLoop.Frame(FrameTime);
                        }
                        Console.WriteLine("bye");
                        timeServer.Stop();
                        return 0;
                    default:
                        Console.WriteLine("error: unknown command " + parts[0]);
                        break;
                }
            }
            catch (Exception e)
            {
                // The innermost exception's message is printed rather than that of a wrapping
                // exception.
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                }
                Console.WriteLine("error: " + e.Message);
            }
        }
        // Reached only when the engine reports QuitRequested; the quit command returns earlier.
        timeServer.Stop();
        return 0;
    }

    /// <summary>
    /// The scene's prestige effect, inactive until the screen shows it, bound to the main screen's
    /// context.
    /// </summary>
    private static GameObject newPrestigeEffect()
    {
        var effect = new GameObject("PrestigeEffect");
        // The effect starts inactive; only the frame loop's SetActive turns it on.
        effect.SetActive(false);
        effect.AddComponent<Image>().material = new Material();
        var animation = effect.AddComponent<PrestigeAnimation>();
        animation.Holder = main.GameContextHolder;
        animation.Curve = new AnimationCurve();
        return effect;
    }

    private static Context root()
    {
        if (main.GameContext == null)
        {
            // The message includes the current loading state.
            throw new InvalidOperationException("the game is not running yet (" + main.LoadingState + ")");
        }
        return main.GameContext;
    }

    private static void reportState()
    {
        // Only changes are printed, so each transition appears once.
        if (main.LoadingState != shownState)
        {
            shownState = main.LoadingState;
            Console.WriteLine("state: " + shownState);
        }
    }

    private static string describe(object value)
    {
        // Strings enumerate as chars, so they are formatted whole with the other scalars.
        // Collections are rendered recursively: a list holding 1 and a list of 2 and 3 prints "[1,
        // [2, 3]]", and null prints "null".
        if (value == null || value is string || !(value is IEnumerable))
        {
            return value == null ? "null" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        var items = new System.Collections.Generic.List<string>();
        foreach (var item in (IEnumerable)value)
        {
            items.Add(describe(item));
        }
        return "[" + string.Join(", ", items) + "]";
    }
}
