/*
 * Exercises the native-plugin bridge classes through the delegates they return. Each test takes a
 * delegate, or an array of them cast by index to the expected Func or Action shape, calls it, and
 * checks the result. Many tests also check what TestEnv.Log reads back from the persistent folder.
 * TestEnv.Reset gives each of those tests a fresh folder, so their log and file checks see only
 * their own output. The disk-space hooks are process-wide, so the decompressor test removes them
 * in finally before its last calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using IxriNix.NativeCore;
using UnityEngine;
using Xunit;

public class NativeTests
{
    [Fact]
    public void NativeCommonAllocatesFreesAndHashesFiles()
    {
        string file = TestEnv.Write(TestEnv.Reset() + "/hello.txt", "hello");
        var interfaces = NativeCommon.GetInterfaces();
        // Index 0 is used as an allocator taking a byte count and index 1 as its release. The
        // write at offset 12 touches the last four of the 16 bytes, so it stays inside the block.
        IntPtr block = ((Func<int, IntPtr>)interfaces[0])(16);
        Assert.NotEqual(IntPtr.Zero, block);
        Marshal.WriteInt32(block, 12, 7);
        ((Action<IntPtr>)interfaces[1])(block);
        // Index 4 takes a file path and returns a lowercase hex digest of its contents. The
        // expected value is fixed for the five bytes written above.
        Assert.Equal("5d41402abc4b2a76b9719d911017c592", ((Func<string, string>)interfaces[4])(file));
    }

    [Fact]
    public void MessageBoxIsShownNativelyAndAnswersOk()
    {
        TestEnv.Reset();
        // The box must answer OK without its title reaching the log, so the dialog is not reported
        // through the log writer.
        Assert.Equal(OSMessageBox.ID_OK, OSMessageBox.GetInterface()("Native title", "text", OSMessageBox.ICON_Exclamation));
        Assert.DoesNotContain("Native title", TestEnv.Log);
    }

    [Fact]
    public void BinaryLoaderReadsAFileThroughThePlugin()
    {
        string folder = TestEnv.Reset();
        File.WriteAllBytes(folder + "/icon.tga", new byte[] { 1, 2, 3, 250 });
        var load = BinaryLoader.GetInterface();
        Assert.Equal(new byte[] { 1, 2, 3, 250 }, load(folder + "/icon.tga", string.Empty));
        // A missing file yields null instead of throwing, and the failure is logged with the full
        // path.
        Assert.Null(load(folder + "/missing.tga", string.Empty));
        Assert.Contains("BinaryLoader Failed: " + folder + "/missing.tga", TestEnv.Log);
    }

    [Fact]
    public void JniCallsReachThePluginWhichHasNoJavaVm()
    {
        TestEnv.Reset();
        // Without a Java VM the calls still return. The void call has no visible effect, value
        // calls give the type's default (0 for int, null for string), and Test formats the
        // arguments by the signature as comma-separated text.
        JNIInterface.CallStatic("com/game/Bridge", "ping", "(I)V", 5);
        Assert.Equal(0, JNIInterface.CallStatic<int>("com/game/Bridge", "level", "()I"));
        Assert.Null(JNIInterface.CallStatic<string>("com/game/Bridge", "name", "(Z)Ljava/lang/String;", true));
        Assert.Equal("true,42,1.5,hi", JNIInterface.Test("(ZIFLjava/lang/String;)V", true, 42, 1.5f, "hi"));
    }

    /// <summary>
    /// Wraps the decompressor delegate, which takes every argument by ref. Size starts at 0 and
    /// receives the bytes written, and context is passed as a zero pointer; a return of 0 means
    /// success.
    /// </summary>
    static int Decompress(string input, string output, out int size)
    {
        size = 0;
        IntPtr context = IntPtr.Zero;
        return AssetBundleUtil.GetInterface()(ref input, ref output, ref size, ref context);
    }

    [Fact]
    public void DecompressorCopiesTheBundleOnceTheDiskSpaceHooksGrantTheRoom()
    {
        string folder = TestEnv.Reset();
        File.WriteAllBytes(folder + "/in.ab", new byte[] { 9, 8, 7, 6, 5 });
        var asked = new List<int>();
        Func<int, IntPtr, int> grant = (size, context) => { asked.Add(size); return 1; };
        Func<int, IntPtr, int> fail = (size, context) => { throw new IOException("disk full"); };
        int written;

        DiskSpaceRequireHandler.RegisterRequireDiskSpaceHook(grant);
        // The same delegate is registered twice, yet the first copy records a single request.
        DiskSpaceRequireHandler.RegisterRequireDiskSpaceHook(grant);
        try
        {
            Assert.Equal(0, Decompress(folder + "/in.ab", folder + "/out.ab", out written));
            Assert.Equal(5, written);
            Assert.Equal(File.ReadAllBytes(folder + "/in.ab"), File.ReadAllBytes(folder + "/out.ab"));
            // The one request is for the input's size, 5 bytes.
            Assert.Equal(new[] { 5 }, asked);

            // Adding a throwing hook makes the next copy fail with a nonzero code and no output
            // file, and the exception message lands in the log.
            DiskSpaceRequireHandler.RegisterRequireDiskSpaceHook(fail);
            Assert.NotEqual(0, Decompress(folder + "/in.ab", folder + "/again.ab", out written));
            Assert.False(File.Exists(folder + "/again.ab"));
            Assert.Contains("disk full", TestEnv.Log);
        }
        finally
        {
            // Both hooks are removed even when an assertion fails, because they would otherwise
            // stay registered for later tests.
            DiskSpaceRequireHandler.UnregisterRequireDiskSpaceHook(fail);
            DiskSpaceRequireHandler.UnregisterRequireDiskSpaceHook(grant);
        }
        Assert.Equal(0, Decompress(folder + "/in.ab", folder + "/free.ab", out written));
        // Only one more request was recorded after the first copy, across the failing copy and the
        // hook-free copy.
        Assert.Equal(2, asked.Count);
        // A missing input fails with a nonzero code even with no hooks registered.
        Assert.NotEqual(0, Decompress(folder + "/missing.ab", folder + "/none.ab", out written));
    }

    [Fact]
    public void DiskSpaceInterfacesGiveFreeBytesAndNoRemovableDisk()
    {
        var interfaces = DiskSpaceRequireHandler.GetInterfaces();
        // Index 0 returns the free bytes for a path: positive for the new temp folder and -1 for a
        // folder that does not exist. Index 1 returns an empty string when no removable disk is
        // found.
        Assert.True(((Func<string, long>)interfaces[0])(TestEnv.Reset()) > 0);
        Assert.Equal(-1, ((Func<string, long>)interfaces[0])("/no/such/folder"));
        Assert.Equal(string.Empty, ((Func<string>)interfaces[1])());
    }

    [Fact]
    public void SigHandlerBeginsAndEndsAGuardedCall()
    {
        var interfaces = NativeSigHandler.GetInterfaces();
        // Index 0 begins a guarded call and returns a positive value; index 1 ends it and returns
        // 0.
        Assert.True(((Func<int>)interfaces[0])() > 0);
        Assert.Equal(0, ((Func<int>)interfaces[1])());
    }

    [Fact]
    public void BugReporterSetsUpTheCrashReporterOnceAndPassesReportsOn()
    {
        TestEnv.Reset();
        var console = new StringWriter();
        var previous = Console.Out;
        // Reports go to standard output rather than the log file, so the console is captured. The
        // previous writer is restored in finally so that later output is not swallowed.
        Console.SetOut(console);
        try
        {
            BugReporter.Init();
            // Init runs twice, but its init line may appear at most once in the output.
            BugReporter.Init();
            // An exception logged through Debug is passed on and printed with its type and
            // message.
            Debug.LogException(new InvalidOperationException("boom"));
            BugReporter.Report("condition", "stack", LogType.Error);
        }
        finally
        {
            Console.SetOut(previous);
        }
        string output = console.ToString();
        Assert.True(Regex.Matches(output, "Bugly stand-in\\] init").Count <= 1);
        Assert.Contains("Exception: InvalidOperationException: boom", output);
        // Report joins condition and stack with a newline.
        Assert.Contains("Customer report: condition\nstack", output);
    }
}
