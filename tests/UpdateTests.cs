/*
 * Checks the update-time language code. It covers the Updatelanguage loader coroutine, how
 * GameLanguage reads the language config, and how UpdateCenter's network watcher reports
 * reachability changes and resumes a background download on Wi-Fi. Coroutines are stepped by hand
 * with MoveNext or TestEnv.Drain. The network test runs real frames with sleeps between them,
 * because changes are only reported once a period has passed. Private GameLanguage fields are read
 * by reflection, and the stored language under LanguageKey steers which files load.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Lan;
using Raldania.Start;
using Selrifen.Update;
using UnityEngine;
using Xunit;

public class UpdateTests
{
    /// <summary>
    /// PlayerPrefs key holding the chosen language code. The tests set it to an unknown code or to
    /// en to change what the loaders pick.
    /// </summary>
    const string LanguageKey = "area_Taiwan_prefs_key";

    [Fact]
    public void UpdateStringsWaitForTheLanguageAndPreferThePersistentCopy()
    {
        string persistent = TestEnv.Reset();
        var start = GameStart.Instance = new GameStart();
        TestEnv.Write(persistent + "/StreamingAssets/Localize/Taiwan/zh_TW/SelrifenUpdate/UpdateLanguage.xml",
            "<root><language name='from_persistent' value='yes'/></root>");
        Updatelanguage.LoadLanguageCofigFinished = false;

        // The first step yields while SetRegionAndLanguageFinished is false, leaving the finished
        // flag unset. Once that flag is raised, draining the rest loads the copy written under the
        // persistent folder.
        var load = Updatelanguage.LoadUpdateLanguage();
        Assert.True(load.MoveNext());
        Assert.False(Updatelanguage.LoadLanguageCofigFinished);
        start.SetRegionAndLanguageFinished = true;
        TestEnv.Drain(load);
        Assert.Equal("yes", Updatelanguage.GetStringByName("from_persistent"));

        // With an unknown language code, the loader still marks itself finished and logs that its
        // parser is null.
        PlayerPrefs.SetString(LanguageKey, "xx");
        Updatelanguage.LoadLanguageCofigFinished = false;
        TestEnv.Drain(Updatelanguage.LoadUpdateLanguage());
        Assert.True(Updatelanguage.LoadLanguageCofigFinished);
        Assert.Contains("UpdateLanguage SecurityParser is null", TestEnv.Log);
    }

    /// <summary>
    /// Reads a private instance field by name. If the name does not match a field, GetField returns
    /// null and the call throws.
    /// </summary>
    static object Field(GameLanguage language, string name)
    {
        return typeof(GameLanguage).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(language);
    }

    [Fact]
    public void GameLanguageReadsTheLanguagesAndOffersAChoiceOnlyAmongSeveral()
    {
        TestEnv.Reset();
        var language = new GameLanguage();
        // With no language stored, SelectedLanguage returns true; after en is stored it returns
        // false.
        Assert.True(language.SelectedLanguage());
        TestEnv.Drain(language.IsShowSeleceGameLanguage());
        var config = (Dictionary<string, string>)Field(language, "lanConfig");
        Assert.Equal("請選擇遊戲語言", config["title"]);
        Assert.Equal("English", config["en"]);
        Assert.Equal("請選擇遊戲語言", Field(language, "tips"));

        PlayerPrefs.SetString(LanguageKey, "en");
        Assert.False(language.SelectedLanguage());

        // Builds a fresh data folder holding the shipped LanConfig.xml and a Config.xml that lists
        // only en. The config still loads, but tips stays empty, so no choice prompt is offered
        // for a single language.
        Application.dataPath = TestEnv.NewFolder();
        // Write creates the folder and an empty target file first, so File.Copy with overwrite on
        // has somewhere to copy to.
        File.Copy(TestEnv.Src + "/StreamingAssets/LanConfig.xml", TestEnv.Write(Application.streamingAssetsPath + "/LanConfig.xml", ""), true);
        TestEnv.Write(Application.streamingAssetsPath + "/Config.xml", "<Param><node name='Root'><node name='Localize'><Property>"
            + "<propertyNode name='languages' value='en'/></Property></node></node></Param>");
        var single = new GameLanguage();
        TestEnv.Drain(single.IsShowSeleceGameLanguage());
        Assert.Equal("English", ((Dictionary<string, string>)Field(single, "lanConfig"))["en"]);
        Assert.Equal(string.Empty, Field(single, "tips"));
    }

    [Fact]
    public void NetworkChangesAreNoticedAfterTheirPeriodAndWiFiResumesAWaitingBackDownload()
    {
        string persistent = TestEnv.Reset();
        string server = TestEnv.NewFolder();
        TestEnv.Write(server + "/data/a.txt", "payload");
        string downloaded = persistent + "/StreamingAssets/data/a.txt";
        var seen = new List<E_NetWorkState>();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        new GameObject("center").AddComponent<UpdateCenter>();
        // Adding UpdateCenter keeps the screen from sleeping.
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        // The watcher starts from LAN reachability, so the first change it can report is the
        // switch to NotReachable.
        NetWorkState.InitNetWork();
        NetWorkState.NoticeNetChange = seen.Add;
        try
        {
            Application.internetReachability = NetworkReachability.NotReachable;
            // A change is not reported on the frame it happens. After about half a second of
            // sleep, the next frame reports No_Enable.
            PlayerLoop.RunFrame();
            Assert.Empty(seen);
            System.Threading.Thread.Sleep(550);
            PlayerLoop.RunFrame();
            Assert.Equal(new[] { E_NetWorkState.No_Enable }, seen);

            var update = UpdateSystem.Instance;
            update.serverUrl = "file://" + server;
            update.BackDownloadResList = new List<string> { "data/a.txt" };
            // A back download waiting for Wi-Fi is pointed at a file URL. Once reachability
            // returns to LAN, later frames report Net_WiFi, fetch the file, and move the state to
            // AlreadyTriggerDownload.
            update.backDownloadState = UpdateSystem.BackDownloadState.WaitWiFiDownload;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            System.Threading.Thread.Sleep(550);
            PlayerLoop.RunFrame();
            // After 550 ms the Wi-Fi change is still unreported. RunUntil then runs frames until
            // the downloaded file appears.
            Assert.Single(seen);
            System.Threading.Thread.Sleep(500);
            TestEnv.RunUntil(() => File.Exists(downloaded));
            Assert.Equal(E_NetWorkState.Net_WiFi, seen[1]);
            Assert.Equal(UpdateSystem.BackDownloadState.AlreadyTriggerDownload, update.backDownloadState);

            File.Delete(downloaded);
            // Switching to carrier data and back, with over a second between, adds Net_4G then
            // Net_WiFi, and the deleted file is not fetched again.
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            System.Threading.Thread.Sleep(1050);
            PlayerLoop.RunFrame();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            System.Threading.Thread.Sleep(1050);
            PlayerLoop.RunFrame();
            PlayerLoop.RunFrame();
            Assert.Equal(new[] { E_NetWorkState.No_Enable, E_NetWorkState.Net_WiFi, E_NetWorkState.Net_4G, E_NetWorkState.Net_WiFi }, seen);
            Assert.False(File.Exists(downloaded));
        }
        finally
        {
            // NoticeNetChange is static, so it is cleared even on failure, so later tests do not
            // feed this list.
            NetWorkState.NoticeNetChange = null;
        }
    }
}
