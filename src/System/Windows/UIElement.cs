/*
 * Defines the UIElement base and many small supporting types. UIElement holds screen placement,
 * hit-test, visibility and opacity state, plus mouse and keyboard events. Its Raise methods fire
 * the mouse events with the element itself as sender. Most supporting types are plain data holders
 * whose methods return fixed values or do nothing; examples are TextPointer, ScrollViewer
 * scrolling and MouseEventArgs.GetPosition.
 */
using System;
using System.Windows.Media.Effects;

namespace System.Windows
{
    /// <summary>
    /// An element's placement on screen. FrameworkElement's ActualWidth and ActualHeight and
    /// TextBlock's formatting read its Width and Height.
    /// </summary>
    public struct ScreenCoordinates
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public ScreenCoordinates (float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}

namespace System.Windows.Controls
{
    public class CheckBox : FrameworkElement
    {
    }

    /// <summary>
    /// Content is an object, and FindName does not descend into ContentControl, so elements placed
    /// here are not found by name.
    /// </summary>
    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    /// <summary>
    /// The computed extents and offsets have internal setters. The two scroll methods have empty
    /// bodies, so calling them leaves VerticalOffset and HorizontalOffset unchanged.
    /// </summary>
    public sealed class ScrollViewer : ContentControl
    {
        public Visibility ComputedHorizontalScrollBarVisibility { get; internal set; }
        public Visibility ComputedVerticalScrollBarVisibility { get; internal set; }
        public double ExtentHeight { get; internal set; }
        public double ExtentWidth { get; internal set; }
        public double HorizontalOffset { get; internal set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public double ScrollableHeight { get; internal set; }
        public double ScrollableWidth { get; internal set; }
        public double VerticalOffset { get; internal set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public double ViewportHeight { get; internal set; }
        public double ViewportWidth { get; internal set; }
        public void ScrollToHorizontalOffset(double offset) { }
        public void ScrollToVerticalOffset(double offset) { }
    }

    public abstract class BitmapSource
    {
        protected BitmapSource ()
        {
        }

        public float PixelHeight { get; set; }
        public float PixelWidth { get; set; }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapCreateOptions CreateOptions { get; set; }
        public Uri UriSource { get; set; }
    }

    public sealed class Image : FrameworkElement
    {
        public Image()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            Stretch = Stretch.Uniform;
        }

        public BitmapImage Source { get; set; }
        public Stretch Stretch { get; set; }
    }
    /// <summary>
    /// Every weight starts as default(FontWeight), so all ten hold the same value.
    /// </summary>
    public static class FontWeights
    {
        public static FontWeight Black = default(FontWeight);
        public static FontWeight Bold = default(FontWeight);
        public static FontWeight ExtraBlack = default(FontWeight);
        public static FontWeight ExtraBold = default(FontWeight);
        public static FontWeight ExtraLight = default(FontWeight);
        public static FontWeight Light = default(FontWeight);
        public static FontWeight Medium = default(FontWeight);
        public static FontWeight Normal = default(FontWeight);
        public static FontWeight SemiBold = default(FontWeight);
        public static FontWeight Thin = default(FontWeight);
    }

    public sealed class GradientStop
    {
        public GradientStop ()
        {
        }

        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public abstract class GradientBrush : Brush
    {
        protected GradientBrush ()
        {
        }

        public ColorInterpolationMode ColorInterpolationMode { get; set; }
        /// <summary>
        /// GradientStops has no initialiser, so it is null until a list is assigned.
        /// </summary>
        public System.Collections.Generic.List<GradientStop> GradientStops { get; set; }
        public BrushMappingMode MappingMode { get; set; }
        public GradientSpreadMethod SpreadMethod { get; set; }
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public LinearGradientBrush()
        {
        }

        public Point EndPoint { get; set; }
        public Point StartPoint { get; set; }
    }
    public abstract class Block : System.Windows.Documents.TextElement
    {
        protected Block ()
        {
        }

        public TextAlignment TextAlignment { get; set; }
    }

    public sealed class Paragraph : Block
    {
        /// <summary>
        /// Paragraph owns its Inlines list from construction, so callers can add to it straight
        /// away.
        /// </summary>
        public System.Collections.Generic.List<System.Windows.Documents.Inline> Inlines = new System.Collections.Generic.List
            <System.Windows.Documents.Inline>();

        public Paragraph()
        {
        }
    }
    public abstract class TileBrush : Brush
    {
        public int TileOffsetX;
        public int TileOffsetY;
        protected TileBrush ()
        {
        }

        public AlignmentX AlignmentX { get; set; }
        public AlignmentY AlignmentY { get; set; }
        public Stretch Stretch { get; set; }
    }

    public sealed class ImageBrush : TileBrush
    {
        public ImageBrush ()
        {
        }

        public BitmapImage ImageSource { get; set; }
    }

