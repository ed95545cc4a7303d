/*
 * Adds a "Premium RBI and GBI" submenu to the host's Tools menu. It holds six preview items and a
 * nested Confirmed submenu with six more, and each item opens a new CustomEoC window set up for
 * one category. GetExtensions casts the host object and builds one instance, whose constructor
 * calls CustomEoC.RegisterLayout. MainInit then creates the menu items and wires their Click
 * handlers, so none of the item fields exist before it runs. Every handler follows the same steps:
 * record a use case, create the window, set its preview flag, prefix and category, then dock or
 * show it and hook the layout context menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyleNia.Extensions;
using CyleNia.TIProGUI;

namespace CustomClassLibrary
{
	/// <summary>
	/// Plugin entry type: the host gets instances only through GetExtensions, because the
	/// constructor is private.
	/// </summary>
	public class CustomEoCInit : IMainInit
	{
		/// <summary>
		/// Assigned once in the constructor. Every click handler reads ConnectionMaster and the
		/// dock panel name and title from it, so a null value here makes MainInit and the handlers
		/// throw NullReferenceException.
		/// </summary>
		private readonly IMainProgram _mainProgram;

		/// <summary>
		/// Items under the Confirmed submenu. They stay null until MainInit runs.
		/// </summary>
		private System.Windows.Forms.ToolStripMenuItem toolStripRBI5;
		private System.Windows.Forms.ToolStripMenuItem toolStripRBI15;
		private System.Windows.Forms.ToolStripMenuItem toolStripRBI30;

		private System.Windows.Forms.ToolStripMenuItem toolStripGBI5;
		private System.Windows.Forms.ToolStripMenuItem toolStripGBI15;
		private System.Windows.Forms.ToolStripMenuItem toolStripGBI30;

		/// <summary>
		/// Parent of the six confirmed items. MainInit sets its Visible from _displayConfirmed.
		/// </summary>
		private System.Windows.Forms.ToolStripMenuItem toolStripConfirmed;

		/// <summary>
		/// Preview items added directly under the Tools submenu. With no access modifier they are
		/// private, like the fields above.
		/// </summary>
		System.Windows.Forms.ToolStripMenuItem toolStripPreviewRBI5;
		System.Windows.Forms.ToolStripMenuItem toolStripPreviewRBI15;
		System.Windows.Forms.ToolStripMenuItem toolStripPreviewRBI30;

		System.Windows.Forms.ToolStripMenuItem toolStripPreviewGBI5;
		System.Windows.Forms.ToolStripMenuItem toolStripPreviewGBI15;
		System.Windows.Forms.ToolStripMenuItem toolStripPreviewGBI30;

		/// <summary>
		/// The host passes its main program as object, and the cast to IMainProgram throws
		/// InvalidCastException for any other type. A null argument passes the cast and is stored
		/// as null.
		/// </summary>
		public static IList<object> GetExtensions(object mainProgram)
		{
			// Returns a list holding exactly one instance; the capacity of 1 matches that single
			// entry.
			return new List<object>(1) { new CustomEoCInit((IMainProgram)mainProgram) };
		}

		/// <summary>
		/// Read only in MainInit. With its initial value of true, the Confirmed submenu is shown.
		/// </summary>
		bool _displayConfirmed = true;
		/// <summary>
		/// Layout registration happens once per instance, before MainInit builds any menu that
		/// could open a window.
		/// </summary>
		private CustomEoCInit(IMainProgram mainProgram)
		{
			_mainProgram = mainProgram;
			CustomEoC.RegisterLayout();
		}

		/// <summary>
		/// Creates all thirteen menu items and wires each Click before adding the items to a menu.
		/// The order of the Add calls below sets the order in which they are displayed.
		/// </summary>
		public void MainInit()
		{
			// Preview Menu items
			toolStripPreviewRBI5 = new System.Windows.Forms.ToolStripMenuItem(@"&RBI 5");
			toolStripPreviewRBI15 = new System.Windows.Forms.ToolStripMenuItem(@"R&BI 15");
			toolStripPreviewRBI30 = new System.Windows.Forms.ToolStripMenuItem(@"RB&I 30");
			toolStripPreviewGBI5 = new System.Windows.Forms.ToolStripMenuItem(@"GBI &5");
			toolStripPreviewGBI15 = new System.Windows.Forms.ToolStripMenuItem(@"GBI &15");
			toolStripPreviewGBI30 = new System.Windows.Forms.ToolStripMenuItem(@"GBI &30");

			// Each item has its own handler. The handlers differ only in the use-case string, the
			// preview flag and the category string.
			toolStripPreviewRBI5.Click += new System.EventHandler(toolStripPreviewRBI5_Click);
			toolStripPreviewRBI15.Click += new System.EventHandler(toolStripPreviewRBI15_Click);
			toolStripPreviewRBI30.Click += new System.EventHandler(toolStripPreviewRBI30_Click);
			toolStripPreviewGBI5.Click += new System.EventHandler(toolStripPreviewGBI5_Click);
			toolStripPreviewGBI15.Click += new System.EventHandler(toolStripPreviewGBI15_Click);
			toolStripPreviewGBI30.Click += new System.EventHandler(toolStripPreviewGBI30_Click);

			// Confirmed Menu
			toolStripConfirmed = new System.Windows.Forms.ToolStripMenuItem(@"&Confirmed");

			// Same labels and access keys as the preview items. They sit in the Confirmed dropdown
			// rather than the Tools submenu, so the keys do not clash with the preview items.
			toolStripRBI5 = new System.Windows.Forms.ToolStripMenuItem(@"&RBI 5");
			toolStripRBI15 = new System.Windows.Forms.ToolStripMenuItem(@"R&BI 15");
			toolStripRBI30 = new System.Windows.Forms.ToolStripMenuItem(@"RB&I 30");
			toolStripGBI5 = new System.Windows.Forms.ToolStripMenuItem(@"GBI &5");
			toolStripGBI15 = new System.Windows.Forms.ToolStripMenuItem(@"GBI &15");
			toolStripGBI30 = new System.Windows.Forms.ToolStripMenuItem(@"GBI &30");

			toolStripRBI5.Click += new System.EventHandler(toolStripRBI5_Click);
			toolStripRBI15.Click += new System.EventHandler(toolStripRBI15_Click);
			toolStripRBI30.Click += new System.EventHandler(toolStripRBI30_Click);
			toolStripGBI5.Click += new System.EventHandler(toolStripGBI5_Click);
			toolStripGBI15.Click += new System.EventHandler(toolStripGBI15_Click);
			toolStripGBI30.Click += new System.EventHandler(toolStripGBI30_Click);

			// Tools Menu items
			var menu = _mainProgram.AddToToolsMenu("Premium RBI and GBI", null);
			// The text given to AddToToolsMenu has no ampersand. Setting Text afterwards adds the
			// P access key.
			menu.Text = @"&Premium RBI and GBI";
			menu.Name = "CustomEOC";

			// Preview Menu items
			menu.DropDownItems.Add(toolStripPreviewRBI5);
			// Added in RBI 5, 15, 30 then GBI 5, 15, 30 order, which is the order shown in the
			// menu.
			menu.DropDownItems.Add(toolStripPreviewRBI15);
			menu.DropDownItems.Add(toolStripPreviewRBI30);
			menu.DropDownItems.Add(toolStripPreviewGBI5);
			menu.DropDownItems.Add(toolStripPreviewGBI15);
			menu.DropDownItems.Add(toolStripPreviewGBI30);

			// The image is read from CustomEoC's WindowIconCache, so CustomEoC must be usable at
			// this point.
			menu.Image = CustomEoC.WindowIconCache.MenuImage;

			// Confirmed Menu items
			toolStripConfirmed.DropDownItems.Add(toolStripRBI5);
			toolStripConfirmed.DropDownItems.Add(toolStripRBI15);
			toolStripConfirmed.DropDownItems.Add(toolStripRBI30);
			toolStripConfirmed.DropDownItems.Add(toolStripGBI5);
			toolStripConfirmed.DropDownItems.Add(toolStripGBI15);
			toolStripConfirmed.DropDownItems.Add(toolStripGBI30);

			// Added after the six preview items, so Confirmed appears last in the submenu.
			menu.DropDownItems.Add(toolStripConfirmed);

			// Only the Confirmed submenu is toggled. The preview items are always visible.
			if (_displayConfirmed)
			{
				toolStripConfirmed.Visible = true;
			}
			else
			{
				toolStripConfirmed.Visible = false;
			}
			

		}

		#region - Click Events -

		/// <summary>
		/// Opens a confirmed RBI 5 window; every other handler below follows the same steps. Each
		/// click creates a new window, and earlier windows are not reused.
		/// </summary>
		private void toolStripRBI5_Click(object sender, EventArgs e)
		{
			// The use-case string recorded here is the same one assigned to UseCasePrefix just
			// below. It is sent through the connection's SendManager.
			GuiEnvironment.RecordUseCase("CustomEoC.NewConfirmed.RBI5", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			// Confirmed handlers pass false here. Their categories have no "preview_" part, for
			// example "tipro-RBI5" against "tipro-preview_RBI5".
			customEoC.InPreviewMode = false;
			customEoC.UseCasePrefix = "CustomEoC.NewConfirmed.RBI5";
			customEoC.Category = "tipro-RBI5";

			// The global openInDockWindow flag chooses between docking into the host's main dock
			// panel and opening as a floating window.
			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				// The window is shown first, and only then placed relative to the main form.
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			// GetContextMenu can return null, in which case no Opening handler is attached.
			// Otherwise the shared LayoutManager handler is subscribed once for this new window.
			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Same steps as the confirmed RBI 5 handler, but with InPreviewMode true, a "NewPreview"
		/// use case and the category "tipro-preview_RBI5".
		/// </summary>
		private void toolStripPreviewRBI5_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewPreview.RBI5", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = true;
			customEoC.UseCasePrefix = "CustomEoC.NewPreview.RBI5";
			customEoC.Category = "tipro-preview_RBI5";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Confirmed RBI 15: InPreviewMode false, with the category "tipro-RBI15".
		/// </summary>
		private void toolStripRBI15_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewConfirmed.RBI15", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = false;
			customEoC.UseCasePrefix = "CustomEoC.NewConfirmed.RBI15";
			customEoC.Category = "tipro-RBI15";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Preview RBI 15: InPreviewMode true, with the category "tipro-preview_RBI15".
		/// </summary>
		private void toolStripPreviewRBI15_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewPreview.RBI15", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = true;
			customEoC.UseCasePrefix = "CustomEoC.NewPreview.RBI15";
			customEoC.Category = "tipro-preview_RBI15";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Confirmed RBI 30: InPreviewMode false, with the category "tipro-RBI30".
		/// </summary>
		private void toolStripRBI30_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewConfirmed.RBI30", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = false;
			customEoC.UseCasePrefix = "CustomEoC.NewConfirmed.RBI30";
			customEoC.Category = "tipro-RBI30";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Preview RBI 30: InPreviewMode true, with the category "tipro-preview_RBI30".
		/// </summary>
		private void toolStripPreviewRBI30_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewPreview.RBI30", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = true;
			customEoC.UseCasePrefix = "CustomEoC.NewPreview.RBI30";
			customEoC.Category = "tipro-preview_RBI30";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Confirmed GBI 5: InPreviewMode false, with the category "tipro-GBI5".
		/// </summary>
		private void toolStripGBI5_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewConfirmed.GBI5", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = false;
			customEoC.UseCasePrefix = "CustomEoC.NewConfirmed.GBI5";
			customEoC.Category = "tipro-GBI5";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Preview GBI 5: InPreviewMode true, with the category "tipro-preview_GBI5".
		/// </summary>
		private void toolStripPreviewGBI5_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewPreview.GBI5", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = true;
			customEoC.UseCasePrefix = "CustomEoC.NewPreview.GBI5";
			customEoC.Category = "tipro-preview_GBI5";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Confirmed GBI 15: InPreviewMode false, with the category "tipro-GBI15".
		/// </summary>
		private void toolStripGBI15_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewConfirmed.GBI15", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = false;
			customEoC.UseCasePrefix = "CustomEoC.NewConfirmed.GBI15";
			customEoC.Category = "tipro-GBI15";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Preview GBI 15: InPreviewMode true, with the category "tipro-preview_GBI15".
		/// </summary>
		private void toolStripPreviewGBI15_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewPreview.GBI15", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = true;
			customEoC.UseCasePrefix = "CustomEoC.NewPreview.GBI15";
			customEoC.Category = "tipro-preview_GBI15";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Confirmed GBI 30: InPreviewMode false, with the category "tipro-GBI30".
		/// </summary>
		private void toolStripGBI30_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewConfirmed.GBI30", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = false;
			customEoC.UseCasePrefix = "CustomEoC.NewConfirmed.GBI30";
			customEoC.Category = "tipro-GBI30";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		/// <summary>
		/// Preview GBI 30: InPreviewMode true, with the category "tipro-preview_GBI30". As in every
		/// handler, the use-case string and UseCasePrefix must be kept equal when either one is
		/// edited.
		/// </summary>
		private void toolStripPreviewGBI30_Click(object sender, EventArgs e)
		{
			GuiEnvironment.RecordUseCase("CustomEoC.NewPreview.GBI30", _mainProgram.ConnectionMaster.SendManager);
			CustomEoC customEoC = new CustomEoC(_mainProgram.ConnectionMaster);
			customEoC.InPreviewMode = true;
			customEoC.UseCasePrefix = "CustomEoC.NewPreview.GBI30";
			customEoC.Category = "tipro-preview_GBI30";

			if (GuiEnvironment.openInDockWindow)
			{
				LayoutManager.AddFormToDockPanelForm(customEoC, customEoC.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
			}
			else
			{
				customEoC.Show();
				GuiEnvironment.SetWindowOpeningPosition(customEoC, GuiEnvironment.MAIN_FORM_OBJECT);
			}

			var customEoCLayoutManager = LayoutManager.GetContextMenu(customEoC);
			if (customEoCLayoutManager != null)
			{
				customEoCLayoutManager.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
			}
		}

		#endregion
	}
}
