using System.IO;
using UnityEngine;
using UnityEngine.Driver;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh player on the stepped clock, with its own data folder, for each test.</summary>
static class Player
{
    public static string Fresh(RuntimePlatform platform = RuntimePlatform.OSXEditor)
    {
        Engine.Reset();
        Engine.RealClock = false;
        Engine.Platform = platform;
        Engine.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Engine.DataFolder = Path.Combine(Path.GetTempPath(), "piano-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(Engine.DataFolder);
        return Engine.DataFolder;
    }

    /// <summary>Runs frames of dt seconds for the given time.</summary>
    public static void Run(float seconds, float dt = 0.05f)
    {
        for (float t = 0; t < seconds; t += dt) Engine.Frame(dt);
    }
}
