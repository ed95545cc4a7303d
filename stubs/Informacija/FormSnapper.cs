// Stand-in for the Informacija FormSnapper component (outside code, not served): written from the
// designer code and SetSnapToGrid methods of 004, 006, 007 and 010 that use it.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Informacija
{
    /// <summary>
    /// A designer component that, while enabled, snaps the edges of its form to the edges of the
    /// screens' working areas and of the other forms of the same family when the form is moved to
    /// within <see cref="SnapDistance"/> pixels of them. Each snapper publishes its form's bounds
    /// (and the screens' working areas) for the others to snap to.
    /// </summary>
    public class FormSnapper : Component
    {
        private static readonly List<FormSnapper> _snappers = new List<FormSnapper>();
        private static Rectangle[] _screenAreas = new Rectangle[0];

        private ContainerControl _containerControl;
        private Form _form;
        private Rectangle _publishedBounds = Rectangle.Empty;
        private bool _snapping;

        public FormSnapper()
        {
            FamilyName = "";
            SnapDistance = 10;
        }

        public FormSnapper(IContainer container) : this()
        {
            container?.Add(this);
        }

        /// <summary>The form whose edges snap; its moves are followed from the moment it is set.</summary>
        public ContainerControl ContainerControl
        {
            get { return _containerControl; }
            set
            {
                if (_form != null)
                {
                    Detach();
                }
                _containerControl = value;
                _form = value as Form;
                if (_form != null)
                {
                    _form.Move += OnFormMove;
                    _form.ResizeEnd += OnFormBoundsSettled;
                    _form.VisibleChanged += OnFormBoundsSettled;
                    _form.FormClosed += OnFormClosed;
                    if (!_snappers.Contains(this))
                    {
                        _snappers.Add(this);
                    }
                }
            }
        }

        /// <summary>True while the form snaps (and is a target for the others of its family).</summary>
        public bool Enabled { get; set; }

        /// <summary>Forms snap only to forms whose snapper has the same family name.</summary>
        public string FamilyName { get; set; }

        /// <summary>How close, in pixels, an edge must come to another edge to snap to it.</summary>
        public int SnapDistance { get; set; }

        /// <summary>
        /// Pixels of the form's height that are invisible border (below the visible frame); the
        /// visible frame is what snaps.
        /// </summary>
        public int Win10HeightAdjustment { get; set; }

        /// <summary>
        /// Pixels of the form's width that are invisible border (half on each side); the visible
        /// frame is what snaps.
        /// </summary>
        public int Win10WidthAdjustment { get; set; }

        /// <summary>
        /// Takes the current working areas of the screens and the current bounds of this form as
        /// the edges that forms snap to.
        /// </summary>
        public void PublishBounds()
        {
            _screenAreas = Screen.AllScreens.Select(s => s.WorkingArea).ToArray();
            _publishedBounds = IsShownNormally(_form) ? VisibleFrame(_form.Bounds) : Rectangle.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _form != null)
            {
                Detach();
            }
            base.Dispose(disposing);
        }

        private void Detach()
        {
            _form.Move -= OnFormMove;
            _form.ResizeEnd -= OnFormBoundsSettled;
            _form.VisibleChanged -= OnFormBoundsSettled;
            _form.FormClosed -= OnFormClosed;
            _snappers.Remove(this);
            _publishedBounds = Rectangle.Empty;
            _form = null;
        }

        private static bool IsShownNormally(Form form)
        {
            return form != null && !form.IsDisposed && form.Visible && form.WindowState == FormWindowState.Normal;
        }

        private Rectangle VisibleFrame(Rectangle bounds)
        {
            return new Rectangle(bounds.X + Win10WidthAdjustment / 2, bounds.Y,
                bounds.Width - Win10WidthAdjustment, bounds.Height - Win10HeightAdjustment);
        }

        private void OnFormBoundsSettled(object sender, EventArgs e)
        {
            PublishBounds();
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            _publishedBounds = Rectangle.Empty;
        }

        private void OnFormMove(object sender, EventArgs e)
        {
            if (!Enabled || _snapping || !IsShownNormally(_form) || _form.Parent != null)
            {
                return;
            }
            if (_screenAreas.Length == 0)
            {
                _screenAreas = Screen.AllScreens.Select(s => s.WorkingArea).ToArray();
            }
            Rectangle frame = VisibleFrame(_form.Bounds);
            int bestX = SnapDistance + 1;
            int bestY = SnapDistance + 1;
            foreach (Rectangle area in _screenAreas)
            {
                // Inside a screen the frame's edges snap to the same edges of the working area.
                Consider(ref bestX, area.Left - frame.Left, frame.Top, frame.Bottom, area.Top, area.Bottom);
                Consider(ref bestX, area.Right - frame.Right, frame.Top, frame.Bottom, area.Top, area.Bottom);
                Consider(ref bestY, area.Top - frame.Top, frame.Left, frame.Right, area.Left, area.Right);
                Consider(ref bestY, area.Bottom - frame.Bottom, frame.Left, frame.Right, area.Left, area.Right);
            }
            foreach (FormSnapper other in _snappers)
            {
                Rectangle target = other._publishedBounds;
                if (other == this || !other.Enabled || target.IsEmpty || other.FamilyName != FamilyName || !IsShownNormally(other._form))
                {
                    continue;
                }
                // Side by side: an edge meets the opposite edge; one above the other likewise;
                // and edges that line up with the same edge of the other form.
                Consider(ref bestX, target.Right - frame.Left, frame.Top, frame.Bottom, target.Top, target.Bottom);
                Consider(ref bestX, target.Left - frame.Right, frame.Top, frame.Bottom, target.Top, target.Bottom);
                Consider(ref bestX, target.Left - frame.Left, frame.Top, frame.Bottom, target.Top, target.Bottom);
                Consider(ref bestX, target.Right - frame.Right, frame.Top, frame.Bottom, target.Top, target.Bottom);
                Consider(ref bestY, target.Bottom - frame.Top, frame.Left, frame.Right, target.Left, target.Right);
                Consider(ref bestY, target.Top - frame.Bottom, frame.Left, frame.Right, target.Left, target.Right);
                Consider(ref bestY, target.Top - frame.Top, frame.Left, frame.Right, target.Left, target.Right);
                Consider(ref bestY, target.Bottom - frame.Bottom, frame.Left, frame.Right, target.Left, target.Right);
            }
            int dx = Math.Abs(bestX) <= SnapDistance ? bestX : 0;
            int dy = Math.Abs(bestY) <= SnapDistance ? bestY : 0;
            if (dx != 0 || dy != 0)
            {
                _snapping = true;
                try
                {
                    _form.Location = new Point(_form.Left + dx, _form.Top + dy);
                }
                finally
                {
                    _snapping = false;
                }
            }
            _publishedBounds = VisibleFrame(_form.Bounds);
        }

        /// <summary>
        /// Keeps <paramref name="offset"/> as the best shift when it is smaller than the best so far
        /// and the two edges face each other: the frame's span across them comes within the snap
        /// distance of the target's span.
        /// </summary>
        private void Consider(ref int best, int offset, int frameFrom, int frameTo, int targetFrom, int targetTo)
        {
            bool facing = frameFrom <= targetTo + SnapDistance && targetFrom <= frameTo + SnapDistance;
            if (facing && Math.Abs(offset) <= SnapDistance && Math.Abs(offset) < Math.Abs(best))
            {
                best = offset;
            }
        }
    }
}
