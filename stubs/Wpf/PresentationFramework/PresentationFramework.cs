// Stand-in for WPF's PresentationFramework assembly (Mono has none), so that the program's assemblies whose types
// derive from or hold WPF types load under Mono. Type names only: WPF does not run here, and a member that
// the stand-in lacks fails where it is called. Generated from the names the program's assemblies use.
#pragma warning disable
namespace Microsoft.Win32
{
    public partial class CommonDialog { }
    public partial class FileDialog : global::Microsoft.Win32.CommonDialog { }
    public partial class OpenFileDialog : global::Microsoft.Win32.FileDialog { }
}
namespace System.Windows
{
    public partial class Application : global::System.Windows.Threading.DispatcherObject { }
    public partial struct CornerRadius { }
    public partial class DataTemplate : global::System.Windows.FrameworkTemplate { }
    public partial class DynamicResourceExtension : global::System.Windows.Markup.MarkupExtension
    {
        /// <summary>
        /// This always returns null, whatever the service provider holds. WPF's
        /// DynamicResourceExtension instead gives the target property a reference that resolves its
        /// resource key.
        /// </summary>
        public override object ProvideValue(global::System.IServiceProvider serviceProvider) { return null; }
    }
    public partial class EventSetter : global::System.Windows.SetterBase { }
    public partial class FrameworkContentElement : global::System.Windows.ContentElement { }
    public partial class FrameworkElement : global::System.Windows.UIElement { }
    public partial class FrameworkElementFactory { }
    public partial class FrameworkPropertyMetadata : global::System.Windows.UIPropertyMetadata { }
    public enum FrameworkPropertyMetadataOptions { None = 0, AffectsMeasure = 1, AffectsArrange = 2, AffectsParentMeasure = 4, AffectsParentArrange = 8, AffectsRender = 16, Inherits = 32, OverridesInheritanceBehavior = 64, NotDataBindable = 128, BindsTwoWayByDefault = 256, Journal = 1024, SubPropertiesDoNotAffectRender = 2048 }
    public partial class FrameworkTemplate : global::System.Windows.Threading.DispatcherObject { }
    public partial struct GridLength { }
    public enum GridUnitType { Auto = 0, Pixel = 1, Star = 2 }
    public enum HorizontalAlignment { Left = 0, Center = 1, Right = 2, Stretch = 3 }
    public enum LineStackingStrategy { BlockLineHeight = 0, MaxHeight = 1 }
    public partial class LogicalTreeHelper { }
    public partial class MessageBox { }
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }
    public enum MessageBoxImage { None = 0, Hand = 16, Question = 32, Exclamation = 48, Asterisk = 64, Stop = 16, Error = 16, Warning = 48, Information = 64 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
    public enum ResizeMode { NoResize = 0, CanMinimize = 1, CanResize = 2, CanResizeWithGrip = 3 }
    public partial class ResourceDictionary { }
    public partial class Setter : global::System.Windows.SetterBase { }
    public partial class SetterBase { }
    public partial class SetterBaseCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.SetterBase> { }
    public partial class SizeChangedEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void SizeChangedEventHandler(object sender, global::System.Windows.SizeChangedEventArgs e);
    public partial class Style : global::System.Windows.Threading.DispatcherObject { }
    public partial class SystemParameters { }
    public partial struct Thickness { }
    public partial class Trigger : global::System.Windows.TriggerBase { }
    public partial class TriggerBase : global::System.Windows.DependencyObject { }
    public partial class TriggerCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.TriggerBase> { }
    public enum VerticalAlignment { Top = 0, Center = 1, Bottom = 2, Stretch = 3 }
    public partial class Window : global::System.Windows.Controls.ContentControl { }
    public enum WindowStartupLocation { Manual = 0, CenterScreen = 1, CenterOwner = 2 }
    public enum WindowState { Normal = 0, Minimized = 1, Maximized = 2 }
    public enum WindowStyle { None = 0, SingleBorderWindow = 1, ThreeDBorderWindow = 2, ToolWindow = 3 }
}
namespace System.Windows.Controls
{
    public partial class Border : global::System.Windows.Controls.Decorator { }
    public partial class Button : global::System.Windows.Controls.Primitives.ButtonBase { }
    public partial class Canvas : global::System.Windows.Controls.Panel { }
    public enum CharacterCasing { Normal = 0, Lower = 1, Upper = 2 }
    public partial class CheckBox : global::System.Windows.Controls.Primitives.ToggleButton { }
    public partial class ColumnDefinition : global::System.Windows.Controls.DefinitionBase { }
    public partial class ColumnDefinitionCollection { }
    public partial class ComboBox : global::System.Windows.Controls.Primitives.Selector { }
    public partial class ComboBoxItem : global::System.Windows.Controls.ListBoxItem { }
    public partial class ContentControl : global::System.Windows.Controls.Control { }
    public partial class ContentPresenter : global::System.Windows.FrameworkElement { }
    public partial class ContextMenu : global::System.Windows.Controls.Primitives.MenuBase { }
    public partial class ContextMenuEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void ContextMenuEventHandler(object sender, global::System.Windows.Controls.ContextMenuEventArgs e);
    public partial class Control : global::System.Windows.FrameworkElement { }
    public partial class ControlTemplate : global::System.Windows.FrameworkTemplate { }
    public partial class DataGrid : global::System.Windows.Controls.Primitives.MultiSelector { }
    public partial class DataGridBoundColumn : global::System.Windows.Controls.DataGridColumn { }
    public partial class DataGridCell : global::System.Windows.Controls.ContentControl { }
    public partial class DataGridColumn : global::System.Windows.DependencyObject { }
    public partial class DataGridColumnEventArgs : global::System.EventArgs { }
    public enum DataGridGridLinesVisibility { All = 0, Horizontal = 1, None = 2, Vertical = 3 }
    public enum DataGridHeadersVisibility { All = 3, Column = 1, Row = 2, None = 0 }
    public partial struct DataGridLength { }
    public enum DataGridLengthUnitType { Auto = 0, Pixel = 1, SizeToCells = 2, SizeToHeader = 3, Star = 4 }
    public partial class DataGridRow : global::System.Windows.Controls.Control { }
    public enum DataGridSelectionUnit { Cell = 0, FullRow = 1, CellOrRowHeader = 2 }
    public partial class DataGridTemplateColumn : global::System.Windows.Controls.DataGridColumn { }
    public partial class DataGridTextColumn : global::System.Windows.Controls.DataGridBoundColumn { }
    public partial class Decorator : global::System.Windows.FrameworkElement { }
    public partial class DefinitionBase : global::System.Windows.FrameworkContentElement { }
    public enum Dock { Left = 0, Top = 1, Right = 2, Bottom = 3 }
    public partial class DockPanel : global::System.Windows.Controls.Panel { }
    public partial class Expander : global::System.Windows.Controls.HeaderedContentControl { }
    public partial class Grid : global::System.Windows.Controls.Panel { }
    public enum GridResizeBehavior { BasedOnAlignment = 0, CurrentAndNext = 1, PreviousAndCurrent = 2, PreviousAndNext = 3 }
    public partial class GridSplitter : global::System.Windows.Controls.Primitives.Thumb { }
    public partial class HeaderedContentControl : global::System.Windows.Controls.ContentControl { }
    public partial class HeaderedItemsControl : global::System.Windows.Controls.ItemsControl { }
    public partial class Image : global::System.Windows.FrameworkElement { }
    public partial class ItemCollection : global::System.Windows.Data.CollectionView { }
    public partial class ItemContainerGenerator { }
    public partial class ItemsControl : global::System.Windows.Controls.Control { }
    public partial class ItemsPanelTemplate : global::System.Windows.FrameworkTemplate { }
    public partial class Label : global::System.Windows.Controls.ContentControl { }
    public partial class ListBox : global::System.Windows.Controls.Primitives.Selector { }
    public partial class ListBoxItem : global::System.Windows.Controls.ContentControl { }
    public partial class MenuItem : global::System.Windows.Controls.HeaderedItemsControl { }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public partial class Panel : global::System.Windows.FrameworkElement { }
    public partial class PasswordBox : global::System.Windows.Controls.Control { }
    public partial class RadioButton : global::System.Windows.Controls.Primitives.ToggleButton { }
    public partial class RowDefinition : global::System.Windows.Controls.DefinitionBase { }
    public partial class RowDefinitionCollection { }
    public enum ScrollBarVisibility { Disabled = 0, Auto = 1, Hidden = 2, Visible = 3 }
    public partial class ScrollChangedEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void ScrollChangedEventHandler(object sender, global::System.Windows.Controls.ScrollChangedEventArgs e);
    public enum ScrollUnit { Pixel = 0, Item = 1 }
    public partial class ScrollViewer : global::System.Windows.Controls.ContentControl { }
    public partial class SelectionChangedEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void SelectionChangedEventHandler(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e);
    public enum SelectionMode { Single = 0, Multiple = 1, Extended = 2 }
    public partial class Separator : global::System.Windows.Controls.Control { }
    public partial class StackPanel : global::System.Windows.Controls.Panel { }
    public partial class TextBlock : global::System.Windows.FrameworkElement { }
    public partial class TextBox : global::System.Windows.Controls.Primitives.TextBoxBase { }
    public partial class TextChangedEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, global::System.Windows.Controls.TextChangedEventArgs e);
    public partial class ToolTip : global::System.Windows.Controls.ContentControl { }
    public partial class ToolTipEventArgs : global::System.Windows.RoutedEventArgs { }
    public partial class ToolTipService { }
    public partial class UIElementCollection { }
    public partial class UserControl : global::System.Windows.Controls.ContentControl { }
    public enum VirtualizationMode { Standard = 0, Recycling = 1 }
    public partial class VirtualizingPanel : global::System.Windows.Controls.Panel { }
    public partial class WrapPanel : global::System.Windows.Controls.Panel { }
}
namespace System.Windows.Controls.Primitives
{
    public partial class ButtonBase : global::System.Windows.Controls.ContentControl { }
    public partial class DataGridColumnHeader : global::System.Windows.Controls.Primitives.ButtonBase { }
    public partial class DragCompletedEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void DragCompletedEventHandler(object sender, global::System.Windows.Controls.Primitives.DragCompletedEventArgs e);
    public partial class DragDeltaEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void DragDeltaEventHandler(object sender, global::System.Windows.Controls.Primitives.DragDeltaEventArgs e);
    public partial class DragStartedEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void DragStartedEventHandler(object sender, global::System.Windows.Controls.Primitives.DragStartedEventArgs e);
    public partial class MenuBase : global::System.Windows.Controls.ItemsControl { }
    public partial class MultiSelector : global::System.Windows.Controls.Primitives.Selector { }
    public enum PlacementMode { Absolute = 0, Relative = 1, Bottom = 2, Center = 3, Right = 4, AbsolutePoint = 5, RelativePoint = 6, Mouse = 7, MousePoint = 8, Left = 9, Top = 10, Custom = 11 }
    public partial class Popup : global::System.Windows.FrameworkElement { }
    public partial class RangeBase : global::System.Windows.Controls.Control { }
    public partial class RepeatButton : global::System.Windows.Controls.Primitives.ButtonBase { }
    public partial class ScrollBar : global::System.Windows.Controls.Primitives.RangeBase { }
    public partial class Selector : global::System.Windows.Controls.ItemsControl { }
    public partial class TextBoxBase : global::System.Windows.Controls.Control { }
    public partial class Thumb : global::System.Windows.Controls.Control { }
    public partial class ToggleButton : global::System.Windows.Controls.Primitives.ButtonBase { }
    public partial class UniformGrid : global::System.Windows.Controls.Panel { }
}
namespace System.Windows.Data
{
    public partial class Binding : global::System.Windows.Data.BindingBase { }
    public partial class BindingBase : global::System.Windows.Markup.MarkupExtension
    {
        /// <summary>
        /// This always returns null. WPF's BindingBase returns the binding itself when there is no
        /// dependency-property target, and a binding expression when there is one.
        /// </summary>
        public override object ProvideValue(global::System.IServiceProvider serviceProvider) { return null; }
    }
    public partial class BindingExpressionBase : global::System.Windows.Expression { }
    public enum BindingMode { TwoWay = 0, OneWay = 1, OneTime = 2, OneWayToSource = 3, Default = 4 }
    public partial class CollectionView : global::System.Windows.Threading.DispatcherObject { }
    public partial class CollectionViewSource : global::System.Windows.DependencyObject { }
    public interface IMultiValueConverter
    {
        object Convert(object[] values, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture);
        object[] ConvertBack(object value, global::System.Type[] targetTypes, object parameter, global::System.Globalization.CultureInfo culture);
    }
    public interface IValueConverter
    {
        object Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture);
        object ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture);
    }
    public partial class MultiBinding : global::System.Windows.Data.BindingBase { }
    public partial class RelativeSource : global::System.Windows.Markup.MarkupExtension
    {
        /// <summary>
        /// This always returns null. WPF's RelativeSource returns a RelativeSource for its mode.
        /// </summary>
        public override object ProvideValue(global::System.IServiceProvider serviceProvider) { return null; }
    }
    public enum RelativeSourceMode { PreviousData = 0, TemplatedParent = 1, Self = 2, FindAncestor = 3 }
}
namespace System.Windows.Documents
{
    public partial class Hyperlink : global::System.Windows.Documents.Span { }
    public partial class Inline : global::System.Windows.Documents.TextElement { }
    public partial class InlineCollection : global::System.Windows.Documents.TextElementCollection<global::System.Windows.Documents.Inline> { }
    public partial class Run : global::System.Windows.Documents.Inline { }
    public partial class Span : global::System.Windows.Documents.Inline { }
    public partial class TextElement : global::System.Windows.FrameworkContentElement { }
    public partial class TextElementCollection<TextElementType> { }
}
namespace System.Windows.Interop
{
    public partial class WindowInteropHelper { }
}
namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
    public partial class XamlReader { }
}
namespace System.Windows.Media
{
    public partial class TextOptions { }
}
namespace System.Windows.Shapes
{
    public partial class Ellipse : global::System.Windows.Shapes.Shape { }
    public partial class Line : global::System.Windows.Shapes.Shape { }
    public partial class Path : global::System.Windows.Shapes.Shape { }
    public partial class Polygon : global::System.Windows.Shapes.Shape { }
    public partial class Polyline : global::System.Windows.Shapes.Shape { }
    public partial class Rectangle : global::System.Windows.Shapes.Shape { }
    public partial class Shape : global::System.Windows.FrameworkElement { }
}
