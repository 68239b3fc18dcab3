/*
 * Drives GameStart through player-loop frames to check its startup order. Region and language are
 * settled first, then the update strings and default resources load, and only then is UpdateCenter
 * added to the same object. The last test checks ParseNodes, which walks a slash-separated path
 * from the root tag and returns every matching element.
 */
using System.Linq;
using Common;
using Launcher;
using Raldania.Start;
using Selrifen.Update;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void GameStartSettlesTheLanguageThenLoadsTheUpdateStrings()
    {
        TestEnv.Reset();
        // The flag is static and may have been left true by an earlier test, so it is cleared
        // before the wait.
        Updatelanguage.LoadLanguageCofigFinished = false;
        var start = new GameObject("GameStart").AddComponent<GameStart>();
        Assert.Same(start, GameStart.Instance);

        TestEnv.RunUntil(() => Updatelanguage.LoadLanguageCofigFinished);

        Assert.True(start.SetRegionAndLanguageFinished);
        Assert.Equal("正在檢查更新", Updatelanguage.GetStringByName("update_checking"));
        Assert.True(DefaultResources.sharedInstance.isLoaded);
        Assert.NotNull(start.GetComponent<UpdateCenter>());
        Assert.Contains("DLLLoader.Load => False", TestEnv.Log);
    }

    [Fact]
    public void GameStartWaitsForTheBundlePreloadBeforeUpdateCenter()
    {
        TestEnv.Reset();
        var start = new GameObject("GameStart").AddComponent<GameStart>();
        // With bundles on, the resource preload fails here, yet UpdateCenter is still added. The
        // static DefaultResources.useBundle is cleared in finally so later tests do not start with
        // bundles on.
        start.useBundle = true;
        try
        {
            TestEnv.RunUntil(() => start.GetComponent<UpdateCenter>() != null);
            Assert.Contains("GameStart: DefaultResources Failed", TestEnv.Log);
        }
        finally
        {
            DefaultResources.useBundle = false;
        }
    }

    [Fact]
    public void ParseNodesFollowsThePathFromTheRootTag()
    {
        var root = MonoXmlUtils.LoadXmlFromContent("<root><a><b n='1'/><c/></a><a><b n='2'/></a></root>").ToXml();
        var start = new GameStart();

        // Both a elements are searched, so the b nodes under each come back in document order. A
        // path whose first segment is not the root tag, or whose last segment matches nothing,
        // yields an empty result.
        Assert.Equal(new[] { "1", "2" }, start.ParseNodes(root, "root/a/b").Select(e => e.Attribute("n")));
        Assert.Single(start.ParseNodes(root, "root"));
        Assert.Empty(start.ParseNodes(root, "other/a"));
        Assert.Empty(start.ParseNodes(root, "root/a/x"));
    }
}
