// Stand-in for WPF's PresentationCore assembly (Mono has none), so that the program's assemblies whose types
// derive from or hold WPF types load under Mono. Type names only: WPF does not run here, and a member that
// the stand-in lacks fails where it is called. Generated from the names the program's assemblies use.
#pragma warning disable
namespace System.Windows
{
    public partial class Clipboard { }
    public partial class ContentElement : global::System.Windows.DependencyObject { }
    public partial class DataObject { }
    public partial struct DpiScale { }
    public partial class DragDrop { }
    /// <summary>
    /// Declared without the Flags attribute that WPF's DragDropEffects carries. The bit values
    /// match WPF, so masks and HasFlag tests work, but ToString of a combined value differs: Copy |
    /// Move is 3, which names no member, so it prints "3" here where WPF prints "Copy, Move".
    /// </summary>
    public enum DragDropEffects { None = 0, Copy = 1, Move = 2, Link = 4, Scroll = -2147483648, All = -2147483645 }
    public partial class DragEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void DragEventHandler(object sender, global::System.Windows.DragEventArgs e);
    public partial struct Duration { }
    public enum FlowDirection { LeftToRight = 0, RightToLeft = 1 }
    public partial struct FontStretch { }
    public partial class FontStretches { }
    public partial struct FontStyle { }
    public partial class FontStyles { }
    public partial struct FontWeight { }
    public partial class FontWeights { }
    public partial class GiveFeedbackEventArgs : global::System.Windows.RoutedEventArgs { }
    public delegate void GiveFeedbackEventHandler(object sender, global::System.Windows.GiveFeedbackEventArgs e);
    public interface IDataObject
    {
        object GetData(string format);
        object GetData(global::System.Type format);
        object GetData(string format, bool autoConvert);
        bool GetDataPresent(string format);
        bool GetDataPresent(global::System.Type format);
        bool GetDataPresent(string format, bool autoConvert);
        string[] GetFormats();
        string[] GetFormats(bool autoConvert);
        void SetData(object data);
        void SetData(string format, object data);
        void SetData(global::System.Type format, object data);
        void SetData(string format, object data, bool autoConvert);
    }
    public interface IInputElement
    {
        void RaiseEvent(global::System.Windows.RoutedEventArgs e);
        void AddHandler(global::System.Windows.RoutedEvent routedEvent, global::System.Delegate handler);
        void RemoveHandler(global::System.Windows.RoutedEvent routedEvent, global::System.Delegate handler);
        bool CaptureMouse();
        void ReleaseMouseCapture();
        bool CaptureStylus();
        void ReleaseStylusCapture();
        bool Focus();
        bool IsMouseOver { get; }
        bool IsMouseDirectlyOver { get; }
        bool IsMouseCaptured { get; }
        bool IsStylusOver { get; }
        bool IsStylusDirectlyOver { get; }
        bool IsStylusCaptured { get; }
        bool IsKeyboardFocusWithin { get; }
        bool IsKeyboardFocused { get; }
        bool IsEnabled { get; }
        bool Focusable { get; set; }
        event global::System.Windows.Input.MouseButtonEventHandler PreviewMouseLeftButtonDown;
        event global::System.Windows.Input.MouseButtonEventHandler MouseLeftButtonDown;
        event global::System.Windows.Input.MouseButtonEventHandler PreviewMouseLeftButtonUp;
        event global::System.Windows.Input.MouseButtonEventHandler MouseLeftButtonUp;
        event global::System.Windows.Input.MouseButtonEventHandler PreviewMouseRightButtonDown;
        event global::System.Windows.Input.MouseButtonEventHandler MouseRightButtonDown;
        event global::System.Windows.Input.MouseButtonEventHandler PreviewMouseRightButtonUp;
        event global::System.Windows.Input.MouseButtonEventHandler MouseRightButtonUp;
        event global::System.Windows.Input.MouseEventHandler PreviewMouseMove;
        event global::System.Windows.Input.MouseEventHandler MouseMove;
        event global::System.Windows.Input.MouseWheelEventHandler PreviewMouseWheel;
        event global::System.Windows.Input.MouseWheelEventHandler MouseWheel;
        event global::System.Windows.Input.MouseEventHandler MouseEnter;
        event global::System.Windows.Input.MouseEventHandler MouseLeave;
        event global::System.Windows.Input.MouseEventHandler GotMouseCapture;
        event global::System.Windows.Input.MouseEventHandler LostMouseCapture;
        event global::System.Windows.Input.StylusDownEventHandler PreviewStylusDown;
        event global::System.Windows.Input.StylusDownEventHandler StylusDown;
        event global::System.Windows.Input.StylusEventHandler PreviewStylusUp;
        event global::System.Windows.Input.StylusEventHandler StylusUp;
        event global::System.Windows.Input.StylusEventHandler PreviewStylusMove;
        event global::System.Windows.Input.StylusEventHandler StylusMove;
        event global::System.Windows.Input.StylusEventHandler PreviewStylusInAirMove;
        event global::System.Windows.Input.StylusEventHandler StylusInAirMove;
        event global::System.Windows.Input.StylusEventHandler StylusEnter;
        event global::System.Windows.Input.StylusEventHandler StylusLeave;
        event global::System.Windows.Input.StylusEventHandler PreviewStylusInRange;
        event global::System.Windows.Input.StylusEventHandler StylusInRange;
        event global::System.Windows.Input.StylusEventHandler PreviewStylusOutOfRange;
        event global::System.Windows.Input.StylusEventHandler StylusOutOfRange;
        event global::System.Windows.Input.StylusSystemGestureEventHandler PreviewStylusSystemGesture;
        event global::System.Windows.Input.StylusSystemGestureEventHandler StylusSystemGesture;
        event global::System.Windows.Input.StylusButtonEventHandler StylusButtonDown;
        event global::System.Windows.Input.StylusButtonEventHandler PreviewStylusButtonDown;
        event global::System.Windows.Input.StylusButtonEventHandler PreviewStylusButtonUp;
        event global::System.Windows.Input.StylusButtonEventHandler StylusButtonUp;
        event global::System.Windows.Input.StylusEventHandler GotStylusCapture;
        event global::System.Windows.Input.StylusEventHandler LostStylusCapture;
        event global::System.Windows.Input.KeyEventHandler PreviewKeyDown;
        event global::System.Windows.Input.KeyEventHandler KeyDown;
        event global::System.Windows.Input.KeyEventHandler PreviewKeyUp;
        event global::System.Windows.Input.KeyEventHandler KeyUp;
        event global::System.Windows.Input.KeyboardFocusChangedEventHandler PreviewGotKeyboardFocus;
        event global::System.Windows.Input.KeyboardFocusChangedEventHandler GotKeyboardFocus;
        event global::System.Windows.Input.KeyboardFocusChangedEventHandler PreviewLostKeyboardFocus;
        event global::System.Windows.Input.KeyboardFocusChangedEventHandler LostKeyboardFocus;
        event global::System.Windows.Input.TextCompositionEventHandler PreviewTextInput;
        event global::System.Windows.Input.TextCompositionEventHandler TextInput;
    }
    public partial class PresentationSource : global::System.Windows.Threading.DispatcherObject { }
    public partial class RoutedEvent { }
    public partial class RoutedEventArgs : global::System.EventArgs { }
    public delegate void RoutedEventHandler(object sender, global::System.Windows.RoutedEventArgs e);
    public enum SizeToContent { Manual = 0, Width = 1, Height = 2, WidthAndHeight = 3 }
    public enum TextAlignment { Left = 0, Right = 1, Center = 2, Justify = 3 }
    public partial class TextDecorationCollection : global::System.Windows.Media.Animation.Animatable { }
    public partial class TextDecorations { }
    public enum TextTrimming { None = 0, CharacterEllipsis = 1, WordEllipsis = 2 }
    public enum TextWrapping { WrapWithOverflow = 0, NoWrap = 1, Wrap = 2 }
    public partial class UIElement : global::System.Windows.Media.Visual { }
    public partial class UIPropertyMetadata : global::System.Windows.PropertyMetadata { }
    public enum Visibility : byte { Visible = 0, Hidden = 1, Collapsed = 2 }
}
namespace System.Windows.Automation
{
    public partial class AutomationProperties { }
}
namespace System.Windows.Input
{
    public partial class CommandManager { }
    public partial class Cursor { }
    public partial class Cursors { }
    public partial class InputEventArgs : global::System.Windows.RoutedEventArgs { }
    public partial class Keyboard { }
    public partial class KeyboardEventArgs : global::System.Windows.Input.InputEventArgs { }
    public partial class KeyboardFocusChangedEventArgs : global::System.Windows.Input.KeyboardEventArgs { }
    public delegate void KeyboardFocusChangedEventHandler(object sender, global::System.Windows.Input.KeyboardFocusChangedEventArgs e);
    public partial class KeyEventArgs : global::System.Windows.Input.KeyboardEventArgs { }
    public delegate void KeyEventHandler(object sender, global::System.Windows.Input.KeyEventArgs e);
    public partial class Mouse { }
    public partial class MouseButtonEventArgs : global::System.Windows.Input.MouseEventArgs { }
    public delegate void MouseButtonEventHandler(object sender, global::System.Windows.Input.MouseButtonEventArgs e);
    public enum MouseButtonState { Released = 0, Pressed = 1 }
    public partial class MouseEventArgs : global::System.Windows.Input.InputEventArgs { }
    public delegate void MouseEventHandler(object sender, global::System.Windows.Input.MouseEventArgs e);
    public partial class MouseWheelEventArgs : global::System.Windows.Input.MouseEventArgs { }
    public delegate void MouseWheelEventHandler(object sender, global::System.Windows.Input.MouseWheelEventArgs e);
    public partial class StylusButtonEventArgs : global::System.Windows.Input.StylusEventArgs { }
    public delegate void StylusButtonEventHandler(object sender, global::System.Windows.Input.StylusButtonEventArgs e);
    public partial class StylusDownEventArgs : global::System.Windows.Input.StylusEventArgs { }
    public delegate void StylusDownEventHandler(object sender, global::System.Windows.Input.StylusDownEventArgs e);
    public partial class StylusEventArgs : global::System.Windows.Input.InputEventArgs { }
    public delegate void StylusEventHandler(object sender, global::System.Windows.Input.StylusEventArgs e);
    public partial class StylusSystemGestureEventArgs : global::System.Windows.Input.StylusEventArgs { }
    public delegate void StylusSystemGestureEventHandler(object sender, global::System.Windows.Input.StylusSystemGestureEventArgs e);
    public partial class TextCompositionEventArgs : global::System.Windows.Input.InputEventArgs { }
    public delegate void TextCompositionEventHandler(object sender, global::System.Windows.Input.TextCompositionEventArgs e);
}
namespace System.Windows.Interop
{
    public partial class HwndSource : global::System.Windows.PresentationSource { }
}
namespace System.Windows.Media
{
    public partial class Brush : global::System.Windows.Media.Animation.Animatable { }
    public partial class BrushConverter : global::System.ComponentModel.TypeConverter { }
    public partial class Brushes { }
    public enum BrushMappingMode { Absolute = 0, RelativeToBoundingBox = 1 }
    public partial struct Color { }
    public partial class ColorConverter : global::System.ComponentModel.TypeConverter { }
    public partial class Colors { }
    public partial class CompositionTarget : global::System.Windows.Threading.DispatcherObject { }
    public partial class DashStyle : global::System.Windows.Media.Animation.Animatable { }
    public partial class DashStyles { }
    public partial class DoubleCollection : global::System.Windows.Freezable
    {
        /// <summary>
        /// Returns null, unlike WPF, where DoubleCollection's override returns a new empty
        /// DoubleCollection. Any copy of a DoubleCollection made through Freezable's
        /// instance-creation path gets null here instead of a fresh collection.
        /// </summary>
        protected override global::System.Windows.Freezable CreateInstanceCore() { return null; }
    }
    public partial class DrawingContext : global::System.Windows.Threading.DispatcherObject { }
    public partial class ExceptionEventArgs : global::System.EventArgs { }
    public partial class FontFamily { }
    public partial class Fonts { }
    public partial class FormattedText { }
    public partial class GeneralTransform : global::System.Windows.Media.Animation.Animatable { }
    public partial class Geometry : global::System.Windows.Media.Animation.Animatable { }
    public partial class GlyphTypeface { }
    public partial class GradientBrush : global::System.Windows.Media.Brush { }
    public partial class GradientStop : global::System.Windows.Media.Animation.Animatable { }
    public partial class GradientStopCollection : global::System.Windows.Media.Animation.Animatable
    {
        public partial struct Enumerator { }
    }
    public partial class ImageBrush : global::System.Windows.Media.TileBrush { }
    public partial class ImageSource : global::System.Windows.Media.Animation.Animatable { }
    public partial class LinearGradientBrush : global::System.Windows.Media.GradientBrush { }
    public partial class Pen : global::System.Windows.Media.Animation.Animatable { }
    public enum PenLineCap { Flat = 0, Square = 1, Round = 2, Triangle = 3 }
    public enum PenLineJoin { Miter = 0, Bevel = 1, Round = 2 }
    public partial struct PixelFormat { }
    public partial class PixelFormats { }
    public partial class PointCollection : global::System.Windows.Freezable
    {
        /// <summary>
        /// Returns null, unlike WPF, where PointCollection's override returns a new empty
        /// PointCollection. Copying a PointCollection through Freezable's instance-creation path
        /// therefore gets null instead of a fresh collection.
        /// </summary>
        protected override global::System.Windows.Freezable CreateInstanceCore() { return null; }
        public partial struct Enumerator { }
    }
    public partial class RectangleGeometry : global::System.Windows.Media.Geometry { }
    public partial class RenderingEventArgs : global::System.EventArgs { }
    public partial class ScaleTransform : global::System.Windows.Media.Transform { }
    public partial class SolidColorBrush : global::System.Windows.Media.Brush { }
    public partial class StreamGeometry : global::System.Windows.Media.Geometry { }
    public partial class StreamGeometryContext : global::System.Windows.Threading.DispatcherObject { }
    public enum Stretch { None = 0, Fill = 1, Uniform = 2, UniformToFill = 3 }
    public enum SweepDirection { Counterclockwise = 0, Clockwise = 1 }
    public enum TextFormattingMode { Ideal = 0, Display = 1 }
    public enum TextHintingMode { Auto = 0, Fixed = 1, Animated = 2 }
    public enum TextRenderingMode { Auto = 0, Aliased = 1, Grayscale = 2, ClearType = 3 }
    public partial class TileBrush : global::System.Windows.Media.Brush { }
    public partial class Transform : global::System.Windows.Media.GeneralTransform { }
    public partial class TranslateTransform : global::System.Windows.Media.Transform { }
    public partial class Typeface { }
    public partial class Visual : global::System.Windows.DependencyObject { }
    public partial class VisualTreeHelper { }
}
namespace System.Windows.Media.Animation
{
    public partial class Animatable : global::System.Windows.Freezable
    {
        /// <summary>
        /// WPF's Animatable is abstract and leaves CreateInstanceCore to each derived type. Here it
        /// is a concrete override returning null. No type below it in this file overrides it again,
        /// so brushes, pens, geometries, transforms, timelines and effects all inherit a null
        /// result.
        /// </summary>
        protected override global::System.Windows.Freezable CreateInstanceCore() { return null; }
    }
    public partial class AnimationTimeline : global::System.Windows.Media.Animation.Timeline { }
    public partial class CubicEase : global::System.Windows.Media.Animation.EasingFunctionBase { }
    public partial class DoubleAnimation : global::System.Windows.Media.Animation.DoubleAnimationBase { }
    public partial class DoubleAnimationBase : global::System.Windows.Media.Animation.AnimationTimeline { }
    public partial class EasingFunctionBase : global::System.Windows.Freezable
    {
        /// <summary>
        /// WPF's EasingFunctionBase is abstract, and CubicEase and QuadraticEase each return a new
        /// instance of themselves there. Here the base returns null and neither subclass overrides
        /// it, so both get null.
        /// </summary>
        protected override global::System.Windows.Freezable CreateInstanceCore() { return null; }
    }
    public enum EasingMode { EaseIn = 0, EaseOut = 1, EaseInOut = 2 }
    public enum FillBehavior { HoldEnd = 0, Stop = 1 }
    public interface IEasingFunction
    {
        double Ease(double normalizedTime);
    }
    public partial class QuadraticEase : global::System.Windows.Media.Animation.EasingFunctionBase { }
    public partial class Timeline : global::System.Windows.Media.Animation.Animatable { }
}
namespace System.Windows.Media.Effects
{
    public partial class BlurEffect : global::System.Windows.Media.Effects.Effect { }
    public partial class DropShadowEffect : global::System.Windows.Media.Effects.Effect { }
    public partial class Effect : global::System.Windows.Media.Animation.Animatable { }
    public enum KernelType { Gaussian = 0, Box = 1 }
}
namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption { Default = 0, OnDemand = 0, OnLoad = 1, None = 2 }
    /// <summary>
    /// Lacks the Flags attribute that WPF gives BitmapCreateOptions, though the values are the same
    /// powers of two. Combinations such as PreservePixelFormat | IgnoreColorProfile (5) still work
    /// as masks, but ToString prints "5" rather than the member names.
    /// </summary>
    public enum BitmapCreateOptions { None = 0, PreservePixelFormat = 1, DelayCreation = 2, IgnoreColorProfile = 4, IgnoreImageCache = 8 }
    public partial class BitmapImage : global::System.Windows.Media.Imaging.BitmapSource { }
    public partial class BitmapPalette : global::System.Windows.Threading.DispatcherObject { }
    public partial class BitmapSource : global::System.Windows.Media.ImageSource { }
    public partial class RenderTargetBitmap : global::System.Windows.Media.Imaging.BitmapSource { }
}
namespace System.Windows.Media.Media3D
{
    public partial class Visual3D : global::System.Windows.DependencyObject { }
}
