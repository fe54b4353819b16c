/*
 * Emulates part of the Silverlight application runtime on top of Unity. It turns XAML text assets
 * into live control trees, lays those trees out in screen pixels, and routes mouse input to the
 * topmost control under the pointer. Loading first runs LoadXmlDataFromFileContents to parse an
 * asset into an XmlData tree. BuildXaml then creates controls by reflection, and
 * LoadDataOnProperties converts attribute strings onto their properties. Layout through Transform
 * sizes every element with CalculateAllSizes before CalculatePosition places it, since placement
 * reads the widths and heights that sizing wrote. ProccessMouseInput hit-tests against those
 * ScreenCoordinates, and LoadComponent and IsTouchedAt reach the shared instance through the
 * static Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Reflection;
using System.IO;
using System.Xml;
using DarkQuestSilverlight;
using XNAClient;

namespace System.Windows
{
    /// <summary>
    /// Holds the screen metrics and the root of the visual tree that every layout and input method
    /// here reads. LoadComponent and IsTouchedAt reach the instance only through the static Current
    /// field, so Current has to be assigned before either is called.
    /// </summary>
    public class Application
    {

        #region properties

        /// <summary>
        /// Root of the visual tree. Transform casts it to UserControl and lays out its Content.
        /// Mouse input falls back to it when no deeper control is hit.
        /// </summary>
        public UIElement RootVisual;
        public float ScreenWidth;
        public float ScreenHeight;
        /// <summary>
        /// Multiplier from layout units to pixels. Every width, height, margin and canvas offset in
        /// layout is multiplied by it together with the accumulated parent scale, and GetTextSize
        /// folds it into the text scale.
        /// </summary>
        public float ScaleFactor;
        public float ScaleFactorReverse;
        /// <summary>
        /// Shared instance used by the static helpers. LoadComponent calls through it, so it must
        /// be set before any component is loaded.
        /// </summary>
        public static Application Current;
        /// <summary>
        /// Last pointer position passed to ProccessMouseInput. IsTouchedAt tests touches against
        /// it, so it is only as recent as the latest input call.
        /// </summary>
        public Point MousePosition;

        #endregion

        #region methods

        /// <summary>
        /// Turns a resource locator into a plain path. The text is split on ';' with empty parts
        /// dropped. If one part remains, the input is returned unchanged; otherwise the last part
        /// loses its first ten characters and everything before the final ';' is discarded.
        /// </summary>
        public static String ConvertSilverlightToNormal(String uri)
        {
            String[] splitResourceLocator = uri.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // Empty parts do not count, so "a;" splits into the single part "a", and the whole
            // original string, semicolon included, is returned.
            if (splitResourceLocator.Length == 1)
                return uri;

            return splitResourceLocator[splitResourceLocator.Length - 1].Remove(0, 10);
        }

        /// <summary>
        /// Fills an existing control from its XAML. The file's root element stands for the
        /// component itself, so only the root's children are built into it, and the root's
        /// attributes are then applied to the component. The directory prefix is empty, so the
        /// converted locator is the whole asset name. Any exception, including one from a missing
        /// asset, is logged through Unity and leaves the component with whatever was built before
        /// the failure.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            String xamlFile = ConvertSilverlightToNormal(resourceLocator.OriginalString);
            String xamlDirectory = String.Empty; 
            try
            {
                XmlData data = Current.LoadXmlDataFromFileContents(xamlDirectory + xamlFile);
                for (int i = 0; i < data.Children.Count; i++)
                {
                    // Children are built before the root attributes are applied, so properties set
                    // from the root's attributes are assigned after the child controls already
                    // exist.
                    Current.BuildXaml((UIElement)component, data.Children[i]);
                }
                Current.LoadDataOnProperties(data, component);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e);
            }
        }

        /// <summary>
        /// Edges are inclusive. With X = 10 and Width = 20, both x = 10 and x = 30 count as inside,
        /// while x = 30.5 does not.
        /// </summary>
        public static bool IsMouseInside(ScreenCoordinates coordinates, float x, float y)
        {
            if (x >= coordinates.X && y >= coordinates.Y && x <= coordinates.X + coordinates.Width && y <= coordinates.Y + coordinates.Height)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Depth-first search for the deepest hit-visible element under (x, y). An element that is
        /// collapsed, not hit-test visible, or does not contain the point is skipped with its whole
        /// subtree, so a child drawn outside its parent's bounds cannot be hit. currentDepth is
        /// passed by value, so siblings share one depth, while the best element and maxdepth are
        /// passed by reference and shared across the whole search.
        /// </summary>
        void TraverseTopControl(UIElement element, float x, float y, ref UIElement currentTopControl, int currentDepth, ref int maxdepth)
        {
            if (element.Visibility == Visibility.Collapsed)
                return;
            if (!element.IsHitTestVisible)
                return;

            if (IsMouseInside(element.ScreenCoordinates, x, y))
            {
                UserControl userControl = element as UserControl;
                Panel panel = element as Panel;
                Border border = element as Border;
                bool isHitVisible = true;

                // A UserControl or Panel with no Background lets clicks through: it is not
                // selected itself, but its children are still searched. A Border is selectable
                // whatever its background.
                if (userControl != null)
                {
                    if (userControl.Background == null)
                        isHitVisible = false;
                }
                if (panel != null)
                {
                    if (panel.Background == null)
                        isHitVisible = false;
                }
                // Because the comparison is >=, a later element at the same depth replaces an
                // earlier one. Example: a panel at depth 1 with two overlapping children at depth
                // 2 yields the second child, the one later in Children.
                currentDepth++;
                if (isHitVisible && currentDepth >= maxdepth)
                {
                    currentTopControl = element;
                    maxdepth = currentDepth;
                }
                if (userControl != null)
                    if (userControl.Content != null)
                        TraverseTopControl(userControl.Content, x, y, ref currentTopControl, currentDepth, ref maxdepth);
                if (border != null)
                    if (border.Child != null)
                        TraverseTopControl(border.Child, x, y, ref currentTopControl, currentDepth, ref maxdepth);
                if (panel != null)
                    for (int i = 0; i < panel.Children.Count; i++)
                        TraverseTopControl(panel.Children[i], x, y, ref currentTopControl, currentDepth, ref maxdepth);
            }
        }

        /// <summary>
        /// Picks one target element for the pointer, raises each reported button transition and any
        /// movement on it, then forwards the same event to MainPage. Events fire in the order left
        /// down, left up, right down, right up, move, and several can fire in one call. The target
        /// starts as RootVisual, so a point that hits nothing still reaches the root.
        /// </summary>
        public void ProccessMouseInput(float x, float y, float lastX, float lastY, 
            bool leftButtonDown, bool leftButtonUp, bool rightDown, bool rightUp)
        {
            // Stored first so that IsTouchedAt sees the position from this call.
            MousePosition = new Point(x, y);
            UIElement topUIElement = RootVisual;
            // While the pause grid is hidden, the main menu button wins outright when it contains
            // the point, with no tree search. While the pause grid is visible, only its subtree is
            // searched, so controls behind it get no events; a miss inside it leaves RootVisual as
            // the target.
            if (App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Collapsed &&
                IsMouseInside(App.Singleton.MainPage.MainMenuButton.ScreenCoordinates, x, y))
                topUIElement = App.Singleton.MainPage.MainMenuButton;
            else if (App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Visible)
            {
                int maxDepth = 0;
                TraverseTopControl(App.Singleton.MainPage.pauseGrid, x, y, ref topUIElement, 0, ref maxDepth);
            }
            else
            {
                int maxDepth = 0;
                TraverseTopControl(RootVisual, x, y, ref topUIElement, 0, ref maxDepth);
            }

            // One event object carries the pointer position to every event raised below.
            MouseButtonEventArgs e = new MouseButtonEventArgs();
            e.X = x;
            e.Y = y;
            if (leftButtonDown)
            {
                topUIElement.RaiseMouseLeftButtonDown(topUIElement, e);
                App.Singleton.MainPage.OnLeftButtonDown(e);
            }
            if (leftButtonUp) 
            {
                topUIElement.RaiseMouseLeftButtonUp(topUIElement, e);
                App.Singleton.MainPage.OnLeftButtonUp(e);
            }
            if (rightDown) 
            {
                topUIElement.RaiseMouseRightButtonDown(topUIElement, e);
                App.Singleton.MainPage.OnRightButtonDown(e);
            }
            if (rightUp)
            {
                topUIElement.RaiseMouseRightButtonUp(topUIElement, e);
                App.Singleton.MainPage.OnRightButtonUp(e);               
            }
            // Movement is detected by exact comparison with the previous position. Any change
            // fires a move, even when no button event occurs.
            if(lastX != x || lastY != y)
            {
                topUIElement.RaiseMouseMove(topUIElement, e);
                App.Singleton.MainPage.OnMouseMove(e);
            }
        }

        /// <summary>
        /// Creates an instance of the type named by the property element's child and assigns it to
        /// the property before applying its attributes, so the property already holds the object
        /// while it is being filled. Only the child's attributes are loaded; elements nested under
        /// that child are not built. Type.GetType needs the namespace-qualified name that the
        /// parser stored in XmlData.Type.
        /// </summary>
        void LoadXmlOnProperty(object propertyOwner, PropertyInfo property, XmlData xml)
        {
            object instance = Activator.CreateInstance(Type.GetType(xml.Type));
            property.SetValue(propertyOwner, instance, null);

            LoadDataOnProperties(xml, instance);
        }

        /// <summary>
        /// Chooses among the preset fonts with a fixed precedence. TextEffect returns at once.
        /// Otherwise underline overrides everything, then italic without shadow, then italic, then
        /// no shadow, then the default. Example: isShadow false and isItalic true give
        /// FontNoShadowItalic, and adding isUnderline true gives FontUnderline.
        /// </summary>
        public static CustomFont GetFont(EngineFontType type, bool isShadow, bool isItalic, bool isUnderline)
        {
            if (type == EngineFontType.TextEffect)
                return CustomFont.TextEffect;
            CustomFont currentFont = CustomFont.Font;
            if (!isShadow)
                currentFont = CustomFont.FontNoShadow;
            if (isItalic)
                currentFont = CustomFont.FontItalic;
            if (isItalic && !isShadow)
                currentFont = CustomFont.FontNoShadowItalic;
            if (isUnderline)
                currentFont = CustomFont.FontUnderline;
            return currentFont;
        }

        /// <summary>
        /// Rejects the point if the element, its parent or its grandparent has an opacity other
        /// than exactly 1.0; ancestors further up are not checked. The bounds test is the same
        /// inclusive one as IsMouseInside, applied to the coordinates passed in rather than to the
        /// element's own.
        /// </summary>
        public static bool IsMouseInsideAndFullyOpaque(UIElement element, ScreenCoordinates coordinates, float x, float y)
        {
            if (element.Parent != null && element.Parent.Opacity != 1.0f)
                return false;
            if (element.Parent != null && element.Parent.Parent != null && element.Parent.Parent.Opacity != 1.0f)
                return false;
            if (element.Opacity != 1.0f)
                return false;
            if (x >= coordinates.X && y >= coordinates.Y && x <= coordinates.X + coordinates.Width && y <= coordinates.Y + coordinates.Height)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Measures text with the font that GetFont picks, then scales the raw measurement into
        /// screen pixels. The scale is fontSize divided by 27.9, times the calibration value,
        /// ScaleFactor and parentScale. That scale is also returned through the scale parameter,
        /// and both dimensions are rounded to two decimals. Example: with fontSize 27.9 and
        /// ScaleFactor and parentScale both 1, scale equals the calibration value.
        /// </summary>
        public Vector2 GetTextSize(StringBuilder text, EngineFontType type, bool isShadow, bool isItalic, bool isUnderline, float fontSize, float parentScale, out float scale)
        {
            CustomFont currentFont = GetFont(type, isShadow, isItalic, isUnderline);

            Vector2 finalSize = currentFont.MeasureString(text);

            // Rounded to four decimals, this is 1.0462.
            float calibrationValue = (float)Math.Round(1.04623687266971, 4);

            scale = fontSize / 27.9f * calibrationValue * ScaleFactor * parentScale;

            finalSize.X = (float)Math.Round(finalSize.X * scale, 2);
            finalSize.Y = (float)Math.Round(finalSize.Y * scale, 2);

            return finalSize;
        }

        /// <summary>
        /// Matching is by prefix, checked in the order shown, so any text beginning with a listed
        /// name maps to that color. Text starting with '#' goes to Color.FromHexString.
        /// Unrecognized names fall through to opaque white, the same result as "White".
        /// </summary>
        private static Windows.Controls.Color GetColorFromText(String text)
        {
            if (text.StartsWith("#"))
                return Color.FromHexString(text);
            if (text.StartsWith("White"))
                return Color.FromArgb(255, 255, 255, 255);
            if (text.StartsWith("Black"))
                return Color.FromArgb(255, 0, 0, 0);
            if (text.StartsWith("Lime"))
                return Color.FromArgb(255, 0, 255, 0);
            if (text.StartsWith("Red"))
                return Color.FromArgb(255, 255, 0, 0);
            if (text.StartsWith("Blue"))
                return Color.FromArgb(255, 0, 0, 255);
            if (text.StartsWith("Gray"))
                return Color.FromArgb(255, 128, 128, 128);

                return Color.FromArgb(255, 255, 255, 255);
        }

        private static Windows.Controls.SolidColorBrush GetSolidColorBrushFromText(String text)
        {
            return new Windows.Controls.SolidColorBrush(GetColorFromText(text));
        }

        /// <summary>
        /// Parses with the invariant culture, so "1.5" reads the same under every system locale.
        /// TryParse leaves 0 in the output on failure, so empty, null or malformed text yields 0
        /// instead of throwing.
        /// </summary>
        public static float ParseCultureFloat(String value)
        {
            float newVal = 0.0f;
            float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out newVal);
            return newVal;
        }

        /// <summary>
        /// Applies XAML attribute strings to the public properties of instance by reflection. For
        /// each property, attributes are scanned in order, and the first one whose name matches
        /// exactly is converted by the property's type and assigned; the break ends that scan, so a
        /// later duplicate is ignored. An exception from any conversion, such as int.Parse on bad
        /// text, reaches the outer catch and stops all remaining properties of this instance.
        /// </summary>
        void LoadDataOnProperties(XmlData xml, object instance)
        {
            try
            {
                PropertyInfo[] properties = instance.GetType().GetProperties();

                foreach (PropertyInfo p in properties)
                {
                    foreach (NameValuePair nameValue in xml.NameValues)
                    {
                        // Canvas.Left and Canvas.Top map onto Left and Top without a break, so a
                        // later attribute named Left or Top on the same element can still
                        // overwrite them.
                        if (p.Name == "Left" && nameValue.Name == "Canvas.Left")
                            p.SetValue(instance, ParseCultureFloat(nameValue.Value), null);
                        else if (p.Name == "Top" && nameValue.Name == "Canvas.Top")
                            p.SetValue(instance, ParseCultureFloat(nameValue.Value), null);
                        else if (p.Name == nameValue.Name)
                        {
                            // Enum names are parsed ignoring case, so "collapsed" and "Collapsed"
                            // give the same value.
                            if (p.PropertyType.IsEnum)
                                p.SetValue(instance, Enum.Parse(p.PropertyType, nameValue.Value, true), null);
                            else if (p.PropertyType == typeof(int))
                                p.SetValue(instance, int.Parse(nameValue.Value), null);
                            else if (p.PropertyType == typeof(uint))
                                p.SetValue(instance, uint.Parse(nameValue.Value), null);
                            else if (p.PropertyType == typeof(byte))
                                p.SetValue(instance, byte.Parse(nameValue.Value), null);
                            else if (p.PropertyType == typeof(double) || p.PropertyType == typeof(float))
                            {
                                if (p.PropertyType == typeof(double))
                                {
                                    double d = 0.0;
                                    double.TryParse(nameValue.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d);
                                    p.SetValue(instance, d, null);
                                }
                                else
                                {
                                    float f = 0.0f;
                                    float.TryParse(nameValue.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out f);
                                    p.SetValue(instance, f, null);
                                }
                                // A value of "Auto" fails to parse, stores 0 and leaves AutoWidth
                                // or AutoHeight untouched. Any other value turns automatic sizing
                                // off for that dimension.
                                if (p.Name == "Width" && nameValue.Value != "Auto")
                                    ((FrameworkElement)instance).AutoWidth = false;
                                 if (p.Name == "Height" && nameValue.Value != "Auto")
                                    ((FrameworkElement)instance).AutoHeight = false;
                            }
                            else if (p.PropertyType == typeof(Point))
                            {
                                // Expects "x,y". Text with fewer than two comma-separated parts
                                // throws on the missing index and, through the outer catch, ends
                                // property loading for this instance.
                                Point point = new Point();
                                String[] strSplit = nameValue.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                point.X = ParseCultureFloat(strSplit[0]);
                                point.Y = ParseCultureFloat(strSplit[1]);
                                p.SetValue(instance, point, null);
                            }
                            else if (p.PropertyType == typeof(BitmapImage))
                            {
                                // The image is loaded by PresentatorHelpers onto the Image or
                                // ImageBrush itself rather than assigned to the property. It uses
                                // the converted path with a parent-directory prefix.
                                String file = ConvertSilverlightToNormal(nameValue.Value);
                                Image image = instance as Image;
                                if(image != null)
                                   PresentatorHelpers.LoadImage(image, @"..\" + file);
                                else
                                    PresentatorHelpers.LoadImage((ImageBrush)instance, @"..\" + file);
                            }
                            else if (p.PropertyType == typeof(FontWeight))
                            {
                                // Any FontWeight text gives a default FontWeight; the attribute's
                                // value is not read.
                                p.SetValue(instance, new FontWeight(), null);
                            }
                            else if (p.PropertyType == typeof(bool))
                            {
                                // bool.Parse accepts "True" or "False" in any letter case and
                                // throws on anything else.
                                p.SetValue(instance, bool.Parse(nameValue.Value), null);
                            }
                            else if (p.PropertyType == typeof(String))
                            {
                                p.SetValue(instance, nameValue.Value, null);
                            }
                            else if (p.PropertyType == typeof(Thickness))
                            {
                                // One value sets all four sides through the single-value
                                // constructor. Two values set left and right from the first and
                                // top and bottom from the second. Three or four values go left,
                                // top, right, bottom, and missing sides stay 0. Example: "4,8"
                                // gives left 4, top 8, right 4, bottom 8, while "1,2,3" leaves
                                // bottom at 0 and empty text gives all zeros.
                                Thickness t = new Thickness();
                                String[] strSplit = nameValue.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                if (strSplit.Length == 1)
                                    t = new Thickness(ParseCultureFloat(strSplit[0]));
                                else if (strSplit.Length == 2)
                                {
                                    t.Left = t.Right = ParseCultureFloat(strSplit[0]);
                                    t.Top = t.Bottom = ParseCultureFloat(strSplit[1]);
                                }
                                else
                                {
                                    if (strSplit.Length > 0)
                                        t.Left = ParseCultureFloat(strSplit[0]);
                                    if (strSplit.Length > 1)
                                        t.Top = ParseCultureFloat(strSplit[1]);
                                    if (strSplit.Length > 2)
                                        t.Right = ParseCultureFloat(strSplit[2]);
                                    if (strSplit.Length > 3)
                                        t.Bottom = ParseCultureFloat(strSplit[3]);
                                }
                                p.SetValue(instance, t, null);
                            }
                            else if (p.PropertyType == typeof(CornerRadius))
                            {
                                CornerRadius t = new CornerRadius();
                                String[] strSplit = nameValue.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                // Values are taken in the order top-left, top-right,
                                // bottom-right, bottom-left. Missing ones stay 0.
                                if (strSplit.Length > 0)
                                    t.TopLeft = ParseCultureFloat(strSplit[0]);
                                if (strSplit.Length > 1)
                                    t.TopRight = ParseCultureFloat(strSplit[1]);
                                if (strSplit.Length > 2)
                                    t.BottomRight = ParseCultureFloat(strSplit[2]);
                                if (strSplit.Length > 3)
                                    t.BottomLeft = ParseCultureFloat(strSplit[3]);
                                p.SetValue(instance, t, null);
                            }
                            else if (p.PropertyType == typeof(Color))
                            {
                                p.SetValue(instance, GetColorFromText(nameValue.Value), null);
                            }
                            else if (p.PropertyType == typeof(Controls.Brush))
                            {
                                // Every brush built here is a SolidColorBrush from the same color
                                // text, so only the color forms GetColorFromText knows are
                                // understood.
                                p.SetValue(instance, GetSolidColorBrushFromText(nameValue.Value), null);
                            }
                            else
                            {
                                // Any other property type gets the raw string. If the types are
                                // incompatible, SetValue throws, and the exception is logged here
                                // so the remaining properties still load.
                                try
                                {
                                    p.SetValue(instance, nameValue.Value, null);
                                }
                                catch (Exception e)
                                {
                                    UnityEngine.Debug.Log(e);
                                }
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e);
            }
        }

        /// <summary>
        /// Turns one parsed element into part of the control tree under parent. A property element
        /// assigns a new object to the parent property with the same name and builds nothing else.
        /// A control element is created by reflection, given its parent, filled from its attributes
        /// and then attached. Only instances that are not Inline get their own children built,
        /// recursively.
        /// </summary>
        void BuildXaml(UIElement parent, XmlData xml)
        {
            UserControl parentUserControl = parent as UserControl;
            Panel parentPanel = parent as Panel;
            Border parentBorder = parent as Border;
            String typeString = xml.Type;
            object instance = null;
            // Only the first child of a property element is used. With no children, the index
            // throws and is logged, leaving the property unset.
            if (xml.IsProperty)
            {
                PropertyInfo[] properties = parent.GetType().GetProperties();
                foreach (PropertyInfo p in properties)
                {
                    if (p.Name == xml.Type)
                    {
                        try
                        {
                            LoadXmlOnProperty(parent, p, xml.Children[0]);
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.Log(e);
                        }
                        break;
                    }
                }
            }
            else 
            {

                // Type.GetType returns null for a name it cannot resolve, and such an element is
                // dropped together with its whole subtree.
                Type controlType = Type.GetType(typeString);
                if (controlType != null)
                {
                    instance = Activator.CreateInstance(controlType);
                    UIElement uiInstance = instance as UIElement;
                    if (uiInstance != null)
                    {
                        // Parent is set before LoadDataOnProperties, so it is already in place
                        // when property setters run and before the element is attached below.
                        uiInstance.Parent = parent;
                    }
                    LoadDataOnProperties(xml, instance);

                    // An Inline joins the TextBlock's Inlines only when the parent's type is
                    // exactly TextBlock, not a subclass. Under any other parent it is created but
                    // not attached.
                    Documents.Inline inline = instance as Documents.Inline;
                    if (inline != null)
                        if (parent.GetType() == typeof(TextBlock))
                            ((TextBlock)parent).Inlines.Add(inline);

                    if (inline == null)
                    {
                        // Attaching depends on the parent's kind. A UserControl or Border holds
                        // one child, so a second one replaces the first, while a Panel collects
                        // them all. The cast to UIElement throws for a non-visual type, and that
                        // exception propagates to the caller.
                        if (parentUserControl != null)
                        {
                            parentUserControl.Content = (UIElement)instance;
                        }
                        else if (parentPanel != null)
                        {
                            parentPanel.Children.Add((UIElement)instance);
                        }
                        else if (parentBorder != null)
                        {
                            parentBorder.Child = (UIElement)instance;
                        }
                        // Children are built after the instance is attached, so each child is
                        // added to an element that is already in the tree.
                        for (int i = 0; i < xml.Children.Count; i++)
                        {
                            BuildXaml((UIElement)instance, xml.Children[i]);
                        }
                    }
                }
            }
        }

       
        /// <summary>
        /// Reads a XAML text asset from Unity resources and builds a tree of XmlData nodes that
        /// mirrors its elements. The path gets a "Xaml/" prefix and loses its last five characters,
        /// so a name ending in ".xaml" becomes the extension-free path that Resources.Load takes.
        /// The tree is built by tracking the reader's depth. A deeper element descends into the
        /// last child added, and an end tag at a shallower depth climbs back to the parent.
        /// </summary>
        public XmlData LoadXmlDataFromFileContents(String xaml)
        {
            xaml = "Xaml/" + xaml.Remove(xaml.Length - 5);
            var xamlAsset = UnityEngine.Resources.Load(xaml) as UnityEngine.TextAsset;
            using (MemoryStream stream = new MemoryStream(xamlAsset.bytes))
            {
                XmlReader reader = XmlReader.Create(stream);
                XmlData RootElement = null;

                XmlData currentXmlData = null;

                int depth = 0;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // The first element below the root finds no children yet and stays on the
                        // root. Later increases move into the most recently added element, which
                        // is the open parent. Example: <Grid><Border><TextBlock/></Border></Grid>
                        // puts Border under Grid, then at depth 2 moves into Border and adds
                        // TextBlock there.
                        if (reader.Depth > depth)
                        {
                            depth = reader.Depth;
                            if (currentXmlData.Children.Count > 0)
                                currentXmlData = currentXmlData.Children[currentXmlData.Children.Count - 1];
                        }
                        XmlData xmlData = new XmlData();
                        try
                        {
                            // A prefixed name is looked up in DarkQuestSilverlight.Controls under
                            // the part after the colon, whatever the prefix is.
                            if (reader.Name.Contains(":"))
                            {

                                String[] typeSplit = reader.Name.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                                xmlData.Type = "DarkQuestSilverlight.Controls." + typeSplit[1];
                            }
                            else
                            {
                                // Unprefixed names try six System.Windows namespaces in order and
                                // keep the first one that Type.GetType resolves.
                                String[] candidateTypeNames = new String[]{ "System.Windows." + reader.Name,
                    "System.Windows.Controls." + reader.Name , "System.Windows.Documents." + reader.Name, 
                "System.Windows.Shapes." + reader.Name, "System.Windows.Media." + reader.Name,
            "System.Windows.Media.Effects." + reader.Name};

                                for (int i = 0; i < candidateTypeNames.Length; i++)
                                {
                                    Type controlType = Type.GetType(candidateTypeNames[i]);
                                    if (controlType != null)
                                    {
                                        xmlData.Type = candidateTypeNames[i];
                                        break;
                                    }
                                }

                                // A name that no namespace resolves is taken as a property
                                // element, so "Border.Background" becomes a property node of type
                                // "Background".
                                if (xmlData.Type == null)
                                {
                                    String[] typeSplit = reader.Name.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                                    xmlData.IsProperty = true;
                                    xmlData.Type = typeSplit[typeSplit.Length - 1];
                                }
                            }
                            xmlData.Parent = currentXmlData;
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToNextAttribute();
                                String name = reader.Name;
                                // Braces around an attribute name are stripped, and x: and d:
                                // prefixes are dropped, so x:Name is stored as Name and can match
                                // a Name property when attributes are applied.
                                if (name.StartsWith("{"))
                                {
                                    name = name.Remove(0, 1);
                                    name = name.Remove(name.Length - 1, 1);
                                }
                                if (name.StartsWith("x:"))
                                    name = name.Substring(2, name.Length - 2);
                                else if (name.StartsWith("d:"))
                                    name = name.Substring(2, name.Length - 2);

                                xmlData.NameValues.Add(new NameValuePair(name, reader.Value));
                            }
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.Log(e);
                        }
                        // This runs even after a caught failure, so a partly filled node is still
                        // added to the tree.
                        if (currentXmlData != null)
                        {
                            currentXmlData.Children.Add(xmlData);
                        }
                        // The first element becomes both the root and the current node; every
                        // later node records that root.
                        if (RootElement == null)
                        {
                            RootElement = xmlData;
                            currentXmlData = RootElement;
                        }
                        else
                        {
                            xmlData.Root = RootElement;
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        // An end tag at the current depth, including that of an element holding
                        // only text, changes nothing. Only one shallower than the tracked depth
                        // climbs a level, and self-closing elements produce no end tag at all.
                        if (reader.Depth < depth)
                        {
                            depth = reader.Depth;
                            currentXmlData = currentXmlData.Parent;
                        }
                    }
                }
                reader.Close();
                return RootElement;
            }
        }

        /// <summary>
        /// Lays out the tree under RootVisual's Content in two passes, all sizes first and then
        /// positions, because alignment and StackPanel stacking read the widths and heights the
        /// first pass wrote. Both passes start with a scale of 1. The content is positioned with no
        /// parent element, so it starts from the origin.
        /// </summary>
        public void Transform(float backbufferWidth, float backbufferHeight)
        {
            CalculateAllSizes((FrameworkElement)((UserControl)RootVisual).Content, 1.0f);
            CalculatePosition((FrameworkElement)((UserControl)RootVisual).Content, null, 1.0f);
        }

        /// <summary>
        /// Computes the top-left pixel position of element, then recurses into visible children
        /// with the accumulated scale. Collapsed or culled elements are skipped with their subtree,
        /// so their coordinates keep the values from an earlier pass. Outside a Canvas, the
        /// position starts at the parent's origin and is moved by alignment and margins. Inside a
        /// Canvas, it is the parent's origin plus the scaled Left and Top.
        /// </summary>
        public void CalculatePosition(FrameworkElement element , FrameworkElement parentElement, float parentScale = 1.0f)
        {
            if (element.Visibility == Visibility.Collapsed)
                return;
            if (element.Culled == true)
                return;

            Canvas parentCanvas = element.Parent as Canvas;
            FrameworkElement frameworkElement = element;

            //original position and pixel size
            ScreenCoordinates currentScreenCoordinates = element.ScreenCoordinates;

            if (parentCanvas == null)
            {
                if (parentElement != null)
                {
                    currentScreenCoordinates.X = parentElement.ScreenCoordinates.X;
                    currentScreenCoordinates.Y = parentElement.ScreenCoordinates.Y;
                }
                else
                {
                    currentScreenCoordinates.X = 0.0f;
                    currentScreenCoordinates.Y = 0.0f;
                }

                if (frameworkElement != null)
                {
                    // position our element based on which alignment it selects:
                    switch (frameworkElement.HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            //take the parents x, add the margin left from our element and we are done
                            currentScreenCoordinates.X += frameworkElement.Margin.Left * ScaleFactor * parentScale;
                            break;
                        // Example with margins 0: parent X 100 and width 300 with element width
                        // 100 gives 100 + (300 - 100) / 2 = 200. Margins shift it by half their
                        // difference, so a left margin of 20 moves it 10 layout units to the
                        // right, times the scale.
                        case HorizontalAlignment.Center:
                            float xtowards = parentElement.ScreenCoordinates.Width - element.ScreenCoordinates.Width;
                            currentScreenCoordinates.X = parentElement.ScreenCoordinates.X + xtowards / 2.0f + (element.Margin.Left / 2.0f - element.Margin.Right / 2.0f) * ScaleFactor * parentScale;
                            break;
                        // Example with scale 1: parent X 100, width 300, element width 80 and
                        // right margin 10 give 100 + 300 - 80 - 10 = 310.
                        case HorizontalAlignment.Right:
                            //take the parents x+width and substract our width, substract the margin right from our element and we are done
                            currentScreenCoordinates.X = parentElement.ScreenCoordinates.X + parentElement.ScreenCoordinates.Width - currentScreenCoordinates.Width;
                            currentScreenCoordinates.X -= frameworkElement.Margin.Right * ScaleFactor * parentScale;

                            break;
                        // Stretch positions like Left, because the stretching itself happened in
                        // the sizing pass.
                        case HorizontalAlignment.Stretch:
                            //take the parents x, add the margin left from our element and we are done
                            currentScreenCoordinates.X += frameworkElement.Margin.Left * ScaleFactor * parentScale;
                            break;
                    }

                    //calculate Y
                    switch (frameworkElement.VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            currentScreenCoordinates.Y += frameworkElement.Margin.Top * ScaleFactor * parentScale;
                            break;
                        case VerticalAlignment.Center:
                            float ytowards = parentElement.ScreenCoordinates.Height - element.ScreenCoordinates.Height;
                            currentScreenCoordinates.Y = parentElement.ScreenCoordinates.Y + ytowards / 2.0f + (element.Margin.Top / 2.0f - element.Margin.Bottom / 2.0f) * ScaleFactor * parentScale;
                            break;
                        case VerticalAlignment.Bottom:
                            currentScreenCoordinates.Y = parentElement.ScreenCoordinates.Y + parentElement.ScreenCoordinates.Height - currentScreenCoordinates.Height;
                            currentScreenCoordinates.Y -= frameworkElement.Margin.Bottom * ScaleFactor * parentScale;
                            break;
                        case VerticalAlignment.Stretch:
                            currentScreenCoordinates.Y += frameworkElement.Margin.Top * ScaleFactor * parentScale;
                            break;
                    }
                }
            }
            else
            {
                currentScreenCoordinates.X = parentElement.ScreenCoordinates.X + element.Left * ScaleFactor * parentScale;
                currentScreenCoordinates.Y = parentElement.ScreenCoordinates.Y + element.Top * ScaleFactor * parentScale;
            }

            // Inside a StackPanel, the stacking offset is added on top of the alignment result.
            // The counter walks visible siblings in order, adding each one's leading margin, size
            // and trailing margin. At this element it adds the running total minus its own leading
            // margin, since alignment already applied that margin. Example, vertical, top-aligned,
            // scale 1: A has margins 5 and 5 and height 40, and B has top margin 10. At B the
            // counter is 60, so B moves down 50 and, with its own 10, lands 60 below the panel
            // top.
            StackPanel sp = parentElement as StackPanel;

            if (sp != null)
            {
                if (sp.Orientation == Orientation.Vertical)
                {
                    float counter = 0;
                    for (int i = 0; i < sp.Children.Count; i++)
                    {
                        if (sp.Children[i].Visibility == Visibility.Collapsed)
                            continue;
                        counter += sp.Children[i].Margin.Top * ScaleFactor * parentScale;
                        if (sp.Children[i] == frameworkElement)
                        {
                            currentScreenCoordinates.Y += counter - sp.Children[i].Margin.Top * ScaleFactor * parentScale;
                        }
                        counter += sp.Children[i].ScreenCoordinates.Height;
                        counter += sp.Children[i].Margin.Bottom * ScaleFactor * parentScale;
                    }
                }
                else if (sp.Orientation == Orientation.Horizontal)
                {
                    float counter = 0;
                    for (int i = 0; i < sp.Children.Count; i++)
                    {
                        if (sp.Children[i].Visibility == Visibility.Collapsed)
                            continue;
                        counter += sp.Children[i].Margin.Left * ScaleFactor * parentScale;
                        if (sp.Children[i] == frameworkElement)
                        {
                            currentScreenCoordinates.X += counter - sp.Children[i].Margin.Left * ScaleFactor * parentScale;
                        }
                        counter += sp.Children[i].ScreenCoordinates.Width;
                        counter += sp.Children[i].Margin.Right * ScaleFactor * parentScale;
                    }
                }
            }

            //new current position of our element and its pixel size
            element.ScreenCoordinates = currentScreenCoordinates;

            // Children get panelElement.Scale times the scale passed in, so nested Scale values
            // multiply down the tree. Border and UserControl content do the same below.
            Panel panelElement = element as Panel;

            if (panelElement != null)
            {
                for (int i = 0; i < panelElement.Children.Count; i++)
                {
                    if (panelElement.Children[i].Visibility == Visibility.Collapsed)
                        continue;
                    CalculatePosition((FrameworkElement)panelElement.Children[i], panelElement, panelElement.Scale * parentScale);
                }
            }

            UserControl userControl = element as UserControl;

            if (userControl != null && userControl.Content != null)
            {
                CalculatePosition((FrameworkElement)userControl.Content, userControl, userControl.Scale * parentScale);
            }

            Border border = element as Border;

            if (border != null)
            {
                if(border.Child != null)
                    CalculatePosition((FrameworkElement)border.Child, border, border.Scale * parentScale);
            }
        }

        /// <summary>
        /// On the Windows editor, the Windows player and the macOS player this returns true for any
        /// coordinates. Elsewhere it needs at least one active touch and the last MousePosition
        /// inside coordinates, using the inclusive bounds test.
        /// </summary>
        public static bool IsTouchedAt(ScreenCoordinates coordinates)
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor ||
                UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsPlayer ||
                UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer)
                return true;

            if (UnityEngine.Input.touchCount > 0 &&
            IsMouseInside(coordinates,
            Application.Current.MousePosition.X,
            Application.Current.MousePosition.Y))
                 return true;

            return false;
        }

        /// <summary>
        /// Sets element's pixel width and height, and its RestrictedWidth and RestrictedHeight, the
        /// room its own children may use, from the parent's values computed earlier. Automatic
        /// sizes start at 0 and, apart from TextBlock measurement and Stretch, stay 0 here, growing
        /// later as children report through AutoGrowShrinkParent. Fixed sizes are scaled and capped
        /// to the parent's room. With allowParentResizing, the result plus scaled margins is pushed
        /// up into automatically sized ancestors.
        /// </summary>
        private void CalculateSizeOfElement(FrameworkElement element, bool allowParentResizing, float parentScale)
        {
            float width = 0;
            float height = 0;
            TextBlock tb = element as TextBlock;
            if (tb != null)
            {
                // Marks the text for rebuild when the displayed Text differs from the
                // FormatedText contents in nullness, length or any character.
                if (tb.Text == null && tb.FormatedText.Length != 0)
                    tb.RequiresRebuild = true;
                else if (tb.Text != null && tb.Text.Length != tb.FormatedText.Length)
                    tb.RequiresRebuild = true;
                else if (tb.Text != null)
                {
                    for (int i = 0; i < tb.Text.Length; i++)
                    {
                        if (tb.Text[i] != tb.FormatedText[i])
                        {
                            tb.RequiresRebuild = true;
                            break;
                        }
                    }
                }
            }

            Image image = element as Image;
            StackPanel stackPanelParent = element.Parent as StackPanel;
            // The TextBlock is measured against the parent's restricted room minus this element's
            // scaled margins, so the measurement is bounded by the space the parent leaves after
            // margins.
            if (element.AutoWidth)
            {
                float newParentWidth = element.Parent.ScreenCoordinates.Width;
                if (tb != null)
                {
                    tb.MeasureSize(element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale, 
                        element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale, 
                        out width, out height, parentScale);
                }

                element.RestrictedWidth = element.Parent.RestrictedWidth;
                // For Left, Right and Center, the width is capped at the parent's restricted width
                // minus the scaled margins, and either branch leaves RestrictedWidth at that same
                // value. Example with scale 1: parent restricted 300, margins 10 and 10 and text
                // width 320 give width 280 and RestrictedWidth 280.
                switch (element.HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                    case HorizontalAlignment.Right:
                        float newParentRestricted = element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale;
                        if (width > newParentRestricted)
                        {
                            width = newParentRestricted;
                            element.RestrictedWidth = width;
                        }
                        else
                        {
                            element.RestrictedWidth -= element.Margin.Right * ScaleFactor * parentScale;
                            element.RestrictedWidth -= element.Margin.Left * ScaleFactor * parentScale;
                        }
                        break;
                    case HorizontalAlignment.Center:
                        newParentRestricted = element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale;
                        if (width > newParentRestricted)
                        {
                            width = newParentRestricted;
                            element.RestrictedWidth = width;
                        }
                        else
                        {
                            element.RestrictedWidth -= element.Margin.Right * ScaleFactor * parentScale;
                            element.RestrictedWidth -= element.Margin.Left * ScaleFactor * parentScale;
                        }
                        break;
                    // Stretch fills the parent's current pixel width minus margins. In a
                    // horizontal StackPanel the width is set to 0 instead, so the element starts
                    // empty and can grow only from its own children.
                    case HorizontalAlignment.Stretch:
                        width = newParentWidth;

                        element.RestrictedWidth = element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale;
                        width -= element.Margin.Right * ScaleFactor * parentScale;
                        width -= element.Margin.Left * ScaleFactor * parentScale;
                        if (stackPanelParent != null)
                            if (stackPanelParent.Orientation == Orientation.Horizontal)
                                width = 0;
                        break;
                }
                // Negative widths, from margins larger than the available room, are clamped to 0.
                if (width < 0)
                    width = 0;
            }
            else
            {
                // A fixed width is Width times ScaleFactor and parentScale. It is capped at the
                // parent's restricted width minus margins unless the parent is a Canvas, where it
                // keeps its full size. Example: Width 300, ScaleFactor 2 and parentScale 1 give
                // 600, and with parent room 500 and margins 10 and 10 (40 after scaling) it is
                // capped at 460.
                width = element.Width * ScaleFactor * parentScale;
                if (element.Parent is Canvas)
                {
                }
                else if (width > element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale)
                    width = element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale;
                element.RestrictedWidth = width;
            }
            // Height follows the same rules as width, with two differences. An automatic TextBlock
            // is measured against the width just found. Bottom alignment neither caps the height
            // nor subtracts margins from RestrictedHeight, and in a vertical StackPanel a
            // stretched height becomes 0.
            if (element.AutoHeight)
            {
                float newParentHeight = element.Parent.ScreenCoordinates.Height;
                if (tb != null)
                {
                    float measuredWidth = 0;
                    float measuredHeight = 0;
                    tb.MeasureSize(width, element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale, out measuredWidth, out measuredHeight, parentScale);
                    height = measuredHeight;
                }

                if (element.Parent != null)
                    element.RestrictedHeight = element.Parent.RestrictedHeight;
                else
                    element.RestrictedHeight = ScreenHeight;
                switch (element.VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        float newParentRestricted = element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale;
                        if (height > newParentRestricted)
                        {
                            height = newParentRestricted;
                            element.RestrictedHeight = newParentRestricted;
                        }
                        else
                        {
                            element.RestrictedHeight -= element.Margin.Top * ScaleFactor * parentScale;
                            element.RestrictedHeight -= element.Margin.Bottom * ScaleFactor * parentScale;
                        }
                        break;
                    case VerticalAlignment.Center:
                        newParentRestricted = element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale;
                        if (height > newParentRestricted)
                        {
                            height = newParentRestricted;
                            element.RestrictedHeight = newParentRestricted;
                        }
                        else
                        {
                            element.RestrictedHeight -= element.Margin.Top * ScaleFactor * parentScale;
                            element.RestrictedHeight -= element.Margin.Bottom * ScaleFactor * parentScale;
                        }
                        break;
                    case VerticalAlignment.Bottom:
                        break;
                    case VerticalAlignment.Stretch:
                        height = newParentHeight;
                        element.RestrictedHeight = element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale;
                        height -= element.Margin.Top * ScaleFactor * parentScale;
                        height -= element.Margin.Bottom * ScaleFactor * parentScale;
                        if (stackPanelParent != null)
                            if (stackPanelParent.Orientation == Orientation.Vertical)
                                height = 0;
                        break;
                }
                if (height < 0)
                    height = 0;
            }
            else
            {
                height = element.Height * ScaleFactor * parentScale;
                if (element.Parent is Canvas)
                {
                }
                else if (height > element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale)
                    height = element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale;
                element.RestrictedHeight = height;
            }
            element.ScreenCoordinates.Width = width;
            element.ScreenCoordinates.Height = height;

            // MaxWidth and MaxHeight only cap the room handed to children; the element's own
            // ScreenCoordinates, already written above, are not reduced. A value of 0 or less
            // means no cap.
            if(element.MaxWidth > 0)
                element.RestrictedWidth = Math.Min(element.MaxWidth, element.RestrictedWidth);
            if (element.MaxHeight > 0)
                element.RestrictedHeight = Math.Min(element.MaxHeight, element.RestrictedHeight);
        
            float screenWidth = width;
            float screenHeight = height;

            // For a Uniform image, the side with room to spare is shrunk to the source aspect ratio,
            // so the image fits inside the slot. Example: a 200×100 slot with a 100×100 source
            // gives a width of 200 × 1 × 0.5 = 100.
            if (image != null && image.Stretch == Controls.Stretch.Uniform)
            {
                if(image.Source.PixelWidth != screenWidth || image.Source.PixelHeight != screenHeight)
                {
                    if (screenWidth / screenHeight <= image.Source.PixelWidth / image.Source.PixelHeight)
                    {
                        float ratioByY = image.Source.PixelHeight / image.Source.PixelWidth;
                        float multiplierByY = screenWidth / screenHeight;
                        screenHeight *= ratioByY * multiplierByY;
                    }
                    else
                    {
                        float ratioByX = image.Source.PixelWidth / image.Source.PixelHeight;
                        float multiplierByX = screenHeight / screenWidth;
                        screenWidth *= ratioByX * multiplierByX;
                    }
                    element.ScreenCoordinates.Width = screenWidth;
                    element.ScreenCoordinates.Height = screenHeight;
                }
            }

            // The text layout is rebuilt after the final size is known, using the same accumulated
            // scale.
            if (tb != null)
            {
                tb.BuildFormatedText(parentScale);
            }

            // The parent grows only if it sizes itself automatically in at least one direction,
            // and the size reported to it includes this element's margins.
            if (allowParentResizing && element.Parent != null)
                if (element.Parent.AutoWidth || element.Parent.AutoHeight)
                     AutoGrowShrinkParent(element.Parent, 
                        width + (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale, 
                        height + (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale);

        }

        /// <summary>
        /// Grows an automatically sized element to fit a child and carries the change upward. A
        /// horizontal StackPanel adds each child's width and a vertical one adds each height; any
        /// other element takes the larger of its current size and the child's. This accumulation
        /// works because CalculateAllSizes writes the element's own size before visiting its
        /// children, resetting it on each layout pass. Results are capped at the element's
        /// restricted size.
        /// </summary>
        private void AutoGrowShrinkParent(UIElement element, float newChildWidth, float newChildHeight)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;
            StackPanel stackPanel = element as StackPanel;
            StackPanel outerStackPanel = element.Parent as StackPanel;
            if (frameworkElement.AutoWidth)
            {
                if (stackPanel != null && stackPanel.Orientation == Orientation.Horizontal)
                    frameworkElement.ScreenCoordinates.Width += newChildWidth;
                else if (frameworkElement.ScreenCoordinates.Width < newChildWidth)
                    frameworkElement.ScreenCoordinates.Width = newChildWidth;
            }
            if (frameworkElement.AutoHeight)
            {
                if (stackPanel != null && stackPanel.Orientation == Orientation.Vertical)
                    frameworkElement.ScreenCoordinates.Height += newChildHeight;
                else if (frameworkElement.ScreenCoordinates.Height < newChildHeight)
                    frameworkElement.ScreenCoordinates.Height = newChildHeight;
            }
            if (frameworkElement.ScreenCoordinates.Width > frameworkElement.RestrictedWidth)
                frameworkElement.ScreenCoordinates.Width = frameworkElement.RestrictedWidth;
            if (frameworkElement.ScreenCoordinates.Height > frameworkElement.RestrictedHeight)
                frameworkElement.ScreenCoordinates.Height = frameworkElement.RestrictedHeight;

            // What is passed on to the grandparent is this element's capped size plus its margins,
            // scaled by ScaleFactor.
            float growW = frameworkElement.ScreenCoordinates.Width + (frameworkElement.Margin.Left + frameworkElement.Margin.Right) * ScaleFactor;
            float growH = frameworkElement.ScreenCoordinates.Height + (frameworkElement.Margin.Top + frameworkElement.Margin.Bottom) * ScaleFactor;

            // A StackPanel nested in another StackPanel passes on only the child's contribution
            // along its stacking direction, so an outer stack that also sums adds just the
            // increment. Example: a vertical stack 40 high inside another stack receives a 30-high
            // child, grows to 70, and passes 30 upward rather than 70.
            if (stackPanel != null && stackPanel.Orientation == Orientation.Vertical && outerStackPanel != null)
                growH = newChildHeight;

            if (stackPanel != null && stackPanel.Orientation == Orientation.Horizontal && outerStackPanel != null)
                growW = newChildWidth;

            if (element.Parent != null)
                if (element.Parent.AutoWidth || element.Parent.AutoHeight)
                    AutoGrowShrinkParent(element.Parent, growW, growH);
        }

        /// <summary>
        /// Re-sizes only the direct children of element, with scale 1 and without pushing sizes
        /// into ancestors. Grandchildren are not revisited, and collapsed children are sized too.
        /// </summary>
        public void AutoGrowShrinkChildren(UIElement element)
        {
            Panel panel = element as Panel;
            UserControl userControl = element as UserControl;
            Border border = element as Border;

            if (panel != null)
            {
                for (int i = 0; i < panel.Children.Count; i++)
                {
                    CalculateSizeOfElement((FrameworkElement)panel.Children[i], false, 1.0f);
                }
            }
            if (userControl != null && userControl.Content != null)
            {
                CalculateSizeOfElement((FrameworkElement)userControl.Content, false, 1.0f);
            }
            if (border != null && border.Child != null)
            {
                CalculateSizeOfElement((FrameworkElement)border.Child, false, 1.0f);
            }
        }

        /// <summary>
        /// Pre-order walk: each element is sized before its children, so children read the parent's
        /// restricted room and pixel size, and then grow automatically sized parents as they are
        /// sized. Collapsed or culled elements and their subtrees are skipped, so they add nothing
        /// to an automatic parent.
        /// </summary>
        public void CalculateAllSizes(FrameworkElement element, float parentScale = 1.0f)
        {
            if (element.Visibility == Visibility.Collapsed)
                return;
            if (element.Culled == true)
                return;
            Panel panel = element as Panel;
            UserControl userControl = element as UserControl;
            Border border = element as Border;

            // The element's own Scale is multiplied in for its own size. Children receive the
            // container's Scale times the incoming scale and then multiply in their own Scale in
            // their own call.
            CalculateSizeOfElement(element, true, parentScale * element.Scale);

            if (panel != null)
            {
                for (int i = 0; i < panel.Children.Count; i++)
                {
                    CalculateAllSizes((FrameworkElement)panel.Children[i], panel.Scale * parentScale);
                }
            }
            if (userControl != null && userControl.Content != null)
            {
                CalculateAllSizes((FrameworkElement)userControl.Content, userControl.Scale * parentScale);
            }
            if (border != null && border.Child != null)
            {
                CalculateAllSizes((FrameworkElement)border.Child, border.Scale * parentScale);
            }
        }

        #endregion
    }
}
