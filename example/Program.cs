// The example host's entry point (the host plays the Unity player's part: it builds each scene's
// objects, since the engine scenes are not written, and takes typed commands). Reads the options,
// sets up the stand-in engine and hands standard input and output to Host.Run.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Driver;

static class Program
{
    const string Usage = "usage: Example [--scene NAME] [--platform OSXEditor|Android] [--data DIR] [--offline]";

    static int Main(string[] args)
    {
        string scene = "LogoScene";
        Engine.Platform = RuntimePlatform.OSXEditor;
        Engine.DataFolder = Path.Combine(Path.GetTempPath(), "piano-app-data");
        Engine.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Engine.RealClock = true;
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            RuntimePlatform platform;
            switch (args[i])
            {
                case "--offline":
                    Engine.Reachability = NetworkReachability.NotReachable;
                    continue;
                case "--scene" when value != null:
                    scene = value;
                    break;
                case "--data" when value != null:
                    Engine.DataFolder = Path.GetFullPath(value);
                    break;
                case "--platform" when value != null && Enum.TryParse(value, out platform)
                    && (platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.Android):
                    Engine.Platform = platform;
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
            i++;
        }
        Host.Run(Console.In, Console.Out, scene);
        return 0;
    }
}
