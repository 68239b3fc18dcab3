// The host's part, and no more: what Unity's player does for the launcher's scene. It sets the
// data and persistent paths, puts GameStart on a GameObject, runs frames for a while, then quits.
//   dotnet run --project example -- [seconds] [persistent folder] [data folder] [--use-bundle]
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Raldania.Start;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        bool useBundle = Array.IndexOf(args, "--use-bundle") >= 0;
        args = Array.FindAll(args, arg => arg != "--use-bundle");
        double seconds = args.Length > 0 ? double.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 2;
        Application.persistentDataPath = args.Length > 1 ? args[1] : "persistent";
        Application.dataPath = args.Length > 2 ? args[2] : "src";
        if (!Directory.Exists(Application.streamingAssetsPath))
        {
            Console.Error.WriteLine("No StreamingAssets under {0}: run from the repository root or name the data folder.", Application.dataPath);
            return 1;
        }

        new GameObject("GameStart").AddComponent<GameStart>().useBundle = useBundle;
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds && PlayerLoop.RunFrame())
        {
            Thread.Sleep(1000 / 30);
        }
        Application.Quit();
        return 0;
    }
}
