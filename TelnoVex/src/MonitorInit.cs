using System.Collections.Generic;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.TIProGUI.PerformanceMonitorV2;

namespace TelnoVex {
    /// <summary>
    /// Wires the Performance Monitor into the app: at MainInit it registers the extension's window census
    /// (<see cref="ExtraWindows"/>), registers the monitor window's layout, starts the monitoring service,
    /// adds the "Performance Monitor" entry under the main window's Real Tools menu and adds the monitor
    /// light to the main window.
    /// </summary>
    public class MonitorInit : IMainInit {
        private readonly IMainProgram _mainProgram;
        private Control _light;

        public MonitorInit(IMainProgram mainProgram) {
            _mainProgram = mainProgram;
        }

        void IMainInit.MainInit() {
            // The classifier is registered before the service starts, so the first census already
            // covers these windows.
            PerformanceCensus.Register(ExtraWindows.Classify);
            PerformanceMonitorWindowV2.RegisterLayout();
            // The service reads the main program's ConnectionMaster, so it can only start once
            // MainInit runs.
            PerformanceMonitorService.Start(_mainProgram.ConnectionMaster);
            // The menu entry and the light share OpenMonitor, so both open the same docked monitor
            // window.
            _mainProgram.AddToRealToolsMenu("&Performance Monitor", OpenMonitor).Image =
                PerformanceMonitorWindowV2.MonitorIcon.MenuImage;
            _light = PerformanceMonitorLight.Create(OpenMonitor);
            _mainProgram.AddMonitorControl(_light);
        }

        private void OpenMonitor() {
            PerformanceMonitorWindowV2.Open(_mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
        }

        /// <summary>
        /// Builds one MonitorInit per call, and fails with a cast exception if the argument isn't
        /// an IMainProgram.
        /// </summary>
        public static IList<object> GetExtensions(object mainProgram) {
            return new List<object>{ new MonitorInit((IMainProgram)mainProgram) };
        }
    }
}
