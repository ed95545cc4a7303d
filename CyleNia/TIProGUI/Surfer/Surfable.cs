using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNia.MiscSupport;

namespace CyleNia.TIProGUI.Surfer
{
    /// <summary>
    /// A window whose rows idea surfing (SurfManager) walks through: it hands out its rows in
    /// display order, selects the one being surfed, and tells the manager when its rows changed.
    /// </summary>
    public interface Surfable
    {
        /// <summary>
        /// Up to total of the window's rows, in display order.
        /// </summary>
        List<RowData> Surf(int total);

        /// <summary>
        /// Selects the row (one of those Surf gave) as the one being surfed.
        /// </summary>
        void SelectItem(RowData rowData);

        /// <summary>
        /// Called when surfing leaves the window.
        /// </summary>
        void PostSurfingLogic();

        /// <summary>
        /// The callback the window calls whenever its rows changed.
        /// </summary>
        void AddDataRefreshedCallback(Action<Surfable> callback);

        /// <summary>
        /// The callback the window calls with each new row it gets.
        /// </summary>
        void AddNewEventCallback(Action<Surfable, RowData> callback);

        /// <summary>
        /// Whether the window can be surfed now.
        /// </summary>
        SurfStatus SurfStatus();

        /// <summary>
        /// The window's control.
        /// </summary>
        Control GetOwner();

        /// <summary>
        /// The window's title.
        /// </summary>
        string WindowTitle();
    }
}
