using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestEnv
{
    public static readonly string Src = FindSrc();

    /// <summary>Tears the scene down, then the shipped data and a fresh persistent folder.</summary>
    public static string Reset()
    {
        Application.Quit();
        Application.dataPath = Src;
        Application.persistentDataPath = NewFolder();
        return Application.persistentDataPath;
    }

    public static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "launcher-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    public static string Log
    {
        get
        {
            var file = Path.Combine(Application.persistentDataPath, "ULog.txt");
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }
    }

    public static void RunUntil(Func<bool> done)
    {
        for (int frame = 0; frame < 100 && !done(); frame++) PlayerLoop.RunFrame();
        Assert.True(done());
    }

    /// <summary>Runs a coroutine body to its end; the stand-in's WWW is done at once.</summary>
    public static void Drain(IEnumerator routine)
    {
        while (routine.MoveNext()) { }
    }

    static string FindSrc()
    {
        for (var dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
        {
            if (Directory.Exists(Path.Combine(dir, "src", "StreamingAssets"))) return Path.Combine(dir, "src");
        }
        throw new DirectoryNotFoundException("src/StreamingAssets");
    }
}
