/*
 * Compares this build's version number with the beta and production versions published in a remote
 * file. It exposes the result as states plus an upgrade URL. The constructor reads the current
 * version and remote file name from UPGRADE_INFO. RequestVersionInfo asks the send manager to
 * download that file. The response is parsed and passed to the owning control's thread, where the
 * properties are set and NewInfoAvailable is raised. Callers subscribe before requesting so that
 * they do not miss the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EldeLio {
    public class UpgradeInfo {
        public enum State { Unknown, NeedUpgrade, UpToDate, Ahead }

        /// <summary>
        /// Any state not listed, including Unknown, yields "Unknown".
        /// </summary>
        public static String ToString(State state) {
            switch (state) {
            case State.NeedUpgrade:
                return "An upgrade is available.";
            case State.UpToDate:
                return "This software is up to date.";
            case State.Ahead:
                return "This software is ahead of the recommended version.";
            default:
                return "Unknown";

            }
        }

        public State ProductionState { get; private set; }
        public State BetaState { get; private set; }
        public String UpgradeUrl { get; private set; }

        public event Action NewInfoAvailable;

        public bool MissingBasicInfo {
            get {
                // True when there is no remote file name or the local version is zero or negative.
                // In that case no request is sent.
                return _remoteInfo == null || _currentVersion <= 0;
            }
        }

        public UpgradeInfo(Control control, ISendManager sendManager, List<XmlNode> appConfigNode) {
            _control = control;
            _sendManager = sendManager;
            var node = XmlHelper.Select(XmlHelper.Node(appConfigNode, "UPGRADE_INFO"));
            _currentVersion = XmlHelper.Property(node, "IVERSION", 0L);
            // Only the classic updater reads REMOTE_INFO. Otherwise it stays null, so
            // MissingBasicInfo is always true and RequestVersionInfo does nothing.
            _remoteInfo = ProductIdentity.Current.UsesClassicUpdater ? XmlHelper.Property(node, "REMOTE_INFO", (string?)null) : null;
        }

        public void RequestVersionInfo() {
            if (MissingBasicInfo)
                return;
            _sendManager.SendMessage(TalkWithServer.CreateMessage(
                "command", "download",
                "location", "/Misc/",
                "file", _remoteInfo),
                VersionResponse, false);
        }

        /// <summary>
        /// Responses without an UPGRADE_INFO node are dropped without raising any event.
        /// </summary>
        private void VersionResponse(byte[] body, Object? clientId) {
            var root = XmlHelper.Get(body);
            var node = XmlHelper.Node(XmlHelper.Node(root, 0), "UPGRADE_INFO");
            if (node != null) {
                // Properties and the event are updated on the control's thread, so handlers can
                // touch the UI.
                MiscHelper.BeginInvokeIfRequired(_control, () => VersionResponse(node));
            }
        }

        private State GetState(XmlNode node, String name) {
            // With a current version of 100, a remote 105 gives NeedUpgrade, 100 gives UpToDate
            // and 90 gives Ahead. A missing value or 0 gives Unknown.
            var v = XmlHelper.Property(node, name, 0L);
            if (v <= 0)
                return State.Unknown;
            else if (v > _currentVersion)
                return State.NeedUpgrade;
            else if (v == _currentVersion)
                return State.UpToDate;
            else
                return State.Ahead;

        }

        private void VersionResponse(XmlNode node) {
            if (node == null)
                return;
            BetaState = GetState(node, "BETA_VERSION");
            ProductionState = GetState(node, "PRODUCTION_VERSION");
            UpgradeUrl = XmlHelper.Property(node, "ACTION", null);
            // The event fires only after both states and the URL are set, so handlers see a
            // consistent snapshot.
            if (NewInfoAvailable != null)
                NewInfoAvailable();
        }

        #region fields

        private readonly long _currentVersion;
        private readonly string? _remoteInfo;
        private readonly Control _control;
        private readonly ISendManager _sendManager;

        #endregion
    }
}
