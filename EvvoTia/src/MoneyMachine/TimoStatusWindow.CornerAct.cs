/*
 * Declares, inside the partial status window, a private enum with three values: TurnOff, TurnOn
 * and CancelStart.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CyleNia.TIProGUI;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    internal sealed partial class TimoStatusWindow : Window
    {
        enum CornerAct { TurnOff, TurnOn, CancelStart }
    }
}
