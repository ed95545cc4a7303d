using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Extensions
{
    /// <summary>
    /// A factory that the loader finds in this test assembly, as it finds GetExtensions in an extension DLL.
    /// </summary>
    public static class TestFactories
    {
        public static IList<object> GetTestExtensions(object mainProgram)
        {
            return new List<object> { "first", mainProgram };
        }

        public static List<string> GetWrongTypedExtensions(object mainProgram)
        {
            return new List<string> { "not an IList<object>" };
        }
    }

    public class ExtensionHelperTests
    {
        private class Host : IMainProgram
        {
            public ToolStripMenuItem AddToToolsMenu(string name, Action callback) { return null; }
            public ToolStripMenuItem AddToRealToolsMenu(string name, Action callback) { return null; }
            public ToolStripControlHost AddPanelToToolBar(Action liveCallback, Action simCallback) { return null; }
            public void AddMonitorControl(Control control) { }
            public IConnectionMaster ConnectionMaster { get { return null; } }
            public string AppNameInternal { get { return "Test"; } }
            public bool DockPanelMode { get { return false; } }
            public string MainDockPanelName { get { return ""; } }
            public string MainDockPanelTitle { get { return ""; } }
            public LayoutManager LayoutManager { get { return LayoutManager.Instance(); } }
        }

        [Fact]
        public void FactoryInTheEntryFolderIsCalledWithTheMainProgram()
        {
            var host = new Host();
            var helper = new ExtensionHelper(host, "Tests.dll", "GetTestExtensions");
            Assert.Equal(2, helper.Extensions.Count);
            Assert.Same(host, helper.Extensions[1]);
            Assert.Equal(new[] { "first" }, helper.GetExtensions<string>());
        }

        [Fact]
        public void FactoryThatReturnsAnotherListTypeAddsNothing()
        {
            var helper = new ExtensionHelper(new Host(), "Tests.dll", "GetWrongTypedExtensions");
            Assert.Empty(helper.Extensions);
        }
    }
}
