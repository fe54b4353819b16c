/*
 * Wraps a TextBlock's text word by word into a StringBuilder. After each word it measures with
 * Application.Current.GetTextSize, and it breaks the line or truncates when the bounds are
 * exceeded. MeasureSize wraps into a scratch builder against given bounds and returns the
 * resulting size. BuildFormatedText wraps into FormatedText against ScreenCoordinates and stores
 * the scale, width and height. Text comes from Inlines when there are any, otherwise from Text.
 * Both entry points cache sizes and skip the work when those match and RequiresRebuild is false.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Documents;
using DarkQuestSilverlight;

namespace System.Windows.Controls
{
    public class TextDecorations
    {
        public TextDecorations()
        {
        }

        /// <summary>
        /// One shared list. IsUnderline only checks that TextDecorations is non-null, so assigning
        /// this list or any other list, even an empty one, turns underlining on.
        /// </summary>
        public static List<object> Underline = new List<object>(); 
    }

    public class TextBlock : FrameworkElement
    {
        public List<Inline> Inlines = new List<Inline>();
        /// <summary>
        /// Output of BuildFormatedText. It is cleared and refilled in place, so the same
        /// StringBuilder instance stays attached to the element.
        /// </summary>
        public StringBuilder FormatedText = new StringBuilder();
        public float FontSize { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public string Text { get; set; }
        public Thickness Padding { get; set; }
        public float LineHeight { get; set; }
        public Brush Foreground { get; set; }
        public FontWeight FontWeight { get; set; }
        public string FontStyle { get; set; }
        public string FontFamily { get; set; }
        public EngineFontType FontType;
        /// <summary>
        /// Written through the out parameter of every GetTextSize call in BuildText, so MeasureSize
        /// overwrites it as well as BuildFormatedText.
        /// </summary>
        public float FormatedScale;
        public float FormatedWidth;
        public float FormatedHeight;
        /// <summary>
        /// Starts true so the first BuildFormatedText always runs. BuildFormatedText clears it;
        /// MeasureSize only reads it.
        /// </summary>
        public bool RequiresRebuild = true;

        public List<object> TextDecorations;

        /// <summary>
        /// The size MeasureSize returned last time; the next call compares it with the restricted
        /// bounds to decide whether to rebuild.
        /// </summary>
        [NonSerialized]
        private float optMeasureMaxWidth;
        [NonSerialized]
        private float optMeasureMaxHeight;
        /// <summary>
        /// The screen width and height used by the last BuildFormatedText.
        /// </summary>
        [NonSerialized]
        private float optBuildMaxWidth;
        [NonSerialized]
        private float optBuildMaxHeight;

        private StringBuilder WordBuilder = new StringBuilder(10000);

        public TextBlock()
        {
            Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            FontSize = 11;
        }

        public bool IsItalic
        {
            get
            {
                return FontStyle == "Italic";
            }
        }

        /// <summary>
        /// Any Effect, not only a DropShadowEffect, makes the text count as shadowed.
        /// </summary>
        public bool IsShadow
        {
            get
            {
                return Effect != null;
            }
        }
        public bool IsUnderline
        {
            get
            {
                return TextDecorations != null;
            }
        }

        // returns true if an end of
        // a word was found
        private bool GetNextWord(string text, int start, ref int endIndex)
        {
            // Returns the index of the first space or newline at or after start. When there is
            // none, endIndex keeps the value passed in and the rest of the text is the last word.
            for (int index = start; index < text.Length; index++)
            {
                if (text[index] == ' ' || text[index] == '\n')
                {
                    endIndex = index;
                    return true;
                }
            }
            return false;
        }

        private void BuildText(string text, StringBuilder builder, float maxWidth, float maxHeight, float parentScale)
        {
            // Turns the two-character sequence backslash-n into a real newline, so escaped breaks
            // in Text or Run content become line breaks.
            text = text.Replace("\\n", "\n");
            bool isShadow = false;
            if (Effect != null)
            {
                isShadow = true;
            }
            for (int i = 0; i < text.Length; i++)
            {
                // markedLen is where this word's text starts in builder, so the word can be cut
                // back out if it does not fit.
                int markedLen = builder.Length;
                {
                    int wordEnd = 0;
                    WordBuilder.Remove(0, WordBuilder.Length);

                    // Each word keeps its trailing delimiter. For "ab cd", the first pass collects
                    // "ab " and leaves i on the space. The loop's i++ then moves to 'c', and the
                    // second pass collects "cd" and pushes i to the end.
                    if (GetNextWord(text, i, ref wordEnd))
                    {
                        WordBuilder.Append(text, i, wordEnd - i);
                        i = i + (wordEnd - i);
                        if (i < text.Length)
                        {
                            WordBuilder.Append(text[wordEnd]);
                        }
                    } else
                    {
                        WordBuilder.Append(text, i, text.Length - i);
                        i = i + (text.Length - i);
                    }
                }

                builder.Append(WordBuilder);
                // The whole builder is measured, including text from earlier words and earlier
                // runs, so the width check covers everything built so far.
                Vector2 textSize = Application.Current.GetTextSize(
                                                builder,
                                                FontType,
                                                isShadow,
                                                IsItalic,
                                                IsUnderline,
                                                FontSize,
                                                parentScale, out FormatedScale);
                // If the text is too wide, the word moves to a new line by inserting a carriage
                // return and line feed before it. A word that is wider than maxWidth on its own is
                // still kept whole.
                if (textSize.X > maxWidth)
                {
                    builder.Remove(markedLen, builder.Length - markedLen);
                    builder.Append('\r');
                    builder.Append('\n');
                    builder.Append(WordBuilder);
                    textSize = Application.Current.GetTextSize(
                                                builder,
                                                FontType,
                                                isShadow,
                                                IsItalic,
                                                IsUnderline,
                                                FontSize,
                                                parentScale, out FormatedScale);
                }

                // If the text is too tall, this word and any line break just added are removed and
                // wrapping stops, so every remaining word of this text is dropped.
                if (textSize.Y > maxHeight)
                {
                    builder.Remove(markedLen, builder.Length - markedLen);
                    break;
                }
            }
        }

        public void MeasureSize(
            float restrictedWidth,
            float restrictedHeight,
            out float newWidth,
            out float newHeight,
            float parentScale)
        {
            bool isShadow = false;

            if (Effect != null)
            {
                isShadow = true;
            }

            // The outputs start as the previous result, so the early return below hands back the
            // cached size.
            newWidth = optMeasureMaxWidth;
            newHeight = optMeasureMaxHeight;

            bool rebuildText = false;
            // A rebuild is skipped only when the restricted bounds equal the size this method
            // produced last time and RequiresRebuild is false. MeasureSize never clears the flag,
            // so every call rebuilds while it is set.
            if (optMeasureMaxWidth == restrictedWidth && optMeasureMaxHeight == restrictedHeight)
            {
                if (RequiresRebuild)
                {
                    rebuildText = true;
                }
            } else
            {
                rebuildText = true;
            }

            // we are going to skip
            // rebuilding of text
            if (!rebuildText)
            {
                return;
            }

            StringBuilder builder = new StringBuilder();
            // Inlines take precedence over Text. Runs with null or empty text are skipped, a
            // LineBreak adds a carriage return and line feed, and other inline types contribute
            // nothing.
            if (Inlines.Count > 0)
            {
                for (int i = 0; i < Inlines.Count; i++)
                {
                    var r = Inlines[i] as Run;
                    if (r != null && r.Text != null && r.Text != string.Empty)
                    {
                        BuildText(r.Text, builder, restrictedWidth, restrictedHeight, parentScale);
                    }
                    var lb = Inlines[i] as System.Windows.Documents.LineBreak;
                    if (lb != null)
                    {
                        builder.Append('\r');
                        builder.Append('\n');
                    }
                }
            } else
            {
                if (Text != null)
                {
                    BuildText(Text, builder, restrictedWidth, restrictedHeight, parentScale);
                }
            }

            // The final measure's scale goes into a local, so FormatedScale keeps the value
            // BuildText last stored, if BuildText ran.
            float someScale;
            Vector2 textSize = Application.Current.GetTextSize(
                                            builder,
                                            FontType,
                                            isShadow,
                                            IsItalic,
                                            IsUnderline,
                                            FontSize,
                                            parentScale, out someScale);

            newWidth = textSize.X;
            newHeight = textSize.Y;

            // The next call compares against the measured size, not the restricted bounds.
            optMeasureMaxWidth = newWidth;
            optMeasureMaxHeight = newHeight;
        }

        /// <summary>
        /// Wraps the text into FormatedText using the element's current screen
        /// width and height as bounds. It rebuilds only when that size changed or a rebuild was
        /// requested.
        /// </summary>
        public void BuildFormatedText(float parentScale)
        {
            bool isShadow = false;

            if (Effect != null)
            {
                isShadow = true;
            }

            bool rebuildText = false;
            
            // RequiresRebuild is cleared as soon as a rebuild is chosen, before the text is
            // rebuilt.
            if (optBuildMaxWidth == ScreenCoordinates.Width && optBuildMaxHeight == ScreenCoordinates.Height)
            {
                if (RequiresRebuild)
                {
                    rebuildText = true;
                    RequiresRebuild = false;
                }
            } else
            {
                rebuildText = true;
                RequiresRebuild = false;
            }

            // we are going to skip
            // rebuilding of text
            if (!rebuildText)
            {
                return;
            }

            FormatedText.Remove(0, FormatedText.Length);

            // Inline handling matches MeasureSize. The bounds come from ScreenCoordinates, which
            // must already hold the element's size for the wrap to use it.
            if (Inlines.Count > 0)
            {
                for (int i = 0; i < Inlines.Count; i++)
                {
                    var r = Inlines[i] as Run;
                    if (r != null && r.Text != null && r.Text != string.Empty)
                    {
                        BuildText(r.Text, FormatedText, ScreenCoordinates.Width, ScreenCoordinates.Height, parentScale);
                    }
                    var lb = Inlines[i] as System.Windows.Documents.LineBreak;
                    if (lb != null)
                    {
                        FormatedText.Append('\r');
                        FormatedText.Append('\n');
                    }
                }
            } else
            {
                if (Text != null)
                {
                    BuildText(Text, FormatedText, ScreenCoordinates.Width, ScreenCoordinates.Height, parentScale);
                }
            }

            // FormatedScale, FormatedWidth and FormatedHeight all come from this final measure of
            // the complete wrapped text.
            Vector2 textSize = Application.Current.GetTextSize(FormatedText,
                                            FontType,
                                            isShadow,
                                            IsItalic,
                                            IsUnderline,
                                            FontSize,
                                            parentScale, out FormatedScale);

            FormatedWidth = textSize.X;
            FormatedHeight = textSize.Y;
            RequiresRebuild = false;
            optBuildMaxWidth = ScreenCoordinates.Width;
            optBuildMaxHeight = ScreenCoordinates.Height;
        }
        
    }
}
