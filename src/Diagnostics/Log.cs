/*
 * Keeps a process-wide list of ILogListener objects behind a lock and forwards each message or
 * exception to them. Each send loops over a copy of the list, so listener code runs outside the
 * lock.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.Diagnostics {
    public enum LogLevel {
        Info,
        Warning,
        Error
    }

    public interface ILogListener {
        void SendMessage(LogLevel level, string message, params object[] args);
        void SendException(Exception exception);
    }

    /// <summary>
    /// Hands every message and exception on to each listener added; with no listener nothing is
    /// written.
    /// </summary>
    public static class Log {
        static readonly List<ILogListener> listeners = new List<ILogListener>();
        /// <summary>
        /// The copy lets a listener add or clear listeners while it is being called without the
        /// foreach meeting a changed list; such a change takes effect from the next send.
        /// </summary>
        static ILogListener[] GetListeners() {
            lock(listeners) {
                return listeners.ToArray();
            }
        }
        /// <summary>
        /// The same listener added twice receives every message twice.
        /// </summary>
        public static void AddLogListener(ILogListener listener) {
            lock(listeners) {
                listeners.Add(listener);
            }
        }
        public static void ClearLogListeners() {
            lock(listeners) {
                listeners.Clear();
            }
        }
        /// <summary>
        /// A listener that throws ends the loop, so later listeners miss that message and the
        /// exception reaches the caller.
        /// </summary>
        public static void SendMessage(LogLevel level, string message, params object[] args) {
            foreach(ILogListener listener in GetListeners())
                listener.SendMessage(level, message, args);
        }
        public static void SendInfo(string message, params object[] args) {
            SendMessage(LogLevel.Info, message, args);
        }
        public static void SendException(Exception exception) {
            foreach(ILogListener listener in GetListeners())
                listener.SendException(exception);
        }
    }
}
