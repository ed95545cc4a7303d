using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI.EndOfDayV2
{
    /// <summary>
    /// The end-of-day card: once the market has closed, the next time a layout opens or the
    /// program closes, the user is offered the day's movers as a top list (the strategy in
    /// GUI_LIB END_OF_DAY TOPLIST). Offered at most once a market day, never on the day the
    /// data folder was made, and not when switched off in the Options.
    /// </summary>
    public class EndOfDay
    {
        private readonly IConnectionMaster _connectionMaster;
        private readonly Form _owner;
        private readonly Action<string> _openTopList;
        private bool _started;
        private bool _firstDay;

        public EndOfDay(IConnectionMaster connectionMaster, Form owner, Action<string> openTopList)
        {
            _connectionMaster = connectionMaster;
            _owner = owner;
            _openTopList = openTopList;
        }

        /// <param name="dataFolderMade">When the data folder was made, or null if not known.</param>
        public void Start(DateTime? dataFolderMade)
        {
            _started = true;
            _firstDay = dataFolderMade.HasValue && dataFolderMade.Value.Date == DateTime.Today;
        }

        /// <summary>The start-up layout has opened.</summary>
        public void LayoutOpened()
        {
            if (Due())
            {
                Offer(_owner, false);
            }
        }

        /// <summary>The program is closing.</summary>
        public void OnClosing(Form owner)
        {
            if (Due())
            {
                Offer(owner, true);
            }
        }

        /// <summary>The strategy of the movers top list, or "" when none is configured.</summary>
        public static string TopListConfig
        {
            get { return XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "END_OF_DAY"), "TOPLIST"), "CONFIG", ""); }
        }

        /// <summary>True when the card is to be offered now.</summary>
        public bool Due()
        {
            if (!_started || _firstDay || !EodStore.Enabled || string.IsNullOrEmpty(TopListConfig))
            {
                return false;
            }
            DateTime now = GuiEnvironment.GetNowInMarketTimeZone();
            if (now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday || now < GuiEnvironment.GetMarketCloseInMarketTimeZone(now))
            {
                return false;
            }
            DateTime? last = EodStore.LastOffered;
            return !last.HasValue || last.Value < now.Date;
        }

        private void Offer(Form owner, bool closing)
        {
            EodStore.LastOffered = GuiEnvironment.GetNowInMarketTimeZone().Date;
            // The day's movers go to the listeners of the review (EodMoverFinder.Found) once a day.
            EodMoverFinder.Find(_connectionMaster, TopListConfig);
            string text = closing
                ? "The market has closed. Before you go: see today's biggest movers?"
                : "The market has closed. See today's biggest movers?";
            DialogResult answer = MessageBox.Show(owner, text, "End of day", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (answer == DialogResult.Yes)
            {
                _openTopList?.Invoke(TopListConfig);
            }
        }
    }
}
