/*
 * Writes each message to the console with a local timestamp and severity, for every severity
 * level.
 */
using System;

namespace GALLANIX.WebServer.Services
{
    public enum Severity
    {
        LOG_LEVEL_ERROR,
        LOG_LEVEL_DEBUG
    }

    public static class Logger
    {
        public static void Write(Severity severity, object message)
        {
            // The severity prints as its enum name, such as LOG_LEVEL_DEBUG, after a 24-hour
            // timestamp.
            Console.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, severity, message));
        }
    }
}
