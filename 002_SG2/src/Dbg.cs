/*
 * Static logging helpers. Each level method forwards to the matching SysLog call and carries a
 * Conditional attribute, so the compiler removes its call sites, argument evaluation included, in
 * builds that lack the symbol. The benchmark methods share a single static start time that is read
 * from Time.realtimeSinceStartup. The colour helpers wrap the message in Unity rich-text colour
 * tags and are not conditional.
 */
using UnityEngine;
using System;
using System.Diagnostics; // For ConditionalAttribute

public class Dbg
{
    /// <summary>
    /// There is one shared start mark, so only one benchmark interval can be timed at a time.
    /// </summary>
    protected static float _benchmarkStart = 0;

    /// <summary>
    /// If SYSLOG_DEBUG is not defined, calls to this method disappear from the build entirely.
    /// </summary>
    [Conditional("SYSLOG_DEBUG")]
    public static void Log(string message, UnityEngine.Object context = null)
    {
        SysLog.Debug(message, context);
    }

    [Conditional("SYSLOG_INFO")]
    public static void Info(string message, UnityEngine.Object context = null)
    {
        SysLog.Info(message, context);
    }

    [Conditional("SYSLOG_WARNING")]
    public static void Warning(string message, UnityEngine.Object context = null)
    {
        SysLog.Warning(message, context);
    }

    [Conditional("SYSLOG_ASSERT")]
    public static void Assert(string message, UnityEngine.Object context = null)
    {
        SysLog.Assert(message, context);
    }

    [Conditional("SYSLOG_ERROR")]
    public static void Error(string message, UnityEngine.Object context = null)
    {
        SysLog.Error(message, context);
    }

    [Conditional("SYSLOG_EXCEPTION")]
    public static void Exception(string message, UnityEngine.Object context = null)
    {
        SysLog.Exception(message, context);
    }

    [Conditional("SYSLOG_DEBUG")]
    public static void BeginBenchmark()
    {
        _benchmarkStart = Time.realtimeSinceStartup;
    }
    [Conditional("SYSLOG_DEBUG")]
    public static void BeginBenchmark(string message, UnityEngine.Object context = null)
    {
        // Sets the start mark the same way as the parameterless overload.
        _benchmarkStart = Time.realtimeSinceStartup;
    }
    [Conditional("SYSLOG_DEBUG")]
    public static void LogBenchmark(string message, UnityEngine.Object context = null)
    {
        float benchmarkEnd = Time.realtimeSinceStartup;
        // Seconds are converted to milliseconds: a start of 2.0 s and an end of 2.35 s give 350.
        float benchmark = (benchmarkEnd - _benchmarkStart) * 1000f;
        // The end time becomes the next start, so consecutive calls measure back-to-back
        // intervals.
        _benchmarkStart = benchmarkEnd;
    }

    public static void PrintLog(string message, string color)
    {
        // For example, PrintLog("hi", "red") logs <color=red>hi</color>, which the Unity console
        // shows in red.
        UnityEngine.Debug.Log("<color=" + color + ">" + message + "</color>");
    }

    public static void Log_white (string message)
    {
        PrintLog(message, "white");
    }

    public static void Log_red (string message)
    {
        PrintLog(message, "red");
    }

    public static void Log_yellow (string message)
    {
        PrintLog(message, "yellow");
    }

    public static void Log_lime (string message)
    {
        PrintLog(message, "lime");
    }

    public static void Log_cyan (string message)
    {
        PrintLog(message, "cyan");
    }

    public static void Log_orange (string message)
    {
        PrintLog(message, "orange");
    }

    public static void Log_magenta (string message)
    {
        PrintLog(message, "magenta");
    }
}
