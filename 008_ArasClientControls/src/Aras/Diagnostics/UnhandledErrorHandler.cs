using System;
using System.Threading;
using System.Windows.Forms;

namespace Aras.Diagnostics
{
    /// <summary>
    /// Reports errors that the controls catch before they rethrow them, and errors that nothing
    /// catches on the UI thread or in the domain. Reporting never throws.
    /// </summary>
    public static class UnhandledErrorHandler
    {
        private static bool attached;

        public static void HandleException(Exception ex)
        {
            try
            {
                Console.Error.WriteLine("error: " + ex);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Hooks the thread and domain handlers, once per process.</summary>
        public static void AttachThreadExceptionHandler()
        {
            if (attached)
                return;
            attached = true;
            Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e) { HandleException(e.Exception); };
            AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e) { HandleException(e.ExceptionObject as Exception); };
        }
    }
}
