/*
 * Sets up crash and exception reporting once per process. It tries InitTestIn, which always
 * returns false, and then the BuglyAgent SDK. Only when both report failure does it install its
 * own handlers on the Unity log callbacks and the AppDomain unhandled-exception event, which write
 * exceptions and asserts to the shared log file. Destroy removes those local handlers. Report
 * forwards a caller-supplied error to BuglyAgent whichever path Init took.
 */
using IxriNix.Core.Framework;
using System;
using UnityEngine;

public class BugReporter
{
    private const string KBuglyAppID = "YOUR_BUGLY_APP_ID";
    private const string TestinAppKey = ""; 

    /// <summary>
    /// True only while the local handlers are installed; Destroy and LogHandler both check it.
    /// </summary>
    private static bool _uselocal = false;
    /// <summary>
    /// Captured by InitLocal so ThreadedLogHandler can tell main-thread messages apart.
    /// </summary>
    private static System.Threading.Thread _mainThread;

    public static void Init()
    {
        // _init is set even when every backend fails, so later calls never retry setup.
        if (!_init)
        {
            bool testinOK = InitTestIn();
            bool buglyOK = InitBuglySDK();
            if (!testinOK && !buglyOK)
            {
                InitLocal();
            }
            _init = true;
        }
    }

    public static void Destroy()
    {
        if (_uselocal)
        {
            _uselocal = false;
            AppDomain.CurrentDomain.UnhandledException -= ExceptionEventHandler;
            Application.RegisterLogCallback(null);
            Application.RegisterLogCallbackThreaded(null);
        }
    }

    private static bool InitTestIn()
    {
        return false;
    }

    private static bool InitBuglySDK()
    {
         bool ok = false;
		try
		{
            BuglyAgent.ConfigDebugMode(false);
            BuglyAgent.InitWithAppId(KBuglyAppID);
            BuglyAgent.ConfigAutoReportLogLevel(LogSeverity.LogException);
            BuglyAgent.EnableExceptionHandler();
            BuglyAgent.SetUserId(SoftID.id);
            BuglyAgent.RegisterLogCallback(LogHandler);
            ok = true;
		}
		catch (Exception e)
		{
			// Any exception in the BuglyAgent calls is logged and makes this return false, so Init
			// falls back to InitLocal.
			Common.ULogFile.sharedInstance.Log(StackTraceUtility.ExtractStringFromException(e));
		}
		return ok;
    }

    private static void InitLocal()
    {
        _uselocal = true;
        // The thread that calls Init is treated as the main thread from here on.
        _mainThread = System.Threading.Thread.CurrentThread;
        AppDomain.CurrentDomain.UnhandledException += ExceptionEventHandler;
        Application.RegisterLogCallback(LogHandler);
        Application.RegisterLogCallbackThreaded(ThreadedLogHandler);
    }

    private static void ExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
    {
        // The exception is passed as LogType.Exception so it gets past LogHandler's type filter.
        LogHandler("UnhandledException", StackTraceUtility.ExtractStringFromException(e.ExceptionObject), LogType.Exception);
    }

    private static void ThreadedLogHandler(string condition, string stackTrace, UnityEngine.LogType type)
    {
        // The threaded callback hears every thread; the main thread's messages already reach LogHandler.
        if (System.Threading.Thread.CurrentThread != _mainThread)
            LogHandler(condition, stackTrace, type);
	}

    private static void LogHandler(string condition, string stackTrace, UnityEngine.LogType type)
    {
		// Only exceptions and asserts are written; warnings and plain logs are dropped.
		if (type == LogType.Exception || type == LogType.Assert)
		{
			if (_uselocal)
			{
				Common.ULogFile.sharedInstance.Log(condition + "\r" + stackTrace);
			}
		}
    }

    public static void Report(string condition, string stackTrace, LogType type)
    {
		BuglyAgent.ReportException("Customer report", condition, stackTrace);
    }

    private static bool _init = false;
}