    /// <summary>
    /// Each member is an independent auto-property, so setting Left and Width does not update
    /// Right. Empty starts as default(Rect).
    /// </summary>
    public struct Rect
    {
        public double Bottom { get; set; }
        public static Rect Empty { get; set; }
        public double Height { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Width { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
    public class TextPointer
    {
        public TextPointer()
        {
        }

        public bool IsAtInsertionPosition { get; set; }
        public LogicalDirection LogicalDirection { get; set; }
        
        /// <summary>
        /// Always returns null, so chained navigation must check for it.
        /// </summary>
        public TextPointer GetPositionAtOffset(int offset, LogicalDirection direction)
        {
            return null;
        }

        /// <summary>
        /// Always returns a default Rect, whatever the direction.
        /// </summary>
        public Rect GetCharacterRect(LogicalDirection direction)
        {
            return new Rect();
        }
    }

    public class FontFamily
    {
        public FontFamily ()
        {
        }

        public string Source { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs()
        {
        }

        public object OriginalSource { get; internal set; }
    }
    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs()
        {
        }

        public bool Handled { get; set; }
        public Key Key { get; set; }
        public int PlatformKeyCode { get; set; }
    }
    public class MouseEventArgs : RoutedEventArgs
    {
        public float X;
        public float Y;
        public MouseEventArgs ()
        {
        }

        /// <summary>
        /// relativeTo is not used. The result is the X and Y stored on the args, so X 40 and Y 12
        /// give Point(40, 12) for any element.
        /// </summary>
        public Point GetPosition (UIElement relativeTo)
        {
            return new Point(X, Y);
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs ()
        {
        }

        public bool Handled { get; set; }
    }

    public sealed class MouseWheelEventArgs : MouseEventArgs
    {
        public MouseWheelEventArgs ()
        {
        }

        public int Delta { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Base of the element hierarchy. It owns the events, placement and state flags, and its Raise
    /// methods are the only public way to fire the mouse button and move events.
    /// </summary>
    public abstract class UIElement
    {
        /// <summary>
        /// These are field-like events, so only code inside UIElement can invoke them. There is no
        /// Raise method for focus, key, enter, leave or wheel events.
        /// </summary>
        public event RoutedEventHandler GotFocus;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler LostFocus;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseButtonEventHandler MouseRightButtonDown;
        public event MouseButtonEventHandler MouseRightButtonUp;
        public event MouseWheelEventHandler MouseWheel;
    
        /// <summary>
        /// A field rather than a property, so members such as ActualWidth can change its parts in
        /// place.
        /// </summary>
        public ScreenCoordinates ScreenCoordinates;
        public UIElement Parent;
        public float RestrictedWidth;
        public float RestrictedHeight;
        public bool IsHighlighted;
        public Color HighlightedColor;
        public bool IsDisabled;
        public bool Culled;
        public float Scale = 1.0f;
        public bool AutoWidth = true;
        public bool AutoHeight = true;
        public Thickness Margin { get; set; }
        public string Name { get; set; }
        public bool IsHitTestVisible { get; set; }
        public float Opacity { get; set; }
        public Visibility Visibility { get; set; }

        /// <summary>
        /// Any non-null Effect makes TextBlock measure and build its text as shadowed.
        /// </summary>
        public Effect Effect { get; set; }

        /// <summary>
        /// Left and Top are what Canvas.SetLeft, SetTop, GetLeft and GetTop read and write.
        /// </summary>
        public float Left
        {
            get;
            set;
        }

        public float Top
        {
            get;
            set;
        }

        /// <summary>
        /// Elements start hit-testable, visible and fully opaque; Effect, Margin and Name stay at
        /// their defaults.
        /// </summary>
        public UIElement ()
        {
            IsHitTestVisible = true;
            Visibility = Visibility.Visible;
            Opacity = 1.0f;
        }

        /// <summary>
        /// Fires MouseLeftButtonDown only when a handler is attached. The sender argument is
        /// ignored and this element is passed as sender instead.
        /// </summary>
        public void RaiseMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (MouseLeftButtonDown != null)
            {
                MouseLeftButtonDown(this, args);
            }
        }

        public void RaiseMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (MouseLeftButtonUp != null)
            {
                MouseLeftButtonUp(this, args);
            }
        }

        /// <summary>
        /// MouseMove is a MouseEventHandler, and MouseButtonEventArgs derives from MouseEventArgs,
        /// so the button args are passed through unchanged.
        /// </summary>
        public void RaiseMouseMove(object sender, MouseButtonEventArgs args)
        {
            if (MouseMove != null)
            {
                MouseMove(this, args);
            }
        }

        public void RaiseMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (MouseRightButtonDown != null)
            {
                MouseRightButtonDown(this, args);
            }
        }

        public void RaiseMouseRightButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (MouseRightButtonUp != null)
            {
                MouseRightButtonUp(this, args);
            }
        }
    }
}
