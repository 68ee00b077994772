/*
 * Static facade over one shared, settable ILogger; until it is set, NullLogger discards every
 * entry.
 */
using System;
using Microsoft.Extensions.Logging;

namespace SOLLAVO.Core.My
{
    /// <summary>
    /// Writes actions and errors to the program's log.
    /// </summary>
    public static class EventLog
    {
        public static ILogger Logger { get; set; } = Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

        public static void Action(string message)
        {
            // The message goes in as a structured {Message} argument, so braces inside it are not
            // read as placeholders.
            Logger.LogInformation("{Message}", message);
        }

        public static void Error(string message, ContextRequest contextRequest)
        {
            Logger.LogError("{Message}", message);
        }

        public static void Exception(Exception exception, ContextRequest contextRequest)
        {
            Logger.LogError(exception, "{Message}", exception.Message);
        }
    }
}
