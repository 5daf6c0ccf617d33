/*
 * Static facade over one NLog logger named "VideoMixLogger". The overloads with params arguments
 * run string.Format first and then delegate to the plain-message overloads, so a malformed
 * template throws before anything is logged.
 */
using NLog;
using System;

namespace VideoMix.Domain
{
    public static class Logger
    {
        /// <summary>
        /// Created once per process and shared by every call.
        /// </summary>
        private static NLog.Logger _logger = LogManager.GetLogger("VideoMixLogger");

        public static void Error(Exception ex, string message, params object[] args)
        {
            Error(ex, string.Format(message, args));
        }

        public static void Error(Exception ex, string message)
        {
            _logger.Error(ex, message);
        }

        public static void Error(Exception ex)
        {
            _logger.Error(ex);
        }

        public static void Error(string message)
        {
            _logger.Error(message);
        }

        public static void Debug(string message, params object[] args)
        {
            Debug(string.Format(message, args));
        }

        public static void Debug(string message)
        {
            _logger.Debug(message);
        }

        public static void Info(string message, params object[] args)
        {
            Info(string.Format(message, args));
        }

        public static void Info(string message)
        {
            _logger.Info(message);
        }
    }

}
