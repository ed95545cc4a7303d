using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace EvvoTia
{
    /// <summary>
    /// Keeps a test build from sending real-money orders.
    ///
    /// * A copy that <b>Velopack</b> installed has Velopack's own <c>Update.exe</c> one folder above it.
    ///   Any other copy is treated as a test build.
    /// * The override word on the command line turns the fence off; the skip-instance-check word keeps it on.
    /// </summary>
    public static class TestBuildGuard
    {
        public const string RefusalLine = "This copy is a test build; live orders are off";
        public const string OverrideWord = "ALLOW_LIVE_FROM_TEST_BUILD";
        public const string SkipInstanceCheckWord = "SKIP_INSTANCE_CHECK";
        public const string VelopackUpdaterName = "Update.exe";

        /// <summary>
        /// Non-zero while the guard is exempted for tests. Starts at zero.
        /// </summary>
        static int s_exemptForTests;

        /// <summary>
        /// Worked out once, the first time it is asked for.
        /// </summary>
        static readonly Lazy<bool> s_thisCopyIsATestBuild = new Lazy<bool>(WorkOutThisCopy);

        /// <summary>
        /// True when this process must not be able to send a real-money order.
        /// </summary>
        public static bool RefusesLiveOrders(bool realMoney)
            => Refuses(realMoney, Volatile.Read(ref s_exemptForTests) != 0, s_thisCopyIsATestBuild.Value);

        /// <summary>The decision with no Velopack, no command line and no file system in it.</summary>
        public static bool Refuses(bool realMoney, bool exemptForTests, bool thisCopyIsATestBuild)
            => realMoney && !exemptForTests && thisCopyIsATestBuild;

        /// <summary>
        /// Exempts the guard for the rest of the process, or lifts the exemption.
        /// </summary>
        public static void ExemptForTests(bool exempt) => Volatile.Write(ref s_exemptForTests, exempt ? 1 : 0);

        /// <summary>The decision, from the command line and the folder this copy runs from.</summary>
        /// <param name="commandLine">This process's arguments, program name first.</param>
        /// <param name="exeFolder">Wherever this executable is actually running from.</param>
        /// <param name="isInstallFolder">Is that folder the live copy of a Velopack install?</param>
        public static bool LiveOrdersAreOff(
            string[] commandLine, string exeFolder, Func<string, bool> isInstallFolder)
        {
            try
            {
                // The override word is checked first, so it wins even when the skip-instance-check
                // word is also given.
                if (HasOverrideWord(commandLine)) return false;

                // The skip word keeps the fence on without looking at the folder at all.
                if (HasSkipInstanceCheck(commandLine)) return true;

                // A missing folder test counts the same as a folder that is not an install, so the
                // fence stays on.
                return isInstallFolder == null || !isInstallFolder(exeFolder);   // when unsure, be unhelpful
            }
            catch (Exception)
            {
                // Any failure while deciding counts as a test build, so an error can never switch
                // live orders on.
                return true;
            }
        }

        /// <summary>True if any argument after the program name is the override word, after the usual <c>/</c> <c>-</c> prefixes.</summary>
        public static bool HasOverrideWord(string[] commandLine)
        {
            if (commandLine == null) return false;

            // Starts at 1 to skip the program name, so a program path equal to the override word
            // does not count.
            for (int i = 1; i < commandLine.Length; i++)
            {
                string argument = commandLine[i];
                // Trimming spaces and leading slashes or dashes means
                // "-ALLOW_LIVE_FROM_TEST_BUILD", "/allow_live_from_test_build" and
                // "--ALLOW_LIVE_FROM_TEST_BUILD" all match.
                if (argument != null &&
                    string.Equals(argument.Trim().TrimStart('/', '-'), OverrideWord,
                                  StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True if any argument merely <i>contains</i> the word.
        /// </summary>
        public static bool HasSkipInstanceCheck(string[] commandLine)
        {
            if (commandLine == null) return false;
            // Unlike the override check, this includes the program name, so a path containing the
            // word also keeps the fence on.
            foreach (string argument in commandLine)
                if (argument != null &&
                    argument.IndexOf(SkipInstanceCheckWord, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;

            return false;
        }

        /// <summary>
        /// Is <paramref name="folder"/> the live copy of a Velopack application? True when the folder exists
        /// and Velopack's <c>Update.exe</c> sits one folder <i>up</i>.
        /// </summary>
        public static bool IsInstallFolder(string folder)
        {
            try
            {
                // GetFullPath resolves the "..", so for "C:\App\current" the file looked for is
                // "C:\App\Update.exe".
                return !string.IsNullOrEmpty(folder) &&
                       Directory.Exists(folder) &&
                       File.Exists(Path.GetFullPath(Path.Combine(folder, "..", VelopackUpdaterName)));
            }
            catch (Exception)
            {
                // A bad path or access error means "not an install", which keeps the fence on.
                return false;
            }
        }

        /// <summary>
        /// Interactive Brokers names demo accounts <c>DUxxxxxxx</c> and live accounts <c>Uxxxxxxx</c>.
        /// </summary>
        public static bool IsIbPaperAccount(string accountName) =>
            accountName != null && accountName.Trim().StartsWith("DU", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Reads this process's command line and folder; any failure counts as a test build.
        /// </summary>
        static bool WorkOutThisCopy()
        {
            try
            {
                // Runs inside the Lazy once per process, so a later change to the folder or
                // arguments is not seen.
                return LiveOrdersAreOff(
                    Environment.GetCommandLineArgs(),
                    AppDomain.CurrentDomain.BaseDirectory,
                    IsInstallFolder);
            }
            catch (Exception)
            {
                // A failure here would otherwise be cached by the Lazy as an exception; returning
                // true caches "test build" instead.
                return true;
            }
        }
    }
}
