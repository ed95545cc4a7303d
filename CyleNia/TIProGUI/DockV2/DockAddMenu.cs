using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.DockV2
{
    /// <summary>
    /// The Add menu of the dock windows: the program and the extensions register the windows a
    /// dock can add (a text and what to do with the dock); a dock fills its menu with them.
    /// </summary>
    public static class DockAddMenu
    {
        /// <summary>One entry of the menu.</summary>
        public sealed class Entry
        {
            internal Entry(string text, Func<string> textNow, Action<MainDockForm> add)
            {
                Text = text;
                TextNow = textNow;
                Add = add;
            }

            /// <summary>The entry's key (and its text when there is no TextNow).</summary>
            public string Text { get; }

            /// <summary>Works out the text when the menu opens, or null.</summary>
            public Func<string> TextNow { get; }

            public Action<MainDockForm> Add { get; }

            public string CurrentText
            {
                get { return TextNow?.Invoke() ?? Text; }
            }
        }

        private static readonly List<Entry> _entries = new List<Entry>();

        /// <summary>Adds a native channel bar to a dock (set by the main program).</summary>
        public static Action<MainDockForm> AddChannelBar { get; set; }

        public static IReadOnlyList<Entry> Entries
        {
            get { return _entries.AsReadOnly(); }
        }

        /// <summary>Registers an entry; a second registration of the same text replaces the first.</summary>
        public static void Register(string text, Action<MainDockForm> add)
        {
            Register(text, null, add);
        }

        public static void Register(string text, Func<string> textNow, Action<MainDockForm> add)
        {
            _entries.RemoveAll(e => e.Text == text);
            _entries.Add(new Entry(text, textNow, add));
        }

        /// <summary>Fills a menu with the entries, in their order, each adding to the dock.</summary>
        public static void Fill(ToolStripItemCollection items, MainDockForm dock)
        {
            foreach (Entry entry in _entries.ToList())
            {
                Entry current = entry;
                items.Add(new ToolStripMenuItem(current.CurrentText, null, (s, e) =>
                {
                    try
                    {
                        current.Add(dock);
                    }
                    catch (Exception exception)
                    {
                        SupportUploadLogger.LogError("DockAddMenu - " + current.Text + " could not be added", exception);
                    }
                }));
            }
        }
    }
}
