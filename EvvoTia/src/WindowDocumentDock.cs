/*
 * Hosts one child control in a dockable window, keeps the child sized to the window, and tears it
 * down when the window closes. On closing, the child is treated as a TITabPageWithSingleControl:
 * the Robot's widget flag is cleared, the inner control gets Cleanup if it implements ICleanup,
 * its entries in a parent Robot's lists are removed, and the child is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using WeifenLuo.WinFormsUI.Docking;

namespace EvvoTia
{
    public class WindowDocumentDock : DockContent
    {
        private Control _childControl = null;
        private string _id = null;

        public Control ChildControl
        {
            get { return _childControl; }
            set { _childControl = value; }
        }

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public WindowDocumentDock(Control childControl, string id)
        {
            InitializeComponent();

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            // Right and top docking are left out, so the dock can only float, dock left or bottom,
            // or sit as a document.
            this.DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockBottom | DockAreas.Document;
            _childControl = childControl;
            _id = id;
        }

        public void ForceResize()
        {
            // The resize handler ignores its arguments, so passing nulls refits the child on
            // demand.
            WindowDocumentDock_Resize(null, null);
        }

        private void WindowDocumentDock_Resize(object sender, EventArgs e)
        {
        	if (_childControl != null)
	        {
        		// Sizes come from the form's outer bounds rather than its client area, less one
        		// pixel each way.
        		_childControl.Height = Bottom - Top - 1;
        		_childControl.Width = Right - Left - 1;
        	}
        }

        protected override string GetPersistString()
        {
            // Gives "type,id,name" for layout saving; a null id leaves the middle field empty.
            return (GetType().ToString() + "," + _id + "," + Name);
        }

        private void WindowDocumentDock_ResizeEnd(object sender, EventArgs e)
        {
        }

        private void WindowDocumentDock_FormClosing(object sender, FormClosingEventArgs e)
        {
	        // A dock not attached to a panel skips all teardown, and its child is not disposed.
	        if (DockHandler.DockPanel != null)
	        {
	        	if (_childControl != null)
	    		{
	        		// Any child that is not a TITabPageWithSingleControl throws at this cast.
	        		TITabPageWithSingleControl tiTabPageWithSingleControl = (TITabPageWithSingleControl)_childControl;
	        		
	        		// if this is the Holly widget, clear the robot's flag for it
	        		Robot robotForm = RobotUtils.FindExistingRobotForm();
	        		if ((tiTabPageWithSingleControl.WidgetType == BrokerManagerWidget.Holly) && (robotForm != null))
	        		{
	        			robotForm.HollyAIInstantiated = false;
	        		}
	        	
		        	if (tiTabPageWithSingleControl != null && tiTabPageWithSingleControl.TheControl != null)
		        	{
		        		if (tiTabPageWithSingleControl.TheControl is ICleanup)
		        		{
		        			((ICleanup)tiTabPageWithSingleControl.TheControl).Cleanup();
		        		}
		        	}
		            
		            // remove reference in the source of this closing document dock
		            if (ParentForm != null && ParentForm is Robot)
		            {
		            	((Robot)ParentForm).ChildControls.Remove(tiTabPageWithSingleControl.TheControl);
		            	
	                	// A PositionsGrid also has its grid view listed in the Robot's DataGrids,
	                	// so that entry goes too.
	                	if (tiTabPageWithSingleControl.TheControl is PositionsGrid)
	                	{
	                		PositionsGrid positionsGrid = (PositionsGrid)tiTabPageWithSingleControl.TheControl;
	                		((Robot)ParentForm).DataGrids.Remove(positionsGrid.getDataGridView());
	                	}
		            }
					
		            // The child is disposed whether or not the parent is a Robot.
		            _childControl.Dispose();
		        }					
	        }
		}

		protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WindowDocumentDock));
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            //
            // WindowDocumentDock
            //
            this.ClientSize = new System.Drawing.Size(448, 393);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "WindowDocumentDock";
            this.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WindowDocumentDock_FormClosing);
            this.ResizeEnd += new System.EventHandler(this.WindowDocumentDock_ResizeEnd);
            this.Resize += new System.EventHandler(this.WindowDocumentDock_Resize);
            this.ResumeLayout(false);

        }
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
