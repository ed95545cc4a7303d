using System;
using CyleNia.TIProGUI.Surfer;

namespace CyleNia.TIProGUI.IdeaSurfV2
{
    /// <summary>
    /// Idea Surfing v2's switch over the surf manager: playing or paused. Play and pause go
    /// through Toggle (the strip button) or Play/Pause (the window); Play turns surfing on (the
    /// user asked for it) and starts the manager at the chosen pace from where it paused. The
    /// main window's button is redrawn through GuiEnvironment.UpdateSurfingStatus.
    /// </summary>
    public sealed class IdeaSurfer
    {
        public static IdeaSurfer Instance { get; } = new IdeaSurfer();

        private IdeaSurfer()
        {
        }

        /// <summary>Surfing is playing.</summary>
        public bool IsRunning
        {
            get { return SurfManager.Instance().IsRunning; }
        }

        /// <summary>Raised when Play turned surfing on.</summary>
        public event Action TurnedOnByPlay;

        /// <summary>Raised with the new state whenever surfing starts or stops.</summary>
        public event Action<bool> RunningChanged;

        /// <summary>The hint of the strip button: what a click will do.</summary>
        public string HintText
        {
            get { return IsRunning ? "Pause Idea Surfing" : "Start Idea Surfing"; }
        }

        public void Toggle()
        {
            if (IsRunning)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        public void Play()
        {
            if (IsRunning)
            {
                return;
            }
            SurfManager manager = SurfManager.Instance();
            manager.Enabled = true;
            manager.SurfSeconds = Math.Max(1, GuiEnvironment.timeBetweenSurfs / 1000);
            manager.Start(false);
            TurnedOnByPlay?.Invoke();
            Changed();
        }

        public void Pause()
        {
            if (!IsRunning)
            {
                return;
            }
            SurfManager.Instance().Stop(true);
            Changed();
        }

        private void Changed()
        {
            RunningChanged?.Invoke(IsRunning);
            GuiEnvironment.UpdateSurfingStatus?.Invoke(IsRunning, 0);
        }
    }
}
