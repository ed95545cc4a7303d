using System;
using System.Globalization;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The general information that the server sends to every user of a connection
    /// (GuiEnvironment.GetGeneralInfo). The request is "command general_info"; the answer is an
    /// API element whose oddsmaker_days attribute is the number of days an OddsMaker test covers.
    /// Until a good answer arrives, the values are 0 (unknown) and LastGoodResponseAge is
    /// TimeSpan.MaxValue, so that the caller asks again.
    /// </summary>
    public class GeneralInfo
    {
        private readonly object _lock = new object();
        private DateTime? _lastGoodResponse;
        private int _oddsMakerDays;

        /// <summary>
        /// How long ago the last good answer arrived; TimeSpan.MaxValue before the first.
        /// </summary>
        public TimeSpan LastGoodResponseAge
        {
            get
            {
                lock (_lock)
                {
                    return _lastGoodResponse.HasValue ? DateTime.UtcNow - _lastGoodResponse.Value : TimeSpan.MaxValue;
                }
            }
        }

        /// <summary>
        /// The number of days an OddsMaker test covers; 0 while unknown.
        /// </summary>
        public int GetOddsMakerDays()
        {
            lock (_lock)
            {
                return _oddsMakerDays;
            }
        }

        /// <summary>
        /// Asks the server for the general information now; the answer replaces the values
        /// when it arrives. A failed or unreadable answer leaves the old values.
        /// </summary>
        public void RequestNow(ISendManager sendManager)
        {
            if (sendManager == null)
            {
                return;
            }
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", "general_info"), Response);
        }

        private void Response(byte[] body, object clientId)
        {
            XmlDocument document = XmlHelper.Get(body);
            XmlElement api = document == null ? null : document.DocumentElement;
            int days;
            if (api == null || api.Name != "API"
                || !int.TryParse(api.GetAttribute("oddsmaker_days"), NumberStyles.Integer, CultureInfo.InvariantCulture, out days))
            {
                return;
            }
            lock (_lock)
            {
                _oddsMakerDays = days;
                _lastGoodResponse = DateTime.UtcNow;
            }
        }
    }
}
