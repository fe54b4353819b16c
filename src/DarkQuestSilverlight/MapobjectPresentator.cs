/*
 * Holds the drawing state for one map sprite and turns its grid position, size, scale and rotation
 * into four corner points in pixels, which can then be tested against the visible screen.
 * CalculateFinalDrawCoordinates fills DrawVertexPositions and clears RenderingHasChanged.
 * IsInsideScreen only reads those stored corners, so its answer matches the last recalculation.
 * The other fields carry texture, color, flip, texture-coordinate, highlight and visibility data
 * for the drawing side.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using UnityEngine;
using Color = System.Windows.Controls.Color;

namespace DarkQuestSilverlight
{
    public class MapobjectPresentator
    {
        public List<MapobjectPresentator> DrawLayerRef;
        /// <summary>
        /// Starts true; CalculateFinalDrawCoordinates sets it to false each time it recomputes the
        /// corners.
        /// </summary>
        public bool RenderingHasChanged = true;
        public object SilverlightPresentator;
        public object TextureRef;
        public object Tag;
        public float Width;
        public float Height;
        public float X;
        public float Y;
        public float RotationAngle;
        public float RotationCenterX;
        public float RotationCenterY;
        public float Opacity = 1.0f;
        public float Scale = 1.0f;
        public bool Visible;
        public bool Culled;
        public bool IsHighlighted;
        public Color HighlightedColor;
        public Color Color = Color.FromArgb(255, 255, 255, 255);
        /// <summary>
        /// Corner order after calculation, before rotation: 0 is (-w/2, +h/2), 1 is (-w/2, -h/2), 2
        /// is (+w/2, -h/2) and 3 is (+w/2, +h/2). That goes once around the rectangle. Until the
        /// first calculation all four are zero.
        /// </summary>
        public Vector3[] DrawVertexPositions = new Vector3[4];
        public object Effect;
        public bool FlipX;
        public bool FlipY;
        public float TexCoordX;
        public float TexCoordY;
        // normally this is 1
        public float TexCoordZ = 1.0f;
        // normally this is also 1
        public float TexCoordW = 1.0f;

        public bool IsAtlas;

        public MapobjectPresentator()
        {
        }

        

        /// <summary>
        /// Returns true as soon as any single corner, shifted by the scroll offset, lies inside
        /// 0..screenWidth by 0..screenHeight, edges included. Only corners are tested. For example,
        /// a corner at x = -30 with a scroll of 50 gives 20, which counts as inside.
        /// </summary>
        public bool IsInsideScreen(float screenWidth, float screenHeight, float transformedMapScrollingX, float transformedMapScrollingY)
        {

            for (int i = 0; i < this.DrawVertexPositions.Length; i++)
            {
                if (this.DrawVertexPositions[i].x + transformedMapScrollingX >= 0 &&
                    this.DrawVertexPositions[i].x + transformedMapScrollingX <= screenWidth &&
                    this.DrawVertexPositions[i].y + transformedMapScrollingY >= 0 &&
                    this.DrawVertexPositions[i].y + transformedMapScrollingY <= screenHeight)
                {
                    return true;
                }
            }
            return false;
        }

        public void CalculateFinalDrawCoordinates(float totalScaleFactor, float screenWidth, float screenHeight)
        {
            //First get the vertex positions
            RenderingHasChanged = false;

            float width = this.Width;
            float height = this.Height;

            // Half the size in pixels. With Width 2 and a factor of 32, midXpixel is 32 and
            // widthPixels is 64, so the unscaled rectangle spans -32..32 around the origin.
            float midXpixel = (width / 2) * totalScaleFactor;
            float midYpixel = (height / 2) * totalScaleFactor;

            float widthPixels = width * totalScaleFactor;
            float heightPixels = height * totalScaleFactor;

            this.DrawVertexPositions[0] = new Vector3(-midXpixel, -midYpixel + heightPixels, 0);
            this.DrawVertexPositions[1] = new Vector3(-midXpixel, -midYpixel, 0);
            this.DrawVertexPositions[2] = new Vector3(-midXpixel + widthPixels, -midYpixel, 0);
            this.DrawVertexPositions[3] = new Vector3(-midXpixel + widthPixels, -midYpixel + heightPixels, 0);

            //Here we also calculate the rotation so we shouldn't need to do it at the draw cycle
            //this.X and this.Y is in grid coordinates
            float centerX = this.X * totalScaleFactor + widthPixels / 2;
            float centerY = this.Y * totalScaleFactor + heightPixels / 2;

            // Degrees to radians, so 90 becomes about 1.5708.
            float rotation = (float)(Math.PI / 180) * this.RotationAngle;

            for (int i = 0; i < this.DrawVertexPositions.Length; i++)
            {
                // Scaling here, while the corners still surround the origin, grows or shrinks the
                // sprite about its own middle.
                this.DrawVertexPositions[i].x *= this.Scale;
                this.DrawVertexPositions[i].y *= this.Scale;

                // Moves the pivot to the origin. The shift uses the unscaled size. With
                // RotationCenterX 0.5 the shift is 0 and the sprite turns about its middle. With 0
                // it turns about the unscaled left edge at -midXpixel.
                float x3 = this.DrawVertexPositions[i].x + midXpixel - widthPixels * this.RotationCenterX;
                float y3 = this.DrawVertexPositions[i].y + midYpixel - heightPixels * this.RotationCenterY;

                // Standard 2D rotation of the shifted point by the angle.
                float cx = (float)(x3 * Math.Cos(rotation) - y3 * Math.Sin(rotation));
                float cy = (float)(x3 * Math.Sin(rotation) + y3 * Math.Cos(rotation));

                // Undoes the pivot shift, so the pivot stays fixed while the rest of the rectangle
                // turns around it.
                this.DrawVertexPositions[i].x = cx - midXpixel + widthPixels * this.RotationCenterX;
                this.DrawVertexPositions[i].y = cy - midYpixel + heightPixels * this.RotationCenterY;

                // Last step, moving the corners from object-local space to the object's map
                // position.
                this.DrawVertexPositions[i].x += centerX;
                this.DrawVertexPositions[i].y += centerY;
            }
        }
    }
}
