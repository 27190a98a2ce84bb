// Stand-in for the host engine's logging service (MelveDex.Engine.Domain.Services), which cannot be had
// here: each line goes to standard output.
using System;

namespace MelveDex.Engine.Domain.Services
{
    public enum LoggingLevel
    {
        Debug,
        Information,
        Normal,
        Error
    }

    public static class Logger
    {
        public static void Log(LoggingLevel level, string text) => Console.WriteLine(level + ": " + text);
    }
}
