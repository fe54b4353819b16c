namespace XNAClient {
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using UnityEngine;
    using Color = UnityEngine.Color;
    using Vector2 = DarkQuestSilverlight.Vector2;

    public sealed class CustomFont {
        public static CustomFont Font;
        public static CustomFont FontNoShadowItalic;
        public static CustomFont FontNoShadow;
        public static CustomFont FontItalic;
        public static CustomFont FontUnderline;
        public static CustomFont TextEffect;

        private Texture2D Texture;

        /// <summary>
        /// Represents a chracters size and location within the font texture.
        /// </summary>
        private class CharacterSizeData {
            public int Left;
            public int Top;
            public int Bottom;
            public int Right;
            public int Width;
            public int Height;
        }

        /// <summary>
        /// The size and location of all characters within the font texture
        /// </summary>
        private CharacterSizeData[] CharacterSizes = new CharacterSizeData[255];

        /// <summary>
        /// Represents the top and height of a row of valid characters within a font texture
        /// </summary>
        private class CharacterLineData {
            public int Top;
            public int Bottom;
            public int Height;
            public List<CharacterSizeData> CharactersPerLine = new List<CharacterSizeData>();
        }

        /// <summary>
        /// Constructs a custom font from a font texture and a render target tetxure.
        /// </summary>
        /// <param name="fontTexture">
        /// Rows of characters separated by pink. The Pink pixel indicator must be
        /// surrounded by transparent pixels and RGB values of pink. Within each row
        /// of characters, the letters may not touch horizontally within the row,
        /// but minor overlaps vertically is OK. There must be atleast one row of
        /// transparent pixels separating each row of characters. The top left pixel
        /// must be transparent. The first row of characters must start with the
        /// space character and be in ascending ASCII order.
        /// </param>
        /// <param name="renderTexture">
        /// The texture to use when drawing characters. Must have same dimensions
        /// as fontTexture and it must be a render target texture.
        /// </param>
        public CustomFont(Texture2D fontTexture, Texture2D renderTexture) {
            Texture = renderTexture;

            // Pink marker pixels are cleared to all-zero before scanning so that they read as
            // transparent, like the gaps that separate rows and glyphs.
            Color[] Pixels = fontTexture.GetPixels(0, 0, fontTexture.width, fontTexture.height);
            for (int y = 0; y < Pixels.Length; ++y) {
                //FF00FF is the pink seperation color
                if (Pixels[y].r == 1.0f && Pixels[y].g == 0.0f && Pixels[y].b == 1.0f && Pixels[y].a == 1.0f)
                    Pixels[y] = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            }

            bool PreviousPixelWasTransparent = true;

            int AvailableAtXPosition = 0;
            bool FoundNonTransparentPixel = false;
            for (int y = 0; y < fontTexture.height; ++y) {
                for (int x = 0; x < fontTexture.width; ++x) {
                    // Pixels runs bottom-up row by row, since GetPixels starts at the texture's
                    // bottom-left corner, so the "first" row found here is the lowest row in the
                    // image.
                    Color pixel = Pixels[y * fontTexture.width + x];

                    //Pixel is transparent
                    if (pixel.r == 0.0f && pixel.g == 0.0f && pixel.b == 0.0f && pixel.a == 0.0f) {
                        continue;
                    } else {
                        AvailableAtXPosition = x;
                        FoundNonTransparentPixel = true;
                        break;
                    }
                }
                if (FoundNonTransparentPixel) {
                    break;
                }
            }

            List<CharacterLineData> CharacterLines = new List<CharacterLineData>();
            for (int y = 0; y < fontTexture.height; ++y) {
                // Rows are detected from a single column, the x of the first opaque pixel found
                // above, so every glyph row must have an opaque pixel in that column, or the row
                // is never found.
                Color pixel = Pixels[y * fontTexture.width + AvailableAtXPosition];

                //Pixel is transparent
                if (pixel.r == 0.0f && pixel.g == 0.0f && pixel.b == 0.0f && pixel.a == 0.0f) {
                    if (!PreviousPixelWasTransparent) {
                        // If the last row reaches the final texture row without a transparent
                        // pixel after it, Bottom and Height stay 0 for that row's glyphs.
                        CharacterLines[CharacterLines.Count - 1].Bottom = y;
                        CharacterLines[CharacterLines.Count - 1].Height = CharacterLines[CharacterLines.Count - 1].Bottom - CharacterLines[CharacterLines.Count - 1].Top;
                    }

                    PreviousPixelWasTransparent = true;
                } else {
                    //Is new character line found
                    if (PreviousPixelWasTransparent) {
                        CharacterLines.Add(new CharacterLineData() { Top = y });
                    }

                    PreviousPixelWasTransparent = false;
                }
            }

            // Codes with no glyph keep a null entry, and MeasureString and DrawString skip them.
            int CharacterIndexTrack = (int)' ';

            for (int i = 0; i < CharacterLines.Count; ++i) {
                bool CurrentPixelIsTransparent = true;

                for (int x = 0; x < fontTexture.width; ++x) {
                    // A glyph column is one with an opaque pixel on any pixel row of the line, so a
                    // glyph such as a hyphen, with nothing on the line's first pixel row, is found.
                    Color pixel = Pixels[CharacterLines[i].Top * fontTexture.width + x];
                    for (int y = CharacterLines[i].Top + 1; y < CharacterLines[i].Bottom && pixel.r == 0.0f && pixel.g == 0.0f && pixel.b == 0.0f && pixel.a == 0.0f; ++y) {
                        pixel = Pixels[y * fontTexture.width + x];
                    }

                    //Pixel is transparent
                    if (pixel.r == 0.0f && pixel.g == 0.0f && pixel.b == 0.0f && pixel.a == 0.0f) {
                        if (!CurrentPixelIsTransparent) {
                            CharacterSizeData currentCharacter = CharacterLines[i].CharactersPerLine[CharacterLines[i].CharactersPerLine.Count - 1];

                            // A glyph touching the right edge of the texture never gets Right or
                            // Width set, so both stay 0.
                            currentCharacter.Right = x;
                            currentCharacter.Width = x - currentCharacter.Left;
                        }

                        CurrentPixelIsTransparent = true;
                    } else {
                        //New Character Found
                        if (CurrentPixelIsTransparent) {
                            CharacterLines[i].CharactersPerLine.Add(new CharacterSizeData() {
                                Left = x,
                                Top = CharacterLines[i].Top,
                                Bottom = CharacterLines[i].Bottom,
                                Height = CharacterLines[i].Height
                            });

                            // Glyphs are assigned codes in scan order starting at space (32). A
                            // glyph whose code would pass 254 throws IndexOutOfRangeException on
                            // the 255-entry array.
                            CharacterSizes[CharacterIndexTrack++] = CharacterLines[i].CharactersPerLine[CharacterLines[i].CharactersPerLine.Count - 1];
                        }

                        CurrentPixelIsTransparent = false;
                    }
                }
            }
        }

        /// <summary>
        /// Factor to affect the horizontal distance between characters by.
        /// </summary>
        public float CharacterWidthFlatSpaceFactor;

        /// <summary>
        /// Factor to affect the horizontal distance between characters by.
        /// </summary>
        public float CharacterWidthPercentSpaceFactor = 1.0f;

        /// <summary>
        /// Factor to affect the vertical distance between line by.
        /// </summary>
        public float LineHeightFactor = 1.0f;

        /// <summary>
        /// These buffers are shared by every font and hold 4 vertices per drawn character. They
        /// grow when a DrawString call has more characters than they hold.
        /// </summary>
        private static UnityEngine.Vector2[] BufferTextureCoordinates = new UnityEngine.Vector2[1000];
        private static Vector3[] BufferPositions = new Vector3[1000];

        /// <summary>
        /// Measures the width and height of a StringBuilder when drawn with this font.
        /// </summary>
        /// <param name="text">The StringBuilder to measure.</param>
        public Vector2 MeasureString(StringBuilder text) {
            Vector2 size = new Vector2(0.0f, 0.0f);

            float X = 0;
            // Height starts at one line even for empty text, so "" measures as (0, space height ×
            // LineHeightFactor).
            float Y = CharacterSizes[' '].Height * LineHeightFactor;

            for (int i = 0; i < text.Length; ++i) {
                //Invalid characters
                if (text[i] == '\r') {
                    continue;
                }

                //New line
                if (text[i] == '\n') {
                    // Every line is measured with the space glyph's height, not the height of the
                    // row its characters come from.
                    Y += CharacterSizes[' '].Height * LineHeightFactor;

                    if (size.X < X) {
                        size.X = X;
                    }

                    X = 0;
                } else if (text[i] < CharacterSizes.Length && CharacterSizes[text[i]] != null) {
                    CharacterSizeData CharacterInfo = CharacterSizes[text[i]];

                    // Advance per character is Width × percent + flat. Example: width 8, percent
                    // 1.0, flat 2 gives 10 units, and "ab" at width 8 each measures 20.
                    X += CharacterInfo.Width * CharacterWidthPercentSpaceFactor + CharacterWidthFlatSpaceFactor;
                }
            }

            if (size.X < X) {
                size.X = X;
            }

            size.Y = Y;

            return size;
        }

        /// <summary>
        /// Draws a string to the screen.
        /// </summary>
        /// <param name="text">The string to draw.</param>
        /// <param name="x">The x-coordinate of where to draw on the screen.</param>
        /// <param name="y">The y-coordinate of where to draw on the screen.</param>
        /// <param name="color">The color to blend with.</param>
        /// <param name="scale">The scale to draw with.</param>
        public void DrawString(StringBuilder text, float x, float y, Color color, float scale) {
            int Count = 0;
            float X = 0;
            float Y = 0;

            if (BufferPositions.Length < text.Length * 4) {
                BufferTextureCoordinates = new UnityEngine.Vector2[text.Length * 4];
                BufferPositions = new Vector3[text.Length * 4];
            }

            for (int i = 0; i < text.Length; ++i) {
                //Invalid characters
                if (text[i] == '\r') {
                    continue;
                }

                //New line
                if (text[i] == '\n') {
                    // Line spacing is scaled here but not in MeasureString, so measured sizes
                    // match drawn sizes only at scale 1.
                    Y += CharacterSizes[' '].Height * LineHeightFactor * scale;
                    X = 0;
                } else if (text[i] < CharacterSizes.Length && CharacterSizes[text[i]] != null) {
                    CharacterSizeData CharacterInfo = CharacterSizes[text[i]];

                    // UVs divide by the render texture's size, which is why it must match the font
                    // texture's dimensions.
                    float TexturePositionLeft = (float)CharacterInfo.Left / (float)Texture.width;
                    float TexturePositionTop = (float)CharacterInfo.Top / (float)Texture.height;
                    float TexturePositionRight = (float)CharacterInfo.Right / (float)Texture.width;
                    float TexturePositionBottom = (float)CharacterInfo.Bottom / (float)Texture.height;

                    float PositionTopLeftX = x + X;
                    float PositionTopLeftY = y + Y;
                    float PositionBottomRightX = PositionTopLeftX + CharacterInfo.Width * scale;
                    float PositionBottomRightY = PositionTopLeftY + CharacterInfo.Height * scale;

                    BufferTextureCoordinates[Count] = new UnityEngine.Vector2(TexturePositionLeft, TexturePositionBottom);
                    // Top - Bottom is added back to Bottom, so this V equals TexturePositionTop.
                    // With bottom-up rows, Top is the lower edge in texture space.
                    BufferTextureCoordinates[Count + 1] = new UnityEngine.Vector2(TexturePositionLeft, TexturePositionBottom + (TexturePositionTop - TexturePositionBottom));
                    BufferTextureCoordinates[Count + 2] = new UnityEngine.Vector2(TexturePositionRight, TexturePositionBottom + (TexturePositionTop - TexturePositionBottom));
                    BufferTextureCoordinates[Count + 3] = new UnityEngine.Vector2(TexturePositionRight, TexturePositionBottom);

                    // Vertices go bottom-left, top-left, top-right, bottom-right, in the same
                    // order as the UVs written above, so each vertex is paired with the matching
                    // texture corner.
                    BufferPositions[Count] = new Vector3(PositionTopLeftX, PositionBottomRightY, 0f);
                    BufferPositions[Count + 1] = new Vector3(PositionTopLeftX, PositionTopLeftY, 0f);
                    BufferPositions[Count + 2] = new Vector3(PositionBottomRightX, PositionTopLeftY, 0f);
                    BufferPositions[Count + 3] = new Vector3(PositionBottomRightX, PositionBottomRightY, 0f);

                    // Unlike the quad size, the advance includes the spacing factors, so glyphs
                    // may overlap or spread apart while each glyph keeps its sheet size.
                    X += (CharacterInfo.Width * CharacterWidthPercentSpaceFactor + CharacterWidthFlatSpaceFactor) * scale;

                    Count += 4;
                }
            }

            // A call with no drawable characters, such as empty text or text of only newlines,
            // issues no draw.
            if (Count > 0) {
                GameScript.Singleton.DrawUserPrimitive(Texture, color, GameScript.Singleton.DefaultMaterial, BufferTextureCoordinates, BufferPositions, Count);
            }
        }
    }
}
