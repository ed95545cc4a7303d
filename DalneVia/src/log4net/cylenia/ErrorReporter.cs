/*
 * Writes an error string to the trace listeners and to standard console output.
 */
namespace log4net.cylenia
{
    using System.Diagnostics;

    internal static class ErrorReporter
    {
        public static void ReportError(string error)
        {
            System.Diagnostics.Trace.WriteLine(error);
            System.Console.WriteLine(error);
        }
    }
}
