/*
 * Declares the abstract Brush base and FrameworkElement. FrameworkElement adds size, alignment and
 * rotation data to UIElement, plus a recursive search by Name. ActualWidth and ActualHeight read
 * and write the element's ScreenCoordinates, not the requested Width and Height.
 */
using System.Windows.Controls;

namespace System.Windows.Controls
{
    public abstract class Brush
    {
        protected Brush ()
        {
        }
    }
}

namespace System.Windows.Controls
{
    public abstract class FrameworkElement : UIElement
    {
        public float RotationAngle;
        public float RotationCenterX;
        public float RotationCenterY;

        public float ActualHeight
        {
            get
            {
                return ScreenCoordinates.Height;
            }
            set
            {
                // ScreenCoordinates is a field, so assigning its Height here changes the stored
                // struct in place rather than a copy.
                ScreenCoordinates.Height = value;
            }
        }

        public float ActualWidth
        {
            get
            {
                return ScreenCoordinates.Width;
            }
            set
            {
                ScreenCoordinates.Width = value;
            }
        }

        public float Height { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }

        public float MaxHeight
        {
            get;
            set;
        }

        public float MaxWidth
        {
            get;
            set;
        }

        public float MinHeight
        {
            get;
            set;
        }

        public float MinWidth
        {
            get;
            set;
        }

        public object Tag { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public float Width { get; set; }

        protected FrameworkElement()
        {
        }

        /// <summary>
        /// Depth-first search. It checks element itself first, then Panel children in list order,
        /// then UserControl content, then a Border child, and returns the first match or null. No
        /// other container types are descended into. Names are compared with ==, so a null name
        /// matches the first element whose Name is also null.
        /// </summary>
        public object FindName(string name, UIElement element)
        {
            if (element.Name == name)
            {
                return element;
            }

            Panel panel = element as Panel;
            UserControl userControl = element as UserControl;
            Border border = element as Border;
            if (panel != null)
            {
                for (int i = 0; i < panel.Children.Count; i++)
                {
                    object o = FindName(name, panel.Children[i]);
                    if (o != null)
                    {
                        return o;
                    }
                }
            }

            if (userControl != null && userControl.Content != null)
            {
                object o = FindName(name, userControl.Content);
                if (o != null)
                {
                    return o;
                }
            }

            if (border != null && border.Child != null)
            {
                object o = FindName(name, border.Child);
                if (o != null)
                {
                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// The search starts at this element, so it can return the element itself when its Name
        /// matches.
        /// </summary>
        public object FindName(string name)
        {
            return FindName(name, this);
        }
    }
}
