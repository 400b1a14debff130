/*
 * Puts log4net, configured from log4net.config, behind a small logger interface. StaticUtils
 * shares one logger, reports heap size in megabytes and adds a string.Format extension.
 * ExecutionTimeMeasure logs the milliseconds between its construction and disposal, so it wraps a
 * using block.
 */
using System;
using log4net;

[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config")]

namespace ChangeInspector.Utils;

public interface ILogger
{
    void InfoLog(string message);
    void WarnLog(string message);
    void ErrorLog(string message);
    void ErrorLog(Exception exception, string message);
}

public class Log4NetLogger(ILog log) : ILogger
{
    public void InfoLog(string message) => log.Info(message);
    public void WarnLog(string message) => log.Warn(message);
    public void ErrorLog(string message) => log.Error(message);
    public void ErrorLog(Exception exception, string message) => log.Error(message, exception);
}

public static class StaticUtils
{
    public static ILogger Logger = new Log4NetLogger(LogManager.GetLogger(typeof(StaticUtils)));

    /// <summary>
    /// Integer division truncates, so 1.9 MB is reported as 1.
    /// </summary>
    public static long GetTotalMemoryMegabytes() => GC.GetTotalMemory(false) / (1024 * 1024);

    public static string format(this string format, params object[] args) => string.Format(format, args);
}

public class ExecutionTimeMeasure(string name, ILogger logger) : IDisposable
{
    private readonly long start = Environment.TickCount64;

    public void Dispose() => logger.InfoLog("{0} took {1} ms".format(name, Environment.TickCount64 - start));
}
