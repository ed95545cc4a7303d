using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace CyleNia.TIProGUI.ModernConfig
{
    /// <summary>
    /// The strategy picks feed: an XML document at Address
    /// (&lt;PICKS&gt;&lt;PICK ID KIND TITLE PUBLISHER DAY="yyyy-MM-dd" HIDDEN="1" CONFIG&gt;payload&lt;/PICK&gt;),
    /// read at Start and every half hour. Current holds the picks of the publishers that count;
    /// Arrived is raised on the UI thread with the window picks not seen before.
    /// </summary>
    public static class StrategyPicksFeed
    {
        public static readonly TimeSpan Interval = TimeSpan.FromMinutes(30);

        private static readonly HashSet<string> _seen = new HashSet<string>();
        private static System.Threading.Timer _timer;
        private static Control _owner;

        public static Func<string> Address { get; set; } = () => "";

        public static Func<string> PublishAddress { get; set; } = () => "";

        /// <summary>Raised with the new picks (at least one).</summary>
        public static event Action<List<StrategyPick>> Arrived;

        /// <summary>The picks of the last answer (empty before one).</summary>
        public static IReadOnlyList<StrategyPick> Current { get; private set; } = new List<StrategyPick>();

        /// <summary>True once the feed has answered.</summary>
        public static bool Answered { get; private set; }

        public static void Start(Control owner)
        {
            _owner = owner;
            if (_timer == null)
            {
                _timer = new System.Threading.Timer(_ => Read(), null, TimeSpan.Zero, Interval);
            }
        }

        private static void Read()
        {
            string address = Address?.Invoke();
            if (string.IsNullOrEmpty(address))
            {
                return;
            }
            try
            {
                string text;
                using (WebClient client = new WebClient())
                {
                    text = client.DownloadString(address);
                }
                List<StrategyPick> picks = Parse(text).Where(StrategyPicks.FromPublisher).ToList();
                Current = picks;
                Answered = true;
                List<StrategyPick> fresh;
                lock (_seen)
                {
                    fresh = picks.Where(p => StrategyPicks.Openers.ContainsKey(p.Kind ?? "") && _seen.Add(p.Id)).ToList();
                }
                if (fresh.Count > 0 && _owner != null && !_owner.IsDisposed && _owner.IsHandleCreated)
                {
                    _owner.BeginInvoke(new MethodInvoker(() => Arrived?.Invoke(fresh)));
                }
            }
            catch (Exception exception) when (exception is WebException || exception is XmlException || exception is InvalidOperationException)
            {
                SupportUploadLogger.Log("StrategyPicksFeed - the feed could not be read: " + exception.Message);
            }
        }

        /// <summary>The picks of a feed document.</summary>
        public static List<StrategyPick> Parse(string text)
        {
            List<StrategyPick> picks = new List<StrategyPick>();
            XmlDocument document = new XmlDocument();
            document.LoadXml(text);
            foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("PICK"))
            {
                picks.Add(new StrategyPick
                {
                    Id = element.GetAttribute("ID"),
                    Kind = element.GetAttribute("KIND"),
                    Title = element.GetAttribute("TITLE"),
                    Publisher = element.GetAttribute("PUBLISHER"),
                    Config = element.GetAttribute("CONFIG"),
                    Payload = element.InnerText.Length == 0 ? null : element.InnerText,
                    Day = DateTime.TryParseExact(element.GetAttribute("DAY"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day) ? day : (DateTime?)null,
                    IsRecipeHidden = element.GetAttribute("HIDDEN") == "1"
                });
            }
            return picks;
        }
    }
}
