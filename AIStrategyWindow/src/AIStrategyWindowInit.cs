using System.Collections.Generic;
using CyleNia.Extensions;
using System.IO;

using AIStrategyWindow;
using CyleNia.TIProGUI.AI;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using System.Xml;

using System.Runtime.CompilerServices;
using System.Windows.Forms.DataVisualization.Charting;
using LumenWorks.Framework.IO.Csv;
using System.Security;

using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace AIStrategyWindow
{
	/// <summary>
	/// Plugin entry for the AI strategy windows. The host finds it through GetExtensions and then
	/// calls MainInit to add the three tools menu entries.
	/// </summary>
	public class AIStrategyWindowInit
		: IMainInit
	{
		/// <summary>
		/// Static so that other classes can read the host's internal app name through
		/// getAppNameInternal. It stays empty until a constructor has run.
		/// </summary>
		private static string _appNameInternal = "";

		private LayoutManager _layoutManager = LayoutManager.Instance();


		/// <summary>
		/// An indirect reference to the main GUI window.  We need this to get some callbacks.
		/// </summary>
		private readonly IMainProgram _mainProgram;


		/// <summary>
		/// The name we will use to find the default layout file.
		/// </summary>
		private const string _defaultFileName = "DEFAULT_AIGRID.WTI";

		/// <summary>
		/// This method will get called once, as the the first thing that happens
		/// after your program is created.
		/// It's also your first opportunity to access the main window.
		/// </summary>
		public AIStrategyWindowInit(IMainProgram mainProgram)
		{
			_mainProgram = mainProgram;
			// This must be set before clickEvent builds the shared defaults path, which puts this
			// name between the root and the file name.
			_appNameInternal = mainProgram.AppNameInternal;

			// Each window type registers its layout once, here, before any menu entry can open a
			// window of that type.
			AIStrategyForm.RegisterLayout();
			StrategyTradesForm.RegisterLayout();
			LongTermStrategyTradesForm.RegisterLayout();
		}

		/// <summary>
		/// Called by the main program to find the extensions in this library.
		/// </summary>
		/// <param name="mainProgram">
		/// An indirect reference to the main GUI window.
		/// </param>
		public static IList<object> GetExtensions(object mainProgram)
		{
			// The host passes itself as a plain object, so the cast fails if it does not implement
			// IMainProgram.
			return new List<object>() { new AIStrategyWindowInit((IMainProgram)mainProgram) };
		}

		public static string getAppNameInternal() {
			return _appNameInternal;
		}

		/// <summary>
		/// This method will be called shortly after the program starts.
		/// On fast computers it tends to run before the main window appears.
		/// On slow computers it tends to run a little after.
		/// </summary>
		void IMainInit.MainInit()
		{
			// The trailing ampersand letters set the keyboard accelerators, so each entry needs a
			// different letter.
			_mainProgram.AddToToolsMenu("Premium A&I Strategy Window", () => clickEvent(GuiEnvironment.openInDockWindow, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle)).Image = AIStrategyForm.WindowIconCache.MenuImage;
			_mainProgram.AddToToolsMenu("Premium AI Strateg&y Trades Window", () =>
            {
                StrategyTradesForm stf = new StrategyTradesForm();

                XmlNode mainNodeStrategyTrade;
                mainNodeStrategyTrade = AiUtils.GetStrategyTradesFormDefaultLayout(AiUtils.Filter.ALL);

                if (mainNodeStrategyTrade != null)
                {
                    // The saved layout wraps the window's own node, so Restore is given the first
                    // child and not the document node.
                    var rnStrategyTrade = mainNodeStrategyTrade.FirstChild;
                    stf.Restore(
                        rnStrategyTrade,
                        false,
                        false,
                        GuiEnvironment.openInDockWindow,
                        _mainProgram.MainDockPanelName,
                        _mainProgram.MainDockPanelTitle);
					// Keeping the node lets the form refer back to the layout it was restored
					// from.
					stf.RestoredLayout = rnStrategyTrade;
				}

                // When no default layout exists the form is shown without any restore and keeps
                // its standard placement.
                stf.Show();
            }).Image = AIStrategyForm.WindowIconCache.MenuImage; 
			_mainProgram.AddToToolsMenu("Premium AI &Long Term Strategy Trades Window", () =>
			{
				LongTermStrategyTradesForm stf = new LongTermStrategyTradesForm();

				XmlNode mainNodeStrategyTrade;
				mainNodeStrategyTrade = AiUtils.GetLongTermStrategyTradesFormDefaultLayout();

				if (mainNodeStrategyTrade != null)
				{
					var rnStrategyTrade = mainNodeStrategyTrade.FirstChild;
					stf.Restore(
						rnStrategyTrade,
						false,
						false,
						GuiEnvironment.openInDockWindow,
						_mainProgram.MainDockPanelName,
						_mainProgram.MainDockPanelTitle);
					stf.RestoredLayout = rnStrategyTrade;
				}

				stf.Show();
			}).Image = LongTermStrategyTradesForm.WindowIconCache.MenuImage;
		}


		/// <summary>
		/// This method will open the window
		/// </summary>
		/// <param name="dockPanelMode">Whether the window should open in dock window mode.</param>
		/// <param name="mainDockPanelName">
		/// Optional name of the main dock panel.
		/// </param>
		/// <param name="mainDockPanelTitle">
		/// Optional title of the main dock panel.
		/// </param>
		private void clickEvent(
			bool dockPanelMode = false,
			string mainDockPanelName = "",
			string mainDockPanelTitle = ""
			)
		{
            // find file
            string defaultpath1 = _layoutManager.Directory + "\\" + _defaultFileName;
            // This is the fallback location, shared per application. It is used only when the
            // user's layout directory has no copy of the file.
            string defaultpath2 = ProductIdentity.Current.SharedDefaultsRoot + "\\" +
                   _appNameInternal + "\\" + _defaultFileName;


            XmlNode mainNode = null;
            if (File.Exists(defaultpath1))
            {
                mainNode = _layoutManager.GetXmlFromFile(defaultpath1);
            }
            else if (File.Exists(defaultpath2))
            {
                mainNode = _layoutManager.GetXmlFromFile(defaultpath2);
            }

            if (mainNode != null)
            {
                // The flag is raised only on the restore path. The fresh form in the else branch
                // opens without it.
                GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                _layoutManager.Restore(mainNode, false, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, 0);
            }
            else
            {
                // With no layout file in either place, the form is created with the "all" argument
                // and placed at the standard opening position.
                AIStrategyForm form = new AIStrategyForm("all");
                GuiEnvironment.SetWindowOpeningPosition(form);
                form.Show();
            }
        }
	}


}
