using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ModernTheme;
using CyleNia.TIProGUI.UpdatesV2;
using Velopack;
using Velopack.Locators;

namespace EldeLio {
    /// <summary>
    /// Checks for a new version before the program starts, and downloads it when there is one.
    ///
    /// The feed is <c>FeedRoot/&lt;channel&gt;</c>, and the channel is the one the copy was installed with, as
    /// Velopack reports it.
    ///
    /// When the download finishes while the card is shown, the update is installed and the program restarts.
    /// When the card closes first, the copy starts as it is and the update is installed once the program exits.
    /// </summary>
    internal static class AppUpdates {
        /// <summary>Where the packages are kept. The channel names the folder under it.</summary>
        public const string FeedRoot = "https://updates.vendor.example/downloadV2";

        /// <summary>
        /// The folder for the copy's update channel, or <c>null</c> when the copy has none.
        /// </summary>
        public static string FeedUrl {
            get {
                string channel = null;
                try {
                    // Reading Current before a locator is set can throw; the check and catch leave
                    // the channel null, so no update check happens.
                    if (VelopackLocator.IsCurrentSet)
                        channel = VelopackLocator.Current.Channel;
                } catch (Exception findFailed) {
                    findFailed.ToString();
                }
                // The channel is trimmed and lower-cased so that, for example, " Beta " maps to
                // FeedRoot/beta.
                return string.IsNullOrWhiteSpace(channel) ? null : $"{FeedRoot}/{channel.Trim().ToLowerInvariant()}";
            }
        }

        /// <summary>
        /// How long the start waits for the feed to answer the update check.
        /// </summary>
        private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// How long the download card stays up before it closes and the copy starts as it is.
        /// </summary>
        private static readonly TimeSpan DownloadTimeout = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Checks the feed for a newer version and, when there is one, downloads it while the card is shown.
        /// </summary>
        /// <param name="restartArgs">The arguments the restarted copy is given.</param>
        /// <returns><c>true</c> when the update is being installed and the program restarts.</returns>
        public static bool UpdateBeforeStart(string[] restartArgs) {
            try {
                string feed = FeedUrl;
                if (feed == null) {
                    SupportUploadLogger.Log("AppUpdates - Velopack knows no channel for this copy; no update check");
                    return false;
                }
                UpdateManager manager = new UpdateManager(feed);
                if (!manager.IsInstalled)
                    // Visual Studio, or any copy that is simply the program's own folder: there is no install to
                    // update.
                    return false;

                Task<UpdateInfo> check = manager.CheckForUpdatesAsync();
                // Wait times out without cancelling the check; the task keeps running, and its
                // result or fault is never observed.
                if (!check.Wait(CheckTimeout)) {
                    SupportUploadLogger.Log($"AppUpdates - the feed did not answer within {CheckTimeout.TotalSeconds} s; starting {manager.CurrentVersion}");
                    return false;
                }
                UpdateInfo info = check.Result;
                if (info == null) {
                    SupportUploadLogger.Log($"AppUpdates - up to date at {manager.CurrentVersion}");
                    return false;
                }

                VelopackAsset target = info.TargetFullRelease;
                SupportUploadLogger.Log($"AppUpdates - downloading {target.Version} (running {manager.CurrentVersion})");

                // A delta update gets 70 as the card's second argument rather than 100, since
                // deltas follow the full-release download path differently.
                bool byDelta = info.BaseRelease != null && info.DeltasToTarget != null && info.DeltasToTarget.Length != 0;
                UpdateProgressWindow card = new UpdateProgressWindow(target.Version.ToString(), byDelta ? 70 : 100);

                // The callback reports progress from Velopack's download, off the UI thread; the
                // card has to take reports from any thread.
                Task downloading = manager.DownloadUpdatesAsync(info, card.Report);
                // Finish runs whether the download succeeds, fails or is cancelled, so the card
                // always closes once the task ends; a failure is seen later through the task.
                downloading.ContinueWith(_ => card.Finish(), TaskScheduler.Default);

                // The timer closes the card after DownloadTimeout even when the download hangs, so
                // the start is never held longer than that. Disposing it after the dialog stops a
                // late tick.
                using (new System.Threading.Timer(_ => card.Finish(), null, DownloadTimeout, Timeout.InfiniteTimeSpan))
                    ModernWindowHost.ShowDialog(card, null);

                // Completed here includes faulted: such a task goes on to Wait below, which
                // throws, and the catch starts the installed version.
                if (!downloading.IsCompleted) {
                    // The card closed while the packages were still coming down: the copy starts as it is and the
                    // update is installed when it exits.
                    SupportUploadLogger.Log($"AppUpdates - {target.Version} is still downloading; starting {manager.CurrentVersion} and installing it when TI Pro closes");
                    // Staging waits for the download to end on a pool thread, so the copy starts
                    // without blocking on it.
                    downloading.ContinueWith(finished => InstallOnExit(manager, target, finished), TaskScheduler.Default);
                    return false;
                }

                // Wait rethrows a download failure as an AggregateException; the catch logs its
                // base exception.
                downloading.Wait();
                SupportUploadLogger.Log($"AppUpdates - installing {target.Version} and restarting");
                manager.ApplyUpdatesAndRestart(target, restartArgs);
                return true;
            } catch (Exception checkFailed) {
                // Offline, or the folder unreachable: say so once and start the installed version.
                SupportUploadLogger.LogError("AppUpdates - the update check failed; starting the installed version", checkFailed.GetBaseException());
                return false;
            }
        }

        /// <summary>
        /// Once the download has finished, stages the new version to be installed silently when the program exits.
        /// </summary>
        private static void InstallOnExit(UpdateManager manager, VelopackAsset target, Task download) {
            try {
                // A faulted or cancelled download stages nothing; the next start checks again.
                if (download.Status != TaskStatus.RanToCompletion) {
                    SupportUploadLogger.LogError($"AppUpdates - downloading {target.Version} failed", download.Exception?.GetBaseException());
                    return;
                }

                // Velopack waits for this process to exit, then applies the update silently
                // without restarting.
                manager.WaitExitThenApplyUpdates(target, true, false, null);
                SupportUploadLogger.Log($"AppUpdates - {target.Version} is ready and installs when TI Pro closes");
            } catch (Exception stageFailed) {
                SupportUploadLogger.LogError($"AppUpdates - could not stage {target.Version}", stageFailed);
            }
        }
    }

    public static class CustomMessageBox {

        // Shows the dialog and returns the result.
        public static DialogResult Show(string title, bool irremediableException) {
            // using disposes the form after the modal dialog closes, whatever the result.
            using (CustomMessageForm form = new CustomMessageForm(title, irremediableException)) {
                return form.ShowDialog();
            }
        }

    }
}
