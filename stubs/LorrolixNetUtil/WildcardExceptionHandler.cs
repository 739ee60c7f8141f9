// Stand-in for WildcardExceptionHandler of the maker's utility library LorrolixNetUtil, which no
// registry serves: only the members that the program calls.
using System;
using System.Windows.Forms;

namespace LorrolixNetUtil
{
    /// <summary>
    /// Hands every exception that nothing catches, on the UI thread or elsewhere, to the
    /// handlers of AppExceptionEvent.
    /// </summary>
    public static class WildcardExceptionHandler
    {
        /// <summary>
        /// Raised with the source's name, the exception and, for a domain's unhandled exception,
        /// its event arguments.
        /// </summary>
        public static event Action<string, Exception, UnhandledExceptionEventArgs> AppExceptionEvent;

        public static void RegisterWildcardHandlers()
        {
            Application.ThreadException += (sender, e) =>
                AppExceptionEvent?.Invoke("Application.ThreadException", e.Exception, null);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                AppExceptionEvent?.Invoke("AppDomain.UnhandledException", e.ExceptionObject as Exception, e);
        }
    }
}
