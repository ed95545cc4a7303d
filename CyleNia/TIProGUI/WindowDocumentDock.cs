using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The tab of a dock window (MainDockForm) that holds one of the program's windows. The
    /// window lives inside the tab (it is no longer a top-level window, so its ParentForm is the
    /// tab); closing the tab closes the window, and a window that closes takes its tab along.
    /// </summary>
    public class WindowDocumentDock : DockContent
    {
        private Form _childForm;

        /// <param name="childForm">The window to hold.</param>
        /// <param name="id">The id of the window's place in its dock window.</param>
        public WindowDocumentDock(Form childForm, string id)
        {
            _childForm = childForm;
            ID = id;
            Text = childForm.Text;
            Icon = childForm.Icon;
            DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;
            childForm.TopLevel = false;
            childForm.FormBorderStyle = FormBorderStyle.None;
            childForm.Dock = DockStyle.Fill;
            childForm.WindowState = FormWindowState.Normal;
            Controls.Add(childForm);
            childForm.TextChanged += ChildForm_TextChanged;
            childForm.FormClosed += ChildForm_FormClosed;
            childForm.Show();
        }

        /// <summary>
        /// The window the tab holds. Setting it (null to let the window go before the tab closes)
        /// moves the tab's ties to the new window, so closing the tab no longer closes the old one.
        /// </summary>
        public Form ChildForm
        {
            get { return _childForm; }
            set
            {
                if (_childForm != null)
                {
                    _childForm.TextChanged -= ChildForm_TextChanged;
                    _childForm.FormClosed -= ChildForm_FormClosed;
                }
                _childForm = value;
                if (_childForm != null)
                {
                    _childForm.TextChanged += ChildForm_TextChanged;
                    _childForm.FormClosed += ChildForm_FormClosed;
                }
            }
        }

        /// <summary>
        /// The id of the window's place in its dock window.
        /// </summary>
        public string ID { get; set; }

        private void ChildForm_TextChanged(object sender, EventArgs e)
        {
            Text = _childForm.Text;
        }

        private void ChildForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!IsDisposed)
            {
                Close();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_childForm != null && !_childForm.IsDisposed && !_childForm.Disposing)
            {
                _childForm.FormClosed -= ChildForm_FormClosed;
                _childForm.Close();
                if (!_childForm.IsDisposed && _childForm.Visible)
                {
                    // The window refused to close; so does its tab.
                    _childForm.FormClosed += ChildForm_FormClosed;
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
        }
    }
}
