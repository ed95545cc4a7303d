using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;

namespace CyleNia.TIProGUI.Surfer
{
    /// <summary>
    /// Idea surfing: while running, every SurfSeconds the next of the surfable windows' top rows
    /// is selected in its window (and so sent to the windows linked to it), one window after
    /// another. Windows join by telling it that their data refreshed (DataRefreshed) and leave
    /// with Remove. Pausing (Stop(true)) keeps the place, Start(false) goes on from it.
    /// </summary>
    public class SurfManager
    {
        /// <summary>
        /// How many rows of each window are surfed.
        /// </summary>
        private const int ROWS_PER_WINDOW = 10;

        private static SurfManager _instance;
        private readonly List<Surfable> _surfables = new List<Surfable>();
        private readonly Timer _timer = new Timer();
        private int _windowIndex;
        private int _rowIndex;

        private SurfManager()
        {
            _timer.Interval = SurfSeconds * 1000;
            _timer.Tick += (sender, e) => SurfNext();
        }

        /// <summary>
        /// The one manager, made on the UI thread's first call.
        /// </summary>
        public static SurfManager Instance()
        {
            if (null == _instance)
                _instance = new SurfManager();
            return _instance;
        }

        /// <summary>
        /// The user's choice; while false, Start does nothing.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// True while surfing goes on.
        /// </summary>
        public bool IsRunning
        {
            get { return _timer.Enabled; }
        }

        /// <summary>
        /// True while surfing is paused (Stop(true)).
        /// </summary>
        public bool Paused { get; private set; }

        /// <summary>
        /// Seconds between two surfed rows.
        /// </summary>
        public int SurfSeconds { get; set; } = 5;

        /// <summary>
        /// The windows that take part, in the order they joined.
        /// </summary>
        public List<Surfable> Surfables
        {
            get { return _surfables.ToList(); }
        }

        /// <summary>
        /// Starts surfing, from the first window when fromTheStart, else from where it paused.
        /// </summary>
        public void Start(bool fromTheStart)
        {
            if (!Enabled)
                return;
            if (fromTheStart)
                Reset();
            Paused = false;
            _timer.Interval = SurfSeconds * 1000;
            _timer.Start();
        }

        /// <summary>
        /// Stops surfing; with pause it can go on later from the same place (Start(false)).
        /// </summary>
        public void Stop(bool pause)
        {
            bool wasRunning = _timer.Enabled;
            _timer.Stop();
            Paused = pause && wasRunning;
            if (!pause)
                CurrentSurfable()?.PostSurfingLogic();
        }

        /// <summary>
        /// Goes back to the first row of the first window.
        /// </summary>
        public void Reset()
        {
            _windowIndex = 0;
            _rowIndex = 0;
        }

        /// <summary>
        /// A window's rows changed: it takes part from now on.
        /// </summary>
        public void DataRefreshed(Surfable surfable)
        {
            if (null != surfable && !_surfables.Contains(surfable))
            {
                _surfables.Add(surfable);
                surfable.AddDataRefreshedCallback(DataRefreshed);
            }
        }

        /// <summary>
        /// The window no longer takes part (it is closing).
        /// </summary>
        public void Remove(Surfable surfable)
        {
            int index = _surfables.IndexOf(surfable);
            if (index < 0)
                return;
            _surfables.RemoveAt(index);
            if (index < _windowIndex)
                _windowIndex--;
            else if (index == _windowIndex)
                _rowIndex = 0;
        }

        private Surfable CurrentSurfable()
        {
            return _windowIndex < _surfables.Count ? _surfables[_windowIndex] : null;
        }

        /// <summary>
        /// Selects the next row: the next of the current window's rows, or the first row of the
        /// next window that can be surfed and has rows.
        /// </summary>
        private void SurfNext()
        {
            for (int tries = 0; tries <= _surfables.Count; tries++)
            {
                Surfable surfable = CurrentSurfable();
                if (null == surfable)
                {
                    Reset();
                    if (_surfables.Count == 0)
                        return;
                    continue;
                }
                Control owner = surfable.GetOwner();
                List<RowData> rows = null != owner && !owner.IsDisposed && surfable.SurfStatus() == SurfStatus.Success
                    ? surfable.Surf(ROWS_PER_WINDOW) : new List<RowData>();
                if (_rowIndex < rows.Count && _rowIndex < ROWS_PER_WINDOW)
                {
                    surfable.SelectItem(rows[_rowIndex]);
                    _rowIndex++;
                    return;
                }
                surfable.PostSurfingLogic();
                _windowIndex++;
                _rowIndex = 0;
            }
        }
    }
}
