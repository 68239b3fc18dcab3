/*
 * xUnit tests for the launcher, run against the stub engine: manifest and bundle-info parsing,
 * asset classification by extension, DefaultResources loading from zipped bundles ahead of
 * Resources, and DLLLoader loading generated assemblies. The file-based tests start from
 * TestEnv.Reset, build a folder tree on disk, drive frames with TestEnv.RunUntil and check
 * messages in TestEnv.Log. DefaultResources.useBundle is static and shared, so the test that turns
 * it on restores it in a finally block.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Launcher;
using Raldania.Start;
using UnityEngine;
using Xunit;

public class LauncherTests
{
    [Fact]
    public void ManifestSharesOneBundleInfoAnIdWithItsFlagsAndDeps()
    {
        var manifest = new AssetBundleManifest();
        // The asset mapped to the number 7 is left out of allAssets, as the next asserts show;
        // flags 17 give both isDefault and uncompressed.
        Assert.True(manifest.Load(@"{""header"":{""target"":""Linux"",""version"":""1.2.3""},
            ""assets"":{""Assets/a.txt"":""ui"",""Assets/b.png"":""atlas"",""Assets/n.txt"":7},
            ""bundles"":{""ui"":{""flags"":17,""deps"":[""atlas""]},""atlas"":{}}}"));

        Assert.Equal("Linux", manifest.target);
        Assert.Equal("1.2.3", manifest.version);
        Assert.Equal(new[] { "Assets/a.txt", "Assets/b.png" }, manifest.allAssets);
        var ui = manifest.Find("Assets/a.txt");
        Assert.Same(ui, manifest.FindById("ui"));
        Assert.True(ui.isDefault && ui.uncompressed);
        // Deps hold the bundle objects themselves, so "atlas" resolves to the same instance Find
        // returns for b.png.
        Assert.Same(manifest.Find("Assets/b.png"), Assert.Single(ui.deps));
        Assert.Equal(AssetBundleManifest.Flags.None, manifest.FindById("atlas").flags);
        // A bundle without a "deps" key keeps deps null, not an empty list.
        Assert.Null(manifest.FindById("atlas").deps);
        // Lookups are case-sensitive: "A.txt" does not find "a.txt".
        Assert.Null(manifest.Find("Assets/A.txt"));

        // A JSON object with the same asset key twice makes Load return false.
        Assert.False(manifest.Load(@"{""assets"":{""Assets/a.txt"":""ui"",""Assets/a.txt"":""other""}}"));
    }

    [Fact]
    public void BundleInfoListPairsIdsWithMd5sOfTheSameLength()
    {
        var list = new BundleInfoList();
        // The id "ui" appears twice, and the later pair wins, so Get("ui") gives md5 "3".
        Assert.True(list.Load(@"{""id"":[""ui"",""atlas"",""ui""],""md5"":[""1"",""2"",""3""]}"));
        Assert.Equal("3", list.Get("ui").md5);
        Assert.Equal("2", list.GetInAppBundleMd5("atlas"));
        // Get's result converts to false for an unknown id, and GetInAppBundleMd5 then gives an
        // empty string.
        Assert.False(list.Get("none"));
        Assert.Equal(string.Empty, list.GetInAppBundleMd5("none"));

        // Lists of unequal length fail, and the failed load also drops the earlier entries:
        // "atlas" is no longer found.
        Assert.False(list.Load(@"{""id"":[""ui""],""md5"":[""1"",""2""]}"));
        Assert.False(list.Get("atlas"));
        // Text that is not JSON gives false rather than an exception.
        Assert.False(list.Load("not json"));
    }

    [Fact]
    public void ClassifyAssetReadsTheLastExtensionBeforeAnySlash()
    {
        // The extension is matched regardless of case.
        Assert.Equal(DefaultResources.AssetType.Texture, DefaultResources.ClassifyAsset("ui/btn.PNG"));
        Assert.Equal(DefaultResources.AssetType.Prefab, DefaultResources.ClassifyAsset("Assets/ui.prefab"));
        // Only the last extension, ".asset", is read, and it classifies as Mesh.
        Assert.Equal(DefaultResources.AssetType.Mesh, DefaultResources.ClassifyAsset("Assets/rock.Mesh.asset"));
        Assert.Equal(DefaultResources.AssetType.Generic, DefaultResources.ClassifyAsset("data/x.unknown"));
        // A dot in a folder name is not taken as an extension, and neither is a name that only
        // starts with a dot.
        Assert.Equal(DefaultResources.AssetType.Unknown, DefaultResources.ClassifyAsset("dir.d/file"));
        Assert.Equal(DefaultResources.AssetType.Unknown, DefaultResources.ClassifyAsset(".bashrc"));
    }

    /// <summary>
    /// ZipArchiveMode.Create with ZipFile.Open expects a new file, so each path is zipped once;
    /// further entries are added in Update mode.
    /// </summary>
    static void Zip(string path, string entry, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry(entry).Open()))
        {
            writer.Write(text);
        }
    }

    static string Text(UnityEngine.Object asset)
    {
        // Throws, and so fails the test, if the load gave null or an asset that is not text.
        return ((TextAsset)asset).text;
    }

    [Fact]
    public void DefaultResourcesAnswerFromTheDefaultBundlesBeforeResources()
    {
        TestEnv.Reset();
        Application.dataPath = TestEnv.NewFolder();
        string bundles = Application.streamingAssetsPath + "/AssetBundles/";
        // "later" is listed in the manifest but has no info-list entry and no zip on disk; "ui"
        // carries flags 16.
        TestEnv.Write(bundles + DefaultResources.ManifestFile, @"{""assets"":{""Assets/Resources/UI/hello.txt"":""ui"",
            ""Assets/Resources/Default/x.txt"":""ui"",""Assets/Resources/UI/later.txt"":""later""},
            ""bundles"":{""ui"":{""flags"":16},""later"":{}}}");
        TestEnv.Write(bundles + DefaultResources.BundleInfoListFile, @"{""id"":[""ui""],""md5"":[""abc""]}");
        Zip(bundles + "ui", "Assets/Resources/UI/hello.txt", "from bundle");
        // The bundle's Default/x.txt entry is left empty, while the Resources copy reads
        // "default"; the Default/x.txt assert below expects the Resources text.
        using (var zip = ZipFile.Open(bundles + "ui", ZipArchiveMode.Update)) zip.CreateEntry("Assets/Resources/Default/x.txt");
        TestEnv.Write(Application.dataPath + "/Resources/UI/hello.txt", "from resources");
        TestEnv.Write(Application.dataPath + "/Resources/Default/x.txt", "default");

        DefaultResources.useBundle = true;
        try
        {
            var resources = DefaultResources.sharedInstance;
            // Loading completes over frames, so frames run until the status leaves None.
            TestEnv.RunUntil(() => resources.status != DefaultResources.Status.None);
            Assert.Equal(DefaultResources.Status.Loaded, resources.status);
            Assert.Equal("abc", resources.bundleInfoList.GetInAppBundleMd5("ui"));
            // A path relative to Resources with its extension, or the full "Assets/Resources/..."
            // path, both reach the bundle entry; without the extension, "UI/hello" resolves to the
            // Resources file instead.
            Assert.Equal("from bundle", Text(resources.Load("UI/hello.txt", null)));
            Assert.Equal("from bundle", Text(resources.Load("Assets/Resources/UI/hello.txt", typeof(TextAsset))));
            Assert.Equal("from resources", Text(resources.Load("UI/hello", typeof(TextAsset))));
            Assert.Equal("default", Text(resources.Load("Default/x.txt", null)));
            // Neither the unloaded "later" bundle nor Resources holds this file, so the load gives
            // null.
            Assert.Null(resources.Load("UI/later.txt", null));

            // Assets already read stay loadable after the bundles are closed.
            resources.CloseAssetBundles();
            Assert.Equal("from bundle", Text(resources.Load("UI/hello.txt", null)));
            // Destroying the shared instance's object resets its status and info list, and loads
            // fall back to Resources.
            UnityEngine.Object.Destroy(resources.gameObject);
            Assert.Equal(DefaultResources.Status.None, resources.status);
            Assert.Null(resources.bundleInfoList);
            Assert.Equal("from resources", Text(resources.Load("UI/hello.txt", null)));

            // A fresh, empty dataPath has no manifest, so a new shared instance ends in Failed.
            Application.dataPath = TestEnv.NewFolder();
            resources = DefaultResources.sharedInstance;
            TestEnv.RunUntil(() => resources.status != DefaultResources.Status.None);
            Assert.Equal(DefaultResources.Status.Failed, resources.status);
        }
        finally
        {
            DefaultResources.useBundle = false;
        }
    }

    static void WriteAssembly(string path, string name)
    {
        // Builds an assembly holding one public static class named GameEntryClass, whose
        // AbortFlows sets the static field "aborted" to true.
        var assembly = new PersistedAssemblyBuilder(new AssemblyName(name), typeof(object).Assembly);
        var type = assembly.DefineDynamicModule(name).DefineType(GameStart.GameEntryClass, TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
        var aborted = type.DefineField("aborted", typeof(bool), FieldAttributes.Public | FieldAttributes.Static);
        var il = type.DefineMethod("AbortFlows", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes).GetILGenerator();
        il.Emit(OpCodes.Ldc_I4_1);
        il.Emit(OpCodes.Stsfld, aborted);
        il.Emit(OpCodes.Ret);
        type.CreateType();
        using (var file = File.Create(path)) assembly.Save(file);
    }

    [Fact]
    public void TheGameAssembliesLoadFromTheIconsFolderOnlyWhenAllFourAreThere()
    {
        // Reset returns the test root, and the game assemblies go under
        // StreamingAssets/FileRoot/icons there.
        string icons = TestEnv.Reset() + "/StreamingAssets/FileRoot/icons/";
        Directory.CreateDirectory(icons);
        // Core is saved as middle.tga; no large.tga is written, so the first Load fails and logs
        // that.
        WriteAssembly(icons + "middle.tga", "IxriNix_Core");
        WriteAssembly(icons + "IxriNix_USPro.bytes", "IxriNix_USPro");
        WriteAssembly(icons + "IxriNix_ArcReactor.bytes", "IxriNix_ArcReactor");
        DLLLoader.Setup();
        DLLLoader.Load();
        Assert.Contains("DLLLoader large.tga not found", TestEnv.Log);
        Assert.Contains("DLLLoader.Load => False", TestEnv.Log);

        // Once Assembly-CSharp.bytes is added, Load succeeds, and Core is logged as loaded only
        // once across both attempts.
        WriteAssembly(icons + "Assembly-CSharp.bytes", "Assembly-CSharp");
        DLLLoader.Load();
        Assert.Contains("DLLLoader.Load => True", TestEnv.Log);
        Assert.Single(Regex.Matches(TestEnv.Log, "Assembly loaded: IxriNix_Core"));

        // AssemblyCallFun invokes the named static method on the entry class, which the "aborted"
        // field then confirms.
        new GameStart().AssemblyCallFun("AbortFlows", null);
        var game = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "Assembly-CSharp");
        Assert.Equal(true, game.GetType(GameStart.GameEntryClass).GetField("aborted").GetValue(null));
    }
}
