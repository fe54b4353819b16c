/*
 * Shared brushes, text-run helpers, texture loading and an on-screen test for the UI. LoadTexture
 * and LoadBitmap turn a content path into a resource path and cache the loaded Texture2D under the
 * original path in TextureCache. To build the resource path they drop the first three characters
 * and the four-character extension, turn backslashes into slashes and switch to a lower-resolution
 * folder when configured. UnloadExpensiveTextures releases a fixed list of images from that cache.
 * The LoadImage overloads go through LoadBitmap and reload only when the path changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using UnityEngine;
using Color = System.Windows.Controls.Color;

namespace DarkQuestSilverlight
{
    public static class PresentatorHelpers
    {
        public static SolidColorBrush OrangeHighlight = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xe6, 0x00));
        public static SolidColorBrush White = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xff, 0xff));
        public static SolidColorBrush Gray = new SolidColorBrush(Color.FromArgb(0xff, 128, 128, 128));

        /// <summary>
        /// Keyed by the path exactly as passed in. A failed load stores null too, and later lookups
        /// return that null without loading again.
        /// </summary>
        public static Dictionary<string, Texture2D> TextureCache = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Font weight and family come from the TextBlock, while color and size come from the
        /// arguments. The run is appended after any existing inlines.
        /// </summary>
        public static Run AddInline(TextBlock textblock, string text, Brush brush, float fontSize)
        {
            var run = new Run();
            run.Text = text;
            run.Foreground = brush;
            run.FontWeight = textblock.FontWeight;
            run.FontSize = fontSize;
            run.FontFamily = textblock.FontFamily;
            textblock.Inlines.Add(run);

            return run;
        }

        /// <summary>
        /// Builds "Name the Class" from the MapObject template. A missing value is null and joins
        /// as empty, so a missing Class gives "Name the ".
        /// </summary>
        public static string ResolveFullnameFromId(string id)
        {
            XmlData template = AppData.Templates.FindTemplate("MapObject", id);
            return template.GetValue("Name") + " the " + template.GetValue("Class");
        }

        /// <summary>
        /// Uses the TextBlock's own font size.
        /// </summary>
        public static Run AddInline(TextBlock textblock, string text, Brush brush)
        {
            return AddInline(textblock, text, brush, textblock.FontSize);
        }


        /// <summary>
        /// Example: "../Content/Images/tree.png" becomes "Content/Images/tree" after the prefix and
        /// extension are removed. With UseLowResResources it becomes "Content/ImagesLowRes/tree". A
        /// path shorter than seven characters throws in Remove, and the catch returns null.
        /// </summary>
        public static object LoadTexture(string path)
        {
            try
            {
                string resourcePath = path.Remove(0, 3);
                resourcePath = resourcePath.Remove(resourcePath.Length - 4); //Remove .png

                resourcePath = resourcePath.Replace('\\', '/');

                // Very-low-res wins over low-res when both flags are set. Images is tested before
                // Icons, so only one folder name is replaced.
                if (AppConstants.UseVeryLowResResources)
                {
                    if (resourcePath.Contains("Content/Images/"))
                    {
                        resourcePath = resourcePath.Replace("Content/Images/", "Content/ImagesVeryLowRes/");
                    }
                    else if(resourcePath.Contains("Content/Icons/"))
                    {
                        resourcePath = resourcePath.Replace("Content/Icons/", "Content/IconsVeryLowRes/");
                    }
                }
                else if (AppConstants.UseLowResResources)
                {
                    if (resourcePath.Contains("Content/Images/"))
                    {
                        resourcePath = resourcePath.Replace("Content/Images/", "Content/ImagesLowRes/");
                    }
                    else if (resourcePath.Contains("Content/Icons/"))
                    {
                        resourcePath = resourcePath.Replace("Content/Icons/", "Content/IconsLowRes/");
                    }
                }
                Texture2D texture;
                // The lookup uses the original path, not the resolved one. A texture cached before
                // a resolution flag changed is still returned afterwards.
                if(!TextureCache.TryGetValue(path, out texture))
                {
                    texture = Resources.Load(resourcePath) as Texture2D;
                    TextureCache.Add(path, texture);
                }

                return texture;
                
            }
            catch (System.Exception e)
            {

            }

            return null;
        }

        public static void LoadImage(ImageBrush image, string path)
        {
            var bitmap = image.ImageSource;
            // LoadBitmap sets UriSource to the same path, so asking for the current path again
            // skips the reload. A failed load leaves ImageSource null, so the next call retries.
            if (image.ImageSource == null || bitmap.UriSource.OriginalString != path)
            {
                image.ImageSource = LoadBitmap(path);
            }
        }

        /// <summary>
        /// Keys are collected first and removed in a second loop, because removing from a
        /// Dictionary while enumerating its Keys throws.
        /// </summary>
        public static void UnloadExpensiveTextures()
        {
           List<string> removeList = new List<string>();

            foreach (string key in TextureCache.Keys)
            {
                if (key.EndsWith("scroll6_2.png")
                        || key.EndsWith("village2.png")
                        || key.EndsWith("cg.png")
                        || key.EndsWith("eld-cg5_3.png")
                        || key.EndsWith("wizardSkullCG.png")
                        || key.EndsWith("village_interface1.png"))
                {
                    removeList.Add(key);
                }
            }

            for (int i = 0; i < removeList.Count; i++)
            {
                Texture2D texture = null;
                if (TextureCache.TryGetValue(removeList[i], out texture))
                {
                    Resources.UnloadAsset(texture);
                    TextureCache.Remove(removeList[i]);
                }
            }
        }

        public static void LoadImage(Image image, string path)
        {
            var bitmap = image.Source;
            // Same change test as the ImageBrush overload above.
            if (image.Source == null || bitmap.UriSource.OriginalString != path)
            {
                var bmp = LoadBitmap(path);
                image.Source = bmp;
                // The element is sized to the texture's pixel dimensions. A missing texture gives
                // no bitmap and leaves the size as it was.
                if (bmp != null)
                {
                    image.Height = image.ActualHeight = bmp.PixelHeight;
                    image.Width = image.ActualWidth = bmp.PixelWidth;
                }
            }
        }

        /// <summary>
        /// Returns a BitmapImage that carries the path as its UriSource and the texture's pixel
        /// size, not the pixels themselves.
        /// </summary>
        public static BitmapImage LoadBitmap(string path)
        {
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.CreateOptions = BitmapCreateOptions.None;
                // Storing the path as given is what lets LoadImage recognise an unchanged path.
                bitmap.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);

                
                string resourcePath = path.Remove(0, 3);
                resourcePath = resourcePath.Remove(resourcePath.Length - 4); //Remove .png

                resourcePath = resourcePath.Replace('\\', '/');

                if (AppConstants.UseVeryLowResResources)
                {
                    if (resourcePath.Contains("Content/Images/"))
                    {
                        resourcePath = resourcePath.Replace("Content/Images/", "Content/ImagesVeryLowRes/");
                    }
                    else if (resourcePath.Contains("Content/Icons/"))
                    {
                        resourcePath = resourcePath.Replace("Content/Icons/", "Content/IconsVeryLowRes/");
                    }
                }
                else if (AppConstants.UseLowResResources)
                {
                    if (resourcePath.Contains("Content/Images/"))
                    {
                        resourcePath = resourcePath.Replace("Content/Images/", "Content/ImagesLowRes/");
                    }
                    else if (resourcePath.Contains("Content/Icons/"))
                    {
                        resourcePath = resourcePath.Replace("Content/Icons/", "Content/IconsLowRes/");
                    }
                }

                Texture2D texture;
                if (!TextureCache.TryGetValue(path, out texture))
                {
                    texture = Resources.Load(resourcePath) as Texture2D;
                    TextureCache.Add(path, texture);
                }

                // A missing texture is null here. Reading its size throws, and the catch turns
                // that into a null result.
                bitmap.PixelWidth = texture.width;
                bitmap.PixelHeight = texture.height;
                return bitmap;
            }
            catch (System.Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// The position and the size added in the left and top tests are both scaled.
        /// </summary>
        public static bool IsMapObjectOnScreen(MapObject mapObject, Vector2 scrolling, double screenWidth, double screenHeight, float scale)
        {
            // Scrolling is added in unscaled pixels, then everything is scaled. Example:
            // Position.X 10, GridWidth 32 and scrolling -100 give 220, and a scale of 0.5 gives
            // 110.
            double posX = mapObject.Position.X * AppConstants.GridWidth + scrolling.X;
            double posY = mapObject.Position.Y * AppConstants.GridHeight + scrolling.Y;

            posX *= scale;
            posY *= scale;

            // False only when the object starts past the right or bottom edge, or ends before the
            // left or top edge. Touching an edge counts as on screen.
            if (posX > screenWidth)
            {
                return false;
            }
            if (posY > screenHeight)
            {
                return false;
            }
            if (posX + mapObject.Size.X * AppConstants.GridWidth * scale < 0)
            {
                return false;
            }
            if (posY + mapObject.Size.Y * AppConstants.GridHeight * scale < 0)
            {
                return false;
            }
            return true;
        }
    }
}
