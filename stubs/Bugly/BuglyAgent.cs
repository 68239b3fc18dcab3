// Stand-in for the Bugly crash-report service's agent (not the service): nothing is sent anywhere.
// Each report is written to the console, and Unity's log messages reach the registered callback.
using System;
using UnityEngine;

public enum LogSeverity { Log, LogDebug, LogInfo, LogWarning, LogAssert, LogError, LogException }

public static class BuglyAgent
{
	public delegate void LogCallbackDelegate(string condition, string stackTrace, LogType type);

	static LogCallbackDelegate s_logCallback;
	static LogSeverity s_autoReportLevel = LogSeverity.LogException;
	static string s_appId = string.Empty;
	static string s_userId = string.Empty;

	public static void ConfigDebugMode(bool enable)
	{
	}

	public static void InitWithAppId(string appId)
	{
		s_appId = appId;
		Console.WriteLine("[Bugly stand-in] init, app id {0}", appId);
	}

	public static void ConfigAutoReportLogLevel(LogSeverity level)
	{
		s_autoReportLevel = level;
	}

	/// <summary>From now on, log messages at the auto-report level or above are reported.</summary>
	public static void EnableExceptionHandler()
	{
		Application.RegisterLogCallback(OnLogMessage);
	}

	public static void SetUserId(string userId)
	{
		s_userId = userId;
	}

	public static void RegisterLogCallback(LogCallbackDelegate handler)
	{
		s_logCallback = handler;
	}

	public static void ReportException(string name, string message, string stackTrace)
	{
		Console.WriteLine("[Bugly stand-in] report for {0}, user {1}: {2}: {3}\n{4}", s_appId, s_userId, name, message, stackTrace);
	}

	static void OnLogMessage(string condition, string stackTrace, LogType type)
	{
		if (s_logCallback != null) s_logCallback(condition, stackTrace, type);
		LogSeverity severity = type == LogType.Exception ? LogSeverity.LogException : type == LogType.Error ? LogSeverity.LogError
			: type == LogType.Assert ? LogSeverity.LogAssert : type == LogType.Warning ? LogSeverity.LogWarning : LogSeverity.Log;
		if (severity >= s_autoReportLevel) ReportException(type.ToString(), condition, stackTrace);
	}
}
