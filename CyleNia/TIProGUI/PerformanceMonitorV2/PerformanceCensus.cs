using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.PerformanceMonitorV2
{
    /// <summary>
    /// Counts what is open: each open window is given to the registered classifiers in turn
    /// (extensions register theirs); the first that answers (not null) decides its entries. A
    /// window no classifier handles is counted by its grids as Other (or Chart, or Dock).
    /// </summary>
    public static class PerformanceCensus
    {
        private static readonly List<Func<Form, IReadOnlyList<WindowCensusEntry>>> _classifiers = new List<Func<Form, IReadOnlyList<WindowCensusEntry>>>();

        public static void Register(Func<Form, IReadOnlyList<WindowCensusEntry>> classifier)
        {
            if (classifier != null && !_classifiers.Contains(classifier))
            {
                _classifiers.Add(classifier);
            }
        }

        /// <summary>One entry a grid of the form, with its rows; the window itself when it has no grid.</summary>
        public static IReadOnlyList<WindowCensusEntry> GridsOf(WindowKind kind, Form form)
        {
            List<DataGridView> grids = new List<DataGridView>();
            Collect(form, grids);
            if (grids.Count == 0)
            {
                return new[] { new WindowCensusEntry(kind, form?.Text, 0) };
            }
            return grids.Select(g => new WindowCensusEntry(kind, (form?.Text ?? "") + " / " + g.Name, g.RowCount)).ToList();
        }

        /// <summary>One window of the kind, counted as a whole.</summary>
        public static IReadOnlyList<WindowCensusEntry> Windows(WindowKind kind)
        {
            return new[] { new WindowCensusEntry(kind, kind.ToString(), 0) };
        }

        /// <summary>The entries of every open window.</summary>
        public static List<WindowCensusEntry> Take()
        {
            List<WindowCensusEntry> entries = new List<WindowCensusEntry>();
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !f.IsDisposed).ToList())
            {
                entries.AddRange(Classify(form));
            }
            return entries;
        }

        /// <summary>The entries of one window.</summary>
        public static IReadOnlyList<WindowCensusEntry> Classify(Form form)
        {
            foreach (Func<Form, IReadOnlyList<WindowCensusEntry>> classifier in _classifiers.ToList())
            {
                IReadOnlyList<WindowCensusEntry> answer;
                try
                {
                    answer = classifier(form);
                }
                catch (Exception exception)
                {
                    SupportUploadLogger.LogError("PerformanceCensus - a classifier failed", exception);
                    continue;
                }
                if (answer != null)
                {
                    return answer;
                }
            }
            WindowKind kind = form is MainDockForm ? WindowKind.Dock
                : form.GetType().Name.IndexOf("Chart", StringComparison.OrdinalIgnoreCase) >= 0 ? WindowKind.Chart
                : WindowKind.Other;
            return kind == WindowKind.Dock ? Windows(kind) : GridsOf(kind, form);
        }

        private static void Collect(Control control, List<DataGridView> grids)
        {
            if (control == null)
            {
                return;
            }
            foreach (Control child in control.Controls)
            {
                if (child is DataGridView grid)
                {
                    grids.Add(grid);
                }
                else
                {
                    Collect(child, grids);
                }
            }
        }
    }
}
