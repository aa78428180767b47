// Stand-in for HP.SSF.Common.DebugLog, the debug log of an outside support framework that can't be
// had here: the "Debug" app setting turns it on, and each message goes out through Trace.
using System.Diagnostics;

namespace HP.SSF.Common
{
    /// <summary>
    /// Debug log of the harvesters.
    /// </summary>
    public static class DebugLog
    {
        /// <summary>
        /// True when the app setting "Debug" holds true.
        /// </summary>
        public static bool IsDebug
        {
            get
            {
                bool isDebug;
                return bool.TryParse(SsfConfigurationManager.AppSettings["Debug"], out isDebug) && isDebug;
            }
        }

        /// <summary>
        /// Write one line to the trace listeners.
        /// </summary>
        public static void LogDebugMessage(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
