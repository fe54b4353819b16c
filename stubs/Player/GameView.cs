// The Player's side of the scene: plays the Unity engine's part by creating the
// camera object with GameScript and the materials and textures the scene would
// assign, and reads the game's UI tree for the `click <ElementName>` and
// `screen` commands.
using System.Collections.Generic;
using UnityEngine;
using Border = System.Windows.Controls.Border;
using Panel = System.Windows.Controls.Panel;
using TextBlock = System.Windows.Controls.TextBlock;
using UIElement = System.Windows.Controls.UIElement;
using UserControl = System.Windows.Controls.UserControl;

namespace Player
{
    public static class GameView
    {
        public static GameScript Game { get; private set; }

        /// <summary>The camera object with GameScript, set up as the scene would.</summary>
        public static void Start()
        {
            var camera = new GameObject { name = "Main Camera" };
            camera.AddComponent<Camera>();
            Game = camera.AddComponent<GameScript>();
            Game.DefaultMaterial = new Material { name = "DefaultMaterial" };
            Game.DefaultMaterialNoAlpha = new Material { name = "DefaultMaterialNoAlpha" };
            Game.HighlightMaterial = new Material { name = "HighlightMaterial" };
            Game.FogMaterial = new Material { name = "FogMaterial", mainTexture = new Texture2D(4, 4) { name = "FogTexture" } };
            Game.WhiteTexture = new Texture2D(4, 4) { name = "WhiteTexture" };
        }

        static UIElement Root =>
            System.Windows.Application.Current != null ? System.Windows.Application.Current.RootVisual : null;

        /// <summary>Every element under the root, with whether it shows (it and all its ancestors).</summary>
        static IEnumerable<(UIElement Element, bool Visible)> Walk(UIElement element, bool parentVisible)
        {
            if (element == null)
            {
                yield break;
            }
            bool visible = parentVisible &&
                element.Visibility == System.Windows.Visibility.Visible &&
                element.Opacity > 0;
            yield return (element, visible);

            var children = new List<UIElement>();
            if (element is Panel panel && panel.Children != null)
            {
                children.AddRange(panel.Children);
            }
            if (element is Border border && border.Child != null)
            {
                children.Add(border.Child);
            }
            if (element is UserControl userControl && userControl.Content != null)
            {
                children.Add(userControl.Content);
            }
            foreach (var child in children)
            {
                foreach (var item in Walk(child, visible))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The centre (screen coordinates, top-left origin) of the first visible element of
        /// that x:Name; otherwise false and why.
        /// </summary>
        public static bool FindElementCentre(string name, out float x, out float y, out string problem)
        {
            x = 0;
            y = 0;
            bool found = false;
            foreach (var (element, visible) in Walk(Root, true))
            {
                if (element.Name != name)
                {
                    continue;
                }
                found = true;
                if (visible)
                {
                    var box = element.ScreenCoordinates;
                    x = box.X + box.Width / 2;
                    y = box.Y + box.Height / 2;
                    problem = null;
                    return true;
                }
            }
            problem = Root == null ? "no UI yet: " + name + " not found"
                : found ? "element " + name + " is not visible"
                : "element " + name + " not found";
            return false;
        }

        /// <summary>One line per visible TextBlock with text: the text, its rectangle and x:Name.</summary>
        public static List<string> VisibleTexts()
        {
            var lines = new List<string>();
            if (Root == null)
            {
                lines.Add("(no UI yet)");
                return lines;
            }
            foreach (var (element, visible) in Walk(Root, true))
            {
                if (!visible || !(element is TextBlock textBlock) || string.IsNullOrEmpty(textBlock.Text))
                {
                    continue;
                }
                var box = element.ScreenCoordinates;
                string line = "text \"" + textBlock.Text.Replace("\n", "\\n").Replace("\r", "") + "\" " +
                    Program.Rectangle(box.X, box.Y, box.Width, box.Height);
                if (!string.IsNullOrEmpty(element.Name))
                {
                    line += " [" + element.Name + "]";
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
