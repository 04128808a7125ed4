/*
 * Writes timestamped log messages, either one at a time through Trace and Error or as a block
 * built with BeginTrace or BeginError, then Append calls, then End. Each level maps to a list of
 * targets, the Unity console and/or the shared file. By default traces go only to the file and
 * errors to both. On the first real write the logger also hooks Unity's own log messages and
 * copies them into the same file; OnApplicationQuit unhooks that and closes the file.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using LogType = UnityEngine.LogType;

namespace LORVEVEX.Utility
{
    /// <summary>
    /// Buffered or single-line logger. File output goes to one shared log.txt opened by the first
    /// instance; every public log call is stripped unless LORVEVEX_DEBUG_LOGGER_ENABLED is defined.
    /// </summary>
    public class DebugLogger
    {
        /// <summary>
        /// Calls to methods marked Conditional with this symbol are removed at compile time unless
        /// the calling code defines it.
        /// </summary>
        public const string ENABLE_CONSTANT = "LORVEVEX_DEBUG_LOGGER_ENABLED";

        private static readonly Dictionary<LoggingLevel, List<LoggingTarget>> DEFAULT_CONFIGURATION =
            new Dictionary<LoggingLevel, List<LoggingTarget>>
            {
                {
                    LoggingLevel.TRACE,
                    new List<LoggingTarget> {LoggingTarget.FILE}
                },
                {
                    LoggingLevel.ERROR,
                    new List<LoggingTarget> {LoggingTarget.FILE, LoggingTarget.CONSOLE}
                }
            };

        /// <summary>
        /// Master switch read by every entry point; when false, nothing is buffered or written.
        /// </summary>
        private static bool LOGGER_ENABLED = true;
        private static bool initializedStaticPart;
        private static StreamWriter logFile;
        /// <summary>
        /// Set by OnApplicationQuit so that later FILE writes from DoLog are skipped.
        /// </summary>
        private static bool isFileClosed;
        private readonly StringBuilder buffer = new StringBuilder();

        private readonly IsDebuggingEnabled isEnabledSupplier;
        private readonly Dictionary<LoggingLevel, List<LoggingTarget>> configuration;
        private readonly string logName;
        /// <summary>
        /// Level captured by Begin and used by End for the whole buffered block.
        /// </summary>
        private Optional<LoggingLevel> currentLevel = Optional<LoggingLevel>.Empty;

        public DebugLogger(string logName, IsDebuggingEnabled isEnabledSupplier)
        {
            this.isEnabledSupplier = isEnabledSupplier;
            // Each instance gets its own level map, so Configure on one logger does not change the
            // others.
            configuration = new Dictionary<LoggingLevel, List<LoggingTarget>>(DEFAULT_CONFIGURATION);
            this.logName = logName;
            if (logFile == null)
            {
                // File.CreateText creates or truncates log.txt; the first logger opens it and
                // every later instance shares that writer.
                logFile = File.CreateText("log.txt");
            }
        }

        public DebugLogger(string logName) : this(logName, () => true)
        {
        }

        public static void OnApplicationQuit()
        {
            isFileClosed = true;
            Application.logMessageReceived -= UnityLogCallback;
            logFile.Close();
        }

        [Conditional(ENABLE_CONSTANT)]
        public void Configure(LoggingLevel level, params LoggingTarget[] targets)
        {
            // The list is replaced rather than edited because the copied map still points at the
            // shared default lists, so other loggers' defaults stay intact. Passing no targets
            // makes the level log nowhere.
            configuration.Remove(level);
            configuration.Add(level, new List<LoggingTarget>(targets));
        }

        private static void InitializeStatic()
        {
            Application.logMessageReceived += UnityLogCallback;
            initializedStaticPart = true;
        }

        private static void UnityLogCallback(string condition, string stackTrace, LogType type)
        {
            if (!LOGGER_ENABLED)
            {
                return;
            }

            // Only Log and Warning messages are written without their stack trace; errors, asserts
            // and exceptions get it appended.
            var message = (type == LogType.Log || type == LogType.Warning ? 0 : 1) == 1
                ? condition + "\n" + stackTrace
                : condition;
            logFile.Write(FormatMessage(message, "UNITY3D"));
            logFile.Flush();
        }

        private void Begin(LoggingLevel level)
        {
            if (!LOGGER_ENABLED)
            {
                return;
            }

            if (!isEnabledSupplier())
            {
                return;
            }

            // Starting a block discards anything Appended since the last End.
            buffer.Clear();
            currentLevel = Optional<LoggingLevel>.Of(level);
        }

        [Conditional(ENABLE_CONSTANT)]
        public void BeginTrace()
        {
            Begin(LoggingLevel.TRACE);
        }

        [Conditional(ENABLE_CONSTANT)]
        public void BeginError()
        {
            Begin(LoggingLevel.ERROR);
        }

        [Conditional(ENABLE_CONSTANT)]
        public void Trace(string message)
        {
            LogSingle(message, LoggingLevel.TRACE);
        }

        [Conditional(ENABLE_CONSTANT)]
        public void Error(string message)
        {
            LogSingle(message, LoggingLevel.ERROR);
        }

        [Conditional(ENABLE_CONSTANT)]
        public void Append(string message)
        {
            if (!LOGGER_ENABLED)
            {
                return;
            }

            if (!isEnabledSupplier())
            {
                return;
            }

            buffer.Append(message + "\n");
        }

        [Conditional(ENABLE_CONSTANT)]
        public void End()
        {
            if (!LOGGER_ENABLED)
            {
                return;
            }

            if (!isEnabledSupplier())
            {
                return;
            }

            // Block order is Begin, then Append any number of times, then End; the level comes
            // from the last Begin.
            DoLog(buffer.ToString(), currentLevel.Value);
            buffer.Clear();
        }

        private void DoLog(string message, LoggingLevel level)
        {
            // Hooking Unity's log waits until something is actually logged.
            if (!initializedStaticPart)
            {
                InitializeStatic();
            }

            message = FormatMessage(message, logName);
            foreach (var target in configuration[level])
            {
                switch (target)
                {
                    case LoggingTarget.CONSOLE:
                        // Console output goes through Debug.Log or Debug.LogError. The
                        // UnityLogCallback hook, already installed by this point, also copies
                        // those messages into the file tagged UNITY3D.
                        switch (level)
                        {
                            case LoggingLevel.TRACE:
                                Debug.Log(message);
                                break;
                            case LoggingLevel.ERROR:
                                Debug.LogError(message);
                                break;
                        }

                        break;
                    case LoggingTarget.FILE:
                        if (!isFileClosed)
                        {
                            logFile.Write(message);
                            logFile.Flush();
                        }

                        break;
                }
            }
        }

        private static string FormatMessage(string message, string logName)
        {
            var now = System.DateTime.Now;
            // Fields are not zero-padded: 9 h 5 min 3 s prints as [9:5:3], followed by the log
            // name and the message.
            var formatted = $"{now.Hour}:{now.Minute}:{now.Second}";
            return $"[{formatted}] {logName}: {message}\n";
        }

        private void LogSingle(string message, LoggingLevel level)
        {
            if (!LOGGER_ENABLED)
            {
                return;
            }

            if (!isEnabledSupplier())
            {
                return;
            }

            DoLog(message, level);
        }

        public enum LoggingLevel
        {
            TRACE,
            ERROR
        }

        public enum LoggingTarget
        {
            CONSOLE,
            FILE
        }

        public delegate bool IsDebuggingEnabled();
    }
}
